/// <summary>
/// NONE is 0, so an unset field of this type reads NONE.
/// </summary>
public enum SEX {
	NONE,
	MALE,
	FEMALE,
}
