using UnityEngine;

public static class Constants {
	// The tints match the colour codes the label texts use (SBUtils.ReplaceTokensInString).
	public static readonly Color GREEN_TINT = new Color(0f, 1f, 0f);
	public static readonly Color RED_TINT = new Color(1f, 0x44 / 255f, 0x44 / 255f);
	public static readonly Color YELLOW_TINT = new Color(1f, 0xE9 / 255f, 0f);
	public static readonly Color BLUE_TINT = new Color(0x0C / 255f, 0x98 / 255f, 0xD4 / 255f);
	public static readonly Color PURPLE_TINT = new Color(0xC6 / 255f, 0f, 1f);
	public static readonly Color PINK_TINT = new Color(1f, 0x70 / 255f, 0xC0 / 255f);
	public static readonly Color DARK_GREY_TINT = new Color(0.25f, 0.25f, 0.25f);
	public static readonly Color MID_GREY_TINT = new Color(0.5f, 0.5f, 0.5f);
	public static readonly Color LIGHT_GREY_TINT = new Color(0.75f, 0.75f, 0.75f);

	// Store product ids, as the shop data and the purchase code spell them.
	const string ID = "com.norlafen.slurpyderpy.";
	public const string VITA_IAP = ID + "vita";
	public const string LOKO_IAP = ID + "loko";
	public const string TUNDA_IAP = ID + "tunda";
	public const string FORTUA_IAP = ID + "fortua";
	public const string ENERGY_POTION_IAP = ID + "energypotions";
	public const string BREEDING_POTION_IAP = ID + "breedingpotions";
	public const string FARSIGHT_POTION_IAP = ID + "farsightpotions";
	public const string HOTMINUTE_POTION_IAP = ID + "hotminutepotions";
	public const string TIMEWARP_POTION_IAP = ID + "timewarppotions";

	/// <summary>
	/// The weakest-stat value a Derp needs to evolve from species N, at index N - 1 (species 1-35).
	/// Species 1 starts its Derps at 10 in every stat.
	/// </summary>
	public static readonly double[] EVO_STAT_REQUIREMENTS = {
		20, 70, 240, 850, 3000, 1e4, 3.6e4, 1.2e5, 4.5e5, 1.5e6,
		5.5e6, 1.9e7, 6.7e7, 2.3e8, 8.2e8, 2.8e9, 1e10, 3.5e10, 1.2e11, 4.3e11,
		1.5e12, 5.3e12, 1.8e13, 6.5e13, 2.2e14, 7.9e14, 2.7e15, 9.7e15, 3.4e16, 1.1e17,
		4.1e17, 1.4e18, 5.1e18, 1.8e19, 6.3e19,
	};
}
