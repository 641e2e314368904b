/*
 * Saved record of how many times one mutation type has been bought, serialized as a plain int and
 * an enum. Its Mutation property links back to the matching definition in game data, and the cost
 * methods derive point totals from the count.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class MutationItem : ISerializable {
	[System.NonSerialized]
	Mutation _m;

	public ObscuredInt MutationCount;
	public MUTATION_TYPE MutationType;
		
	#region ISerializable implementation

	public MutationItem(MUTATION_TYPE mutationType, int mutationCount) {
		MutationType = mutationType;
		MutationCount = mutationCount;
	}

	MutationItem (SerializationInfo info, StreamingContext context)
	{
		// Reset the property value using the GetValue method.
		MutationCount = (int)info.GetValue("MutationCount", typeof(int));
		MutationType = (MUTATION_TYPE)info.GetValue("MutationType", typeof(MUTATION_TYPE));
	}

	public void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		info.AddValue("MutationCount", (int)MutationCount);
		info.AddValue("MutationType", MutationType);
	}
		
	#endregion

	public int UpgradeCost (int level) {
		/// U = (l^2+3l+2)/6

		level++;
		// The division is integer division, so the result is truncated before FloorToInt. Level 0
		// becomes 1 and gives 2*3/6 = 1, level 1 gives 3*4/6 = 2, and level 2 gives 4*5/6 = 3.
		return Mathf.FloorToInt((level + 1) * (level + 2) / 6);
	}

	[HideInInspector]
	public Mutation Mutation {
		get {
			if (_m == null) {
				// Find takes the first definition with this type; if none matches, the result is
				// null and the next read searches again.
				_m = Singleton<DataController>.Instance.GameData.Mutations.Find(i => {
					return i.MutationType == MutationType;
				});
			}
			return _m;
		}
		set {
			_m = value;
		}
	}

	public int InvestedMutationPoints () {
		int i = 0;
		int result = 0;
		// Sums UpgradeCost over every level already owned, so a count of 3 gives 1 + 2 + 3 = 6; a
		// count of zero or less gives 0.
		for (; i < MutationCount; i++) {
			result += UpgradeCost (i);
		}
		return result;
	}
}
