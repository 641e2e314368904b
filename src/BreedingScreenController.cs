/*
 * Runs the breeding screen: it shows the king and queen leader cards, a text summary of breeding
 * numbers, population and status labels, and an action menu of breeding commands. It reacts to
 * events from its ScreenController base, such as game state change or load, spawns, role changes,
 * evolutions and species changes, by refreshing labels and cards. Leader cards are pooled
 * instances held in two fields. GameStateChanged returns and clears them, and GameStateLoaded or
 * CreatureRoleChanged build them again through AddLeaderToUI. Breeding numbers come from the
 * population controller, reached through the cached p property, and buttons open pooled panels or
 * call into power and population singletons.
 */
using UnityEngine;
using I2;
using System.Collections.Generic;

public class BreedingScreenController : ScreenController {

    #region Fields

    public MutationsPanelController MutationsPanelControllerPrefab;
    public EvolutionsPanelController EvolutionsPanelControllerPrefab;
    public EvolveConfirmPanelController EvolveConfirmPanelControllerPrefab;
    public RADsPanelController RADsPanelControllerPrefab;

    public GameObject MaleLeaderUIParent;
    public GameObject FemaleLeaderUIParent;
    public LeaderCreatureCardController LeaderCreatureCardPrefab;
    public LeaderCreatureCardController KingCreatureCardController;
    public LeaderCreatureCardController QueenCreatureCardController;

    public UILabel SpeciesNameLabel;

    /// <summary>
    /// Backing cache for p. It stays null until p is first read.
    /// </summary>
    private PopulationController _p;

    #endregion Fields

    #region Properties

    /// <summary>
    /// Fetches PopulationController.Instance on first read and reuses it afterward. A null cache is
    /// fetched again on the next read.
    /// </summary>
    private PopulationController p {
        get {
            if (_p == null) {
                _p = PopulationController.Instance;
            }
            return _p;
        }
    }

    #endregion Properties

    #region Singleton

    private static BreedingScreenController _instance;
    private static object _lock = new object();

    /// <summary>
    /// Under a lock, returns the cached instance. Otherwise it takes the first one found in the
    /// scene, or builds a new GameObject with this component and keeps it across scene loads.
    /// </summary>
    public static BreedingScreenController Instance {
        get {
            lock (_lock) {
                if (_instance == null) {
                    _instance = (BreedingScreenController)FindObjectOfType(typeof(BreedingScreenController));

                    if (_instance == null) {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<BreedingScreenController>();
                        singleton.name = "(singleton) " + typeof(BreedingScreenController).ToString();

                        DontDestroyOnLoad(singleton);
                    }
                }
                return _instance;
            }
        }
    }

    #endregion Singleton

    #region Public

    protected override void Awake() {
        base.Awake();

        // The screen enum value is cast to an index into the global list of area buttons. The
        // status texts set later go to this button.
        AreaButtonController = GlobalUIController.Instance.AreaButtonControllers[(int)GAME_SCREEN.BREEDING_SCREEN];
        MutationProgressRequirementLabel.text = "All Stats Above";
        ScreenRewardProgressBar.GetComponentInChildren<TooltipTool>(true).TooltipText = "Breed higher stats to trigger Evolutions!";
    }

    /// <summary>
    /// Pooled leader cards are released and both fields nulled. GameStateLoaded only adds a card
    /// when its field is null, so without this the new state would keep the previous state's cards.
    /// </summary>
    public override void GameStateChanged(GameState gs) {
        base.GameStateChanged(gs);

        if (KingCreatureCardController != null) {
            KingCreatureCardController.ReturnToPool();
        }
        if (QueenCreatureCardController != null) {
            QueenCreatureCardController.ReturnToPool();
        }

        KingCreatureCardController = QueenCreatureCardController = null;
    }
    
    public override void PostGameLoaded() {
        base.PostGameLoaded();

        this.UpdateScreenInfoLabel();
    }

    /// <summary>
    /// Leader cards are built here only if they are still missing and the population has that
    /// leader. A cleared state with no king, for example, leaves the male slot empty.
    /// </summary>
    public override void GameStateLoaded() {
        base.GameStateLoaded();

        if (KingCreatureCardController == null && p.King != null) {
            this.AddLeaderToUI(p.King);
        }

        if (QueenCreatureCardController == null && p.Queen != null) {
            this.AddLeaderToUI(p.Queen);
        }

        this.AddAllScreenItems();
        this.UpdateGlobalStatusLabel();
    }

