/// <summary>
/// ACTIVE is 0, so an unset field of this type reads ACTIVE.
/// </summary>
public enum RESEARCH_TREE {
	ACTIVE,
	IDLE,
}
