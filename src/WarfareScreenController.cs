/*
 * Runs the warfare screen: it keeps the soldier army list and its HP and power totals, the army
 * state shown on the area button, the hex map level, the automatic "General" actions, raid timers,
 * conquered-building screen items, the Dinner Bell and map resets. ProcessTime is the per-tick
 * driver: it advances the General timer, scouting, the open battle panel and raid countdowns. A
 * battle runs from OpenBattleScreen, which creates a pooled battle panel, to BattleCompleted,
 * which clears it and recomputes the army state; a non-null BattlePanelController means a battle
 * is in progress. UpdateUI must rebuild PlayerArmy before the HP and power sums and the army state
 * that are derived from it. ResetState rebuilds the map and every widget, and the load, evolve and
 * reset paths all go through it.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq;

/// <summary>
/// Screen controller for the warfare screen, reached through the Instance singleton by other code
/// and by its own popup callbacks.
/// </summary>
public class WarfareScreenController : ScreenController
{
	/// <summary>
	/// Pooled battle panel used when the fight should be animated on screen (see OpenBattleScreen).
	/// </summary>
	public BattlePanelController							BattlePanelPrefab;					// access to the battle panel prefab ..
	/// <summary>
	/// Pooled battle panel used when the animation is skipped or Time Warp is running.
	/// </summary>
	public BattlePanelController							HiddenBattlePanelPrefab;			// access to the hidden battle panel prefab ..
	public RaidPanelController								RaidPanelPrefab;					// access to the raid panel prefab ..

	/// <summary>
	/// Every creature whose role is SOLDIER, rebuilt by SetPopulationAssignments; the HP, power and
	/// scouting-time values are all computed from this list.
	/// </summary>
	public List<Creature>									PlayerArmy  						= new List<Creature>();
	
	/// <summary>
	/// Changed through SwitchArmyState, except in BattleCompleted, which sets UNKNOWN directly so
	/// that UpdateCurrentArmyState does not skip its recalculation.
	/// </summary>
	public ARMY_STATE										ArmyState  							= ARMY_STATE.NO_ARMY;
	
	public UIButton											RaidsButton;
	public UILabel											RaidStatusLabel;
	public UILabel											RaidNotificationLabel;
	
	public WarfareBuildingsItemController					WarfareBuildingItemPrefab;
	
	public WarfareHexGridController							WarfareHexGridController;
	
	/// <summary>
	/// Non-null while a battle is running; OpenBattleScreen, TryToTriggerAutoBattle and ProcessTime
	/// treat it as the "battle in progress" flag, and BattleCompleted sets it back to null.
	/// </summary>
	public BattlePanelController							BattlePanelController;
	/// <summary>
	/// Last raid panel opened by RaidsButtonPressed; while it is set, ProcessTime asks it to update
	/// as raids tick down.
	/// </summary>
	public RaidPanelController								RaidPanelController;
	
	/// <summary>
	/// Cell the army is currently scouting or fighting over; it is cleared when a battle completes,
	/// a map is (re)initialised, or the army empties while scouting.
	/// </summary>
	public WarfareCellController							CurrentWarfareCellController;
	
	/// <summary>
	/// Sums of MaxHP and CurrentHP over PlayerArmy, rebuilt by SetMaxAndCurrentHP.
	/// </summary>
	[NonSerialized] 											public double PlayerArmyMaxHP			= 0;
	[NonSerialized] 											public double PlayerArmyCurrentHP		= 0;
	/// <summary>
	/// Sum of AttackPower over PlayerArmy, rebuilt by SetArmyAttackPower.
	/// </summary>
	[NonSerialized] 											public double PlayerArmyPower			= 0;

	/// <summary>
	/// Seconds between automatic General attacks, set by UpdateGeneralAutoActionTime as 60 minus 6
	/// per TundaUnlockLevel.
	/// </summary>
	public float											GeneralAutoActionTime					= 0;
	/// <summary>
	/// Seconds since the General last attacked or advanced the map; ProcessTime adds to it and
	/// TryToTriggerAutoBattle sets it to zero after acting.
	/// </summary>
	public float											TimeSinceGeneralAction;
	/// <summary>
	/// When on, CheckDinnerBellSummon drafts unassigned creatures into the army; it is only kept on
	/// while the Dinner Bell artifact is activated.
	/// </summary>
	public bool 											DinnerBellEnabled						= false;

	public UILabel											CurrentMapLevelLabel;
	public UILabel											GeneralAutoActionTimerLabel;
	public UILabel 											BuildingMaterialsCountLabel;
	
	public UISprite											GeneralToggleButtonSprite;
	public UISprite 										DinnerBellButtonSprite;

	public UIButton											MapLevelButton;
	public UIButton											GeneralToggleButton;
	public UIButton											BuildingMaterialsButton;
	public UIButton 										DinnerBellToggleButton;
	public UIButton											MapResetButton;

	public TweenScale										MapLevelButtonTweenScale;

	/// <summary>
	/// ActiveRaids counts the raid items; AllowedRaids is derived from activated artifacts in
	/// UpdateRaidsState.
	/// </summary>
	public int												ActiveRaids, AllowedRaids;

	/// <summary>
	/// Listeners told about each conquered building tile (armory, cookie factory, university, candy
	/// mill); other tile types don't reach them.
	/// </summary>
	public List<Action<WARFARE_CELL_TYPE>>					OnSpecialTileConquered 					= new List<Action<WARFARE_CELL_TYPE>>();

	public bool 											AutoBattleActionAllowed 				= true;				// turned off when the player is manually playing the game ..
	/// <summary>
	/// Picked per battle in OpenBattleScreen to choose between the visible and the hidden panel
	/// prefab.
	/// </summary>
	public bool												ShowBattlePanelOnScreen 				= false;

	/// <summary>
	/// Strength and Vitality totals used only to build the screen info breakdown.
	/// </summary>
	private double											sumOfArmyStrengthStats					= 0;
	private double											sumOfArmyVitalityStats					= 0;

	/// <summary>
	/// Upper limit on AllowedRaids however many artifacts are activated.
	/// </summary>
	private int 										 	kMaxRaids 								= 5;

	private static WarfareScreenController _instance;

	/// <summary>
	/// Lazily resolves the controller: it uses the scene instance found the first time, or else
	/// builds a new GameObject with this component and keeps it across scene loads. The lock
	/// serialises that first lookup.
	/// </summary>
	public static	WarfareScreenController Instance {
		get {
			lock (_lock) {
				if (_instance == null) {
					// If _instance hasn't been set yet, we grab it from the scene!
					// This will only happen the first time this reference is used.
					_instance = (WarfareScreenController)FindObjectOfType (typeof(WarfareScreenController));
					if (_instance == null) {
						GameObject singleton = new GameObject ();
						_instance = singleton.AddComponent<WarfareScreenController> ();
						singleton.name = "(singleton) " + typeof(WarfareScreenController).ToString ();
						DontDestroyOnLoad (singleton);
					}
				}
				return _instance;
			}
		}
	}

	#region INHERITANCE

	/// <summary>
	/// Subscribes to HP, research and power events from other controllers and binds the warfare
	/// area button, then sets the fixed reward and raid tooltip texts.
	/// </summary>
	protected	override 	void				Awake									()
	{
		base.Awake ();
		Singleton<PopulationController>.Instance.OnCreatureHPChanged			.Add (CreatureHPChanged);
		ResearchScreenController.Instance.OnResearchComplete					.Add (ResearchComplete);
		Singleton<PowersController>.Instance.OnPowerTriggered					.Add (PowerTriggered);
		Singleton<PowersController>.Instance.OnPowerEnded						.Add (PowerEnded);

		// The area button array is indexed by the GAME_SCREEN value, so this picks the warfare
		// screen's button.
		AreaButtonController													= Singleton<GlobalUIController>.Instance.AreaButtonControllers[(int)GAME_SCREEN.WARFARE_SCREEN];

		MutationProgressRequirementLabel.text									= "Map Conquered";
		ScreenRewardProgressBar.GetComponentInChildren<TooltipTool>(true).TooltipText = "Conquer more maps to earn Mutation Points.";
		RaidsButton.GetComponent<TooltipTool>().TooltipText						= "[00FF00]Raids![-] Take the fight even further into enemy terrritory with sneak attacks!";
	}

	/// <summary>
	/// One more map than the mutation points already earned is needed for the next reward, e.g.
	/// with 2 points earned the requirement becomes 3 maps conquered.
	/// </summary>
	public	override	void				UpdateScreenRewardRequirement			()
	{
		base.UpdateScreenRewardRequirement ();

		ScreenRewardRequirement													= g.WarfareMutationPoints + 1;
	}

	/// <summary>
	/// Progress is the MAPS_CONQUERED player stat; it is set before the base call so the base works
	/// with the current value.
	/// </summary>
	public	override	void				UpdateScreenRewardProgress				()
	{
		ScreenRewardProgress													= g.GetPlayerStat (PLAYER_STAT_TYPE.MAPS_CONQUERED).StatValue;
		base.UpdateScreenRewardProgress ();
	}

	/// <summary>
	/// Incrementing the points first raises the requirement that UpdateScreenRewardRequirement
	/// computes next time.
	/// </summary>
	public	override	void				GrantScreenReward						()
	{
		g.WarfareMutationPoints ++;
		base.GrantScreenReward ();
	}

	public	override	void				ScaleUpdated							(float newScale)
	{
		base.ScaleUpdated (newScale);
		WarfareHexGridController.ResetBackgroundWidget (true);
	}
	
	public	override	void				ShowScreenController					()
	{
		base.ShowScreenController ();
		
		StartCoroutine( WarfareHexGridController._CenterMap() );
		
		if(BattlePanelController != null) {
			BattlePanelController.ShowPanel();
		}

		StartCoroutine(SBUtils._ActionAfterDelay(() => {
			RaidsButton.GetComponent<UISprite>().ResetAndUpdateAnchors();
		},0.01f));
	}

	/// <summary>
	/// Building tiles go through BuildingAdded; an enemy base refreshes the map-conquered progress.
	/// Any other type only marks the UI dirty.
	/// </summary>
	public		void				TileConquered							(WARFARE_CELL_TYPE wct)
	{
		uiDirty															= true;

		if((wct == WARFARE_CELL_TYPE.ARMORY) || (wct == WARFARE_CELL_TYPE.COOKIE_FACTORY) || (wct == WARFARE_CELL_TYPE.UNIVERSITY) || (wct == WARFARE_CELL_TYPE.CANDY_MILL)) {
			BuildingAdded												(wct);
		}
		else if(wct == WARFARE_CELL_TYPE.ENEMY_BASE) {		// check to see if the map is complete - show the mutation bar if it is ..
			UpdateScreenRewardProgress();
		}
	}
	
	/// <summary>
	/// Multipliers are recomputed first, then the screen item and building material UI are
	/// refreshed, then the listeners are called; conquering a candy mill also starts its tutorial
	/// dialog.
	/// </summary>
	public		void				BuildingAdded							(WARFARE_CELL_TYPE wct)
	{
		UpdateWarfareBenefitMultipliers				();
		UpdateScreenItem							(wct);
		UpdateBuildingMaterialUI					();

		for(int i = 0; i < OnSpecialTileConquered.Count; i ++) {
			OnSpecialTileConquered[i].Invoke(wct);
		}

		if (wct == WARFARE_CELL_TYPE.CANDY_MILL) {
			Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.CANDY_MILL_CONQUERED);
		}
	}

	/// <summary>
	/// Each multiplier is (1.1 + IMPROVED_BUILDINGS bonus) raised to the number of that building
	/// conquered, e.g. a bonus of 0 and 3 cookie factories gives 1.1^3 = 1.331; with none conquered
	/// it is 1.
	/// </summary>
	public		void				UpdateWarfareBenefitMultipliers			()
	{
		g.CookieFactoryMultiplier										= Math.Pow ((1.1 + Singleton<PopulationController>.Instance.RADBenefits [RAD_TYPE.IMPROVED_BUILDINGS]), g.CookieFactoriesConquered);
		g.UniversityMultiplier											= Math.Pow ((1.1 + Singleton<PopulationController>.Instance.RADBenefits [RAD_TYPE.IMPROVED_BUILDINGS]), g.UniversitiesConquered);
		g.ArmoryMultiplier												= Math.Pow ((1.1 + Singleton<PopulationController>.Instance.RADBenefits [RAD_TYPE.IMPROVED_BUILDINGS]), g.ArmoriesConquered);
	}

	/// <summary>
	/// Refreshes the first screen item already showing this building type. If there is none and the
	/// warfare screen is visible, it adds a new item and repositions the grid; off screen nothing
	/// is added, and AddAllScreenItems builds the items later.
	/// </summary>
	private		void				UpdateScreenItem						(WARFARE_CELL_TYPE wct)
	{
		WarfareBuildingsItemController[] buildingItems				= FindObjectsOfType<WarfareBuildingsItemController>();
		bool buildingAdded											= false;
		for (int i = 0; i < buildingItems.Length; i ++) {
			WarfareBuildingsItemController wbic									= buildingItems[i];

			if(wbic.warfareCellType == wct) {
				wbic.UpdateBuildingCountAndBenefit();
				buildingAdded													= true;
				break;
			}
		}

		if (!buildingAdded && (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN)) {
			AddScreenReward(wct);
			Singleton<GlobalUIController>.Instance.ScreenItemsGrid.Reposition();
		}
	}

	/// <summary>
	/// Builds one item per building type with at least one conquered, in cookie factory,
	/// university, armory, candy mill order; it does nothing unless the warfare screen is current.
	/// </summary>
	public	override	void			AddAllScreenItems ()
	{
		if (Singleton<GlobalUIController>.Instance.CurrentScreen != GAME_SCREEN.WARFARE_SCREEN)
			return;

		base.AddAllScreenItems ();

		if (g.CookieFactoriesConquered > 0)
			AddScreenReward (WARFARE_CELL_TYPE.COOKIE_FACTORY);
		
		if (g.UniversitiesConquered > 0)
			AddScreenReward (WARFARE_CELL_TYPE.UNIVERSITY);
		
		if (g.ArmoriesConquered > 0)
			AddScreenReward (WARFARE_CELL_TYPE.ARMORY);

		if (g.CandyMillsConquered > 0)
			AddScreenReward (WARFARE_CELL_TYPE.CANDY_MILL);
		
		Singleton<GlobalUIController>.Instance.ScreenItemsGrid.Reposition ();
	}
	
	/// <summary>
	/// Takes a pooled item under the screen items grid, sets it up for the type and registers it in
	/// ScreenItemControllers; the caller repositions the grid.
	/// </summary>
	private	void				AddScreenReward							(WARFARE_CELL_TYPE rewardType)
	{
		WarfareBuildingsItemController wbic								= WarfareBuildingItemPrefab.GetPooledInstance<WarfareBuildingsItemController> (Singleton<GlobalUIController>.Instance.ScreenItemsGrid.transform);
		wbic.InitWithWarfareCellType									(rewardType);
		wbic.gameObject.name											= rewardType.NameForWarfareCellType();

		ScreenItemControllers											.Add (wbic);
	}


	public	override	void				HideScreenController					()
	{
		base.HideScreenController ();
		
		if(BattlePanelController != null) {
			BattlePanelController.HidePanel(false);
		}
	}

	// when time is processed by the game decrement any effects we need to ..
	public	override	void				ProcessTime								(float deltaTime, bool screenUIUpdates, bool globalUIUpdates)
	{
		// The base processing runs even while progress is paused; everything after the pause check
		// stops.
		base.ProcessTime (deltaTime, screenUIUpdates, globalUIUpdates);

		if (Singleton<GameController>.Instance.PauseProgress) {
			return;
		}

		// The General's timer only runs once that power is unlocked. When the timer is past its
		// interval, an auto action is attempted on every tick until a battle or map advance sets
		// it back to zero.
		if (g.UnlockedPowers.Contains (POWER_TYPE.GENERAL)) {
			TimeSinceGeneralAction															+= deltaTime;
			if (TimeSinceGeneralAction > GeneralAutoActionTime) {
				TryToTriggerAutoAction ();
			}
			// Shows the remaining time; a negative value is shown as zero by
			// UpdateGeneralAutoActionTimerLabel.
			UpdateGeneralAutoActionTimerLabel												(GeneralAutoActionTime - TimeSinceGeneralAction);
		}
		
		if((CurrentWarfareCellController != null) && (CurrentWarfareCellController.CellState == WARFARE_CELL_STATE.SCOUTING)) {
			CurrentWarfareCellController.AddScoutingProgress								(deltaTime, screenUIUpdates, globalUIUpdates);
		}

		if(this.BattlePanelController != null) {
			BattlePanelController.ProcessTime												(deltaTime, screenUIUpdates, globalUIUpdates);
		}

		// Raid countdowns only run while raids are allowed and any raid item exists.
		if ((g.ActiveRaidItems.Count > 0) && AllowedRaids > 0) {
			// float.MaxValue marks "no raid still running"; in that case the label keeps whatever
			// UpdateRaidsState set.
			float shortestTimeRemaining													= float.MaxValue;
			foreach (ActiveRaidItem ari in g.ActiveRaidItems) {
				// Finished raids stay at 0 and are skipped, so the completion refresh and
				// notification fire only on the tick that reaches 0. Example: 0.3 s left and a 0.5
				// s tick gives -0.2, clamped to 0.
				if (ari.ActiveTimeRemaining > 0f) {
					ari.ActiveTimeRemaining													-= deltaTime;
					ari.ActiveTimeRemaining													= Mathf.Max (0f, ari.ActiveTimeRemaining);
					if (ari.ActiveTimeRemaining == 0) {
						UpdateRaidsState												();
						Singleton<NotificationController>.Instance.SpawnNotification	(new Notification ("Raid Complete!", "raid", SFX_TYPE.MAGICAL, false));
					} else {
						shortestTimeRemaining											= Mathf.Min (shortestTimeRemaining, ari.ActiveTimeRemaining);
					}
				}
			}
			if (shortestTimeRemaining != float.MaxValue) {
				RaidStatusLabel.text														= shortestTimeRemaining.FormatSecondsAsTimeString ();
			}
			if (this.RaidPanelController != null) {
				this.RaidPanelController.UpdateState									();
			}
		}
	}

	/// <summary>
	/// Cautious (FORGIVING) mode tries to scout before it battles; any other mode tries to battle
	/// first and then scout.
	/// </summary>
	public		void					TryToTriggerAutoAction						()
	{
		if(Singleton<PowersController>.Instance.GeneralMode == GENERAL_TUNDA_MODE.FORGIVING) {
			TryToTriggerAutoScout				();
			TryToTriggerAutoBattle				();
		}
		else {
			TryToTriggerAutoBattle				();
			TryToTriggerAutoScout				();
		}
	}

	/// <summary>
	/// With nextMap false, saved progress is kept and the same map comes back; a fresh random seed
	/// and empty progress are made only when there is no saved progress or when advancing. The
	/// level rises only on an advance.
	/// </summary>
	private		void					InitCurrentOrNextMap						(bool nextMap)
	{
		CurrentWarfareCellController												= null;

		if(g.WarfareProgressItems == null || g.WarfareProgressItems.Count == 0 || nextMap) {
			g.WarfareProgressItems													= new List<WarfareProgressItem>();
			g.WarfareMapSeed														= UnityEngine.Random.Range(0, Int32.MaxValue);
		}

		if (nextMap) {
			g.WarfareMapLevel														+= 1;
		}

		CurrentMapLevelLabel.text													= "Map " + g.WarfareMapLevel;
		WarfareHexGridController.InitBattleMap										();
		WarfareHexGridController.CenteredOnce										= false;

		// A new map always starts with automatic actions allowed again, even if the player had
		// suspended them.
		AutoBattleActionAllowed														= true;				// reset the lock down flag ..

		TryToTriggerAutoAction														();

		// Screen items are rebuilt after the map is set up; AddAllScreenItems does nothing unless
		// the warfare screen is showing.
		AddAllScreenItems															();
	}
	
	/// <summary>
	/// Does nothing until the enemy base is conquered. It re-enables the map button that
	/// MapButtonPressed disables, and it closes any running battle before the map is rebuilt.
	/// </summary>
	public		void					AdvanceMapLevel								()
	{
		if(WarfareHexGridController.EnemyBaseConquered()) {
			MapLevelButton.isEnabled												= true;

			ExitBattlePanelInstantlyIfNeeded										();
			InitCurrentOrNextMap													(true);
			
			UpdateCurrentArmyState													();
			
			WarfareHexGridController.CenteredOnce									= false;
			StartCoroutine( 	WarfareHexGridController._CenterMap() );

			UpdateResetButton														();
		}
	}

	
	
	/// <summary>
	/// Only one battle at a time: the call is ignored while a battle panel exists. The hidden panel
	/// is used when the battle animation is skipped or Time Warp is active and not paused;
	/// otherwise the visible one is used.
	/// </summary>
	public		void					OpenBattleScreen						(List<Creature> enemyArmy, Color hexTileColor, bool playSfx, WARFARE_CELL_TYPE cellType)
	{
		if (this.BattlePanelController == null) {
			SwitchArmyState					(ARMY_STATE.FIGHTING);
			
			AreaButtonController.SetStatusText ("Battle!", false);

			ActivePowerItem api												= g.ActivePowers.Find (i => i.PowerType == POWER_TYPE.TIME_WARP);

			if (Singleton<GlobalUIController>.Instance.SkipBattleAnimation || (api != null && ((float)api.ActiveTimeRemaining > 0f) && (!Singleton<PowersController>.Instance.TimeWarpPaused))) {
				ShowBattlePanelOnScreen													= false;
			}
			else {
				ShowBattlePanelOnScreen													= true;
			}
			
			BattlePanelController = (ShowBattlePanelOnScreen ? BattlePanelPrefab : HiddenBattlePanelPrefab).GetPooledInstance<BattlePanelController>(ScreenUIOverlay);
			BattlePanelController.InitWithSoldiers			(PlayerArmy, enemyArmy, hexTileColor, cellType);

			if (playSfx) {
				AudioController.PlaySelectSFX					();
			}
		}
	}

	/// <summary>
	/// Clears the battle and the target cell, then sets UNKNOWN so UpdateCurrentArmyState
	/// recomputes the state from the current HP totals instead of keeping the battle state.
	/// </summary>
	public		void					BattleCompleted							(bool tryToTriggerAutoActions)
	{
		BattlePanelController												= null;

		CurrentWarfareCellController										= null;

		ArmyState															= ARMY_STATE.UNKNOWN;

		UpdateCurrentArmyState												();

		uiDirty																= true;
		
		// Drafting runs after each battle, so losses can be refilled before the next action.
		CheckDinnerBellSummon												();

		// A damaged army with the Horn of Rejuvenation activated triggers the PATCH_UP power
		// straight away.
		if (ArmyState == ARMY_STATE.RECOVERING) {
			ArtifactItem			hornOfRejuvenation							= g.ArtifactItems.Find(i => i.ArtifactType == ARTIFACT_TYPE.HORN_OF_REJUVENATION);
			if (hornOfRejuvenation == null) {
				Debug.LogWarning("ai horn missing!");
			}
			else if (hornOfRejuvenation.ArtifactState == ARTIFACT_STATE.ACTIVATED) {
				Singleton<PowersController>.Instance.TryToTriggerPower			(Singleton<DataController>.Instance.GameData.Powers.Find(p => p.PowerType == POWER_TYPE.PATCH_UP), false, false);
			}
		}
		
		if(tryToTriggerAutoActions) {
			TryToTriggerAutoAction												();
		}
	}

	/// <summary>
	/// Only runs while the bell is enabled and the army is below SoldierPopulationLimit; it moves
	/// creatures from UNASSIGNED to SOLDIER.
	/// </summary>
	public				void			CheckDinnerBellSummon							()
	{
		if ((PlayerArmy.Count < g.SoldierPopulationLimit) && (DinnerBellEnabled)) {
			Singleton<PopulationController>.Instance.MoveToRoleFromRole					(CREATURE_ROLE.SOLDIER, CREATURE_ROLE.UNASSIGNED, DRAFT_OPTION.DINNER_BELL);
		}
	}

	/// <summary>
	/// The soldier details panel shows Strength, Vitality and Agility, in that order.
	/// </summary>
	public	override	void				SetupNodeDetailsController		()
	{
		NodeDetailsController ndc					= Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController;
		CREATURE_ROLE ncr							= ScreenCreatureRole;

		List<STAT_TYPE>	askedStats					= new List<STAT_TYPE> ();
		askedStats.Add 									(STAT_TYPE.STRENGTH);
		askedStats.Add 									(STAT_TYPE.VITALITY);
		askedStats.Add 									(STAT_TYPE.AGILITY);

		ndc.InitWithNodeDetails						(ncr, askedStats);
	}

	public	override	void				UpdateUI								()
	{
		base.UpdateUI ();

		// Nothing below can be computed before game state exists.
		if (g == null) {
			return;
		}

		// Order matters: the army list is rebuilt first, the power and HP sums read it, and the
		// army state reads those HP sums.
		SetPopulationAssignments();
		SetArmyAttackPower();
		SetMaxAndCurrentHP();

		UpdateCurrentArmyState();
		WarfareHexGridController.UpdateWarfareCellsRelativeToPlayerArmy();

		UpdateScreenInfoLabel();
	}

	/// <summary>
	/// Recomputes both HP totals and the Vitality sum from zero, so calling it again never double
	/// counts.
	/// </summary>
	private		void				SetMaxAndCurrentHP						()
	{
		PlayerArmyMaxHP					= PlayerArmyCurrentHP = 0;
		sumOfArmyVitalityStats			= 0;
		for(int i = 0; i < PlayerArmy.Count; i ++) {
			Creature current			= PlayerArmy[i];
			PlayerArmyMaxHP				+= current.MaxHP;
			PlayerArmyCurrentHP			+= current.CurrentHP;
			sumOfArmyVitalityStats		+= PlayerArmy [i].CurrentStatValue(STAT_TYPE.VITALITY);
		}
	}

	/// <summary>
	/// Recomputes army power and the Strength sum from zero.
	/// </summary>
	private		void				SetArmyAttackPower						()
	{
		PlayerArmyPower					= 0;
		sumOfArmyStrengthStats			= 0;

		for(int i = 0; i < PlayerArmy.Count; i ++) {
			PlayerArmyPower				+= PlayerArmy[i].AttackPower;
			sumOfArmyStrengthStats		+= PlayerArmy [i].CurrentStatValue (STAT_TYPE.STRENGTH);
		}
	}
	
	/// <summary>
	/// Replaces PlayerArmy with a fresh list of all SOLDIER creatures and refreshes the
	/// "count/limit" label.
	/// </summary>
	public		void				SetPopulationAssignments				()
	{
		PlayerArmy						= g.Creatures.FindAll(i => i.Role == CREATURE_ROLE.SOLDIER);
		UpdateGlobalPopulationLabel		();
	}

	/// <summary>
	/// Builds the army breakdown text: power and max HP, each followed by the factors that apply,
	/// then scouting time. Optional factors only appear when they exceed 1, and the label is empty
	/// when there are no soldiers.
	/// </summary>
	public	override	void				SetScreenInfoLabel						()
	{
		sb.Length = 0;

		if (PlayerArmy.Count > 0) {
			sb.Append ("[00FF00]");
			sb.Append (PlayerArmyPower.MegaFormat (true));
			sb.Append ("[-] Power = 1");
			
			sb.Append ("\n* ");
			sb.Append ("[00FF00]");
			sb.Append (sumOfArmyStrengthStats.MegaFormat (true));
			sb.Append ("[-] (" + SBUtils.StatNameForStatType (STAT_TYPE.STRENGTH) + ")");
			
			if (g.ResearchAttackPowerMultiplier > 1d) {
				sb.Append ("\n* ");
				sb.Append ("[00FF00]");
				sb.Append (g.ResearchAttackPowerMultiplier.MegaFormat (true));
				sb.Append ("[-] (Research)");
			}

			sb.Append ("\n");
			sb.Append ("[00FF00]");
			sb.Append (PlayerArmyMaxHP.MegaFormat (true));
			sb.Append ("[-] Max HP = 10");
			
			sb.Append ("\n* ");
			sb.Append ("[00FF00]");
			sb.Append (sumOfArmyVitalityStats.MegaFormat (true));
			sb.Append ("[-] (" + SBUtils.StatNameForStatType (STAT_TYPE.VITALITY) + ")");

			if (g.ResearchHPMultiplier > 1d) {
				sb.Append ("\n* ");
				sb.Append ("[00FF00]");
				sb.Append (g.ResearchHPMultiplier.MegaFormat (true));
				sb.Append ("[-] (Research)");
			}

			if (ProductionScreenController.Instance.CookieUpgradeController.WarfareUpgradeController.Benefit > 1f) {
				sb.Append ("\n\n* ");
				sb.Append ("[00FF00]");
				sb.Append (ProductionScreenController.Instance.CookieUpgradeController.WarfareUpgradeController.Benefit.MegaFormat ());
				sb.Append ("[-] (Slice Nukers)");
			}

			if (g.ArmoryMultiplier > 1d) {
				sb.Append ("\n* ");
				sb.Append ("[00FF00]");
				sb.Append (g.ArmoryMultiplier.MegaFormat ());
				sb.Append ("[-] (Armories)");
			}

			if (g.UnlockedPowers.Contains (POWER_TYPE.SYNERGY)) {
				sb.Append ("\n* ");
				sb.Append ("[00FF00]");
				// Synergy is shown as 2^(soldiers - 1), e.g. 4 soldiers give 8.
				sb.Append (Mathf.Pow (2f, PlayerArmy.Count - 1f).MegaFormat (true));
				sb.Append ("[-] (Synergy)");
			}

			if (Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED] > 1f) {
				sb.Append ("\n* ");
				sb.Append ("[00FF00]");
				sb.Append (Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED].MegaFormat(true));
				sb.Append ("[-] (" + Singleton<DataController>.Instance.GameData.Mutations.Find (i => i.MutationType == MUTATION_TYPE.TALENTED).MutationName + ")");
			}

			if (Singleton<PowersController>.Instance.HotMinuteBenefitMultiplier > 1f) {
				sb.Append ("\n* ");
				sb.Append ("[00FF00]");
				sb.Append (Singleton<PowersController>.Instance.HotMinuteBenefitMultiplier.MegaFormat ());
				sb.Append ("[-] (Hot Minute)");
			}

			sb.Append ("\n\nScouting Time: ");
			sb.Append ("[00FF00]");
			sb.Append (ScoutingTime().FormatSecondsAsTimeString ());
			sb.Append ("[-]");
		}

		ScreenInfoLabel.text							= sb.ToString();
		base.SetScreenInfoLabel							();
	}

	/// <summary>
	/// Base time is 15 s (30 s in the LAVA world), divided by the square root of the army size and
	/// then by the scouting-speed mutation, War Song and Bloodthirsty benefits. Example: 4 soldiers
	/// and all benefits at 1 give 15 / 2 = 7.5 s. SetScreenInfoLabel only calls it with a non-empty
	/// army. A positive debug override is returned as it is.
	/// </summary>
	public				float					ScoutingTime							()
	{
		if (Singleton<DataController>.Instance.debugMode && Singleton<DataController>.Instance.debugScoutingTime > 0) {
			return Singleton<DataController>.Instance.debugScoutingTime;
		}

		float scoutingTime				= ((g.CurrentWorld != WORLD_TYPE.LAVA ? 15f : 30f) / (Mathf.Sqrt (Instance.PlayerArmy.Count))) / (float)Singleton<PopulationController>.Instance.MutationBenefits [MUTATION_TYPE.SCOUTING_SPEED] / Singleton<PowersController>.Instance.WarSongBenefitMultiplier;

		float bloodThirstyBenefit		= g.UnlockedPowers.Contains (POWER_TYPE.BLOODTHIRSTY) ? Singleton<DataController>.Instance.GameData.Powers.Find (p => p.PowerType == POWER_TYPE.BLOODTHIRSTY).Benefit : 1f;
		return scoutingTime / bloodThirstyBenefit;
	}

	/// <summary>
	/// Battle states are owned by the battle itself and left unchanged here. Otherwise the state is
	/// NO_ARMY for an empty army; RECOVERING when more than 0.01 HP is missing; then SCOUTING or
	/// READY_TO_FIGHT. The progress bar shows current/max, e.g. 750/1000 HP fills it to 0.75.
	/// </summary>
	public 		void				UpdateCurrentArmyState					()
	{
		if((ArmyState == ARMY_STATE.FIGHTING) || (ArmyState == ARMY_STATE.LOST_BATTLE) || (ArmyState == ARMY_STATE.WON_BATTLE || (ArmyState == ARMY_STATE.RETREATING) )) {		// battle will chang this itself ..
			return;
		}
		else if(PlayerArmy.Count == 0) {
			SwitchArmyState										(ARMY_STATE.NO_ARMY);

			UpdateGlobalProgressUI								(string.Empty, 0f);
		}
		else {
			if((PlayerArmyMaxHP - PlayerArmyCurrentHP) > 0.01) {
				SwitchArmyState									(ARMY_STATE.RECOVERING);
			}
			else {
				if((CurrentWarfareCellController != null) && (CurrentWarfareCellController.CellState == WARFARE_CELL_STATE.SCOUTING)) {
					SwitchArmyState								(ARMY_STATE.SCOUTING);
				}
				else {
					SwitchArmyState								(ARMY_STATE.READY_TO_FIGHT);
				}
			}
			UpdateGlobalProgressUI								(NumberFormatting.MegaFormat(PlayerArmyCurrentHP) + "/" + NumberFormatting.MegaFormat(PlayerArmyMaxHP) + " HP", (float)(PlayerArmyCurrentHP / PlayerArmyMaxHP));
		}
	}
	
	/// <summary>
	/// Stores the state and updates the area button text. UNKNOWN has no case here, so the text is
	/// left as it was.
	/// </summary>
	public		void					SwitchArmyState (ARMY_STATE state)
	{	
		ArmyState								= state;
		
		switch(ArmyState) {
		case ARMY_STATE.NO_ARMY:
			AreaButtonController.SetStatusText ("No Soldier " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + "!", true);
			
			// Losing the whole army while scouting aborts the scout: the cell becomes scoutable
			// again and is released.
			if((CurrentWarfareCellController != null) && (CurrentWarfareCellController.CellState == WARFARE_CELL_STATE.SCOUTING)) {
				CurrentWarfareCellController.SetState			(WARFARE_CELL_STATE.SCOUTABLE);
				CurrentWarfareCellController					= null;
			}
			break;
		case ARMY_STATE.RECOVERING:
			AreaButtonController.SetStatusText ("Recovering ...", false);
			break;
		case ARMY_STATE.FIGHTING:
			AreaButtonController.SetStatusText ("Battle!", false);
			break;
		case ARMY_STATE.LOST_BATTLE:
			AreaButtonController.SetStatusText ("Battle Lost!", false);
			break;
		case ARMY_STATE.WON_BATTLE:
			AreaButtonController.SetStatusText ("Battle Won!", false);
			break;
		case ARMY_STATE.RETREATING:
			AreaButtonController.SetStatusText ("Retreat!", false);
			break;
		case ARMY_STATE.SCOUTING:
			AreaButtonController.SetStatusText ("Scouting ...", false);
			break;
		case ARMY_STATE.READY_TO_FIGHT:
			AreaButtonController.SetStatusText ("Ready To Fight!", false);
			break;
		case ARMY_STATE.PAUSED:
			AreaButtonController.SetStatusText ("Battle Paused!", false);
			break;
		}
	}

	/// <summary>
	/// Only starts a scout when the General is active, no cell is already engaged, soldiers exist
	/// and automatic actions are allowed.
	/// </summary>
	private		void					TryToTriggerAutoScout						()
	{
		if ((Singleton<PowersController>.Instance.GeneralMode <= GENERAL_TUNDA_MODE.INACTIVE) || (CurrentWarfareCellController != null) || (PlayerArmy.Count == 0) || (!AutoBattleActionAllowed)) {
			return;
		}
				
		WarfareCellController wcc											= WarfareHexGridController.FindScoutableCell();
		
		if(wcc != null) {
			wcc.TriggerCellAction											(false);
		}
	}

	/// <summary>
	/// Attacks only when the General is active, its interval has passed, no battle is running and
	/// automatic actions are allowed.
	/// </summary>
	private		void					TryToTriggerAutoBattle						()
	{
		if ((Singleton<PowersController>.Instance.GeneralMode <= GENERAL_TUNDA_MODE.INACTIVE) || TimeSinceGeneralAction <  GeneralAutoActionTime || BattlePanelController != null || !AutoBattleActionAllowed) {
			return;
		}
		
		// Cautious mode only attacks a fully healed army (READY_TO_FIGHT).
		if(ArmyState != ARMY_STATE.READY_TO_FIGHT) {
			if(Singleton<PowersController>.Instance.GeneralMode == GENERAL_TUNDA_MODE.FORGIVING) {										// cautious - don't auto attack unless HP is good ..
				return;
			}
		}
		
		// Aggressive (STRICT) mode also attacks while RECOVERING, but not while scouting or
		// paused.
		if(ArmyState != ARMY_STATE.READY_TO_FIGHT && ArmyState != ARMY_STATE.RECOVERING) {
			if(Singleton<PowersController>.Instance.GeneralMode == GENERAL_TUNDA_MODE.STRICT) {	
				return;
			}
		}

		// While the soldier or leader details panel is open, the army is shown as paused and no
		// attack happens.
		NodeDetailsController derpInfoController								= Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController;
		if (derpInfoController != null) {
			if ((derpInfoController.NodeCreaturesRole == CREATURE_ROLE.LEADER) || (derpInfoController.NodeCreaturesRole == CREATURE_ROLE.SOLDIER)) {
					SwitchArmyState										(ARMY_STATE.PAUSED);
					return;
			}
		}

		WarfareCellController wcc								= WarfareHexGridController.FindAttackableCell();
		
		// Cautious mode also skips targets with more than half the army's max HP or power, e.g. an
		// army with 1000 max HP will not attack a cell with 600 HP, since 1200 > 1000.
		if((wcc != null) && (Singleton<PowersController>.Instance.GeneralMode == GENERAL_TUNDA_MODE.FORGIVING)) {
			if(((wcc.ArmyHP * 2) > PlayerArmyMaxHP) || ((wcc.ArmyPower * 2) > PlayerArmyPower)) {
				wcc														= null;
			}
		}
		
		if(wcc != null) {
			wcc.TriggerCellAction									(false);
			TimeSinceGeneralAction									= 0;
			if (Singleton<GlobalUIController>.Instance.CurrentScreen != GAME_SCREEN.WARFARE_SCREEN) {
				BattlePanelController.HidePanel						(true);
			}
		}
		else if(WarfareHexGridController.MapComplete() && WarfareHexGridController.FindScoutableCell() == null) {
			Singleton<NotificationController>.Instance.SpawnNotification	(new Notification("Advanced Battle Map!", "Tunda-head", SFX_TYPE.NONE, false));
			AdvanceMapLevel													();
			TimeSinceGeneralAction											= 0;
		}
	}
	
	/// <summary>
	/// Full rebuild used after loading, resets and evolution: it ends any battle, recomputes
	/// multipliers, restores or creates the map, refreshes every warfare widget and restarts the
	/// General timer.
	/// </summary>
	public		void					ResetState									()
	{
		ExitBattlePanelInstantlyIfNeeded										();

		UpdateWarfareBenefitMultipliers											();

		InitCurrentOrNextMap													(false);
		UpdateUI																();
		WarfareHexGridController.CenteredOnce									= false;
		WarfareHexGridController.UpdateWarfareCellsRelativeToPlayerArmy			();
		StartCoroutine( 			WarfareHexGridController._CenterMap() );
		
		TimeSinceGeneralAction													= 0;
		UpdateGeneralAutoActionTime												();
		AutoBattleActionAllowed													= true;				// turned off when the player is manually playing the game ..

		UpdateBuildingMaterialUI												();
		UpdateDinnerBellUI														();
		UpdateResetButton														();
		UpdateMapButtonState													();
		UpdateRaidsState														();

		// artifacts ..
		if (g.ArtifactItems.Find (i => i.ArtifactType == ARTIFACT_TYPE.DINNER_BELL).ArtifactState == ARTIFACT_STATE.ACTIVATED) {
			DinnerBellEnabled													= g.GetIntPlayerPref ("USER_PREF_DINNER_BELL_ENABLED", 1) == 1;
		}
		else {
			DinnerBellEnabled													= false;	
		}
	}

	/// <summary>
	/// Every two activated artifacts allow one raid, up to kMaxRaids, e.g. 5 artifacts allow 2 and
	/// 12 allow 5. The notification dot shows when any raid has finished.
	/// </summary>
	public		void				UpdateRaidsState							()
	{
		ActiveRaids										= g.ActiveRaidItems.Count;
		int activatedArtifacts									= g.ArtifactItems.FindAll (i => i.ArtifactState == ARTIFACT_STATE.ACTIVATED).Count;
		if (activatedArtifacts >= 2) {
			Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.SECOND_ARTIFACT_ACTIVATED);
		}
		AllowedRaids									= Mathf.Min (activatedArtifacts / 2, kMaxRaids);
		RaidNotificationLabel.gameObject.SetActive		(g.ActiveRaidItems.Find (i => i.ActiveTimeRemaining == 0f) != null);
		// Label states: plain "Raids!" when none are allowed; a tinted "No Raids!" when raids are
		// allowed but none are active; "Complete!" when every active raid has finished. While any
		// raid is running, ProcessTime writes the countdown.
		if (AllowedRaids == 0) {
			RaidStatusLabel.text						= "Raids!";
			RaidStatusLabel.GetComponent<TweenColor>().enabled	= false;
			RaidStatusLabel.color						= Color.white;
		}
		else if (ActiveRaids == 0) {
			RaidStatusLabel.text						= "No Raids!";
			RaidStatusLabel.GetComponent<TweenColor>().enabled	= true;
		}
		else {
			if (g.ActiveRaidItems.Find (i => i.ActiveTimeRemaining != 0f) == null) {
				RaidStatusLabel.text									= "Complete!";
				RaidStatusLabel.GetComponent<TweenColor>().enabled			= true;
			}
			else {
				RaidStatusLabel.color									= Color.white;
				RaidStatusLabel.GetComponent<TweenColor>().enabled			= false;
			}
		}
	}


	/// <summary>
	/// Closing the panel right away keeps a battle from outliving a map rebuild.
	/// </summary>
	public		void				ExitBattlePanelInstantlyIfNeeded				()
	{
		if (BattlePanelController != null) {
			BattlePanelController.InstantExit				();
		}
	}

	/// <summary>
	/// Interval is 60 s minus 6 s per unlock level, e.g. level 3 gives 42 s; the General tooltip is
	/// refreshed because it quotes this interval.
	/// </summary>
	public		void				UpdateGeneralAutoActionTime						()
	{
		GeneralAutoActionTime							= 60 - ((int)Singleton<DataController>.Instance.CurrentGameState.TundaUnlockLevel * 6);

		UpdateGeneralTooltip							();
	}

	/// <summary>
	/// Goes back to map 1 with no saved progress, so InitCurrentOrNextMap makes a new seed, and
	/// zeroes MAPS_CONQUERED so the mutation progress starts again.
	/// </summary>
	public		void				ResetMapLevel									()
	{
		g.WarfareMapLevel								= 1;
		g.WarfareProgressItems							= null;
		
		g.SetPlayerStatToValue							(PLAYER_STAT_TYPE.MAPS_CONQUERED, 0);
		
		ResetState();
	}

	public	override	void				SetCurrentHoveredNode							(Transform hovered)
	{
		if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN) {
			Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.SOLDIER;
		}
	}

	/// <summary>
	/// The building materials button appears once any material has been found or some is held.
	/// </summary>
	public		void				UpdateBuildingMaterialUI						()
	{
		GameState gs									= Singleton<DataController>.Instance.CurrentGameState;

		if(gs.GetPlayerStat(PLAYER_STAT_TYPE.BUILDING_MATERIALS_FOUND).StatValue > 0 || gs.BuildingMaterials > 0.0) {
			BuildingMaterialsCountLabel.text			= "" + Singleton<DataController>.Instance.CurrentGameState.BuildingMaterials.MegaFormat(true);
			BuildingMaterialsButton.gameObject.SetActive(true);
		}
		else {
			BuildingMaterialsButton.gameObject.SetActive(false);
		}


		TooltipTool tooltip								= BuildingMaterialsButton.GetComponent<TooltipTool>();
		tooltip.TooltipText								= "[00FF00]" + gs.BuildingMaterials + "[-] building material(s) owned. Create new buildings or break down existing ones!";
	}
	
	public		void				BuildingMaterialsButtonPressed						()
	{
		TradePanelController tpc						= Singleton<GlobalUIController>.Instance.TradePanelControllerPrefab.GetPooledInstance<TradePanelController>(Singleton<GlobalUIController>.Instance.ScreenUI);
		tpc.InitInMode									(TRADE_MODE.BUILDING);
	}

	/// <summary>
	/// Negative remaining time is shown as zero.
	/// </summary>
	public		void				UpdateGeneralAutoActionTimerLabel				(float generalAutoActionTime)
	{
		GeneralAutoActionTimerLabel.text				= Mathf.Max (generalAutoActionTime, 0).FormatSecondsAsTimeString();
	}

	/// <summary>
	/// A pulsing bright-green button means the next map can be taken; otherwise it is darkened and
	/// still. Loot is mentioned only after at least one reset has lowered it below 100%.
	/// </summary>
	public		void				UpdateMapButtonState							()
	{
		TooltipTool tooltip								= MapLevelButton.GetComponent<TooltipTool>();
		string tooltipText								= null;
		
		if(WarfareHexGridController.EnemyBaseConquered()) {
			MapLevelButtonTweenScale.PlayForward		();

			SBUtils.SetDefaultButtonColors				(MapLevelButton, Constants.GREEN_TINT);

			tooltipText									= "Advance to the next map!";
		}
		else {
			MapLevelButtonTweenScale.enabled			= false;
			MapLevelButton.transform.localScale			= Vector3.one;

			SBUtils.SetDefaultButtonColors				(MapLevelButton, Constants.GREEN_TINT.DarkenColor(0.3f));
			
			tooltipText									= "Conquer the enemy base to unlock the next map!";
		}
		
		float lootPercent								= LootPercentage();
		if(lootPercent < 1f) {
			tooltip.TooltipText							= tooltipText + "Current rewards level: [00FF00]" + (lootPercent * 100f).MegaFormat(true) + "%[-].";
		}
		else {
			tooltip.TooltipText							= tooltipText;
		}
	}

	/// <summary>
	/// Automatic actions are suspended and the button disabled while the confirmation popup is
	/// open; AdvanceMapLevel and AdvanceMapCancelled turn them back on.
	/// </summary>
	public		void				MapButtonPressed								()
	{
		if (!WarfareHexGridController.EnemyBaseConquered ()) {
			AudioController.PlayErrorSFX	();
			return;
		}
		Instance.AutoBattleActionAllowed			= false;
		Singleton<NotificationController>.Instance.SpawnPopup			(new Popup ("[FF4444]Advance!", "Advancing to Map " + (Singleton<DataController>.Instance.CurrentGameState.WarfareMapLevel + 1) + " will bring even harder armies to conquer.\n\nOnly advance when you're ready!", AdvanceMapLevel, AdvanceMapCancelled, "Advance"));

		MapLevelButton.isEnabled						= false;
	}

	private		void				AdvanceMapCancelled								()
	{
		Instance.AutoBattleActionAllowed				= true;
		MapLevelButton.isEnabled						= true;
	}

	/// <summary>
	/// Cycles the General mode INACTIVE → FORGIVING → STRICT → INACTIVE, then recalculates the
	/// interval and its tooltip.
	/// </summary>
	public		void				GeneralToggled									()
	{
		if(GeneralAutoActionTime < 1) {
			GeneralAutoActionTime						+= 1;
		}
		
		switch(Singleton<PowersController>.Instance.GeneralMode) {
		case GENERAL_TUNDA_MODE.INACTIVE:
			Singleton<PowersController>.Instance.EnableGeneral(GENERAL_TUNDA_MODE.FORGIVING, true);
			break;
		case GENERAL_TUNDA_MODE.FORGIVING:
			Singleton<PowersController>.Instance.EnableGeneral(GENERAL_TUNDA_MODE.STRICT, true);
			break;
		case GENERAL_TUNDA_MODE.STRICT:
			Singleton<PowersController>.Instance.EnableGeneral(GENERAL_TUNDA_MODE.INACTIVE, true);
			break;
		}

		UpdateGeneralAutoActionTime							();

		AudioController.PlaySelectSFX						();
	}
	
	/// <summary>
	/// The General button is hidden until the power is unlocked; inactive is half transparent,
	/// aggressive is tinted red, and the timer label only shows while active.
	/// </summary>
	public		void				UpdateGeneralButtonUI							()
	{
		if(Singleton<DataController>.Instance.CurrentGameState.UnlockedPowers.Contains(POWER_TYPE.GENERAL)) {
			GeneralToggleButton.gameObject.SetActive		(true);
			switch(Singleton<PowersController>.Instance.GeneralMode) {
			case GENERAL_TUNDA_MODE.INACTIVE:
				GeneralToggleButtonSprite.color							= Color.white;
				GeneralToggleButtonSprite.alpha							= 0.5f;
				GeneralAutoActionTimerLabel.gameObject.SetActive		(false);
				break;
			case GENERAL_TUNDA_MODE.FORGIVING:
				GeneralToggleButtonSprite.color							= Color.white;
				GeneralToggleButtonSprite.alpha							= 1f;
				GeneralAutoActionTimerLabel.gameObject.SetActive		(true);
				break;
			case GENERAL_TUNDA_MODE.STRICT:
				GeneralToggleButtonSprite.color							= Color.red;
				GeneralToggleButtonSprite.alpha							= 1f;
				GeneralAutoActionTimerLabel.gameObject.SetActive		(true);
				break;
			}
		}
		else {
			GeneralToggleButton.gameObject.SetActive		(false);
		}

		UpdateGeneralTooltip								();
	}

	/// <summary>
	/// The reset button is offered only after the FIRST_SLURPY_EARNED dialog and beyond map 1; its
	/// tooltip previews the loot level after one more reset.
	/// </summary>
	public		void				UpdateResetButton								()
	{
		if((Singleton<DataController>.Instance.CurrentGameState.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FIRST_SLURPY_EARNED)) && (Singleton<DataController>.Instance.CurrentGameState.WarfareMapLevel > 1)) {
			MapResetButton.gameObject.SetActive			(true);

			float lootPercent							= LootPercentage(1);
			MapResetButton.GetComponent<TooltipTool>().TooltipText	= "Reset battle map level so you can re-clear the easier ones! Next reset rewards modifier: [00FF00]" + (lootPercent * 100f).MegaFormat(true) + "%[-].";
		}
		else {
			MapResetButton.gameObject.SetActive			(false);
		}
	}

	/// <summary>
	/// Rebuilds the General tooltip for the current mode and also returns the text.
	/// </summary>
	public		string				UpdateGeneralTooltip							()
	{
		TooltipTool tooltip									= GeneralToggleButton.GetComponent<TooltipTool>();
		sb.Length											= 0;

		int generalMode										= Singleton<PowersController>.Instance.GeneralMode;
		switch(generalMode) {
		case GENERAL_TUNDA_MODE.INACTIVE:
			sb.Append("[FF4444]");
			sb.Append("General - Inactive[-]");
			break;
		case GENERAL_TUNDA_MODE.FORGIVING:
			sb.Append("[00FF00]");
			sb.Append("General - Cautious[-]");
			break;
		case GENERAL_TUNDA_MODE.STRICT:
			sb.Append("[00FF00]");
			sb.Append("General - Aggressive[-]");
			break;
		}
		
		sb.Append("\n");

		sb.Append("When active the General will auto scout and every " + WarfareScreenController.Instance.GeneralAutoActionTime.FormatSecondsAsTimeString() + " attack with your current Army. ");
		sb.Append("See the Encyclopedia for explanation of the different modes!");

		sb.Append(SBUtils.HotKeyString("G"));
		
		string tooltipText								= sb.ToString();
		tooltip.TooltipText								= tooltipText;

		return tooltipText;
	}
	
	/// <summary>
	/// The 10% or 20% penalty quoted matches the 0.9 or 0.8 rate used in LootPercentage, depending
	/// on the Cup of Gainz. Confirming is only enabled when the player has enough slurpies for the
	/// cost.
	/// </summary>
	public		void				MapResetButtonPressed							()
	{
		int cost										= SBUtils.ResetCostByPlayerStatType (PLAYER_STAT_TYPE.MAP_RESETS);

		int percentPenalty								= (g.ArtifactItems.Find (i => i.ArtifactType == ARTIFACT_TYPE.CUP_OF_GAINZ).ArtifactState == ARTIFACT_STATE.ACTIVATED) ? 10 : 20;
		Singleton<NotificationController>.Instance.SpawnPopup		(new Popup ("[FF4444]Reset Map Level", "Enemies too tough? Reset to Map 1 and search for [00FF00]more buildings and loot[-]! Each reset reduces the amount found by [00FF00]" + percentPenalty + "%[-], Next reset: [00FF00]" + (LootPercentage (1) * 100f).MegaFormat (true) + "%[-].\nReset cost and loot % resets each Evolution.", MapLevelResetConfirmed, null, string.Empty + cost, Singleton<DataController>.Instance.CurrentGameState.DerpySlurps >= cost, POPUP_COST_TYPE.SLURPIES));
	}
	
	/// <summary>
	/// The cost is read before MAP_RESETS is incremented, so it matches the cost shown in the
	/// popup.
	/// </summary>
	private		void				MapLevelResetConfirmed							()
	{
		int cost									= SBUtils.ResetCostByPlayerStatType										(PLAYER_STAT_TYPE.MAP_RESETS);

		if(cost > 0) {
			g.UpdateSlurpies							(-cost, true, true);
		}

		Singleton<DataController>.Instance.CurrentGameState.IncrementPlayerStat			(PLAYER_STAT_TYPE.MAP_RESETS, 1);

		ResetMapLevel();

		Singleton<NotificationController>.Instance.SpawnNotification (new Notification ("Map Level Reset!", "reset warfare", SFX_TYPE.NONE, false));

		AnalyticsHelper.LogEvent ("RESET_WARFARE_MAP_LEVEL");
	}
	
	/// <summary>
	/// Keeps the map level but drops the saved progress, so ResetState generates a new map at the
	/// same level.
	/// </summary>
	public		void				ResetCurrentMap									()
	{
		g.WarfareProgressItems							= null;
		
		ResetState();
		
		Singleton<NotificationController>.Instance.SpawnNotification (new Notification ("Current Map Reset!", "Blob Pointy Hex", SFX_TYPE.NONE, false));
	}
	
	/// <summary>
	/// Rate raised to the number of resets plus offset, e.g. 2 resets without the Cup gives 0.8^2 =
	/// 0.64 (64%), and offset 1 previews the next reset at 0.512.
	/// </summary>
	public		float				LootPercentage									(int offset = 0)
	{
		double ratePerLevel									= g.ArtifactItems.Find (i => i.ArtifactType == ARTIFACT_TYPE.CUP_OF_GAINZ).ArtifactState == ARTIFACT_STATE.ACTIVATED ? 0.9 : 0.8;
		double value										= Math.Pow (ratePerLevel, (g.GetPlayerStat (PLAYER_STAT_TYPE.MAP_RESETS).StatValue + offset));
		
		return (float)value;
	}

	/// <summary>
	/// Without the activated artifact the bell is hidden, forced off and saved as off.
	/// </summary>
	public		void				UpdateDinnerBellUI								()
	{
		if (g.ArtifactItems.Find (i => i.ArtifactType == ARTIFACT_TYPE.DINNER_BELL).ArtifactState == ARTIFACT_STATE.ACTIVATED) {
			DinnerBellToggleButton.gameObject.SetActive				(true);
			DinnerBellButtonSprite.alpha							= DinnerBellEnabled ? 1f : 0.5f;
		}
		else {
			DinnerBellToggleButton.gameObject.SetActive				(false);
			DinnerBellEnabled										= false;
			g.SetIntPlayerPref										("USER_PREF_DINNER_BELL_ENABLED", 0);
		}
		UpdateDinnerBellTooltip										();
	}

	private		void				UpdateDinnerBellTooltip							()
	{
		TooltipTool tooltip										= DinnerBellToggleButton.GetComponent<TooltipTool>();
		sb.Length												= 0;
		sb.Append("Dinner Bell");

		if(DinnerBellEnabled) {
			sb.Append("[00FF00]");
			sb.Append(" Enabled[-].");
		}
		else {
			sb.Append("[FF4444]");
			sb.Append(" Disabled[-].");
		}
		
		sb.Append(" Drafts all available " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " to your army when any die and after each battle.");
		
		tooltip.TooltipText										= sb.ToString();
	}

	/// <summary>
	/// Toggles only while the artifact is activated, saving the choice to player prefs; the UI is
	/// refreshed either way.
	/// </summary>
	public		void				DinnerBellToggleButtonPressed					()
	{
		GameState gs												= Singleton<DataController>.Instance.CurrentGameState;
		if (gs.ArtifactItems.Find (i => i.ArtifactType == ARTIFACT_TYPE.DINNER_BELL).ArtifactState == ARTIFACT_STATE.ACTIVATED) {
			DinnerBellEnabled										= !DinnerBellEnabled;
			gs.SetIntPlayerPref										("USER_PREF_DINNER_BELL_ENABLED", DinnerBellEnabled ? 1 : 0);
			Singleton<NotificationController>.Instance.SpawnNotification (new Notification ("Dinner Bell " + (DinnerBellEnabled ? "enabled" : "disabled"), string.Empty, SFX_TYPE.NONE, false));
		}

		UpdateDinnerBellUI											();
	}

	public		void				RaidsButtonPressed								()
	{
		this.RaidPanelController = RaidPanelPrefab.GetPooledInstance<RaidPanelController>(ScreenUIOverlay);
	}

	#endregion

	#region ACTION MENU STUFF ================================================================================================================

	/// <summary>
	/// The General toggle is added at the top of the action menu only once that power is unlocked.
	/// </summary>
	public	override void									InitActionMenu				()
	{
		List<DerpsActionItem> actionItems				= new List<DerpsActionItem>();

		if (g.UnlockedPowers.Contains (POWER_TYPE.GENERAL)) {
			actionItems.Add											(new DerpsActionItem(GeneralToggled, DERPS_ACTION.GENERAL));
		}

		actionItems.Add												(new DerpsActionItem(ShowUpgradePanel, 			DERPS_ACTION.UPGRADE));
		actionItems.Add 											(new DerpsActionItem(TriggerMassSacrifice, 		DERPS_ACTION.MASS_SACRIFICE));
		actionItems.Add												(new DerpsActionItem(TriggerMassUnassign,		DERPS_ACTION.MASS_UNASSIGN));
		actionItems.Add												(new DerpsActionItem(OpenNodeDetailsPanel,		DERPS_ACTION.NODE_DETAILS));
		
		DerpsActionMenuController.Init								(ActionMenuButton.GetComponent<UIWidget>(), actionItems, GameScreen);
		DerpsActionMenuController.OpenMenu							(ActionMenuClosed);
	}

	public	override	void									ShowUpgradePanel			()
	{
		base.ShowUpgradePanel		();
		// SetPopulationAssignments is passed in so upgrades can rebuild the army list.
		UpgradePanelController.InitWithUpgradeDetails				(SetPopulationAssignments, ScreenCreatureRole);
	}
	
	public	override	void									TriggerMassSacrifice		()
	{
		Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole			(ScreenCreatureRole);
	}

	public	override	void									TriggerMassUnassign	()
	{
		Singleton<PopulationController>.Instance.UnassignFromRole		(ScreenCreatureRole);
	}

	#endregion

	#region CALLBACKS ========================================================================================================================

	private void PowerTriggered (POWER_TYPE type)
	{
		uiDirty = true;
	}

	private void PowerEnded (POWER_TYPE type)
	{
		uiDirty = true;
	}

	public	override	void		SpeciesChanged						(Species s)
	{
		base.SpeciesChanged		(s);
		uiDirty					= true;
	}

	public	override	void									Evolved									()
	{
		base.Evolved();
		ResetMapLevel();
	}

	public	override	void									GameStateLoaded							()
	{
		ResetState();
	}


	/// <summary>
	/// Any move into or out of the soldier role rebuilds the whole UI; joining the army also gives
	/// the General a chance to act.
	/// </summary>
	public	override	void									CreatureRoleChanged						(Creature c)
	{
		if(c.Role == CREATURE_ROLE.SOLDIER || c.PreviousRole == CREATURE_ROLE.SOLDIER) {
			UpdateUI();
		}
		
		if(c.Role == CREATURE_ROLE.SOLDIER) {
			TryToTriggerAutoAction									();
		}
	}

	public	override	void									CreatureSacrificed						(Creature c)
	{
		if(c.Role == CREATURE_ROLE.SOLDIER || c.PreviousRole == CREATURE_ROLE.SOLDIER) {
			uiDirty												= true;
		}
	}

	public	override	void									CreatureLevelledUp						(Creature c)
	{
		if(c.Role == CREATURE_ROLE.SOLDIER) {
			uiDirty												= true;
		}
	}
	
	/// <summary>
	/// Only the player's own soldiers matter; HP changes refresh the totals, the info label and the
	/// state without rebuilding the army list.
	/// </summary>
	public				void									CreatureHPChanged						(Creature c)
	{
		if(c.Role == CREATURE_ROLE.SOLDIER && c.isEnemy == false) {
			SetMaxAndCurrentHP();
			UpdateScreenInfoLabel();
			UpdateCurrentArmyState();
		}
	}

	public				void									ResearchComplete						(ResearchData r)
	{
		uiDirty													= true;
	}


	public	override	void									UpdateGlobalPopulationLabel				()
	{
		base.UpdateGlobalPopulationLabel							();

		sb.Length													= 0;
		sb.Append													(PlayerArmy.Count);
		sb.Append													("/");
		// The limit is cut to an int for display, e.g. "7/12".
		sb.Append													((int)g.SoldierPopulationLimit);

		GlobalPopulationLabel.text									= sb.ToString();
	}

	#endregion
	
	
	#region SINGLETON STUFF ===================================================================================================================
	
	/// <summary>
	/// Static field initialisers run before any static member is used, so the lock in Instance is
	/// already set.
	/// </summary>
	private static object _lock = new object();
	#endregion
}
