/// <summary>
/// The bonus loot casts Random.Range(0, 5) to this type, so the five members are 0-4.
/// </summary>
public enum RAID_TYPE {
	BUILDINGS,
	CANDY,
	MUTATION_POINTS,
	POTIONS,
	SLURPIES,
}