    /// <summary>
    /// The base runs first and the requirement is then set from the population's evolution
    /// requirement, so this value is the one that remains.
    /// </summary>
    public override void UpdateScreenRewardRequirement() {
        base.UpdateScreenRewardRequirement();

        this.ScreenRewardRequirement = p.EvolutionRequirement;
    }

    /// <summary>
    /// Progress is assigned before the base call so the base works with the current evolution
    /// progress.
    /// </summary>
    public override void UpdateScreenRewardProgress() {
        this.ScreenRewardProgress = p.EvolutionProgress;
        base.UpdateScreenRewardProgress();
    }

    public override void CreatureSpawned(Creature c) {
        base.CreatureSpawned(c);

        this.UpdateGlobalStatusLabel();
    }

    public override void CreatureSacrificed(Creature c) {
        base.CreatureSpawned(c);

        this.UpdateGlobalStatusLabel();
    }

    public override void SpeciesChanged(Species s) {
        base.SpeciesChanged(s);

        UpdateScreenInfoLabel();

        // Species ID 35 hides the reward progress bar. Other species leave its visibility
        // unchanged.
        if (s.SpeciesID == 35) {
            ScreenRewardProgressBar.gameObject.SetActive(false);
        }
    }

    public override void CreatureUnassigned(Creature c) {
        base.CreatureUnassigned(c);

        this.UpdateGlobalStatusLabel();
    }

    public override void Evolved() {
        base.Evolved();

        UpdateForEvolution();
    }

    /// <summary>
    /// Rebuilds the screen items and info text, then tells both leader cards about the evolution.
    /// It dereferences both card fields directly.
    /// </summary>
    public void UpdateForEvolution() {
        this.AddAllScreenItems();
        this.UpdateScreenInfoLabel();

        KingCreatureCardController.Evolved();
        QueenCreatureCardController.Evolved();
    }

    /// <summary>
    /// Existing leader cards get their stat grids laid out again when the screen is shown.
    /// </summary>
    public override void ShowScreenController() {
        base.ShowScreenController();

        if (KingCreatureCardController != null) {
            KingCreatureCardController.StatItemGrid.Reposition();
        }

        if (QueenCreatureCardController != null) {
            QueenCreatureCardController.StatItemGrid.Reposition();
        }
    }

    /// <summary>
    /// An open upgrade panel is animated closed when the screen hides.
    /// </summary>
    public override void HideScreenController() {
        base.HideScreenController();

        if (this.UpgradePanelController != null) {
            this.UpgradePanelController.AnimateClosed();
        }
    }

    public override void SetupNodeDetailsController() {
        NodeDetailsController nd = GlobalUIController.Instance.CurrentNodeDetailsController;
        CREATURE_ROLE role = ScreenCreatureRole;
        // Node details list the stats as agility, intelligence, strength, vitality. The leader
        // cards below use strength, agility, intelligence, vitality.
        List<STAT_TYPE> descStats = new List<STAT_TYPE> { STAT_TYPE.AGILITY, STAT_TYPE.INTELLIGENCE, STAT_TYPE.STRENGTH, STAT_TYPE.VITALITY };

        nd.InitWithNodeDetails(role, descStats);
    }

    /// <summary>
    /// Only a change into the LEADER role builds a card. The status label is refreshed for every
    /// role change.
    /// </summary>
    public override void CreatureRoleChanged(Creature c) {
        if (c.Role == CREATURE_ROLE.LEADER) {
            this.AddLeaderToUI(c);
        }

        this.UpdateGlobalStatusLabel();
    }

