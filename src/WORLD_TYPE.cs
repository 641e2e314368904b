public enum WORLD_TYPE {
	/// <summary>
	/// A new game starts in ORIGINAL, the first world, which every per-world check calls DESERT,
	/// so both names share a value. The rest follow the order the worlds are reached in.
	/// </summary>
	ORIGINAL,
	DESERT = ORIGINAL,
	ANOTHER_LEVEL,
	LAVA,
	CANDY,
	ICE,
	SPACE,
	CELESTIAL,
	FOREST,
	SWAMP,
	NONE,
}
