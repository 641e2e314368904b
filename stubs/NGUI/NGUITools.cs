// Stand-in for NGUI's NGUITools (adding prefab copies under a parent, destroying) and RealTime (the
// engine's unscaled clock).
using UnityEngine;

public static class NGUITools
{
	// A copy of the prefab as a child of `parent`, at the parent's origin, unrotated, unscaled.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab, parent.transform);
		Transform t = go.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
		return go;
	}

	// Widgets look up their panel when asked, so there is nothing to refresh after a move.
	public static void MarkParentAsChanged(GameObject go) { }

	// Detaches a game object at once (so its parent no longer counts it) and destroys it.
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	// The component of that type on the object, if it has one (without adding a blank one to a
	// placeholder, as GetComponent would).
	internal static T Find<T>(GameObject go) where T : class
	{
		T[] all = go.GetComponents<T>();
		return all.Length > 0 ? all[0] : null;
	}

	public static void DestroyChildren(Transform t)
	{
		for (int i = t.childCount - 1; i >= 0; i--) Destroy(t.GetChild(i).gameObject);
	}
}

public class RealTime : MonoBehaviour
{
	public static float time { get { return Time.realtimeSinceStartup; } }

	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
