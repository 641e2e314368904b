/*
 * Restarts the scene over a saved game. The first test expects the save id, the slurpies and the
 * finished welcome dialog to come back. The second moves the save's server time two hours back and
 * expects a paused Time Warp of about that length.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void SecondStartLoadsTheSavedGame()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameScene.G.UpdateSlurpies(5, true, false);
		GameScene.Step(10f);
		string id = GameScene.G.GameSaveUniqueId;

		GameScene.Start(true);
		Assert.Contains("savegame loaded", Engine.Log);
		Assert.Equal(id, (string)GameScene.G.GameSaveUniqueId);
		Assert.Equal(5d, (double)GameScene.G.DerpySlurps);
		Assert.Contains((int)DIALOG_SEQUENCE.WELCOME, GameScene.G.DialogsFinished);
		GameScene.PlayIntro();
		Assert.NotEqual(DIALOG_SEQUENCE.WELCOME, TutorialController.Instance.CurrentDialogSequence);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TimeAwayBetweenStartsBecomesAPausedTimeWarp()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		TutorialController.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.PRODUCTION_INTRO);
		GameScene.Step(10f);
		// Two hours away: the saved server time of the last save is moved back, through the game's own save API.
		GameState saved = Serializer.Load("SDEvoSavegame");
		// Two hours back through the game's own serializer.
		saved.LastKnownServerTime = saved.LastKnownServerTime.AddHours(-2);
		Serializer.Save("SDEvoSavegame", saved);

		GameScene.Start(true);
		Assert.Empty(GameScene.G.ActivePowers);
		GameScene.PlayIntro();
		Assert.Contains(Engine.Log, l => l.StartsWith("Creating Time Warp of "));
		ActivePowerItem warp = GameScene.G.ActivePowers.Single(p => p.PowerType == POWER_TYPE.TIME_WARP);
		// Two hours is 7200 s, allowed ±10 s.
		Assert.InRange((float)warp.ActiveTimeRemaining, 7190f, 7210f);
		Assert.True(PowersController.Instance.TimeWarpPaused);
		Assert.Empty(Engine.Exceptions);
	}
}
