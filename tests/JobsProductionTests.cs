/*
 * Drives the production screen's controllers directly, as their buttons would, on a fresh game,
 * then checks state, labels, toasts and tutorial dialogs after stepping frames. StartBaking is the
 * common first step: it starts the game, marks early tutorials complete, adds workers of a chosen
 * agility in the baking role and opens the production screen. g and P are read anew on each use,
 * so they refer to the game of the latest start. Open dialogs matter to many checks, since the
 * tests show one can halt baking or block a purchase; FinishDialog and FinishDialogs page through
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The production screen's jobs, run in the main scene as the host loads it: baking and its
// mutation points, the candy mill, Inspire taps and candy pick-ups, the cookie upgrades, the
// casino with its daily free spin, the Chrono Candy mini game and the Trading Post.
public class JobsProductionTests
{
	static GameState g { get { return GameScene.G; } }
	static ProductionScreenController P { get { return ProductionScreenController.Instance; } }

	// A player past the production intro, on the production screen, with `bakers` workers of
	// agility `agility` baking cookies.
	static void StartBaking(int bakers = 3, double agility = 12)
	{
		GameScene.Start();
		// Marked before PlayIntro, so none of these tutorials opens during the intro or in front
		// of the job under test.
		TutorialController.Instance.AddDialogSequencesAsComplete(DIALOG_SEQUENCE.BREEDING_INTRO, DIALOG_SEQUENCE.LEADERING_INTRO,
			DIALOG_SEQUENCE.SACRIFICE_INTRO, DIALOG_SEQUENCE.POWERS_INTRO, DIALOG_SEQUENCE.PRODUCTION_INTRO, DIALOG_SEQUENCE.ACHIEVEMENT_EARNED);
		GameScene.PlayIntro();
		// Both limits are raised before the adds, so there is room for every new worker in the
		// population and in the baking role.
		g.PopulationLimit = bakers + 3;
		g.CookieProductionLimit = bakers;
		for (int i = 0; i < bakers; i++)
		{
			Creature c = PopulationController.Instance.AddCreatureToPopulation(SEX.MALE);
			// The asserts below fit a baking rate of a tenth of the bakers' summed agility: 3 × 12
			// / 10 = 3.6 cookies a second, and 3 × 40000 / 10 = 12K.
			c.Stats.Find(s => s.StatType == STAT_TYPE.AGILITY).Value = agility;
			PopulationController.Instance.ChangeCreatureRole(c, CREATURE_ROLE.COOKIE_PRODUCTION);
		}
		GlobalUIController.Instance.SwitchScreenIfNeeded(GAME_SCREEN.PRODUCTION_SCREEN);
		// Half a second for the screen switch to finish.
		GameScene.Step(0.5f);
	}

	// Steps frames and returns every toast message shown meanwhile.
	static List<string> StepWatchingToasts(float seconds)
	{
		List<string> seen = new List<string>();
		UILabel label = NotificationController.Instance.notificationPanelController.NotificationLabel;
		for (float t = 0; t < seconds; t += 0.1f)
		{
			Engine.Step(0.1f);
			// A text is kept only when it differs from the last one kept, so a long toast appears
			// once; the label is read once per 0.1 s frame, so a toast replaced within one frame
			// is missed, and the first entry may be whatever the label already showed.
			if (seen.LastOrDefault() != label.text) seen.Add(label.text);
		}
		return seen;
	}

	static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	static DIALOG_SEQUENCE Dialog { get { return TutorialController.Instance.CurrentDialogSequence; } }

	static void FinishDialogs()
	{
		while (Dialog != DIALOG_SEQUENCE.NONE) GameScene.FinishDialog();
	}

	[Fact]
	public void BakeCookiesAndEarnProductionMutationPoints()
	{
		StartBaking(3, 40000);
		Assert.Equal("Baking: 12K/s", GlobalUIController.Instance.AreaButtonControllers[(int)GAME_SCREEN.PRODUCTION_SCREEN].StatusLabel.text);
		// Eight seconds at 12K/s would bake 96K, yet just one point comes: the first point's
		// dialog halts baking.
		List<string> toasts = StepWatchingToasts(8f);
		Assert.Equal(1, (int)g.ProductionMutationPoints);
		Assert.Equal(1, (int)g.EarnedMutationPoints);
		Assert.Contains("Mutation Point Granted!", toasts);
		Assert.Equal(DIALOG_SEQUENCE.FIRST_MUTATION_POINT_EARNED, Dialog);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TapTheCookieFactoryWithInspire()
	{
		StartBaking();
		g.InspireBenefit = 5;
		P.UpdateCandySpawnChance();
		// A fixed seed makes the random tap amount and candy roll the same on each run.
		UnityEngine.Random.InitState(7);
		double cookies = g.Cookies, baked = g.GetPlayerStat(PLAYER_STAT_TYPE.COOKIES_PRODUCED).StatValue;
		float energy = g.Energy;
		P.CookieFactoryClicked();
		double click = g.Cookies - cookies;
		// A tap pays the baking rate times the Inspire benefit within ±10%: 3.6 × 5 = 18, so 16.2
		// to 19.8, rounded to 16 and 20.
		Assert.InRange(click, Math.Round(3.6 * 0.9 * 5), Math.Round(3.6 * 1.1 * 5));
		// Each counted tap costs one energy.
		Assert.Equal(energy - 1, (float)g.Energy, 3);
		Assert.Equal(1, g.GetPlayerStat(PLAYER_STAT_TYPE.COOKIE_FACTORY_CLICKS).StatValue);
		Assert.Equal(baked + click, g.GetPlayerStat(PLAYER_STAT_TYPE.COOKIES_PRODUCED).StatValue, 3);
		Assert.Equal(click.ToString(), Find<ClickLabel>().Label.text);
		P.CookieFactoryClicked();  // within 0.1 s of the last tap: ignored
		Assert.Equal(1, g.GetPlayerStat(PLAYER_STAT_TYPE.COOKIE_FACTORY_CLICKS).StatValue);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PickUpCandyFromAnInspireTap()
	{
		StartBaking();
		g.InspireBenefit = 5000;  // a candy on every tap
		P.UpdateCandySpawnChance();
		P.CookieFactoryClicked();
		CandySpawnController candy = Find<CandySpawnController>();
		// A fresh candy can't be tapped at once; 0.3 s later it can.
		Assert.False(candy.CandyButton.isEnabled);
		GameScene.Step(0.3f);
		candy.CandyButtonPressed();
		List<string> toasts = StepWatchingToasts(2f);
		Assert.Equal(1, (int)g.ChronoCandy);
		Assert.Equal(1, g.GetPlayerStat(PLAYER_STAT_TYPE.CANDY_EARNED).StatValue);
		Assert.Equal("1", P.CandyCountLabel.text);
		Assert.Contains("+1 Chrono Candy Added!", toasts);
		Assert.Equal(DIALOG_SEQUENCE.FIRST_CANDY_EARNED, Dialog);
		Assert.Null(Find<CandySpawnController>());  // faded out and back in its pool
		FinishDialogs();
		// Once the first-candy dialog is done, the candy button on the production screen shows.
		Assert.True(P.CandyButton.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CandyMillProducesCandy()
	{
		StartBaking();
		g.CandyMillsConquered = 1;
		// 604800 is the seconds in seven days (7 × 24 × 3600), so the mill stands 5 s from
		// finishing its week; 6 s of frames complete it and the next candy is again 7d away.
		g.CandyMillProgress = 1f - 5f / 604800f;
		GameScene.Step(6f);
		Assert.Equal(1, (int)g.ChronoCandy);
		Assert.Equal(DIALOG_SEQUENCE.FIRST_CANDY_EARNED, Dialog);
		Assert.Equal("1", P.CandyCountLabel.text);
		FinishDialogs();
		Assert.Equal("7d", P.TimeToProduceCandyLabel.text);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void DailyFreeCasinoSpin()
	{
		StartBaking();
		// The daily spin waits for this dialog, as the rules test below shows.
		TutorialController.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.FIRST_SLURPY_EARNED);
		// One second short of a day (86400 s); after 1.5 s the spinner is up and the counter has
		// started again from 0.
		g.SecondsSinceDailyReward = 86399f;
		GameScene.Step(1.5f);
		DailySpinSpawnController spinner = Find<DailySpinSpawnController>();
		Assert.NotNull(spinner);
		Assert.InRange((float)g.SecondsSinceDailyReward, 0f, 1.5f);
		spinner.SpinnerButtonPressed();
		Assert.Equal(1, (int)g.CasinoWheelSpins);
		Assert.Equal("1", P.CasinoSpinsLabel.text);
		Assert.Equal(DIALOG_SEQUENCE.FREE_SPINS_INTRO, Dialog);
		GameScene.FinishDialog();
		Assert.True(P.CasinoButton.gameObject.activeSelf);
		Assert.Null(Find<DailySpinSpawnController>());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CasinoTradeTwoItemsForASpin()
	{
		StartBaking();
		g.DerpySlurps = 5;
		// Five slurpies and one energy potion: a trade takes two of one kind, so the lone potion
		// can't buy a spin while two of the slurpies can.
		g.PotionCountEnergy = 1;
		P.OpenCasinoPanel();
		CasinoPanelController casino = Find<CasinoPanelController>();
		CasinoTradeItemController[] items = UnityEngine.Object.FindObjectsOfType<CasinoTradeItemController>();
		Assert.Equal(6, items.Length);
		items.Single(i => i.ItemSprite.spriteName == "potion energy").BubbleButtonPressed();
		Assert.False(casino.TradeButton.isEnabled);  // one potion is not enough
		CasinoTradeItemController slurpy = items.Single(i => i.ItemSprite.spriteName == "slurpy");
		slurpy.BubbleButtonPressed();
		Assert.True(casino.TradeButton.isEnabled);
		casino.TradeButtonPressed();
		Assert.Equal(1, (int)g.CasinoWheelSpins);
		Assert.Equal(3, (double)g.DerpySlurps);
		Assert.Equal("3", slurpy.CountLabel.text);
		Assert.Equal("1", casino.CasinoWheelSpinsCountLabel.text);
		Assert.True(casino.SpinButton.isEnabled);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void SpinTheWheelAndGetItsReward()
	{
		StartBaking();
		g.CasinoWheelSpins = 1;
		P.OpenCasinoPanel();
		CasinoPanelController casino = Find<CasinoPanelController>();
		GameScene.Step(0.5f);
		casino.SpinButtonPressed();
		// The wheel turns to a target angle; offset by 90° and cut into 45° segments it names the
		// reward, so a target of 855 gives (855 − 90) % 360 = 45, segment 1.
		SPIN_REWARD landed = (SPIN_REWARD)(((int)casino.WheelTweenRotation.to.z - 90) % 360 / 45);
		// Read after the spin starts but before it pays, which happens within the 3.5 s below.
		double[] before = Holdings();
		GameScene.Step(3.5f);
		Assert.Equal(0, (int)g.CasinoWheelSpins);
		Assert.Equal(1, g.GetPlayerStat(PLAYER_STAT_TYPE.CASINO_WHEEL_SPINS).StatValue);
		double[] after = Holdings();
		for (int i = 0; i < before.Length; i++)
			if ((SPIN_REWARD)i == landed && landed != SPIN_REWARD.NOTHING) Assert.True(after[i] > before[i], landed + " not paid");
			else Assert.Equal(before[i], after[i]);
		Assert.True(casino.SpinButton.gameObject.activeSelf);
		Assert.False(casino.SpinButton.isEnabled);
		Assert.Empty(Engine.Exceptions);
	}

	// What each wheel segment pays into, in SPIN_REWARD order.
	static double[] Holdings()
	{
		// Cookies count in whole thousands, so the few the bakers make during the spin (3.6 a
		// second) don't look like a reward.
		return new double[] { (int)g.PotionCountEnergy, (int)g.PotionCountFarsight, (int)g.PotionCountBreeding, (int)g.PotionCountHotMinute,
			Math.Floor(g.Cookies / 1000), 0, (int)g.PotionCountTimeWarp, g.DerpySlurps };
	}

	[Fact]
	public void PlayChronoCandyCrunchToItsReward()
	{
		StartBaking();
		// No candy, with FIRST_CANDY_EARNED done; the game's intro dialog then grants the 10 candy
		// checked below.
		g.ChronoCandy = 0;  // a player who has found candy before
		TutorialController.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.FIRST_CANDY_EARNED);
		P.OpenCandyGame();
		CandyGamePanelController game = Find<CandyGamePanelController>();
		Assert.True(GameScene.Until(() => Dialog == DIALOG_SEQUENCE.CANDY_GAME_INTRO, 5f));
		GameScene.FinishDialog();
		Assert.Equal(10, (int)g.ChronoCandy);
		Assert.Equal("Insert Candy", game.StartContinueCountLabel.text);
		game.CandyButtonPressed();
		Assert.Equal(9, (int)g.ChronoCandy);
		Assert.Equal("9", game.CandyCountLabel.text);
		// Waits for a creature to come up, which is when its Available turns false.
		Assert.True(GameScene.Until(() => game.derpControllers.Any(d => !d.Available), 8f));
		CandyGameDerpController derp = game.derpControllers.First(d => !d.Available);
		derp.CreatureButtonPressed();
		// One hit adds 0.05 to the bonus multiplier.
		Assert.Equal("1.05x", game.BonusMultiplierLabel.text);
		Assert.Equal(1, g.GetPlayerStat(PLAYER_STAT_TYPE.CANDY_GAME_CREATURES_HIT).StatValue);
		Assert.True(GameScene.Until(() => game.PanelTitle.text == "Continue ?", 15f));
		// After Continue ? the panel closes by itself, and the round pays a Time Warp power of the
		// length the log shows.
		Assert.True(GameScene.Until(() => game == null || !game.gameObject.activeInHierarchy, 10f));
		ActivePowerItem warp = g.ActivePowers.Find(a => a.PowerType == POWER_TYPE.TIME_WARP);
		Assert.NotNull(warp);
		Assert.Contains(Engine.Log, l => l == "TW triggered with 21s");
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TradingPostMakeATrade()
	{
		StartBaking();
		g.UnlockedPowers.Add(POWER_TYPE.TRADE);
		// Switching away and back redraws the production screen, which is when the Trade button of
		// the newly unlocked power appears.
		GlobalUIController.Instance.SwitchScreenIfNeeded(GAME_SCREEN.BREEDING_SCREEN);
		GlobalUIController.Instance.SwitchScreenIfNeeded(GAME_SCREEN.PRODUCTION_SCREEN);
		Assert.True(P.TradeButton.gameObject.activeSelf);
		g.ChronoCandy = 25;
		double slurpies = g.DerpySlurps;
		P.OpenTradePanel();
		TradePanelController trade = Find<TradePanelController>();
		Assert.Equal("Trading Post", trade.PanelTitle.text);
		TradeItemController candyForSlurpy = UnityEngine.Object.FindObjectsOfType<TradeItemController>()
			.Single(t => t.TradeItemData.SellItemSpriteName == "candy" && t.TradeItemData.BuyItemSpriteName == "slurpy");
		candyForSlurpy.TradeItemButtonPressed();
		Assert.Equal("Trade ratio: [FF4444]10 Candies[-] for [00FF00]1 Slurpy[-].", trade.TradeDescriptionLabel.text);
		Assert.Equal("-10", trade.TradeSellQtyLabel.text);
		trade.TradeButtonPressed();
		// One trade at 10 candy for 1 slurpy: 25 candy become 15.
		Assert.Equal(15, (int)g.ChronoCandy);
		Assert.Equal(slurpies + 1, (double)g.DerpySlurps);
		trade.TradeQtyPrefButtonPressed();  // 10 at a time: as many whole batches as owned
		GameScene.Step(0.2f);
		// 15 candy hold one whole batch of 10, hence +1; the choice is kept as a player pref.
		Assert.Equal("+1", trade.TradeBuyQtyLabel.text);
		Assert.Equal(10, g.GetIntPlayerPref("USER_PREF_TRADE_QTY", 1));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void BuyCookieUpgradesAndPrestige()
	{
		StartBaking();
		CookieUpgradeController upgrades = P.CookieUpgradeController;
		Assert.False(upgrades.gameObject.activeSelf);
		g.UpdateCookies(20000, true, true);
		// With RESEARCH_COMPLETED marked done, finishing the hand-spawned upgrades dialog leaves
		// the upgrade panel showing.
		TutorialController.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.RESEARCH_COMPLETED);
		TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.PRODUCTION_UPGRADES_UNLOCKED);
		FinishDialogs();
		Assert.True(upgrades.gameObject.activeSelf);
		ProductionUpgradeItemController megawaves = upgrades.ProductionUpgradeController;
		Assert.Equal("Megawaves", megawaves.UpgradeNameLabel.text);
		Assert.Equal("100", megawaves.UpgradeCostLabel.text);
		double cookies = g.Cookies, rate = P.TotalCookiesPerSecond;
		megawaves.UpgradeButtonPressed();
		Assert.Equal(1, (int)g.ProductionCookieUpgradeCount);
		Assert.Equal(cookies - 100, g.Cookies, 6);
		// Each Megawaves level multiplies the baking rate by 1.01.
		Assert.Equal(rate * 1.01, P.TotalCookiesPerSecond, 6);
		Assert.Equal("1.01x", megawaves.BenefitLabel.text);
		// One press moves the buy quantity from 1 to 10, so the next purchase buys ten Slice
		// Nukers levels.
		upgrades.BuyQtyButtonPressed();
		Assert.Equal("Buy\n10x", upgrades.QtyToBuyLabel.text);
		upgrades.WarfareUpgradeController.UpgradeButtonPressed();
		Assert.Equal(10, (int)g.WarfareCookieUpgradeCount);
		Assert.Equal("Slice Nukers", upgrades.WarfareUpgradeController.UpgradeNameLabel.text);
		// 500 levels make the prestige available, and re-reading the UI raises its dialog.
		g.ProductionCookieUpgradeCount = 500;
		upgrades.InitUI();
		Assert.Equal(DIALOG_SEQUENCE.PRODUCTION_UPGRADE_PRESTIGE_AVAILABLE, Dialog);
		GameScene.FinishDialog();
		Assert.True(megawaves.PrestigeButton.isEnabled);
		megawaves.PrestigeButtonPressed();
		Assert.Equal(1, (int)g.ProductionCookiePrestigeLevel);
		// Prestige resets the level count and benefit, raises the prestige level and names the
		// upgrade II.
		Assert.Equal(0, (int)g.ProductionCookieUpgradeCount);
		Assert.Equal("Megawaves II", megawaves.UpgradeNameLabel.text);
		Assert.Equal(1d, megawaves.Benefit);
		Assert.Equal("[FF4444]12.5T", megawaves.UpgradeCostLabel.text);  // ten at the prestiged price
		Assert.Empty(Engine.Exceptions);
	}

	// ---- the rules these jobs rest on ----

	[Fact]
	public void BakingStopsForOtherDialogsAndPauseAndTheNextPointCostsMore()
	{
		StartBaking(3, 40000);
		// Two seconds at 12K/s bake 24K, enough for the first point.
		GameScene.Step(2f);
		Assert.Equal(1, (int)g.ProductionMutationPoints);
		Assert.EndsWith("/90K", P.ScreenRewardBarLabel.text);  // 2^2 * 10000 * 2^(1.1^2), one digit
		double cookies = g.Cookies;
		GameScene.Step(1f);
		Assert.Equal(cookies, (double)g.Cookies);  // the mutation point dialog runs
		FinishDialogs();
		TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.PRODUCTION_INTRO);  // the one dialog baking goes on under
		cookies = g.Cookies;
		GameScene.Step(1f);
		Assert.True(g.Cookies > cookies);
		// Pausing progress halts baking as well.
		GameController.Instance.PauseProgress = true;
		cookies = g.Cookies;
		GameScene.Step(1f);
		Assert.Equal(cookies, (double)g.Cookies);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CookieFactoryTapNeedsInspireEnergyAndBakers()
	{
		// No bakers; the status label puts the species name between No and Baking!.
		StartBaking(0);
		Assert.Equal("No  Baking!".Replace("  ", " " + PopulationController.Instance.CurrentSpecies.SpeciesName + " "),
			GlobalUIController.Instance.AreaButtonControllers[(int)GAME_SCREEN.PRODUCTION_SCREEN].StatusLabel.text);
		List<string> toasts = new List<string>();
		P.CookieFactoryClicked();
		// Each tap gets 3 s of watching so its toast is caught before the next; the asserts check
		// only that all three messages appear and that nothing was counted or baked.
		toasts.AddRange(StepWatchingToasts(3f));
		// Inspire is 0 for the first tap and 5 from the second on.
		g.InspireBenefit = 5;
		P.CookieFactoryClicked();
		toasts.AddRange(StepWatchingToasts(3f));
		g.Energy = 1f;
		P.CookieFactoryClicked();
		toasts.AddRange(StepWatchingToasts(3f));
		Assert.Contains("[FF4444]Unlock the Inspire Research to enable!", toasts);
		Assert.Contains("[FF4444]No Cookie Workers!", toasts);
		Assert.Contains("[FF4444]Out of Energy!", toasts);
		Assert.Equal(0, g.GetPlayerStat(PLAYER_STAT_TYPE.COOKIE_FACTORY_CLICKS).StatValue);
		Assert.Equal(0, g.Cookies);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void UntappedCandyFadesAfterTenSeconds()
	{
		StartBaking();
		g.InspireBenefit = 5000;
		P.UpdateCandySpawnChance();
		P.CookieFactoryClicked();
		// Still there at 9.5 s, gone by 11 s: an untapped candy fades at about ten seconds and
		// pays nothing.
		GameScene.Step(9.5f);
		Assert.NotNull(Find<CandySpawnController>());
		GameScene.Step(1.5f);
		Assert.Null(Find<CandySpawnController>());
		Assert.Equal(0, (int)g.ChronoCandy);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void DailySpinWaitsForTheFirstSlurpyAndForTheCandyGame()
	{
		StartBaking();
		GameScene.Step(2f);
		// The daily timer stays at 0 while these two dialogs are undone; once marked complete it
		// counts with game time.
		Assert.Equal(0f, (float)g.SecondsSinceDailyReward);
		TutorialController.Instance.AddDialogSequencesAsComplete(DIALOG_SEQUENCE.FIRST_SLURPY_EARNED, DIALOG_SEQUENCE.CANDY_GAME_INTRO);
		GameScene.Step(2f);
		Assert.InRange((float)g.SecondsSinceDailyReward, 1.5f, 2.5f);
		P.OpenCandyGame();
		// A full day passes with the candy game open: no spinner until the game closes, then one
		// within 3.5 s.
		g.SecondsSinceDailyReward = 86400f;
		GameScene.Step(2f);
		Assert.Null(Find<DailySpinSpawnController>());
		Find<CandyGamePanelController>().CloseButtonPressed();
		GameScene.Step(3.5f);
		Assert.NotNull(Find<DailySpinSpawnController>());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CasinoTradeSpendsPotionsAndRefreshesTheirTile()
	{
		StartBaking();
		g.PotionCountFarsight = 3;
		P.OpenCasinoPanel();
		CasinoPanelController casino = Find<CasinoPanelController>();
		CasinoTradeItemController farsight = UnityEngine.Object.FindObjectsOfType<CasinoTradeItemController>().Single(i => i.ItemSprite.spriteName == "potion farsight");
		farsight.BubbleButtonPressed();
		Assert.Equal("potion farsight", casino.TradeFromSprite.spriteName);
		// A trade takes two potions, 3 → 1, and the tile's count updates at once; one left is too
		// few for another trade.
		casino.TradeButtonPressed();
		Assert.Equal(1, (int)g.PotionCountFarsight);
		Assert.Equal(1, (int)g.CasinoWheelSpins);
		Assert.Equal("1", farsight.CountLabel.text);
		Assert.False(casino.TradeButton.isEnabled);
		casino.CloseButtonPressed();
		GameScene.Step(1f);
		Assert.Null(Find<CasinoTradeItemController>());  // the tiles go back to their pool with the panel
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CandyGameMissesCloseAsksFirstAndGameOver()
	{
		StartBaking();
		TutorialController.Instance.AddDialogSequencesAsComplete(DIALOG_SEQUENCE.CANDY_GAME_INTRO, DIALOG_SEQUENCE.FIRST_CANDY_EARNED);
		g.ChronoCandy = 1;
		P.OpenCandyGame();
		CandyGamePanelController game = Find<CandyGamePanelController>();
		GameScene.Step(3f);
		game.CandyButtonPressed();
		Assert.True(GameScene.Until(() => game.derpControllers.Any(d => !d.Available), 8f));
		game.derpControllers.First(d => !d.Available).CreatureButtonPressed();
		game.CreatureMissed();
		Assert.Equal(1f, game.BonusMultiplier);  // 1.05 - 0.1, never below 1
		game.CandyButtonPressed();  // no candy left
		Assert.Equal(0, (int)g.ChronoCandy);
		game.CloseButtonPressed();  // time left: asks first
		Assert.Equal("You have game time to use still, are you sure you want to close the game?", Find<PopupController>().MessageLabel.text);
		Assert.True(game.gameObject.activeInHierarchy);
		Assert.True(GameScene.Until(() => game.PanelTitle.text == "Game Over!", 15f));
		Assert.True(GameScene.Until(() => !game.gameObject.activeInHierarchy, 5f));
		Assert.NotNull(g.ActivePowers.Find(a => a.PowerType == POWER_TYPE.TIME_WARP));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TradeQuantitiesRatiosAndMutationPoints()
	{
		StartBaking();
		g.ChronoCandy = 120;
		g.PotionCountHotMinute = 7;
		P.OpenTradePanel();
		TradePanelController trade = Find<TradePanelController>();
		TradeItemController[] items = UnityEngine.Object.FindObjectsOfType<TradeItemController>();
		Assert.Equal(8, items.Length);
		items.Single(t => t.TradeItemData.BuyItemSpriteName == "ColorBubbles").TradeItemButtonPressed();
		// Three presses step the quantity setting to Max.
		trade.TradeQtyPrefButtonPressed();
		trade.TradeQtyPrefButtonPressed();
		trade.TradeQtyPrefButtonPressed();
		Assert.Equal("Qty:\nMax", trade.TradeQtyPrefButtonLabel.text);
		trade.TradeButtonPressed();  // all the whole batches: 2 points for 100 candy
		Assert.Equal(20, (int)g.ChronoCandy);
		Assert.Equal(2, (int)g.EarnedMutationPoints);
		Assert.Equal(2, (int)g.TradeMutationPoints);
		Assert.False(trade.TradeButton.isEnabled);  // 20 candy buy no point
		items.Single(t => t.TradeItemData.SellItemSpriteName == "potion hot minute").TradeItemButtonPressed();
		double slurpies = g.DerpySlurps;
		// Max trades whole batches: 7 hot minute potions go as 2 batches of 3 for 2 slurpies,
		// leaving 1.
		trade.TradeButtonPressed();
		Assert.Equal(1, (int)g.PotionCountHotMinute);
		Assert.Equal(slurpies + 2, (double)g.DerpySlurps);
		// One more press wraps from Max back to 1 and stores it.
		trade.TradeQtyPrefButtonPressed();
		Assert.Equal("Qty:\n1", trade.TradeQtyPrefButtonLabel.text);
		Assert.Equal(1, g.GetIntPlayerPref("USER_PREF_TRADE_QTY", 0));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CookieUpgradesWaitForDialogsAndCookiesAndBoostTheArmy()
	{
		StartBaking();
		TutorialController.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.PRODUCTION_UPGRADES_UNLOCKED);
		P.CookieUpgradeController.InitUI();
		ProductionUpgradeItemController nukers = P.CookieUpgradeController.WarfareUpgradeController;
		Assert.False(nukers.UpgradeButton.isEnabled);
		// The cost shows in red ([FF4444]) and the button stays off while cookies are short; with
		// 1000 cookies, refreshing the state enables it.
		Assert.Equal("[FF4444]100", nukers.UpgradeCostLabel.text);
		g.Cookies = 1000;
		nukers.UpdateUpgradeButtonState();
		Assert.True(nukers.UpgradeButton.isEnabled);
		Creature soldier = PopulationController.Instance.AddCreatureToPopulation(SEX.MALE);
		double attack = soldier.AttackPower;
		// An open dialog blocks the purchase; once the dialogs are finished the same press buys
		// one level.
		TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.EXPLAIN_OFFLINE);
		nukers.UpgradeButtonPressed();
		Assert.Equal(0, (int)g.WarfareCookieUpgradeCount);
		FinishDialogs();
		nukers.UpgradeButtonPressed();
		Assert.Equal(1, (int)g.WarfareCookieUpgradeCount);
		// A warfare level raises an existing creature's attack by 1%.
		Assert.Equal(attack * 1.01, soldier.AttackPower, 6);
		// The buy quantity cycles 1, 10, 100, 500 and back to 1.
		foreach (string qty in new[] { "10", "100", "500", "1" })
		{
			P.CookieUpgradeController.BuyQtyButtonPressed();
			Assert.Equal("Buy\n" + qty + "x", P.CookieUpgradeController.QtyToBuyLabel.text);
		}
		Assert.Empty(Engine.Exceptions);
	}
}
