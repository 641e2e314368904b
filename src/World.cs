/*
 * Defines one world: its type, ID, text, and the RAD points it grants, held in obscured form.
 */
using System;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class World {
	public WORLD_TYPE WorldType;
	public int WorldID;
	public string WorldName;
	public string WorldDescription;
	public ObscuredInt FirstTimeRADPointsGranted;
	public ObscuredInt MinimumRADPointsGranted;
}
