/*
 * Defines four atlas kinds as enum values, numbered 0 to 3.
 */
using UnityEngine;

public enum ATLAS_TYPE {
	GUI1,
	GUI2,
	ARTIFACTS,
	GODS
}
