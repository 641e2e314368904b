/*
 * Runs the research screen of an idle game: it turns researcher Intelligence into a
 * research-per-second rate, accrues that rate into progress toward the next Research Point, and
 * tracks points invested in the Idle and Active trees. ProcessTime adds rate times elapsed time to
 * progress each tick; crossing the current cost earns a point, raises the next cost and notifies
 * OnResearchPointEarned listeners. ResearchCompleted applies a finished item's reward, refreshes
 * point counts and notifies OnResearchComplete listeners. Free points are always derived as earned
 * plus the VISIONS bonus minus invested points. Resets and game loads recompute all research
 * benefits from each item's CompletedCount.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

public class ResearchScreenController : ScreenController {

	public UILabel FreeResearchPointsLabel;
	/// <summary>
	/// Research earned per second, set only by SetResearchNumbers; a value of 0 stops ProcessTime
	/// from accruing anything. Stored as an ObscuredDouble from the anti-cheat library, so it is
	/// cast to double before comparisons.
	/// </summary>
	public ObscuredDouble ResearchPerSecond;
	/// <summary>
	/// Progress needed for the next Research Point, rebuilt by ReCalcResearchPointCost from the
	/// count of earned points.
	/// </summary>
	public ObscuredDouble CurrentResearchPointCost;
	public UIGrid ResearchTreeGrid;
	/// <summary>
	/// Selects which tree ResetTreeContents builds rows for; changed only through
	/// TreeButtonSelected.
	/// </summary>
	public RESEARCH_TREE CurrentResearchTree;
	public UIButton IdleTreeButton;
	public UIButton ActiveTreeButton;
	public UILabel IdleResearchPointsCountLabel;
	public UILabel ActiveResearchPointsCountLabel;
	public ResearchTreeRowController ResearchTreeRowControllerPrefab;
	public ResearchUpgradeController ResearchUpgradeController;
	/// <summary>
	/// Sums of InvestedResearchPoints over each tree, rebuilt from scratch by
	/// ResetIdleActiveCounts; UpdateFreeResearchPoints subtracts both.
	/// </summary>
	public int IdleResearchPointsInvested = 0;
	public int ActiveResearchPointsInvested = 0;
	/// <summary>
	/// Creatures whose Role is RESEARCH, refreshed by SetPopulationAssignments; SetResearchNumbers
	/// reads it for the rate and the Synergy factor.
	/// </summary>
	public List<Creature> Researchers = new List<Creature>();
	public UIButton ResearchResetButton;
	/// <summary>
	/// Intelligence total of the current Researchers, kept so SetScreenInfoLabel can show the same
	/// figure the rate was built from.
	/// </summary>
	private double sumOfResearchWorkerStats;
	/// <summary>
	/// Progress added by the latest tick, reused so the RESEARCH and TOTAL_RESEARCH player stats
	/// grow by exactly the amount added to ResearchPointProgress.
	/// </summary>
	private double tickResearch;

	// ---------------------------------------------------------------------------
	// Singleton Management Code --------------------------------------------------------
	//
	private static ResearchScreenController _instance;

	private static object _lock = new object();

	/// <summary>
	/// Returns the scene's existing controller if there is one; otherwise it creates a new
	/// GameObject carrying the component and, in play mode, keeps it across scene loads. The lock
	/// makes the find-or-create step run once even when callers race.
	/// </summary>
	public static ResearchScreenController Instance {
		get {
			lock ( _lock ) {
           		if ( _instance == null ) {
					_instance = (ResearchScreenController)FindObjectOfType( typeof( ResearchScreenController ) );
					
					if ( _instance == null ) {
						GameObject singleton = new GameObject(); 
						_instance = singleton.AddComponent<ResearchScreenController>();
						singleton.name = "(singleton) " + typeof( ResearchScreenController ).ToString();
						
						if ( Application.isPlaying ) {
							DontDestroyOnLoad( singleton );
						}
					}
				}
				
				return _instance;
			}
		}
	}

	/// <summary>
	/// Callbacks run, in list order, with the finished ResearchData at the end of
	/// ResearchCompleted.
	/// </summary>
	public List<System.Action<ResearchData>> OnResearchComplete = new List<System.Action<ResearchData>>();
	/// <summary>
	/// Callbacks run after each earned Research Point, once its cost, counts and achievement
	/// progress have been updated.
	/// </summary>
	public List<System.Action> OnResearchPointEarned = new List<System.Action>();
	// CONSTRUCTORS
	protected ResearchScreenController () {}
	protected override void Awake() {
		base.Awake();
		// Hooks power start and end so the rate, which includes Sugar Rush and Hot Minute
		// multipliers, is recomputed whenever a power changes.
		Singleton<PowersController>.Instance.OnPowerTriggered.Add(PowerTriggered);
		Singleton<PowersController>.Instance.OnPowerEnded.Add(PowerEnded);
		this.AreaButtonController = Singleton<GlobalUIController>.Instance.AreaButtonControllers[(int)GAME_SCREEN.RESEARCH_SCREEN];
		MutationProgressRequirementLabel.text = "Research Points";
		ScreenRewardProgressBar.GetComponentInChildren<TooltipTool>(true).TooltipText = "Gain more Research Points to earn Mutation Points.";
	}
	public override void UpdateScreenRewardRequirement () {
		base.UpdateScreenRewardRequirement();
		// Each mutation point already granted raises the target by 10: with 2 granted, the next
		// reward needs 30 earned Research Points.
		ScreenRewardRequirement = (double)((g.ResearchMutationPoints + 1) * 10);
	}
	public override void UpdateScreenRewardProgress () {
		ScreenRewardProgress = (double)g.EarnedResearchPoints;
		base.UpdateScreenRewardProgress();
	}
	public override void GrantScreenReward () {
		g.ResearchMutationPoints++;
		base.GrantScreenReward();
	}
	public override void MutationChanged (MutationItem mi) { 
		base.MutationChanged(mi);
		// The upgrade panel shows power-related values, so when POWER_DURATIONS changes it is
		// rebuilt for the research item last opened through ResearchSelected.
		if (mi.MutationType == MUTATION_TYPE.POWER_DURATIONS && currentSelectedResearchData != null) {
			ResearchUpgradeController.InitWithResearchData(currentSelectedResearchData);
		}
	}
	protected override void Update () {
		base.Update();
	}
	// BEHAVIORS
	
	void ResetIdleActiveCounts () {
		IdleResearchPointsInvested = 0;
		ActiveResearchPointsInvested = 0;
		// Rebuilds both totals from zero over every data entry in every tree; entries in a tree
		// that is neither IDLE nor ACTIVE are not counted.
		foreach(ResearchTree rt in Singleton<DataController>.Instance.GameData.ResearchTrees) {
			foreach(ResearchTier rtier in rt.ResearchTiers) {
				foreach(ResearchData rd in rtier.ResearchData) {
					int inv = rd.ResearchItem.InvestedResearchPoints();
					switch (rt.Tree) {
					case RESEARCH_TREE.IDLE:
						IdleResearchPointsInvested += inv;
						break;
					case RESEARCH_TREE.ACTIVE:
						ActiveResearchPointsInvested += inv;
						break;
					}
				}
			}
		}

		sb.Length = 0;
		// The [00FF00] and [-] tags switch the label text to green and back.
		sb.Append("[00FF00]");
		sb.Append(NumberFormatting.MegaFormat(IdleResearchPointsInvested));
		sb.Append("[-] Research Points invested in ");
		sb.Append("[00FF00]");
		sb.Append("Idle[-] research.");
		IdleTreeButton.GetComponent<TooltipTool>().TooltipText = sb.ToString();

		IdleResearchPointsCountLabel.text = "" + NumberFormatting.MegaFormat(IdleResearchPointsInvested);

		sb.Length = 0;
		sb.Append("[00FF00]");
		sb.Append(NumberFormatting.MegaFormat(ActiveResearchPointsInvested));
		sb.Append("[-] Research Points invested in ");
		sb.Append("[00FF00]");
		sb.Append("Active[-] research.");
		ActiveTreeButton.GetComponent<TooltipTool>().TooltipText = sb.ToString();

		ActiveResearchPointsCountLabel.text = "" + NumberFormatting.MegaFormat(ActiveResearchPointsInvested);
	}

	void ResetTreeContents () {
		// Hands every existing row back to the pool before spawning new ones, so rows from the
		// previous tree are not left in the grid.
		ResearchTreeRowController[] controllers = ResearchTreeGrid.GetComponentsInChildren<ResearchTreeRowController>();
		for (int i=0;i<controllers.Length;i++) {
			ResearchTreeRowController t = controllers[i];
			t.ReturnToPool();
		}
		// Assumes GameData holds a tree whose Tree equals CurrentResearchTree; one pooled row is
		// spawned per tier, in tier order, and the grid is repositioned once at the end.
		ResearchTree rt = Singleton<DataController>.Instance.GameData.ResearchTrees.Find(delegate(ResearchTree i) { return i.Tree == CurrentResearchTree; });
		{
			foreach (ResearchTier rtr in rt.ResearchTiers) {
				ResearchTreeRowController newTreeRow = ResearchTreeRowControllerPrefab.GetPooledInstance<ResearchTreeRowController>(ResearchTreeGrid.transform);
				newTreeRow.InitWithTreeAndTier(rt, rtr);
			}
			ResearchTreeGrid.Reposition();
		}
	}

	// ---------------------------------------------------------------------------
	// TREE MANAGEMENT ------------------------------------------------------------
	//

	public void ResearchCompleted (ResearchData reward) {
		// Benefits are recomputed from the item's CompletedCount before any notification or
		// listener runs, so those see the new multipliers.
		UpdateResearchBenefit(reward.ResearchItem);
		int max = 0;
		if ( max > g.GetPlayerStat(PLAYER_STAT_TYPE.MAX_COMPLETED_RESEARCHES).StatValue ) {
			g.SetPlayerStatToValue(PLAYER_STAT_TYPE.MAX_COMPLETED_RESEARCHES, max);
		}
		// Power rewards add the power, announce it, show the dialog for powers with a cost, then
		// run the follow-up for that specific power; other rewards show a generic notice.
		if (reward.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER_UNLOCKED) {
			Power dataPower = Singleton<DataController>.Instance.GameData.Powers.Find(delegate(Power i) { 
				return i.PowerType == reward.PowerGranted;
			});
			g.UnlockedPowers.Add(reward.PowerGranted);
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification(dataPower.PowerName + " unlocked!", dataPower.PowerSpriteName, SFX_TYPE.ACHIEVEMENT));
			if (dataPower.PowerCost > 0) {
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.POWER_UNLOCKED);
			}
			if (reward.PowerGranted == POWER_TYPE.REAPER) {
			    Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.REAPER_UNLOCKED);
			    // The saved preference decides whether the newly unlocked power starts enabled; it
			    // defaults to 1, meaning enabled.
			    Singleton<PowersController>.Instance.EnableReaper(g.GetIntPlayerPref("USER_PREF_REAPER_ENABLED", 1) == 1, true);
			    Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Loko unlocked in the Slurpy Shop!", "Loko-head", SFX_TYPE.NONE));
			} else if (reward.PowerGranted == POWER_TYPE.ANGEL) {
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.ANGEL_UNLOCKED);
				Singleton<PowersController>.Instance.EnableAngel(g.GetIntPlayerPref("USER_PREF_ANGEL_ENABLED", 1), true);
			    Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Vita unlocked in the Slurpy Shop!", "Vita-head", SFX_TYPE.NONE));
			} else if (reward.PowerGranted == POWER_TYPE.GENERAL) {
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.GENERAL_UNLOCKED);
				Singleton<PowersController>.Instance.EnableGeneral(g.GetIntPlayerPref("USER_PREF_GENERAL_ENABLED", 1), true);
			} else if (reward.PowerGranted == POWER_TYPE.DRAFT) {
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.DRAFT_UNLOCKED);
			} else if (dataPower.PowerType == POWER_TYPE.TRADE) {
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.TRADING_POST_UNLOCKED);
			} else if (dataPower.PowerType == POWER_TYPE.DERP_HAMMER) {
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.DERP_HAMMER_UNLOCKED);
			} else if (dataPower.PowerType == POWER_TYPE.SUPER_POWERED) {
				// Super Powered changes the multipliers of active powers, so they are recalculated
				// at once.
				Singleton<PowersController>.Instance.UpdateActivePowerMultipliers();
			}
			AnalyticsHelper.LogEvent("POWER_RESEARCHED", new Dictionary<string, object>{{ "Power", dataPower.PowerName }});
		} else {
			if (reward.ResearchTypeReward == RESEARCH_REWARD_TYPE.ENERGY_REGEN_RATE) {
				Singleton<PowersController>.Instance.SetPowersTooltip();
			} else if (reward.ResearchTypeReward == RESEARCH_REWARD_TYPE.INSPIRE) {
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.INSPIRED_UNLOCKED);
			}
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Research Added!", SBUtils.SpriteNameForResearchType(reward.ResearchTypeReward), SFX_TYPE.MAGICAL));
		}
		// Invested counts, free points and the reset button are all refreshed, since completing
		// research consumes points.
		UpdateResearchPointsUI();
		uiDirty = true;
		foreach (System.Action<ResearchData> act in OnResearchComplete) {
			act.Invoke(reward);
		}
	}
	public override void ShowScreenController () {
		base.ShowScreenController();
		// The upgrade panel starts hidden each time the screen opens and appears only after
		// ResearchSelected.
		ResearchUpgradeController.gameObject.SetActive(false);
	}
	public override void HideScreenController () {
		base.HideScreenController();
	}
	public override void ProcessTime (float deltaTime, bool screenUIUpdates, bool globalUIUpdates) {
		base.ProcessTime(deltaTime, screenUIUpdates, globalUIUpdates);
		// While progress is paused, nothing accrues and no stats grow.
		if (Singleton<GameController>.Instance.PauseProgress) {
			return;
		}
		if ((double)ResearchPerSecond > 0.0) {
			// Example: at 5 research/s and a 0.2 s frame, 1 unit of progress is added.
			tickResearch = deltaTime * ResearchPerSecond;
			g.ResearchPointProgress += tickResearch;
			// The test is strictly greater, so progress equal to the cost does not yet earn a
			// point. At most one point is earned per call, and progress restarts at 0, so any
			// excess is not carried over: cost 100, progress 99, tick 5 earns one point and leaves
			// 0.
			if ((double)g.ResearchPointProgress > (double)CurrentResearchPointCost) {
				AddResearchPoint();
				g.ResearchPointProgress = 0;
			}
			UpdateGlobalProgressUI();
			UpdateGlobalStatusLabel();
			Singleton<DataController>.Instance.CurrentGameState.IncrementPlayerStat(PLAYER_STAT_TYPE.RESEARCH, tickResearch);
			Singleton<DataController>.Instance.CurrentGameState.IncrementPlayerStat(PLAYER_STAT_TYPE.TOTAL_RESEARCH, tickResearch);
		}
	}
	private void AddResearchPoint () {
		// Both counters go up, but UpdateFreeResearchPoints below recomputes the free count from
		// the earned count anyway.
		g.EarnedResearchPoints++;
		g.FreeResearchPoints++;
		Singleton<NotificationController>.Instance.SpawnNotification(new Notification("+1 Research Point!", "lightbulb", SFX_TYPE.ACHIEVEMENT));
		// The cost is raised before the UI refresh so the progress bar and status label use the
		// new target.
		ReCalcResearchPointCost();
		UpdateFreeResearchPoints();
		UpdateScreenRewardProgress();
		Singleton<AchievementsController>.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.RESEARCH_COMPLETE, g.EarnedResearchPoints);
		foreach (System.Action act in OnResearchPointEarned) {
			act.Invoke();
		}
	}
	/// <summary>
	/// ResetIdleActiveCounts must come first, because UpdateFreeResearchPoints and
	/// SetResearchResetUI read the invested totals it rebuilds.
	/// </summary>
	void UpdateResearchPointsUI () {
		ResetIdleActiveCounts();
		UpdateFreeResearchPoints();
		SetResearchResetUI();
	}
	public void UpdateFreeResearchPoints () {
		// Example: 10 earned, a VISIONS bonus of 2, 5 invested in Idle and 3 in Active leaves 10 +
		// 2 - 5 - 3 = 4 free points.
		g.FreeResearchPoints = (int)g.EarnedResearchPoints + (int)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.VISIONS] - IdleResearchPointsInvested - ActiveResearchPointsInvested;
		sb.Length = 0;
		sb.Append("[00FF00]");
		sb.Append(NumberFormatting.MegaFormat(g.FreeResearchPoints, true));
		sb.Append("[-] unassigned Research Points.");
		FreeResearchPointsLabel.GetComponent<TooltipTool>().TooltipText = sb.ToString();
		FreeResearchPointsLabel.text = NumberFormatting.MegaFormat(g.FreeResearchPoints, true);
	}
	public override void UpdateUI() {
		base.UpdateUI();
		// Researchers must be refreshed before SetResearchNumbers sums their Intelligence.
		SetPopulationAssignments();
		SetResearchNumbers();	
	}
	public void SetPopulationAssignments () {
		Researchers = g.Creatures.FindAll(delegate(Creature i) { return i.Role == CREATURE_ROLE.RESEARCH; });
		UpdateGlobalPopulationLabel();
	}
	private void SetResearchNumbers () {
		if (g == null) {
			return;
		}
		sumOfResearchWorkerStats = 0;
		for (int i = 0; i < Researchers.Count; i++) {
			Creature workerModel = Researchers[i];
			sumOfResearchWorkerStats += workerModel.Intelligence;
		}
		// In debug mode a positive debug rate replaces the computed one entirely, and no
		// multipliers are applied.
		if (Singleton<DataController>.Instance.debugMode && Singleton<DataController>.Instance.debugResearchPerSecond > 0) {
			ResearchPerSecond = Singleton<DataController>.Instance.debugResearchPerSecond;
		} else if (sumOfResearchWorkerStats > 0) {
			// Example: researchers with Intelligence 10, 20 and 30 give 0.1 * 60 = 6/s before
			// multipliers; with Synergy unlocked and every other factor at 1, that becomes 6 * 4 =
			// 24/s.
			ResearchPerSecond = 0.1f * sumOfResearchWorkerStats;
			ResearchPerSecond = ApplyResearchMultipliers(ResearchPerSecond);
		} else {
			ResearchPerSecond = 0;
		}
		Singleton<GlobalUIController>.Instance.UpdateNodeDetailsInfoForRole(ScreenCreatureRole);
		UpdateGlobalStatusLabel();
		UpdateScreenInfoLabel();
	}

	public void SetResearchResetUI () {
		// Resetting returns every invested point, so the tooltip offers the sum of both trees.
		int totalSpent = ActiveResearchPointsInvested + IdleResearchPointsInvested;
		if (ActiveResearchPointsInvested > 0 || IdleResearchPointsInvested > 0) {
			ResearchResetButton.gameObject.SetActive(true);
			ResearchResetButton.GetComponent<TooltipTool>().TooltipText = "Reset to gain +[00FF00]" + totalSpent + "[-] free Research Points.";
		} else {
			ResearchResetButton.gameObject.SetActive(false);
		}
	}
	public override void SetScreenInfoLabel () {
		PowersController pc = Singleton<PowersController>.Instance;
		sb.Length = 0;
		// The text breaks the rate down as 0.1 times total Intelligence times each multiplier.
		// Most factors are listed only when above 1; Synergy is listed whenever it is unlocked.
		if ((double)ResearchPerSecond > 0.0) {
			sb.Append("[00FF00]");
			sb.Append(NumberFormatting.MegaFormat(ResearchPerSecond));
			sb.Append("/s[-] = 0.1\n");
			sb.Append("* ");
			sb.Append("[00FF00]");
			sb.Append(NumberFormatting.MegaFormat(sumOfResearchWorkerStats, true));
			sb.Append("[-] (" + SBUtils.StatNameForStatType(STAT_TYPE.INTELLIGENCE) + ")");
			if (g.ResearchResearchMultiplier > 1f) {
				sb.Append("\n* ");
				sb.Append("[00FF00]");
				sb.Append(NumberFormatting.MegaFormat(g.ResearchResearchMultiplier));
				sb.Append("[-] (Research)");
			}
			if (ProductionScreenController.Instance.CookieUpgradeController.ResearchUpgradeController.Benefit > 1) {
				sb.Append("\n* ");
				sb.Append("[00FF00]");
				sb.Append(NumberFormatting.MegaFormat(ProductionScreenController.Instance.CookieUpgradeController.ResearchUpgradeController.Benefit));
				sb.Append("[-] (Kafinators)");
			}
			if (g.UniversityMultiplier > 1f) {
				sb.Append("\n* ");
				sb.Append("[00FF00]");
				sb.Append(NumberFormatting.MegaFormat(g.UniversityMultiplier));
				sb.Append("[-] (Universities)");
			}
			if (g.UnlockedPowers.Contains(POWER_TYPE.SYNERGY)) {
				sb.Append("\n* ");
				sb.Append("[00FF00]");
				// Matches the Synergy factor in ApplyResearchMultipliers: 2 raised to one less
				// than the researcher count.
				sb.Append(NumberFormatting.MegaFormat(Mathf.Pow(2, Researchers.Count-1), true));
				sb.Append("[-] (Synergy)");
			}
			if (Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED] > 1f) {
				sb.Append("\n* ");
				sb.Append("[00FF00]");
				sb.Append(NumberFormatting.MegaFormat(Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED], true));
				sb.Append("[-] (" + Singleton<DataController>.Instance.GameData.Mutations.Find(delegate(Mutation i) { 
					return i.MutationType == MUTATION_TYPE.TALENTED;
				}).MutationName + ")");
			}
			if (pc.SugarRushBenefitMultiplier > 1f) {
				sb.Append("\n* ");
				sb.Append("[00FF00]");
				sb.Append(NumberFormatting.MegaFormat(pc.SugarRushBenefitMultiplier, true));
				sb.Append("[-] (Sugar Rush)");
			}
			if (pc.HotMinuteBenefitMultiplier > 1f) {
				sb.Append("\n* ");
				sb.Append("[00FF00]");
				sb.Append(NumberFormatting.MegaFormat(pc.HotMinuteBenefitMultiplier, true));
				sb.Append("[-] (Hot Minute)");
			}
		}
		ScreenInfoLabel.text = sb.ToString();
		base.SetScreenInfoLabel();
	}
	private double ApplyResearchMultipliers (double input) {
		// Every factor multiplies the rest, so any factor below 1 lowers the whole rate. With
		// SYNERGY, 3 researchers add a factor of 2^(3-1) = 4, as the label shows.
		return input 
			* g.UniversityMultiplier
			* g.ResearchResearchMultiplier
			* Singleton<PowersController>.Instance.SugarRushBenefitMultiplier
			* Singleton<PowersController>.Instance.HotMinuteBenefitMultiplier
			* Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED]
			* (g.UnlockedPowers.Contains(POWER_TYPE.SYNERGY) ? Mathf.Pow(2, Researchers.Count - 1) : 1)
			* ProductionScreenController.Instance.CookieUpgradeController.ResearchUpgradeController.Benefit
			;
	}
	public override void SetupNodeDetailsController() {
		// Node details for this screen are keyed on the research role and the Intelligence stat.
		Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.InitWithNodeDetails(ScreenCreatureRole, STAT_TYPE.INTELLIGENCE);
	}
	public void ResearchResetButtonPressed () {
		// The cost comes from how many resets have been done so far; the popup's confirm flag is
		// true only when the player holds at least that many Slurpies.
		int cost = SBUtils.ResetCostByPlayerStatType(PLAYER_STAT_TYPE.RESEARCH_RESETS);
		Singleton<NotificationController>.Instance.SpawnPopup(new Popup("[FF4444]Reset Research", "Reset research to gain [00FF00]" + (IdleResearchPointsInvested + ActiveResearchPointsInvested) + "[-] free Research Points.\nCost caps at 20 Slurpies, resets on Evolution.", ResearchResetConfirmed, null, ""+cost, (double)g.DerpySlurps >= cost, POPUP_COST_TYPE.SLURPIES));
	}
	public void ResearchResetConfirmed () {
		// The cost is looked up again here and the reset count is raised after paying, so the next
		// reset is priced from the new count.
		int cost = SBUtils.ResetCostByPlayerStatType(PLAYER_STAT_TYPE.RESEARCH_RESETS);
		if (cost > 0) {
			g.UpdateSlurpies(-cost, true, true);
		}
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.RESEARCH_RESETS, 1);
		// The notification below reads FreeResearchPoints after ResetResearch has rebuilt the
		// invested totals.
		UpdateFreeResearchPoints();
		ResetResearch();
		Singleton<PowersController>.Instance.ResetPowers();
		Singleton<NotificationController>.Instance.SpawnNotification(new Notification(g.FreeResearchPoints + " Research Points Available!", "reset research"));
		AnalyticsHelper.LogEvent("RESET_RESEARCH_TREE");
	}
	public void ResetResearch (bool fullReset = false) {
		// A full reset also clears earned points and progress, leaving only the VISIONS bonus as
		// free points, and returns the cost to 100 * 1.4^0 = 100.
		if (fullReset) {
			g.FreeResearchPoints = (int)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.VISIONS];
			g.ResearchPointProgress = 0;
			g.EarnedResearchPoints = 0;
			ReCalcResearchPointCost();
			UpdateGlobalProgressUI();
		}
		// Clearing every CompletedCount and then the unlocks returns every item to its
		// unresearched state before the counts, the tree rows and the dependent screens are
		// refreshed.
		foreach (ResearchItem ri in g.ResearchItems) {
			ri.CompletedCount = 0;
		}
		g.ResetResearchUnlocks();
		UpdateUI();
		UpdateResearchPointsUI();
		ResetTreeContents();
		Singleton<PowersController>.Instance.ResetAutoActions();
		Singleton<PowersController>.Instance.SetPowersTooltip();
		Singleton<PowersController>.Instance.ResetPowersMenu();
		Singleton<PopulationController>.Instance.UpdateCurrentBreedingTime();
		WarfareScreenController.Instance.UpdateUI();
		ProductionScreenController.Instance.UpdateUI();
		ProductionScreenController.Instance.UpdateCandySpawnChance();
	}
	/// <summary>
	/// Each benefit is computed from CompletedCount as an absolute value, not added to the previous
	/// one, so running this again for the same item gives the same result. With a count of 0, the
	/// power-based multipliers come out at 1, energy storage at 100 and Inspire at 0.
	/// </summary>
	private void UpdateResearchBenefit (ResearchItem ri) {
		if (ri.ResearchData.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER_UNLOCKED) {
			// A power is added only once its research has been completed at least once.
			if (ri.CompletedCount > 0) {
				g.UnlockedPowers.Add(ri.ResearchData.PowerGranted);
			}
		} else {
			switch (ri.ResearchData.ResearchTypeReward) {
				case RESEARCH_REWARD_TYPE.ATTACK_POWER:
					// Compounds per completion: a Benefit of 1.1 completed 3 times gives 1.1^3 =
					// 1.331.
					g.ResearchAttackPowerMultiplier = Mathf.Pow(ri.ResearchData.Benefit, ri.CompletedCount);
					break;
				case RESEARCH_REWARD_TYPE.ATTACK_SPEED:
					g.ResearchAttackSpeedMultiplier = Mathf.Pow(ri.ResearchData.Benefit, ri.CompletedCount);
					break;
				case RESEARCH_REWARD_TYPE.BREED_SPEED:
					// Adds a share of a second full speed that shrinks with each completion: a
					// Benefit of 0.1 completed 2 times gives 1 + (1 - 0.9^2) = 1.19, and the
					// result stays below 2 for any Benefit between 0 and 1.
					g.ResearchBreedingSpeedMultiplier = 1 + (1 - Mathf.Pow(1 - ri.ResearchData.Benefit, ri.CompletedCount));
					break;
				case RESEARCH_REWARD_TYPE.COOKIE_PRODUCTION:
					g.ResearchCookieProductionMultiplier = Mathf.Pow(ri.ResearchData.Benefit, ri.CompletedCount);
					break;
				case RESEARCH_REWARD_TYPE.ENERGY_REGEN_RATE:
					// Grows linearly: a Benefit of 0.05 completed 4 times gives 1.2.
					g.ResearchEnergyRegenRateMultiplier = 1 + ri.ResearchData.Benefit * ri.CompletedCount;
					break;
				case RESEARCH_REWARD_TYPE.ENERGY_STORE:
					// Adds Benefit per completion to a base of 100: a Benefit of 10 completed 3
					// times gives 130.
					g.EnergyLimit = 100 + ri.CompletedCount * ri.ResearchData.Benefit;
					break;
				case RESEARCH_REWARD_TYPE.HP_INCREASE:
					g.ResearchHPMultiplier = Mathf.Pow(ri.ResearchData.Benefit, ri.CompletedCount);
					break;
				case RESEARCH_REWARD_TYPE.XP_GAIN:
					g.ResearchXPMultiplier = Mathf.Pow(ri.ResearchData.Benefit, ri.CompletedCount);
					break;
				case RESEARCH_REWARD_TYPE.INSPIRE:
					g.InspireBenefit = ri.CompletedCount * ri.ResearchData.Benefit;
					break;
				// Reward types without a case here leave every multiplier unchanged and only log a
				// warning.
				default:
					Debug.LogWarning("unmapped research item > benefit grant");
					break;
			}
		}
	}
	public override void SetCurrentHoveredNode (Transform hovered) {
		// The hovered role is set only while the research screen is the one showing.
		if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.RESEARCH_SCREEN) {
			Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.RESEARCH;
		}
	}
	private void ReCalcResearchPointCost () {
		// The cost grows by 1.4 times per earned point before being cut to 2 significant digits: 0
		// earned gives 100, 1 gives 140, and 2 gives 196 before the cut.
		CurrentResearchPointCost = (System.Math.Pow(1.4, g.EarnedResearchPoints) * 100).TruncateToSignificantDigits(2);
	}
	public void TreeButtonSelected () {
		// UIButton.current tells which of the two tree buttons fired; the rows are rebuilt only
		// when the tree actually changes, but the tints are always refreshed.
		if (UIButton.current == IdleTreeButton) {
			if (CurrentResearchTree != RESEARCH_TREE.IDLE) {
				CurrentResearchTree = RESEARCH_TREE.IDLE;
				ResetTreeContents();
			}
		} else if (UIButton.current == ActiveTreeButton) {
			if (CurrentResearchTree != RESEARCH_TREE.ACTIVE) {
				CurrentResearchTree = RESEARCH_TREE.ACTIVE;
				ResetTreeContents();
			}
		}
		SetTreeButtonTints();
	}
	void SetTreeButtonTints () {
		// The selected tree's button keeps the plain green tint, and the other is darkened by 0.3.
		SBUtils.SetDefaultButtonColors(ActiveTreeButton, CurrentResearchTree != RESEARCH_TREE.ACTIVE ? Constants.GREEN_TINT.DarkenColor(0.3f) : Constants.GREEN_TINT);
		SBUtils.SetDefaultButtonColors(IdleTreeButton, CurrentResearchTree != RESEARCH_TREE.IDLE ? Constants.GREEN_TINT.DarkenColor(0.3f) : Constants.GREEN_TINT);
	}
	private ResearchData currentSelectedResearchData;
	public void ResearchSelected(ResearchData researchData) {
		// Kept so MutationChanged can rebuild the panel for the same item later.
		currentSelectedResearchData = researchData;
		ResearchUpgradeController.gameObject.SetActive(true);
		ResearchUpgradeController.InitWithResearchData(currentSelectedResearchData);
	}
	// ---------------------------------------------------------------------------
	// ACTION MENU ----------------------------------------------------------------
	//
	public override void InitActionMenu() {
		// The menu offers four actions in this order: upgrade, mass sacrifice, mass unassign and
		// node details.
		List<DerpsActionItem> items = new List<DerpsActionItem>();
		items.Add(new DerpsActionItem(ShowUpgradePanel, DERPS_ACTION.UPGRADE));
		items.Add(new DerpsActionItem(TriggerMassSacrifice, DERPS_ACTION.MASS_SACRIFICE));
		items.Add(new DerpsActionItem(TriggerMassUnassign, DERPS_ACTION.MASS_UNASSIGN));
		items.Add(new DerpsActionItem(OpenNodeDetailsPanel, DERPS_ACTION.NODE_DETAILS));
		DerpsActionMenuController.Init(ActionMenuButton.GetComponent<UIWidget>(), items, GameScreen);
		DerpsActionMenuController.OpenMenu(ActionMenuClosed);
	}
	public override void ShowUpgradePanel () {
		base.ShowUpgradePanel();
		// SetPopulationAssignments is passed as the callback so the researcher list is refreshed
		// after an upgrade.
		UpgradePanelController.InitWithUpgradeDetails(SetPopulationAssignments, ScreenCreatureRole);
	}
	public override void TriggerMassSacrifice() {
		Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(ScreenCreatureRole);
	}
	public override void TriggerMassUnassign() {
		Singleton<PopulationController>.Instance.UnassignFromRole(ScreenCreatureRole);
	}
	public override void SpeciesChanged (Species s) { 
		base.SpeciesChanged(s);
	}
	public override void SpecialTileConquered (WARFARE_CELL_TYPE wct) {
		base.SpecialTileConquered(wct);
		// Universities feed UniversityMultiplier, one of the rate's factors, so the rate is
		// recomputed when one is taken.
		if (wct == WARFARE_CELL_TYPE.UNIVERSITY) {
			SetResearchNumbers();
		}
	}
	public override void Evolved () {
		base.Evolved();
		UpdateUI(); // sets research levels based on default state
	}
	public override void CreatureSacrificed (Creature c) {
		// A creature that had just left the research role counts too, since the researcher list
		// may still include it; the refresh waits for the uiDirty flag instead of running at once.
		if (c.Role == CREATURE_ROLE.RESEARCH || c.PreviousRole == CREATURE_ROLE.RESEARCH) {
			uiDirty = true;
		}
	}
	public override void CreatureLevelledUp (Creature c) {
		// A researcher's Intelligence enters the rate directly, so the rate is recomputed from the
		// current list.
		if (c.Role == CREATURE_ROLE.RESEARCH) {
			SetResearchNumbers();
		}
	}
	public void PowerTriggered (POWER_TYPE p) {
		SetResearchNumbers();
	}
	public void PowerEnded (POWER_TYPE p) {
		SetResearchNumbers();
	}
	public override void GameStateLoaded () {
		base.GameStateLoaded();
		// After a load, unlocks are cleared and then rebuilt from each item's saved
		// CompletedCount, so benefits and powers match the saved progress before any UI is drawn.
		g.ResetResearchUnlocks();
		foreach (ResearchItem ri in g.ResearchItems) {
			UpdateResearchBenefit(ri);
		}
		ReCalcResearchPointCost();
		UpdateGlobalProgressUI();
		SetTreeButtonTints();
		UpdateResearchPointsUI();
		ResetTreeContents();
		WarfareScreenController.Instance.UpdateGeneralButtonUI();
	}
	private void UpdateGlobalProgressUI() {
		sb.Length = 0;
		sb.Append(NumberFormatting.MegaFormat(g.ResearchPointProgress, false));
		sb.Append("/");
		sb.Append(NumberFormatting.MegaFormat(CurrentResearchPointCost, true));
		// The bar fraction is progress over cost: 70 out of 140 fills it halfway.
		UpdateGlobalProgressUI(sb.ToString(), (float)((double)g.ResearchPointProgress / (double)CurrentResearchPointCost));
	}
	public override void UpdateGlobalPopulationLabel() {
		base.UpdateGlobalPopulationLabel();
		sb.Length = 0;
		sb.Append(Researchers.Count);
		sb.Append("/");
		// Shows the researcher count against the role's population limit, for example 3/5.
		sb.Append((int)g.ResearchPopulationLimit);
		GlobalPopulationLabel.text = sb.ToString();
	}
	public override void UpdateGlobalStatusLabel() {
		base.UpdateGlobalStatusLabel();
		if (Researchers.Count == 0) {
			AreaButtonController.SetStatusText("No Researchers!", true);
		} else {
			// Time left is the remaining progress divided by the current rate: a cost of 140,
			// progress of 40 and 5/s show 20 seconds.
			AreaButtonController.SetStatusText("Complete: " + SBUtils.FormatSecondsAsTimeString((float)((CurrentResearchPointCost - g.ResearchPointProgress) / ResearchPerSecond)));
		}
	}
}
