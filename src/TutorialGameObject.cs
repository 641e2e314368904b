/*
 * Lets a tutorial lift a UI object out of its normal place and later put it back. The constructor
 * snapshots the parent, local position and sprite alpha, and ReparentToTransform and
 * RestoreGameObjectToOriginalParent move the object away and back. The creature card grid and the
 * breeding leaders' parent get extra handling both ways.
 */
using UnityEngine;

public class TutorialGameObject {
	public GameObject GameObject;
	public Transform OriginalParentTransform;
	public Vector3 OriginalPosition;
	/// <summary>
	/// Stays zero when the object has no UISprite; it is only applied back when a sprite exists.
	/// </summary>
	public float OriginalAlpha;
	
	public TutorialGameObject(GameObject go) {
		GameObject = go;
		OriginalParentTransform = go.transform.parent;
		OriginalPosition = go.transform.localPosition;
		UISprite s = go.GetComponent<UISprite>();
		if (s != null) {
			OriginalAlpha = s.alpha;
		}
	}

	public void ReparentToTransform(Transform newParent) {
		GameObject.SetActive(true);
		// Local position is left as it is here; only the restore step resets it.
		GameObject.transform.parent = newParent;
		UISprite s = GameObject.GetComponent<UISprite>();
		if (s != null) {
			// Forced fully opaque so the object shows even if it was faded where it came from.
			s.alpha = 1f;
		}
		NGUITools.MarkParentAsChanged(GameObject);
		if (GameObject == Singleton<PopulationController>.Instance.CreatureCardGrid.gameObject) {
			foreach (StandardCreatureCardController cardController in Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers) {
				cardController.ResetScrollViewAndPanel();
				// Dragging is turned off on unassigned creature cards while the grid is shown by
				// the tutorial.
				cardController.BackgroundSprite.GetComponent<BensUIDragDropItem>().enabled = false;
			}
		}
		else if (GameObject == BreedingScreenController.Instance.MaleLeaderUIParent.transform.parent.gameObject) {
			// Requires the new parent to carry a UIPanel; the king and queen card panels are
			// raised to its depth.
			int baseDepth = newParent.GetComponent<UIPanel>().depth;
			BreedingScreenController.Instance.KingCreatureCardController.Panel.depth = baseDepth;
			BreedingScreenController.Instance.QueenCreatureCardController.Panel.depth = baseDepth;
		}
	}

	public void RestoreGameObjectToOriginalParent() {
		GameObject.transform.parent = OriginalParentTransform;
		GameObject.transform.localPosition = OriginalPosition;
		UISprite s = GameObject.GetComponent<UISprite>();
		if (s != null) {
			s.alpha = OriginalAlpha;
		}
		NGUITools.MarkParentAsChanged(GameObject);
		if (GameObject == Singleton<PopulationController>.Instance.CreatureCardGrid.gameObject) {
			foreach (StandardCreatureCardController cardController in Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers) {
				cardController.ResetScrollViewAndPanel();
				// Dragging is re-enabled here to match the disable in ReparentToTransform.
				cardController.BackgroundSprite.GetComponent<BensUIDragDropItem>().enabled = true;
			}
			// The scroll reset coroutine runs on the TutorialController, because this plain class
			// cannot start coroutines itself.
			Singleton<TutorialController>.Instance.StartCoroutine(SBUtils._ResetScrollContentsPosition(Singleton<PopulationController>.Instance.CreatureCardGrid.gameObject));
		}
		else if (GameObject == BreedingScreenController.Instance.MaleLeaderUIParent.transform.parent.gameObject) {
			// Puts the king and queen panels at depth 0.
			int baseDepth = 0;
			BreedingScreenController.Instance.KingCreatureCardController.Panel.depth = baseDepth;
			BreedingScreenController.Instance.QueenCreatureCardController.Panel.depth = baseDepth;
		}
	}
}
