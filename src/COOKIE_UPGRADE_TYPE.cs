/*
 * Names three cookie upgrade kinds, PRODUCTION, WARFARE and RESEARCH, numbered 0 to 2.
 */
using UnityEngine;


public enum COOKIE_UPGRADE_TYPE
{
	PRODUCTION,
	WARFARE,
	RESEARCH,
}
