/*
 * Owns the live game state and its whole life cycle: loading it from storage, repairing it against
 * the static GameData definitions, applying debug overrides, telling subscribers, and saving it
 * locally and to PlayFab. Every load path and every reset ends in PostLoadHook, which runs its
 * steps in a fixed order: preferences, SanityCheck, debug overrides, state-changed callbacks,
 * world completion grants, loaded callbacks, post-loaded callbacks, then an optional forced cloud
 * sync. Start sets up two repeating timers, a local save every 10 seconds and a cloud sync attempt
 * every 5 minutes. Other components hook in by adding delegates to the public callback lists,
 * which run in list order. In web builds the save makes a round trip through the browser:
 * GetLocalStorageSaveGame asks the page for it, and the page calls LoadGameFromLocalStorage with
 * the result.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataController : Singleton<DataController>
{
    /// <summary>
    /// Stamped into GameSaveVersion by UpdateGameStateForSave whenever
    /// SBUtils.VersionIsNewerThanCurrent returns false for the save's stored version.
    /// </summary>
    public string Version;
    /// <summary>
    /// Replaced as a whole on load and on reset, never patched in place. PostLoadHook copies the
    /// reference into SBUtils.g, so any new code that assigns this field must also run
    /// PostLoadHook, or SBUtils.g keeps pointing at the previous object.
    /// </summary>
    public GameState CurrentGameState;
    /// <summary>
    /// Static definitions for research trees, mutations, RADs, achievements and artifacts.
    /// SanityCheck and NullLinkedItems iterate it, so it must be assigned before any load or reset.
    /// </summary>
    public GameData GameData;

    protected DataController() { }    // guarantee this will be always a singleton only - can't use the constructor!

    /// <summary>
    /// Run by PostLoadHook with the new state, before GrantWorldCompletionsIfNeeded, so subscribers
    /// here may still see old saves that lack the world completion stats.
    /// </summary>
    public List<Action<GameState>> OnGameStateChanged = new List<Action<GameState>>();
    /// <summary>
    /// Runs after the world completion grants. OnPostGameLoaded runs after every one of these
    /// callbacks has finished.
    /// </summary>
    public List<Action> OnGameStateLoaded = new List<Action>();
    public List<Action> OnPostGameLoaded = new List<Action>();
    /// <summary>
    /// Run at the end of each SaveGame call that is not skipped during evolve.
    /// </summary>
    public List<Action<GameState>> OnGameLocallySaved = new List<Action<GameState>>();
    /// <summary>
    /// Fired through GameCloudSaved with the current state.
    /// </summary>
    public List<Action<GameState>> OnGameCloudSaved = new List<Action<GameState>>();
    /// <summary>
    /// Fired through CloudGameLoaded with the current state.
    /// </summary>
    public List<Action<GameState>> OnCloudGameLoaded = new List<Action<GameState>>();

    [Header("Debugging Parameters")]
    public bool debugMode = false;
    /// <summary>
    /// Honoured only in LoadGame when debugMode is true. It makes LoadGame wipe PlayerPrefs before
    /// loading.
    /// </summary>
    public bool debugResetSaveGame = false;
    /// <summary>
    /// Looked at only when debugMode is true. It decides whether Start sets up the cloud timer and
    /// whether PostLoadHook runs the forced PlayFab sync.
    /// </summary>
    public bool debugUsePlayfab = true;
    public bool debugSkipIntro = false;
    public bool debugDiscoverArtifacts = false;
    public bool debugUnlockArtifacts = false;
    /// <summary>
    /// When set together with debugMode, UpdateGameStateForSave stamps the local clock instead of
    /// the server time.
    /// </summary>
    public bool debugUseSystemClockTime = false;
    public TUTORIAL_SKIP_LEVEL debugSkipTutorialLevel = TUTORIAL_SKIP_LEVEL.NO_SKIP;
    public bool debugZeroOutTimeWarp = false;
    public float DebugBreedingTime = 30f;
    public int debugOfflineTime = 0;
    public double debugResearchPerSecond = 0d;
    public double debugDerpStat = 0f;
    public float debugScoutingTime = 0f;
    public double debugCookiesAmount = 0d;
    /// <summary>
    /// A positive value N sets WarfareMapLevel to N and both map-conquered stats to N - 1. For
    /// example, 5 gives level 5 with 4 maps conquered.
    /// </summary>
    public int debugCurrentBattleMap = 0;
    public int debugDerpSpawnLevel = 0;
    public double debugTilesConquered = 0;
    public int debugWarfareBuildings = 0;
    public int debugSlurpies = 0;
    public int debugPopulation = 0;
    public int debugMutationStackCount = 0;
    public int debugEarnedMutationPoints = 0;
    public int debugPotions = 0;
    public int debugUnusedResearches = 0;
    public WORLD_TYPE debugWorld = WORLD_TYPE.NONE;
    public int debugGenerations = 0;
    public int debugMaterials = 0;
    public int debugCandy = 0;
    /// <summary>
    /// A positive value N sets the species and both evolution stats to N - 1. For example, species
    /// 3 gives 2 evolutions.
    /// </summary>
    public int debugSpeciesId = 0;
    public int debugRADs = 0;

    /// <summary>
    /// debugMode is cleared on every Awake. So unless something turns it back on after Awake,
    /// Start, LoadGame and every debug branch below see false.
    /// </summary>
    protected override void Awake()
    {
        // call base.Awake() to ensure singleton registration happens
        base.Awake();

        // reset debug mode during runtime
        debugMode = false;
    }
    // Use this for initialization
    void Start()
    {
        // InvokeRepeating finds SaveGame by its string name, so renaming that method silently
        // stops the timer. The first call comes 10 seconds after Start.
        float intervalSave = 10f;
        InvokeRepeating("SaveGame", intervalSave, intervalSave);

        // 5 * 60 = 300 seconds between cloud attempts, the first one 300 seconds after Start.
        float saveInterval = 5 * 60f;
        // Reduces to !debugMode || debugUsePlayfab. With debug off the timer is always set up.
        if (!debugMode || (debugMode && debugUsePlayfab))
            InvokeRepeating("CloudSyncOrConnect", saveInterval, saveInterval);    // check every 5 minutes if we want to store data to cloud
        else
            Debug.LogWarning("Not using PlayFab from debug settings");
    }

    #region Save and Load

    /// <summary>
    /// The parameterless overload keeps the same save id, so the fresh state stays linked to the
    /// existing PlayFab save.
    /// </summary>
    public void HardResetSaveGame()
    {
        HardResetSaveGame(true);
    }

    /// <summary>
    /// Progress is paused and any battle panel is closed before the state is replaced. Passing
    /// false logs out of PlayFab, and the fresh state then keeps the new GameState's own
    /// GameSaveUniqueId.
    /// </summary>
    public void HardResetSaveGame(bool keepPointedAtSamePlayfabAccount)
    {
        Singleton<GameController>.Instance.PauseProgress = true;
        WarfareScreenController.Instance.ExitBattlePanelInstantlyIfNeeded();
        GameState fresh = new GameState();
        if (keepPointedAtSamePlayfabAccount)
            fresh.GameSaveUniqueId = CurrentGameState.GameSaveUniqueId;
        else
            Singleton<PlayFabController>.Instance.LogOut();

        CurrentGameState.LastKnownServerTime = Singleton<GameController>.Instance.CurrentServerTime();
        // logOutNeeded is false because any logout needed has already happened above.
        ResetGameWithNewGameState(fresh, false);
    }

    // can be used to soft-reset the game or to reset the game after importing a game state
    public void ResetGameWithNewGameState(GameState g, bool logOutNeeded)
    {
        if (logOutNeeded)
            Singleton<PlayFabController>.Instance.LogOut();

        Singleton<GlobalUIController>.Instance.CloseAllOpenGamePanels();
        Singleton<GlobalUIController>.Instance.CloseAllActionMenus(true);
        Singleton<GlobalUIController>.Instance.RemoveAllSpawns();
        Singleton<GlobalUIController>.Instance.SwitchScreenIfNeeded(GAME_SCREEN.BREEDING_SCREEN);

        CurrentGameState = g;
        // Clears the links from GameData definitions to item objects that belong to the outgoing
        // state.
        NullLinkedItems();

        // The intro UI is created under UIRoot only when no IntroController is active, so a reset
        // never creates a second one.
        IntroController introController = FindObjectOfType<IntroController>();
        if (introController == null)
            NGUITools.AddChild(Singleton<GlobalUIController>.Instance.UIRoot.gameObject, Singleton<GlobalUIController>.Instance.IntroUIPrefab);

        PostLoadHook(true);
        SaveGame();
    }

    /// <summary>
    /// Research, mutation and artifact definitions each keep a reference to an item object. All
    /// three kinds are set to null here, so no definition still points at items from the state that
    /// was just replaced.
    /// </summary>
    private void NullLinkedItems()
    {
        foreach (ResearchTree rt in GameData.ResearchTrees)
        {
            foreach (ResearchTier rtier in rt.ResearchTiers)
            {
                foreach (ResearchData rd in rtier.ResearchData)
                {
                    rd.ResearchItem = null;
                }
            }
        }

        foreach (Mutation m in GameData.Mutations)
        {
            m.MutationItem = null;
        }

        foreach (ArtifactData ad in GameData.Artifacts)
        {
            ad.ArtifactItem = null;
        }
    }

    /// <summary>
    /// Does nothing at all while PopulationController reports InEvolve, and in that case no
    /// OnGameLocallySaved callback runs either.
    /// </summary>
    public void SaveGame()
    {
        if (Singleton<PopulationController>.Instance.InEvolve)
        {
            return;
        }

        // LastLocalSaveTime uses the device clock, while LastKnownServerTime is set from the
        // server time in UpdateGameStateForSave.
        CurrentGameState.LastLocalSaveTime = DateTime.Now;
        // While the splash screen is up, LastKnownServerTime is left as it is.
        UpdateGameStateForSave(!Singleton<GameController>.Instance.OnSplashScreen);
        // Same key that LoadGameOrDefaults tries first.
        Serializer.Save("SDEvoSavegame", CurrentGameState);

        for (int i = 0; i < OnGameLocallySaved.Count; i++)
        {
            Action<GameState> a = OnGameLocallySaved[i];
            a(CurrentGameState);
        }
    }

    /// <summary>
    /// Target of the 5-minute timer. If a sync is possible it runs a plain sync with no
    /// notifications and no force. Otherwise it asks PlayFabController to log in again and sync.
    /// </summary>
    public void CloudSyncOrConnect()
    {
        if (Singleton<PlayFabController>.Instance.CloudSyncPossible())
            CloudSyncGame(false, false);
        else
            Singleton<PlayFabController>.Instance.ReLoginAndSyncToPlayFab();
    }

    //Sync game data to playfab
    public void CloudSyncGame(bool notifications = false, bool forceSave = false)
    {
        // forceSave is the only way to upload while evolving, and it is also passed through to
        // SyncGameToCloud.
        if (Singleton<PopulationController>.Instance.InEvolve && !forceSave)
        {
            return;
        }

        if (Singleton<PlayFabController>.Instance.CloudSyncPossible())
        {
            UpdateGameStateForSave(!Singleton<GameController>.Instance.OnSplashScreen);

            // The previous cloud time is kept before it is overwritten, so SyncGameToCloud gets
            // the old value while the state it uploads already carries the new one.
            DateTime oldCloudTime = CurrentGameState.LastCloudSaveTime;
            CurrentGameState.LastCloudSaveTime = DateTime.Now;
            Singleton<PlayFabController>.Instance.SyncGameToCloud(forceSave, oldCloudTime, notifications);
        }
    }

    /// <summary>
    /// Passes the current state to each OnGameCloudSaved subscriber.
    /// </summary>
    public void GameCloudSaved()
    {
        for (int i = 0; i < OnGameCloudSaved.Count; i++)
        {
            Action<GameState> a = OnGameCloudSaved[i];
            a(CurrentGameState);
        }
    }

    /// <summary>
    /// Passes the current state to each OnCloudGameLoaded subscriber.
    /// </summary>
    public void CloudGameLoaded()
    {
        for (int i = 0; i < OnCloudGameLoaded.Count; i++)
        {
            Action<GameState> a = OnCloudGameLoaded[i];
            a(CurrentGameState);
        }
    }

    /// <summary>
    /// Prepares the state for both local and cloud saves. It stamps the version, sets
    /// StartedPlaying once, and refreshes LastKnownServerTime only when updateTimestamp is true.
    /// </summary>
    public void UpdateGameStateForSave(bool updateTimestamp)
    {
        if (!SBUtils.VersionIsNewerThanCurrent(CurrentGameState.GameSaveVersion))
            CurrentGameState.GameSaveVersion = Singleton<DataController>.Instance.Version;

        // DateTime.MinValue is the default for an unset DateTime, so StartedPlaying is written
        // only the first time and never moved after that.
        if (CurrentGameState.StartedPlaying == DateTime.MinValue)
            CurrentGameState.StartedPlaying = Singleton<GameController>.Instance.CurrentServerTime();

        if (updateTimestamp)
        {
            if (debugMode && debugUseSystemClockTime)
            {
                Debug.LogWarning("using system clock for game save time");
                CurrentGameState.LastKnownServerTime = DateTime.Now;
            }
            else
                CurrentGameState.LastKnownServerTime = Singleton<GameController>.Instance.CurrentServerTime();
        }
    }

    /// <summary>
    /// Entry point for a normal load. In debug mode it can wipe PlayerPrefs first, then it hands
    /// off to LoadGameOrDefaults.
    /// </summary>
    public void LoadGame()
    {
        if (debugMode)
            Debug.LogWarning(">>>>>>>>>>>>>>>        <<<<<<<<<<<<<<<\n>>>>>>>>> USING DEBUG MODE <<<<<<<<<");

        if (debugMode && debugResetSaveGame)
            DeleteGameProgress();    // used for debugging purposes

        LoadGameOrDefaults();
    }

    // after the save is deserialized, then this method is called - default save or load save
    private void PostLoadHook(bool forceCloudSave)
    {
        // hack to force very-old save into one with a usable species
        if (CurrentGameState.Creatures == null || CurrentGameState.Creatures.Count == 0)
            CurrentGameState.CurrentSpeciesID = 1;

        // Everything from here on reads the new state. Callbacks fire only after preferences,
        // SanityCheck and debug overrides have been applied, so subscribers see complete, repaired
        // item lists.
        SBUtils.g = CurrentGameState;    // make sure we have quick access to the current game state

        // load any player prefs
        LoadPlayerPreferences();

        // check to make sure nothing funky with existing data
        SanityCheck();

        // load any debug configuration
        AdjustGameStateForDebugSettings();

        // notify subscribers that new game state has been loaded
        foreach (Action<GameState> a in OnGameStateChanged)
            a(CurrentGameState);

        // do a final series of checks for old saves that didn't contain these milestones
        GrantWorldCompletionsIfNeeded();

        // notify subscribers that a new game state has been loaded
        foreach (Action a in OnGameStateLoaded)
            a();

        // notify subscribers that a new game state has been loaded and everything is set
        foreach (Action a in OnPostGameLoaded)
            a();

        // sync everything to cloud if requested, unless PlayFab is disabled in debug mode
        if (!Singleton<DataController>.Instance.debugMode || (Singleton<DataController>.Instance.debugMode && Singleton<DataController>.Instance.debugUsePlayfab))
            if (forceCloudSave)
                Singleton<PlayFabController>.Instance.LoginAndSyncToPlayFab(forceCloudSave);
    }

    /// <summary>
    /// Preferences are stored inside the game state, so they travel with the save and with imports.
    /// The defaults are notation 0, toasts on (1), and every other flag off (0).
    /// </summary>
    private void LoadPlayerPreferences()
    {
        NumberFormatting.NumberFormatNotation = (NUMBER_FORMAT_NOTATION)CurrentGameState.GetIntPlayerPref("USER_PREF_NUMBER_NOTATION", 0);
        // Cached number strings are cleared so they are rebuilt with the notation just set.
        NumberFormatting.ClearStringCaches();
        Singleton<GlobalUIController>.Instance.ToastNotifications = CurrentGameState.GetIntPlayerPref("USER_PREF_TOAST_NOTIFICATIONS", 1) == 1;
        Singleton<GlobalUIController>.Instance.LowAnimationMode = CurrentGameState.GetIntPlayerPref("USER_PREF_LOW_ANIMATION", 0) == 1;
        Singleton<GlobalUIController>.Instance.SkipBattleAnimation = CurrentGameState.GetIntPlayerPref("USER_PREF_SKIP_BATTLE_ANIMATION", 0) == 1;
        Singleton<PopulationController>.Instance.AutoSacrificeOnReplace = CurrentGameState.GetIntPlayerPref("USER_PREF_AUTO_SACRIFICE_ON_REPLACE", 0) == 1;
        Singleton<GlobalUIController>.Instance.DisplayStatDeltasAsPercentages = CurrentGameState.GetIntPlayerPref("USER_PREF_STAT_DELTAS_AS_PERCENTAGES", 0) == 1;
    }

    /// <summary>
    /// Runs after SanityCheck, so the mutation and artifact lists it changes already hold one item
    /// per definition. Each numeric override applies only when it is positive, and the world
    /// override only when it is not NONE.
    /// </summary>
    private void AdjustGameStateForDebugSettings()
    {
        if (!debugMode)
            return;

        if (debugCookiesAmount > 0)
        {
            CurrentGameState.Cookies = debugCookiesAmount;
            CurrentGameState.SetPlayerStatToValue(PLAYER_STAT_TYPE.COOKIES_PRODUCED, debugCookiesAmount);
            CurrentGameState.SetPlayerStatToValue(PLAYER_STAT_TYPE.TOTAL_COOKIES_PRODUCED, debugCookiesAmount);
        }

        if (debugSpeciesId > 0)
        {
            CurrentGameState.CurrentSpeciesID = debugSpeciesId;
            CurrentGameState.SetPlayerStatToValue(PLAYER_STAT_TYPE.EVOLUTIONS, debugSpeciesId - 1);
            CurrentGameState.SetPlayerStatToValue(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS, debugSpeciesId - 1);
        }

        if (debugCurrentBattleMap > 0)
        {
            CurrentGameState.SetPlayerStatToValue(PLAYER_STAT_TYPE.MAPS_CONQUERED, debugCurrentBattleMap - 1);
            CurrentGameState.SetPlayerStatToValue(PLAYER_STAT_TYPE.TOTAL_MAPS_CONQUERED, debugCurrentBattleMap - 1);
            CurrentGameState.WarfareMapLevel = debugCurrentBattleMap;
        }

        if (debugTilesConquered > 0)
        {
            CurrentGameState.SetPlayerStatToValue(PLAYER_STAT_TYPE.TILES_CONQUERED, debugTilesConquered);
        }

        if (debugSlurpies > 0)
        {
            CurrentGameState.DerpySlurps = debugSlurpies;
            CurrentGameState.SetPlayerStatToValue(PLAYER_STAT_TYPE.SLURPIES_EARNED, debugSlurpies);
        }

        if (debugPopulation > 0)
        {
            CurrentGameState.PopulationLimit = debugPopulation;
        }

        if (debugEarnedMutationPoints > 0)
        {
            CurrentGameState.EarnedMutationPoints = debugEarnedMutationPoints;
        }

        // Goes over every mutation item, but writes only when the stack override is positive.
        foreach (MutationItem mi in CurrentGameState.MutationItems)
        {
            if (debugMutationStackCount > 0)
                mi.MutationCount = debugMutationStackCount;
        }

        if (debugWorld != WORLD_TYPE.NONE)
            CurrentGameState.CurrentWorld = debugWorld;

        if (debugRADs > 0)
            CurrentGameState.EarnedRADPoints = debugRADs;

        if (debugWarfareBuildings > 0)
        {
            // The chained assignment gives all four building counters the same value.
            CurrentGameState.ArmoriesConquered = CurrentGameState.CookieFactoriesConquered = CurrentGameState.UniversitiesConquered = CurrentGameState.CandyMillsConquered = debugWarfareBuildings;
            Singleton<TutorialController>.Instance.AddDialogSequencesAsComplete(DIALOG_SEQUENCE.MAP_BUILDING_TILE_REVEALED, DIALOG_SEQUENCE.CANDY_MILL_CONQUERED);
        }

        if (debugPotions > 0)
        {
            Singleton<TutorialController>.Instance.AddDialogSequenceAsComplete(DIALOG_SEQUENCE.NON_ENERGY_POTIONS_UNLOCKED);
            // Every potion type gets the same count.
            CurrentGameState.PotionCountEnergy = CurrentGameState.PotionCountBreeding = CurrentGameState.PotionCountHotMinute = CurrentGameState.PotionCountFarsight = CurrentGameState.PotionCountTimeWarp = debugPotions;
        }

        if (debugUnusedResearches > 0)
            CurrentGameState.FreeResearchPoints = debugUnusedResearches;

        if (debugMaterials > 0)
            CurrentGameState.BuildingMaterials = debugMaterials;

        if (debugCandy > 0)
            CurrentGameState.ChronoCandy = debugCandy;

        // Discovery only moves artifacts from UNKNOWN to UNLOCKED. The unlock flag below runs
        // afterwards, so with both flags set every artifact ends up ACTIVATED.
        if (debugDiscoverArtifacts)
        {
            foreach (ArtifactItem ai in CurrentGameState.ArtifactItems)
            {
                if (ai.ArtifactState == ARTIFACT_STATE.UNKNOWN)
                    ai.ArtifactState = ARTIFACT_STATE.UNLOCKED;
            }
        }

        if (debugUnlockArtifacts)
        {
            foreach (ArtifactItem ai in CurrentGameState.ArtifactItems)
            {
                ai.ArtifactState = ARTIFACT_STATE.ACTIVATED;
            }
        }
    }

    /// <summary>
    /// Version-based fixes run first. Then every item list is matched to its definitions: a missing
    /// item is added with a zero value, and an item whose definition is gone is removed. Removal
    /// loops go backwards so that removing an entry does not shift indexes not yet visited. Free
    /// research points are recomputed last.
    /// </summary>
    private void SanityCheck()
    {
        // Elements [0] and [1] are read below, so the parsed version must have at least two parts.
        int[] oldVersionNumbers = SBUtils.VersionNumbersFromString(CurrentGameState.GameSaveVersion);

        // Only saves below 0.34 are affected. CREATURE_REPLACED is removed from both the finished and
        // started lists.
        if (oldVersionNumbers[0] == 0 && oldVersionNumbers[1] < 34)
        {
            if (CurrentGameState.DialogsFinished.Contains((int)DIALOG_SEQUENCE.CREATURE_REPLACED))
                CurrentGameState.DialogsFinished.Remove((int)DIALOG_SEQUENCE.CREATURE_REPLACED);

            if (CurrentGameState.DialogsStarted.Contains((int)DIALOG_SEQUENCE.CREATURE_REPLACED))
                CurrentGameState.DialogsStarted.Remove((int)DIALOG_SEQUENCE.CREATURE_REPLACED);
        }

        // Applies to every save whose major version is below 1.
        if (oldVersionNumbers[0] < 1)
            CurrentGameState.UpdateSlurpies(100, true, true);     // reset old saves with 100 slurpies starting point

        // fix bad artifact cost
        if (oldVersionNumbers[0] < 1 || (oldVersionNumbers[0] == 1 && oldVersionNumbers[1] < 1))
        {
            // Applies below version 1.1, and only if the SANDS_OF_TIME artifact is ACTIVATED. The
            // count of activated artifacts minus one goes to NextArtifactActivationCost, and that
            // cost is added as slurpies. For example, 4 activated artifacts passes 3.
            ArtifactItem ai = CurrentGameState.ArtifactItems.Find(i => i.ArtifactType == ARTIFACT_TYPE.SANDS_OF_TIME);
            if (ai != null && ai.ArtifactState == ARTIFACT_STATE.ACTIVATED)
            {
                int purchasedArtifactCount = CurrentGameState.ArtifactItems.FindAll(i => i.ArtifactState == ARTIFACT_STATE.ACTIVATED).Count - 1;
                int addSlurpies = SBUtils.NextArtifactActivationCost(purchasedArtifactCount);
                CurrentGameState.UpdateSlurpies(addSlurpies, true, true);
            }
        }

        // List.Find is linear, so each pairing pass costs definitions times items.
        foreach (Mutation m in GameData.Mutations)   // pair all mutation data with init mutation items
        {
            MutationItem mi = CurrentGameState.MutationItems.Find(e => e.MutationType == m.MutationType);
            if (mi == null)
            {
                mi = new MutationItem(m.MutationType, 0);
                CurrentGameState.MutationItems.Add(mi);
            }
        }
        // Goes backwards because items are removed during the loop.
        for (int i = CurrentGameState.MutationItems.Count - 1; i >= 0; i--)
        {
            MutationItem mi = CurrentGameState.MutationItems[i];
            Mutation definition = GameData.Mutations.Find(m => m.MutationType == mi.MutationType);
            if (definition == null)
            {
                CurrentGameState.MutationItems.Remove(mi);
            }
        }

        foreach (RAD m in GameData.RADs)   // pair all RAD data with init rad items
        {
            RADItem mi = CurrentGameState.RADItems.Find(i => i.RADType == m.RADType);
            if (mi == null)
            {
                mi = new RADItem(m.RADType, 0);
                CurrentGameState.RADItems.Add(mi);
            }
        }
        for (int i = CurrentGameState.RADItems.Count - 1; i >= 0; i--)
        {
            RADItem ri = CurrentGameState.RADItems[i];
            RAD definition = GameData.RADs.Find(r => r.RADType == ri.RADType);
            if (definition == null)
            {
                CurrentGameState.RADItems.Remove(ri);
            }
        }

        // pair all achievement data with init achievement items
        foreach (AchievementData ad in GameData.Achievements)
        {
            AchievementItem ai = CurrentGameState.AchievementItems.Find(i => i.AchievementType == ad.AchievementType);
            if (ai == null)
            {
                CurrentGameState.AchievementItems.Add(new AchievementItem(ad.AchievementType));
            }
        }
        for (int i = CurrentGameState.AchievementItems.Count - 1; i >= 0; i--)
        {
            AchievementItem existingItem = CurrentGameState.AchievementItems[i];
            AchievementData definition = GameData.Achievements.Find(ai => ai.AchievementType == existingItem.AchievementType);
            if (definition == null)
            {
                Debug.Log("achievement " + existingItem.AchievementType + " no longer in-game, removing it from game save.");
                CurrentGameState.AchievementItems.Remove(existingItem);
            }
        }

        // pair all artifact data with artifact items
        foreach (ArtifactData ad in GameData.Artifacts)
        {
            ArtifactItem ai = CurrentGameState.ArtifactItems.Find(i => i.ArtifactType == ad.ArtifactType);
            if (ai == null)
            {
                ai = new ArtifactItem(ad.ArtifactType);
                CurrentGameState.ArtifactItems.Add(ai);
            }
        }
        for (int i = CurrentGameState.ArtifactItems.Count - 1; i >= 0; i--)
        {
            ArtifactItem ai = CurrentGameState.ArtifactItems[i];
            ArtifactData definition = GameData.Artifacts.Find(a => a.ArtifactType == ai.ArtifactType);
            if (definition == null)
            {
                CurrentGameState.ArtifactItems.Remove(ai);
            }
        }

        // populate research items
        foreach (ResearchTree rt in GameData.ResearchTrees)
        {
            foreach (ResearchTier rtier in rt.ResearchTiers)
            {
                foreach (ResearchData rd in rtier.ResearchData)
                {
                    ResearchItem ri = CurrentGameState.ResearchItems.Find(i => i.ResearchID == rd.ResearchID);
                    if (ri == null)
                    {
                        ri = new ResearchItem(rd.ResearchID, 0);
                        CurrentGameState.ResearchItems.Add(ri);
                    }
                }
            }
        }
        for (int i = CurrentGameState.ResearchItems.Count - 1; i >= 0; i--)
        {
            ResearchItem ri = CurrentGameState.ResearchItems[i];
            // Unlike the other lists, research orphans are found through the item's own
            // ResearchData property, not by searching GameData.
            if (ri.ResearchData == null)
            {
                CurrentGameState.ResearchItems.Remove(ri);
            }
        }

        // Free points are recomputed as earned minus invested. For example, 20 earned and 14
        // invested leaves 6. When nothing has been earned, the stored value is kept.
        if (CurrentGameState.EarnedResearchPoints > 0)
        {
            // The result is not clamped. For example, 10 earned and 12 invested would store -2.
            int invested = 0;
            foreach (ResearchItem ri in CurrentGameState.ResearchItems)
            {
                invested += ri.InvestedResearchPoints();
            }

            CurrentGameState.FreeResearchPoints = CurrentGameState.EarnedResearchPoints - invested;
        }
    }

    /// <summary>
    /// Raises the total stat to at least the current stat and never lowers it. For example, stat 50
    /// with total 30 sets the total to 50, while a total of 60 stays 60.
    /// </summary>
    private void MatchTotalStatIfNeeded(PLAYER_STAT_TYPE s, PLAYER_STAT_TYPE ts)
    {
        PlayerStat stat = CurrentGameState.GetPlayerStat(s);
        PlayerStat total = CurrentGameState.GetPlayerStat(ts);

        if (total.StatValue < stat.StatValue)
            CurrentGameState.SetPlayerStatToValue(ts, stat.StatValue);
    }

    /// <summary>
    /// Each world implies that every world before it in the chain desert, another level, lava,
    /// candy, ice, space, celestial was completed. So 1 is passed to UpdateMaxStatValue for each
    /// earlier world. Any world not listed here gets no grant.
    /// </summary>
    private void GrantWorldCompletionsIfNeeded()
    {
        if (CurrentGameState.CurrentWorld == WORLD_TYPE.ANOTHER_LEVEL)
        {
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.DESERT_WORLD_COMPLETIONS, 1);
        }
        else if (CurrentGameState.CurrentWorld == WORLD_TYPE.LAVA)
        {
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.DESERT_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.ANOTHER_LEVEL_WORLD_COMPLETIONS, 1);
        }
        else if (CurrentGameState.CurrentWorld == WORLD_TYPE.CANDY)
        {
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.DESERT_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.ANOTHER_LEVEL_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.LAVA_WORLD_COMPLETIONS, 1);
        }
        else if (CurrentGameState.CurrentWorld == WORLD_TYPE.ICE)
        {
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.DESERT_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.ANOTHER_LEVEL_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.LAVA_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.CANDY_WORLD_COMPLETIONS, 1);
        }
        else if (CurrentGameState.CurrentWorld == WORLD_TYPE.SPACE)
        {
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.DESERT_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.ANOTHER_LEVEL_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.LAVA_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.CANDY_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.ICE_WORLD_COMPLETIONS, 1);
        }
        else if (CurrentGameState.CurrentWorld == WORLD_TYPE.CELESTIAL)
        {
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.DESERT_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.ANOTHER_LEVEL_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.LAVA_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.CANDY_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.ICE_WORLD_COMPLETIONS, 1);
            CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.SPACE_WORLD_COMPLETIONS, 1);
        }
    }

    /// <summary>
    /// Tries the current key and then the older "savegame" key. An exception is logged and treated
    /// like a missing save. If both fail, a new GameState is used. PostLoadHook(false) means a
    /// normal load does not force a cloud sync.
    /// </summary>
    public void LoadGameOrDefaults()
    {
        // Set to null first, so the null checks below cannot mistake the previous state for a
        // successful load.
        CurrentGameState = null;
        try
        {
            CurrentGameState = Serializer.Load("SDEvoSavegame");
        }
        catch (Exception e)
        {
            Debug.LogError("exception in loading game state : " + e.Message);
        }

        if (CurrentGameState == null) // try to load previous version of save game
        {
            try
            {
                CurrentGameState = Serializer.Load("savegame");
            }
            catch (Exception e)
            {
                Debug.LogError("exception in loading old game state : " + e.Message);
            }
        }

        if (CurrentGameState == null)
        {
            Debug.Log("no savegame found, using defaults");
            CurrentGameState = new GameState();
        }
        else
        {
            Debug.Log("savegame loaded");
        }

        PostLoadHook(false);
    }

    /// <summary>
    /// Deletes every PlayerPrefs key for the app, not just game keys.
    /// </summary>
    public void DeleteGameProgress()
    {
        Debug.LogWarning("resetting save game for debug");
        PlayerPrefs.DeleteAll();
    }


    // WEB ONLY METHODS

    public void GetLocalStorageSaveGame()
    {
        // The JavaScript reads the SDEvo_savegame localStorage entry and sends it to
        // LoadGameFromLocalStorage, or sends an empty string if the entry is missing. SendMessage
        // targets a GameObject named DataController, so the object must keep that name.
        string EvalJS = "if(localStorage.SDEvo_savegame){SendMessage('DataController', 'LoadGameFromLocalStorage', localStorage.getItem(\"SDEvo_savegame\"));}else{SendMessage('DataController', 'LoadGameFromLocalStorage', '');}";
        Application.ExternalEval(EvalJS);
    }

    // called with local storage save game data by the browser
    public void LoadGameFromLocalStorage(string localStorageSaveGame)
    {
        // An empty string means the browser had no local save.
        if (!string.IsNullOrEmpty(localStorageSaveGame))
        {
            GameState state = Serializer.GameStateFromLocalStorageString(localStorageSaveGame);
            if (state != null)
            {
                Debug.Log("got game state from local storage!");
                CurrentGameState = state;
            }
            else
                Debug.Log("deserializing save game from local storage failed");
        }

        // The fallback runs only when no state exists yet. A state already loaded earlier is kept
        // if local storage was empty or failed to parse.
        if (CurrentGameState == null)
        {
            Debug.Log("no save game found in local storage, trying indexed DB");
            // Unlike LoadGameOrDefaults, this load is not wrapped in a try block.
            CurrentGameState = Serializer.Load("SDEvoSavegame");
            if (CurrentGameState == null)
            {
                Debug.Log("no savegame found, using defaults");
                CurrentGameState = new GameState();
            }
            else
            {
                Debug.Log("savegame loaded from indexed DB");
            }
        }

        PostLoadHook(false);
    }

    /// <summary>
    /// Only logs the string the browser passes in.
    /// </summary>
    public void ReportLocalStorageSave(string localStorageSave)
    {
        Debug.Log("current local storage save is: " + localStorageSave);
    }
    #endregion
}
