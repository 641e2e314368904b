/*
 * Defines creature roles, with NOT_USED_1 and NOT_USED_2 at values 2 and 3, plus five derp sort
 * modes.
 */
using UnityEngine;

public enum CREATURE_ROLE
{
	UNASSIGNED,
	LEADER,
	NOT_USED_1,
	NOT_USED_2,
	COOKIE_PRODUCTION,
	SOLDIER,
	RESEARCH,
	SACRIFICED,
	UNKNOWN,
}

public enum DERP_SORT_MODE {
	LAST_ADDED,
	XP_ASCENDING,
	XP_DESCENDING,
	STATS_ASCENDING,
	STATS_DESCENDING,
}
