/*
 * Holds one player's whole save: currencies, limits, creatures, research, warfare progress, stats,
 * potions and stored preferences, mostly as anti-cheat Obscured types that keep values encrypted
 * in memory. Saving and loading go through ISerializable: GetObjectData writes each value under a
 * string key as a plain primitive or list, and the private constructor reads the same keys back,
 * with try/catch defaults only for keys added to the save later. Gameplay code changes currencies
 * through the Update methods, which clamp the value, bump player stats, and call UI, notification
 * and tutorial singletons. Stat changes flow through GetPlayerStat into
 * UpdateAchieveProgressForStat, which forwards certain stats to the achievements controller.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// A formatter that honours ISerializable calls GetObjectData to save and the private
/// (SerializationInfo, StreamingContext) constructor to load, so every key written in one must be
/// read with the same name and type in the other.
/// </summary>
[Serializable]
public class GameState : ISerializable
{			       					    					
	/// <summary>
	/// Plain string backing field; the property below converts to and from ObscuredString
	/// implicitly.
	/// </summary>
	string _gameSaveVersion;
	/// <summary>
	/// Lazily filled: a state whose version was never set, or was loaded as empty, takes the
	/// running game's version the first time it is read during play.
	/// </summary>
	public ObscuredString GameSaveVersion
	{
		get
		{
            // Application.isPlaying is false in edit mode, so the getter never touches the
            // DataController singleton there and returns the empty value unchanged.
            if (Application.isPlaying && string.IsNullOrEmpty(_gameSaveVersion))
			{
				_gameSaveVersion = Singleton<DataController>.Instance.Version;
			}
			return _gameSaveVersion;
		}
		set
		{
			_gameSaveVersion = value;
		}
	}
    
    /// <summary>
    /// Set to a fresh GUID string by the public constructor and restored from the save by the
    /// loading constructor, so it stays the same across saves of one game.
    /// </summary>
    public ObscuredString GameSaveUniqueId;
    
	/// <summary>
	/// Saved and loaded under the key "PlayFabUsername", not under this field's name.
	/// </summary>
	public ObscuredString PlayFabID = string.Empty;
    public ObscuredString KongregateUsername = string.Empty;       
        
    public List<WarfareProgressItem> WarfareProgressItems;
    
    public DateTime StartedPlaying = DateTime.MinValue;
    
    public DateTime LastKnownServerTime = DateTime.MinValue;
    public DateTime LastCloudSaveTime = DateTime.MinValue;
    public DateTime LastLocalSaveTime = DateTime.MinValue;    
    
    /// <summary>
    /// Saved and restored as a plain float, so its initial float.MaxValue only applies to a state
    /// created by the public constructor.
    /// </summary>
    public float SecondsSinceAdShown = float.MaxValue;
    
    ObscuredString _originatingSite;
	/// <summary>
	/// Never reads back as empty: an empty or null value makes the getter call SetOriginatingSite
	/// first, which assigns the fixed site string through the setter.
	/// </summary>
	public ObscuredString OriginatingSite
	{
		get
		{
			// The cast converts the ObscuredString to a plain string so String.IsNullOrEmpty can
			// test it.
			if (String.IsNullOrEmpty((string)_originatingSite))
			{
				SetOriginatingSite();
			}
			return _originatingSite;
		}
		set
		{
			_originatingSite = value;
		}
	}
    
    /// <summary>
    /// Changed through UpdateCookies, which keeps the value at 0 or above and replaces NaN with
    /// double.MaxValue.
    /// </summary>
    public ObscuredDouble Cookies = 0;
    public ObscuredFloat CandyMillProgress = 0f;
    public ObscuredInt ChronoCandy = 0;
    
    public ObscuredInt BreedingMutationPoints = 0;
    public ObscuredInt ProductionMutationPoints = 0;
    public ObscuredInt WarfareMutationPoints = 0;
    public ObscuredInt ResearchMutationPoints = 0;
    public ObscuredInt RaidMutationPoints = 0;
    public ObscuredInt TradeMutationPoints = 0;
    
    public WORLD_TYPE CurrentWorld = WORLD_TYPE.ORIGINAL;
    /// <summary>
    /// Computed on each read: it searches the loaded world definitions for the one whose WorldType
    /// equals CurrentWorld and returns its WorldID, so only CurrentWorld is saved.
    /// </summary>
    public int CurrentWorldID
    {
        get
        {
            return Singleton<DataController>.Instance.GameData.Worlds.Find(w => w.WorldType == CurrentWorld).WorldID;
        }
    }
    
    public ObscuredInt ProductionCookieUpgradeCount = 0;
    public ObscuredInt WarfareCookieUpgradeCount = 0;
    public ObscuredInt ResearchCookieUpgradeCount = 0;
    public ObscuredInt ProductionCookiePrestigeLevel = 0;
    public ObscuredInt WarfareCookiePrestigeLevel = 0;
    public ObscuredInt ResearchCookiePrestigeLevel = 0;
    public ObscuredDouble DerpySlurps = 0;  
    public ObscuredInt PopulationLimit = 3;
    public ObscuredInt CookieProductionLimit = 1;
    public ObscuredInt ResearchPopulationLimit = 1;
    public ObscuredInt SoldierPopulationLimit = 1;    
    public ObscuredFloat EnergyLimit = 100f;
    public ObscuredFloat Energy = 100f;  
            
	public ObscuredInt CurrentSpeciesID = 1;
	public ObscuredInt MaxSpeciesID = 1;
	
    /// <summary>
    /// The list initializers here also run for the loading constructor, which then replaces each
    /// list with the one read from the save.
    /// </summary>
    public List<Creature> Creatures = new List<Creature>();    
    
    public ObscuredDouble ResearchPointProgress = 0;
    public List<ResearchItem> ResearchItems = new List<ResearchItem>();
    public ObscuredInt FreeResearchPoints = 0;
    public ObscuredInt EarnedResearchPoints = 0;
    public ObscuredInt EarnedRADPoints = 0;
    
    public ObscuredInt WarfareMapLevel = 1;
    public ObscuredInt WarfareMapSeed = -1;
    
    public ObscuredInt CookieFactoriesConquered = 0;
    public ObscuredInt UniversitiesConquered = 0;
    public ObscuredInt ArmoriesConquered = 0;    
    public ObscuredInt CandyMillsConquered = 0;
    
    /// <summary>
    /// Holds integer values of DIALOG_SEQUENCE; ResetPopulationLimits checks this list for
    /// PRODUCTION_INTRO before touching PopulationLimit.
    /// </summary>
    public List<int> DialogsFinished = new List<int>();
    public List<int> DialogsStarted = new List<int>();
    
    public List<PlayerStat> PlayerStats = new List<PlayerStat>();
    public List<RADItem> RADItems = new List<RADItem>();
    
    public List<AchievementItem> AchievementItems = new List<AchievementItem>();
    
    public ObscuredInt VitaUnlockLevel = 0;
    public ObscuredInt LokoUnlockLevel = 0;
    public ObscuredInt TundaUnlockLevel = 0;
    public ObscuredInt FortuaUnlockLevel = 0;
    
    public ObscuredFloat SecondsSinceRandomSlurpySpawn = 0.0f;
    public ObscuredFloat SecondsSinceDailyReward = 0f;
    
    public ObscuredInt PopulationUpgradesPurchasedWithSlurpies = 0;
    public ObscuredInt CookieUpgradesPurchasedWithSlurpies = 0;
    public ObscuredInt ResearchUpgradesPurchasedWithSlurpies = 0;
    public ObscuredInt SoldierUpgradesPurchasedWithSlurpies = 0;
    
    /// <summary>
    /// None of these multipliers are written by GetObjectData, so a loaded state starts them at 1
    /// (InspireBenefit at 0) until other code sets them again; ResetResearchUnlocks sets them back
    /// to the same values.
    /// </summary>
    public double ResearchCookieProductionMultiplier = 1f;
    public double ResearchCandyProductionMultiplier = 1f;
    public double ResearchCheeseProductionMultiplier = 1f;
    public double ResearchAttackPowerMultiplier = 1f;
    public double ResearchHPMultiplier = 1f;
    public double ResearchResearchMultiplier = 1f;
    public float ResearchEnergyRegenRateMultiplier = 1f;
    public double ResearchAttackSpeedMultiplier = 1f;
    public double ResearchXPMultiplier = 1f;
    public float ResearchBreedingSpeedMultiplier = 1f;
    public float InspireBenefit = 0f;
    
    public double CookieFactoryMultiplier = 1f;
    public double UniversityMultiplier = 1f;
    public double ArmoryMultiplier = 1f;
    
    public List<MutationItem> MutationItems = new List<MutationItem>();
    public ObscuredInt EarnedMutationPoints = 0;
    
    public ObscuredInt PotionCountBreeding = 0;
    public ObscuredInt PotionCountHotMinute = 0;
    public ObscuredInt PotionCountEnergy = 0;
    public ObscuredInt PotionCountFarsight = 0;
    public ObscuredInt PotionCountTimeWarp = 0;
    
    public List<ActivePowerItem> ActivePowers = new List<ActivePowerItem>();
    
    /// <summary>
    /// Serialized with the save, so values stored through the Set…PlayerPref methods travel with
    /// the game state; the Get… methods fall back to Unity's PlayerPrefs only for keys missing
    /// here.
    /// </summary>
    public Dictionary<string, string> GamePreferences = new Dictionary<string, string>();
    
    public ObscuredInt CasinoWheelSpins = 0;
    public ObscuredInt CasinoSeed = -1;    
    
    public ObscuredInt BuildingMaterials = 0;
    
    public ObscuredInt GeneGenieSpawns = 0;
    
    public List<ArtifactItem> ArtifactItems = new List<ArtifactItem>();
    
    public ObscuredBool SlurpiesImportedFromOldGame = false;
    
    public List<ActiveRaidItem> ActiveRaidItems = new List<ActiveRaidItem>();
    
    public List<PurchaseItem> PurchaseItems = new List<PurchaseItem>();
    
    /// <summary>
    /// Not written by GetObjectData; ResetResearchUnlocks leaves INSTA_BREED as its only entry.
    /// </summary>
    public List<POWER_TYPE> UnlockedPowers = new List<POWER_TYPE>();
    
    //Constructor
	public GameState()
	{
		// Gives a new game a site value straight away instead of waiting for the first read of
		// OriginatingSite.
		SetOriginatingSite();
        
        // The Guid string converts implicitly to ObscuredString.
        GameSaveUniqueId = Guid.NewGuid().ToString();
	}
    
    //Load
	private GameState(SerializationInfo info, StreamingContext context)
	{
        // Loading constructor. Keys read outside a try block must be present in the save, because
        // SerializationInfo.GetValue throws SerializationException for a missing name and loading
        // then fails; keys read inside try blocks fall back to defaults. Fields this constructor
        // never reads keep their field initializer values.
        CurrentSpeciesID = (int)info.GetValue("CurrentSpeciesID", typeof(int));
		MaxSpeciesID = (int)info.GetValue("MaxSpeciesID", typeof(int));
        // Assigned through the property setter; if the saved value is empty, the next read of
        // OriginatingSite fills it via SetOriginatingSite.
        OriginatingSite = (string)info.GetValue("OriginatingSite", typeof(string));
        Energy = (float)info.GetValue("Energy", typeof(float));
        Creatures = (List<Creature>)info.GetValue("Creatures", typeof(List<Creature>));
        
        // Assigned through the setter to the plain backing field; an empty saved version is
        // replaced with the running game's version on the next read during play.
        GameSaveVersion = ((string)info.GetValue("GameSaveVersion", typeof(string)))
        ;
        DerpySlurps = (double)info.GetValue("DerpySlurps", typeof(double));
        PopulationLimit = (int)info.GetValue("PopulationLimit", typeof(int));
        CookieProductionLimit = (int)info.GetValue("CookieProductionLimit", typeof(int));
        
        LastKnownServerTime = (DateTime)info.GetValue("LastKnownServerTime", typeof(DateTime));
        ResearchPopulationLimit = (int)info.GetValue("ResearchPopulationLimit", typeof(int));
        SoldierPopulationLimit = (int)info.GetValue("SoldierPopulationLimit", typeof(int));
        ResearchItems = (List<ResearchItem>)info.GetValue("ResearchItems", typeof(List<ResearchItem>));
        ResearchPointProgress = (double)info.GetValue("ResearchPointProgress", typeof(double));
        FreeResearchPoints = (int)info.GetValue("FreeResearchPoints", typeof(int));
		EarnedResearchPoints = (int)info.GetValue("EarnedResearchPoints", typeof(int));
        
        StartedPlaying = (DateTime)info.GetValue("StartedPlaying", typeof(DateTime));
        
        WarfareMapLevel = (int)info.GetValue("WarfareMapLevel", typeof(int));        
        WarfareMapSeed = (int)info.GetValue("WarfareMapSeed", typeof(int));
        WarfareProgressItems = (List<WarfareProgressItem>)info.GetValue("WarfareProgressItems", typeof(List<WarfareProgressItem>));
        
        // The GUID string saved by the public constructor is restored here, so a loaded game keeps
        // its identity instead of getting a new one.
        GameSaveUniqueId = (string)info.GetValue("GameSaveUniqueId", typeof(string));
        CookieFactoriesConquered = (int)info.GetValue("CookieFactoriesConquered", typeof(int));
        UniversitiesConquered = (int)info.GetValue("UniversitiesConquered", typeof(int));
        ArmoriesConquered = (int)info.GetValue("ArmoriesConquered", typeof(int));
        
        DialogsStarted = (List<int>)info.GetValue("DialogsStarted", typeof(List<int>));
        DialogsFinished = (List<int>)info.GetValue("DialogsFinished", typeof(List<int>));
        
        PlayerStats = (List<PlayerStat>)info.GetValue("PlayerStats", typeof(List<PlayerStat>));
        
        Cookies = (double)info.GetValue("Cookies", typeof(double));
        LastCloudSaveTime = (DateTime)info.GetValue("LastCloudSaveTime", typeof(DateTime));
        LastLocalSaveTime = (DateTime)info.GetValue("LastLocalSaveTime", typeof(DateTime));
        
        MutationItems = (List<MutationItem>)info.GetValue("MutationItems", typeof(List<MutationItem>));
        
        AchievementItems = (List<AchievementItem>)info.GetValue("AchievementItems", typeof(List<AchievementItem>));
        
        SecondsSinceRandomSlurpySpawn = (float)info.GetValue("SecondsSinceRandomSlurpySpawn", typeof(float));
        
        // Read a second time under the "FreeResearchTechs" key, so this value replaces the one
        // read from "FreeResearchPoints" above; GetObjectData writes the same number under both
        // keys.
        FreeResearchPoints = (int)info.GetValue("FreeResearchTechs", typeof(int));
        
        // Key name and field name differ: the "PlayFabUsername" key holds the PlayFabID value.
        PlayFabID = (string)info.GetValue("PlayFabUsername", typeof(string));
        KongregateUsername = (string)info.GetValue("KongregateUsername", typeof(string));
        
        SecondsSinceAdShown = (float)info.GetValue("SecondsSinceAdShown", typeof(float));
        
        PopulationUpgradesPurchasedWithSlurpies = (int)info.GetValue("PopulationUpgradesPurchasedWithSlurpies", typeof(int));
        CookieUpgradesPurchasedWithSlurpies = (int)info.GetValue("CookieUpgradesPurchasedWithSlurpies", typeof(int));
        ResearchUpgradesPurchasedWithSlurpies = (int)info.GetValue("ResearchUpgradesPurchasedWithSlurpies", typeof(int));
        SoldierUpgradesPurchasedWithSlurpies = (int)info.GetValue("SoldierUpgradesPurchasedWithSlurpies", typeof(int));
        
        PotionCountFarsight = (int)info.GetValue("PotionCountFarsight", typeof(int));
        PotionCountBreeding = (int)info.GetValue("PotionCountBreeding", typeof(int));
        PotionCountEnergy = (int)info.GetValue("PotionCountEnergy", typeof(int));
        PotionCountHotMinute = (int)info.GetValue("PotionCountHotMinute", typeof(int));
        PotionCountTimeWarp = (int)info.GetValue("PotionCountTimeWarp", typeof(int));
        
        ActivePowers = (List<ActivePowerItem>)info.GetValue("ActivePowers", typeof(List<ActivePowerItem>));
        
        VitaUnlockLevel = (int)info.GetValue("VitaUnlockLevel", typeof(int));
        LokoUnlockLevel = (int)info.GetValue("LokoUnlockLevel", typeof(int));
        TundaUnlockLevel = (int)info.GetValue("TundaUnlockLevel", typeof(int));
        
        GamePreferences = (Dictionary<string, string>)info.GetValue("GamePreferences", typeof(Dictionary<string, string>));
        
        CasinoWheelSpins = (int)info.GetValue("CasinoWheelSpins", typeof(int));
        
        SecondsSinceDailyReward = (float)info.GetValue("SecondsSinceDailyReward", typeof(float));   
        
        CurrentWorld = (WORLD_TYPE)info.GetValue("CurrentWorld", typeof(WORLD_TYPE));    
        
        RADItems = (List<RADItem>)info.GetValue("RADItems", typeof(List<RADItem>));
        
        BuildingMaterials = (int)info.GetValue("BuildingMaterials", typeof(int));
        
        GeneGenieSpawns = (int)info.GetValue("GeneGenieSpawns", typeof(int));
        
        ArtifactItems = (List<ArtifactItem>)info.GetValue("ArtifactItems", typeof(List<ArtifactItem>));
        
        EarnedMutationPoints = (int)info.GetValue("EarnedMutationPoints", typeof(int));
        BreedingMutationPoints = (int)info.GetValue("BreedingMutationPoints", typeof(int));
        ProductionMutationPoints = (int)info.GetValue("ProductionMutationPoints", typeof(int));
        WarfareMutationPoints = (int)info.GetValue("WarfareMutationPoints", typeof(int));
        ResearchMutationPoints = (int)info.GetValue("ResearchMutationPoints", typeof(int));
        
        // Each try block below covers keys that older saves may lack; a missing key throws inside
        // GetValue and the catch sets the same default the field initializer uses.
        try { FortuaUnlockLevel = (int)info.GetValue("FortuaUnlockLevel", typeof(int)); }
        catch (System.Exception e) { FortuaUnlockLevel = 0; }

        try { CandyMillsConquered = (int)info.GetValue("CandyMillsConquered", typeof(int)); }
        catch (System.Exception e) { CandyMillsConquered = 0; }

        // ChronoCandy and CandyMillProgress share one block: if either key is missing, both are
        // reset to zero, even if ChronoCandy had been read.
        try {
            ChronoCandy = (int)info.GetValue("ChronoCandy", typeof(int));
            CandyMillProgress = (float)info.GetValue("CandyMillProgress", typeof(float));
        }
        catch (System.Exception e) {
            ChronoCandy = 0;
            CandyMillProgress = 0f;
        }

        try { EarnedRADPoints = (int)info.GetValue("EarnedRADPoints", typeof(int)); }
        catch (System.Exception e) { EarnedRADPoints = 0; }

        try { SlurpiesImportedFromOldGame = (bool)info.GetValue("SlurpiesImportedFromOldGame", typeof(bool)); }
        catch (System.Exception e) { SlurpiesImportedFromOldGame = false; }
        
        // All six cookie upgrade and prestige values form one block, so a failure on any key
        // zeroes all six together.
        try {
            ProductionCookieUpgradeCount = (int)info.GetValue("ProductionCookieUpgradeCount", typeof(int));
            WarfareCookieUpgradeCount = (int)info.GetValue("WarfareCookieUpgradeCount", typeof(int));
            ResearchCookieUpgradeCount = (int)info.GetValue("ResearchCookieUpgradeCount", typeof(int));
            ProductionCookiePrestigeLevel = (int)info.GetValue("ProductionCookiePrestigeLevel", typeof(int));
            WarfareCookiePrestigeLevel = (int)info.GetValue("WarfareCookiePrestigeLevel", typeof(int));
            ResearchCookiePrestigeLevel = (int)info.GetValue("ResearchCookiePrestigeLevel", typeof(int));
        }
        catch (System.Exception occ) {
            ProductionCookieUpgradeCount = WarfareCookieUpgradeCount = ResearchCookieUpgradeCount = 0;
            ProductionCookiePrestigeLevel = WarfareCookiePrestigeLevel = ResearchCookiePrestigeLevel = 0;
        }

        // A missing list key yields a new empty list rather than null, so later code can add to
        // ActiveRaidItems without a null check.
        try { ActiveRaidItems = (List<ActiveRaidItem>)info.GetValue("ActiveRaidItems", typeof(List<ActiveRaidItem>)); } catch { ActiveRaidItems = new List<ActiveRaidItem> (); }

        try { RaidMutationPoints = (int)info.GetValue("RaidMutationPoints", typeof(int)); } catch { RaidMutationPoints = 0; }
        try { TradeMutationPoints = (int)info.GetValue("TradeMutationPoints", typeof(int)); } catch { TradeMutationPoints = 0; }

        try { PurchaseItems = (List<PurchaseItem>)info.GetValue("PurchaseItems", typeof(List<PurchaseItem>)); } catch { PurchaseItems = new List<PurchaseItem>(); }
 	}

    /// <summary>
    /// Returns the research-driven values to their starting state: only INSTA_BREED stays unlocked,
    /// the multipliers return to 1, InspireBenefit to 0 and EnergyLimit to 100. Energy itself is
    /// not lowered here, so a current Energy above 100 stays until UpdateEnergy clamps it.
    /// </summary>
    public void ResetResearchUnlocks()
    {
        // Clearing before adding makes INSTA_BREED the only entry however many powers were
        // unlocked.
        UnlockedPowers.Clear();
        UnlockedPowers.Add(POWER_TYPE.INSTA_BREED);
        
        ResearchCookieProductionMultiplier = 1f;
        ResearchCheeseProductionMultiplier = 1f;
        ResearchCandyProductionMultiplier = 1f;
        ResearchAttackPowerMultiplier = 1f;
        ResearchHPMultiplier = 1f;
        ResearchResearchMultiplier = 1f;
        EnergyLimit = 100f;
        ResearchEnergyRegenRateMultiplier = 1f;
        ResearchAttackSpeedMultiplier = 1f;
        ResearchXPMultiplier = 1f;
        ResearchBreedingSpeedMultiplier = 1f;
        InspireBenefit = 0f;
    }
    
    /// <summary>
    /// Zeroes building materials and the four conquest counters; WarfareMapLevel, WarfareMapSeed
    /// and WarfareProgressItems are left as they are.
    /// </summary>
    public void ResetBattleUnlocks()
    {
        BuildingMaterials = 0;
        CookieFactoriesConquered = UniversitiesConquered = ArmoriesConquered = CandyMillsConquered = 0;
    }
    
    /// <summary>
    /// Recomputes the cookie, research and soldier limits as 1 + the FREE_POPULATION_SLOTS RAD
    /// benefit + the matching slurpy upgrade count, and the overall population limit with a base of
    /// 3. With noLowerThanCurrent true each limit only rises: Math.Max keeps the current value when
    /// it is already higher.
    /// </summary>
    public void ResetPopulationLimits(bool noLowerThanCurrent = false)
    {
        int newPopCap = 0;

        // The (int) cast drops any fraction of the benefit, so 2.7 counts as 2. With that benefit
        // and 3 cookie upgrades bought with slurpies, newPopCap is 1 + 2 + 3 = 6.
        newPopCap = 1 + (int)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.FREE_POPULATION_SLOTS];
        newPopCap += CookieUpgradesPurchasedWithSlurpies;
        // Continuing the example: a current limit of 8 stays 8 when noLowerThanCurrent is true,
        // and drops to 6 when it is false.
        CookieProductionLimit = noLowerThanCurrent ? Math.Max(CookieProductionLimit, newPopCap) : newPopCap;

        newPopCap = 1 + (int)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.FREE_POPULATION_SLOTS];
        newPopCap += ResearchUpgradesPurchasedWithSlurpies;
        ResearchPopulationLimit = noLowerThanCurrent ? Math.Max(ResearchPopulationLimit, newPopCap) : newPopCap;

        newPopCap = 1 + (int)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.FREE_POPULATION_SLOTS];
        newPopCap += SoldierUpgradesPurchasedWithSlurpies;
        SoldierPopulationLimit = noLowerThanCurrent ? Math.Max(SoldierPopulationLimit, newPopCap) : newPopCap;
        
        // The overall population cap is recomputed only after PRODUCTION_INTRO has finished. Until then it
        // keeps whatever value it had. Its base of 3 matches the field default.
        if (DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO))
        {
            // With a benefit of 2 and 4 population upgrades bought with slurpies, the new overall
            // cap is 3 + 2 + 4 = 9.
            newPopCap = 3 + (int)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.FREE_POPULATION_SLOTS];
            newPopCap += PopulationUpgradesPurchasedWithSlurpies;
            PopulationLimit = noLowerThanCurrent ? Math.Max(PopulationLimit, newPopCap) : newPopCap;
        }        
    }
    
    /// <summary>
    /// ResetPopulationLimits reads these four counts, so calling it with noLowerThanCurrent false
    /// after this leaves each limit at its base plus the RAD benefit only.
    /// </summary>
    public void ResetSlurpyUpgradeCounts()
    {
        PopulationUpgradesPurchasedWithSlurpies = 0;
        CookieUpgradesPurchasedWithSlurpies = 0;
        ResearchUpgradesPurchasedWithSlurpies = 0;
        SoldierUpgradesPurchasedWithSlurpies = 0;
    }
    
	/// <summary>
	/// Writes every saved value under a string key; Obscured fields are cast to their plain types
	/// so the save holds ordinary ints, floats, doubles, strings and bools, matching the
	/// typeof(...) each one is read back with in the loading constructor.
	/// </summary>
	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
        info.AddValue("GameSaveUniqueId", GameSaveUniqueId.ToString());
		// Goes through the getter, so during play an empty version is filled with the running
		// game's version before it is written.
		info.AddValue("GameSaveVersion", GameSaveVersion.ToString());
        info.AddValue("PlayFabUsername", PlayFabID.ToString());
        info.AddValue("KongregateUsername", KongregateUsername.ToString());
        info.AddValue("LastKnownServerTime", LastKnownServerTime);
        info.AddValue("LastCloudSaveTime", LastCloudSaveTime);
        info.AddValue("LastLocalSaveTime", LastLocalSaveTime);
		info.AddValue("CurrentSpeciesID", (int)CurrentSpeciesID);
		info.AddValue("MaxSpeciesID", (int)MaxSpeciesID);
		// Reading the property ensures an empty site is filled by SetOriginatingSite before it is
		// saved.
		info.AddValue("OriginatingSite", OriginatingSite.ToString());		
		info.AddValue("EnergyLimit", (float)EnergyLimit);				
		info.AddValue("Energy", (float)Energy);					
		info.AddValue("Creatures", Creatures);
        info.AddValue("Cookies", (double)Cookies);
        info.AddValue("DerpySlurps", (double)DerpySlurps);
        info.AddValue("PopulationLimit", (int)PopulationLimit);
        info.AddValue("CookieProductionLimit", (int)CookieProductionLimit);
        info.AddValue("ResearchPopulationLimit", (int)ResearchPopulationLimit);
        info.AddValue("SoldierPopulationLimit", (int)SoldierPopulationLimit);
        info.AddValue("ResearchPointProgress", (double)ResearchPointProgress);
        info.AddValue("ResearchItems", ResearchItems);
        info.AddValue("FreeResearchPoints", (int)FreeResearchPoints);
		info.AddValue("EarnedResearchPoints", (int)EarnedResearchPoints);        
        info.AddValue("EarnedRADPoints", (int)EarnedRADPoints);
		info.AddValue("StartedPlaying", StartedPlaying);
        info.AddValue("WarfareMapLevel", (int)WarfareMapLevel);        
        info.AddValue("WarfareMapSeed", (int)WarfareMapSeed);
        info.AddValue("WarfareProgressItems", WarfareProgressItems);
        info.AddValue("CookieFactoriesConquered", (int)CookieFactoriesConquered);
        info.AddValue("UniversitiesConquered", (int)UniversitiesConquered);
        info.AddValue("ArmoriesConquered", (int)ArmoriesConquered);
        info.AddValue("CandyMillsConquered", (int)CandyMillsConquered);
        info.AddValue("DialogsStarted", DialogsStarted);
        info.AddValue("DialogsFinished", DialogsFinished);
        info.AddValue("PlayerStats", PlayerStats);
        info.AddValue("MutationItems", MutationItems);
        info.AddValue("RADItems", RADItems);
        info.AddValue("AchievementItems", AchievementItems);
        info.AddValue("VitaUnlockLevel", (int)VitaUnlockLevel);
        info.AddValue("TundaUnlockLevel", (int)TundaUnlockLevel);
        info.AddValue("FortuaUnlockLevel", (int)FortuaUnlockLevel);
        info.AddValue("LokoUnlockLevel", (int)LokoUnlockLevel);
        info.AddValue("SecondsSinceRandomSlurpySpawn", (float)SecondsSinceRandomSlurpySpawn);
        // Stores FreeResearchPoints a second time under this key; the loading constructor reads
        // this key last, so it decides the loaded value.
        info.AddValue("FreeResearchTechs", (int)FreeResearchPoints);
        info.AddValue("SecondsSinceAdShown", SecondsSinceAdShown);
        info.AddValue("PopulationUpgradesPurchasedWithSlurpies", (int)PopulationUpgradesPurchasedWithSlurpies);
        info.AddValue("CookieUpgradesPurchasedWithSlurpies", (int)CookieUpgradesPurchasedWithSlurpies);
        info.AddValue("ResearchUpgradesPurchasedWithSlurpies", (int)ResearchUpgradesPurchasedWithSlurpies);
        info.AddValue("SoldierUpgradesPurchasedWithSlurpies", (int)SoldierUpgradesPurchasedWithSlurpies);
        info.AddValue("PotionCountEnergy", (int)PotionCountEnergy);
        info.AddValue("PotionCountHotMinute", (int)PotionCountHotMinute);
        info.AddValue("PotionCountFarsight", (int)PotionCountFarsight);
        info.AddValue("PotionCountTimeWarp", (int)PotionCountTimeWarp);
        info.AddValue("PotionCountBreeding", (int)PotionCountBreeding);
        info.AddValue("ActivePowers", ActivePowers);
        info.AddValue("GamePreferences", GamePreferences);
        info.AddValue("CasinoWheelSpins", (int)CasinoWheelSpins);
        info.AddValue("SecondsSinceDailyReward", (float)SecondsSinceDailyReward);
        info.AddValue("CurrentWorld", CurrentWorld);
        info.AddValue("BuildingMaterials", (int)BuildingMaterials);
        info.AddValue("GeneGenieSpawns", (int)GeneGenieSpawns);
        info.AddValue("ArtifactItems", ArtifactItems);
        info.AddValue("EarnedMutationPoints", (int)EarnedMutationPoints);
        info.AddValue("BreedingMutationPoints", (int)BreedingMutationPoints);
        info.AddValue("ProductionMutationPoints", (int)ProductionMutationPoints);
        info.AddValue("WarfareMutationPoints", (int)WarfareMutationPoints);
        info.AddValue("ResearchMutationPoints", (int)ResearchMutationPoints);
        info.AddValue("ChronoCandy", (int)ChronoCandy);
        info.AddValue("CandyMillProgress", (float)CandyMillProgress);
        info.AddValue("SlurpiesImportedFromOldGame", (bool)SlurpiesImportedFromOldGame);
        info.AddValue("ProductionCookieUpgradeCount", (int)ProductionCookieUpgradeCount);
        info.AddValue("WarfareCookieUpgradeCount", (int)WarfareCookieUpgradeCount);
        info.AddValue("ResearchCookieUpgradeCount", (int)ResearchCookieUpgradeCount);
        info.AddValue("ProductionCookiePrestigeLevel", (int)ProductionCookiePrestigeLevel);
        info.AddValue("WarfareCookiePrestigeLevel", (int)WarfareCookiePrestigeLevel);
        info.AddValue("ResearchCookiePrestigeLevel", (int)ResearchCookiePrestigeLevel);
        info.AddValue("ActiveRaidItems", ActiveRaidItems);
        info.AddValue("RaidMutationPoints", (int)RaidMutationPoints);
        info.AddValue("TradeMutationPoints", (int)TradeMutationPoints);
        info.AddValue("PurchaseItems", PurchaseItems);
	}
    
    /// <summary>
    /// The Set methods store values as strings in GamePreferences, overwriting any earlier value
    /// for the key; the number setters use the default ToString format, which the matching Get
    /// methods parse back.
    /// </summary>
    public void SetIntPlayerPref(string key, int value)
    {
        GamePreferences[key] = value.ToString();
    }
    
    public void SetFloatPlayerPref(string key, float value)
    {
        GamePreferences[key] = value.ToString();
    }

    public void SetDoublePlayerPref(string key, double value)
    {
        GamePreferences[key] = value.ToString();
    }
    
    public void SetStringPlayerPref(string key, string value)
    {        
        GamePreferences[key] = value;
    }        

    /// <summary>
    /// Lookup order: GamePreferences first, then Unity's PlayerPrefs, then defaultValue. A key
    /// stored in GamePreferences therefore hides any PlayerPrefs value with the same name.
    /// </summary>
    public int GetIntPlayerPref(string key, int defaultValue)
    {
        int ret = defaultValue;
        
        if (GamePreferences.ContainsKey(key))
        {
            // int.Parse throws FormatException if the stored string is not an integer, for example
            // a value written through SetFloatPlayerPref for the same key.
            ret = int.Parse(GamePreferences[key]); 
        }
        else if (PlayerPrefs.HasKey(key))
        {
            ret = PlayerPrefs.GetInt(key);
        }
        
        return ret;
    }

    public float GetFloatPlayerPref(string key, float defaultValue)
    {
        float ret = defaultValue;

        if (GamePreferences.ContainsKey(key))
        {
            ret = float.Parse(GamePreferences[key]);
        }
        else if (PlayerPrefs.HasKey(key))
        {
            ret = PlayerPrefs.GetFloat(key);
        }

        return ret;
    }

    public double GetDoublePlayerPref(string key, double defaultValue)
    {
        double ret = defaultValue;

        if (GamePreferences.ContainsKey(key))
        {
            ret = double.Parse(GamePreferences[key]);
        }
        else if (PlayerPrefs.HasKey(key))
        {
            // Unity's PlayerPrefs offers float storage, so this fallback comes back as a float
            // widened to double.
            ret = PlayerPrefs.GetFloat(key);
        }

        return ret;
    }
    
    public string GetStringPlayerPref(string key, string defaultValue)
    {        
        string ret = defaultValue;

        if (GamePreferences.ContainsKey(key))
        {
            ret = GamePreferences[key];
        }
        else if (PlayerPrefs.HasKey(key))
        {
            ret = PlayerPrefs.GetString(key);
        }
                
        return ret;
    }
    
    /// <summary>
    /// Raises the stat to v only when v is larger: a stored 5 with v = 3 stays 5, with v = 8
    /// becomes 8. Achievement progress is pushed either way.
    /// </summary>
    public PlayerStat UpdateMaxStatValue(PLAYER_STAT_TYPE statType, double v)
    {
        PlayerStat ps = GetPlayerStat(statType);
        
        // The cast makes the comparison run on a double, whatever type StatValue has.
        if ((double)ps.StatValue < v)
        {
            ps.StatValue = v;
        }
        
        UpdateAchieveProgressForStat(ps);
        
        return ps;
    }
    
    /// <summary>
    /// Adds delta, which may be negative, to the stat and pushes the new total to achievements; the
    /// stat is created at 0 first if it does not exist yet.
    /// </summary>
    public PlayerStat IncrementPlayerStat(PLAYER_STAT_TYPE statType, double delta)
    {
        PlayerStat ps = GetPlayerStat(statType);
        ps.StatValue += delta;

        UpdateAchieveProgressForStat(ps);
        
        return ps;
    }
    
    /// <summary>
    /// Overwrites the stat outright, even with a smaller value, unlike UpdateMaxStatValue.
    /// </summary>
    public PlayerStat SetPlayerStatToValue(PLAYER_STAT_TYPE statType, double newValue)
    {
        PlayerStat ps = GetPlayerStat(statType);
        ps.StatValue = newValue;
        
        UpdateAchieveProgressForStat(ps);
        
        return ps;
    }
    
    /// <summary>
    /// Never returns null: a stat type not yet in PlayerStats is created with value 0 and added, so
    /// each stat type gets at most one entry through this method.
    /// </summary>
    public PlayerStat GetPlayerStat(PLAYER_STAT_TYPE statType)
    {
        PlayerStat ps = PlayerStats.Find(p => p.StatType == statType);
        if (ps == null)
        {
            ps = new PlayerStat(statType, 0);
            PlayerStats.Add(ps);
        }
        return ps;
    }
    
    /// <summary>
    /// Only the stat types listed below update an achievement; any other stat, such as
    /// SLURPIES_EARNED or CANDY_EARNED, changes nothing here. The full current stat value is
    /// passed, not the change.
    /// </summary>
    void UpdateAchieveProgressForStat(PlayerStat ps)
    {
        switch (ps.StatType)
        {
            case PLAYER_STAT_TYPE.TOTAL_COOKIES_PRODUCED:
                Singleton<AchievementsController>.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.COOKIES_EARNED, ps.StatValue);
                break;
                
            case PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS:
                Singleton<AchievementsController>.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.EVOLUTIONS, ps.StatValue);
                break;

            case PLAYER_STAT_TYPE.TOTAL_MAPS_CONQUERED:
                Singleton<AchievementsController>.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.MAPS_CONQUERED, ps.StatValue);                								
								// Maps conquered is the only stat that also submits its value as a
								// leaderboard score.
								Singleton<AchievementsController>.Instance.SubmitLeaderboardScore(ps.StatValue, "YOUR_GPGS_LEADERBOARD_ID");
                break;
            
            case PLAYER_STAT_TYPE.TOTAL_TILES_CONQUERED:
                Singleton<AchievementsController>.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.TILES_CONQUERED, ps.StatValue);
                break;
            
            case PLAYER_STAT_TYPE.CELESTIAL_WORLD_COMPLETIONS:     
                Singleton<AchievementsController>.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.GAME_COMPLETE, ps.StatValue);
                break;
            
            case PLAYER_STAT_TYPE.META_EVOLUTIONS:                                         
                Singleton<AchievementsController>.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.META_EVOLUTIONS, ps.StatValue);
                break;
                
            case PLAYER_STAT_TYPE.DERPS_SACRIFICED:                                            
                Singleton<AchievementsController>.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.DERPS_SACRIFICED, ps.StatValue);
                break;
                
            case PLAYER_STAT_TYPE.CASINO_WHEEL_SPINS:                                          
                Singleton<AchievementsController>.Instance.UpdateAchievementProgress(ACHIEVEMENT_TYPE.WHEEL_SPINS, ps.StatValue);
                break;
                
            default:
                break;
        }        
    }
    
    /// <summary>
    /// Adds delta to the slurpy balance, counts only positive deltas in SLURPIES_EARNED, and
    /// optionally shows a notification and refreshes the label.
    /// </summary>
    public void UpdateSlurpies(double delta, bool uiUpdates = true, bool notifyPlayer = false)
    {
        DerpySlurps += delta;
        // Keeps the balance at zero or above: 10 slurpies with delta -15 leaves 0, not -5.
        DerpySlurps = Math.Max(DerpySlurps, 0d);
        
        // Spending (negative delta) neither lowers SLURPIES_EARNED nor shows a notification.
        if (delta > 0)
        {
            IncrementPlayerStat(PLAYER_STAT_TYPE.SLURPIES_EARNED, delta);
            
            if (notifyPlayer)
            {
                // "Slurpies" is used only for delta above 1, so a delta of exactly 1, or a
                // fraction such as 0.5, reads as "Slurpy".
                string stringToDisplay = ("+" + NumberFormatting.MegaFormat(delta, true) + " " + (delta > 1 ? "Slurpies" : "Slurpy") + " Added!");
                Singleton<NotificationController>.Instance.SpawnNotification(new Notification(stringToDisplay, "slurpy"));
            }
        }
        
        if (uiUpdates)
        {
            Singleton<GlobalUIController>.Instance.UpdateSlurpiesCountLabel();
        }
    }

    /// <summary>
    /// Same pattern as UpdateSlurpies for chrono candy: clamp at zero, count positive gains in
    /// CANDY_EARNED, optionally notify, then refresh the candy UI.
    /// </summary>
    public void UpdateChronoCandy(int delta, bool uiUpdates = true, bool notifyPlayer = false)
    {
        ChronoCandy += delta;
        ChronoCandy = Math.Max(ChronoCandy, 0);

        if (delta > 0)
        {
            IncrementPlayerStat(PLAYER_STAT_TYPE.CANDY_EARNED, delta);

            if (notifyPlayer)
            {
                // Singular wording covers delta of 1 or less; since this branch only runs for
                // positive delta, that means exactly 1.
                string stringToDisplay = ("+" + NumberFormatting.MegaFormat(delta) + " " + ((delta <= 1) ? "Chrono Candy" : "Chrono Candies") + " Added!");
                Singleton<NotificationController>.Instance.SpawnNotification(new Notification(stringToDisplay, "candy"));
            }

            // Requested on every positive gain, not only the first; whether the dialog repeats is
            // left to the TutorialController.
            Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.FIRST_CANDY_EARNED);
        }

        if (uiUpdates)
        {
            ProductionScreenController.Instance.UpdateCandyUI();
        }
    }
    
    /// <summary>
    /// Unlike the slurpy and candy methods, both flags must be passed and the total is not clamped,
    /// so a negative delta larger than the balance leaves it below zero.
    /// </summary>
    public void UpdateBuildingMaterials(int delta, bool uiUpdates, bool notifyPlayer)
    {
        // Implicit conversions let += work on ObscuredInt: the value is decrypted, added to and
        // stored again.
        BuildingMaterials += delta;
        
        if (delta > 0)
        {
            IncrementPlayerStat(PLAYER_STAT_TYPE.BUILDING_MATERIALS_FOUND, delta);
            
            Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.BUILDING_MATERIALS_INTRO);
            
            if (notifyPlayer)
            {
                string stringToDisplay = ("Building Materials Found!");
                Singleton<NotificationController>.Instance.SpawnNotification(new Notification(stringToDisplay, "wood boards"));
            }
        }
        
        if (uiUpdates)
        {
            WarfareScreenController.Instance.UpdateBuildingMaterialUI();
        }
    }
    
    /// <summary>
    /// Adjusts one potion counter chosen by IAPID, then handles notification, tutorial, menu button
    /// and menu refresh. An IAPID not in the switch changes no counter and sets ptype to NONE.
    /// </summary>
    public void UpdatePotionCount(int delta, string IAPID, bool notifyPlayer = false)
    {
        // The shop item with this IAPID supplies the display name used in the notification.
        string potionName = Singleton<DataController>.Instance.GameData.ShopItems.Find(i => i.IAPID == IAPID).ItemName;
        string spriteNameForPotion = SBUtils.SpriteNameForPotionIAPID(IAPID);
        
        POTION_TYPE ptype;      
        
        // The time-warp product maps to POTION_TYPE.MOLTEN_SAND; the other four map to the type of
        // the same name.
        switch (IAPID)
        {
            case "com.norlafen.slurpyderpy.energypotions":
                PotionCountEnergy += delta;
                ptype = POTION_TYPE.ENERGY;
                break;
                
            case "com.norlafen.slurpyderpy.farsightpotions":
                PotionCountFarsight += delta;
                ptype = POTION_TYPE.FARSIGHT;
                break;
                
            case "com.norlafen.slurpyderpy.breedingpotions":
                PotionCountBreeding += delta;
                ptype = POTION_TYPE.BREEDING;
                break;
                
            case "com.norlafen.slurpyderpy.hotminutepotions":
                PotionCountHotMinute += delta;
                ptype = POTION_TYPE.HOT_MINUTE;
                break;
                
            case "com.norlafen.slurpyderpy.timewarppotions":
                PotionCountTimeWarp += delta;
                ptype = POTION_TYPE.MOLTEN_SAND;
                break;
                
            default:
                ptype = POTION_TYPE.NONE;
                break;
        }
        
        if (notifyPlayer && delta > 0)
        {
            // For a single potion a trailing "s" is dropped from the shop name before " Potion" is
            // appended, so a name ending in "s" reads in singular form.
            if ((delta == 1) && (potionName.Substring(potionName.Length - 1) == "s"))
            {
                // Remove the "s"
                potionName = potionName.Substring(0, potionName.Length - 1);
            }
            
            // Every potion type except energy requests the NON_ENERGY_POTIONS_UNLOCKED dialog, and
            // only when a notification is shown.
            if (IAPID != "com.norlafen.slurpyderpy.energypotions")
            {
                Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.NON_ENERGY_POTIONS_UNLOCKED);
            }
            
            Singleton<NotificationController>.Instance.SpawnNotification(new Notification("+" + delta + " " + potionName + ((delta == 1) ? " Potion" : " Potions") + "!", spriteNameForPotion));
        }
        
        if (delta > 0)
        {
            // Any positive delta reveals the potions menu button, whether or not a notification
            // was requested and even for an IAPID the switch did not match.
            Singleton<PotionsMenuController>.Instance.PotionsMenuButton.gameObject.SetActive(true);
        }

        // The potions menu is told only about real changes to a known potion type; a zero delta or
        // an unmatched IAPID skips it.
        if ((delta != 0) && (ptype != POTION_TYPE.NONE))
        {
            Singleton<PotionsMenuController>.Instance.PotionCountChanged(ptype);
        }
    }
    
    /// <summary>
    /// Adds delta to Energy and keeps it within 0 to EnergyLimit, then optionally refreshes the
    /// energy UI and shows a floating label next to the powers menu button.
    /// </summary>
    public void UpdateEnergy(float delta, bool uiUpdates = true, bool showFloatingLabel = false)
    {        
        Energy += delta;
        // Example: Energy 90 with limit 100 and delta +25 ends at 100; Energy 10 with delta -30
        // ends at 0.
        Energy = Mathf.Clamp(Energy, 0f, EnergyLimit);
        
        if (uiUpdates)
        {
            Singleton<GlobalUIController>.Instance.UpdateEnergyUI();
        }
        
        if (showFloatingLabel)
        {
            // A positive delta gets a "+" prefix; a negative delta already carries its "-" from
            // the number's own formatting.
            Singleton<GlobalUIController>.Instance.SpawnFloatingLabel(((delta > 0) ? "+" : string.Empty) + delta, "Blue Bolt", Constants.BLUE_TINT, Singleton<PowersController>.Instance.PowersMenuButton.transform, 0, 80);
        }
    }
    
    /// <summary>
    /// Adds delta to the cookie balance, clamps at zero, then optionally refreshes the progress
    /// label and adds delta to both cookie production stats.
    /// </summary>
    public void UpdateCookies(double delta, bool uiUpdates = true, bool updateBakeStats = false)
    {
        Cookies += delta;
        // Math.Max passes NaN through (Math.Max(NaN, 0) is NaN), so the next check is needed; NaN
        // can arise, for example, from adding infinities of opposite sign.
        Cookies = Math.Max(Cookies, 0d);
        
        // A NaN balance is replaced with double.MaxValue rather than 0.
        if (double.IsNaN(Cookies))
        {
            Cookies = double.MaxValue;
        }
        
        if (uiUpdates)
        {
            ProductionScreenController.Instance.UpdateGlobalProgressUI(NumberFormatting.MegaFormat(Cookies));
        }
        
        // Both stats receive the raw delta, so a negative delta with updateBakeStats true lowers
        // them.
        if (updateBakeStats)
        {
            IncrementPlayerStat(PLAYER_STAT_TYPE.COOKIES_PRODUCED, delta);
            IncrementPlayerStat(PLAYER_STAT_TYPE.TOTAL_COOKIES_PRODUCED, delta);
        }
    }
    
    /// <summary>
    /// Assigns through the OriginatingSite setter; both the public constructor and the property
    /// getter call this to fill an empty site.
    /// </summary>
    public void SetOriginatingSite()
    {
		OriginatingSite = ("SITE_GOOGLE_PLAY");
    }            
}
