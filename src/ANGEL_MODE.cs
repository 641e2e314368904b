/// <summary>
/// Values of the int PowersController.AngelMode (also the pref USER_PREF_ANGEL_ENABLED). The code
/// names each setting two ways, so the names of one setting share a value: 0 is off, 1 promotes a
/// Derp that is better overall (plain "angel" sprite), 2 promotes only a Derp better in every stat.
/// </summary>
public static class ANGEL_MODE {
	public const int OFF = 0;
	public const int INACTIVE_NO_PROMOTION = 0;
	public const int ON = 1;
	public const int PROMOTE_ANYONE_BETTER = 1;
	public const int NO_REPOPULATION = 1;
	public const int STRICT = 2;
	public const int ONLY_PROMOTE_GREENIES = 2;
}