    /// <summary>
    /// Sex picks both the parent object and the field the card is stored in. A male leader goes
    /// under MaleLeaderUIParent and becomes KingCreatureCardController, and any other sex becomes
    /// the queen. The card is taken from the pool, not instantiated fresh.
    /// </summary>
    public void AddLeaderToUI(Creature leader) {
        GameObject parent = leader.Sex == SEX.MALE ? MaleLeaderUIParent : FemaleLeaderUIParent;
        LeaderCreatureCardController leaderController = LeaderCreatureCardPrefab.GetPooledInstance<LeaderCreatureCardController>(parent.transform);
        leaderController.InitWithCreature(leader, CREATURE_CARD_CONTEXT.BREEDING_SCREEN, new List<STAT_TYPE> { STAT_TYPE.STRENGTH, STAT_TYPE.AGILITY, STAT_TYPE.INTELLIGENCE, STAT_TYPE.VITALITY });

        if (leader.Sex == SEX.MALE) {
            KingCreatureCardController = leaderController;
        } else {
            QueenCreatureCardController = leaderController;
        }
    }

    public void PopulationSizeChanged() {
        // If the upgrade panel is open, it is re-initialised so it shows the new limit.
        if (this.UpgradePanelController != null) {
            this.ShowUpgradePanel();
        }

        // The population limit is truncated to int before the secret achievement check.
        Singleton<AchievementsController>.Instance.CheckSecretAchievement(ACHIEVEMENT_TYPE.TWELFTH_MAN, (int)g.PopulationLimit);

        var evolutions = g.GetPlayerStat(PLAYER_STAT_TYPE.EVOLUTIONS);
        // The offline explanation is offered once the limit reaches 8, unless TIME_WARP is already
        // in DialogsFinished.
        if ((int)g.PopulationLimit >= 8 && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.TIME_WARP)) {
            Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.EXPLAIN_OFFLINE);
        }

        // Backstop dialog. It is offered when the limit is at least 10, no evolution has been
        // earned yet, and the population's max stat is below 20. For example, limit 10, zero
        // evolutions and max stat 15 spawns it, but a max stat of 20 does not.
        if ((int)g.PopulationLimit >= 10 && evolutions.StatValue == 0 && p.MaxPopulationStat < 20) {
            Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.BACKSTOP_FAILED_TO_UNDERSTAND_STATS);
        }

        this.UpdateGlobalPopulationLabel();
    }

    /// <summary>
    /// Flips the reaper power. The second argument passed to EnableReaper is true in both branches.
    /// </summary>
    public void ReaperButtonToggled() {
        if (!Singleton<PowersController>.Instance.ReaperEnabled) {
            Singleton<PowersController>.Instance.EnableReaper(true, true);
        } else {
            Singleton<PowersController>.Instance.EnableReaper(false, true);
        }
    }

    /// <summary>
    /// Cycles the angel mode OFF to ON to STRICT and back to OFF. Any other mode value is left
    /// untouched.
    /// </summary>
    public void AngelButtonToggled() {
        switch (Singleton<PowersController>.Instance.AngelMode) {
            case ANGEL_MODE.OFF:
                Singleton<PowersController>.Instance.EnableAngel(ANGEL_MODE.ON, true);
                break;
            case ANGEL_MODE.ON:
                Singleton<PowersController>.Instance.EnableAngel(ANGEL_MODE.STRICT, true);
                break;
            case ANGEL_MODE.STRICT:
                Singleton<PowersController>.Instance.EnableAngel(ANGEL_MODE.OFF, true);
                break;
        }
    }

    /// <summary>
    /// The new flag is stored as player pref 1 or 0 under USER_PREF_AUTO_SACRIFICE_ON_REPLACE. A
    /// notification then shows "Auto Sacrifice On" or "Off".
    /// </summary>
    public void ToggleAutoSacrifice() {
        p.AutoSacrificeOnReplace = !p.AutoSacrificeOnReplace;

        g.SetIntPlayerPref("USER_PREF_AUTO_SACRIFICE_ON_REPLACE", p.AutoSacrificeOnReplace ? 1 : 0);
        Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Auto Sacrifice " + (p.AutoSacrificeOnReplace ? "On" : "Off"), "auto-sacrifice", SFX_TYPE.NONE, false));
    }

    /// <summary>
    /// While the PRODUCTION_INTRO dialog sequence is running, the panel is refused with a try-again
    /// notification. Otherwise a pooled mutations panel is placed on the global overlay.
    /// </summary>
    public void MutationsButtonPressed() {
        if (Singleton<TutorialController>.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.PRODUCTION_INTRO) {
            Singleton<NotificationController>.Instance.SpawnTryAgainLaterNotification();
        } else {
            MutationsPanelControllerPrefab.GetPooledInstance<MutationsPanelController>(GlobalUIController.Instance.GlobalOverlayUI);
        }
    }

    /// <summary>
    /// Same gate as mutations, but blocked during BREEDING_INTRO.
    /// </summary>
    public void EvolutionsButtonPressed() {
        if (Singleton<TutorialController>.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.BREEDING_INTRO) {
            Singleton<NotificationController>.Instance.SpawnTryAgainLaterNotification();
        } else {
            EvolutionsPanelControllerPrefab.GetPooledInstance<EvolutionsPanelController>(GlobalUIController.Instance.GlobalOverlayUI);
        }
    }

    public void RADsButtonPressed() {
        RADsPanelControllerPrefab.GetPooledInstance<RADsPanelController>(GlobalUIController.Instance.GlobalOverlayUI);
    }
    
    /// <summary>
    /// Builds three lines in NGUI colour markup, where [RRGGBB] starts a colour and [-] ends it.
    /// The lines are breed time, stat range shown negative to plus positive, and stat gain per
    /// level. A fourth multiplier line is added only when the multiplier exceeds 1. The species
    /// name label is set last.
    /// </summary>
    public override void UpdateScreenInfoLabel() {
        // Setting Length to 0 empties the shared builder so earlier text is not carried into this
        // label.
        sb.Length = 0;
        sb.Append("Breed Speed: ");
        // Breeding time is cast to float and formatted as a time string.
        sb.Append("[00FF00]"); sb.Append(SBUtils.FormatSecondsAsTimeString((float)p.CurrentBreedingTime)); sb.Append("[-]"); sb.Append("\n");
        sb.Append("Stat Range: "); sb.Append("[FF4444]"); sb.Append(NumberFormatting.MegaFormat(p.NegativeStatBeedingRange, true)); sb.Append("[-]"); sb.Append(" to "); sb.Append("[00FF00]"); sb.Append("+"); sb.Append(NumberFormatting.MegaFormat(p.PositiveStatBeedingRange, true)); sb.Append("[-]"); sb.Append("\n");
        sb.Append("+Stats on Level Up: "); sb.Append("[00FF00]"); sb.Append("+"); sb.Append(NumberFormatting.MegaFormat(p.StatGainOnLevelUp, true)); sb.Append("[-]");
        if (p.SpeciesStatMultiplier > 1f) {
            sb.Append("\n");
            sb.Append("Stat Multiplier: ");
            sb.Append("[00FF00]"); sb.Append(NumberFormatting.MegaFormat(PopulationController.Instance.SpeciesStatMultiplier, true)); sb.Append("x");
        }

        ScreenInfoLabel.text = sb.ToString();

        // The base call comes after ScreenInfoLabel.text is assigned, so it works with the freshly
        // built text.
        base.SetScreenInfoLabel();

        SpeciesNameLabel.text = PopulationController.Instance.CurrentSpecies.SpeciesName;
    }

    /// <summary>
    /// Reuses a SortSelectController already in the scene. If there is none, a pooled one is placed
    /// on the current screen's overlay. Either way, SetSortModes(true) is applied to it.
    /// </summary>
    public void SortMethodButtonPressed() {
        var sortSelectController = FindObjectOfType<SortSelectController>();

        if (sortSelectController == null) {
            sortSelectController = GlobalUIController.Instance.SortSelectControllerPrefab.GetPooledInstance<SortSelectController>(GlobalUIController.Instance.CurrentScreenController.ScreenUIOverlay);
        }

        sortSelectController.SetSortModes(true);
    }

    /// <summary>
    /// Five actions are always listed. Angel and reaper toggles are added only for unlocked powers,
    /// and the RADs panel only when earned RAD points truncate to more than zero. The menu is then
    /// initialised on the action button sprite and opened.
    /// </summary>
    public override void InitActionMenu() {
        List<DerpsActionItem> actionItems = new List<DerpsActionItem>();
        actionItems.Add(new DerpsActionItem(ToggleAutoSacrifice, DERPS_ACTION.AUTO_SACRIFICE_LEADERS));
        actionItems.Add(new DerpsActionItem(TriggerMassUnassignedSacrifice, DERPS_ACTION.MASS_SACRIFICE));        
        actionItems.Add(new DerpsActionItem(SortMethodButtonPressed, DERPS_ACTION.SORT));
        actionItems.Add(new DerpsActionItem(MutationsButtonPressed, DERPS_ACTION.MUTATIONS));
        actionItems.Add(new DerpsActionItem(EvolutionsButtonPressed, DERPS_ACTION.EVOLUTIONS));

        if (g.UnlockedPowers.Contains(POWER_TYPE.ANGEL)) {
            actionItems.Add(new DerpsActionItem(AngelButtonToggled, DERPS_ACTION.ANGEL_TOGGLE));
        }

        if (g.UnlockedPowers.Contains(POWER_TYPE.REAPER)) {
            actionItems.Add(new DerpsActionItem(ReaperButtonToggled, DERPS_ACTION.REAPER_TOGGLE));
        }

        if ((int)g.EarnedRADPoints > 0) {
            actionItems.Add(new DerpsActionItem(RADsButtonPressed, DERPS_ACTION.RADS));
        }

        DerpsActionMenuController.Init(ActionMenuButton.GetComponent<UISprite>(), actionItems, GameScreen);
        DerpsActionMenuController.OpenMenu(ActionMenuClosed);
    }

    /// <summary>
    /// Sacrifices only creatures in the UNASSIGNED role. This is the MASS_SACRIFICE menu action.
    /// </summary>
    public void TriggerMassUnassignedSacrifice() {
        p.SacrificeAllCreaturesInRole(CREATURE_ROLE.UNASSIGNED);
    }

    public override void ShowUpgradePanel() {
        base.ShowUpgradePanel();

        this.UpgradePanelController.InitWithUpgradeDetails(PopulationSizeChanged, CREATURE_ROLE.UNASSIGNED);
    }

    /// <summary>
    /// Sacrifices production, soldier and research creatures. Unassigned creatures and leaders are
    /// not in this list.
    /// </summary>
    public override void TriggerMassSacrifice() {
        Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(CREATURE_ROLE.COOKIE_PRODUCTION);
        Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(CREATURE_ROLE.SOLDIER);
        Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(CREATURE_ROLE.RESEARCH);
    }
    
    /// <summary>
    /// Moves production, soldier and research creatures out of their roles.
    /// </summary>
    public override void TriggerMassUnassign() {
        Singleton<PopulationController>.Instance.UnassignFromRole(CREATURE_ROLE.COOKIE_PRODUCTION);
        Singleton<PopulationController>.Instance.UnassignFromRole(CREATURE_ROLE.SOLDIER);
        Singleton<PopulationController>.Instance.UnassignFromRole(CREATURE_ROLE.RESEARCH);
    }

    /// <summary>
    /// Chooses the area button status. Below the limit it shows "Breeding ...". At or above the
    /// limit it shows "No Breeding Room!", with the flag true, when no creature is unassigned, and
    /// "Population Limit!" otherwise. For example, 12 of 12 with every creature in a role gives "No
    /// Breeding Room!".
    /// </summary>
    public override void UpdateGlobalStatusLabel() {
        if (g.Creatures.Count < (int)g.PopulationLimit) {
            AreaButtonController.SetStatusText("Breeding ...", false);
        } else {
            if (g.Creatures.Find(c => c.Role == CREATURE_ROLE.UNASSIGNED) == null) {
                AreaButtonController.SetStatusText("No Breeding Room!", true);
            } else {
                AreaButtonController.SetStatusText("Population Limit!", false);
            }
        }
    }

    public override void UpdateGlobalPopulationLabel() {
        base.UpdateGlobalPopulationLabel();

        sb.Length = 0;
        // Written as count slash truncated limit, for example "7/10".
        sb.Append(g.Creatures.Count); sb.Append("/"); sb.Append((int)g.PopulationLimit);

        GlobalPopulationLabel.text = sb.ToString();
    }

    /// <summary>
    /// Only forwards to the base implementation.
    /// </summary>
    public override void UpdateGlobalProgressUI(string text, float progressBarValue) {
        base.UpdateGlobalProgressUI(text, progressBarValue);
    }

    #endregion Public
}
