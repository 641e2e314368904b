/// <summary>
/// Defines a three-state ACTIONABLE flag and four ERA values, CELL through TRIBAL.
/// </summary>
public enum ACTIONABLE {
	UNKNOWN,
	YES,
	NO
}

public enum ERA
{
	CELL,
	BUG,
	ANIMAL,
	TRIBAL,
}
