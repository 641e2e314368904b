/*
 * Models one creature: four core stats, level and XP, role, sex and health, with attack power and
 * maximum health scaled by global game multipliers unless it is an enemy. Seed, name, tint and
 * species are filled in lazily on first read. Name and tint are drawn from Seed, so a restored
 * seed gives the same look. Reading MaxHP recomputes the cached maximum and may rescale or refill
 * CurrentHP, so that getter changes state. GrantXP drives levelling, and ISerializable saves and
 * restores the persisted fields under matching keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class Creature : ISerializable {
	public List<Stat> Stats = new List<Stat>();
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Generation = 1;
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble XP = 1.0;
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Level = 1;
	[NonSerialized, HideInInspector]
	public GameState g;
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble CurrentHP;

	/// <summary>
	/// Cached by InitProperties from Stats; a stat type missing from the list leaves its field
	/// null.
	/// </summary>
	private Stat _agility;
	private Stat _intelligence;
	private Stat _strength;
	private Stat _vitality;

	public double Agility {
		get { return _agility.Value; } set { _agility.Value = value; }
	}

	public double Intelligence {
		get { return _intelligence.Value; } set { _intelligence.Value = value; }
	}

	public double Strength {
		get { return _strength.Value; } set { _strength.Value = value; }
	}

	public double Vitality {
		get { return _vitality.Value; } set { _vitality.Value = value; }
	}

	/// <summary>
	/// -1 marks an unset seed; Random.Next never returns a negative value, so a drawn seed is never
	/// mistaken for unset.
	/// </summary>
	int _seed = -1;
	public int Seed {
		get {
			if (_seed == -1)
			{
				_seed = PopulationController.Instance.random.Next();
			}
			return _seed;
		}
		set { _seed = value; }
	}

	private CREATURE_ROLE _role;
	public SEX Sex;

	string _name;

	public bool isEnemy;
	public bool isFighting;

	CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble _maxHP;

	public CREATURE_ROLE Role {
		get { return _role; } set { _role = value; }
	}

	public CREATURE_ROLE PreviousRole;

	public string Name {
		get {
			if (_name == null)
			{
				// Reseeding Unity's shared random generator makes the same Seed pick the same
				// name, but it also resets that generator for any later caller.
				UnityEngine.Random.InitState(Seed);
				string name;
				if (Sex == SEX.FEMALE)
				{
					name = DerpyNames.GIRL_NAMES[UnityEngine.Random.Range(0, DerpyNames.GIRL_NAMES.Length)];
				}
				else
				{
					name = DerpyNames.BOY_NAMES[UnityEngine.Random.Range(0, DerpyNames.BOY_NAMES.Length)];
				}
				// Keeps the first letter and lowercases the rest, e.g. "ANNA" becomes "Anna".
				name = name.Substring(0, 1) + name.Substring(1).ToLower();
				_name = name;
			}
			return _name;
		}
		set => _name = value;
	}

	public double AttackPower {
		get {
			var ret = Strength;

			if (!isEnemy)
			{
				ret *= g.ResearchAttackPowerMultiplier;
				ret *= g.ArmoryMultiplier;
				ret *= PowersController.Instance.HotMinuteBenefitMultiplier;
				ret *= PopulationController.Instance.MutationBenefits[MUTATION_TYPE.TALENTED];
				if (!g.UnlockedPowers.Contains(POWER_TYPE.SYNERGY))
				{
					ret *= 1;
				}
				else
				{
					// With synergy each creature's power doubles for every other army member, e.g.
					// an army of 3 gives ×4.
					ret *= Mathf.Pow(2, WarfareScreenController.Instance.PlayerArmy.Count - 1);
				}
				ret *= ProductionScreenController.Instance.CookieUpgradeController.WarfareUpgradeController.Benefit;
			}

			return ret;
		}
	}

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble MaxHP {
		get {
			// Compares against the maximum from the previous read. _maxHP starts at zero, so the
			// first read counts as full health whenever CurrentHP is non-negative, and CurrentHP
			// is then set to the new maximum.
			fullHealth = _maxHP <= CurrentHP;
			var ret = System.Math.Max(1, Vitality * 10);

			if (!isEnemy)
			{
				ret *= g.ResearchHPMultiplier;
				ret *= g.ArmoryMultiplier;
				ret *= PowersController.Instance.HotMinuteBenefitMultiplier;
				ret *= PopulationController.Instance.MutationBenefits[MUTATION_TYPE.TALENTED];
				if (!g.UnlockedPowers.Contains(POWER_TYPE.SYNERGY))
				{
					ret *= 1;
				}
				else
				{
					ret *= Mathf.Pow(2, WarfareScreenController.Instance.PlayerArmy.Count - 1);
				}
				ret *= ProductionScreenController.Instance.CookieUpgradeController.WarfareUpgradeController.Benefit;
			}

			// Keeps the health fraction when the maximum changes: with a max of 100 and 50 HP, a
			// new max of 200 gives round(50×2)=100, and a new max of 50 gives round(50×0.5)=25.
			if (!fullHealth && ret != _maxHP)
			{
				if (_maxHP > ret)
				{
					CurrentHP = System.Math.Round(ret * (CurrentHP / _maxHP));
				}
				else
				{
					CurrentHP = System.Math.Round(CurrentHP * (ret / _maxHP));
				}
			}
			_maxHP = ret;
			if (fullHealth)
			{
				CurrentHP = _maxHP;
			}
			return _maxHP;
		}
	}

	public string RoleSpriteName {
		get { return SBUtils.SpriteNameForCreatureRole(Role); }
	}

	Color _tintColor;
	public Color TintColor {
		get {
			if (_tintColor == default(Color))
			{
				UnityEngine.Random.InitState(Seed);
				// Range with integer bounds excludes the top, so each channel is 180–254 out of
				// 255, giving a light tint.
				_tintColor = new Color(UnityEngine.Random.Range(180, 255) / 255.0f, UnityEngine.Random.Range(180, 255) / 255.0f, UnityEngine.Random.Range(180, 255) / 255.0f);
			}
			return _tintColor;
		}
		set { _tintColor = value; }
	}

	public string SpriteName {
		get {
			if (Sex == SEX.MALE)
			{
				return Species.MaleSpriteName;
			}
			else {
				return Species.FemaleSpriteName;
			}
		}
	}

	Species _species;
	public Species Species {
		get {
			if (_species == null)
				_species = PopulationController.Instance.CurrentSpecies;
			return _species;
		}
		set { _species = value; }
	}

	public double XPRequiredToLevelUp;

	private bool fullHealth = false;

	/// <summary>
	/// Order matters: g must be set before MaxHP is read, Stats must be filled before
	/// InitProperties caches them, and Level must be final before the XP threshold and starting HP
	/// are computed.
	/// </summary>
	public Creature(SEX sex, CREATURE_ROLE role, Species species, bool enemy = false) {
		g = DataController.Instance.CurrentGameState;
		isEnemy = enemy;
		Sex = sex;
		PreviousRole = Role = role;
		this.Species = species;
		PopulationController.Instance.SetInitialStats(this);
		InitProperties();
		if (DataController.Instance.debugMode && DataController.Instance.debugDerpSpawnLevel > 0)
		{
			Level = DataController.Instance.debugDerpSpawnLevel;
		}
		SetXPRequiredToLevelUp();
		CurrentHP = MaxHP;
	}

	Creature(SerializationInfo info, StreamingContext context) {
		Seed = (int)info.GetValue("Seed", typeof(int));
		XP = (double)info.GetValue("XP", typeof(double));
		Level = (int)info.GetValue("Level", typeof(int));
		PreviousRole = Role = (CREATURE_ROLE)info.GetValue("Role", typeof(CREATURE_ROLE));
		Sex = (SEX)info.GetValue("Sex", typeof(SEX));
		Generation = (int)info.GetValue("Generation", typeof(int));
		Stats = (List<Stat>)info.GetValue("Stats", typeof(List<Stat>));
		Name = (string)info.GetValue("Name", typeof(string));
		// Saved data without CurrentHP is logged and leaves CurrentHP at zero rather than failing
		// the load.
		try {
			CurrentHP = (double)info.GetValue("CurrentHP", typeof(double));
		}
		catch (Exception e)
		{
			AnalyticsHelper.LogEvent("DESERIALIZE ERROR", new Dictionary<string, object> { { "error", e.Message } });
		}

		InitProperties();
		SetXPRequiredToLevelUp();
	}

	void InitProperties() {
		_agility = Stats.Find(i => i.StatType == STAT_TYPE.AGILITY);
		_intelligence = Stats.Find(i => i.StatType == STAT_TYPE.INTELLIGENCE);
		_strength = Stats.Find(i => i.StatType == STAT_TYPE.STRENGTH);
		_vitality = Stats.Find(i => i.StatType == STAT_TYPE.VITALITY);
	}

	/// <summary>
	/// Keys must match those read by the deserializing constructor; reading Seed and Name here
	/// generates them if they were never set.
	/// </summary>
	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Seed", Seed);
		info.AddValue("XP", XP);
		info.AddValue("Level", Level);
		info.AddValue("Role", Role);
		info.AddValue("Sex", Sex);
		info.AddValue("Generation", Generation);
		info.AddValue("Stats", Stats);
		info.AddValue("Name", Name);
		info.AddValue("CurrentHP", CurrentHP);
	}

	public void SetXPRequiredToLevelUp() {
        // Threshold is 20×1.4^(Level−1): 20 at level 1 and 39.2 at level 3.
        XPRequiredToLevelUp = System.Math.Pow(1.4, Level - 1) * 20;
	}

	public void GrantXP(double xp) {
		if (Level == 1337)
        {
			// At this level XP is pinned to the maximum and no level-up runs.
			XP = double.MaxValue;
			return;
		}
		XP += xp;
		var beforeLevel = Level;
		// Missing HP is taken before levelling so the damage carries over: with a max of 100 and
		// 80 HP, 20 is missing, and a new max of 120 leaves 100 HP.
		var missingHP = (double)MaxHP - CurrentHP;
		CheckLevelUp();
		if (beforeLevel != Level)
		{
			if (missingHP > 0)
			{
				CurrentHP = (double)MaxHP - missingHP;
			}
			PopulationController.Instance.CreatureLevelledUp(this);
		}
	}

	public void HealTick() {
		var mHP = (double)MaxHP;

		if (!isFighting && CurrentHP < mHP && CurrentHP >= 0)
		{
			// Restores 1/300 of the maximum per tick, capped at the maximum, and only outside
			// combat.
			CurrentHP += mHP / 300.0;
			CurrentHP = Math.Min(mHP, CurrentHP);
			PopulationController.Instance.CreatureHPChanged(this);
		}
	}

	public void CompletelyHealUp() {
		CurrentHP = MaxHP;
		PopulationController.Instance.CreatureHPChanged(this);
	}

	void CheckLevelUp() {
		if (XP >= XPRequiredToLevelUp)
        {
			XP -= XPRequiredToLevelUp;
			Level++;
			// Stats must be non-empty here, or smallest stays null.
			Stat smallest = null;
			foreach (Stat stat in Stats)
			{
				stat.Value += PopulationController.Instance.StatGainOnLevelUp;
				if (smallest == null)
				{
					smallest = stat;
					continue;
				}
				// Strict comparison keeps the first stat on ties; the comparison uses values after
				// this level's gain.
				if (stat.Value < smallest.Value)
				{
					smallest = stat;
				}
			}

			// The lowest stat gets an extra rounded bonus from the product of the equalize
			// mutation benefit, the species multiplier and the selection benefit.
			smallest.Value = Math.Round((double)smallest.Value + PopulationController.Instance.MutationBenefits[MUTATION_TYPE.EQUALIZE_STATS] * (double)PopulationController.Instance.SpeciesStatMultiplier * PopulationController.Instance.RADBenefits[RAD_TYPE.SELECTION]);

			SetXPRequiredToLevelUp();

			// Recursion handles XP large enough for several levels, each against the new, higher
			// threshold.
			CheckLevelUp();
		}
	}

	public double SumOfCurrentStats(List<STAT_TYPE> statList) {
		double sum = 0;
		for (int i = 0; i < Stats.Count; i++)
		{
			Stat stat = Stats[i];
			if (statList.Contains(stat.StatType))
			{
				sum += stat.Value;
			}
		}
		return sum;
	}

	public double SumOfBaseStats(List<STAT_TYPE> statList) {
		double sum = 0;
		for (int i = 0; i < Stats.Count; i++)
		{
			Stat stat = Stats[i];
			if (statList.Contains(stat.StatType))
			{
				sum += stat.Value;
			}
		}
		return sum;
	}

	public double CurrentStatValue(STAT_TYPE type) {
		Stat stat = Stats.Find(i => i.StatType == type);
		// An absent stat type counts as zero.
		if (stat == null) return 0;
		return stat.Value;
	}
}
