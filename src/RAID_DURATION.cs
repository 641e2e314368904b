/// <summary>
/// SHORT is 0, the type's default value, then MEDIUM is 1 and LONG is 2.
/// </summary>
public enum RAID_DURATION {
	SHORT,
	MEDIUM,
	LONG,
}
