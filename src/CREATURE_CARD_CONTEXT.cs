/*
 * Enumerates eleven creature card contexts, with UNKNOWN at 0 and SOLDIER_NODE at 10.
 */
using UnityEngine;

public enum CREATURE_CARD_CONTEXT {
	UNKNOWN,
	BREEDING_SCREEN,
	PRODUCTION_SCREEN,
	RESEARCH_SCREEN,
	WARFARE_SCREEN,
	CANDY_NODE,
	CHEESE_NODE,
	BAKE_NODE,
	LEADER,
	RESEARCH_NODE,
	SOLDIER_NODE,
}
