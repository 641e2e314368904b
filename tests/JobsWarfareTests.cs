/*
 * Each test starts a fresh scene in the constructor: it plays the intro, sets the warfare map seed
 * to 1 and rebuilds the warfare state before stepping one frame. Dispose then fails the test if
 * the engine recorded any exception. The warfare controller and its grid are reached through
 * static properties, and the game state is kept per test. Helpers recruit soldiers, find tiles by
 * id, tap a tile to open a battle, poll the engine until the battle closes, press NGUI buttons and
 * gather toasts. The raid helpers open the raid panel and read or press its duration buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The warfare and raid jobs in the main scene as the host loads it, on map seed 1: battles lost,
// won for loot, retreated from, hammered and drafted into on the battle panel; the Dinner Bell and
// the General; the buildings' items and their trade; the map's advance and resets; the raids.
public class JobsWarfareTests : IDisposable
{
	/// <summary>
	/// Read through the singleton on every use, so after the scene restarts, as the raid test does
	/// before its last asserts, it reaches the current controller.
	/// </summary>
	static WarfareScreenController W { get { return WarfareScreenController.Instance; } }
	static WarfareHexGridController Grid { get { return W.WarfareHexGridController; } }
	GameState g;

	public JobsWarfareTests()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		g = GameScene.G;
		// The seed is set before ResetState so that the rebuilt grid is the seed-1 map named by
		// the ids in Cell.
		g.WarfareMapSeed = 1;
		W.ResetState();
		GameScene.Step(0.1f);
	}

	public void Dispose()
	{
		// This runs after each test, so an exception thrown inside the engine fails the test even
		// when every assertion passed.
		Assert.Empty(Engine.Exceptions);
	}

	// Soldiers of the player's species with every stat at `stat`.
	List<Creature> Recruit(int count, double stat)
	{
		// Each soldier is created in the current species with the soldier role and then joins the
		// game's creatures below.
		List<Creature> army = Enumerable.Range(0, count).Select(i => new Creature(SEX.FEMALE, CREATURE_ROLE.SOLDIER, PopulationController.Instance.CurrentSpecies)).ToList();
		foreach (Creature c in army) {
			c.Strength = c.Vitality = c.Agility = stat;
			// HP is filled after the stats are set, so it reads the maximum as it stands with
			// them.
			c.CurrentHP = c.MaxHP;
			g.Creatures.Add(c);
		}
		// The warfare UI is refreshed once, after all the soldiers are added.
		W.UpdateUI();
		return army;
	}

	// Tiles of seed 1 by "column,row": HQ is 0,2; 0,1 and 1,2 (plain) and 0,3 (an armory) touch it.
	static WarfareCellController Cell(string id)
	{
		// Single throws when no cell or several cells carry the id, so a mistyped id fails the
		// test at once.
		return UnityEngine.Object.FindObjectsOfType<WarfareCellController>().Single(c => c.CellID == id);
	}

	void Farsight()
	{
		// One potion is granted and used; the assert fails the test if the potion menu refuses it.
		g.PotionCountFarsight = 1;
		Assert.True(PotionsMenuController.Instance.TryToUseFarsightPotion());
	}

	static void ShowWarfare()
	{
		GlobalUIController.Instance.SwitchScreenIfNeeded(GAME_SCREEN.WARFARE_SCREEN);
		GameScene.Step(0.1f);
	}

	// Taps each tile and lets the battle run to its end; the army heals in between.
	static void Take(params string[] ids)
	{
		foreach (string id in ids) {
			Cell(id).CellButtonPressed();
			// Waits up to 30 simulated seconds, in 0.1 s steps, for the battle panel to close,
			// then requires the tile to be conquered.
			Assert.True(GameScene.Until(() => W.BattlePanelController == null, 30f, 0.1f));
			Assert.Equal(WARFARE_CELL_STATE.CONQUERED, Cell(id).CellState);
			// The army is healed to full so that the next tile's battle starts at full strength.
			foreach (Creature c in W.PlayerArmy) c.CurrentHP = c.MaxHP;
		}
	}

	static BattlePanelController Fight(string id)
	{
		// The tap is followed by one step so the battle panel exists; the result is null if no
		// battle opened, which a later test checks with NotNull.
		ShowWarfare();
		Cell(id).CellButtonPressed();
		GameScene.Step(0.1f);
		return W.BattlePanelController;
	}

	static List<SoldierController> Soldiers(UIGrid grid) { return grid.GetComponentsInChildren<SoldierController>().ToList(); }

	static List<string> Loot(BattlePanelController panel)
	{
		// Each entry reads as "sprite count", for example "armory icon +1".
		return panel.LootGrid.GetComponentsInChildren<LootItemController>().Select(l => l.LootSprite.spriteName + " " + l.LootCountLabel.text).ToList();
	}

	// A button's press as NGUI delivers it: its onClick runs the handler with UIButton.current set.
	static void Click(UIButton b, EventDelegate.Callback handler)
	{
		// The handler stays on onClick, so a later OnClick on the same button runs it again, as
		// the hammer test does with one energy.
		EventDelegate.Add(b.onClick, handler);
		b.OnClick();
	}

	/// <summary>
	/// Exactly one popup must be open, or Single throws.
	/// </summary>
	static PopupController Popup() { return UnityEngine.Object.FindObjectsOfType<PopupController>().Single(); }

	// Steps the frames and gathers the toasts shown meanwhile.
	static List<string> Toasts(float seconds, float dt = 0.1f)
	{
		UILabel label = NotificationController.Instance.notificationPanelController.NotificationLabel;
		List<string> seen = new List<string>();
		// Runs seconds/dt frames; for example, Toasts(160f, 1f) steps 160 frames of one second
		// each.
		for (float t = 0; t < seconds; t += dt) {
			// Text is recorded only while the label is visible and differs from the last entry, so
			// a toast shown across many frames is listed once.
			if (label.gameObject.activeInHierarchy && label.text != seen.LastOrDefault()) seen.Add(label.text);
			// Engine.Step advances the frames directly, without GameScene's wrapper.
			Engine.Step(dt);
		}
		return seen;
	}

	[Fact]
	public void J67_ALostBattleLeavesTheTileRevealedTheEnemyHealedAndTheDeadGone()
	{
		// A single soldier with every stat at 1 is expected to lose at 0,1.
		List<Creature> army = Recruit(1, 1);
		Farsight();
		BattlePanelController panel = Fight("0,1");
		// The enemies are captured before the fight so that their healing after the loss can be
		// checked.
		List<Creature> enemies = Soldiers(panel.EnemyArmyGrid).Select(s => s.Creature).ToList();

		Assert.True(GameScene.Until(() => panel.BattleResultLabel.text == "Battle Lost!", 30f, 0.1f));
		Assert.Equal("Battle Lost!", GlobalUIController.Instance.AreaButtonControllers[(int)GAME_SCREEN.WARFARE_SCREEN].StatusLabel.text);
		Assert.True(GameScene.Until(() => W.BattlePanelController == null, 5f, 0.1f));
		// A lost tile goes back to revealed, not conquered.
		Assert.Equal(WARFARE_CELL_STATE.REVEALED, Cell("0,1").CellState);
		Assert.All(enemies, e => Assert.Equal((double)e.MaxHP, (double)e.CurrentHP));
		// The fallen soldier leaves the game's creatures, so no army remains.
		Assert.DoesNotContain(army[0], g.Creatures);
		Assert.Equal(ARMY_STATE.NO_ARMY, W.ArmyState);
		Assert.StartsWith("No Soldier ", GlobalUIController.Instance.AreaButtonControllers[(int)GAME_SCREEN.WARFARE_SCREEN].StatusLabel.text);
	}

	[Fact]
	public void Job3_ATileWonGivesItsLootListedOnTheBattlePanel()
	{
		// A wounded army, with the Horn of Rejuvenation and Patch Up.
		Recruit(3, 1000)[0].CurrentHP = 100;
		// The UI is refreshed so that the lowered HP counts before the battle starts.
		W.UpdateUI();
		g.ArtifactItems.Find(a => a.ArtifactType == ARTIFACT_TYPE.HORN_OF_REJUVENATION).ArtifactState = ARTIFACT_STATE.ACTIVATED;
		g.UnlockedPowers.Add(POWER_TYPE.PATCH_UP);
		Farsight();
		// A fixed seed: the rare extra loot (a potion, candy, slurpy or boards, each under 2%) would
		// change the lists asserted below.
		UnityEngine.Random.InitState(3);
		BattlePanelController panel = Fight("0,3");
		Assert.Equal("[00FF00]Armory[-]\n+10% To Army Attack Power and Health", panel.TooltipTool.TooltipText);
		Assert.True(GameScene.Until(() => Loot(panel).Count == 2, 10f, 0.1f));
		Assert.Equal(new[] { "armory icon +1", "Awesome Biscuit +" + g.Cookies }, Loot(panel));
		// Ten times the enemy's power, give or take a fifth.
		Assert.InRange((double)g.Cookies, 88, 132);
		Assert.Equal(1, (int)g.ArmoriesConquered);
		Assert.True(GameScene.Until(() => W.BattlePanelController == null, 5f, 0.1f));
		// The horn patches the army up once the battle is over.
		Assert.Equal(W.PlayerArmyMaxHP, W.PlayerArmyCurrentHP);
		Assert.Equal(ARMY_STATE.READY_TO_FIGHT, W.ArmyState);

		// Wreckage gives 1 to 3 building materials, which show their button.
		Assert.False(W.BuildingMaterialsButton.gameObject.activeSelf);
		// 1,3 is taken first, on the way to the wreckage at 2,4.
		Take("1,3");
		panel = Fight("2,4");
		Assert.True(GameScene.Until(() => Loot(panel).Count == 2, 10f, 0.1f));
		Assert.InRange((int)g.BuildingMaterials, 1, 3);
		Assert.Equal("wood boards +" + g.BuildingMaterials, Loot(panel).Last());
		Assert.True(W.BuildingMaterialsButton.gameObject.activeSelf);
		// The count label shows the same number that was added to the materials.
		Assert.Equal("" + g.BuildingMaterials, W.BuildingMaterialsCountLabel.text);
		Assert.Contains("Building Materials Found!", Toasts(1f));
	}

	[Fact]
	public void Job4_EscapeRetreatsWithoutLootAndTheEnemyHealsThenATapCloses()
	{
		Recruit(1, 50);
		Farsight();
		BattlePanelController panel = Fight("1,2");
		List<Creature> enemies = Soldiers(panel.EnemyArmyGrid).Select(s => s.Creature).ToList();
		// The test waits until an enemy is hurt, so that healing on retreat can be seen.
		Assert.True(GameScene.Until(() => enemies.Any(e => e.CurrentHP < e.MaxHP), 10f, 0.1f));

		// Escape is the retreat key during a battle.
		Engine.PressKeys("Escape");
		GameScene.Step(0.1f);
		Assert.Equal("Retreat!", panel.BattleResultLabel.text);
		Assert.Equal(ARMY_STATE.RETREATING, W.ArmyState);
		Assert.Equal(WARFARE_CELL_STATE.REVEALED, Cell("1,2").CellState);
		Assert.All(enemies, e => Assert.Equal((double)e.MaxHP, (double)e.CurrentHP));
		// A tap on the background while it ends closes the panel at once.
		panel.BackgroundButtonPressed();
		Assert.True(GameScene.Until(() => W.BattlePanelController == null, 0.5f, 0.1f));
		// A retreat yields no loot, so the cookies stay at 0.
		Assert.Equal(0d, (double)g.Cookies);
		Assert.NotEqual(ARMY_STATE.RETREATING, W.ArmyState);
	}

	[Fact]
	public void Job5_TheDerpHammerSmitesAnEnemyForOneEnergy()
	{
		Recruit(1, 100);
		Farsight();
		BattlePanelController panel = Fight("1,2");
		SoldierController enemy = Soldiers(panel.EnemyArmyGrid)[0];
		// Locked, the enemy cards take no taps. (A battle open when the warfare state is rebuilt
		// ends at once.)
		Assert.False(enemy.SoldierButton.isEnabled);
		// Rebuilding the state ends the open battle, so the tile can be fought again after the
		// power unlocks.
		W.ResetState();
		Assert.Null(W.BattlePanelController);

		g.UnlockedPowers.Add(POWER_TYPE.DERP_HAMMER);
		panel = Fight("1,2");
		// 50 energy is set once the battle is open, enough for one hit.
		g.Energy = 50;
		enemy = Soldiers(panel.EnemyArmyGrid)[0];
		Assert.True(enemy.SoldierButton.isEnabled);
		double hp = enemy.Creature.CurrentHP;
		Click(enemy.SoldierButton, enemy.SmiteDerp);
		// About a tenth of the army's power of 100.
		Assert.Equal(hp - 10, (double)enemy.Creature.CurrentHP, 0);
		// One energy is spent: 50 − 1 = 49.
		Assert.Equal(49d, (double)g.Energy, 3);
		Assert.Equal(1d, (double)g.GetPlayerStat(PLAYER_STAT_TYPE.HAMMER_HITS).StatValue);

		// It needs more than one energy.
		g.Energy = 1;
		// The second press, with only one energy, must change neither the HP nor the hit count.
		enemy.SoldierButton.OnClick();
		Assert.Equal(hp - 10, (double)enemy.Creature.CurrentHP, 0);
		Assert.Equal(1d, (double)g.GetPlayerStat(PLAYER_STAT_TYPE.HAMMER_HITS).StatValue);
	}

	[Fact]
	public void Job3_AttackSpeedResearchShortensTheArmysWaitBetweenBlows()
	{
		// As agile as the tile's enemies (12 and 13), so neither wait is at its bound.
		Recruit(1, 13);
		Farsight();
		float before = Soldiers(Fight("1,2").FriendlyArmyGrid)[0].AttackSpeed;
		// The first battle is ended so that 1,2 can be fought again with the research applied.
		W.ResetState();
		// The multiplier of 1.5 must make the wait between blows shorter than before.
		g.ResearchAttackSpeedMultiplier = 1.5;
		Assert.True(Soldiers(Fight("1,2").FriendlyArmyGrid)[0].AttackSpeed < before);
	}

	[Fact]
	public void Job6_TheDraftButtonSendsUnassignedDerpsIntoTheRunningBattle()
	{
		g.SoldierPopulationLimit = 3;
		Recruit(1, 50);
		// With a limit of 3 and one soldier, two slots are free for the three unassigned derps.
		for (int i = 0; i < 3; i++) PopulationController.Instance.SpawnCreature();
		Farsight();
		BattlePanelController panel = Fight("1,2");
		PowerActionButtonController draft = panel.BattlePowersGrid.GetComponentsInChildren<PowerActionButtonController>().Single();
		Assert.Equal(ACTIONABLE.YES, draft.Actionable);

		draft.ExecuteCallback();
		GameScene.Step(0.3f);
		// The draft fills both free slots (1 + 2 = 3 soldiers) and leaves 3 − 2 = 1 derp
		// unassigned.
		Assert.Equal(3, Soldiers(panel.FriendlyArmyGrid).Count);
		Assert.Equal(3, g.Creatures.Count(c => c.Role == CREATURE_ROLE.SOLDIER));
		Assert.Single(PopulationController.Instance.UnassignedCreatureCardControllers);
		// With the army full it is greyed out.
		draft.CheckIfButtonActionable();
		Assert.Equal(ACTIONABLE.NO, draft.Actionable);
	}

	[Fact]
	public void J69_TheDinnerBellTogglesAndDraftsIntoFreeSoldierSlotsAfterABattle()
	{
		// Only an activated Dinner Bell shows its button and toggles.
		W.DinnerBellToggleButtonPressed();
		Assert.False(W.DinnerBellEnabled);
		Assert.False(W.DinnerBellToggleButton.gameObject.activeSelf);
		g.ArtifactItems.Find(a => a.ArtifactType == ARTIFACT_TYPE.DINNER_BELL).ArtifactState = ARTIFACT_STATE.ACTIVATED;
		W.UpdateDinnerBellUI();
		Assert.True(W.DinnerBellToggleButton.gameObject.activeSelf);
		W.DinnerBellToggleButtonPressed();
		Assert.True(W.DinnerBellEnabled);
		// The toggle is saved as the player pref 1.
		Assert.Equal(1, g.GetIntPlayerPref("USER_PREF_DINNER_BELL_ENABLED", 0));
		Assert.Contains("Dinner Bell enabled", Toasts(0.5f));

		// The lone soldier falls; of five waiting derps three fill the free slots and none is
		// swapped out, though replaced soldiers would be sacrificed.
		g.SoldierPopulationLimit = 3;
		PopulationController.Instance.AutoSacrificeOnReplace = true;
		Recruit(1, 1);
		for (int i = 0; i < 5; i++) PopulationController.Instance.SpawnCreature();
		Farsight();
		Cell("0,1").CellButtonPressed();
		Assert.True(GameScene.Until(() => W.BattlePanelController == null, 30f, 0.1f));
		// The extra half second lets the bell draft after the panel has closed.
		GameScene.Step(0.5f);
		// 3 soldiers fill the limit, and of the 5 derps, 5 − 3 = 2 stay unassigned.
		Assert.Equal(3, g.Creatures.Count(c => c.Role == CREATURE_ROLE.SOLDIER));
		Assert.Equal(2, PopulationController.Instance.UnassignedCreatureCardControllers.Count);
		Assert.Equal(7, g.Creatures.Count);
		Assert.Equal(ARMY_STATE.READY_TO_FIGHT, W.ArmyState);
	}

	[Fact]
	public void J68_TheGeneralAttacksByItsModeWaitsForTheRosterAndAdvancesAClearedMap()
	{
		g.UnlockedPowers.Add(POWER_TYPE.GENERAL);
		g.TundaUnlockLevel = 9;
		Recruit(1, 5);
		Farsight();
		W.GeneralToggled();
		// The General acts on a 6-second timer.
		Assert.Equal(6f, W.GeneralAutoActionTime);
		// Cautious: every tile near HQ has more than half the army's HP.
		GameScene.Step(7f);
		Assert.Null(W.BattlePanelController);
		Assert.Equal("0s", W.GeneralAutoActionTimerLabel.text);

		// Aggressive, but the soldiers' roster is open.
		W.OpenNodeDetailsPanel();
		W.GeneralToggled();
		GameScene.Step(0.2f);
		Assert.Equal(ARMY_STATE.PAUSED, W.ArmyState);
		Assert.Equal("Battle Paused!", GlobalUIController.Instance.AreaButtonControllers[(int)GAME_SCREEN.WARFARE_SCREEN].StatusLabel.text);
		Assert.Null(W.BattlePanelController);
		// Closing the roster lets the held attack go ahead.
		W.CloseNodeDetailsPanel();
		GameScene.Step(0.2f);
		// It goes for the strongest tile by HQ.
		Assert.NotNull(W.BattlePanelController);
		Assert.Same(Cell("1,2"), W.CurrentWarfareCellController);
		Assert.True(GameScene.Until(() => W.BattlePanelController == null, 60f, 0.1f));

		// With a strong army it takes the whole map on its own, then moves on.
		Recruit(3, 1000);
		// Waits up to 600 s in 0.5 s steps while the General conquers the whole map on its own.
		Assert.True(GameScene.Until(() => g.WarfareMapLevel == 2, 600f, 0.5f));
		Assert.Equal("Map 2", W.CurrentMapLevelLabel.text);
		Assert.Equal(1d, (double)g.GetPlayerStat(PLAYER_STAT_TYPE.MAPS_CONQUERED).StatValue);
	}

	[Fact]
	public void Job9_ConqueredBuildingsShowTheirCountAndBonusOnTheWarfareScreen()
	{
		Recruit(3, 1000);
		Farsight();
		ShowWarfare();
		// Battle animations are skipped so each Take finishes quickly.
		GlobalUIController.Instance.SkipBattleAnimation = true;
		Take("0,3");
		WarfareBuildingsItemController armory = UnityEngine.Object.FindObjectsOfType<WarfareBuildingsItemController>().Single();
		Assert.Equal("x1", armory.BuildingCountLabel.text);
		Assert.Equal("x1.1 Army Attack Power and Health", armory.BuildingBenefitLabel.text);
		GameScene.Step(0.2f);
		// Three soldiers at 1000 with the armory's x1.1 bonus give 3 × 1000 × 1.1 = 3300.
		Assert.Equal(3300d, W.PlayerArmyPower, 3);
		Assert.Contains("[00FF00]1.1[-] (Armories)", W.ScreenInfoLabel.text);

		Take("1,2", "2,2");
		// Taking 1,2 and then 2,2 adds a candy mill to the conquered buildings.
		WarfareBuildingsItemController mill = UnityEngine.Object.FindObjectsOfType<WarfareBuildingsItemController>().Single(i => i.warfareCellType == WARFARE_CELL_TYPE.CANDY_MILL);
		Assert.Equal("1 Candy every 7d", mill.BuildingBenefitLabel.text);
	}

	[Fact]
	public void J74_BuildingMaterialsBuildAndDestroyBuildings()
	{
		// 25 building materials are granted before the trade panel opens.
		g.UpdateBuildingMaterials(25, true, false);
		ShowWarfare();
		W.BuildingMaterialsButtonPressed();
		GameScene.Step(0.3f);
		TradePanelController panel = UnityEngine.Object.FindObjectOfType<TradePanelController>();
		List<TradeItemController> items = panel.TradeItemGrid.GetComponentsInChildren<TradeItemController>().ToList();
		Assert.Equal(8, items.Count);

		items.Single(t => t.BuyItemSprite.spriteName == "armory icon").TradeItemButtonPressed();
		Assert.Equal("Trade ratio: [FF4444]10 Building Materials[-] for [00FF00]1 Armory[-].", panel.TradeDescriptionLabel.text);
		Assert.Equal("Build!", panel.TradeButtonLabel.text);
		panel.TradeButtonPressed();
		// Two builds at 10 each leave 25 − 20 = 5 materials and two armories, and 1.1 × 1.1 =
		// 1.21.
		panel.TradeButtonPressed();
		Assert.Equal(5, (int)g.BuildingMaterials);
		Assert.Equal(2, (int)g.ArmoriesConquered);
		Assert.Equal(1.21, g.ArmoryMultiplier, 6);
		Assert.Equal("x2", UnityEngine.Object.FindObjectsOfType<WarfareBuildingsItemController>().Single().BuildingCountLabel.text);
		// Five materials build nothing.
		Assert.False(panel.TradeButton.isEnabled);
		panel.TradeButtonPressed();
		Assert.Equal(2, (int)g.ArmoriesConquered);

		// The row whose sell side is the armory is the destroy trade.
		items.Single(t => t.SellItemSprite.spriteName == "armory icon").TradeItemButtonPressed();
		Assert.Equal("Destroy!", panel.TradeButtonLabel.text);
		panel.TradeButtonPressed();
		// Destroying one armory returns 3 materials: 5 + 3 = 8.
		Assert.Equal(8, (int)g.BuildingMaterials);
		Assert.Equal(1, (int)g.ArmoriesConquered);
		Assert.Contains("+1 Armory", Toasts(3f));
	}

	[Fact]
	public void J70_TheMapButtonAdvancesAfterTheEnemyBaseFallsAndAConfirm()
	{
		Recruit(3, 1000);
		Farsight();
		GlobalUIController.Instance.SkipBattleAnimation = true;
		// Before the enemy base falls, the map button opens no popup.
		W.MapButtonPressed();
		GameScene.Step(0.3f);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<PopupController>());

		while (!Grid.EnemyBaseConquered()) Take(Grid.FindAttackableCell().CellID);
		Assert.Equal("Advance to the next map!", W.MapLevelButton.GetComponent<TooltipTool>().TooltipText);
		W.MapButtonPressed();
		GameScene.Step(0.3f);
		Assert.Equal("Advancing to Map 2 will bring even harder armies to conquer.\n\nOnly advance when you're ready!", Popup().MessageLabel.text);
		// Auto battling is held while the confirm popup is open.
		Assert.False(W.AutoBattleActionAllowed);
		// Closing the popup without confirming keeps map 1 and allows auto battles again.
		Popup().CloseButtonPressed();
		GameScene.Step(0.5f);
		Assert.True(W.AutoBattleActionAllowed);
		Assert.True(W.MapLevelButton.isEnabled);
		Assert.Equal(1, (int)g.WarfareMapLevel);

		W.MapButtonPressed();
		GameScene.Step(0.3f);
		Popup().ConfirmButtonPressed();
		GameScene.Step(0.5f);
		Assert.Equal(2, (int)g.WarfareMapLevel);
		Assert.Equal("Map 2", W.CurrentMapLevelLabel.text);
		Assert.False(Grid.EnemyBaseConquered());
	}

	[Fact]
	public void J70_AdvancingDuringABattleEndsTheBattleFirst()
	{
		Recruit(3, 1000);
		Farsight();
		GlobalUIController.Instance.SkipBattleAnimation = true;
		PowersController.Instance.GeneralMode = GENERAL_TUNDA_MODE.STRICT;  // the strongest tile first, so some are left
		while (!Grid.EnemyBaseConquered()) Take(Grid.FindAttackableCell().CellID);
		// Animations are turned back on so the next battle is still open when the map advances.
		GlobalUIController.Instance.SkipBattleAnimation = false;
		Assert.NotNull(Fight(Grid.FindAttackableCell().CellID));
		W.MapButtonPressed();
		GameScene.Step(0.3f);
		Popup().ConfirmButtonPressed();
		GameScene.Step(0.5f);
		// The confirm ends the running battle and moves to map 2.
		Assert.Null(W.BattlePanelController);
		Assert.Equal(2, (int)g.WarfareMapLevel);
		Farsight();
		// A tile on the new map can still be taken after the forced end.
		Take(Grid.FindAttackableCell().CellID);
	}

	[Fact]
	public void J71_TheMapLevelResetCostsSlurpiesAfterTheFirstAndCutsTheLoot()
	{
		// At map 1 with no maps conquered, the reset button starts hidden.
		Assert.False(W.MapResetButton.gameObject.activeSelf);
		TutorialController.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.FIRST_SLURPY_EARNED);
		g.WarfareMapLevel = 3;
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.MAPS_CONQUERED, 2);
		// Level 3, two conquered maps and the finished slurpy dialog are set before the state is
		// rebuilt, so the button shows.
		W.ResetState();
		Assert.True(W.MapResetButton.gameObject.activeSelf);
		Assert.EndsWith("Next reset rewards modifier: [00FF00]80%[-].", W.MapResetButton.GetComponent<TooltipTool>().TooltipText);

		W.MapResetButtonPressed();
		GameScene.Step(0.3f);
		// The first reset costs 0.
		Assert.Equal("0", Popup().ConfirmButtonLabel.text);
		Popup().ConfirmButtonPressed();
		Assert.Contains("Map Level Reset!", Toasts(6f));
		Assert.Equal(1, (int)g.WarfareMapLevel);
		Assert.Equal(0d, (double)g.GetPlayerStat(PLAYER_STAT_TYPE.MAPS_CONQUERED).StatValue);
		// After one reset, loot is cut to 80%.
		Assert.Equal(0.8f, W.LootPercentage(), 5);
		Assert.False(W.MapResetButton.gameObject.activeSelf);

		// The next costs five slurpies, which the player has to have.
		g.WarfareMapLevel = 2;
		// At level 2 the button is refreshed and shows again.
		W.UpdateResetButton();
		W.MapResetButtonPressed();
		GameScene.Step(0.3f);
		Assert.Equal("5", Popup().ConfirmButtonLabel.text);
		// With no slurpies, the 5-slurpy confirm is disabled.
		Assert.False(Popup().ConfirmButton.isEnabled);
		Popup().CloseButtonPressed();
		GameScene.Step(0.5f);
		g.UpdateSlurpies(7, true, false);
		W.MapResetButtonPressed();
		GameScene.Step(0.3f);
		Popup().ConfirmButtonPressed();
		// 7 − 5 = 2 slurpies remain.
		Assert.Equal(2d, (double)g.DerpySlurps);
		Assert.Equal(1, (int)g.WarfareMapLevel);
		// A second reset compounds the cut: 0.8 × 0.8 = 0.64.
		Assert.Equal(0.64f, W.LootPercentage(), 5);
	}

	[Fact]
	public void J72_GreatFieldsResetsTheCurrentMapAtItsLevel()
	{
		Recruit(3, 1000);
		Farsight();
		// A tile is taken first so that the reset's effect on conquered tiles can be seen.
		Take("0,1");
		int seed = g.WarfareMapSeed;
		RADItem fields = g.RADItems.Find(r => r.RADType == RAD_TYPE.GREAT_FIELDS);
		fields.RADCount = 1;
		// Reporting one Great Fields to RADChanged triggers the reset.
		PopulationController.Instance.RADChanged(fields, 1);
		Assert.Contains("Current Map Reset!", Toasts(3f));
		// The map gets a new seed but keeps level 1, with a single progress item and a single
		// conquered cell left.
		Assert.NotEqual(seed, (int)g.WarfareMapSeed);
		Assert.Equal(1, (int)g.WarfareMapLevel);
		Assert.Single(g.WarfareProgressItems);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<WarfareCellController>(), c => c.CellState == WARFARE_CELL_STATE.CONQUERED);
	}

	// As activating them in the shop leaves them: the raid state is refreshed.
	void Activate(params ARTIFACT_TYPE[] types)
	{
		foreach (ARTIFACT_TYPE t in types) g.ArtifactItems.Find(a => a.ArtifactType == t).ArtifactState = ARTIFACT_STATE.ACTIVATED;
		// The raid state is refreshed once, after all the given artifacts are activated.
		W.UpdateRaidsState();
	}

	/// <summary>
	/// These six activated artifacts allow three raids.
	/// </summary>
	static readonly ARTIFACT_TYPE[] Six = { ARTIFACT_TYPE.WORK_BOOTS, ARTIFACT_TYPE.BAG_OF_COLLECTING, ARTIFACT_TYPE.SIGNET_OF_CONTROL, ARTIFACT_TYPE.JUICE_DISPENSER, ARTIFACT_TYPE.ROCKIN_CANDY, ARTIFACT_TYPE.KUHL_AIDE_CAULDRON };

	static RaidPanelController OpenRaids()
	{
		W.RaidsButtonPressed();
		GameScene.Step(0.3f);
		return W.RaidPanelController;
	}

	static RaidItemController Row(RaidPanelController panel, RAID_TYPE type) { return panel.RaidItemControllers.Single(r => r.RaidType == type); }

	static void Press(RaidItemController row, RAID_DURATION d)
	{
		// The press goes through Click so UIButton.current names the pressed duration button.
		Click(row.DurationButtonControllers.Single(b => b.RaidDuration == d).Button, row.DurationButtonPressed);
	}

	static string Buttons(RaidItemController row)
	{
		// Each button reads as "STATE label", joined by " | ", for example "AVAILABLE 3h |
		// AVAILABLE 6h | AVAILABLE 12h".
		return string.Join(" | ", row.DurationButtonControllers.Select(b => b.RaidDurationButtonState + " " + b.DurationLabel.text));
	}

	[Fact]
	public void J73_RaidsStartOfEachDurationTickToTheNoticeAndCancel()
	{
		ShowWarfare();
		RaidPanelController panel = OpenRaids();
		Assert.Equal("Find and activate [00FF00]2[-] Artifacts to enable Raiding!", panel.InfoLabel.text);
		Assert.All(panel.RaidItemControllers, r => Assert.True(r.LockUI.activeSelf));
		// A locked row ignores the press, so no raid starts.
		Press(Row(panel, RAID_TYPE.CANDY), RAID_DURATION.SHORT);
		Assert.Empty(g.ActiveRaidItems);
		panel.CloseButtonPressed();
		GameScene.Step(0.5f);

		// Six activated artifacts allow three raids.
		Activate(Six);
		Assert.Equal(3, W.AllowedRaids);
		Assert.Equal("No Raids!", W.RaidStatusLabel.text);
		panel = OpenRaids();
		Assert.Equal("Select a duration to start Raiding!", panel.InfoLabel.text);
		Assert.Equal("AVAILABLE 3h | AVAILABLE 6h | AVAILABLE 12h", Buttons(Row(panel, RAID_TYPE.CANDY)));
		Press(Row(panel, RAID_TYPE.CANDY), RAID_DURATION.SHORT);
		Press(Row(panel, RAID_TYPE.SLURPIES), RAID_DURATION.MEDIUM);
		Press(Row(panel, RAID_TYPE.BUILDINGS), RAID_DURATION.LONG);
		// With all three raids running, a row's other durations are disabled.
		Assert.Equal("3 of 3 Raids active.", panel.InfoLabel.text);
		Assert.Equal("RAIDING 3h | DISABLED 6h | DISABLED 12h", Buttons(Row(panel, RAID_TYPE.CANDY)));
		Assert.Equal("DISABLED 3h | RAIDING 6h | DISABLED 12h", Buttons(Row(panel, RAID_TYPE.SLURPIES)));
		// The rows left are locked until four more artifacts are active.
		Assert.True(Row(panel, RAID_TYPE.POTIONS).LockUI.activeSelf);
		Assert.Equal("8", Row(panel, RAID_TYPE.POTIONS).LockLabel.text);

		// 3 h minus 100 s, stepped in 10 s frames, leaves 1m 40s on the short candy raid.
		GameScene.Step(3 * 3600f - 100f, 10f);
		Assert.Equal("1m 40s", W.RaidStatusLabel.text);
		Assert.Equal("RAIDING 1m 40s | DISABLED 6h | DISABLED 12h", Buttons(Row(panel, RAID_TYPE.CANDY)));
		// 160 more seconds pass its end, so the raid becomes collectable.
		Assert.Contains("Raid Complete!", Toasts(160f, 1f));
		Assert.Equal(RAID_DURATION_BUTTON_STATE.COLLECTABLE, Row(panel, RAID_TYPE.CANDY).DurationButtonControllers[0].RaidDurationButtonState);
		Assert.True(W.RaidNotificationLabel.gameObject.activeSelf);
		// The 6 h raid has 21600 − (10800 − 100 + 160) = 10740 s left, which is 2h 59m.
		Assert.Equal("2h 59m", W.RaidStatusLabel.text);

		// Cancelling takes a confirm.
		Press(Row(panel, RAID_TYPE.SLURPIES), RAID_DURATION.MEDIUM);
		GameScene.Step(0.3f);
		Assert.Equal("Cancel Raid?", Popup().PanelTitle.text);
		Popup().ConfirmButtonPressed();
		// The candy raid is done but not collected, so it stays listed.
		Assert.Equal(new[] { RAID_TYPE.CANDY, RAID_TYPE.BUILDINGS }, g.ActiveRaidItems.Select(a => a.RaidType));
		Assert.Equal("AVAILABLE 3h | AVAILABLE 6h | AVAILABLE 12h", Buttons(Row(panel, RAID_TYPE.SLURPIES)));

		// A saved raid keeps its time left.
		float left = g.ActiveRaidItems[1].ActiveTimeRemaining;
		DataController.Instance.SaveGame();
		// The scene restarts from the save just written.
		GameScene.Start(true);
		GameScene.PlayIntro();
		ActiveRaidItem raid = GameScene.G.ActiveRaidItems.Single(a => a.RaidType == RAID_TYPE.BUILDINGS);
		Assert.Equal(RAID_DURATION.LONG, raid.RaidDuration);
		// The time left is allowed to drop by up to 10 s across the restart.
		Assert.InRange((float)raid.ActiveTimeRemaining, left - 10f, left);
		Assert.Equal(3, W.AllowedRaids);
	}

	static string Kind(string sprite)
	{
		// Potion sprites become "potion" and the four building sprites become "building"; any
		// other sprite keeps its name.
		return sprite.StartsWith("potion ") ? "potion" : new[] { "armory icon", "candy mill", "cookie factory", "university" }.Contains(sprite) ? "building" : sprite;
	}

	[Fact]
	public void Job14_ACompletedRaidOfEachTypeGivesItsLoot()
	{
		ShowWarfare();
		// Ten activated artifacts allow five raids; Battle Plans cuts them to three quarters.
		Activate(Six);
		Activate(ARTIFACT_TYPE.BATTLE_PLANS, ARTIFACT_TYPE.SANDS_OF_TIME, ARTIFACT_TYPE.THING_REVEALER, ARTIFACT_TYPE.HORN_OF_REJUVENATION);
		RaidPanelController panel = OpenRaids();
		// Battle Plans makes 3 h into 2h 15m (× 0.75), and the other durations scale the same way.
		Assert.Equal("AVAILABLE 2h 15m | AVAILABLE 4h 30m | AVAILABLE 9h", Buttons(Row(panel, RAID_TYPE.CANDY)));
		foreach (RaidItemController row in panel.RaidItemControllers) Press(row, RAID_DURATION.SHORT);
		Assert.Equal(5, g.ActiveRaidItems.Count);
		// 8100 s is 2h 15m; 10 s more passes the end of every short raid.
		GameScene.Step(8100f + 10f, 10f);

		// Each collection shows its loot, and an epic raid a second short raid's of any kind.
		string[] kinds = { "building", "candy", "ColorBubbles", "potion", "slurpy" };
		Dictionary<string, int> shown = kinds.ToDictionary(k => k, k => 0);
		foreach (RaidItemController row in panel.RaidItemControllers) {
			Press(row, RAID_DURATION.SHORT);
			List<string> items = new List<string>();
			// Polls until the completion overlay closes, reading its loot while it is still open.
			Assert.True(GameScene.Until(() => {
				RaidCompleteController overlay = UnityEngine.Object.FindObjectOfType<RaidCompleteController>();
				// Substring(1) drops the label's first character, leaving the count.
				if (overlay != null) items = overlay.LootGrid.GetComponentsInChildren<RaidLootItemController>().Select(l => Kind(l.LootSprite.spriteName) + " " + l.LootLabel.text.Substring(1)).ToList();
				return overlay == null;
			}, 10f, 0.1f));
			Assert.InRange(items.Count, 1, 2);
			Assert.StartsWith(kinds[(int)row.RaidType] + " ", items[0]);
			int[] range = SBUtils.LootRangeForRaid(row.RaidType, RAID_DURATION.SHORT);
			// The first item's count must lie inside the short raid's loot range.
			Assert.InRange(int.Parse(items[0].Split(' ')[1]), range[0], range[1]);
			foreach (string item in items) shown[item.Split(' ')[0]] += int.Parse(item.Split(' ')[1]);
		}
		// Every kind's shown total must match the matching counters in the game state.
		Assert.Equal(shown["building"], (int)g.ArmoriesConquered + g.CandyMillsConquered + g.CookieFactoriesConquered + g.UniversitiesConquered);
		Assert.Equal(shown["candy"], (int)g.ChronoCandy);
		Assert.Equal(shown["ColorBubbles"], (int)g.RaidMutationPoints);
		Assert.Equal(shown["ColorBubbles"], (int)g.EarnedMutationPoints);
		Assert.Equal(shown["potion"], (int)g.PotionCountBreeding + g.PotionCountEnergy + g.PotionCountFarsight + g.PotionCountHotMinute + g.PotionCountTimeWarp);
		Assert.Equal(shown["slurpy"], (int)(double)g.DerpySlurps);
		Assert.Empty(g.ActiveRaidItems);
		Assert.Equal("Select a duration to start Raiding!", panel.InfoLabel.text);
		Assert.All(panel.RaidItemControllers, r => Assert.Equal(RAID_DURATION_BUTTON_STATE.AVAILABLE, r.DurationButtonControllers[0].RaidDurationButtonState));
	}
}
