/*
 * Lists ten encyclopedia categories, from POWERS at 0 to GODS at 9.
 */
using UnityEngine;

public enum ENCYCLOPEDIA_CLASS
{
	POWERS,
	PRODUCTION,
	WARFARE,
	RESEARCH,
	BREEDING,
	GENERAL,
	POTIONS,
	EVOLUTION,
	METAEVOLUTION,
	GODS,
}
