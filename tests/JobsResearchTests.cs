using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The research jobs, run in the main scene as the host loads it: researchers earn research points
// and research mutation points, the trees are browsed by their tree buttons, a cell's tap shows
// the detail panel whose button researches an upgrade or unlocks a power, and the reset button's
// popup resets research for slurpies.
public class JobsResearchTests
{
	static ResearchScreenController R { get { return ResearchScreenController.Instance; } }
	static ResearchUpgradeController Panel { get { return R.ResearchUpgradeController; } }

	// A researcher of the player's species with the given intelligence, put to work in research.
	static Creature Researcher(double intelligence)
	{
		Creature c = PopulationController.Instance.AddCreatureToPopulation(SEX.MALE);
		c.Intelligence = intelligence;
		PopulationController.Instance.ChangeCreatureRole(c, CREATURE_ROLE.RESEARCH);
		return c;
	}

	// Lets a very bright researcher earn research points (one a tick) until `earned` are earned.
	static void Earn(int earned)
	{
		Creature c = Researcher(1e9);
		Assert.True(GameScene.Until(() => GameScene.G.EarnedResearchPoints >= earned, 10f));
		PopulationController.Instance.ChangeCreatureRole(c, CREATURE_ROLE.UNASSIGNED);
		GameScene.Step(0.1f);
	}

	// A button's press as NGUI delivers it: its onClick runs the handler with UIButton.current set.
	static void Click(UIButton b, EventDelegate.Callback handler)
	{
		EventDelegate.Add(b.onClick, handler);
		b.OnClick();
	}

	// The cell on screen whose tooltip names this research.
	static ResearchableCellController Cell(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<ResearchableCellController>()
			.Single(c => c.GetComponent<TooltipTool>().TooltipText.StartsWith("[00FF00]" + name + "[-]") || c.GetComponent<TooltipTool>().TooltipText.StartsWith("[00FF00]Power: " + name + "[-]"));
	}

	static void Research(string name, int times = 1)
	{
		Cell(name).CellButtonPressed();
		for (int i = 0; i < times; i++) Panel.UpgradeButtonPressed();
	}

	static ResearchTreeRowController[] Rows()
	{
		return UnityEngine.Object.FindObjectsOfType<ResearchTreeRowController>().OrderBy(r => int.Parse(r.RowUnlockLabel.text)).ToArray();
	}

	static void ShowIdleTree()
	{
		Click(R.IdleTreeButton, R.TreeButtonSelected);
	}

	static PopupController OpenPopup()
	{
		return UnityEngine.Object.FindObjectsOfType<PopupController>().Single();
	}

	[Fact]
	public void J64_ResearchersEarnResearchPointsAndResearchMutationPoints()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameState g = GameScene.G;
		Creature c = Researcher(30);
		GameScene.Step(2f);
		Assert.Equal(3, (double)R.ResearchPerSecond, 3);
		Assert.StartsWith("Complete: ", GlobalUIController.Instance.AreaButtonControllers[(int)GAME_SCREEN.RESEARCH_SCREEN].StatusLabel.text);
		Assert.InRange((double)g.ResearchPointProgress, 5, 6.5);
		Assert.Equal(0, (int)g.EarnedResearchPoints);

