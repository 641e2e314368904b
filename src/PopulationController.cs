/*
 * Manages the player's creature population. It holds the two breeding leaders (King and Queen) and
 * advances breeding, XP and healing from Update or from time-warp callbacks. It spawns creatures
 * whose stats are rolled from the leaders' stats, and keeps a pooled card for each unassigned
 * creature in a scrollable grid. Role changes and deaths go through ChangeCreatureRole,
 * CreatureUnassigned, KillCreature and CreatureDied, which update
 * UnassignedCreatureCardControllers, rerun the reaper and angel checks and fire the On... callback
 * lists. The MutationBenefits and RADBenefits dictionaries feed the derived breeding ranges,
 * level-up gain and breeding time, so they must be filled before those values are recomputed.
 * Evolution and meta evolution cut the population back to the leaders and rebuild the derived
 * values in a fixed order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Owns population state and listens to data, powers, UI and research events that it registers for
/// in Awake.
/// </summary>
public class PopulationController : Singleton<PopulationController> {
	//Class Variables
	protected PopulationController() { } // guarantee this will be always a singleton only - can't use the constructor!
	/// <summary>
	/// Parent grid of the unassigned creature cards; Awake empties it, and Reposition is called on
	/// it after cards are added, sorted or returned.
	/// </summary>
	public UIGrid CreatureCardGrid;
	public UIScrollView PopulationScrollView;
	public StandardCreatureCardController StandardCreatureCardPrefab;
	public AnimateEvolveController AnimateEvolveControllerPrefab;
	/// <summary>
	/// Cards for unassigned creatures only, kept in display order by SortCreatureCards; a
	/// creature's card is taken out of this list when its role changes or it dies.
	/// </summary>
	public List<StandardCreatureCardController> UnassignedCreatureCardControllers; 
	/// <summary>
	/// Shortcut to g.Creatures; most methods in this class use g.Creatures directly.
	/// </summary>
	public List<Creature> Creatures { get { return g.Creatures; } }
	public UIProgressBar BreedingProgressBar;
	public UILabel GlobalPopulationLabel;
	public UILabel TimeToBreedLabel;
	/// <summary>
	/// The current male and female leaders; breeding in ProcessTime only advances while both are
	/// set, and SetInitialStats rolls children from their stats.
	/// </summary>
	public Creature King, Queen;
	//MUTATION VARIABLES
	public Dictionary<MUTATION_TYPE, double> MutationBenefits = new Dictionary<MUTATION_TYPE, double>();	//free stat
	//GENE GENIE RAD VARIABLES
	public ObscuredDouble PositiveStatBeedingRange;
	public ObscuredDouble NegativeStatBeedingRange;
	public ObscuredDouble StatGainOnLevelUp;
	public ObscuredDouble SpeciesStatMultiplier;
	//STATS
	public ObscuredDouble MaxPopulationStat;  
	/// <summary>
	/// Highest per-creature minimum stat seen so far; UpdateMinMaxStats raises it and copies it
	/// into EvolutionProgress.
	/// </summary>
	public ObscuredDouble MaxMinStat = 0;
	/// <summary>
	/// Lowest single stat seen across the population; starts at double.MaxValue so the first
	/// creature checked always lowers it.
	/// </summary>
	public ObscuredDouble MinPopulationStat = double.MaxValue;
	//BREEDING VARIABLES
	public ObscuredFloat CurrentBreedingTime;
	
	/// <summary>
	/// Set elsewhere to ask for a grid reposition; Update consumes it on its next tick through
	/// TidyUpAfterCardReturn, which clears it.
	/// </summary>
	public bool TidyUpNeeded;
	public bool InEvolve;
	/// <summary>
	/// When true, a replaced leader or a creature pushed out of a full role is sacrificed instead
	/// of being moved back to unassigned.
	/// </summary>
	public bool AutoSacrificeOnReplace;
	public System.Random random = new System.Random();

	/// <summary>
	/// Callback lists are invoked in index order, each with the affected creature, after this class
	/// has already updated its own state.
	/// </summary>
	public List<System.Action<Creature>> OnCreatureRoleChanged = new List<System.Action<Creature>>();
	public List<System.Action<Creature>> OnCreatureDied = new List<System.Action<Creature>>();
	public List<System.Action<Creature>> OnCreatureLevelledUp = new List<System.Action<Creature>>();
	public List<System.Action<Creature>> OnCreatureUnassigned = new List<System.Action<Creature>>();
	public List<System.Action<Creature>> OnCreatureSpawned = new List<System.Action<Creature>>();
	public List<System.Action<Creature>> OnCreatureHPChanged = new List<System.Action<Creature>>();
	
	public List<System.Action<Species>> OnSpeciesUnlocked = new List<System.Action<Species>>();
	public List<System.Action<Species>> OnSpeciesChanged = new List<System.Action<Species>>();
	
	public List<System.Action> OnEvolve = new List<System.Action>(); 
	public List<System.Action<MutationItem>> OnMutationChanged = new List<System.Action<MutationItem>>();
	/// <summary>
	/// The four stats that SortCreatureCards passes to its sorting helper; set in Awake.
	/// </summary>
	public List<STAT_TYPE> utilizedStats;
	
	/// <summary>
	/// Stat target for the current species, read from Constants.EVO_STAT_REQUIREMENTS;
	/// UpdateSpeciesUnlockState compares EvolutionProgress against it.
	/// </summary>
	public ObscuredDouble EvolutionRequirement;
	public ObscuredDouble EvolutionProgress;
	/// <summary>
	/// Free mutation points from the FREE_MUTATION_POINTS RAD, recomputed by
	/// UpdateRADMutationPoints.
	/// </summary>
	public ObscuredInt RADMutationPoints;
	
	
	//RAD BENEFITS
	public Dictionary<RAD_TYPE, double> RADBenefits = new Dictionary<RAD_TYPE, double>();

	//Private variables
	private Species _currentSpecies;
	public Species CurrentSpecies{
		// Returns the cached species, looking it up again in GameData.Species when nothing is
		// cached or the cached ID no longer matches g.CurrentSpeciesID; Find yields null if no
		// species has that ID.
		get {
			//current species didn't exist
			if (_currentSpecies == null || _currentSpecies.SpeciesID != (int)g.CurrentSpeciesID) {
				_currentSpecies = Singleton<DataController>.Instance.GameData.Species.Find(i => i.SpeciesID == (int)g.CurrentSpeciesID);
			}
			return _currentSpecies;
		}
		set {
			// The setter stores the species and writes its ID back into the current game state, so
			// value must not be null.
			_currentSpecies = value;
			Singleton<DataController>.Instance.CurrentGameState.CurrentSpeciesID = _currentSpecies.SpeciesID;
		}
	}

	private Species _nextSpecies;
	/// <summary>
	/// Species whose ID is one above the current one, or null when there is none.
	/// </summary>
	public Species NextSpecies {
		get {
			// A cached next species whose ID now equals the current ID means the player has
			// evolved into it, so the one after it is looked up.
			if (_nextSpecies == null || _nextSpecies.SpeciesID == (int)g.CurrentSpeciesID) {
				_nextSpecies = Singleton<DataController>.Instance.GameData.Species.Find(i => i.SpeciesID == (int)g.CurrentSpeciesID + 1);
			}
			return _nextSpecies;
		}
	}

	/// <summary>
	/// Registers this controller's handlers with the data, powers, UI and research singletons;
	/// these must exist before this Awake runs.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		// Clears any cards left in the grid so it starts empty before pooled cards are added.
		NGUITools.DestroyChildren(CreatureCardGrid.transform);
		Singleton<DataController>.Instance.OnGameStateLoaded.Add(GameStateLoaded);
		Singleton<DataController>.Instance.OnPostGameLoaded.Add(PostGameLoaded);
		Singleton<PowersController>.Instance.OnTimeWarpTimeConsume.Add(ProcessTime);
		Singleton<GlobalUIController>.Instance.OnScreenChanged.Add(OnScreenChanged);
		Singleton<PowersController>.Instance.OnPowerTriggered.Add(PowerTriggered);
		Singleton<PowersController>.Instance.OnPowerEnded.Add(PowerEnded);
		ResearchScreenController.Instance.OnResearchComplete.Add(ResearchComplete);
		utilizedStats = new List<STAT_TYPE>{ STAT_TYPE.AGILITY, STAT_TYPE.INTELLIGENCE, STAT_TYPE.STRENGTH, STAT_TYPE.VITALITY};
	}

	/// <summary>
	/// Runs when a new game state is assigned: returns every card to its pool, clears the leaders
	/// and breeding progress, then rebuilds the derived values.
	/// </summary>
	protected override void GameStateChanged(GameState gs) {
		base.GameStateChanged(gs);
		foreach (StandardCreatureCardController scc in UnassignedCreatureCardControllers)
			scc.ReturnToPool();
		UnassignedCreatureCardControllers.Clear();
		// King and Queen are cleared here and later restored by GameStateLoaded from creatures
		// whose role is LEADER.
		King = Queen = null;
		breedingProgress = 0f;
		MaxPopulationStat = 0;
		MinPopulationStat = double.MaxValue;
		lameDerpSpawns = 0;
		// RAD and mutation benefits are filled first because ChangeSpecies,
		// UpdateBreedingStatRanges and UpdateLevelUpBonus index those dictionaries directly and
		// throw on a missing key.
		UpdateRADBenefits();
		UpdateMutationBenefits();
		// Reassigns the current species, which also recomputes the species stat multiplier,
		// breeding time and RAD mutation points before the ranges below use them.
		ChangeSpecies(CurrentSpecies);
		UpdateBreedingStatRanges();
		UpdateLevelUpBonus();
		// Min and max trackers are reset again after the species change so that GameStateLoaded
		// rebuilds them from the loaded creatures.
		MaxPopulationStat = MaxMinStat = 0;
		MinPopulationStat = double.MaxValue;
	}

	/// <summary>
	/// Looks up the requirement by species ID minus one; species 1 uses index 0, so IDs are treated
	/// as 1-based.
	/// </summary>
	public void UpdateEvolutionRequirement() {
		int currentSpecies = (int)g.CurrentSpeciesID;
		EvolutionRequirement = Constants.EVO_STAT_REQUIREMENTS[currentSpecies - 1];
	}

	/// <summary>
	/// Copies MaxMinStat into EvolutionProgress and refreshes the breeding screen's reward
	/// progress.
	/// </summary>
	public void UpdateEvolutionProgress() {
		EvolutionProgress = MaxMinStat;
		BreedingScreenController.Instance.UpdateScreenRewardProgress();
	}

	/// <summary>
	/// Gives a symmetric roll range around the parents' stats; for example FREAKY_STATS 0.5,
	/// species multiplier 2 and SELECTION 1 give +3 and -3.
	/// </summary>
	public void UpdateBreedingStatRanges() {
		PositiveStatBeedingRange = (1 + MutationBenefits[MUTATION_TYPE.FREAKY_STATS]) * (double)SpeciesStatMultiplier * RADBenefits[RAD_TYPE.SELECTION];
		NegativeStatBeedingRange = (-1 - MutationBenefits[MUTATION_TYPE.FREAKY_STATS]) * (double)SpeciesStatMultiplier * RADBenefits[RAD_TYPE.SELECTION];
	}

	/// <summary>
	/// Stat gain per level: (1 + WISDOM_STAT_BONUS) times species multiplier times SELECTION, e.g.
	/// 0.25, 2 and 1 give 2.5.
	/// </summary>
	public void UpdateLevelUpBonus() {
		StatGainOnLevelUp = (1 + MutationBenefits[MUTATION_TYPE.WISDOM_STAT_BONUS]) * (double)SpeciesStatMultiplier * RADBenefits[RAD_TYPE.SELECTION];
	}
	
	#region GameState changes
	/// <summary>
	/// Rebuilds runtime state from the loaded creatures: restores leaders, creates cards for
	/// unassigned creatures, tracks min and max stats, adds missing leaders and refreshes species
	/// unlock states.
	/// </summary>
	public void GameStateLoaded() {
		// Population limits and the evolution requirement are set first; the requirement is needed
		// by UpdateSpeciesUnlockState at the end.
		g.ResetPopulationLimits(true);
		UpdateEvolutionRequirement();
		for (int i = 0; i < g.Creatures.Count; i++) {
			Creature currentC = g.Creatures[i];
			//current c was already assigned as a leader
			if (currentC.Role == CREATURE_ROLE.LEADER) {
				//there was a bug were a leader was assigned as a leader twice. This is for safety.
				if (currentC.Sex == SEX.MALE && King != null || currentC.Sex == SEX.FEMALE && Queen != null) 
					currentC.Role = CREATURE_ROLE.UNASSIGNED;	//assign leader as something else
				else 
					SetCreatureAsLeader(currentC);
			} 
			//otherwise, the creature is unassigned
			if (currentC.Role == CREATURE_ROLE.UNASSIGNED) {
				// A duplicate leader demoted just above also reaches this branch in the same pass,
				// so it gets a card like any unassigned creature.
				AddCreatureToPopulationScrollview(currentC, false);
			}
			// Every creature counts toward the stat trackers, whatever its role.
			UpdateMinMaxStats(currentC);
		}
		// Covers new games and saves with a missing leader; only the missing slots are filled.
		if (King == null || Queen == null)
			AddInitialLeaders();
	
		// Cards were added unsorted in the loop, so they are sorted once here.
		SortCreatureCards();
		AutoActionCheck();
		StartCoroutine(SBUtils._ResetScrollContentsPosition(CreatureCardGrid.gameObject));
		UpdateGlobalPopulationUI();
		
		//Update all species unlock states
		foreach (Species s in Singleton<DataController>.Instance.GameData.Species) 
			UpdateSpeciesUnlockState(s);
	}
	
	/// <summary>
	/// Classifies a species relative to g.CurrentSpeciesID: lower IDs are completed, the next ID is
	/// ready or in progress depending on EvolutionProgress, and higher IDs are future.
	/// </summary>
	public void UpdateSpeciesUnlockState(Species s) {
		if (s.SpeciesID == (int)g.CurrentSpeciesID) s.SpeciesUnlockStatus = SPECIES_UNLOCK_STATUS.CURRENT;
		else if (s.SpeciesID < (int)g.CurrentSpeciesID) s.SpeciesUnlockStatus = SPECIES_UNLOCK_STATUS.COMPLETED_EVOLUTION;
		else if (s.SpeciesID == (int)g.CurrentSpeciesID + 1) {
			// For example progress 40 against a requirement of 40 is READY_TO_EVOLVE, while 39.5
			// is WORKING_ON.
			if ((double)EvolutionProgress >= (double)EvolutionRequirement) s.SpeciesUnlockStatus = SPECIES_UNLOCK_STATUS.READY_TO_EVOLVE;
			else s.SpeciesUnlockStatus = SPECIES_UNLOCK_STATUS.WORKING_ON;
		}
		else s.SpeciesUnlockStatus = SPECIES_UNLOCK_STATUS.FUTURE;
	}
	#endregion

	#region Update
	/// <summary>
	/// Seconds of processed time between heal ticks.
	/// </summary>
	private float healTickTime = 1f;
	private float timeSinceHealTick = 0f;
	private float timeSinceTick;
	/// <summary>
	/// Scratch values reused by ReaperCheck across cards.
	/// </summary>
	private float percentDeltaVsUnassigned, percentDeltaVsLeader;

	/// <summary>
	/// Accumulates unscaled frame time and processes it in chunks of at least 0.0333 seconds, about
	/// 30 times a second.
	/// </summary>
	void Update() {
		if (g != null) {
			timeSinceTick += RealTime.deltaTime;
			// With a 0.02-second frame, the first frame stores 0.02 and the second reaches 0.04,
			// so ProcessTime receives 0.04 seconds at once.
			if (timeSinceTick >= 0.0333f) {
				if (TidyUpNeeded)
					TidyUpAfterCardReturn();
				// Both UI flags are true here; other callers of ProcessTime such as time warp pass
				// their own flags.
				ProcessTime(timeSinceTick, true, true);
				timeSinceTick = 0;
			}
		}
	}

	private float breedSpeedCombinedMultiplier = 1f;
	/// <summary>
	/// Advances XP, healing and breeding by deltaTime seconds; does nothing while
	/// GameController.PauseProgress is set, such as during evolution.
	/// </summary>
	public void ProcessTime(float deltaTime, bool screenUIUpdates, bool globalUIUpdates) {
		if (Singleton<GameController>.Instance.PauseProgress) return;
		
		// XP per second is the product of the boot camp power multiplier and the research XP
		// multiplier, applied to every creature.
		GrantPlayerCreaturesXP(1f*deltaTime/1 * Singleton<PowersController>.Instance.BootCampBenefitMultiplier * g.ResearchXPMultiplier);
		// The heal timer resets to zero instead of carrying the excess, so a call with a large
		// deltaTime still gives at most one heal tick.
		timeSinceHealTick += deltaTime;
		if (timeSinceHealTick > healTickTime) {
			timeSinceHealTick = 0;
			for (int i = 0; i < g.Creatures.Count; i++) {
				g.Creatures[i].HealTick();
			}
		}
		
		// Breeding needs both leaders; without them progress is neither advanced nor shown.
		if (King != null && Queen != null) {
			// Progress is a fraction of one breed: with a 30-second base and a combined multiplier
			// of 2, each second adds 1/15.
			breedingProgress += deltaTime / (float)baseBreedingTime * breedSpeedCombinedMultiplier;
			// At the population limit progress is held just under 1, so the bar shows nearly full
			// and the spawn happens on the first call after room frees up.
			if (g.Creatures.Count >= (int)g.PopulationLimit && breedingProgress >= 1) {
				breedingProgress = 0.99999f;
			}
			// Only one creature is spawned per call and progress restarts from zero, so excess
			// progress from a long deltaTime is dropped.
			if (breedingProgress >= 1) 
			{
				SpawnCreature();
				
				breedingProgress = 0f;
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.DERPS_BRED, 1);
			}
			// Remaining time is (base / combined) * (1 - progress); for base 30, combined 1 and
			// progress 0.5 the label shows 15 seconds.
			if (globalUIUpdates)
				BreedingScreenController.Instance.UpdateGlobalProgressUI(SBUtils.FormatSecondsAsTimeString((float)baseBreedingTime / breedSpeedCombinedMultiplier - (float)baseBreedingTime / breedSpeedCombinedMultiplier * breedingProgress), breedingProgress);
		}
	}
	#endregion
	
	/// <summary>
	/// Recomputes the breeding time from the world, the powers, the breeding-speed mutation and
	/// research; callers run it whenever any of these change.
	/// </summary>
	public void UpdateCurrentBreedingTime() {
		// ICE worlds breed in 60 seconds at base, all others in 30.
		baseBreedingTime = (float)(g.CurrentWorld == WORLD_TYPE.ICE ? 60 : 30);
		// The displayed time equals baseBreedingTime divided by the combined multiplier below; for
		// example research 1.2 gives a factor of 0.8, so 30 seconds becomes 24 with no other
		// boosts.
		CurrentBreedingTime = (float)baseBreedingTime / 
											Singleton<PowersController>.Instance.WoohooJuiceBenefitMultiplier / 
											Singleton<PowersController>.Instance.WarSongBenefitMultiplier / 
											(float)MutationBenefits[MUTATION_TYPE.BREEDING_SPEED] * 
											(2f - g.ResearchBreedingSpeedMultiplier) /
											(Singleton<PowersController>.Instance.HotMinuteBenefitMultiplier > 1f ? 2f : 1f);
		// The hot minute power only matters as on or off: any multiplier above 1 doubles the
		// speed.
		breedSpeedCombinedMultiplier = 1f * 
																	Singleton<PowersController>.Instance.WoohooJuiceBenefitMultiplier * 
																	Singleton<PowersController>.Instance.WarSongBenefitMultiplier * 
																	(float)MutationBenefits[MUTATION_TYPE.BREEDING_SPEED] / 
																	(2f - g.ResearchBreedingSpeedMultiplier) *
																	(Singleton<PowersController>.Instance.HotMinuteBenefitMultiplier > 1f ? 2f : 1f);
		BreedingScreenController.Instance.UpdateScreenInfoLabel();
	}	

	/// <summary>
	/// Base seconds for one breed before boosts, set by UpdateCurrentBreedingTime.
	/// </summary>
	private ObscuredFloat baseBreedingTime;
	/// <summary>
	/// Fraction from 0 to 1 of the current breed; reaching 1 spawns a creature.
	/// </summary>
	private float breedingProgress;
	/// <summary>
	/// Makes s the current species, then refreshes unlock states, the species multiplier, breeding
	/// time and free mutation points, moves every creature to s, and fires OnSpeciesChanged.
	/// </summary>
	public void ChangeSpecies(Species s) {
		//update _currentSpecies
		CurrentSpecies = s;
		// Dropping the cache makes NextSpecies look up the species after s on its next read.
		_nextSpecies = null;

		//update unlock states
		foreach (Species i in Singleton<DataController>.Instance.GameData.Species)
			UpdateSpeciesUnlockState(i);

		//update globals
		SpeciesStatMultiplier = SBUtils.StatMultiplierForSpecies(CurrentSpecies);
		// Breeding time and RAD points both read the new species, so they must follow the
		// assignment above.
		UpdateCurrentBreedingTime();
		UpdateRADMutationPoints();
		
		//change all creatures to this species
		for (int i = 0; i < g.Creatures.Count; i++)
			g.Creatures[i].Species = s;
		
		//trigger changed event
		for (int i = 0; i < OnSpeciesChanged.Count; i++) 
			OnSpeciesChanged[i](s);
	}


	#region Free Mutation Points
	/// <summary>
	/// Free points scale with the species' position in its group of five: ID 7 gives 2 and ID 10
	/// gives 5.
	/// </summary>
	public void UpdateRADMutationPoints(bool showNotification = false) {
		int mod5 = Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesID % 5;
		if (mod5 == 0) mod5 = 5;
		// The cast applies to the benefit before multiplying, so a benefit of 2.7 at position 2
		// gives 2 * 2 = 4 points.
		RADMutationPoints = (int)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.FREE_MUTATION_POINTS] * mod5;
		if ((int)RADMutationPoints > 0) {
			if (showNotification) 
				Singleton<NotificationController>.Instance.SpawnNotification(new Notification(RADMutationPoints + " Free Mutation Points From RAD!", "RAD Point"));
		}
	}
	#endregion

	#region Unlock + Evolution
	/// <summary>
	/// Moves the next species from WORKING_ON to READY_TO_EVOLVE and announces it; if it is already
	/// ready or there is no next species, nothing happens, so repeated calls announce only once.
	/// </summary>
	public void EvolutionRequirementMet() {
		//New species is where npc says "new species available/unlocked!"
		if (NextSpecies != null && NextSpecies.SpeciesUnlockStatus == SPECIES_UNLOCK_STATUS.WORKING_ON) {
			NextSpecies.SpeciesUnlockStatus = SPECIES_UNLOCK_STATUS.READY_TO_EVOLVE;
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Evolution Available!", "dna strand", SFX_TYPE.ACHIEVEMENT));
			Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.SPECIES_UNLOCKED);

			foreach (System.Action<Species> onUnlocked in OnSpeciesUnlocked)
				onUnlocked(NextSpecies);
		}	
	}

	/// <summary>
	/// Moves the player to the new species' world. Completion stats and RAD points are granted
	/// first, while g.CurrentWorld still names the world being left, then per-world progress,
	/// cookie upgrades, mutations and battle unlocks are reset.
	/// </summary>
	public void MetaEvolve(Species newSpecies) {
		CurrentWorldComplete();
		GrantRADPoints();
		
		// From here on g.CurrentWorld names the new world, which WorldStartedTriggers and the
		// world background read.
		g.CurrentWorld = newSpecies.World.WorldType;
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.META_EVOLUTIONS, 1);
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.MUTATION_POINT_RESETS, 0);
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.GAME_TIME_ELAPSED_THIS_WORLD, 0);
		// Chained assignment sets all six cookie upgrade counts and prestige levels to zero.
		g.ProductionCookieUpgradeCount = g.ResearchCookieUpgradeCount = g.WarfareCookieUpgradeCount =  g.ProductionCookiePrestigeLevel = 
							g.ResearchCookiePrestigeLevel = g.WarfareCookiePrestigeLevel = 0;

		ProductionScreenController.Instance.CookieUpgradeController.InitUI();
		Singleton<GlobalUIController>.Instance.SetWorldBackground();

		// Zeroing each mutation and recomputing its benefit also recomputes breeding time and stat
		// ranges through UpdateMutationBenefit.
		foreach (MutationItem m in g.MutationItems) {
			m.MutationCount = 0;
			UpdateMutationBenefit(m.MutationType);
		}
		g.RaidMutationPoints = g.EarnedMutationPoints = g.TradeMutationPoints = 0;

		// Any past purchase of that item gives 10 earned mutation points on each meta evolution,
		// added after the reset above.
		if (g.PurchaseItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.superevolverpack") != null)
			g.EarnedMutationPoints += 10;											//award for super evolver if purchased at all

		g.ResetBattleUnlocks();
		AnalyticsHelper.LogEvent("META_EVOLVE", new Dictionary<string, object>{{"world", "" + (int)g.CurrentWorld}});
		// Sends the start event for the new world and queues its intro dialog, if that world has
		// one.
		WorldStartedTriggers();
		Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.FIRST_META_EVOLUTION);
		Singleton<GlobalUIController>.Instance.UpdateSpecialOfferNag();
		
		//read special offer
		ShopItemData specialOffer = Singleton<DataController>.Instance.GameData.ShopItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.worldconquerorpack");
		Singleton<NotificationController>.Instance.SpawnNotification(new Notification(specialOffer.ItemName + " Available in Slurpy Shop!", "special offer", SFX_TYPE.MAGICAL, true));
	}

	/// <summary>
	/// Adds the current world's FirstTimeRADPointsGranted to g.EarnedRADPoints and shows the amount
	/// in a notification.
	/// </summary>
	private void GrantRADPoints() {
		World currentWorld = Singleton<DataController>.Instance.GameData.Worlds.Find(w => w.WorldType == g.CurrentWorld);
		g.EarnedRADPoints += currentWorld.FirstTimeRADPointsGranted;		//show notification
		Singleton<NotificationController>.Instance.SpawnNotification(new Notification("+ " + currentWorld.FirstTimeRADPointsGranted + " RAD Points!", "RAD Point", SFX_TYPE.MAGICAL));
	}

	/// <summary>
	/// Records completion of the current world: one achievement step, one completion stat and one
	/// analytics completion event per world type; an unlisted world records nothing.
	/// </summary>
	private void CurrentWorldComplete() {
		switch (g.CurrentWorld) {
			case WORLD_TYPE.DESERT:
				AchievementsController.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLVED_FROM_DESERT, 1);
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.DESERT_WORLD_COMPLETIONS, 1);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Desert");
				break;
			case WORLD_TYPE.LAVA:
				AchievementsController.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLVED_FROM_LAVA, 1);
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.LAVA_WORLD_COMPLETIONS, 1);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Lava");
				break;
			case WORLD_TYPE.ICE:
				AchievementsController.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLVED_FROM_ICE, 1); 
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.ICE_WORLD_COMPLETIONS, 1);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Ice");
				break;
			case WORLD_TYPE.SPACE:
				AchievementsController.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLVED_FROM_SPACE, 1); 
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.SPACE_WORLD_COMPLETIONS, 1);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Space");
				break;
			case WORLD_TYPE.CELESTIAL:
				AchievementsController.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLVED_FROM_CELESTIAL, 1); 
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.CELESTIAL_WORLD_COMPLETIONS, 1);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Celestial");
				break;
			case WORLD_TYPE.FOREST:
				AchievementsController.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLVED_FROM_FOREST, 1); 
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.FOREST_WORLD_COMPLETIONS, 1);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Forest");
				break;
			case WORLD_TYPE.CANDY:
				AchievementsController.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLVED_FROM_CANDY, 1);
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.CANDY_WORLD_COMPLETIONS, 1);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Candy");
				break;
			case WORLD_TYPE.SWAMP:
				AchievementsController.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLVED_FROM_SWAMP, 1);
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.SWAMP_WORLD_COMPLETIONS, 1);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Swamp");
				break;
			case WORLD_TYPE.ANOTHER_LEVEL:
				AchievementsController.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLVED_FROM_ANOTHER_LEVEL, 1);
				g.IncrementPlayerStat(PLAYER_STAT_TYPE.ANOTHER_LEVEL_WORLD_COMPLETIONS, 1);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "AnotherLevel");
				break;
		}
	}
	
	/// <summary>
	/// Sends the analytics start event for the current world and shows its intro dialog; DESERT has
	/// no intro dialog.
	/// </summary>
	private void WorldStartedTriggers() {
		DIALOG_SEQUENCE d = DIALOG_SEQUENCE.NONE;

		switch (g.CurrentWorld) {
			case WORLD_TYPE.DESERT:
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Desert");
				break;
			case WORLD_TYPE.LAVA:
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Lava");
				d = DIALOG_SEQUENCE.LAVA_WORLD_INTRO;
				break;
			case WORLD_TYPE.ICE:
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Ice");
				d = DIALOG_SEQUENCE.ICE_WORLD_INTRO;
				break;
			case WORLD_TYPE.SPACE:
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Space");
				d = DIALOG_SEQUENCE.SPACE_WORLD_INTRO;
				break;
			case WORLD_TYPE.CELESTIAL:
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Celestial");
				d = DIALOG_SEQUENCE.CELESTIAL_WORLD_INTRO;
				break;
			case WORLD_TYPE.FOREST:
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Forest");
				d = DIALOG_SEQUENCE.FOREST_WORLD_INTRO;
				break;
			case WORLD_TYPE.CANDY:
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Candy");
				d = DIALOG_SEQUENCE.CANDY_WORLD_INTRO;
				break;
			case WORLD_TYPE.SWAMP:
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Swamp");
				d = DIALOG_SEQUENCE.SWAMP_WORLD_INTRO;
				break;
			case WORLD_TYPE.ANOTHER_LEVEL:
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "AnotherLevel");
				d = DIALOG_SEQUENCE.ANOTHER_LEVEL_WORLD_INTRO;
				break;
		}

		// NONE means the world had no intro dialog, so nothing is spawned.
		if (d != DIALOG_SEQUENCE.NONE)
			Singleton<TutorialController>.Instance.SpawnDialog(d);
	}

	/// <summary>
	/// Pauses progress and closes open panels, then plays the evolution animation from a pooled
	/// instance; species ID 35 plays the final-evolution animation instead.
	/// </summary>
	public void Evolve(Species newSpecies) {
		PreEvolveReset();
		
		AnimateEvolveController AEC = AnimateEvolveControllerPrefab.GetPooledInstance<AnimateEvolveController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
		if (newSpecies.SpeciesID == 35)
			StartCoroutine(AEC._AnimateFinalEvolution());
		else
		StartCoroutine(AEC._AnimateNewSpecies(newSpecies));

	}

	/// <summary>
	/// Completes an evolution: counts it, cuts the population to the leaders, switches species,
	/// then recomputes requirement, progress, stat ranges and level-up gain, and refreshes every
	/// screen's reward values.
	/// </summary>
	public void FinishEvolve(Species newSpecies) {
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.EVOLUTIONS, 1);
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS, 1);

		// EvolveReset runs before ChangeSpecies so that only the leaders are left to be moved to
		// the new species.
		EvolveReset();
		ChangeSpecies(newSpecies);
		// The requirement is read for the new species before progress is refreshed against it.
		UpdateEvolutionRequirement();
		UpdateEvolutionProgress();
		UpdateBreedingStatRanges();
		UpdateLevelUpBonus();

		foreach (ScreenController sc in Singleton<GlobalUIController>.Instance.ScreenControllers) {
			sc.UpdateScreenRewardRequirement();
			sc.UpdateScreenRewardProgress();
		}

		// Every fifth species ends a world's set of evolutions and shows that world's completion
		// dialog; CELESTIAL also grants that world's RAD points again.
		if (CurrentSpecies.SpeciesID % 5 == 0) {
			if (g.CurrentWorld == WORLD_TYPE.DESERT)
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.DESERT_EVOLUTIONS_COMPLETE);
			else if (g.CurrentWorld == WORLD_TYPE.LAVA)
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.LAVA_EVOLUTIONS_COMPLETE);
			else if (g.CurrentWorld == WORLD_TYPE.ICE)
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.ICE_EVOLUTIONS_COMPLETE);
			else if (g.CurrentWorld == WORLD_TYPE.SPACE)
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.SPACE_EVOLUTIONS_COMPLETE);
			else if (g.CurrentWorld == WORLD_TYPE.CELESTIAL) {
				GrantRADPoints();
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.CELESTIAL_EVOLUTIONS_COMPLETE);
			}
			else if (g.CurrentWorld == WORLD_TYPE.FOREST)
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.FOREST_EVOLUTIONS_COMPLETE);
			else if (g.CurrentWorld == WORLD_TYPE.SWAMP)
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.SWAMP_EVOLUTIONS_COMPLETE);
			else if (g.CurrentWorld == WORLD_TYPE.CANDY)
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.CANDY_EVOLUTIONS_COMPLETE);
			else if (g.CurrentWorld == WORLD_TYPE.ANOTHER_LEVEL)
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.ANOTHER_LEVEL_EVOLUTIONS_COMPLETE);
		}
		
		AnalyticsHelper.LogEvent("EVOLVED", new Dictionary<string, object>{{"species", newSpecies.SpeciesName}});
		for (int i = 0; i < OnEvolve.Count; i++) OnEvolve[i](); //trigger event for stuff that needs to happen BEFORE unpause

		// Clears the pause and flag set by PreEvolveReset, so progress resumes only after the
		// OnEvolve callbacks above have run.
		Singleton<GameController>.Instance.PauseProgress = false;
		Singleton<PopulationController>.Instance.InEvolve = false;

		// Saves once the new species and the reset population are in place.
		Singleton<DataController>.Instance.SaveGame();
		GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Evolution " + newSpecies.SpeciesID);

		Singleton<GlobalUIController>.Instance.UpdateSpecialOfferNag();
		// The offer notification is shown only while no purchase item with that ID exists.
		if (g.PurchaseItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.superevolverpack") == null) {
			ShopItemData specialOffer = Singleton<DataController>.Instance.GameData.ShopItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.superevolverpack");
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification(specialOffer.ItemName + " Available in Slurpy Shop!", "special offer", SFX_TYPE.MAGICAL, true));
		}
	}

	/// <summary>
	/// Pauses progress and sets InEvolve so ProcessTime does nothing during the animation, then
	/// instantly closes the battle panel and any open node details panel.
	/// </summary>
	private void PreEvolveReset() {
		Singleton<GameController>.Instance.PauseProgress = true;
		Singleton<PopulationController>.Instance.InEvolve = true;
		WarfareScreenController.Instance.ExitBattlePanelInstantlyIfNeeded();
		if (Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController != null)
			Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.InstantExit();
	}

	/// <summary>
	/// Clears per-evolution stats, research, powers and slurpy upgrades, and removes every creature
	/// except the two leaders.
	/// </summary>
	private void EvolveReset() {
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.COOKIES_PRODUCED, 0);
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.RESEARCH, 0);
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.MAPS_CONQUERED, 0);
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.TILES_CONQUERED, 0);
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.TILES_SCOUTED, 0);
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.MAP_RESETS, 0);
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.RESEARCH_RESETS, 0);
		g.SetPlayerStatToValue(PLAYER_STAT_TYPE.GAME_TIME_ELAPSED_THIS_EVO, 0);
		g.ResetSlurpyUpgradeCounts();
		ResearchScreenController.Instance.ResetResearch();
		Singleton<PowersController>.Instance.ResetPowers(false);
		// Walks backwards so that removing creatures does not skip the next one.
		for (int i = g.Creatures.Count - 1; i >= 0 ; i--) {
			Creature c = g.Creatures[i];
			if (c != King && c != Queen) {
				g.Creatures.Remove(c);
			} 
			else {
				c.Level = 1;
				c.XP = 0;
			}
		}

		// Cards are returned to their pools before the pools are cleared below, so those instances
		// are cleared as well.
		foreach (StandardCreatureCardController scc in UnassignedCreatureCardControllers) {
			scc.ReturnToPool();
		}
		UnassignedCreatureCardControllers.Clear();

		ObjectPool[] pools = GameObject.FindObjectsOfType<ObjectPool>();
		foreach (ObjectPool pool in pools) pool.ClearPool();

		// Only King and Queen remain here; each gets every stat at 10 times SELECTION, full HP and
		// level 1.
		foreach (Creature c in g.Creatures) {
			foreach (Stat s in c.Stats) s.Value = 10 * RADBenefits[RAD_TYPE.SELECTION];	//RAD Gene Genie
			c.XP = 0;
			c.CurrentHP = c.MaxHP;
			c.Level = 1;
			c.SetXPRequiredToLevelUp();
		}

		// Trackers are reset and rebuilt from the King alone; with SELECTION 1 every stat is 10,
		// so MaxMinStat and evolution progress become 10.
		MaxPopulationStat = double.MinValue;
		MinPopulationStat = double.MaxValue;
		MaxMinStat = 0;
		UpdateMinMaxStats(King);

		// False is passed here, while GameStateLoaded passes true.
		g.ResetPopulationLimits(false);

		breedingProgress = 0;
		g.Energy = g.EnergyLimit;
		Singleton<GlobalUIController>.Instance.UpdateEnergyUI();

		// Chained assignment zeroes the mutation points earned on all four screens.
		g.BreedingMutationPoints = g.ProductionMutationPoints = g.WarfareMutationPoints = g.ResearchMutationPoints = 0;

		foreach (ScreenController sc in Singleton<GlobalUIController>.Instance.ScreenControllers) {
			sc.UpdateScreenRewardRequirement();
			sc.UpdateScreenRewardProgress();
		}
		UpdateGlobalPopulationUI();
	}
	#endregion

	#region Mutation/RAD Benefits + callbacks
	/// <summary>
	/// Recomputes the benefit of every mutation type listed in GameData.Mutations.
	/// </summary>
	public void UpdateMutationBenefits() {
		for (int i = 0; i < Singleton<DataController>.Instance.GameData.Mutations.Count; i++)
			UpdateMutationBenefit(Singleton<DataController>.Instance.GameData.Mutations[i].MutationType);
	}

	/// <summary>
	/// Stores the benefit for one mutation type, recomputes the value derived from it, then fires
	/// OnMutationChanged. If g.MutationItems has no item of that type, nothing happens and no event
	/// fires.
	/// </summary>
	public void UpdateMutationBenefit(MUTATION_TYPE mutationType) {
		MutationItem m = g.MutationItems.Find(e => e.MutationType == mutationType);
		if (m != null) {
			MutationBenefits[m.MutationType] = SBUtils.MutationBenefit(m);

			// Only these three types feed values cached in this class; other types are only stored
			// in the dictionary.
			if (m.MutationType == MUTATION_TYPE.BREEDING_SPEED) {
				UpdateCurrentBreedingTime();
			} else if (m.MutationType == MUTATION_TYPE.FREAKY_STATS) {
				UpdateBreedingStatRanges();
			} else if (m.MutationType == MUTATION_TYPE.WISDOM_STAT_BONUS) {
				UpdateLevelUpBonus();
			}

			for (int i = 0; i < OnMutationChanged.Count; i++)
				OnMutationChanged[i](m);
		}
	}

	/// <summary>
	/// Recomputes the benefit of every RAD item in g.RADItems; the dictionary must hold SELECTION
	/// and FREE_MUTATION_POINTS before the breeding values that read them are computed.
	/// </summary>
	public void UpdateRADBenefits() {
		foreach (RADItem r in g.RADItems)
			UpdateRADBenefit(r);
	}

	private void UpdateRADBenefit(RADItem radItem) {
		RADBenefits[radItem.RADType] = SBUtils.RADBenefit(radItem);
	}

	/// <summary>
	/// Refreshes one RAD benefit and then the systems that depend on its type; stackCountDelta is
	/// the change in stack count, and a negative value takes the reset branches.
	/// </summary>
	public void RADChanged(RADItem radItem, int stackCountDelta) {
		UpdateRADBenefit(radItem);

		// SELECTION scales both breeding ranges and the level-up gain, so both are recomputed.
		if (radItem.RADType == RAD_TYPE.SELECTION) {
			UpdateBreedingStatRanges();
			UpdateLevelUpBonus();
			BreedingScreenController.Instance.UpdateScreenInfoLabel();
		}
		else if (radItem.RADType == RAD_TYPE.FREE_POPULATION_SLOTS) {
			// Freed population slots change every role's limit, so each screen reassigns its
			// population.
			g.ResetPopulationLimits();
			BreedingScreenController.Instance.PopulationSizeChanged();
			ProductionScreenController.Instance.SetPopulationAssignments();
			WarfareScreenController.Instance.SetPopulationAssignments();
			ResearchScreenController.Instance.SetPopulationAssignments();
		}
		else if (radItem.RADType == RAD_TYPE.IMPROVED_BUILDINGS) {		//affects warfare
			WarfareScreenController.Instance.UpdateWarfareBenefitMultipliers();
			// The warfare screen's items are rebuilt only if it is the screen being shown.
			if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN)
				Singleton<GlobalUIController>.Instance.CurrentScreenController.AddAllScreenItems();
		}
		else if (radItem.RADType == RAD_TYPE.FREE_MUTATION_POINTS) {			//free mutation points
			//if removed, all spent mutation points are reset
			if (stackCountDelta < 0) {
				// Tracks whether any mutation held spent points, so the reset notification appears
				// only when something was really reset.
				bool reset = false;
				foreach (MutationItem im in g.MutationItems) {
					if (im.MutationCount > 0) {
						im.MutationCount = 0;
						UpdateMutationBenefit(im.MutationType);
						reset = true;
					}
				}
				if (reset)
					Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Mutation Points Reset!", "ColorBubbles"));
			}
			// A zero delta recomputes the points silently; any change in stack count shows the
			// notification.
			UpdateRADMutationPoints(stackCountDelta == 0 ? false : true);
		}
		else if (radItem.RADType == RAD_TYPE.INCREASED_SLURPY_SPAWNS) {
			
		}
		else if (radItem.RADType == RAD_TYPE.LONGER_TIME_WARPS) {
			
		}
		else if (radItem.RADType == RAD_TYPE.GREAT_FIELDS) {	//resets the map
			// Any change to GREAT_FIELDS resets the current map, whatever the sign of the delta.
			WarfareScreenController.Instance.ResetCurrentMap();
		}
		else if (radItem.RADType == RAD_TYPE.VISIONS) {
			 // reset all research trees and refund points
			if (stackCountDelta < 0) {
				// Losing stacks resets the research trees; gaining stacks or no change only
				// updates the free research points.
				ResearchScreenController.Instance.ResetResearch(false);
				Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Research Trees Reset!", "reset research"));
			}
			else {
				ResearchScreenController.Instance.UpdateFreeResearchPoints();
			}
		}
		else Debug.LogWarning("No mapping for RAD Type");
	}
	#endregion

	/// <summary>
	/// Installs newLeader as King or Queen by sex. If that leader card controller exists, its
	/// previous occupant is sacrificed or unassigned according to AutoSacrificeOnReplace and
	/// LEADERS_REPLACED is incremented.
	/// </summary>
	private void SetCreatureAsLeader(Creature newLeader) {
		// FEMALE uses the queen card and any other sex uses the king card.
		LeaderCreatureCardController c = (newLeader.Sex == SEX.FEMALE ? BreedingScreenController.Instance.QueenCreatureCardController : BreedingScreenController.Instance.KingCreatureCardController);		
		if (c != null) {
			if (AutoSacrificeOnReplace) {
				c.SacrificeCreature();
			}
			else {
				c.SetAsUnassigned();
			}

			g.IncrementPlayerStat(PLAYER_STAT_TYPE.LEADERS_REPLACED, 1);
		}

		// Any sex other than MALE is stored as Queen.
		if (newLeader.Sex == SEX.MALE) King = newLeader;
		else Queen = newLeader;

		// Comparisons shown on cards are relative to the leader, so unassigned cards and those in
		// any open node panel are refreshed against the new one.
		SBUtils.UpdateCreatureCardControllersStatsVsNewLeader(UnassignedCreatureCardControllers, newLeader);
		if (Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController != null)
			SBUtils.UpdateCreatureCardControllersStatsVsNewLeader(Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.CreatureCardControllers, newLeader);
	}

	/// <summary>
	/// Moves c to newRole. Production, soldier and research roles have a limit; when the role is
	/// full, its weakest member is first sacrificed or sent back to unassigned. If no creature can
	/// be replaced, or the open panel's card for it is not actionable, the whole move is cancelled.
	/// </summary>
	public void ChangeCreatureRole(Creature c, CREATURE_ROLE newRole) {
		bool changedUnassigned = false;

		//replace
		if (newRole == CREATURE_ROLE.COOKIE_PRODUCTION 
			|| newRole == CREATURE_ROLE.SOLDIER 
			|| newRole == CREATURE_ROLE.RESEARCH) {

			// For example a limit of 4 with 4 soldiers already present makes the next soldier
			// replace one of them.
			int populationLimit = SBUtils.CurrentPopulationLimitForRole(newRole);
			int creatureCount = g.Creatures.FindAll(i => i.Role == newRole).Count;

			if (populationLimit <= creatureCount) {
				// Fighting or dead creatures are never chosen, so a role made up only of them
				// cancels the move.
				Creature replaceC = WeakestInRole(newRole);
				if (replaceC == null) return;
				StandardCreatureCardController replaceController = null;

				NodeDetailsController ndc = Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController;
				// When the node panel for this role is open, its card does the replacement so the
				// panel stays in step. An unactionable card cancels the whole move; without a card
				// (the panel still fading in) the creature is replaced directly.
				if (ndc != null && (ndc.NodeCreaturesRole == newRole || ndc.NodeCreaturesRole == CREATURE_ROLE.LEADER)) {
					replaceController = ndc.CreatureCardControllers.Find(i => i.Creature == replaceC);
					if (replaceController != null && !CreatureCardControllerActionable(replaceController, replaceController.Creature.Role, newRole, true)) return;
				}

				// A card in the open panel handles the replacement itself; otherwise the creature
				// is changed directly.
				if (AutoSacrificeOnReplace) {
					if (replaceController != null) replaceController.SacrificeCreature();
					else KillCreature(replaceC, true);
				}
				else {
					// Moving a creature to unassigned changes the unassigned list, so the
					// auto-action check below must run.
					if (replaceController != null) replaceController.MoveCardToUnassigned();
					else {
						CreatureUnassigned(replaceC);
						AddCreatureToPopulationScrollview(replaceC, true);
					}

					changedUnassigned = true;
				}

				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.CREATURE_REPLACED);
			}	
		}

		// PreviousRole is stored before the change so listeners can see where the creature came
		// from.
		c.PreviousRole = c.Role;
		c.Role = newRole;

		// The creature's card leaves the unassigned list here but is not returned to its pool by
		// this method.
		StandardCreatureCardController removeController = UnassignedCreatureCardControllers.Find(i => i.Creature == c);
		if (removeController != null) {
			UnassignedCreatureCardControllers.Remove(removeController);
			changedUnassigned = true;
		}

		// Leaders also change the reference every card is compared to, so the auto-action check is
		// rerun.
		if (newRole == CREATURE_ROLE.LEADER) {
			SetCreatureAsLeader(c);
			changedUnassigned = true;
		}

		if (changedUnassigned) AutoActionCheck();
		for (int i = 0; i < OnCreatureRoleChanged.Count; i++) OnCreatureRoleChanged[i](c);

		//dialog
		if (Singleton<TutorialController>.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.NONE) {
			// Fires when every creature is in a role and the count has reached g.PopulationLimit,
			// leaving no room for unassigned creatures.
			if (g.Creatures.FindAll(i => i.Role != CREATURE_ROLE.UNASSIGNED).Count == (int)g.PopulationLimit) {
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.ERROR_NO_UNASSIGNED_SLOTS);
			}
		}

		UpdateGlobalPopulationUI();
	}

	/// <summary>
	/// Switches every unassigned card to the context of the screen now shown.
	/// </summary>
	void OnScreenChanged() {
		CREATURE_CARD_CONTEXT cardContext = CurrentCardContext();
		
		for (int i = 0; i < UnassignedCreatureCardControllers.Count; i++)
			UnassignedCreatureCardControllers[i].CreatureCardContext = cardContext;
	}

	/// <summary>
	/// A level-up can raise stats, so the trackers are updated first; the auto-action check reruns
	/// only for leaders and unassigned creatures, whose comparisons it affects.
	/// </summary>
	public void CreatureLevelledUp(Creature c) {
		UpdateMinMaxStats(c);
		for (int i = 0; i < OnCreatureLevelledUp.Count; i++) 
			OnCreatureLevelledUp[i](c);

		if (c.Role == CREATURE_ROLE.LEADER || c.Role == CREATURE_ROLE.UNASSIGNED) 
			AutoActionCheck();
	}

	/// <summary>
	/// Forwards an HP change to every OnCreatureHPChanged listener.
	/// </summary>
	public void CreatureHPChanged(Creature c) {
		for (int i = 0; i < OnCreatureHPChanged.Count; i++)
			OnCreatureHPChanged[i](c);
	}

	/// <summary>
	/// Removes a player creature from the population and from the unassigned cards, rechecks
	/// auto-actions and resets the scroll when the grid empties.
	/// </summary>
	public void CreatureDied(Creature c) {			//only KillCreature will call this for now
		
		// Enemy creatures are not in the population, so only the OnCreatureDied callbacks below
		// run for them.
		if (!c.isEnemy) {
			g.Creatures.Remove(c);
			StandardCreatureCardController scc = UnassignedCreatureCardControllers.Find(i => i.Creature == c);
			if (scc != null) {
				UnassignedCreatureCardControllers.Remove(scc);
				AutoActionCheck();
				if (UnassignedCreatureCardControllers.Count == 0)
					StartCoroutine(SBUtils._ResetScrollContentsPosition(CreatureCardGrid.gameObject));
			}
			UpdateGlobalPopulationUI();
		}

		for (int i = 0; i < OnCreatureDied.Count; i++) OnCreatureDied[i](c);
	}

	/// <summary>
	/// Marks c as unassigned, keeping its old role in PreviousRole, and notifies listeners.
	/// </summary>
	public void CreatureUnassigned(Creature c) {
		c.PreviousRole = c.Role;
		c.Role = CREATURE_ROLE.UNASSIGNED;
		UpdateGlobalPopulationUI();

		// Only a former leader gets a card here, and not while the leader node panel is open. In
		// other cases the caller adds the card, as _UnassignFromRole and ChangeCreatureRole do.
		if (c.PreviousRole == CREATURE_ROLE.LEADER) {
			if (Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController == null || Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.NodeCreaturesRole != CREATURE_ROLE.LEADER) 
				AddCreatureToPopulationScrollview(c, true);
		}
		for (int i = 0; i < OnCreatureUnassigned.Count; i++) OnCreatureUnassigned[i](c);
	}

	/// <summary>
	/// Maps the current screen to a card context; any screen not listed gives UNKNOWN.
	/// </summary>
	private CREATURE_CARD_CONTEXT CurrentCardContext() {
		switch (Singleton<GlobalUIController>.Instance.CurrentScreen) {
			case GAME_SCREEN.BREEDING_SCREEN:
				return CREATURE_CARD_CONTEXT.BREEDING_SCREEN;
			case GAME_SCREEN.PRODUCTION_SCREEN:
				return CREATURE_CARD_CONTEXT.PRODUCTION_SCREEN;
			case GAME_SCREEN.WARFARE_SCREEN: 
				return CREATURE_CARD_CONTEXT.WARFARE_SCREEN;
			case GAME_SCREEN.RESEARCH_SCREEN:
				return CREATURE_CARD_CONTEXT.RESEARCH_SCREEN;
			default:
				return CREATURE_CARD_CONTEXT.UNKNOWN;
		}
	}

	#region Creature Levelling

	//"player creatures" is a list of every derp in the population
	public void GrantPlayerCreaturesXP(double xp) {
		// Every creature gets the same amount, whatever its role.
		for (int i = 0; i < g.Creatures.Count; i++) {
			g.Creatures[i].GrantXP(xp);
		}
	}
	#endregion
	
	#region Population Scrollview/Grid
	/// <summary>
	/// Creates an unassigned creature of the current species, counts it in the stat trackers and
	/// adds it to the population, without creating a card.
	/// </summary>
	public Creature AddCreatureToPopulation(SEX creatureSex) {
		Species curSpecies = CurrentSpecies;
		Creature newCreature = new Creature(creatureSex, CREATURE_ROLE.UNASSIGNED, curSpecies);
		// Trackers are updated before the add, so the creature's stats already exist when its
		// constructor returns.
		UpdateMinMaxStats(newCreature);
		g.Creatures.Add(newCreature);

		UpdateGlobalPopulationUI();
		
		return newCreature;
	}

	/// <summary>
	/// Updates the population trackers from one creature: with stats 12, 15, 11 and 14 its minimum
	/// is 11 and its maximum is 15.
	/// </summary>
	private void UpdateMinMaxStats(Creature c) {
		// Start values ensure any real stat replaces them; a creature with no stats leaves min at
		// MaxValue and max at MinValue, which change no tracker.
		double min = double.MaxValue;
		double max = double.MinValue;
		for (int i = 0; i < c.Stats.Count; i++) {
			max = Math.Max(max, (double)c.Stats[i].Value);
			min = Math.Min(min, (double)c.Stats[i].Value);
		}

		if (min < (double)MinPopulationStat) MinPopulationStat = min;
		// Only a higher minimum raises MaxMinStat, so evolution progress never falls here and is
		// refreshed only when it grows.
		if (min > (double)MaxMinStat) {
			MaxMinStat = min;
			UpdateEvolutionProgress();
		}
		if (max > (double)MaxPopulationStat) MaxPopulationStat = max;
	}

	/// <summary>
	/// Creates a new unassigned creature, tracks lame spawns, gives it a sorted card and fires
	/// OnCreatureSpawned; the creatureSex argument is replaced in both branches below.
	/// </summary>
	public Creature SpawnCreature(SEX creatureSex = SEX.NONE) {

		// Until SACRIFICE_INTRO is done, sexes are fixed in the order male, female, then male, so the
		// tutorial has a known pair. After that each sex has an even chance.
		if (!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.SACRIFICE_INTRO)) {
			if (g.Creatures.Count == 0) creatureSex = SEX.MALE;
			else if (g.Creatures.Count == 1) creatureSex = SEX.FEMALE;
			else creatureSex = SEX.MALE;
		} else {
			// UnityEngine.Random gives a value in [0, 1], so values above 0.5 give a male.
			creatureSex = UnityEngine.Random.value > .5f ? SEX.MALE : SEX.FEMALE;
		}

		// lameDerpSpawns is read when the new creature's stats are rolled, so a change here
		// affects the next spawn.
		Creature spawned = AddCreatureToPopulation(creatureSex);
		// A spawn no better than its leader counts as lame. The counter widens the next roll's
		// lower bound, and it counts double until SPECIES_UNLOCKED is finished.
		if (SBUtils.StatDeltaVsLeader(spawned, true) <= 0) {
			lameDerpSpawns++;
			if (!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.SPECIES_UNLOCKED)) lameDerpSpawns++;
		}
		else
			lameDerpSpawns = 0;
		
		// Sorting on add places the new card at once by the user's chosen sort mode.
		AddCreatureToPopulationScrollview(spawned, true);
		for (int i = 0; i < OnCreatureSpawned.Count; i++) OnCreatureSpawned[i](spawned);
		
		return spawned;
	}

	/// <summary>
	/// Fills c.Stats. With no leaders, or for an enemy, every stat is 10 and Generation is 1;
	/// otherwise stats come from the leaders through one of three cases below.
	/// </summary>
	public void SetInitialStats(Creature c) {
		if (King == null || Queen == null || c.isEnemy) {
			c.Stats.Add(new Stat(10, STAT_TYPE.STRENGTH));
			c.Stats.Add(new Stat(10, STAT_TYPE.VITALITY));
			c.Stats.Add(new Stat(10, STAT_TYPE.AGILITY));
			c.Stats.Add(new Stat(10, STAT_TYPE.INTELLIGENCE));
			c.Generation = 1;
		} else {
			//FIRST DERP OF FAMILY GETS STATS AUGMENTED
			if ((double)g.GetPlayerStat(PLAYER_STAT_TYPE.LEADERS_REPLACED).StatValue == 0) {
				// With King stats of 10 each this gives 10 strength, 12 vitality, 12 agility and
				// 10 intelligence.
				for (int i = 0; i < King.Stats.Count; i++) {
					Stat kingStat = King.Stats[i];
					double statValue = kingStat.Value;
					if (kingStat.StatType == STAT_TYPE.STRENGTH || kingStat.StatType == STAT_TYPE.INTELLIGENCE)
						statValue = kingStat.Value;
					else statValue += 2;
					c.Stats.Add(new Stat(statValue, kingStat.StatType));
				}
			} 
			//FIRST DERP OF GENERATION GETS STATS AUGMENTED
			else if ((double)g.GetPlayerStat(PLAYER_STAT_TYPE.DERPS_SACRIFICED).StatValue <= 1) {
				// Intelligence and agility are taken from the King minus 3 and the others are
				// copied, so King 10s give 10, 10, 7 and 7.
				for (int i = 0; i < King.Stats.Count; i++) {
					Stat kingStat = King.Stats[i];
					double statValue = kingStat.Value;
					if (kingStat.StatType == STAT_TYPE.INTELLIGENCE || kingStat.StatType == STAT_TYPE.AGILITY)
						statValue = kingStat.Value - 3;
					else statValue = kingStat.Value;
					c.Stats.Add(new Stat(statValue, kingStat.StatType));
				}
			} 
			//BREED STATS WITHIN CONSTRAINTS
			else {
				// Lower offset from each parent's stat, starting at the negative breeding range.
				double chance = NegativeStatBeedingRange; // SPREAD
				// With a negative range the max picks chance times lameDerpSpawns / 5 until five
				// lame spawns, so the offset becomes chance * (1 - lame / 5): -3 gives -3 at 0,
				// -1.8 at 2 and 0 from 5 upward.
				double difficultyFormulaAlpha = Math.Max(chance, chance / 5 * lameDerpSpawns);
				chance += Math.Abs(difficultyFormulaAlpha);
				Stat firstFreeStat = null;
				bool firstGenie = false;
				
				// Each gene genie charge covers one spawn and is used up here.
				if (g.GeneGenieSpawns > 0) {
					g.GeneGenieSpawns--;
					firstGenie = true;
				}
				for (int i = 0; i < King.Stats.Count; i++) {
					Stat kingStat = King.Stats[i];
					Stat queenStat = Queen.Stats.Find(x => kingStat.StatType == x.StatType);
					double min, max;
					//gene genie spawns start at the better parent's stat
					if (firstGenie) {
						// For example King 20, Queen 16 and a positive range of 3 give a roll from
						// 20 to 35.
						min = Math.Max((double)kingStat.Value, (double)queenStat.Value);
						max = Math.Max((double)kingStat.Value, (double)queenStat.Value) + (double)PositiveStatBeedingRange * 5;
					}
					else {
						// Each parent's stat is shifted by the offset, and the lower result is the
						// minimum of the roll.
						double statWKing = (double)kingStat.Value + chance;
						double statWQueen = (double)queenStat.Value + chance;
						//upper bound is the better parent plus the mutation range, at least one point
						max = Math.Max((double)kingStat.Value, (double)queenStat.Value);
						max = Math.Max(max + (double)PositiveStatBeedingRange, max + 1);
						min = Math.Min(statWQueen, statWKing);
					}

					// The roll uses the shared random instance.
					double value = SBUtils.DoubleInRange(random, min, max);
					// Rounded to a whole number and floored at 0, so no stat is negative.
					value = Math.Max(Math.Round(value), 0);
					Stat statWMods = new Stat(value, kingStat.StatType);
					// Keeps the lowest rolled stat; with equal values the first one found is kept.
					if (firstFreeStat == null || (double)statWMods.Value < (double)firstFreeStat.Value) 
						firstFreeStat = statWMods;
					
					c.Stats.Add(statWMods);
				}
				// The lowest stat gets the EQUALIZE_STATS bonus times the species multiplier,
				// rounded; a stat of 13 with bonus 1 and multiplier 2 becomes 15.
				firstFreeStat.Value = Math.Round((double)firstFreeStat.Value + MutationBenefits[MUTATION_TYPE.EQUALIZE_STATS] * (double)SpeciesStatMultiplier);
			}
		}

		// In debug mode a positive debugGenerations value overrides the generation.
		if (Singleton<DataController>.Instance.debugMode && Singleton<DataController>.Instance.debugGenerations > 0) {
			c.Generation = Singleton<DataController>.Instance.debugGenerations;
		}
		else {
			if (King == null || Queen == null) c.Generation = 1; 
				//new derp is one more than the highest generation of the two parents
			else c.Generation = Mathf.Max((int)King.Generation, (int)Queen.Generation) + 1;
		}
		// Only player creatures count toward the highest generation bred.
		if (!c.isEnemy) g.UpdateMaxStatValue(PLAYER_STAT_TYPE.HIGHEST_GENERATION_BRED, (int)c.Generation);

		// In debug mode a positive debugDerpStat sets every stat, after all the rolls above.
		if (Singleton<DataController>.Instance.debugMode && Singleton<DataController>.Instance.debugDerpStat > 0) {
			foreach (Stat s in c.Stats)
				s.Value = Singleton<DataController>.Instance.debugDerpStat;
		}
	}

	/// <summary>
	/// Count of recent spawns no better than their leader; resets to 0 after a better spawn and on
	/// a game state change.
	/// </summary>
	private int lameDerpSpawns = 0;
	/// <summary>
	/// Gives c a pooled card in the unassigned grid, optionally sorting, then reruns the
	/// auto-action check. Dead creatures and creatures no longer in the population get no card.
	/// </summary>
	public void AddCreatureToPopulationScrollview(Creature c, bool sortOnAdd) {
		if ((double)c.CurrentHP <= 0) return;
		if (!g.Creatures.Contains(c)) return;
		StandardCreatureCardController ucc = StandardCreatureCardPrefab.GetPooledInstance<StandardCreatureCardController>(CreatureCardGrid.transform);

		// The stat list holds only NONE for this card.
		ucc.InitWithCreature(c, CurrentCardContext(), new List<STAT_TYPE>{ STAT_TYPE.NONE });
		UnassignedCreatureCardControllers.Add(ucc);
		if (sortOnAdd) SortCreatureCards();
		AutoActionCheck();
		// The scroll position is reset when the grid goes from empty to one card.
		if (UnassignedCreatureCardControllers.Count == 1) 
			StartCoroutine(SBUtils._ResetScrollContentsPosition(CreatureCardGrid.gameObject));
	}

	private DERP_SORT_MODE derpSortMode;
	/// <summary>
	/// Reads the user's sort mode, 0 when unset, sorts the card list in place and lays out the grid
	/// in that order.
	/// </summary>
	public void SortCreatureCards() {
		//sort and reposition card controllers
		derpSortMode = (DERP_SORT_MODE)g.GetIntPlayerPref("USER_PREF_UNASSIGNED_DERP_SORT_MODE", 0);
		SBUtils.SortCreatureCards(utilizedStats, derpSortMode, UnassignedCreatureCardControllers);
		CreatureCardGrid.Reposition();
	}

	/// <summary>
	/// Reparents an existing card into the unassigned grid instead of taking one from the pool; the
	/// new card goes to the end of the list and is not sorted.
	/// </summary>
	public void MoveCreatureCardToPopulationScrollview(StandardCreatureCardController ccc) {
		ccc.transform.parent = CreatureCardGrid.transform;
		ccc.CreatureCardContext = CurrentCardContext();
		UnassignedCreatureCardControllers.Add(ccc);
		CreatureCardGrid.Reposition();
		AutoActionCheck();
		if (UnassignedCreatureCardControllers.Count == 1) 
			StartCoroutine(SBUtils._ResetScrollContentsPosition(CreatureCardGrid.gameObject));
	}
	#endregion

	#region Destruction + confirm prompts
	/// <summary>
	/// Marks c as SACRIFICED, keeping its old role in PreviousRole, then removes it through
	/// CreatureDied. With grantEnergy the sacrifice energy is added and the sacrifice stats are
	/// counted.
	/// </summary>
	public void KillCreature(Creature c, bool grantEnergy = true) {
		c.PreviousRole = c.Role;
		c.Role = CREATURE_ROLE.SACRIFICED;
		if (grantEnergy) {
			float trueEnergy = SBUtils.EnergyForSacrificingCreature(c);
			g.UpdateEnergy(trueEnergy, true);
			g.IncrementPlayerStat(PLAYER_STAT_TYPE.ENERGY_GAINED_FROM_DERPS_SACRIFICED, trueEnergy);
			AnalyticsHelper.LogEvent("DERP_SACRIFICED", null);
			g.IncrementPlayerStat(PLAYER_STAT_TYPE.DERPS_SACRIFICED, 1);
		}

		CreatureDied(c);
	}
	#endregion

	#region Card actions (angel, reaper)
	/// <summary>
	/// Clears every angel and reaper mark before the check below sets them again, so a changed
	/// preference starts from a clean state.
	/// </summary>
	public void AngelPreferenceToggled() {
		//first disable all angelsController
		for (int i = 0; i < UnassignedCreatureCardControllers.Count; i++) {
			UnassignedCreatureCardControllers[i].ToggleAngelActive(false);
			UnassignedCreatureCardControllers[i].ToggleReaperActive(false);
		}
		AutoActionCheck();
	}

	/// <summary>
	/// Reapers are marked before angels because the angel check skips any card with an active
	/// reaper.
	/// </summary>
	public void AutoActionCheck() {
		ReaperCheck();
		AngelCheck();
	}

	/// <summary>
	/// Marks a card with the reaper when the power is on and its unassigned creature is worse than
	/// its leader, equal to the leader but at the same level or higher, worse than the other
	/// unassigned creatures, or has a NaN delta; all other cards lose the mark.
	/// </summary>
	private void ReaperCheck() {
		for (int i = 0; i < UnassignedCreatureCardControllers.Count; i++) {
			StandardCreatureCardController scc = UnassignedCreatureCardControllers[i];
			if (Singleton<PowersController>.Instance.ReaperEnabled && scc.Creature.Role == CREATURE_ROLE.UNASSIGNED && !scc.ReaperBlocked) {
				percentDeltaVsLeader = SBUtils.StatDeltaVsLeader(scc.Creature);
				// percentDeltaVsUnassigned is a field and is refreshed whenever the leader delta is
				// not negative; a negative or NaN delta marks the card whatever it holds.
				if (percentDeltaVsLeader >= 0)
					percentDeltaVsUnassigned = SBUtils.StatDeltaVsUnassigned(scc.Creature);
				// The equal case reads King or Queen Level, so it needs the leader of that sex to
				// be set.
				if (percentDeltaVsLeader < 0 || (percentDeltaVsLeader == 0 && (int)scc.Creature.Level >= (int)(scc.Creature.Sex == SEX.MALE ? King.Level : Queen.Level)) || percentDeltaVsUnassigned < 0 || double.IsNaN(percentDeltaVsLeader)) {
					if (!scc.ReaperActive) scc.ToggleReaperActive(true);
				} else {
					scc.ToggleReaperActive(false);
				} 
			} else {
				scc.ToggleReaperActive(false);
			}
		}
	}
	
	/// <summary>
	/// Males and females are checked separately, so each sex can have its own angel.
	/// </summary>
	public void AngelCheck() {
		CheckAngelForGenderedCards(UnassignedCreatureCardControllers.FindAll(i => i.Creature.Sex == SEX.MALE));
		CheckAngelForGenderedCards(UnassignedCreatureCardControllers.FindAll(i => i.Creature.Sex == SEX.FEMALE));
	}

	/// <param name="cards">unassigned and sexed</param>
	/// logic: if card is angel, then check to see if he is the next highest stat
	/// otherwise if another derp would solely surpass the angel in deltaVsLeader, then
	/// move the angel tag to the next guy and perform a countdown
	/// else do not change the angel tag at all
	private void CheckAngelForGenderedCards(List<StandardCreatureCardController> cards) {
		// Starts at 0, so only a card with a positive delta wins through the first branch.
		float highestStatDelta = 0f;
		// Lowest level seen among equal-delta candidates, starting above every real level.
		int highestLvl = int.MaxValue;
		StandardCreatureCardController highestStatCard = null;

		StandardCreatureCardController activeAngel = null;

		for (int i = 0; i < cards.Count; i++) {
			StandardCreatureCardController scc = cards[i];

			//locate whether there is an existing angel
			if (scc.AngelActive)
				activeAngel = scc;

			//not valid for anything
			if (scc.ReaperActive || Singleton<PowersController>.Instance.AngelMode <= 0 || scc.Creature.Role != CREATURE_ROLE.UNASSIGNED || scc.AngelBlocked) continue;

			//look for highest stat
			float sd = SBUtils.StatDeltaVsLeader(scc.Creature);
			// The strictly highest delta wins, and among equal positive deltas the first in list
			// order is kept.
			if (sd > highestStatDelta) {
				highestStatDelta = sd;
				highestStatCard = scc;
			}
			//none found yet and this one is equal
			//then take it if it is lower level than the leader 
			else if (highestStatCard == null && sd == highestStatDelta) {
				// A zero-delta card qualifies only if it is below its leader's level and nothing
				// has been chosen yet; once one is chosen this branch no longer runs.
				if ((int)scc.Creature.Level < (int)(scc.Creature.Sex == SEX.MALE ? King.Level : Queen.Level) && (int)scc.Creature.Level < highestLvl) {
					highestLvl = (int)scc.Creature.Level;
					highestStatCard = scc;
				}
			}
		}
		//there won't be an angel now
		if (highestStatCard == null) {
			// if there was an angel before, clear it
			if (activeAngel != null) activeAngel.ToggleAngelActive(false);
		}
		//there will be an angel now
		else {
			//switching angels
			if (highestStatCard != activeAngel) {
				//if there is an old angel, then clear him first
				if (activeAngel != null) {
					activeAngel.ToggleAngelActive(false);
					// The new angel inherits the old angel's countdown, so switching does not
					// restart the auto action.
					highestStatCard.ToggleAngelActive(true, activeAngel.AngelAutoActionTime);
				} else highestStatCard.ToggleAngelActive(true);
			} else {	//continuing to be the angel
				// The sprite shows the green angel when AngelMode is not 1.
				highestStatCard.AutoActionSprite.GetComponent<UIButton>().normalSprite = Singleton<PowersController>.Instance.AngelMode != 1 
																						? "angel-green" : "angel";
			}
		}
	}

	/// <summary>
	/// Lays out the grid again, keeps the scroll view in bounds vertically and refreshes its
	/// scrollbars, then clears TidyUpNeeded.
	/// </summary>
	private void TidyUpAfterCardReturn() {
		CreatureCardGrid.Reposition();
		PopulationScrollView.RestrictWithinBounds(false, true, false);
		PopulationScrollView.UpdateScrollbars();
		TidyUpNeeded = false;
	}
	#endregion

	#region Sacrifice
	///Return number of actionable creatures in the role
	public int SacrificeAllCreaturesInRole(CREATURE_ROLE role) {
		// Fighting creatures are not counted; with none left the coroutine is not started and 0 is
		// returned.
		int numActionable = g.Creatures.FindAll(i => i.Role == role && !i.isFighting).Count;
		if (numActionable > 0) 
			StartCoroutine(_SacrificeAllCreaturesInRole(role));
		return numActionable;
	}

	/// <summary>
	/// Sacrifices a role's creatures one every 0.025 seconds through their cards, skipping cards
	/// that are not actionable; the lists are copies because each sacrifice changes the originals.
	/// </summary>
	private IEnumerator _SacrificeAllCreaturesInRole(CREATURE_ROLE role) {
		if (role == CREATURE_ROLE.UNASSIGNED) {
			// UnassignedCreatureCardControllers shrinks as creatures die, so the loop walks a
			// copy.
			List<StandardCreatureCardController> actionList = new List<StandardCreatureCardController>();
			actionList.AddRange(Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers);

			foreach (StandardCreatureCardController ccc in actionList) {
				if (!CreatureCardControllerActionable(ccc, role, CREATURE_ROLE.SACRIFICED, true)) continue;
				ccc.SacrificeCreature();
				yield return Yielders.WaitFor(0.025f);
			}
		} else {
			NodeDetailsController ndc = Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController;
			if (ndc != null && (ndc.NodeCreaturesRole == role || ndc.NodeCreaturesRole == CREATURE_ROLE.LEADER)) {
				List<StandardCreatureCardController> actionList = new List<StandardCreatureCardController>();
				actionList.AddRange(ndc.CreatureCardControllers.FindAll(i => i.Creature.Role == role));
				foreach (StandardCreatureCardController ccc in actionList) {
					// The panel can be closed or changed between steps; the loop then stops and
					// the rest are left alone.
					if (ndc == null || (ndc.NodeCreaturesRole != role && ndc.NodeCreaturesRole != CREATURE_ROLE.LEADER)) break;
					if (!CreatureCardControllerActionable(ccc, role, CREATURE_ROLE.SACRIFICED, true)) continue;
					ccc.SacrificeCreature();
					yield return Yielders.WaitFor(0.025f);
				}					
			} else {
				// Without a matching open panel there are no cards to animate, so each creature in
				// the role is killed at once with no delay.
				List<Creature> actionList = g.Creatures.FindAll(i => i.Role == role);
				foreach (Creature c in actionList) 
					KillCreature(c, true);
			}
		}
	}

	/// <summary>
	/// True when the card can take an action now: it is active with a creature in currentRole that
	/// is not fighting, and (when asked) it is not the card being pressed.
	/// </summary>
	public bool CreatureCardControllerActionable(StandardCreatureCardController ccc, CREATURE_ROLE currentRole, CREATURE_ROLE newRole, bool disallowCurrentlyPressed) {
		if (
			ccc == null 
			|| !ccc.gameObject.activeInHierarchy 
			|| ccc.Creature == null 
			|| ccc.Creature.Role != currentRole 
			|| ccc.Creature.isFighting 
			|| (ccc == Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController && disallowCurrentlyPressed == true)
			|| (newRole == CREATURE_ROLE.LEADER && Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController != null && Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController.Creature.Role == CREATURE_ROLE.LEADER && Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController.Creature.Sex == ccc.Creature.Sex)
			|| (newRole == CREATURE_ROLE.SOLDIER && (int)g.SoldierPopulationLimit <= WarfareScreenController.Instance.PlayerArmy.Count && WarfareScreenController.Instance.PlayerArmy.Find(i => i.isFighting) != null)
		) return false;
		return true;
	}
	#endregion

	#region Unassign
	/// <summary>
	/// Unassigns the from role. Currently, all actions are performed regardless
	/// of actionability.
	/// </summary>
	/// <returns>The number of creatures in the role</returns>
	/// <param name="role">Role.</param>
	public int UnassignFromRole(CREATURE_ROLE role) {
		// UNASSIGNED is already the target, so 0 is returned and nothing starts.
		if (role == CREATURE_ROLE.UNASSIGNED) return 0;
		int numActionable = g.Creatures.FindAll(i => i.Role == role).Count;
		// The returned count includes fighting creatures even though the coroutine skips them.
		StartCoroutine(_UnassignFromRole(role));
		return numActionable;
	}

	/// <summary>
	/// Unassigns a role's creatures one every 0.025 seconds, through the open panel's cards when
	/// that panel matches, otherwise directly.
	/// </summary>
	private IEnumerator _UnassignFromRole(CREATURE_ROLE role) {
		NodeDetailsController ndc = Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController;
		if (ndc != null && (ndc.NodeCreaturesRole == role || ndc.NodeCreaturesRole == CREATURE_ROLE.LEADER)) {
			List<StandardCreatureCardController> actionList = new List<StandardCreatureCardController>();
			actionList.AddRange(ndc.CreatureCardControllers.FindAll(i => i.Creature.Role == role));
			foreach (StandardCreatureCardController ccc in actionList) {
				// Stops if the panel closes or switches to another role partway through.
				if (ndc == null || (ndc.NodeCreaturesRole != role && ndc.NodeCreaturesRole != CREATURE_ROLE.LEADER)) break;
				if (!CreatureCardControllerActionable(ccc, role, CREATURE_ROLE.UNASSIGNED, true)) continue;
				ccc.MoveCardToUnassigned();
				yield return Yielders.WaitFor(0.025f);
			}					
		} else {
			// Each creature is checked again after every wait, since its role or fight state can
			// change meanwhile.
			List<Creature> actionList = g.Creatures.FindAll(i => i.Role == role);
			foreach (Creature c in actionList) {
				if (c == null) continue;
				if (c.Role != role) continue;
				if (c.isFighting) continue;
				CreatureUnassigned(c);
				AddCreatureToPopulationScrollview(c, true);
				yield return Yielders.WaitFor(0.025f);
			}
		}
	}
	#endregion

	#region MoveToRole
	/// <summary>
	/// Same as Unassign, will ignore actionability
	/// </summary>
	public int MoveToRoleFromRole(CREATURE_ROLE toRole, CREATURE_ROLE fromRole, DRAFT_OPTION draftOption = DRAFT_OPTION.PREFER_REAPERS) {
		// Moves up to toRole's limit of creatures from fromRole and returns how many were queued
		// or moved; an empty fromRole returns 0.
		int numActionable = g.Creatures.FindAll(i => i.Role == fromRole).Count;
		if (numActionable == 0)
			return 0;

		int populationLimit = SBUtils.CurrentPopulationLimitForRole(toRole);

		int returnVal = 0;
		if (fromRole == CREATURE_ROLE.UNASSIGNED) {
			//get all cards in the population scrollview
			List<StandardCreatureCardController> actionList = new List<StandardCreatureCardController>();
			actionList.AddRange(Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers);

			//keep the angels back where possible, then abandon extras
			if (draftOption == DRAFT_OPTION.PREFER_REAPERS) {
				// With a limit of 3 and 5 cards, the male angel is kept back, then the female
				// angel if still over the limit, and the first 3 remaining cards in display order
				// are moved.
				if (actionList.Count > populationLimit) {
					// This finds the male angel card. When there are more cards
					// than slots, each sex's angel is kept back before the rest is cut to the
					// limit.
					StandardCreatureCardController angel = actionList.Find(i => i.Creature.Sex == SEX.MALE && i.AngelActive == true);
					if (angel != null)
						actionList.Remove(angel);
				}
				if (actionList.Count > populationLimit) {
					StandardCreatureCardController angel = actionList.Find(i => i.Creature.Sex == SEX.FEMALE && i.AngelActive == true);
					if (angel != null)
						actionList.Remove(angel);
				}
				if (actionList.Count > populationLimit)
					actionList = actionList.GetRange(0, populationLimit);
			}
			else if (draftOption == DRAFT_OPTION.DINNER_BELL) {
				//remove all angels, then abandon extras
				
				bool foundSomething = false;

				// Walks backwards so removing angels does not skip cards.
				for (int i = actionList.Count - 1; i >= 0; i--) {
					StandardCreatureCardController scc = actionList[i];
					if (scc.AngelActive) {
						actionList.Remove(scc);
						foundSomething = true;
					}
				}
				//we didn't find any angels at all, get rid of the first (aka highest) stat on the scrollview
				if (!foundSomething && actionList.Count > 0) actionList.Remove(actionList[0]);

				// The Dinner Bell is limited by the free soldier slots, not by populationLimit.
				actionList = actionList.GetRange(0, Mathf.Min(actionList.Count, (int)g.SoldierPopulationLimit - WarfareScreenController.Instance.PlayerArmy.Count));
			}

			// Nothing left to move after the filters, so no coroutine starts.
			if (actionList.Count == 0) return 0;
			returnVal = actionList.Count;
			StartCoroutine(_MoveCardsBetweenRoles(actionList, fromRole, toRole));
		} else {
			NodeDetailsController ndc = Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController;
			// Without a panel showing fromRole's cards, creatures are moved directly.
			if (ndc == null || (ndc != null && (ndc.NodeCreaturesRole != fromRole && ndc.NodeCreaturesRole != CREATURE_ROLE.LEADER))) {			//move the actual creature
				List<Creature> actionList = g.Creatures.FindAll(i => i.Role == fromRole);
				foreach (Creature c in actionList) {
					if (c.isFighting) continue;
					returnVal++;
					ChangeCreatureRole(c, toRole);	//will take care of automatically "replacing" in the node controller
					if (ndc != null) 
						ndc.AddCreatureToNode(c);
					// The count is checked after each move, so at most populationLimit creatures
					// are moved.
					if (returnVal >= populationLimit) break;
				}
			} else {																															//move the cards
				List<StandardCreatureCardController> actionList = new List<StandardCreatureCardController>();
				// Cards are taken in the panel's order, and only the first populationLimit are
				// moved.
				actionList.AddRange(ndc.CreatureCardControllers.FindAll(i => i.Creature.Role == fromRole));

				//tidy up by stage
				if (actionList.Count > populationLimit)
					actionList = actionList.GetRange(0, populationLimit);

				returnVal = actionList.Count;
				StartCoroutine(_MoveCardsBetweenRoles(actionList, fromRole, toRole));
			}
		} 

		return returnVal;
	}

	/// <summary>
	/// Moves cards one every 0.025 seconds; the first card that is not actionable stops the whole
	/// run, leaving the rest where they are.
	/// </summary>
	private IEnumerator _MoveCardsBetweenRoles(List<StandardCreatureCardController> actionList, CREATURE_ROLE fromRole, CREATURE_ROLE toRole) {
		foreach (StandardCreatureCardController ccc in actionList) {
			if (!CreatureCardControllerActionable(ccc, fromRole, toRole, true)) break;
			if (toRole == CREATURE_ROLE.COOKIE_PRODUCTION)
				ccc.SetAsCookieProduction();
			else if (toRole == CREATURE_ROLE.SOLDIER)
				ccc.SetAsSoldier();
			else if (toRole == CREATURE_ROLE.RESEARCH)
				ccc.SetAsResearch();
			yield return Yielders.WaitFor(0.025f);
		}
	}

	///Replace methods used on all NON-NodeRosterController cards
	private Creature WeakestInRole(CREATURE_ROLE role) {
		// Only creatures that can be replaced are considered: not fighting and with HP above 0.
		List<Creature> creaturesInRole = g.Creatures.FindAll(i => i.Role == role && !i.isFighting && (double)i.CurrentHP > 0);
		Creature returnCreature = null;

		if (creaturesInRole.Count > 0) {
			// The role's main stat decides and lower level breaks ties; roles other than these
			// three return null.
			if (role == CREATURE_ROLE.COOKIE_PRODUCTION) 
				returnCreature = creaturesInRole.OrderBy(i => i.Agility).ThenBy(i => (int)i.Level).ToList().First();
			else if (role == CREATURE_ROLE.SOLDIER)
				returnCreature = creaturesInRole.OrderBy(i => i.Strength).ThenBy(i => (int)i.Level).ToList().First();
			else if (role == CREATURE_ROLE.RESEARCH) 
				returnCreature = creaturesInRole.OrderBy(i => i.Intelligence).ThenBy(i => (int)i.Level).ToList().First();
		}
		return returnCreature;
	}
	#endregion

	#region -
	/// <summary>
	/// Creates and shows whichever leader is missing, then raises a population limit of 2 or less
	/// to 3.
	/// </summary>
	private void AddInitialLeaders() {
		if (King == null) {
			King = AddCreatureToPopulation(SEX.MALE);
			King.Role = CREATURE_ROLE.LEADER;
			BreedingScreenController.Instance.AddLeaderToUI(King);
		}
		if (Queen == null) {
			Queen = AddCreatureToPopulation(SEX.FEMALE);
			Queen.Role = CREATURE_ROLE.LEADER;
			BreedingScreenController.Instance.AddLeaderToUI(Queen);
		}
		
		//population limit
		if ((int)g.PopulationLimit <= 2) {
			// 3 gives room for one creature beside the two leaders.
			g.PopulationLimit = 3;
			UpdateGlobalPopulationUI();
			BreedingScreenController.Instance.UpdateGlobalPopulationLabel();
		}
	}

	/// <summary>
	/// Refreshes the population label on the breeding screen.
	/// </summary>
	private void UpdateGlobalPopulationUI() {
		BreedingScreenController.Instance.UpdateGlobalPopulationLabel();
	}

	/// <summary>
	/// Powers change the breeding multipliers, so breeding time is recomputed when one starts and
	/// when one ends.
	/// </summary>
	private void PowerTriggered(POWER_TYPE p) {
		UpdateCurrentBreedingTime();
	}

	private void PowerEnded(POWER_TYPE p) {
		UpdateCurrentBreedingTime();
	}
	
	/// <summary>
	/// Only breed-speed research affects breeding time.
	/// </summary>
	private void ResearchComplete(ResearchData r) {
		if (r.ResearchTypeReward == RESEARCH_REWARD_TYPE.BREED_SPEED)
			UpdateCurrentBreedingTime();
	}
	#endregion

	/// <summary>
	/// Breeding time is recomputed once loading has finished.
	/// </summary>
	private void PostGameLoaded() {
		UpdateCurrentBreedingTime();
	}
}
