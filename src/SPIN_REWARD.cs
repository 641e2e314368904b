/// <summary>
/// One member per wheel segment, in segment order (the spin result is cast from the segment
/// index): COOKIES is segment 4, whose label reads "12hr"/"24hr", and NOTHING is segment 5, the
/// one label never marked x2.
/// </summary>
public enum SPIN_REWARD {
	ENERGY_POTION,
	FARSIGHT_POTION,
	BREEDING_POTION,
	HOT_MINUTE_POTION,
	COOKIES,
	NOTHING,
	TIME_WARP_POTION,
	SLURPY,
}
