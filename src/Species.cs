/*
 * Describes one creature species and derives its sprite names and world from its name and ID.
 */
using System;
using UnityEngine;

[Serializable]
public class Species {
	public string SpeciesName;
	public int SpeciesID;
	public string Description;
	[NonSerialized]
	public SPECIES_UNLOCK_STATUS SpeciesUnlockStatus;
	
	public string MaleSpriteName {
		get {
			return SpeciesName.ToLower() + "-male";
		}
	}
	
	public string FemaleSpriteName {
		get {
			return SpeciesName.ToLower() + "-female";
		}
	}

	public int WorldID {
		get {
			// Integer division puts each run of five IDs in one world: IDs 1 to 5 give world 1,
			// and ID 7 gives (6/5)+1 = 2.
			return ((SpeciesID - 1) / 5) + 1;
		}
	}

	public World World {
		get {
			// Returns null when no world has a matching ID.
			return Singleton<DataController>.Instance.GameData.Worlds.Find(w => {
				return w.WorldID == WorldID;
			});
		}
	}
}
