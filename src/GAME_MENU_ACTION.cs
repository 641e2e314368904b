/*
 * Enumerates eleven game-menu actions, ACHIEVEMENTS at 0 through DIALOGS at 10.
 */
using UnityEngine;

public enum GAME_MENU_ACTION
{
	ACHIEVEMENTS,
	QUESTS,
	ENCYCLOPEDIA,
	MESSAGES,
	SETTINGS,
	STATS,
	REDDIT,
	SAVES,
	MUSIC,
	SFX,
	DIALOGS,
}