		PopulationController.Instance.ChangeCreatureRole(c, CREATURE_ROLE.UNASSIGNED);
		Earn(10);
		Assert.Equal(10, (int)g.EarnedResearchPoints);
		Assert.Equal(10, (int)g.FreeResearchPoints);
		Assert.Equal("10", R.FreeResearchPointsLabel.text);
		Assert.Equal(1, (int)g.ResearchMutationPoints);
		Assert.Equal(1, (int)g.EarnedMutationPoints);
		Assert.Equal("10/20", R.ScreenRewardBarLabel.text);
		Assert.Equal(2800, (double)R.CurrentResearchPointCost);
		Assert.True(g.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_RESEARCH).StatValue > 10 * 100);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ResearchRateAndPointCostFollowTheirRules()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameState g = GameScene.G;
		// The rate is a tenth of the researchers' summed intelligence; with Synergy each extra
		// researcher doubles it, as the screen's info label shows.
		g.ResearchPopulationLimit = 2;
		Researcher(10);
		Researcher(30);
		GameScene.Step(0.5f);
		Assert.Equal(4, (double)R.ResearchPerSecond, 3);
		GlobalUIController.Instance.OpenScreen(GAME_SCREEN.RESEARCH_SCREEN, false);
		ResearchItem synergy = g.ResearchItems.Single(i => i.ResearchID == "SYNERGY");
		synergy.CompletedCount = 1;
		R.ResearchCompleted(synergy.ResearchData);
		GameScene.Step(0.1f);
		Assert.Equal(8, (double)R.ResearchPerSecond, 3);
		Assert.Contains("[00FF00]2[-] (Synergy)", R.ScreenInfoLabel.text);
		// No researchers: no progress, and the tab says so.
		foreach (Creature c in g.Creatures.ToList()) PopulationController.Instance.ChangeCreatureRole(c, CREATURE_ROLE.UNASSIGNED);
		GameScene.Step(0.5f);
		double progress = g.ResearchPointProgress;
		GameScene.Step(1f);
		Assert.Equal(progress, (double)g.ResearchPointProgress);
		Assert.Equal("No Researchers!", GlobalUIController.Instance.AreaButtonControllers[(int)GAME_SCREEN.RESEARCH_SCREEN].StatusLabel.text);
		// Each point costs 1.4 times the last, cut to two significant digits: 100, 140, 190, 270.
		Assert.Equal(100, (double)R.CurrentResearchPointCost);
		Earn(1);
		Assert.Equal(140, (double)R.CurrentResearchPointCost);
		Earn(3);
		Assert.Equal(270, (double)R.CurrentResearchPointCost);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Job16_BrowseAResearchTreeItsTiersAndLocks()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		Click(GlobalUIController.Instance.AreaButtonControllers[(int)GAME_SCREEN.RESEARCH_SCREEN].ScreenSelectButton, GlobalUIController.Instance.ScreenSelected);
		Assert.Equal(GAME_SCREEN.RESEARCH_SCREEN, GlobalUIController.Instance.CurrentScreen);
		Assert.False(Panel.gameObject.activeSelf);
		// The active tree first: four tiers, the first open, the others locked behind their costs.
		Assert.Equal(RESEARCH_TREE.ACTIVE, R.CurrentResearchTree);
		ResearchTreeRowController[] rows = Rows();
		Assert.Equal(new[] { "0", "10", "50", "100" }, rows.Select(r => r.RowUnlockLabel.text));
		Assert.Equal(new[] { false, true, true, true }, rows.Select(r => r.RowLock.activeSelf));
		Assert.Equal("Invest [00FF00]10[-] Research Points in this tree to unlock row.", rows[1].RowLock.GetComponent<TooltipTool>().TooltipText);
		Assert.Equal(15, UnityEngine.Object.FindObjectsOfType<ResearchableCellController>().Length);
		Assert.Equal("Sugar Rush", Cell("Sugar Rush").ResearchBenefitLabel.text);
		Assert.Equal("[FFFFFF]1.1x[-]", Cell("Attack Power").ResearchBenefitLabel.text);
		// Unaffordable open cells are dark green, locked ones grey.
		Assert.Equal(Constants.GREEN_TINT.DarkenColor(0.2f), Cell("Attack Power").CellButton.defaultColor);
		Assert.Equal("[FF4444]1", Cell("Attack Power").CostLabel.text);
		Assert.Equal(Constants.LIGHT_GREY_TINT, Cell("Attack Speed").CellButton.defaultColor);

		ShowIdleTree();
		Assert.Equal(RESEARCH_TREE.IDLE, R.CurrentResearchTree);
		Assert.Equal(11, UnityEngine.Object.FindObjectsOfType<ResearchableCellController>().Length);
		Assert.Equal("Reaper", Cell("Reaper").ResearchBenefitLabel.text);
		Assert.Equal(4, Rows().Length);
		Assert.Equal(Constants.GREEN_TINT.DarkenColor(0.3f), R.ActiveTreeButton.defaultColor);
		Assert.Equal(Constants.GREEN_TINT, R.IdleTreeButton.defaultColor);
		// Earned points brighten the affordable cells.
		Earn(1);
		Assert.Equal(Constants.GREEN_TINT, Cell("Cookie Production").CellButton.defaultColor);
		Assert.Equal("1", Cell("Cookie Production").CostLabel.text);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TierLocksOpenWithThePointsInvestedInTheirOwnTree()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		ShowIdleTree();
		Earn(12);
		// Each level costs floor((n+3)^2/8): 1, 2, 3, 4 make the 10 that open tier 2 of this tree.
		Research("Cookie Production", 3);
		Assert.Equal("4", Panel.UpgradeButtonLabel.text);
		Assert.True(Rows()[1].RowLock.activeSelf);
		Research("Cookie Production");
		Assert.Equal(10, R.IdleResearchPointsInvested);
		Assert.Equal("10", R.IdleResearchPointsCountLabel.text);
		Assert.Equal(new[] { false, false, true, true }, Rows().Select(r => r.RowLock.activeSelf));
		Assert.Equal(Constants.GREEN_TINT, Cell("Taskmasters").CellButton.defaultColor);
		Assert.Equal("x4", Cell("Cookie Production").StackCountLabel.text);
		// The other tree stays locked.
		Click(R.ActiveTreeButton, R.TreeButtonSelected);
		Assert.Equal(0, R.ActiveResearchPointsInvested);
		Assert.Equal(new[] { false, true, true, true }, Rows().Select(r => r.RowLock.activeSelf));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Job17_SelectAResearchAndSeeItsDetail()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		ShowIdleTree();
		Cell("Cookie Production").CellButtonPressed();
		Assert.True(Panel.gameObject.activeSelf);
		Assert.Equal("[00FF00]Cookie Production[-]: Increase how many cookies your " + PopulationController.Instance.CurrentSpecies.SpeciesName
			+ " bake per second by [00FF00]1.2x[-].\nCan be researched multiple times.", Panel.ResearchInfoLabel.text);
		Assert.Equal("Upgrade", Panel.ResearchActionLabel.text);
		Assert.Equal("1", Panel.UpgradeButtonLabel.text);
		// No points yet: the button shows its cost in red and can't be pressed.
		Assert.False(Panel.UpgradeButton.isEnabled);
		Assert.Equal(Constants.RED_TINT, Panel.UpgradeButtonLabel.color);
		// A point earned while the panel is open enables it.
		Earn(1);
		Assert.True(Panel.UpgradeButton.isEnabled);
		Assert.Equal(Color.white, Panel.UpgradeButtonLabel.color);

		Cell("Reaper").CellButtonPressed();
		Assert.Equal("Unlock", Panel.ResearchActionLabel.text);
		Assert.StartsWith("[00FF00]Power: Reaper[-]\n", Panel.ResearchInfoLabel.text);
		Assert.True(Panel.UpgradeButton.gameObject.activeSelf);
		// A locked tier's research shows no button.
		Cell("Taskmasters").CellButtonPressed();
		Assert.False(Panel.UpgradeButton.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Job18_ResearchAnUpgrade()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameState g = GameScene.G;
		ShowIdleTree();
		Earn(2);
		Research("Cookie Production");
		Assert.Equal(1.2, g.ResearchCookieProductionMultiplier, 5);
		Assert.Equal(1, (int)g.FreeResearchPoints);
		Assert.Equal("1", R.FreeResearchPointsLabel.text);
		Assert.Equal("x1", Cell("Cookie Production").StackCountLabel.text);
		Assert.Contains("\n(x2 = [00FF00]2.4x[-])", Panel.ResearchInfoLabel.text);
		// The next level costs 2: too much for the one point left, and a press changes nothing.
		Assert.Equal("2", Panel.UpgradeButtonLabel.text);
		Assert.False(Panel.UpgradeButton.isEnabled);
		Panel.UpgradeButtonPressed();
		Assert.Equal(1, (int)g.FreeResearchPoints);
		Assert.True(R.ResearchResetButton.gameObject.activeSelf);
		Assert.Equal("Reset to gain +[00FF00]1[-] free Research Points.", R.ResearchResetButton.GetComponent<TooltipTool>().TooltipText);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Job18_ResearchAPowerAndItAppearsInThePowersMenu()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameState g = GameScene.G;
		Earn(1);
		PowersController.Instance.OpenActionMenu();
		GameScene.Step(0.5f);
		Func<string[]> menu = () => UnityEngine.Object.FindObjectsOfType<PowerActionButtonController>().Where(b => b.gameObject.activeInHierarchy)
			.Select(b => b.ButtonSprite.spriteName).OrderBy(s => s).ToArray();
		Assert.DoesNotContain("sugar rush", menu());
		Research("Sugar Rush");
		GameScene.Step(0.5f);
		Assert.Contains(POWER_TYPE.SUGAR_RUSH, g.UnlockedPowers);
		Assert.Contains(SBUtils.SpriteNameForPowerType(POWER_TYPE.SUGAR_RUSH), menu());
		// A power unlocks once: its button is gone.
		Assert.False(Panel.UpgradeButton.gameObject.activeSelf);
		Assert.Contains("[Analytics] POWER_RESEARCHED {Power=Sugar Rush}", Engine.Log);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void EachUpgradeKindSetsItsBenefit()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameState g = GameScene.G;
		Earn(30);
		// Attack power compounds, energy store adds 10 to the base of 100.
		Research("Attack Power", 2);
		Research("Energy Store", 2);
		Assert.Equal(1.21, g.ResearchAttackPowerMultiplier, 5);
		Assert.Equal(120, g.EnergyLimit, 3);
		// Energy regen grows by a tenth a level (tier 2, open after the 10 invested above).
		Research("Energy Regen Rate", 2);
		Assert.Equal(1.2, g.ResearchEnergyRegenRateMultiplier, 5);
		// Breeding speed shrinks towards double: 1 + (1 - 0.9^2); Inspire adds 5 seconds a level.
		ShowIdleTree();
		Research("Breed Speed", 2);
		Assert.Equal(1.19, g.ResearchBreedingSpeedMultiplier, 5);
		Research("Cookie Production", 2);
		Research("Inspire");
		Assert.Equal(5, g.InspireBenefit, 5);
		Research("Xp Gain");
		Assert.Equal(1.2, g.ResearchXPMultiplier, 5);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Job19_ResetResearchForSlurpies()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameState g = GameScene.G;
		ShowIdleTree();
		Earn(4);
		Research("Cookie Production", 2);
		Research("Reaper");
		Assert.Equal(0, (int)g.FreeResearchPoints);
		Assert.Contains(POWER_TYPE.REAPER, g.UnlockedPowers);
		double slurpies = g.DerpySlurps;

		// The first reset is free.
		R.ResearchResetButtonPressed();
		PopupController popup = OpenPopup();
		Assert.Equal("Reset research to gain [00FF00]4[-] free Research Points.\nCost caps at 20 Slurpies, resets on Evolution.", popup.MessageLabel.text);
		Assert.Equal("0", popup.ConfirmButtonLabel.text);
		popup.ConfirmButtonPressed();
		GameScene.Step(1f);
		Assert.Equal(4, (int)g.FreeResearchPoints);
		Assert.Equal(0, R.IdleResearchPointsInvested);
		Assert.Equal(1, g.ResearchCookieProductionMultiplier);
		Assert.Equal(new[] { POWER_TYPE.INSTA_BREED }, g.UnlockedPowers);
		Assert.Equal(slurpies, (double)g.DerpySlurps);
		Assert.Equal(1, g.GetPlayerStat(PLAYER_STAT_TYPE.RESEARCH_RESETS).StatValue);
		Assert.False(R.ResearchResetButton.gameObject.activeSelf);
		Assert.Equal("", Cell("Cookie Production").StackCountLabel.text);
		Assert.Contains("[Analytics] RESET_RESEARCH_TREE", Engine.Log);

		// The next costs 5 slurpies: the popup can't be confirmed without them.
		Research("Angel");
		g.DerpySlurps = 3;
		R.ResearchResetButtonPressed();
		popup = OpenPopup();
		Assert.Equal("5", popup.ConfirmButtonLabel.text);
		Assert.False(popup.ConfirmButton.isEnabled);
		popup.CloseButtonPressed();
		GameScene.Step(1f);
		g.DerpySlurps = 12;
		R.ResearchResetButtonPressed();
		OpenPopup().ConfirmButtonPressed();
		GameScene.Step(1f);
		Assert.Equal(7, (double)g.DerpySlurps);
		Assert.DoesNotContain(POWER_TYPE.ANGEL, g.UnlockedPowers);
		Assert.Equal(2, g.GetPlayerStat(PLAYER_STAT_TYPE.RESEARCH_RESETS).StatValue);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ResetEndsRunningPowersAndClosesTheirMenuEntries()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		GameState g = GameScene.G;
		Earn(1);
		Research("Sugar Rush");
		g.Energy = 100;
		PowersController.Instance.SugarRushTriggered();
		Assert.True(PowersController.Instance.SugarRushBenefitMultiplier > 1);
		R.ResearchResetConfirmed();
		Assert.Equal(1, PowersController.Instance.SugarRushBenefitMultiplier);
		Assert.DoesNotContain(POWER_TYPE.SUGAR_RUSH, g.UnlockedPowers);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ResearchComesBackFromTheSave()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		ShowIdleTree();
		Earn(3);
		Research("Cookie Production");
		Research("Trade");
		GameScene.Step(11f);
		GameScene.Start(true);
		GameState g = GameScene.G;
		Assert.Equal(3, (int)g.EarnedResearchPoints);
		Assert.Equal(1, (int)g.FreeResearchPoints);
		Assert.Equal(1.2, g.ResearchCookieProductionMultiplier, 5);
		Assert.Contains(POWER_TYPE.TRADE, g.UnlockedPowers);
		Assert.Equal(2, R.IdleResearchPointsInvested);
		Assert.Equal(270, (double)R.CurrentResearchPointCost);
	}
}
