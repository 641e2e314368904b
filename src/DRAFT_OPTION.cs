/*
 * Holds two draft options, DINNER_BELL at 0 and PREFER_REAPERS at 1.
 */
using UnityEngine;

public enum DRAFT_OPTION
{
	DINNER_BELL,
	PREFER_REAPERS,
}
