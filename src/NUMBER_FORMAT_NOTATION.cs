/// <summary>
/// Stored as the int pref USER_PREF_NUMBER_NOTATION, which defaults to 0: STANDARD.
/// </summary>
public enum NUMBER_FORMAT_NOTATION {
	STANDARD,
	SCIENTIFIC,
}
