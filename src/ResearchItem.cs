/*
 * Saved completion count for one research ID, serialized as a string and a plain int. It lazily
 * finds its ResearchData definition in game data and prices levels with CostForLevel, which both
 * the next-level cost and the invested total use.
 */
using UnityEngine;
using System.Runtime.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class ResearchItem : ISerializable {
	public string ResearchID;
	public ObscuredInt CompletedCount;

	#region ISerializable implementation

	public ResearchItem(string researchID, int completedCount) {
		ResearchID = researchID;
		CompletedCount = completedCount;
	}

	ResearchItem (SerializationInfo info, StreamingContext context)
	{
		// Reset the property value using the GetValue method.
		ResearchID = (string)info.GetValue("ResearchID", typeof(string));
		CompletedCount = (int)info.GetValue("CompletedCount", typeof(int));
	}

	public void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		info.AddValue("ResearchID", ResearchID.ToString());
		info.AddValue("CompletedCount", (int)CompletedCount);
	}
	#endregion

	[System.NonSerialized]
	ResearchData _rd;

	[HideInInspector]
	public ResearchData ResearchData {
		get {
			if (_rd == null) {
				// Scans all trees without stopping, so the last matching definition is cached;
				// while none matches, each read scans again.
				foreach (ResearchTree rt in Singleton<DataController>.Instance.GameData.ResearchTrees) {
					foreach (ResearchTier tier in rt.ResearchTiers) {
						foreach (ResearchData data in tier.ResearchData) {
							if (data.ResearchID == ResearchID) {
								_rd = data;
							}
						}
					}
				}
			}
			return _rd;
		}
	}

	public int InvestedResearchPoints () {
		int i = 0;
		int result = 0;
		// Sums the cost of every level below CompletedCount, so a count of 3 gives 1 + 2 + 3 = 6.
		for (; i < CompletedCount; i++) {
			result += CostForLevel (i);
		}
		return result;
	}

	public int ResearchUpgradeCost () {
		// 1/8 (x+3 )^2
		return CostForLevel (CompletedCount);
	}

	int CostForLevel (int level) {
		// 1/8(x+3)^2
		return Mathf.FloorToInt (Mathf.Pow (level + 3, 2f) / 8f);
	}
}
