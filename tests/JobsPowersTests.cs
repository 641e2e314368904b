/*
 * Drives the game's main scene through its own handlers, simulated key presses and stepped frames
 * to check powers, potions, the Time Warp, the auto-power toggles and the hot keys. Each test
 * starts from NewGame, which plays the intro and can mark tutorial dialogs done and reload through
 * a save, so the test sees the state a load restores. Unlock grants powers through their research
 * and the unlocked list. The helpers keep no state of their own and read the scene's singletons on
 * each call, so a test that reloads with GameScene.Start(true) has to take GameScene.G again
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Powers, potions, the Time Warp and the hot keys, run from the main scene as the host loads it:
// menus through the handlers their buttons call, keys through Input, timers by stepping frames.
public class JobsPowersTests
{
	// The tutorial up to the four screens, a scouted and a conquered tile and a first research.
	static readonly DIALOG_SEQUENCE[] Tutorial = {
		DIALOG_SEQUENCE.LEADERING_INTRO, DIALOG_SEQUENCE.SACRIFICE_INTRO, DIALOG_SEQUENCE.POWERS_INTRO, DIALOG_SEQUENCE.PRODUCTION_INTRO,
		DIALOG_SEQUENCE.NODE_POPULATION_UPGRADE, DIALOG_SEQUENCE.WARFARE_INTRO, DIALOG_SEQUENCE.TILE_SCOUTED, DIALOG_SEQUENCE.TILE_CONQUERED,
		DIALOG_SEQUENCE.RESEARCH_INTRO, DIALOG_SEQUENCE.RESEARCH_COMPLETED
	};

	/// <summary>
	/// Read on every use instead of cached, so it follows whatever controller the scene holds after
	/// a restart.
	/// </summary>
	static PowersController Powers { get { return PowersController.Instance; } }
	/// <summary>
	/// NONE means no dialog is running, and every dialog loop here waits for it.
	/// </summary>
	static DIALOG_SEQUENCE Dialog { get { return TutorialController.Instance.CurrentDialogSequence; } }

	static void PlayOn()
	{
		// Finishing one dialog can start another, so the loop below runs until none is left.
		GameScene.PlayIntro();
		while (Dialog != DIALOG_SEQUENCE.NONE) GameScene.FinishDialog();
	}

	// A new game past the intro with the given dialogs done (saved and loaded again, as a player
	// who got so far comes back), no dialog running.
	static GameState NewGame(params DIALOG_SEQUENCE[] done)
	{
		// A plain start and intro come first; with no dialogs given the game is never saved or
		// reloaded, as in the screen-keys test.
		GameScene.Start();
		PlayOn();
		if (done.Length > 0) {
			// Marking the dialogs done and then saving and loading puts them into the saved game,
			// so the load restores them like any other progress.
			TutorialController.Instance.AddDialogSequencesAsComplete(done);
			DataController.Instance.SaveGame();
			GameScene.Start(true);
			// The load can queue its own dialogs, which are played through as well.
			PlayOn();
		}
		// Taken only after the last Start, because a load replaces the game state.
		return GameScene.G;
	}

	// Unlocks powers as their research does, so a load unlocks them again.
	static void Unlock(params POWER_TYPE[] types)
	{
		// Completing the granting research once means a reload derives the unlock again, and the
		// AddRange below unlocks them for the running session straight away.
		foreach (ResearchItem ri in GameScene.G.ResearchItems)
			if (ri.ResearchData.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER && types.Contains(ri.ResearchData.PowerGranted)) ri.CompletedCount = 1;
		GameScene.G.UnlockedPowers.AddRange(types);
	}

	/// <summary>
	/// The half-second step lets the key handler, and any menu, dialog or toast it raises, run
	/// before the caller asserts. Tests that must see the very first frames call Engine.PressKeys
	/// themselves.
	/// </summary>
	static void Key(string keys) { Engine.PressKeys(keys); GameScene.Step(0.5f); }

	/// <summary>
	/// Null when the power is not active, which the tests use as their check that it is off; Left
	/// needs an active power, since it reads through this result.
	/// </summary>
	static ActivePowerItem Active(POWER_TYPE t) { return GameScene.G.ActivePowers.Find(a => a.PowerType == t); }
	static float Left(POWER_TYPE t) { return Active(t).ActiveTimeRemaining; }
	/// <summary>
	/// Null once the power's timer is gone from the controller's list.
	/// </summary>
	static PowerTimerController Timer(POWER_TYPE t) { return Powers.PowerTimerControllers.Find(p => p.power.PowerType == t); }
	static double Stat(PLAYER_STAT_TYPE t) { return GameScene.G.GetPlayerStat(t).StatValue; }
	/// <summary>
	/// Unity returns null when no object of the type exists, which is how closed panels are
	/// detected.
	/// </summary>
	static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	// The open menu's buttons by their icon.
	static Dictionary<string, T> Buttons<T>() where T : ActionButtonController
	{
		// The short step gives the menu time to spawn its buttons before they are collected.
		GameScene.Step(0.2f);
		// Buttons are keyed by sprite name, so ToDictionary throws if two buttons of the same type
		// share an icon or if two menus are open at once.
		return UnityEngine.Object.FindObjectsOfType<T>().ToDictionary(b => b.ButtonSprite.spriteName);
	}
	/// <summary>
	/// OpenActionMenu toggles, as the first test shows, so this expects the powers menu to be
	/// closed when called.
	/// </summary>
	static Dictionary<string, PowerActionButtonController> PowerMenu() { Powers.OpenActionMenu(); return Buttons<PowerActionButtonController>(); }

	// Steps the frames and gathers the toasts shown meanwhile.
	static List<string> Toasts(float seconds)
	{
		// Samples the notification label every tenth of a second while stepping the engine.
		UILabel label = NotificationController.Instance.notificationPanelController.NotificationLabel;
		List<string> seen = new List<string>();
		for (float t = 0; t < seconds; t += 0.1f) {
			// Text is recorded only while the label is shown and only when it differs from the
			// last entry, so a toast held across many samples appears once.
			if (label.gameObject.activeInHierarchy && label.text != seen.LastOrDefault()) seen.Add(label.text);
			Engine.Step(0.1f);
		}
		return seen;
	}

	// New unassigned derps, by Insta Breed's hot key.
	static List<StandardCreatureCardController> InstaBreed(int count)
	{
		// Energy is refilled before each press so the power's cost never refuses a breed, and each
		// Key call steps half a second.
		for (int i = 0; i < count; i++) { GameScene.G.Energy = 100; Key("I"); }
		GameScene.Step(0.5f);
		// Returns every unassigned card, including any derps that were unassigned before these
		// breeds.
		return PopulationController.Instance.UnassignedCreatureCardControllers.ToList();
	}

	[Fact]
	public void OpenThePowersMenuAndUseEachKindOfPower()
	{
		GameState g = NewGame(Tutorial);
		// Six powers are unlocked, and the menu below shows seven buttons, Insta Breed's among
		// them.
		Unlock(POWER_TYPE.PATCH_UP, POWER_TYPE.HEART_BURN, POWER_TYPE.SUGAR_RUSH, POWER_TYPE.WOOHOO_JUICE, POWER_TYPE.BOOT_CAMP, POWER_TYPE.FIRST_STRIKE);

		Dictionary<string, PowerActionButtonController> menu = PowerMenu();
		// Both sides are sorted because FindObjectsOfType gives no promised order.
		Assert.Equal(new[] { "Patch", "Population Icon", "boot camp icon", "heartburn", "Love Potion", "ninja", "sugar cubes" }.OrderBy(s => s), menu.Keys.OrderBy(s => s));
		// The label's cost of 20 matches the drop from 100 to 80 energy when the power is used
		// below.
		Assert.Equal("20", menu["heartburn"].PowerCostLabel.text);
		Assert.Equal(ACTIONABLE.NO, menu["Patch"].Actionable);  // nobody is wounded
		// Its button pressed again closes it.
		Powers.OpenActionMenu();
		// A full second lets the closing menu leave the scene before the check.
		GameScene.Step(1f);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<PowerActionMenuController>());
		// Reopened because the second OpenActionMenu call closed it.
		menu = PowerMenu();

		// A timed power: energy spent, its multiplier set, a timer shown; the menu closes.
		g.Energy = 100;
		// ExecuteCallback is what the button runs when pressed.
		menu["heartburn"].ExecuteCallback();
		// With an int third argument xUnit compares to that many decimal places, here one.
		Assert.Equal(80d, (double)g.Energy, 1);
		Assert.Equal(60f, Left(POWER_TYPE.HEART_BURN), 1);
		Assert.Equal(2f, Powers.HeartBurnBenefitMultiplier);
		// The timer label shows whole minutes: 60 seconds reads "1m", as 600 reads "10m" and 120
		// reads "2m" in later tests.
		Assert.Equal("1m", Timer(POWER_TYPE.HEART_BURN).TimerLabel.text);
		GameScene.Step(1f);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<PowerActionMenuController>());

		// Insta Breed: a new derp.
		int derps = g.Creatures.Count;
		PowerMenu()["Population Icon"].ExecuteCallback();
		Assert.Equal(derps + 1, g.Creatures.Count);
		// The summoned-derps stat reads 1, so this Insta Breed is the game's first.
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.DERPS_SUMMONED));

		// Patch Up heals the wounded.
		Creature hurt = g.Creatures[0];
		// One hit point makes this derp wounded, which is what turns the Patch button from NO to
		// YES.
		hurt.CurrentHP = 1;
		menu = PowerMenu();
		Assert.Equal(ACTIONABLE.YES, menu["Patch"].Actionable);
		menu["Patch"].ExecuteCallback();
		Assert.Equal((double)hurt.MaxHP, (double)hurt.CurrentHP);

		// Heart Burn, Insta Breed and Patch Up make the three uses counted.
		Assert.Equal(3d, Stat(PLAYER_STAT_TYPE.POWERS_USED));
		// Engine.Exceptions gathers exceptions raised during the run, and each test that checks it
		// expects none.
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PowerRulesRefusalsDialogsAndTheHourCap()
	{
		GameState g = NewGame(Tutorial);
		// The power is taken from game data, so these calls bypass the menu and its actionable
		// checks.
		Power sugarRush = DataController.Instance.GameData.Powers.Find(p => p.PowerType == POWER_TYPE.SUGAR_RUSH);

		// Locked: nothing happens.
		g.Energy = 100;
		// Sugar Rush has not been unlocked yet in this test.
		Powers.TryToTriggerPower(sugarRush);
		Assert.Null(Active(POWER_TYPE.SUGAR_RUSH));
		Assert.Equal(100d, (double)g.Energy, 1);

		// Too dear: nothing happens.
		Unlock(POWER_TYPE.SUGAR_RUSH);
		// 24 energy is less than the cost, so nothing is charged and no power starts.
		g.Energy = 24;
		Powers.TryToTriggerPower(sugarRush);
		Assert.Null(Active(POWER_TYPE.SUGAR_RUSH));

		// Spending down below 10 energy tells the player.
		g.Energy = 30;
		Powers.TryToTriggerPower(sugarRush);
		Assert.NotNull(Active(POWER_TYPE.SUGAR_RUSH));
		GameScene.Step(0.5f);
		Assert.Equal(DIALOG_SEQUENCE.ERROR_OUT_OF_ENERGY, Dialog);
		// FinishDialog is given the moves the dialog asks of the player: open the potions menu,
		// then drink with Shift+1.
		GameScene.FinishDialog(PotionsMenuController.Instance.OpenActionMenu, () => Key("LeftShift+Alpha1"));
		Assert.Equal(4, (int)g.PotionCountEnergy);  // five given while the menu line waited, one drunk

		// Insta Breed with no room: no derp, and the population dialog (no cookies made yet).
		g.Energy = 100;
		// A limit equal to the current count leaves no room for another derp.
		g.PopulationLimit = g.Creatures.Count;
		int derps = g.Creatures.Count;
		Key("I");
		Assert.Equal(derps, g.Creatures.Count);
		// The refused breed charges no energy.
		Assert.Equal(100d, (double)g.Energy, 1);
		// The no-cookies variant of the dialog is chosen because nothing has been produced yet.
		Assert.Equal(DIALOG_SEQUENCE.ERROR_POP_LIMIT_REACHED_NO_COOKIES, Dialog);
		GameScene.FinishDialog();

		// Stacked time stops at an hour, except the Time Warp's.
		Active(POWER_TYPE.SUGAR_RUSH).ActiveTimeRemaining = 3590f;
		Powers.SugarRushTriggered();
		Assert.Equal(3600f, Left(POWER_TYPE.SUGAR_RUSH));
		// Six seconds of sampling give this toast its turn behind those already queued.
		Assert.Contains("Sugar Rush Max Time Hit!", Toasts(6f));  // after the potion's toasts
		// Two warps of 3000 add to 6000, above the hour that clamps other powers.
		Powers.TimeWarpTriggered(3000);
		Powers.TimeWarpTriggered(3000);
		Assert.Equal(6000f, Left(POWER_TYPE.TIME_WARP));
	}

	[Fact]
	public void TimedPowersStackCountDownOnTheirTimersAndEnd()
	{
		GameState g = NewGame(Tutorial);
		Unlock(POWER_TYPE.WOOHOO_JUICE);
		g.Energy = 100;
		// Two triggers stack on one active item: 60 plus 60 gives 120 seconds and one timer, not
		// two.
		Powers.LovePotionTriggered();
		Powers.LovePotionTriggered();
		Assert.Equal(120f, Left(POWER_TYPE.WOOHOO_JUICE), 1);
		Assert.Single(Powers.PowerTimerControllers);
		Assert.Equal("2m", Timer(POWER_TYPE.WOOHOO_JUICE).TimerLabel.text);
		// The breeding time is 15 while the power runs and returns to 30 when it ends, so the
		// power halves it.
		Assert.Equal(15f, (float)PopulationController.Instance.CurrentBreedingTime);  // twice as fast

		// After 30 seconds, 120 falls to 90, within half a second of tolerance.
		GameScene.Step(30f);
		Assert.Equal(90f, Left(POWER_TYPE.WOOHOO_JUICE), 0.5f);

		// The timer stands still while progress is paused.
		GameController.Instance.PauseProgress = true;
		GameScene.Step(10f);
		Assert.Equal(90f, Left(POWER_TYPE.WOOHOO_JUICE), 0.5f);
		GameController.Instance.PauseProgress = false;

		// 91 seconds passes the 90 left, so the power ends, its timer goes and its multiplier
		// returns to 1.
		GameScene.Step(91f);
		Assert.Null(Active(POWER_TYPE.WOOHOO_JUICE));
		Assert.Empty(Powers.PowerTimerControllers);
		Assert.Equal(1f, Powers.WoohooJuiceBenefitMultiplier);
		Assert.Equal(30f, (float)PopulationController.Instance.CurrentBreedingTime);

		// Gene Genie's timer counts spawns and ends with the last.
		g.GeneGenieSpawns = 1;
		Powers.AddGeneGeniePowerTimer();
		Assert.Equal("1 left", Timer(POWER_TYPE.GENE_GENIE).TimerLabel.text);
		g.GeneGenieSpawns = 0;
		GameScene.Step(0.5f);
		Assert.Null(Timer(POWER_TYPE.GENE_GENIE));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TheTimeWarpIsGrantedConsumedInBulkPausedAndResumed()
	{
		GameState g = NewGame(Tutorial);
		// A new warp starts paused, so its time is only used once the player runs it.
		Powers.TimeWarpTriggered(600);
		Assert.True(Powers.TimeWarpPaused);
		Assert.Equal("10m", Timer(POWER_TYPE.TIME_WARP).TimerLabel.text);
		// The first warp explains itself.
		GameScene.Step(0.5f);
		Assert.Equal(DIALOG_SEQUENCE.TIME_WARP, Dialog);
		while (Dialog != DIALOG_SEQUENCE.NONE) GameScene.FinishDialog();

		// Paused, it is neither used nor run down by the clock.
		GameScene.Step(2f);
		Assert.Equal(600f, Left(POWER_TYPE.TIME_WARP));

		// T runs it: each frame hands seconds of game time to the game.
		double played = Stat(PLAYER_STAT_TYPE.GAME_TIME_ELAPSED);
		// Pressed directly instead of through Key, so Toasts sees the toast from the first frame.
		Engine.PressKeys("T");
		List<string> toasts = Toasts(1f);
		Assert.False(Powers.TimeWarpPaused);
		Assert.Contains("Time Warp!", toasts);
		// One real second uses between 20 and 40 warp seconds.
		float used = 600f - Left(POWER_TYPE.TIME_WARP);
		Assert.InRange(used, 20f, 40f);
		// Game time grows by the warp seconds used plus at most two for the real time that passed.
		Assert.InRange(Stat(PLAYER_STAT_TYPE.GAME_TIME_ELAPSED) - played, used, used + 2);

		// T pauses it again.
		Engine.PressKeys("T");
		Assert.Contains("Time Warp Paused", Toasts(3f));
		float left = Left(POWER_TYPE.TIME_WARP);
		GameScene.Step(2f);
		Assert.Equal(left, Left(POWER_TYPE.TIME_WARP));

		// A tap on its timer resumes it; it runs to its end and the timer goes.
		Timer(POWER_TYPE.TIME_WARP).TimerButtonPressed();
		// Until polls the condition every 0.1 seconds for up to 30 and returns whether it became
		// true.
		Assert.True(GameScene.Until(() => Active(POWER_TYPE.TIME_WARP) == null, 30f, 0.1f));
		Assert.Null(Timer(POWER_TYPE.TIME_WARP));
		// The whole warp of 600 seconds went into game time, plus some real seconds on top.
		Assert.InRange(Stat(PLAYER_STAT_TYPE.GAME_TIME_ELAPSED) - played, 600, 640);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ActivePowersAndTheAutoSettingsComeBackAfterALoad()
	{
		// The Time Warp dialog is marked done too, so the warp below raises no dialog before the
		// save.
		GameState g = NewGame(Tutorial.Append(DIALOG_SEQUENCE.TIME_WARP).ToArray());
		Unlock(POWER_TYPE.BOOT_CAMP, POWER_TYPE.FIRST_STRIKE, POWER_TYPE.REAPER, POWER_TYPE.ANGEL, POWER_TYPE.GENERAL);
		g.Energy = 100;
		Powers.BootCampTriggered();
		Powers.FirstStrikeTriggered();
		// One potion each for Shift+3 and Shift+2 below; the breeding potion sets the Gene Genie
		// count to 20 checked after the load.
		g.PotionCountHotMinute = 1;
		g.PotionCountBreeding = 1;
		Key("LeftShift+Alpha3");
		Key("LeftShift+Alpha2");
		Powers.TimeWarpTriggered(6000);
		// Running at the save, yet the load restores the warp paused.
		Key("T");  // running when saved
		Key("R"); Key("R");  // Reaper on, then off
		Key("A"); Key("A");  // Angel: promote green stats only
		Key("G"); Key("G");  // General: aggressive
		Key("K");  // auto-sacrifice on
		// Remaining times at save, compared per power after the load.
		Dictionary<POWER_TYPE, float> saved = g.ActivePowers.ToDictionary(a => a.PowerType, a => (float)a.ActiveTimeRemaining);
		double energy = g.Energy;
		DataController.Instance.SaveGame();

		// Every controller now holds loaded state, so the game state is read again.
		GameScene.Start(true);
		g = GameScene.G;
		Assert.Equal(saved.Keys.OrderBy(k => k), g.ActivePowers.Select(a => a.PowerType).OrderBy(k => k));
		foreach (ActivePowerItem a in g.ActivePowers) {
			// Half a second of tolerance covers frames that ran around the save and load.
			Assert.Equal(saved[a.PowerType], (float)a.ActiveTimeRemaining, 0.5f);
			Assert.NotNull(Timer(a.PowerType));
		}
		Assert.Equal("20 left", Timer(POWER_TYPE.GENE_GENIE).TimerLabel.text);
		Assert.Equal(2f, Powers.BootCampBenefitMultiplier);
		Assert.Equal(2f, Powers.HotMinuteBenefitMultiplier);
		Assert.True(Powers.FirstStrikeActive);
		Assert.True(Powers.TimeWarpPaused);
		// Energy may have grown a little through regeneration but must not have fallen by a
		// power's cost.
		Assert.InRange((double)g.Energy, energy - 0.01, energy + 1);  // restoring charges nothing
		// Two presses of each toggle key before the save: Reaper ends off, Angel and the General
		// end at STRICT, as the cycle in the next test shows.
		Assert.False(Powers.ReaperEnabled);
		Assert.Equal(ANGEL_MODE.STRICT, Powers.AngelMode);
		Assert.Equal(GENERAL_TUNDA_MODE.STRICT, Powers.GeneralMode);
		Assert.True(PopulationController.Instance.AutoSacrificeOnReplace);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ToggleTheAutoPowers()
	{
		GameState g = NewGame(Tutorial);
		Unlock(POWER_TYPE.REAPER, POWER_TYPE.ANGEL, POWER_TYPE.GENERAL);

		// Each toggle is written to a player pref, and the -1 default tells an unset pref apart
		// from 0.
		Key("R");
		Assert.True(Powers.ReaperEnabled);
		Assert.Equal(1, g.GetIntPlayerPref("USER_PREF_REAPER_ENABLED", -1));
		Key("R");
		Assert.False(Powers.ReaperEnabled);
		Assert.Equal(0, g.GetIntPlayerPref("USER_PREF_REAPER_ENABLED", -1));

		// Angel and the General cycle off, mild, strict, off.
		List<int> angel = new List<int>(), general = new List<int>();
		// Three presses of each key walk the whole cycle back to off.
		for (int i = 0; i < 3; i++) {
			Key("A"); angel.Add(Powers.AngelMode);
			Key("G"); general.Add(Powers.GeneralMode);
		}
		Assert.Equal(new[] { ANGEL_MODE.ON, ANGEL_MODE.STRICT, ANGEL_MODE.OFF }, angel);
		Assert.Equal(new[] { GENERAL_TUNDA_MODE.FORGIVING, GENERAL_TUNDA_MODE.STRICT, GENERAL_TUNDA_MODE.INACTIVE }, general);
		// Off is stored as 0.
		Assert.Equal(0, g.GetIntPlayerPref("USER_PREF_ANGEL_ENABLED", -1));

		// K flips auto-sacrifice and stores 1 or 0 the same way.
		Key("K");
		Assert.True(PopulationController.Instance.AutoSacrificeOnReplace);
		Assert.Equal(1, g.GetIntPlayerPref("USER_PREF_AUTO_SACRIFICE_ON_REPLACE", -1));
		Key("K");
		Assert.False(PopulationController.Instance.AutoSacrificeOnReplace);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void OpenThePotionsMenuAndDrinkEachPotion()
	{
		GameState g = NewGame(Tutorial);
		// Energy is set to 50 because an energy potion is kept at full energy, as the next test
		// shows.
		g.PotionCountEnergy = g.PotionCountBreeding = g.PotionCountHotMinute = g.PotionCountFarsight = g.PotionCountTimeWarp = 1;
		g.Energy = 50;
		PotionsMenuController potions = PotionsMenuController.Instance;
		potions.OpenActionMenu();
		Dictionary<string, PotionsMenuActionButtonController> menu = Buttons<PotionsMenuActionButtonController>();
		Assert.Equal(5, menu.Count);
		// Each of the five buttons shows a count of one.
		Assert.All(menu.Values, b => Assert.Equal("1", b.CountLabel.text));

		// The menu is reopened for each drink because drinking closes it, and a second is stepped
		// for the effect to settle.
		Action<string> drink = icon => { potions.OpenActionMenu(); Buttons<PotionsMenuActionButtonController>()[icon].ExecuteCallback(); GameScene.Step(1f); };
		menu["potion energy"].ExecuteCallback();
		double energy = g.Energy;
		GameScene.Step(10f);
		// Ten seconds bring back ten energy, about one per second.
		Assert.Equal(energy + 10, (double)g.Energy, 0.5);  // energy comes back twice as fast
		Assert.Contains("Energy Regen: [0C98D4]1/s", Powers.PowersMenuButton.GetComponent<TooltipTool>().TooltipText);
		// The energy potion runs as the Wall Bouncer power, with a multiplier of 2 and its own
		// timer.
		Assert.Equal(2f, Powers.WallBouncerBenefitMultiplier);
		Assert.NotNull(Timer(POWER_TYPE.WALL_BOUNCER));
		// The menu button's label shows the total still held: five less one drunk makes four.
		Assert.Equal("4", potions.PotionsCountLabel.text);
		drink("potion breeding");
		Assert.Equal(20, (int)g.GeneGenieSpawns);
		Assert.Equal("20 left", Timer(POWER_TYPE.GENE_GENIE).TimerLabel.text);
		drink("potion hot minute");
		Assert.Equal(2f, Powers.HotMinuteBenefitMultiplier);
		drink("potion farsight");
		Assert.True(WarfareScreenController.Instance.WarfareHexGridController.MapRevealed());
		drink("potion timewarp");
		// The Time Warp potion grants an hour, paused like any new warp.
		Assert.Equal(3600f, Left(POWER_TYPE.TIME_WARP));
		Assert.True(Powers.TimeWarpPaused);

		Assert.Equal("0", potions.PotionsCountLabel.text);
		// Only one of the five drinks adds to this stat.
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.MOLTEN_SANDS_POTIONS_USED));
		// Used ones stay listed, greyed out at none left.
		potions.OpenActionMenu();
		menu = Buttons<PotionsMenuActionButtonController>();
		Assert.Equal(5, menu.Count);
		Assert.All(menu.Values, b => Assert.Equal(ACTIONABLE.NO, b.Actionable));
		// Pressing a greyed-out button drinks nothing and leaves the count at 0.
		menu["potion energy"].ExecuteCallback();
		Assert.Equal(0, (int)g.PotionCountEnergy);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PotionKeysShift1To5DrinkThePotions()
	{
		GameState g = NewGame(Tutorial);
		// The menu lists only potions held or used.
		g.PotionCountHotMinute = 1;
		PotionsMenuController.Instance.OpenActionMenu();
		Assert.Equal(new[] { "potion hot minute" }, Buttons<PotionsMenuActionButtonController>().Keys);
		g.PotionCountEnergy = g.PotionCountBreeding = g.PotionCountFarsight = g.PotionCountTimeWarp = 1;

		// At full energy the energy potion is kept.
		g.Energy = g.EnergyLimit;
		Key("LeftShift+Alpha1");
		Assert.Equal(1, (int)g.PotionCountEnergy);
		g.Energy = 50;
		Key("LeftShift+Alpha1");
		Assert.Equal(0, (int)g.PotionCountEnergy);
		Assert.NotNull(Active(POWER_TYPE.WALL_BOUNCER));

		// Shift+2 to Shift+5 drink the breeding, hot-minute, farsight and Time Warp potions in
		// turn, leaving none of those four.
		Key("LeftShift+Alpha2");
		Assert.Equal(20, (int)g.GeneGenieSpawns);
		Key("LeftShift+Alpha3");
		Assert.NotNull(Active(POWER_TYPE.HOT_MINUTE));
		Key("LeftShift+Alpha4");
		Assert.True(WarfareScreenController.Instance.WarfareHexGridController.MapRevealed());
		Key("LeftShift+Alpha5");
		Assert.NotNull(Active(POWER_TYPE.TIME_WARP));
		Assert.Equal(0, g.PotionCountBreeding + g.PotionCountHotMinute + g.PotionCountFarsight + g.PotionCountTimeWarp);

		// Farsight is kept while the map is all seen; with Shift the digits never switch screens.
		g.PotionCountFarsight = 1;
		Key("LeftShift+Alpha4");
		Assert.Equal(1, (int)g.PotionCountFarsight);
		// Shift+4 drank nothing and left the player on the breeding screen.
		Assert.Equal(GAME_SCREEN.BREEDING_SCREEN, GlobalUIController.Instance.CurrentScreen);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ScreenKeysWaitForTheirScreenAndNoDialogOrShift_KAndRForTheirUnlocks()
	{
		// With no dialogs done, the game is never saved or reloaded.
		GameState g = NewGame();
		GlobalUIController ui = GlobalUIController.Instance;
		// Before their tutorial or unlock: no other screen, auto-sacrifice or Reaper.
		Key("Alpha2"); Key("Alpha3"); Key("K"); Key("R");
		Assert.Equal(GAME_SCREEN.BREEDING_SCREEN, ui.CurrentScreen);
		Assert.False(PopulationController.Instance.AutoSacrificeOnReplace);
		Assert.False(Powers.ReaperEnabled);

		// Dialogs added straight to the finished list take effect for the next key press without a
		// reload.
		foreach (DIALOG_SEQUENCE d in Tutorial) g.DialogsFinished.Add((int)d);
		Key("Alpha2");
		Assert.Equal(GAME_SCREEN.PRODUCTION_SCREEN, ui.CurrentScreen);
		Key("Alpha3");
		Assert.Equal(GAME_SCREEN.WARFARE_SCREEN, ui.CurrentScreen);
		// Keypad digits work like the top-row digits.
		Key("Keypad4");
		Assert.Equal(GAME_SCREEN.RESEARCH_SCREEN, ui.CurrentScreen);
		// The shown screen's key opens its roster.
		Key("Alpha4");
		Assert.Equal(CREATURE_ROLE.RESEARCH, ui.CurrentNodeDetailsController.NodeCreaturesRole);
		// Not with Shift held, nor while a dialog runs.
		Key("LeftShift+Alpha1");
		Assert.Equal(GAME_SCREEN.RESEARCH_SCREEN, ui.CurrentScreen);
		// The spawned dialog blocks the screen key until it is finished.
		TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.CANDY_GAME_INTRO);
		Key("Alpha1");
		Assert.Equal(GAME_SCREEN.RESEARCH_SCREEN, ui.CurrentScreen);
		while (Dialog != DIALOG_SEQUENCE.NONE) GameScene.FinishDialog();
		Key("Keypad1");
		Assert.Equal(GAME_SCREEN.BREEDING_SCREEN, ui.CurrentScreen);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PanelKeysWaitForDialogsAndNoKeyWorksOnTheSplash()
	{
		NewGame(Tutorial);
		Unlock(POWER_TYPE.REAPER);
		// A dialog is running while the keys below are pressed.
		TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.ERROR_OUT_OF_ENERGY);
		GameScene.Step(0.5f);
		Key("M");
		Assert.Null(Find<MutationsPanelController>());
		// Power keys are not blocked by the dialog, unlike panel keys.
		Key("R");  // a power's key still works
		Assert.True(Powers.ReaperEnabled);

		DataController.Instance.SaveGame();
		// The loaded game starts on the splash screen.
		GameScene.Start(true);
		Assert.True(GameController.Instance.OnSplashScreen);
		// R was on before the save; it stays on, so the key did nothing on the splash.
		Key("R");
		Assert.True(Powers.ReaperEnabled);
	}

	[Fact]
	public void KeysMAndEOpenAndCloseTheMutationsAndEvolutionsPanels()
	{
		NewGame(Tutorial);
		Key("M");
		Assert.NotNull(Find<MutationsPanelController>());
		Key("M");
		// A second lets the closed panel leave the scene before it is looked up.
		GameScene.Step(1f);
		Assert.Null(Find<MutationsPanelController>());
		Key("E");
		Assert.NotNull(Find<EvolutionsPanelController>());
		Key("E");
		GameScene.Step(1f);
		Assert.Null(Find<EvolutionsPanelController>());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void EscapeClosesTheLastPanelThenRetreatsThenAsksToQuitAndCancels()
	{
		GameState g = NewGame(Tutorial);
		GlobalUIController ui = GlobalUIController.Instance;
		Key("M");
		// On the breeding screen, its own digit opens the breeding roster as a second panel.
		Key("Alpha1");
		Assert.Equal(2, ui.OpenGamePanels.Count);
		// Escape closes the most recently opened panel first.
		Key("Escape");
		Assert.Single(ui.OpenGamePanels);
		Assert.IsType<MutationsPanelController>(ui.OpenGamePanels[0]);
		Key("Escape");
		Assert.Empty(ui.OpenGamePanels);

		// A battle shown on the warfare screen: the army retreats.
		for (int i = 0; i < 4; i++) {
			Creature c = new Creature(SEX.FEMALE, CREATURE_ROLE.SOLDIER, PopulationController.Instance.CurrentSpecies);
			c.CurrentHP = c.MaxHP;
			g.Creatures.Add(c);
		}
		Key("Alpha3");
		// The screen is refreshed by hand so it takes in the soldiers just added.
		WarfareScreenController.Instance.UpdateUI();
		g.PotionCountFarsight = 1;
		// A farsight potion reveals the map before an attackable cell is looked for.
		Key("LeftShift+Alpha4");
		// Pressing the cell starts a battle, which shows the battle panel.
		WarfareScreenController.Instance.WarfareHexGridController.FindAttackableCell().CellButtonPressed();
		Assert.NotNull(WarfareScreenController.Instance.BattlePanelController);
		// With a battle shown and no panel open, Escape orders a retreat.
		Key("Escape");
		Assert.Equal(ARMY_STATE.RETREATING, WarfareScreenController.Instance.ArmyState);

		// Nothing else open: it asks to quit; Escape on the question cancels it.
		Key("Alpha1");
		Key("Escape");
		Assert.Equal("[FF4444]Quit?", Find<PopupController>().PanelTitle.text);
		Key("Escape");
		// The second Escape cancels the quit, so the popup closes and no quit is requested.
		GameScene.Step(1f);
		Assert.Null(Find<PopupController>());
		Assert.False(Engine.QuitRequested);
	}

	[Fact]
	public void EachPowersHotKeyFromTheData()
	{
		GameState g = NewGame(Tutorial);
		Unlock(POWER_TYPE.PATCH_UP, POWER_TYPE.HEART_BURN, POWER_TYPE.SUGAR_RUSH, POWER_TYPE.WOOHOO_JUICE, POWER_TYPE.BOOT_CAMP,
			POWER_TYPE.FIRST_STRIKE, POWER_TYPE.REAPER, POWER_TYPE.ANGEL, POWER_TYPE.GENERAL);
		// A thousand energy lets every hot key's power be paid for.
		g.EnergyLimit = 1000;
		g.Energy = 1000;
		// A wounded derp gives Patch Up something to heal.
		g.Creatures[0].CurrentHP = 1;
		int derps = g.Creatures.Count;

		// Keys come from each power's data, and powers without a hot key are skipped.
		foreach (Power p in DataController.Instance.GameData.Powers.Where(p => !string.IsNullOrEmpty(p.HotKey)))
			Key(p.HotKey);

		// Only these five end up in the active list; Patch Up and Insta Breed act at once and the
		// others are toggles.
		Assert.Equal(new[] { POWER_TYPE.HEART_BURN, POWER_TYPE.SUGAR_RUSH, POWER_TYPE.WOOHOO_JUICE, POWER_TYPE.BOOT_CAMP, POWER_TYPE.FIRST_STRIKE }.OrderBy(t => t),
			g.ActivePowers.Select(a => a.PowerType).OrderBy(t => t));
		Assert.Equal(derps + 1, g.Creatures.Count);
		Assert.Equal((double)g.Creatures[0].MaxHP, (double)g.Creatures[0].CurrentHP);
		Assert.Equal(2f, Powers.SugarRushBenefitMultiplier);
		Assert.True(Powers.FirstStrikeActive);
		Assert.True(Powers.ReaperEnabled);
		Assert.Equal(ANGEL_MODE.ON, Powers.AngelMode);
		Assert.Equal(GENERAL_TUNDA_MODE.FORGIVING, Powers.GeneralMode);
		// 140 is the total energy the hot-key powers spent.
		Assert.Equal(140d, Stat(PLAYER_STAT_TYPE.ENERGY_CONSUMED));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void SingleCardShortcuts()
	{
		GameState g = NewGame(Tutorial);
		// A limit of 20 leaves room for the five breeds.
		g.PopulationLimit = 20;
		List<StandardCreatureCardController> cards = InstaBreed(5);
		// Hovering a card makes it the target of the single-card keys.
		Func<int, Creature> hover = i => { cards[i].OnHoverOver(); return cards[i].Creature; };

		Creature cook = hover(0); Key("C");
		Creature soldier = hover(1); Key("V");
		Creature researcher = hover(2); Key("B");
		Assert.Equal(CREATURE_ROLE.COOKIE_PRODUCTION, cook.Role);
		Assert.Equal(CREATURE_ROLE.SOLDIER, soldier.Role);
		Assert.Equal(CREATURE_ROLE.RESEARCH, researcher.Role);

		Creature doomed = hover(3); Key("X");
		Assert.DoesNotContain(doomed, g.Creatures);
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.DERPS_SACRIFICED));

		Creature leader = hover(4); Key("Z");
		Assert.Equal(CREATURE_ROLE.LEADER, leader.Role);

		// U from the bakers' roster.
		Key("Alpha2"); Key("Alpha2");
		GlobalUIController.Instance.CurrentNodeDetailsController.CreatureCardControllers.Single(c => c.Creature == cook).OnHoverOver();
		Key("U");
		Assert.Equal(CREATURE_ROLE.UNASSIGNED, cook.Role);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ShiftWithTheMassKeys()
	{
		GameState g = NewGame(Tutorial);
		g.PopulationLimit = 20;
		// Each role's limit of 10 holds all four derps moved below.
		g.CookieProductionLimit = g.SoldierPopulationLimit = g.ResearchPopulationLimit = 10;
		InstaBreed(4);
		// Tabs are indexed by the GAME_SCREEN value of their screen.
		List<AreaButtonController> tabs = GlobalUIController.Instance.AreaButtonControllers;
		Func<CREATURE_ROLE, int> count = r => g.Creatures.Count(c => c.Role == r);

		// Nothing hovered or selected: from the unassigned.
		Key("LeftShift+C");
		Assert.Equal(4, count(CREATURE_ROLE.COOKIE_PRODUCTION));
		// Over the bakery tab: from the bakers.
		tabs[(int)GAME_SCREEN.PRODUCTION_SCREEN].TabHoveredOver();
		Key("LeftShift+V");
		Assert.Equal(4, count(CREATURE_ROLE.SOLDIER));
		tabs[(int)GAME_SCREEN.PRODUCTION_SCREEN].TabHoveredOut();
		tabs[(int)GAME_SCREEN.WARFARE_SCREEN].TabHoveredOver();
		// Over the warfare tab, Shift+U sends the soldiers back to unassigned.
		Key("LeftShift+U");
		Assert.Equal(4, count(CREATURE_ROLE.UNASSIGNED));
		tabs[(int)GAME_SCREEN.WARFARE_SCREEN].TabHoveredOut();
		// A role's own key over its tab pulls in the unassigned.
		tabs[(int)GAME_SCREEN.RESEARCH_SCREEN].TabHoveredOver();
		Key("LeftShift+B");
		Assert.Equal(4, count(CREATURE_ROLE.RESEARCH));
		tabs[(int)GAME_SCREEN.RESEARCH_SCREEN].TabHoveredOut();
		// Over the leaders: sacrifice every worker.
		tabs[(int)GAME_SCREEN.BREEDING_SCREEN].TabHoveredOver();
		// Two leaders remain after the four researchers are sacrificed, so every non-leader is
		// gone and the sacrificed stat reads four.
		Key("LeftShift+X");
		Assert.Equal(2, g.Creatures.Count(c => c.Role == CREATURE_ROLE.LEADER));
		Assert.Equal(2, g.Creatures.Count);
		Assert.Equal(4d, Stat(PLAYER_STAT_TYPE.DERPS_SACRIFICED));
		Assert.Empty(Engine.Exceptions);
	}
}
