/*
 * Drives the game's population and evolution code the way a player would, through GameScene: each
 * test starts the game on its own data folder, steps frames with GameScene.Step or Until, calls
 * controller methods in place of button presses, and checks game state, label text and player
 * stats. Most tests also check Engine.Exceptions to confirm that no frame threw. The state is
 * process-wide singletons reached through Instance, so GameScene.Start must run before any helper
 * below is used. Ready, Derp and HoldBreeding set up a returning player with chosen derps and no
 * further births.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Population, breeding and evolution jobs, run from the main scene as the host loads it: breeding,
// roles and sacrifices, the Reaper and Angel, mutations, RADs, sorting, population upgrades, the
// evolutions panel and evolving.
public class JobsPopulationTests
{
	/// <summary>
	/// A property rather than a field, so that after GameScene.Start(true) it reads the reloaded
	/// game state and not the one from before the restart.
	/// </summary>
	static GameState g { get { return GameScene.G; } }
	/// <summary>
	/// Resolved on each use for the same reason as g: a restart builds new singletons.
	/// </summary>
	static PopulationController p { get { return PopulationController.Instance; } }
	static BreedingScreenController b { get { return BreedingScreenController.Instance; } }

	/// <summary>A player past the tutorial: a new game with every dialog seen, saved and started again.</summary>
	static void Ready(Action<GameState> before = null)
	{
		// The first start is a brand-new player, so the intro plays the WELCOME dialog.
		GameScene.Start();
		GameScene.PlayIntro();
		// Changes made here go into the save written below, so they are in place when the second
		// start loads the game.
		if (before != null) before(g);
		// Marking every sequence complete keeps tutorial dialogs from opening over the panels the
		// tests press.
		TutorialController.Instance.AddDialogSequencesAsComplete((DIALOG_SEQUENCE[])Enum.GetValues(typeof(DIALOG_SEQUENCE)));
		DataController.Instance.SaveGame();
		// keepData reuses the same folder, so this start loads the save that was just written, as
		// a returning player would.
		GameScene.Start(true);
		// WELCOME is now in DialogsFinished, so PlayIntro does not wait on that dialog and goes on
		// to the server-time check and Play.
		GameScene.PlayIntro();
	}

	/// <summary>An unassigned derp with the given stats (strength, vitality, agility, intelligence; repeated).</summary>
	static Creature Derp(SEX sex, params double[] stats)
	{
		// The derp is created unassigned, and its stats are then overwritten.
		Creature c = p.AddCreatureToPopulation(sex);
		// Values repeat through the stats: with four stats, (12, 12, 11) gives the fourth stat 12,
		// and a single value sets every stat. At least one value is required, because i % 0
		// throws.
		for (int i = 0; i < c.Stats.Count; i++) c.Stats[i].Value = stats[i % stats.Length];
		// Adds the derp's card, which Card looks up.
		p.AddCreatureToPopulationScrollview(c, true);
		return c;
	}

	/// <summary>
	/// Takes the current count as the cap, so the leaders breed no more derps. Call it after the
	/// Derp calls, because it records the count at that moment.
	/// </summary>
	static void HoldBreeding() { g.PopulationLimit = g.Creatures.Count; }

	/// <summary>
	/// Returns null when the derp has no card among the unassigned ones. Tests use
	/// Assert.NotNull(Card(x)) to check that a derp is back in the unassigned grid.
	/// </summary>
	static StandardCreatureCardController Card(Creature c) { return p.UnassignedCreatureCardControllers.Find(i => i.Creature == c); }

	static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	static double Stat(PLAYER_STAT_TYPE t) { return g.GetPlayerStat(t).StatValue; }

	/// <summary>
	/// Press this only after a step has let the popup open. The one-second step gives the confirmed
	/// action time to play out.
	/// </summary>
	static void ConfirmPopup() { Find<PopupController>().ConfirmButtonPressed(); GameScene.Step(1f); }

	/// <summary>The toast on show and those waiting.</summary>
	static List<string> Toasts()
	{
		// Reads the controller's private Notifications queue through reflection, as a non-generic
		// Queue of Notification. If the field is renamed, GetField returns null and this line
		// throws.
		Queue q = (Queue)typeof(NotificationController).GetField("Notifications", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(NotificationController.Instance);
		// The label text of the toast now on screen is appended to the messages still waiting, so
		// a single Contains check covers both.
		return q.Cast<Notification>().Select(n => n.Message).Append(NotificationController.Instance.notificationPanelController.NotificationLabel.text).ToList();
	}

	/// <summary>The leaders get stats above the requirement and breed a derp that meets it.</summary>
	static void BreedPastTheRequirement(double stat)
	{
		// The leaders' stats are set directly, so their next child has high enough stats to meet
		// the requirement.
		foreach (Stat s in p.King.Stats.Concat(p.Queen.Stats)) s.Value = stat;
		int count = g.Creatures.Count;
		// Waits for one birth, for up to 35 game seconds in 0.1-second frames. The population
		// limit must leave room for it, so do not call HoldBreeding first.
		Assert.True(GameScene.Until(() => g.Creatures.Count > count, 35f, 0.1f));
	}

	static void EvolveFromThePanel()
	{
		// Each half-second step lets the panel that was just opened appear before its button is
		// pressed. The final confirm is not followed by a step, so callers step afterwards.
		b.EvolutionsButtonPressed();
		GameScene.Step(0.5f);
		Find<EvolutionsPanelController>().EvolveButtonPressed();
		GameScene.Step(0.5f);
		Find<EvolveConfirmPanelController>().ConfirmEvolveButtonPressed();
	}

	[Fact]
	public void KingAndQueenBreedADerpUntilThePopulationLimit()
	{
		// A fresh game with no Ready call: the tutorial's state still governs the first child.
		GameScene.Start();
		GameScene.PlayIntro();
		Assert.Equal(2, g.Creatures.Count);
		// The population limit starts at 3 and there are two leaders, so exactly one derp can be
		// bred.
		Assert.True(GameScene.Until(() => g.Creatures.Count == 3, 35f, 0.1f));
		Creature child = g.Creatures[2];
		// The first of the family: the King's stats, +2 vitality and agility; a male before the sacrifice intro.
		Assert.Equal(new[] { p.King.Strength, p.King.Vitality + 2, p.King.Agility + 2, p.King.Intelligence }, new[] { child.Strength, child.Vitality, child.Agility, child.Intelligence });
		Assert.Equal(SEX.MALE, child.Sex);
		Assert.Equal(2, (int)child.Generation);
		Assert.Same(child, p.UnassignedCreatureCardControllers.Single().Creature);
		Assert.Equal("3/3", b.GlobalPopulationLabel.text);
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.DERPS_BRED));
		// Another 35 seconds without a fourth derp shows that the limit of 3 stops breeding.
		GameScene.Step(35f);
		Assert.Equal(3, g.Creatures.Count);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void BreedingRecordsTheHighestGenerationBred()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		// Generation 4 leaders should give a generation 5 child, which the HIGHEST_GENERATION_BRED
		// stat records.
		p.King.Generation = p.Queen.Generation = 4;
		Assert.True(GameScene.Until(() => g.Creatures.Count == 3, 35f, 0.1f));
		Assert.Equal(5, (int)g.Creatures[2].Generation);
		Assert.Equal(5d, Stat(PLAYER_STAT_TYPE.HIGHEST_GENERATION_BRED));
	}

	[Fact]
	public void PromotingADerpToLeaderUnassignsTheOldKing()
	{
		Ready();
		Creature oldKing = p.King;
		Creature m = Derp(SEX.MALE, 15);
		HoldBreeding();
		// The old King's card must reappear among the unassigned derps, and the replacement is
		// counted in LEADERS_REPLACED.
		Card(m).SetAsLeader();
		GameScene.Step(1f);
		Assert.Same(m, p.King);
		Assert.Same(m, b.KingCreatureCardController.Creature);
		Assert.Equal(CREATURE_ROLE.UNASSIGNED, oldKing.Role);
		Assert.NotNull(Card(oldKing));
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.LEADERS_REPLACED));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void AssigningToAFullJobReplacesItsWeakestMember()
	{
		Ready();
		// With a limit of 2, the third assignment overflows the job. Agility values: slow 11, fast
		// 20, mid 15, last 16.
		g.CookieProductionLimit = 2;
		Creature slow = Derp(SEX.MALE, 12, 12, 11), fast = Derp(SEX.FEMALE, 12, 12, 20), mid = Derp(SEX.MALE, 12, 12, 15), last = Derp(SEX.FEMALE, 12, 12, 16);
		HoldBreeding();
		// Removing the sequence from DialogsFinished lets the CREATURE_REPLACED dialog open again,
		// even though Ready marked it seen.
		g.DialogsFinished.Remove((int)DIALOG_SEQUENCE.CREATURE_REPLACED);
		Card(slow).SetAsCookieProduction();
		Card(fast).SetAsCookieProduction();
		Card(mid).SetAsCookieProduction();
		GameScene.Step(1f);
		// The job was full: the one with the lowest agility goes back to the unassigned derps.
		Assert.Equal(CREATURE_ROLE.UNASSIGNED, slow.Role);
		Assert.NotNull(Card(slow));
		// Sorted by agility and reversed, the job must read fast (20), then mid (15).
		Assert.Equal(new[] { fast, mid }, g.Creatures.FindAll(c => c.Role == CREATURE_ROLE.COOKIE_PRODUCTION).OrderBy(c => c.Agility).Reverse());
		Assert.Equal(DIALOG_SEQUENCE.CREATURE_REPLACED, TutorialController.Instance.CurrentDialogSequence);
		GameScene.FinishDialog();
		// With auto-sacrifice on (K), the replaced one is sacrificed instead.
		b.ToggleAutoSacrifice();
		// last (16) outranks mid (15), the lowest remaining member, so mid is the one replaced
		// and, with auto-sacrifice on, removed.
		Card(last).SetAsCookieProduction();
		GameScene.Step(1f);
		Assert.DoesNotContain(mid, g.Creatures);
		Assert.Equal(1, g.GetIntPlayerPref("USER_PREF_AUTO_SACRIFICE_ON_REPLACE", 0));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void AssigningToAFullJobWhileTheAllAssignedRosterFadesInReplacesItsWeakestMember()
	{
		Ready();
		// A limit of 1 means that assigning fast must push out slow.
		g.CookieProductionLimit = 1;
		Creature slow = Derp(SEX.MALE, 12, 12, 11), fast = Derp(SEX.FEMALE, 12, 12, 20);
		HoldBreeding();
		Card(slow).SetAsCookieProduction();
		GameScene.Step(1f);
		// Reopened from the pool, the roster builds its cards once faded in, so it has none yet.
		b.OpenNodeDetailsPanel();
		GameScene.Step(1f);
		b.CloseNodeDetailsPanel();
		GameScene.Step(1f);
		// The assignment happens straight after reopening, with no step, while the roster is still
		// fading in and has no cards.
		b.OpenNodeDetailsPanel();
		Card(fast).SetAsCookieProduction();
		GameScene.Step(1f);
		Assert.Equal(CREATURE_ROLE.UNASSIGNED, slow.Role);
		Assert.NotNull(Card(slow));
		Assert.Equal(CREATURE_ROLE.COOKIE_PRODUCTION, fast.Role);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CardMenuPutsADerpToWorkAndItsJobRosterUnassignsIt()
	{
		Ready();
		Creature c = Derp(SEX.MALE, 11);
		HoldBreeding();
		// The action menu is opened only after the card has had time to appear.
		GameScene.Step(1f);  // the new card has faded in
		Card(c).OpenActionMenu();
		GameScene.Step(0.5f);
		// The menu item for cookie production is found by its role and fired as a tap would fire
		// it.
		Find<CreatureActionMenuController>().ActionButtonControllers.Cast<CreatureActionButtonController>().Single(i => i.creatureActionItem.Role == CREATURE_ROLE.COOKIE_PRODUCTION).ExecuteCallback();
		GameScene.Step(1f);
		Assert.Equal(CREATURE_ROLE.COOKIE_PRODUCTION, c.Role);
		ProductionScreenController.Instance.OpenNodeDetailsPanel();
		GameScene.Step(1f);
		NodeDetailsController roster = GlobalUIController.Instance.CurrentNodeDetailsController;
		Assert.Same(c, roster.CreatureCardControllers.Single().Creature);
		// Unassigning from the roster has to empty the roster's cards and also put the derp's card
		// back in the unassigned grid.
		roster.MassUnassignButtonPressed();
		GameScene.Step(1f);
		Assert.Equal(CREATURE_ROLE.UNASSIGNED, c.Role);
		Assert.Empty(roster.CreatureCardControllers);
		Assert.NotNull(Card(c));
		roster.CloseButtonPressed();
		GameScene.Step(1f);
		Assert.Null(GlobalUIController.Instance.CurrentNodeDetailsController);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void SacrificingADerpGrantsEnergyByItsLevel()
	{
		Ready();
		Creature young = Derp(SEX.MALE, 9), old = Derp(SEX.FEMALE, 9);
		old.Level = 10;
		HoldBreeding();
		// Energy is checked right after each sacrifice, with no step, so the grant happens within
		// the call. From 10, the level-1 derp adds 0.1 and the level-10 derp adds 0.4.
		g.Energy = 10;
		Card(young).SacrificeCreature();
		Assert.Equal(10.1f, (float)g.Energy, 3);
		Card(old).SacrificeCreature();
		Assert.Equal(10.5f, (float)g.Energy, 3);
		Assert.Equal(CREATURE_ROLE.SACRIFICED, old.Role);
		// Only the two leaders are left, so sacrificed derps are removed from Creatures even
		// though old still carries the SACRIFICED role.
		Assert.Equal(2, g.Creatures.Count);
		Assert.Equal(2d, Stat(PLAYER_STAT_TYPE.DERPS_SACRIFICED));
		GameScene.Step(1f);
		Assert.Empty(p.UnassignedCreatureCardControllers);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MassDraftUnassignAndSacrificeMoveWholeGroups()
	{
		Ready();
		// Four derps of alternating sex, with stats above the leaders' 10.
		for (int i = 0; i < 4; i++) Derp(i % 2 == 0 ? SEX.MALE : SEX.FEMALE, 11);
		HoldBreeding();
		g.SoldierPopulationLimit = 2;
		// The call returns how many derps it moved, which here is the soldier limit of 2 and not
		// all four.
		Assert.Equal(2, p.MoveToRoleFromRole(CREATURE_ROLE.SOLDIER, CREATURE_ROLE.UNASSIGNED));
		GameScene.Step(1f);
		Assert.Equal(2, g.Creatures.Count(c => c.Role == CREATURE_ROLE.SOLDIER));
		Assert.Equal(2, p.UnassignedCreatureCardControllers.Count);
		Assert.Equal(2, p.UnassignFromRole(CREATURE_ROLE.SOLDIER));
		GameScene.Step(1f);
		Assert.Equal(4, p.UnassignedCreatureCardControllers.Count);
		// This assumes the last derp added is last in Creatures. Giving it a job splits it from
		// the three that remain unassigned.
		p.ChangeCreatureRole(g.Creatures.Last(), CREATURE_ROLE.COOKIE_PRODUCTION);
		// The stat reaches 1 and then 4 once the unassigned three go, so this mass sacrifice took
		// only the derp with the job.
		b.TriggerMassSacrifice();
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.DERPS_SACRIFICED));
		b.TriggerMassUnassignedSacrifice();
		GameScene.Step(1f);
		Assert.Equal(new[] { p.King, p.Queen }, g.Creatures);
		Assert.Equal(4d, Stat(PLAYER_STAT_TYPE.DERPS_SACRIFICED));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ShiftUWithNothingHoveredMovesNoUnassignedDerp()
	{
		Ready();
		Derp(SEX.MALE, 11);
		Derp(SEX.FEMALE, 11);
		HoldBreeding();
		// The key line is queued, Input.NextFrame presses it at the start of the next frame, and
		// it is released one frame later. The one-second step covers that frame.
		Engine.PressKeys("LeftShift+U");
		GameScene.Step(1f);
		Assert.Equal(2, p.UnassignedCreatureCardControllers.Count);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ReaperSacrificesAWorseDerpAndAngelPromotesABetterOne()
	{
		Ready();
		g.UnlockedPowers.Add(POWER_TYPE.REAPER);
		g.UnlockedPowers.Add(POWER_TYPE.ANGEL);
		// Stats of 5 and 30 sit below and above the leaders' 10. better is female, so the Angel
		// makes her Queen.
		Creature worse = Derp(SEX.MALE, 5), better = Derp(SEX.FEMALE, 30);
		HoldBreeding();
		b.ReaperButtonToggled();
		b.AngelButtonToggled();
		Assert.True(Card(worse).ReaperActive);
		Assert.True(Card(better).AngelActive);
		Assert.Equal(1, g.GetIntPlayerPref("USER_PREF_REAPER_ENABLED", 0));
		Assert.Equal(1, g.GetIntPlayerPref("USER_PREF_ANGEL_ENABLED", 0));
		// 61 game seconds are given for the Reaper and the Angel to act.
		GameScene.Step(61f);
		Assert.DoesNotContain(worse, g.Creatures);
		Assert.Same(better, p.Queen);
		Assert.Same(better, b.QueenCreatureCardController.Creature);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ReaperJudgesADerpEqualToItsYoungerLeaderOnlyAgainstItsOwnPeers()
	{
		Ready();
		g.UnlockedPowers.Add(POWER_TYPE.REAPER);
		// A better sister, a rival she outdoes, then a derp with the King's stats below his level.
		Creature sister = Derp(SEX.FEMALE, 50), rival = Derp(SEX.FEMALE, 40);
		// The twin copies the King's current stat values, and the King's level is then raised to
		// 5, above the twin's.
		Creature twin = Derp(SEX.MALE, p.King.Stats.Select(s => (double)s.Value).ToArray());
		p.King.Level = 5;
		HoldBreeding();
		b.ReaperButtonToggled();
		// rival (40) is worse than her sister (50), so the Reaper marks her. sister and twin stay
		// unmarked.
		Assert.True(Card(rival).ReaperActive);
		Assert.False(Card(twin).ReaperActive);
		Assert.False(Card(sister).ReaperActive);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MutationsPanelSpendsMutationPointsAndResetsThem()
	{
		Ready();
		// Raid points are set apart from earned points. The points label shows 2, and the raid
		// point appears only in the info text.
		g.EarnedMutationPoints = 2;
		g.RaidMutationPoints = 1;
		b.MutationsButtonPressed();
		GameScene.Step(0.5f);
		MutationsPanelController m = Find<MutationsPanelController>();
		Assert.Equal("2", m.MutationPointsLabel.text);
		Assert.StartsWith("Level 0", m.MutationLevelLabel.text);
		Assert.Contains("Raids ([00FF00]1[-])", m.InfoLabel.text);
		// Level 1 costs 1 point, which leaves 1, and raises the TALENTED benefit to 1.1.
		m.UpgradeButtonPressed();
		Assert.Equal("1", m.MutationPointsLabel.text);
		Assert.StartsWith("Level 1", m.MutationLevelLabel.text);
		Assert.Equal(1.1, p.MutationBenefits[MUTATION_TYPE.TALENTED], 6);
		// Level 2 costs 2 points: the button is off with 1 left.
		Assert.False(m.UpgradeButton.isEnabled);
		m.ResetButtonPressed();
		GameScene.Step(0.5f);
		// The reset opens a popup, and the points and level change back only once it is confirmed.
		ConfirmPopup();
		Assert.Equal("2", m.MutationPointsLabel.text);
		Assert.StartsWith("Level 0", m.MutationLevelLabel.text);
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.MUTATION_POINT_RESETS));
		// Moves on to the next mutation, whose description names it.
		m.NextMutationButtonPressed();
		Assert.StartsWith("[00FF00]Freaky Stats", m.MutationDescriptionLabel.text);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void RADsPanelBuysRADLevelsAndResetsThem()
	{
		Ready();
		g.EarnedRADPoints = 4;
		g.DerpySlurps = 50;
		// The range is saved so the reset can be shown to restore it exactly.
		double range = p.PositiveStatBeedingRange;
		b.RADsButtonPressed();
		GameScene.Step(0.5f);
		RADsPanelController r = Find<RADsPanelController>();
		Assert.Equal("4", r.RADPointsCountLabel.text);
		RADCardController card = UnityEngine.Object.FindObjectsOfType<RADCardController>().Single(c => c.NameLabel.text == "Selection");
		// The first two levels cost 1 and 2 points, so 3 of the 4 are spent and 1 is left.
		card.UpgradeButtonPressed();
		card.UpgradeButtonPressed();
		// The third level costs 3 points: the button is off with 1 left.
		Assert.False(card.UpgradeButton.isEnabled);
		Assert.Equal("2/9", card.StackCountLabel.text);
		Assert.Equal("1", r.RADPointsCountLabel.text);
		Assert.True(p.PositiveStatBeedingRange > range);
		r.ResetRADPointsButtonPressed();
		GameScene.Step(0.5f);
		ConfirmPopup();
		Assert.Equal("0/9", card.StackCountLabel.text);
		Assert.Equal("4", r.RADPointsCountLabel.text);
		Assert.Equal(range, (double)p.PositiveStatBeedingRange);
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.RAD_POINT_RESETS));
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>The unassigned derps' cards in the order the grid lays them out.</summary>
	static Creature[] GridOrder()
	{
		// Cards are ordered by x and then by descending y, so the order runs left to right by
		// column and top to bottom within a column.
		return p.UnassignedCreatureCardControllers.OrderBy(c => c.transform.localPosition.x).ThenBy(c => -c.transform.localPosition.y).Select(c => c.Creature).ToArray();
	}

	[Fact]
	public void J47_SortingUnassignedDerpsByStatsOrXPOrdersTheGrid()
	{
		Ready();
		// Stats of 8, 20, 12 and 12, where tie is level 2. mid and tie have equal sums, so only
		// level separates them.
		Creature weak = Derp(SEX.MALE, 8), best = Derp(SEX.FEMALE, 20), mid = Derp(SEX.MALE, 12), tie = Derp(SEX.FEMALE, 12);
		tie.Level = 2;
		HoldBreeding();
		b.OpenActionMenu();  // the Derps menu, its SORT item
		GameScene.Step(0.5f);
		Find<DerpsActionMenuController>().ActionButtonControllers.Cast<DerpsActionButtonController>().Single(i => i.derpsActionItem.DerpsAction == DERPS_ACTION.SORT).ExecuteCallback();
		SortSelectController s = Find<SortSelectController>();
		Assert.Equal("Sort Unassigned", s.PanelTitle.text);
		s.StatsDescendingButtonPressed();  // equal sums: the higher level first
		Assert.Equal((int)DERP_SORT_MODE.STATS_DESCENDING, g.GetIntPlayerPref("USER_PREF_UNASSIGNED_DERP_SORT_MODE", 0));
		// The leaders are filtered out, so only the four new derps are compared.
		Assert.Equal(new[] { best, tie, mid, weak }, GridOrder().Where(c => c != p.King && c != p.Queen).Take(4));
		GameScene.Step(1f);

		// by XP: the order holds for the derps born after it
		weak.XP = 50;
		b.SortMethodButtonPressed();
		Find<SortSelectController>().XPDescendingButtonPressed();
		Assert.Equal(new[] { tie, weak }, GridOrder().Take(2));
		// Room for exactly one birth, which the DERPS_BRED check confirms, to test that a newborn
		// is placed in sorted order.
		g.PopulationLimit = g.Creatures.Count + 1;
		double bred = Stat(PLAYER_STAT_TYPE.DERPS_BRED);
		GameScene.Step(40f, 0.5f);
		Assert.Equal(bred + 1, Stat(PLAYER_STAT_TYPE.DERPS_BRED));
		Creature[] order = GridOrder();
		// The grid must still be sorted by level and then XP once the newborn is in it.
		Assert.Equal(order.OrderByDescending(c => (int)c.Level).ThenByDescending(c => (double)c.XP), order);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PopulationUpgradesBoughtWithCookiesOrSlurpiesLastThroughAReload()
	{
		Ready();
		g.Cookies = 1000;
		b.ShowUpgradePanel();
		UpgradePanelController u = Find<UpgradePanelController>();
		// The first population upgrade costs 250 cookies and raises the limit from 3 to 4, which
		// leaves 750.
		Assert.Equal("250", u.CookieUpgradeCostLabel.text);
		Assert.EndsWith("to [00FF00]4[-].", u.UpgradeDescription.text);
		// The slurpy option stays hidden until the player has evolved at least once.
		Assert.False(u.SlurpyUpgradeButton.gameObject.activeSelf);
		u.BuyUpgradeWithCookiesButtonPressed();
		GameScene.Step(3f);
		Assert.Equal(4, (int)g.PopulationLimit);
		Assert.Equal(750d, (double)g.Cookies);
		Assert.Equal("2/4", b.GlobalPopulationLabel.text);
		// After an evolution a job's limit can be bought with slurpies too.
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS, 1);
		g.DerpySlurps = 10;
		// The production screen's upgrade panel is the same UpgradePanelController u, which now
		// offers the cookie-production limit.
		ProductionScreenController.Instance.ShowUpgradePanel();
		Assert.True(u.SlurpyUpgradeButton.gameObject.activeSelf);
		Assert.Equal("4", u.SlurpyUpgradeCostLabel.text);
		// The slurpy purchase goes through a confirm popup and costs 4, so 10 slurpies become 6.
		u.BuyUpgradeWithSlurpiesButtonPressed();
		GameScene.Step(0.5f);
		ConfirmPopup();
		GameScene.Step(2f);
		Assert.Equal(2, (int)g.CookieProductionLimit);
		Assert.Equal(6d, (double)g.DerpySlurps);
		DataController.Instance.SaveGame();
		// Reloading from the same data folder shows that both limits were saved.
		GameScene.Start(true);
		GameScene.PlayIntro();
		Assert.Equal(4, (int)g.PopulationLimit);
		Assert.Equal(2, (int)g.CookieProductionLimit);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void SignetOfControlAutoBuysPopulationUpgrades()
	{
		Ready();
		g.Cookies = 1000;
		// Two seconds with 1000 cookies and the limit stays 3: nothing is bought before the
		// artifact is activated.
		GameScene.Step(2f);
		Assert.Equal(3, (int)g.PopulationLimit);
		g.ArtifactItems.Find(i => i.ArtifactType == ARTIFACT_TYPE.SIGNET_OF_CONTROL).ArtifactState = ARTIFACT_STATE.ACTIVATED;
		GameScene.Step(1.5f);
		// 250 and then 587 cookies; the 163 left buy no cookie-baking slot (200).
		Assert.Equal(5, (int)g.PopulationLimit);
		Assert.Equal(1, (int)g.CookieProductionLimit);
		Assert.Equal(163d, (double)g.Cookies);
		Assert.Contains("2 Unassigned Population Upgrades Bought!", Toasts());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void BreedingADerpAboveTheRequirementMakesEvolutionAvailable()
	{
		Ready();
		g.DialogsFinished.Remove((int)DIALOG_SEQUENCE.SPECIES_UNLOCKED);
		// The bar shows 10 of the 20 that the next species requires.
		Assert.Equal("10/20", b.ScreenRewardBarLabel.text);
		Assert.Equal(SPECIES_UNLOCK_STATUS.WORKING_ON, p.NextSpecies.SpeciesUnlockStatus);
		BreedPastTheRequirement(30);
		Assert.Equal(SPECIES_UNLOCK_STATUS.READY_TO_EVOLVE, p.NextSpecies.SpeciesUnlockStatus);
		Assert.Contains("Evolution Available!", Toasts());
		GameScene.Step(1f);
		// SPECIES_UNLOCKED was removed from DialogsFinished, so it opens after the toast.
		Assert.Equal(DIALOG_SEQUENCE.SPECIES_UNLOCKED, TutorialController.Instance.CurrentDialogSequence);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void EvolutionsPanelShowsTheWorldAndItsSpecies()
	{
		Ready();
		b.EvolutionsButtonPressed();
		GameScene.Step(0.5f);
		EvolutionsPanelController e = Find<EvolutionsPanelController>();
		Assert.Equal("WORLD ONE", e.WorldLabel.text);
		Assert.Equal("Desert", e.WorldNameLabel.text);
		List<WorldCardSpeciesController> cards = UnityEngine.Object.FindObjectsOfType<WorldCardSpeciesController>().OrderBy(c => c.Species.SpeciesID).ToList();
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, cards.Select(c => c.Species.SpeciesID));
		// Species 1 is unlocked, species 2 shows its progress, and species 3 is hidden.
		Assert.Equal(new[] { "Species 1", "50%", "? ? ?" }, cards.Take(3).Select(c => c.SpeciesNameLabel.text));
		Assert.Equal("Species 1", e.SpeciesNameLabel.text);
		cards[2].SpeciesButtonPressed();
		Assert.Equal("? ? ?", e.SpeciesNameLabel.text);
		Assert.Equal("Keep Evolving to unlock this Species!", e.SpeciesDescriptionLabel.text);
		Assert.False(e.EvolveButton.gameObject.activeSelf);
		// A tap on the world card in view keeps the species selected (enlarged).
		Find<WorldCardController>().WorldCardSelected();
		// The selected species keeps its 1.1 enlargement after the world card is tapped.
		Assert.Equal(1.1f, cards[2].SpeciesButton.transform.parent.localScale.x, 3);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void EvolvingKeepsOnlyTheLeadersAsTheNextSpecies()
	{
		Ready();
		BreedPastTheRequirement(30);
		EvolveFromThePanel();
		// Six seconds cover the evolve animation. The leaders start again at 10 in every stat, and
		// the next requirement reads 70.
		GameScene.Step(6f);
		Assert.Equal(2, (int)g.CurrentSpeciesID);
		Assert.Equal(new[] { p.King, p.Queen }, g.Creatures);
		Assert.All(p.King.Stats, s => Assert.Equal(10d, (double)s.Value));
		Assert.Equal("Species 2", b.SpeciesNameLabel.text);
		Assert.Equal("10/70", b.ScreenRewardBarLabel.text);
		Assert.Same(p.King, b.KingCreatureCardController.Creature);
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.EVOLUTIONS));
		// Progress has to resume once the animation ends.
		Assert.False(GameController.Instance.PauseProgress);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MetaEvolvingFromAWorldsLastSpeciesGrantsRADPoints()
	{
		// Runs on the first game before it is saved, so the player reloads at species 5, world 1's
		// last, with one mutation level to be cleared.
		Ready(g0 => { g0.CurrentSpeciesID = 5; g0.MutationItems[0].MutationCount = 1; });
		BreedPastTheRequirement(3000);
		b.EvolutionsButtonPressed();
		GameScene.Step(0.5f);
		EvolutionsPanelController e = Find<EvolutionsPanelController>();
		WorldCardSpeciesController next = UnityEngine.Object.FindObjectsOfType<WorldCardSpeciesController>().Single(c => c.Species.SpeciesID == 6);
		// Species 6 belongs to the next world, so choosing it turns the evolve button into a meta
		// evolve.
		Assert.Equal("[00FF00]100%", next.SpeciesNameLabel.text);
		next.SpeciesButtonPressed();
		Assert.Equal("Meta Evolve!", e.EvolveButtonLabel.text);
		e.EvolveButtonPressed();
		GameScene.Step(0.5f);
		Assert.Equal("Meta Evolve!", Find<EvolveConfirmPanelController>().PanelTitle.text);
		Find<EvolveConfirmPanelController>().ConfirmEvolveButtonPressed();
		GameScene.Step(6f);
		Assert.Equal(WORLD_TYPE.ANOTHER_LEVEL, g.CurrentWorld);
		Assert.Equal(6, (int)g.CurrentSpeciesID);
		// A meta evolution grants one RAD point and resets mutation levels to 0.
		Assert.Equal(1, (int)g.EarnedRADPoints);
		Assert.Equal(1d, Stat(PLAYER_STAT_TYPE.META_EVOLUTIONS));
		Assert.Equal(0, (int)g.MutationItems[0].MutationCount);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TheFinalEvolutionToSpecies35HidesTheEvolutionBar()
	{
		// Species 34 in CELESTIAL, one evolution away from the last species.
		Ready(g0 => { g0.CurrentSpeciesID = 34; g0.CurrentWorld = WORLD_TYPE.CELESTIAL; });
		// 1e20 is chosen so the child passes whatever this late species requires.
		BreedPastTheRequirement(1e20);
		EvolveFromThePanel();
		GameScene.Step(1f);
		AnimateEvolveController a = Find<AnimateEvolveController>();
		Assert.Equal("Forging", a.TopLabel.text);
		// The animation moves its top label from Forging to Ultimate over up to 30 seconds, and
		// only after that does the species change.
		Assert.True(GameScene.Until(() => a.TopLabel.text == "Ultimate", 30f, 0.1f));
		Assert.True(GameScene.Until(() => (int)g.CurrentSpeciesID == 35, 10f, 0.1f));
		Assert.Equal("Species 35", b.SpeciesNameLabel.text);
		// Species 35 has nothing after it, so the progress bar is hidden.
		Assert.False(b.ScreenRewardProgressBar.gameObject.activeSelf);
		Assert.False(GameController.Instance.PauseProgress);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CardsShowEachStatAgainstTheLeaderOfTheSameSex()
	{
		Ready();
		// Values 8 and 12 repeat, so strength and agility are 8, and vitality and intelligence are
		// 12.
		Creature c = Derp(SEX.MALE, 8, 12);
		HoldBreeding();
		StandardCreatureCardController card = Card(c);
		Assert.Equal("Gen:2", card.InfoLabel.text);
		Dictionary<STAT_TYPE, StandardCreatureStatItemController> items = card.GetComponentsInChildren<StandardCreatureStatItemController>(true).ToDictionary(i => i.Stat.StatType);
		// A male is compared with the King's 10: strength shows -2 in red and vitality shows +2 in
		// green.
		Assert.Equal(new[] { "8", "-2" }, new[] { items[STAT_TYPE.STRENGTH].CurrentStatLabel.text, items[STAT_TYPE.STRENGTH].DeltaLabel.text });
		Assert.Equal(Constants.RED_TINT, items[STAT_TYPE.STRENGTH].DeltaLabel.color);
		Assert.Equal(new[] { "12", "+2" }, new[] { items[STAT_TYPE.VITALITY].CurrentStatLabel.text, items[STAT_TYPE.VITALITY].DeltaLabel.text });
		Assert.Equal(Constants.GREEN_TINT, items[STAT_TYPE.VITALITY].DeltaLabel.color);
		LeaderCreatureCardController king = b.KingCreatureCardController;
		Assert.Equal("Generation: 1", king.InfoLabel.text);
		// Leader cards show full stat names and no deltas.
		Assert.Equal(new[] { "Strength 10", "Vitality 10", "Agility 10", "Intelligence 10" },
			king.GetComponentsInChildren<LeaderCreatureStatItemController>(true).Select(i => i.StatNameLabel.text + " " + i.CurrentStatLabel.text));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void DerpsGainXPLevelUpAndHeal()
	{
		Ready();
		Creature c = Derp(SEX.MALE, 12);
		HoldBreeding();
		// Starting at half HP lets the test show healing as well as levelling.
		double half = c.MaxHP / 2;
		c.CurrentHP = half;
		GameScene.Step(20f);
		Assert.Equal(2, (int)c.Level);
		Assert.Equal("2", Card(c).LevelLabel.text);
		// Reaching level 2 raised strength from 12 to 13.
		Assert.Equal(13d, c.Strength);
		Assert.True(c.CurrentHP > half);
		Assert.True(Card(c).HealthBar.gameObject.activeSelf);
		// The health bar's fill matches the ratio of current to maximum HP.
		Assert.Equal((float)(c.CurrentHP / c.MaxHP), Card(c).HealthBar.value, 3);
		Assert.Empty(Engine.Exceptions);
	}
}
