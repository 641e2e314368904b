public enum RESEARCH_REWARD_TYPE {
	COOKIE_PRODUCTION,
	CANDY_PRODUCTION,
	CHEESE_PRODUCTION,
	ATTACK_POWER,
	FASTER_RESEARCH,
	ENERGY_REGEN_RATE,
	ENERGY_STORE,
	HP_INCREASE,
	ATTACK_SPEED,
	XP_GAIN,
	BREED_SPEED,
	INSPIRE,
	/// <summary>
	/// A research that grants PowerGranted. The code names this one reward three ways: POWER
	/// (description, trade button), POWER_UNLOCKED (adds the power when completed) and
	/// UNLOCK_FEATURE (rebuilds the powers menu), so all three share a value.
	/// </summary>
	POWER,
	POWER_UNLOCKED = POWER,
	UNLOCK_FEATURE = POWER,
}
