/*
 * Lists game screens; NONE is pinned to 99, so TALENTTREE takes 100.
 */
using UnityEngine;

public enum GAME_SCREEN {
	BREEDING_SCREEN,
	PRODUCTION_SCREEN,
	WARFARE_SCREEN,
	RESEARCH_SCREEN,
	NONE = 99,
	TALENTTREE,
}
