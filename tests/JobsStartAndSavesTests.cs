/*
 * Drives the main scene through the start, the intro, time sync, offline progress, autosave,
 * quitting, focus loss, release notes and save export and import, and checks game state, UI labels
 * and the engine log. Tests that need other time-server behaviour point GAME_SERVER_URL at a
 * closed port or at a local HttpListener, and each restores the previous address in a finally
 * block so later tests in the same process can sync again. ResumeWithServerAhead follows an
 * OnApplicationPause(true) broadcast, so time away is measured against the server clock rather
 * than by waiting.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// Jobs of the start, the server time, the saves and their export / import, run from the
// scene as the host loads it.
public class JobsStartAndSavesTests
{
	/// <summary>
	/// Unity's overloaded == makes a destroyed intro compare equal to null, which the waits for the
	/// intro to go rely on.
	/// </summary>
	static IntroController Intro { get { return UnityEngine.Object.FindObjectOfType<IntroController>(); } }

	/// <summary>
	/// Counts log lines by prefix; tests compare counts before and after to see new syncs or
	/// failures.
	/// </summary>
	static int LogCount(string start) { return Engine.Log.Count(l => l.StartsWith(start)); }

	[Fact]
	public void J01_SplashLoadsTheMainSceneWithTheIntro()
	{
		GameScene.Start();
		Assert.Null(UnityEngine.Object.FindObjectOfType<SplashController>());
		Assert.NotNull(PowersController.Instance);
		Assert.Equal(60, Application.targetFrameRate);
		Assert.Equal("v1.3.0", Intro.VersionLabel.text);
		// A fresh prefs store has no save, so defaults are used, and progress stays paused on the
		// splash screen until Play.
		Assert.Contains("no savegame found, using defaults", Engine.Log);
		Assert.True(GameController.Instance.OnSplashScreen);
		Assert.True(GameController.Instance.PauseProgress);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J02_LoadFallsBackToTheOldSaveNameThenToANewGame()
	{
		GameScene.Start();
		// An old-format save under "savegame" with 3 slurpies, and unreadable text under the
		// current key, so loading must fall back.
		GameState old = new GameState();
		old.GameSaveVersion = "1.2.0";
		old.DerpySlurps = 3;
		Serializer.Save("savegame", old);
		PlayerPrefs.SetString("SDEvoSavegame", "not a save");
		// The current key can't be read, so the game loads the old key's save, keeping its unique
		// id and slurpies.
		GameScene.Start(true);
		Assert.Equal((string)old.GameSaveUniqueId, (string)GameScene.G.GameSaveUniqueId);
		Assert.Equal(3d, (double)GameScene.G.DerpySlurps);
		Assert.Contains("savegame loaded", Engine.Log);

		// With the old key gone and the current one still unreadable, a new game with a new id
		// starts.
		PlayerPrefs.DeleteKey("savegame");
		PlayerPrefs.SetString("SDEvoSavegame", "not a save");
		GameScene.Start(true);
		Assert.NotEqual((string)old.GameSaveUniqueId, (string)GameScene.G.GameSaveUniqueId);
		Assert.Contains("no savegame found, using defaults", Engine.Log);
	}

	[Fact]
	public void J03_IntroShowsPlayOnceServerTimeIsKnownAndPlayStartsTheGame()
	{
		GameScene.Start();
		// WELCOME runs first; the intro's Play button shows once it is finished and the server has
		// answered.
		GameScene.Until(() => TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.WELCOME, 5f);
		GameScene.FinishDialog();
		IntroController intro = Intro;
		Assert.True(GameScene.Until(() => intro.PlayOrRetryButton.gameObject.activeSelf, 10f));
		Assert.Equal("Sync Complete!", intro.ServerSyncLabel.text);
		Assert.Equal("Play !", intro.PlayOrRetryButtonLabel.text);
		Assert.False(intro.PlayAnywayButton.gameObject.activeSelf);
		// Progress stays paused until Play is pressed.
		Assert.True(GameController.Instance.PauseProgress);
		intro.PlayOrRetryButtonPressed();
		Assert.True(GameScene.Until(() => intro == null, 5f));
		Assert.False(GameController.Instance.OnSplashScreen);
		Assert.False(GameController.Instance.PauseProgress);
		// Play removes the intro, unpauses progress and starts the breeding intro.
		Assert.Equal(DIALOG_SEQUENCE.BREEDING_INTRO, TutorialController.Instance.CurrentDialogSequence);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J03_AConsolePlayerPassesWelcomeAndPlayWithClickLines()
	{
		GameScene.Start();
		Assert.True(GameScene.Until(() => TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.WELCOME, 5f));
		// At most 30 page clicks, one second apart, stopping as soon as WELCOME ends, so a dialog
		// that never ends cannot loop forever.
		for (int i = 0; i < 30 && TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.WELCOME; i++)
		{
			GameHost.Command("click DialogController.PageButtonPressed");
			GameScene.Step(1f);
		}
		Assert.True(GameScene.Until(() => Intro.PlayOrRetryButton.gameObject.activeSelf, 10f));
		GameHost.Command("click IntroController.PlayOrRetryButtonPressed");
		Assert.True(GameScene.Until(() => Intro == null, 5f));
		Assert.Contains("click: IntroController.PlayOrRetryButtonPressed", Engine.Log);
		Assert.Equal(DIALOG_SEQUENCE.BREEDING_INTRO, TutorialController.Instance.CurrentDialogSequence);
		// A click after the intro is gone logs the missing target instead of throwing.
		GameHost.Command("click IntroController.PlayOrRetryButtonPressed");
		GameScene.Step(0.1f);
		Assert.Contains("click: no IntroController.PlayOrRetryButtonPressed in the scene", Engine.Log);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J04_NoTimeServerOffersRetryAndPlayAnywayThenResyncsEveryMinute()
	{
		// The stand-in time server's address, started here if no test has started it yet.
		string server = TimeServer.Start();
		// A port just freed by ClosedPortUrl has nothing listening, so every request fails to
		// connect.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", ClosedPortUrl());
		try {
			IntroController intro = StartUntilRetryAndPlayAnyway();
			Assert.StartsWith("Couldn't get internet time", intro.ServerSyncLabel.text);
			// Each sync round makes three attempts: 3 errors logged, then 6 after one retry.
			Assert.Equal(3, LogCount("couldn't get server time error"));
			Assert.Contains("failed to get server time, can't calculate offline progress", Engine.Log);

			// Retry hides Play Anyway until the new round fails.
			intro.PlayOrRetryButtonPressed();
			Assert.False(intro.PlayAnywayButton.gameObject.activeSelf);
			Assert.True(GameScene.Until(() => intro.PlayAnywayButton.gameObject.activeSelf, 10f));
			Assert.Equal(6, LogCount("couldn't get server time error"));

			intro.PlayAnywayButtonPressed();
			Assert.True(GameScene.Until(() => intro == null, 5f));
			Assert.False(GameController.Instance.PauseProgress);
			// The 11 s let an autosave run; with no server time known, it stores
			// DateTime.MinValue.
			GameScene.Step(11f);
			Assert.Equal(DateTime.MinValue, Serializer.Load("SDEvoSavegame").LastKnownServerTime);
		} finally {
			// The working server is restored here so the retry below can succeed.
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
		}
		// The minute's retry starts inside Until, whose frames give the request real time before its
		// 3-second (game time) timeout.
		GameScene.Step(45f);
		Assert.True(GameScene.Until(() => LogCount("got server time") == 1, 19f));
		Assert.NotEqual(DateTime.MinValue, GameController.Instance.CurrentServerTime());
	}

	[Fact]
	public void J04_ATimeAnswerThatIsNoNumberOffersRetryAndPlayAnyway()
	{
		string server = TimeServer.Start();
		// A local server that answers with an empty body, which can't be read as a time.
		HttpListener blank = LaterTimeServer(0, out string url, "");
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
		try {
			IntroController intro = StartUntilRetryAndPlayAnyway();
			// Each of the three attempts logs the unreadable answer.
			Assert.Equal(3, LogCount("invalid unix time stamp"));
		} finally {
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
			blank.Stop();
		}
	}

	[Fact]
	public void J04_TimeIsSyncedAgainEveryFiveMinutes()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		int syncs = LogCount("got server time");
		// 295 s in half-second steps bring no new sync; the next arrives within 15 s after, near
		// the 300 s mark.
		GameScene.Step(295f, 0.5f);
		Assert.Equal(syncs, LogCount("got server time"));
		Assert.True(GameScene.Until(() => LogCount("got server time") == syncs + 1, 15f));
	}

	[Fact]
	public void J06_J07_TimeAwayBecomesAPausedTimeWarpOnResume()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		// Offline time counts only once the production intro is done (J07 shows the case without
		// it).
		TutorialController.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.PRODUCTION_INTRO);
		// Pausing stores the last known server time, which must lie within 30 s of this machine's
		// clock.
		Engine.Broadcast("OnApplicationPause", true);
		Assert.InRange((GameScene.G.LastKnownServerTime - DateTime.UtcNow).TotalSeconds, -30, 30);
		// A server 3600 s ahead reads as an hour away, turned into a paused time warp of about an
		// hour.
		ResumeWithServerAhead(3600);
		Assert.Contains("unpaused", Engine.Log);
		Assert.InRange(TimeWarpLeft(), 3590f, 3610f);
		Assert.True(PowersController.Instance.TimeWarpPaused);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J07_OfflineTimeNeedsTheProductionIntroAndTwoMinutesIsCappedAndTopsUpTheWarp()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		Engine.Broadcast("OnApplicationPause", true);
		// Without the production intro, an hour away gives no warp.
		ResumeWithServerAhead(3600);
		Assert.Equal(0f, TimeWarpLeft());
		TutorialController.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.PRODUCTION_INTRO);
		Engine.Broadcast("OnApplicationPause", true);
		// Time away is measured from the server time stored at the pause, which already ran 3600 s
		// ahead: 3660 - 3600 = 60 s, under two minutes.
		ResumeWithServerAhead(3600 + 60);
		Assert.Contains(Engine.Log, l => l.StartsWith("not offline long enough"));
		Assert.Equal(0f, TimeWarpLeft());
		Engine.Broadcast("OnApplicationPause", true);
		// A day away is cut down to the cap, giving 10800 s.
		ResumeWithServerAhead(3660 + 86400);
		Assert.InRange(TimeWarpLeft(), 10799f, 10801f);  // (2 h + 1 h) with no Fortua level and no Sands of Time
		Engine.Broadcast("OnApplicationPause", true);
		ResumeWithServerAhead(3660 + 2 * 86400);
		// Another capped day adds 10800 to the unused warp, 21600 in all, so offline time tops up
		// the remaining warp rather than replacing it.
		Assert.InRange(TimeWarpLeft(), 21599f, 21601f);
		Assert.True(PowersController.Instance.TimeWarpPaused);
		Assert.Empty(Engine.Exceptions);
	}

	static float TimeWarpLeft()
	{
		ActivePowerItem warp = GameScene.G.ActivePowers.Find(p => p.PowerType == POWER_TYPE.TIME_WARP);
		// Zero when no time-warp power is active.
		return warp == null ? 0f : (float)warp.ActiveTimeRemaining;
	}

	// The app comes back while the time server's clock is aheadSeconds ahead of this machine's.
	static void ResumeWithServerAhead(long aheadSeconds)
	{
		// The current address is kept so it can be restored; the ahead server lives only for this
		// resume.
		string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		HttpListener later = LaterTimeServer(aheadSeconds, out string url);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
		try {
			int syncs = LogCount("got server time");
			Engine.Broadcast("OnApplicationPause", false);
			// Waits for the resume's sync in the log, then 0.3 s for the offline result to be
			// applied.
			Assert.True(GameScene.Until(() => LogCount("got server time") > syncs, 10f));
			GameScene.Step(0.3f);
		} finally {
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
			later.Stop();
		}
	}

	[Fact]
	public void J08_AutosaveEveryTenSecondsExceptDuringAnEvolve()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		// After 10 s the save holds these cookies and a server time within 30 s of now.
		GameScene.G.UpdateCookies(1234, true, false);
		GameScene.Step(10f);
		GameState saved = Serializer.Load("SDEvoSavegame");
		Assert.Equal((double)GameScene.G.Cookies, (double)saved.Cookies);
		Assert.InRange((saved.LastKnownServerTime - DateTime.UtcNow).TotalSeconds, -30, 30);
		// During an evolve the autosave skips, so the saved cookies stay at the earlier value.
		PopulationController.Instance.InEvolve = true;
		GameScene.G.UpdateCookies(1, true, false);
		GameScene.Step(10f);
		Assert.Equal((double)saved.Cookies, (double)Serializer.Load("SDEvoSavegame").Cookies);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J09_GameTickCountsTimeAndRegainsEnergyOnlyAfterPlay()
	{
		GameScene.Start();
		// Before Play, three seconds add nothing to the elapsed-time stat.
		GameScene.Step(3f);
		Assert.Equal(0d, Elapsed());
		GameScene.PlayIntro();
		// From 50, ten seconds regain about 5 energy, 0.5 per second.
		GameScene.G.Energy = 50f;
		double t0 = Elapsed();
		GameScene.Step(10f);
		Assert.InRange(Elapsed() - t0, 9.9, 10.1);
		Assert.InRange((float)GameScene.G.Energy, 54.9f, 55.1f);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J11_EscapeClosesAPanelElseAsksAndConfirmingSavesAndQuits()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameScene.FinishDialog();
		GameMenuController.Instance.OpenSettings();
		GameScene.Step(0.5f);
		// The first Escape closes the open settings panel without asking anything.
		Engine.PressKeys("Escape");
		GameScene.Step(1f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<SettingsPanelController>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<PopupController>());

		// The key is deleted so the save made when the quit prompt opens, before any confirmation,
		// can be seen.
		PlayerPrefs.DeleteKey("SDEvoSavegame");
		Engine.PressKeys("Escape");
		GameScene.Step(0.5f);
		PopupController popup = UnityEngine.Object.FindObjectOfType<PopupController>();
		Assert.Equal("[FF4444]Quit?", popup.PanelTitle.text);
		Assert.True(PlayerPrefs.HasKey("SDEvoSavegame"));
		Assert.False(Engine.QuitRequested);
		popup.ConfirmButtonPressed();
		Assert.True(Engine.QuitRequested);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J12_FocusLossCancelsADrag()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameScene.FinishDialog();
		// a card of the first Derp bred
		Func<StandardCreatureCardController> card = () => UnityEngine.Object.FindObjectOfType<StandardCreatureCardController>();
		// Polls every 0.1 s for up to 120 s until the card and its creature exist.
		Assert.True(GameScene.Until(() => card() != null && card().Creature != null, 120f, 0.1f));
		card().OnPress();
		card().BackgroundSprite.GetComponent<PrinerexUIDragDropItem>().StartDragging();
		Assert.True(card().CardRotation.enabled);
		// The count is taken first, so the check is that the focus loss adds no exception.
		int exceptions = Engine.Exceptions.Count;
		Engine.Broadcast("OnApplicationFocus", false);
		Assert.False(card().CardRotation.enabled);
		Assert.Null(GlobalUIController.Instance.CurrentPressedCreatureCardController);
		Assert.False(GameController.Instance.ApplicationHasFocus);
		Assert.Equal(exceptions, Engine.Exceptions.Count);
	}

	[Fact]
	public void J13_J14_J17_J18_ExportHardResetAndImportBringsTheGameBack()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameScene.FinishDialog();
		// Read already: the first-slurpy dialog would otherwise open a moment later and close the panels.
		TutorialController.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.FIRST_SLURPY_EARNED);
		// Seven slurpies and the save's unique id are what the round trip must keep.
		GameScene.G.UpdateSlurpies(7, true, false);
		string id = GameScene.G.GameSaveUniqueId;
		string export = OpenImportExport().TextInput.value;
		GameState exported = Serializer.GameStateFromExportString(export);
		Assert.Equal(7d, (double)exported.DerpySlurps);
		Assert.Equal(id, (string)exported.GameSaveUniqueId);

		GameMenuController.Instance.OpenSettings();
		GameScene.Step(0.5f);
		UnityEngine.Object.FindObjectOfType<SettingsPanelController>().ResetGameButtonPressed();
		GameScene.Step(0.5f);
		UnityEngine.Object.FindObjectOfType<PopupController>().ConfirmButtonPressed();
		GameScene.Step(1f);
		Assert.Equal(0d, (double)GameScene.G.DerpySlurps);
		// The reset keeps WELCOME as the only finished dialog, keeps the unique id, writes a
		// zeroed save and pauses until Play.
		Assert.Empty(GameScene.G.DialogsFinished.Where(d => d != (int)DIALOG_SEQUENCE.WELCOME));
		Assert.Equal(id, (string)GameScene.G.GameSaveUniqueId);
		Assert.Equal(0d, (double)Serializer.Load("SDEvoSavegame").DerpySlurps);
		Assert.True(GameController.Instance.PauseProgress);
		GameScene.PlayIntro();

		ImportExportPanelController panel = OpenImportExport();
		// Importing the export brings back 7 slurpies and saves at once; progress pauses again
		// until Play.
		panel.TextInput.value = export;
		panel.ImportButtonPressed();
		GameScene.Step(0.5f);
		Assert.Equal(7d, (double)GameScene.G.DerpySlurps);
		Assert.Equal(7d, (double)Serializer.Load("SDEvoSavegame").DerpySlurps);
		Assert.Equal("Save Game Imported!", NotificationController.Instance.notificationPanelController.NotificationLabel.text);
		Assert.True(GameController.Instance.PauseProgress);
		GameScene.PlayIntro();
		Assert.Equal(7d, (double)GameScene.G.DerpySlurps);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J14_ImportRefusesBadTextAndLessProgress()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameScene.FinishDialog();
		ImportExportPanelController panel = OpenImportExport();
		string older = panel.TextInput.value;
		string info = panel.InfoLabel.text;
		panel.TextInput.value = "This is not a save game!";
		panel.ImportButtonPressed();
		Assert.Equal("Unable to load game from input text.", panel.InfoLabel.text);
		Assert.False(panel.ImportButton.isEnabled);
		// Bad text shows an error and disables import; 3.5 s later the info text and the button
		// are back, and the box no longer holds the bad text.
		GameScene.Step(3.5f);
		Assert.Equal(info, panel.InfoLabel.text);
		Assert.True(panel.ImportButton.isEnabled);
		Assert.NotEqual("This is not a save game!", panel.TextInput.value);

		// One more slurpy makes the older export less progress, so its import is refused.
		GameScene.G.UpdateSlurpies(1, true, false);
		panel.TextInput.value = older;
		panel.ImportButtonPressed();
		Assert.Equal("Imported game has the same or less progress than current, not loading it.", panel.InfoLabel.text);
		Assert.Equal(1d, (double)GameScene.G.DerpySlurps);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J31_ReleaseNotesShowOnceForANewVersion()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		Assert.Null(UnityEngine.Object.FindObjectOfType<ScrollingTextPanelController>());
		// The first run records the current version as seen, so no notes show.
		Assert.Equal("v1.3.0", GameScene.G.GetStringPlayerPref("USER_PREF_LAST_APP_RELEASE_NOTES_VERSION_SEEN", null));
		// With an older version recorded as seen, the next start shows the notes.
		GameScene.G.SetStringPlayerPref("USER_PREF_LAST_APP_RELEASE_NOTES_VERSION_SEEN", "v1.2");
		DataController.Instance.SaveGame();
		GameScene.Start(true);
		ScrollingTextPanelController notes = UnityEngine.Object.FindObjectOfType<ScrollingTextPanelController>();
		Assert.Equal("Update Notes", notes.PanelTitle.text);
		Assert.StartsWith("[00FF00]v1.3[-] - June 20th", notes.ScrollingTextLabel.text);
		// 11 s let an autosave store the current version as seen, so the start after it shows
		// nothing.
		GameScene.Step(11f);
		GameScene.Start(true);
		Assert.Null(UnityEngine.Object.FindObjectOfType<ScrollingTextPanelController>());
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// The game-time stat that J09 checks.
	/// </summary>
	static double Elapsed() { return GameScene.G.GetPlayerStat(PLAYER_STAT_TYPE.GAME_TIME_ELAPSED).StatValue; }

	static ImportExportPanelController OpenImportExport()
	{
		// Save games, then import/export; each panel needs half a second to appear.
		GameMenuController.Instance.OpenSaveGames();
		GameScene.Step(0.5f);
		UnityEngine.Object.FindObjectOfType<SaveGamesPanelController>().ImportExportButtonPressed();
		GameScene.Step(0.5f);
		return UnityEngine.Object.FindObjectOfType<ImportExportPanelController>();
	}

	// A start whose time sync fails: WELCOME paged, then the intro offers Retry and Play Anyway.
	static IntroController StartUntilRetryAndPlayAnyway()
	{
		GameScene.Start();
		GameScene.Until(() => TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.WELCOME, 5f);
		GameScene.FinishDialog();
		IntroController intro = Intro;
		// Up to 10 s for the three attempts to fail and Play Anyway to appear.
		Assert.True(GameScene.Until(() => intro.PlayAnywayButton.gameObject.activeSelf, 10f));
		Assert.Equal("Retry", intro.PlayOrRetryButtonLabel.text);
		return intro;
	}

	static string ClosedPortUrl()
	{
		// Port 0 lets the OS choose a free port; stopping the listener frees it again, leaving a
		// URL where nothing listens until LaterTimeServer binds it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return "http://127.0.0.1:" + port;
	}

	// A time server of the test's own on 127.0.0.1 whose clock runs aheadSeconds ahead: time away, as the game sees it;
	// or one that answers `answer` instead.
	static HttpListener LaterTimeServer(long aheadSeconds, out string url, string answer = null)
	{
		url = ClosedPortUrl();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(url + "/");
		listener.Start();
		// Serves requests until Stop makes GetContext throw, which the empty catch ends;
		// IsBackground keeps the thread from holding the process open.
		new Thread(() => {
			try {
				while (true) {
					HttpListenerContext c = listener.GetContext();
					// Answers with the current Unix seconds plus aheadSeconds as ASCII text, or
					// with answer when it is given, such as the empty body in J04.
					byte[] body = Encoding.ASCII.GetBytes(answer ?? (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + aheadSeconds).ToString());
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			} catch (Exception) { }
		}) { IsBackground = true }.Start();
		return listener;
	}
}
