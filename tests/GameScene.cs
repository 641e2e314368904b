// Test helper: runs the game from its start as the host does (scene 0, then the main scene with its
// placeholders and src/GameData.json), on a data folder of the test's own, and steps its frames.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameScene
{
	public static string DataPath;

	/// <summary>Starts the game; a fresh data folder unless keepData (a second start of the same player).</summary>
	public static void Start(bool keepData = false)
	{
		if (!keepData && DataPath != null)
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		if (!keepData || DataPath == null)
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
		if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", TimeServer.Start());
		Engine.Reset();
		// A start is a new process, so no singleton is left quitting from a test that quit the game.
		foreach (Type t in typeof(DataController).Assembly.GetTypes())
			if (t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>))
				t.BaseType.GetField("applicationIsQuitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		GameHost.RegisterScenes();
		SceneManager.LoadScene(0);
		Until(() => Loaded, 5f);
	}

	public static bool Loaded {
		get {
			DataController dc = UnityEngine.Object.FindObjectOfType<DataController>();
			return dc != null && dc.CurrentGameState != null && Time.frameCount > 3;
		}
	}

	public static GameState G { get { return DataController.Instance.CurrentGameState; } }

	/// <summary>Steps frames of dt until the game time has advanced by seconds.</summary>
	public static void Step(float seconds, float dt = 0.1f)
	{
		for (float t = 0; t < seconds; t += dt) Engine.Step(dt);
	}

	/// <summary>Steps small frames, giving real time to the HTTP requests, until cond holds.</summary>
	public static bool Until(Func<bool> cond, float maxSeconds = 10f, float dt = 0.02f)
	{
		for (float t = 0; t < maxSeconds; t += dt)
		{
			if (cond()) return true;
			Engine.Step(dt);
			Thread.Sleep(1);
		}
		return cond();
	}

	/// <summary>Reads the open dialog through to its end, as the player pressing its page button would; on each line
	/// that waits for the player, the player does the next of asked.</summary>
	public static void FinishDialog(params Action[] asked)
	{
		DIALOG_SEQUENCE seq = TutorialController.Instance.CurrentDialogSequence;
		int next = 0;
		while (TutorialController.Instance.CurrentDialogSequence == seq && seq != DIALOG_SEQUENCE.NONE)
		{
			DialogController d = TutorialController.Instance.DialogController;
			if (!Until(() => d.PageButton.gameObject.activeSelf || next < asked.Length && d.WaitingOnConditionToBeMet || TutorialController.Instance.CurrentDialogSequence != seq, 5f))
				throw new Exception("dialog " + seq + " shows no page button");
			if (TutorialController.Instance.CurrentDialogSequence != seq) break;
			if (d.PageButton.gameObject.activeSelf) d.PageButtonPressed();
			else {
				string line = d.CurrentDialogLine.Dialog;
				asked[next++]();
				if (!Until(() => d.CurrentDialogLine.Dialog != line || TutorialController.Instance.CurrentDialogSequence != seq, 5f))
					throw new Exception("dialog " + seq + " still waits on " + d.CurrentDialogLine.AdvanceCondition);
			}
			Step(0.1f);
		}
		Step(1f);
	}

	/// <summary>Passes the splash as a new player does: the WELCOME dialog, the server-time sync, Play.</summary>
	public static void PlayIntro()
	{
		Until(() => TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.WELCOME || G.DialogsFinished.Contains((int)DIALOG_SEQUENCE.WELCOME), 5f);
		if (TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.WELCOME) FinishDialog();
		if (!Until(() => GameController.Instance.OfflineTimeCheckComplete, 10f))
			throw new Exception("no server time");
		IntroController intro = UnityEngine.Object.FindObjectOfType<IntroController>();
		Until(() => intro.PlayOrRetryButton.gameObject.activeSelf, 5f);
		intro.PlayOrRetryButtonPressed();
		Until(() => intro == null, 5f);
	}
}
