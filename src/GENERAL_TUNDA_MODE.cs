/// <summary>
/// Values of the int PowersController.GeneralMode: 0 off, 1 cautious (scouts before it attacks),
/// 2 aggressive.
/// </summary>
public static class GENERAL_TUNDA_MODE {
	public const int INACTIVE = 0;
	public const int FORGIVING = 1;
	public const int STRICT = 2;
}
