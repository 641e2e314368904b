/*
 * Runs the cookie production screen. Production per second is the summed agility of the creatures
 * in the cookie role, times 0.1, times a chain of multipliers; UpdateProductionNumbers recomputes
 * it whenever research, powers, level-ups, species changes or conquered tiles call it. ProcessTime
 * adds rate × deltaTime to the cookie total, advances the daily free casino spin timer and the
 * weekly candy mill progress, and refreshes the timer labels. A factory click spends one energy
 * and either spawns a candy or grants roughly one second of production multiplied by
 * InspireBenefit. Text is built in the reused sb builder, so each method clears it before
 * appending.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ProductionScreenController : ScreenController {

	/// <summary>
	/// Rebuilt by SetPopulationAssignments from every creature whose role is COOKIE_PRODUCTION. Its
	/// Count sets the Synergy exponent and the population label.
	/// </summary>
	public List<Creature> CookieWorkers;

	public Transform ClickSpawnHolder;

	public UILabel CookiesProductionLabel;

	public UILabel CasinoSpinsLabel;

	public UILabel CandyCountLabel;

	public UILabel TimeToFreeCasinoSpinLabel;

    public UILabel TimeToProduceCandyLabel;

	public TweenScale CookieFactoryTweenScale;

	public Transform BakeNode;

	public UIButton CasinoButton;

	public UIButton CandyButton;

	public UIButton CookieFactoryButton;
	
	public UIButton TradeButton;

	public CasinoPanelController CasinoPanelControllerPrefab;

	public CandyGamePanelController CandyGamePanelControllerPrefab;

	public CookieUpgradeController CookieUpgradeController;

	/// <summary>
	/// Reset to 1 on each recompute. With TASKMASTERS unlocked each worker adds level × benefit /
	/// 100, so workers at levels 3 and 5 with benefit 10 give 1 + 0.3 + 0.5 = 1.8.
	/// </summary>
	public float CookieTaskMastersBenefit = 1f;

	/// <summary>
	/// Total agility of the cookie workers. Above zero means baking is active and ProcessTime
	/// produces cookies; exactly zero shows the "No … Baking!" status.
	/// </summary>
	private double sumOfCookieWorkerStats;

	public double BaseCookiesPerSecond;

	public double TotalCookiesPerSecond;

	private double tickCookieProduction;

	/// <summary>
	/// Equals 86400 minus the seconds since the daily reward, so it goes negative once the 24 hours
	/// have passed.
	/// </summary>
	private float secondsUntilFreeCasinoSpin;

	/// <summary>
	/// Only recalculated while candy mills are conquered; while it is zero or below, the candy
	/// timer label is left blank.
	/// </summary>
	private float secondsUntilCandySpawn;

	/// <summary>
	/// Advanced every frame in Update and reset by an accepted click, which gives factory clicks a
	/// 0.1 s cooldown.
	/// </summary>
	private float timeSinceClicked;

	/// <summary>
	/// Last published rate, so labels and node details refresh only when the rate actually changes.
	/// </summary>
	private double previousTotalCookiesPerSecond;

	/// <summary>
	/// Probability in [0,1] that an accepted click spawns a candy instead of cookies.
	/// </summary>
	private float candySpawnChance;

	private bool pulse;

	private static ProductionScreenController _instance;
	/// <summary>
	/// Lazy singleton under a lock: it reuses an existing scene instance if one is found, otherwise
	/// it creates a named GameObject that persists across scene loads.
	/// </summary>
	public static ProductionScreenController Instance
	{
		get
		{
			lock (_lock)
			{
				if (_instance == null)
				{
					_instance = (ProductionScreenController)FindObjectOfType(typeof(ProductionScreenController));
					if (_instance == null)
					{
						var obj = new GameObject();
						_instance = obj.AddComponent<ProductionScreenController>();
						obj.name = "(singleton) " + typeof(ProductionScreenController).ToString();
						DontDestroyOnLoad(obj);
					}
				}
				return _instance;
			}
		}
	}
	
	protected ProductionScreenController() { }

	private static object _lock = new object();

	/// <summary>
	/// Subscribes the research, power-triggered and power-ended handlers, each of which recomputes
	/// production, then sets the tooltip texts.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		ResearchScreenController.Instance.OnResearchComplete.Add(ResearchCompleted);
		Singleton<PowersController>.Instance.OnPowerTriggered.Add(PowerTriggered);
		Singleton<PowersController>.Instance.OnPowerEnded.Add(PowerEnded);

		AreaButtonController = Singleton<GlobalUIController>.Instance.AreaButtonControllers[(int)GAME_SCREEN.PRODUCTION_SCREEN];

        MutationProgressRequirementLabel.text = "Cookies Baked";

        // Set Tooltips / descriptions...

        ScreenRewardProgressBar.GetComponentInChildren<TooltipTool>(true).TooltipText = "Bake more cookies to earn Mutation Points.";

        TradeButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Trading Post[-] - swap Candy for Slurpies etc.";

        CasinoButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Wheel of Fortua[-] - spin to win prizes! Earn a free spin every 24hrs!";

        CandyButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Chrono Candy![-] - find candies to play Chrono Candy Crunch, earn Time Warping!";

    }

    public override void PostGameLoaded() {
        base.PostGameLoaded();
        UpdateCandySpawnChance();
    }

	public void UpdateCandySpawnChance() {
		// For example, InspireBenefit 10 gives 10 / 5 / 1000 = 0.002, a 0.2% candy chance per
		// click. When InspireBenefit is 0 the chance is 0, and CookieFactoryClicked rejects the
		// click anyway.
		candySpawnChance = g.InspireBenefit / 5f / 1000f;
	}

	protected override void Update() {
		base.Update();
		timeSinceClicked += Time.deltaTime;
	}

	/// <summary>
	/// CookieUpgradeController is initialised before UpdateUI recomputes production. The casino
	/// button appears once spins are owned or any spin has ever been recorded; the candy button
	/// appears once candy has been earned or a mill is conquered.
	/// </summary>
	public override void GameStateLoaded () {
		base.GameStateLoaded ();
		CookieUpgradeController.InitUI();
		UpdateUI();
		UpdateGlobalProgressUI(NumberFormatting.MegaFormat(g.Cookies));

		PlayerStat casinoSpinsStat = g.GetPlayerStat(PLAYER_STAT_TYPE.CASINO_WHEEL_SPINS);
		CasinoButton.gameObject.SetActive((int)g.CasinoWheelSpins > 0 || casinoSpinsStat.StatValue > 0);
		CasinoSpinsLabel.text =  string.Empty + g.CasinoWheelSpins;

		PlayerStat candiesSpawnedStat = g.GetPlayerStat(PLAYER_STAT_TYPE.CANDY_EARNED);
		CandyButton.gameObject.SetActive(candiesSpawnedStat.StatValue > 0 || (int)g.CandyMillsConquered > 0);

		UpdateCandyUI();
	}

	public override void UpdateScreenRewardRequirement () {
		// Cookies
		base.UpdateScreenRewardRequirement ();

		// Uses the next level n = points + 1. With n = 1 the raw requirement is 1 × 10000 × 1 =
		// 10000; with n = 2 it is 4 × 10000 × 2^1.21 ≈ 92520 before truncation to one significant
		// digit.
		int mutationPoints = (int)g.ProductionMutationPoints;
		mutationPoints++;
		
		ScreenRewardRequirement = Extensions.TruncateToSignificantDigits(Math.Pow(mutationPoints, mutationPoints) * 10000 * Math.Pow(mutationPoints, Math.Pow(1.1f, mutationPoints)), 1);
	}

	public override void UpdateScreenRewardProgress() {
		//	Cookies
		ScreenRewardProgress = g.GetPlayerStat(PLAYER_STAT_TYPE.COOKIES_PRODUCED).StatValue;
		base.UpdateScreenRewardProgress();
	}

	public override void GrantScreenReward() {
		// Incremented before the base call so that any requirement recomputed afterwards uses the
		// new point count.
		g.ProductionMutationPoints++;
		base.GrantScreenReward();
	}

	/// <summary>
	/// If the agility sum were negative, neither branch would run: the status text would be empty
	/// and pulse would keep its previous value.
	/// </summary>
	public void UpdateProductionUI() {
		sb.Length = 0;

		if (sumOfCookieWorkerStats > 0) {
            sb.Append("Baking: ");
            sb.Append(NumberFormatting.MegaFormat(TotalCookiesPerSecond));
            sb.Append("/s");
			pulse = false;
		} else if (sumOfCookieWorkerStats == 0) {
			sb.Append("No " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " Baking!");
			pulse = true;
		} 

		Singleton<GlobalUIController>.Instance.AreaButtonControllers[(int)GAME_SCREEN.PRODUCTION_SCREEN].SetStatusText(sb.ToString(), pulse);

		sb.Length = 0;
		sb.Append(NumberFormatting.MegaFormat(TotalCookiesPerSecond));
		sb.Append("/s");
		CookiesProductionLabel.text = sb.ToString();
	}

	public void UpdateCandyUI() {
		CandyCountLabel.text = string.Empty + g.ChronoCandy;

		// Refreshes the candy game panel too when one is currently present in the scene.
		CandyGamePanelController candyGame = FindObjectOfType<CandyGamePanelController>();

		if (candyGame != null) {
			candyGame.UpdateCandyUI();
		}
	}

	public void OpenCandyGame() {
		// Other game panels are closed first, so the candy game opens alone on the global overlay.
		Singleton<GlobalUIController>.Instance.CloseAllOpenGamePanels();
		CandyGamePanelControllerPrefab.GetPooledInstance<CandyGamePanelController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
	}

	/// <summary>
	/// UpdateProductionNumbers also calls this with deltaTime 0, which refreshes UI and timers
	/// without adding any production.
	/// </summary>
	public override void ProcessTime(float deltaTime, bool screenUIUpdates, bool globalUIUpdates)
	{
		base.ProcessTime(deltaTime, screenUIUpdates, globalUIUpdates);

		// Constant updates to screen we can bake on
		UpdateProductionUI();
		
		// Let the pause deactivate time dependent stuff after the UI updates (for now)
		if (Singleton<GameController>.Instance.PauseProgress)
			return;

		// 86400 s is 24 hours, matching the casino tooltip. For example, 86000 s since the reward
		// leaves 400 s.
		secondsUntilFreeCasinoSpin = 86400f - g.SecondsSinceDailyReward;
		if (secondsUntilFreeCasinoSpin <= 0f) {
			// If the candy game is open, retry the free spin in 3s
			if (FindObjectOfType<CandyGamePanelController>() != null) {
				// Moving the elapsed time back 3 s postpones the spin check by 3 s, so the spin is
				// not spawned while the candy game is open.
				g.SecondsSinceDailyReward -= 3f;
			} else {
				Singleton<GlobalUIController>.Instance.DailySpinSpawnControllerPrefab.GetPooledInstance<DailySpinSpawnController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
			}
		}

		if ((int)g.CandyMillsConquered > 0) {
			float improvedBuildingsBonus = 1f +  (float)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.IMPROVED_BUILDINGS];
			// 604800 s is one week, so each mill yields one candy per week, sped up by the bonus.
			// With 2 mills and bonus 1.5, progress fills in 604800 / 3 = 201600 s. Any progress
			// beyond 1 is discarded, so one call grants at most one candy.
			g.CandyMillProgress += deltaTime / 604800f * (int)g.CandyMillsConquered * improvedBuildingsBonus;
			if (g.CandyMillProgress >= 1f) {
				g.CandyMillProgress = 0f;
				g.UpdateChronoCandy(1);
			}

			// The week is divided by the mill count as an integer before the bonus: 7 mills give
			// 86400, and 5 mills give 120960. Remaining progress times that period gives the
			// countdown.
			secondsUntilCandySpawn = (1f - g.CandyMillProgress) * ((604800 / (int)g.CandyMillsConquered) / improvedBuildingsBonus);

		}

		// Any tutorial dialog other than the production intro stops baking and label updates,
		// though the casino and candy mill steps above have already run.
		if (Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.NONE && Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.PRODUCTION_INTRO) {
			return;
		}
		//  Baking
		if (sumOfCookieWorkerStats > 0) {
			// The global progress label is set from the cookie total before this tick's cookies
			// are added.
			tickCookieProduction = TotalCookiesPerSecond * deltaTime;
			UpdateGlobalProgressUI(NumberFormatting.MegaFormat(g.Cookies));
			g.UpdateCookies(tickCookieProduction, globalUIUpdates, true);
			UpdateScreenRewardProgress();
		}

		if (screenUIUpdates) {
			TimeToFreeCasinoSpinLabel.text = SBUtils.FormatSecondsAsTimeString(Mathf.Max(0f, secondsUntilFreeCasinoSpin));
			if (secondsUntilCandySpawn > 0f) {
				TimeToProduceCandyLabel.text = SBUtils.FormatSecondsAsTimeString(Mathf.Max(0f, secondsUntilCandySpawn));
			} else {
				TimeToProduceCandyLabel.text = string.Empty;
			}
		}
	}

	public override void ShowScreenController() {
		base.ShowScreenController();
		
		// Set interactability of Trade button:
		TradeButton.gameObject.SetActive(g.UnlockedPowers.Contains(POWER_TYPE.TRADE));
    }

    public override void HideScreenController() {
        base.HideScreenController();
    }

    public override void SetupNodeDetailsController()
    {
        Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.InitWithNodeDetails(ScreenCreatureRole, STAT_TYPE.AGILITY);
    }

    public override void UpdateUI()
	{
		base.UpdateUI();
		// Assignments must be refreshed first, because UpdateProductionNumbers iterates
		// CookieWorkers.
		SetPopulationAssignments();
		UpdateProductionNumbers();
	}

	public void SetPopulationAssignments()
	{
		this.CookieWorkers = g.Creatures.FindAll(i => i.Role == CREATURE_ROLE.COOKIE_PRODUCTION);
		UpdateGlobalPopulationLabel();
	}

	/// <summary>
	/// Appends a bulleted line with the value tinted by the same colour markup the tooltips use,
	/// followed by its label.
	/// </summary>
	private void AppendInfoLine(string value, string label) {
		sb.Append("\n");
		sb.Append("* ");
		sb.Append("[00FF00]");
		sb.Append(value);
		sb.Append("[-] ");
		sb.Append(label);
	}

	/// <summary>
	/// Shows the rate as a product: 0.1, then agility, then each multiplier, listing the variable
	/// ones only when they exceed 1. The label is empty when production is zero.
	/// </summary>
	public override void SetScreenInfoLabel() {

		PowersController pc = Singleton<PowersController>.Instance;
        sb.Length = 0;
        
        if (TotalCookiesPerSecond > 0)
        {
            sb.Append("[00FF00]");
            sb.Append(NumberFormatting.MegaFormat(TotalCookiesPerSecond));
            sb.Append("[-] Cookies/s = 0.1");

            //	Total Cookie Worker Agility Level

            AppendInfoLine(NumberFormatting.MegaFormat(sumOfCookieWorkerStats, true), "(" + SBUtils.StatNameForStatType(STAT_TYPE.AGILITY) + ")");

            if (g.ResearchCookieProductionMultiplier > 1)
            {
                AppendInfoLine(NumberFormatting.MegaFormat(g.ResearchCookieProductionMultiplier), "(Research)");
            }

            if (CookieUpgradeController.ProductionUpgradeController.Benefit > 1)
            {
                AppendInfoLine(NumberFormatting.MegaFormat(CookieUpgradeController.ProductionUpgradeController.Benefit), "(Megawaves)");
            }

            //	Cookie Factory Bonus
            if (g.CookieFactoryMultiplier > 1)
            {
                AppendInfoLine(NumberFormatting.MegaFormat(g.CookieFactoryMultiplier), "(Cookie Factories)");
            }

            //	Talented Multiplier
            if (Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED] > 1)
            {
                AppendInfoLine(NumberFormatting.MegaFormat(Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED], true), "(" + Singleton<DataController>.Instance.GameData.Mutations.Find(i => i.MutationType == MUTATION_TYPE.TALENTED).MutationName + ")");
            }

            if (g.CurrentWorld == WORLD_TYPE.ANOTHER_LEVEL)
            {
				AppendInfoLine("0.5", "(Hungry!)");
            }

            if (CookieTaskMastersBenefit > 1)
            {
                AppendInfoLine(NumberFormatting.MegaFormat(CookieTaskMastersBenefit), "(Task Masters)");
            }

            if (g.UnlockedPowers.Contains(POWER_TYPE.SYNERGY))
            {
                // Synergy doubles per extra worker: 3 workers give 2^2 = 4.
                AppendInfoLine(NumberFormatting.MegaFormat(Mathf.Pow(2, CookieWorkers.Count - 1), true), "(Synergy)");
            }

            if (pc.SugarRushBenefitMultiplier > 1)
            {
                AppendInfoLine(NumberFormatting.MegaFormat(pc.SugarRushBenefitMultiplier, true), "(Sugar Rush)");
            }

            if (pc.HotMinuteBenefitMultiplier > 1)
            {
                AppendInfoLine(NumberFormatting.MegaFormat(pc.HotMinuteBenefitMultiplier, true), "(Hot Minute)");
            }
        }

        ScreenInfoLabel.text = sb.ToString();

        base.SetScreenInfoLabel();
	}

	private void SetCreatureStatus(UISprite ct, List<Creature> list)
	{
		if (list.Count == 0)
		{
			ct.color = Constants.MID_GREY_TINT;
			ct.GetComponent<TweenPosition>().enabled = false;
		}
		else
		{
			ct.color = Color.white;
			ct.GetComponent<TweenPosition>().enabled = true;
		}
	}
    
	/// <summary>
	/// Returns early while g is null, for example before a game state exists.
	/// </summary>
	public void UpdateProductionNumbers() {
         if (g == null) {
            return;
        }

        PowersController pc = Singleton<PowersController>.Instance;

        //Task Masters Benefit
        bool isTaskMastersUnlocked = g.UnlockedPowers.Contains(POWER_TYPE.TASKMASTERS);

        // The TASKMASTERS data is looked up even when the power is locked; its value is used only
        // when the power is unlocked.
        float taskMastersBenefit = Singleton<DataController>.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.TASKMASTERS).AdjustedBenefit();

        BaseCookiesPerSecond = 0;
        sumOfCookieWorkerStats = 0;
        CookieTaskMastersBenefit = 1f;

        for (int i = 0; i < CookieWorkers.Count; i++)
        {
            Creature creature = CookieWorkers[i];

            // agility
            sumOfCookieWorkerStats += creature.Stats.Find(j => j.StatType == STAT_TYPE.AGILITY).Value;

            // if unlocked apply task master multiplier
            if (isTaskMastersUnlocked)
            {
                CookieTaskMastersBenefit += (int)creature.Level * (taskMastersBenefit / 100f);
            }
        }

        // For example, total agility 50 gives a base of 5 cookies per second.
        BaseCookiesPerSecond = sumOfCookieWorkerStats * 0.1f; // 10%

        // Continuing the example: research ×2 and factories ×3 with every other factor at 1 give
        // 30/s. In ANOTHER_LEVEL the result is halved to 15/s. With no workers, the sum is 0, so
        // the result is 0 even though Synergy would be 2^-1.
        TotalCookiesPerSecond = BaseCookiesPerSecond * g.ResearchCookieProductionMultiplier * pc.SugarRushBenefitMultiplier * pc.HotMinuteBenefitMultiplier * g.CookieFactoryMultiplier * Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED] * CookieTaskMastersBenefit * (g.UnlockedPowers.Contains(POWER_TYPE.SYNERGY) ? Mathf.Pow(2, CookieWorkers.Count - 1) : 1f) * (g.CurrentWorld == WORLD_TYPE.ANOTHER_LEVEL ? 0.5f: 1f) * CookieUpgradeController.ProductionUpgradeController.Benefit;

        if (TotalCookiesPerSecond != previousTotalCookiesPerSecond)
        {
            previousTotalCookiesPerSecond = TotalCookiesPerSecond;
            Singleton<GlobalUIController>.Instance.UpdateNodeDetailsInfoForRole(ScreenCreatureRole);
            sb.Length = 0;
            sb.Append(NumberFormatting.MegaFormat(TotalCookiesPerSecond));
            sb.Append("/s");
            CookiesProductionLabel.text = sb.ToString();
            UpdateScreenInfoLabel();
        }

        // Runs ProcessTime with zero time, so the status and timer labels reflect the new rate
        // immediately.
        ProcessTime(0f, false, false);
    }

    public void OpenTradePanel() {
        TradePanelController panel = Singleton<GlobalUIController>.Instance.TradePanelControllerPrefab.GetPooledInstance<TradePanelController>(Singleton<GlobalUIController>.Instance.ScreenUI);
        panel.InitInMode(TRADE_MODE.GENERAL_STORE);
    }

    public void OpenCasinoPanel() {
        CasinoPanelControllerPrefab.GetPooledInstance<CasinoPanelController>(Singleton<GlobalUIController>.Instance.ScreenUI);
    }

    public override void SetCurrentHoveredNode(Transform hovered) {
		// Outside the production screen, or for any other node, the hovered role is left
		// unchanged.
		if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.PRODUCTION_SCREEN && hovered == BakeNode) {
			Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.COOKIE_PRODUCTION;
		} 
	}

	/// <summary>
	/// Checks run in this order: Inspire unlocked, energy above 1, production above zero, then the
	/// cooldown. Energy of exactly 1 counts as out of energy, and clicks within the 0.1 s cooldown
	/// are ignored silently.
	/// </summary>
	public void CookieFactoryClicked() {
		if (g.InspireBenefit == 0) {
			// not unlocked
			Notification notification = new Notification("[FF4444]Unlock the Inspire Research to enable!", "boxing glove", SFX_TYPE.ERROR);
			Singleton<NotificationController>.Instance.SpawnNotification(notification);
			return;
		}

		// Make sure we have the energy to bake
		if ((float)g.Energy > 1f) {

			// Make sure we have some proper cookie bakers active
			if (TotalCookiesPerSecond > 0) {

				if (timeSinceClicked > 0.1f) {
					timeSinceClicked = 0f;
					float negAmount = -1f;
					// The click label shrinks from 120 to 60 while unassigned derps are shown.
					float clickLabelSizeScale = Singleton<GlobalUIController>.Instance.UnassignedDerpsShown ? 0.5f : 1f;

					g.UpdateEnergy(negAmount);

					Singleton<DataController>.Instance.CurrentGameState.IncrementPlayerStat(PLAYER_STAT_TYPE.COOKIE_FACTORY_CLICKS, 1f);

					AudioController.PlayHitSFX();

					// candy first?
					if (UnityEngine.Random.value <= candySpawnChance) {
						CandySpawnController controller = Singleton<GlobalUIController>.Instance.CandySpawnControllerPrefab.GetPooledInstance<CandySpawnController>(Singleton<GlobalUIController>.Instance.ScreenUI);						
					} else {

						// Pays about one second of production times InspireBenefit, within ±10%:
						// at 30/s with Inspire 10, that is 270 to 330, rounded.
						double clickAmount = System.Math.Round(TotalCookiesPerSecond * UnityEngine.Random.Range(0.9f, 1.1f) * g.InspireBenefit);

						g.UpdateCookies(clickAmount, true, true);
				
						if (!Singleton<GlobalUIController>.Instance.LowAnimationMode) {
							ClickLabel cLabel = Singleton<GlobalUIController>.Instance.ClickLabelPrefab.GetPooledInstance<ClickLabel>(ClickSpawnHolder);
							cLabel.InitLabel(clickAmount, "Awesome Biscuit", (int)(120f * clickLabelSizeScale));
							CookieFactoryTweenScale.ResetToBeginning();
							CookieFactoryTweenScale.PlayForward();
						}
					}

					// The factory pulse plays on every accepted click, including candy rolls.
					if (!Singleton<GlobalUIController>.Instance.LowAnimationMode)
					{
						CookieFactoryTweenScale.ResetToBeginning();
						CookieFactoryTweenScale.PlayForward();
					}
				}

			} else {
				Notification notification = new Notification("[FF4444]No Cookie Workers!", "Awesome Biscuit", SFX_TYPE.ERROR);
				Singleton<NotificationController>.Instance.SpawnNotification(notification);
				return;
			}

		} else {

			Notification notification = new Notification("[FF4444]Out of Energy!", "Blue Bolt", SFX_TYPE.ERROR);
			Singleton<NotificationController>.Instance.SpawnNotification(notification);
		}
	}

	public override void InitActionMenu() {
		List<DerpsActionItem> actions = new List<DerpsActionItem>();
		actions.Add(new DerpsActionItem(ShowUpgradePanel, DERPS_ACTION.UPGRADE));
		actions.Add(new DerpsActionItem(TriggerMassSacrifice, DERPS_ACTION.MASS_SACRIFICE));
		actions.Add(new DerpsActionItem(TriggerMassUnassign, DERPS_ACTION.MASS_UNASSIGN));
		actions.Add(new DerpsActionItem(OpenNodeDetailsPanel, DERPS_ACTION.NODE_DETAILS));
		DerpsActionMenuController.Init(ActionMenuButton.GetComponent<UIWidget>(), actions, GameScreen);
		DerpsActionMenuController.OpenMenu(ActionMenuClosed);
	}
	
	public override void ShowUpgradePanel() {
		base.ShowUpgradePanel();
		// SetPopulationAssignments is passed as the callback, so worker assignments are refreshed
		// after an upgrade.
		UpgradePanelController.InitWithUpgradeDetails(SetPopulationAssignments, ScreenCreatureRole);
	}

	public override void TriggerMassSacrifice() {
		Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(ScreenCreatureRole);
	}

	public override void TriggerMassUnassign() {
		Singleton<PopulationController>.Instance.UnassignFromRole(ScreenCreatureRole);
	}

	private void ResearchCompleted(ResearchData reward) {
		UpdateProductionNumbers();

		// Research that unlocks Trade shows its button immediately, and Inspire research
		// recomputes the candy chance.
		if (reward.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER && reward.PowerGranted == POWER_TYPE.TRADE) {
			TradeButton.gameObject.SetActive(true);
		} else if (reward.ResearchTypeReward == RESEARCH_REWARD_TYPE.INSPIRE) {
			UpdateCandySpawnChance();
		}
	}
	
	public override void CreatureLevelledUp(Creature c) {
		// Level-ups in the leader, cookie and both NOT_USED roles trigger a recompute; other roles
		// are ignored.
		if (c.Role == CREATURE_ROLE.LEADER || c.Role == CREATURE_ROLE.COOKIE_PRODUCTION || c.Role == CREATURE_ROLE.NOT_USED_2 || c.Role == CREATURE_ROLE.NOT_USED_1) {
			UpdateProductionNumbers();
		}
	}
	
	private void PowerTriggered(POWER_TYPE type) {
		UpdateProductionNumbers();
	}
	
	private void PowerEnded(POWER_TYPE type) {
		UpdateProductionNumbers();
	}

	public override void SpeciesChanged(Species s) {
		base.SpeciesChanged(s);

		if (g == null) {
			return;
		}
		UpdateUI();
	}

	public override void Evolved() {
		base.Evolved();
		ResetProductionForEvolve();
	}

	public void ResetProductionForEvolve() {
		// Cookies are zeroed before the UI and production labels are rebuilt for the new
		// evolution.
		g.Cookies = 0;
		g.UpdateCookies(g.Cookies, true, false);
		
		UpdateUI();
		UpdateProductionUI();
	}

	public override void SpecialTileConquered(WARFARE_CELL_TYPE wct) {
		base.SpecialTileConquered(wct);
		// Only conquered cookie factory tiles change this screen's multipliers, so other tile
		// types skip the recompute.
		if (wct == WARFARE_CELL_TYPE.COOKIE_FACTORY) {
			UpdateProductionNumbers();
		}
	}

	public override void UpdateGlobalPopulationLabel() {
		base.UpdateGlobalPopulationLabel();

		sb.Length = 0;
		// Displays assigned workers over the limit, for example "3/10".
		sb.Append(CookieWorkers.Count);
		sb.Append("/");
		sb.Append((int)g.CookieProductionLimit);

		GlobalPopulationLabel.text = sb.ToString();
	}
}
