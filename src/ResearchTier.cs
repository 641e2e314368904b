/*
 * Groups the research nodes of one tier and decides whether that tier is open, by comparing its
 * fixed unlock cost with the points already invested in the tree that contains it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ResearchTier {
	public int Tier;

	[System.NonSerialized]
	ResearchTree _tree;

	public List<ResearchData> ResearchData = new List<ResearchData> ();

	[HideInInspector]
	public ResearchTree ResearchTree {
		get {
			if (_tree == null) {
				// The owning tree is found by locating each node's ID across all trees. The last
				// match is kept, and a tier with no nodes leaves the result null.
				foreach (ResearchData data in ResearchData) {
					foreach (ResearchTree rt in Singleton<DataController>.Instance.GameData.ResearchTrees) {
						foreach (ResearchTier tier in rt.ResearchTiers) {
							foreach (ResearchData data2 in tier.ResearchData) {
								if (data2.ResearchID == data.ResearchID) {
									_tree = rt;
								}
							}
						}
					}
				}
			}
			return _tree;
		}
	}

	public int UnlockCost () {
		// Tiers 1 and below are free; tiers above 4 log a warning and return 9999.
		if (Tier <= 1) {
			return 0;
		} else if (Tier == 2) {
			return 10;
		} else if (Tier == 3) {
			return 50;
		} else if (Tier == 4) {
			return 100;
		} else {
			Debug.LogWarning ("no mapping tier > unlock cost for tier " + Tier);
			return 9999;
		}
	}

	public bool Unlocked () {
		switch (ResearchTree.Tree) {
		case RESEARCH_TREE.ACTIVE:
			// For example, a tier-3 entry in the ACTIVE tree opens once 50 or more active points
			// are invested.
			return ResearchScreenController.Instance.ActiveResearchPointsInvested >= UnlockCost ();
		case RESEARCH_TREE.IDLE:
			return ResearchScreenController.Instance.IdleResearchPointsInvested >= UnlockCost ();
			
		default:
			Debug.LogWarning ("forgot to map unlocked for tree type");
			return false;
		}
	}
}
