using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartMakesANewGameWithTheIntroAndSavesIt()
	{
		GameScene.Start();
		Assert.True(GameScene.Until(() => TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.WELCOME, 5f));
		IntroController intro = UnityEngine.Object.FindObjectOfType<IntroController>();
		Assert.StartsWith("[00FF00]Tip[-]: ", intro.TipLabel.text);
		GameScene.PlayIntro();
		Assert.Contains(Engine.Log, l => l.StartsWith("got server time"));
		Assert.False(GameController.Instance.PauseProgress);
		GameScene.Step(11f);
		Assert.True(PlayerPrefs.HasKey("SDEvoSavegame"));
		Assert.Empty(Engine.Exceptions);
	}
}
