/*
 * Enumerates fourteen derp actions; values are implicit, so reordering renumbers later members.
 */
using UnityEngine;

public enum DERPS_ACTION
{
	MASS_SACRIFICE,
	REAPER_TOGGLE,
	MASS_UNASSIGN,
	DRAFT_UNASSIGNED,
	UPGRADE,
	EVOLUTIONS,
	ANGEL_TOGGLE,
	UNUSED,
	SORT,
	AUTO_SACRIFICE_LEADERS,
	NODE_DETAILS,
	GENERAL,
	MUTATIONS,
	RADS,
}
