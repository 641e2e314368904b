/// <summary>
/// READY is 0, the state of a soldier before InitWithDetails; no code sets it.
/// </summary>
public enum SOLDIER_STATE {
	READY,
	PREPARING_TO_ATTACK,
	READY_TO_ATTACK,
	ATTACKING,
	GETTING_ATTACKED,
	DEAD,
}
