/*
 * Static mutation definition. Its MutationItem property finds the current game state's item with
 * the same MUTATION_TYPE and caches it, keeping the last match; while no item matches, each read
 * scans again.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class Mutation {
	public MUTATION_TYPE MutationType;
	public string MutationName;
	public string MutationDescription;
	public ObscuredFloat MutationBenefit;

	[System.NonSerialized]
	MutationItem _mi;

	[HideInInspector]
	public MutationItem MutationItem {
		get {
			if (_mi == null) {
				foreach (MutationItem i in Singleton<DataController>.Instance.CurrentGameState.MutationItems) {
					if (i.MutationType == MutationType) {
						_mi = i;
					}
				}
			}
			return _mi;
		}
		set {
			_mi = value;
		}
	}
}
