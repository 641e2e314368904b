// Stand-in for NGUI's layout and scrolling pieces (UIGrid, UITable, UIScrollView, UIDragScrollView,
// UICenterOnClick) and its drag and drop (UIDragDropItem, UIDragDropRoot).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Sorting { None, Alphabetic }

	public Sorting sorting = Sorting.None;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly;

	// Lays the children out in cells from the top left: along a row, starting a new line after
	// maxPerLine cells (never, when 0).
	public virtual void Reposition()
	{
		List<Transform> list = UITable.Children(transform, true, sorting == Sorting.Alphabetic);
		int x = 0, y = 0;
		foreach (Transform t in list) {
			float z = t.localPosition.z;
			Vector3 pos = new Vector3(cellWidth * x, -cellHeight * y, z);
			if (animateSmoothly && t.gameObject.activeInHierarchy) {
				SpringPosition sp = t.GetComponent<SpringPosition>();
				if (sp == null) sp = t.gameObject.AddComponent<SpringPosition>();
				sp.target = pos;
				sp.strength = 15f;
				sp.enabled = true;
			} else {
				t.localPosition = pos;
			}
			if (++x >= maxPerLine && maxPerLine > 0) {
				x = 0;
				++y;
			}
		}
	}
}

public class UITable : UIWidgetContainer
{
	public enum Sorting { None, Alphabetic }

	public Sorting sorting = Sorting.None;

	// Lays the children out in one row; each column is as wide and the row as high as its largest
	// child (measured from the child's widgets).
	public virtual void Reposition()
	{
		List<Transform> list = Children(transform, true, sorting == Sorting.Alphabetic);
		int cols = Mathf.Max(1, list.Count);
		Vector3[] min = new Vector3[list.Count], max = new Vector3[list.Count];
		float[] colWidth = new float[cols], rowHeight = new float[(list.Count + cols - 1) / cols];
		for (int i = 0; i < list.Count; i++) {
			Bounds(list[i], out min[i], out max[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], max[i].x - min[i].x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], max[i].y - min[i].y);
		}
		float y = 0f;
		for (int r = 0; r < rowHeight.Length; r++) {
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < list.Count; c++) {
				int i = r * cols + c;
				Transform t = list[i];
				t.localPosition = new Vector3(x - min[i].x, y - max[i].y, t.localPosition.z);
				x += colWidth[c];
			}
			y -= rowHeight[r];
		}
	}

	internal static List<Transform> Children(Transform parent, bool activeOnly, bool byName)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++) {
			Transform t = parent.GetChild(i);
			if (!activeOnly || t.gameObject.activeSelf) list.Add(t);
		}
		if (byName) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}

	// The rect covered by the active widgets under `root`, in root's space.
	static void Bounds(Transform root, out Vector3 min, out Vector3 max)
	{
		min = max = Vector3.zero;
		bool any = false;
		foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>(false)) {
			Vector3 a = root.InverseTransformPoint(w.transform.TransformPoint(w.localMin));
			Vector3 b = root.InverseTransformPoint(w.transform.TransformPoint(w.localMax));
			if (!any) min = max = a;
			any = true;
			min = new Vector3(Mathf.Min(min.x, Mathf.Min(a.x, b.x)), Mathf.Min(min.y, Mathf.Min(a.y, b.y)), 0f);
			max = new Vector3(Mathf.Max(max.x, Mathf.Max(a.x, b.x)), Mathf.Max(max.y, Mathf.Max(a.y, b.y)), 0f);
		}
	}
}

// The view over content larger than its panel: content scrolls by moving this object. Nothing is
// clipped here, so the content never lies out of bounds.
public class UIScrollView : MonoBehaviour
{
	public UIProgressBar horizontalScrollBar;

	internal Vector3 mHome;

	public bool isDragging { get { return false; } }

	void Awake() { mHome = transform.localPosition; }

	// Scrolls back to the start.
	public void ResetPosition()
	{
		transform.localPosition = mHome;
		if (horizontalScrollBar != null) horizontalScrollBar.value = 0f;
	}

	public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }

	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical) { return false; }

	// Bounds are measured when needed, nothing is kept to invalidate.
	public void InvalidateBounds() { }

	// With no clip region there is no scrolled fraction to show; the bars keep their values.
	public void UpdateScrollbars() { }
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

// Scrolls the scroll view above this object so that the object sits where the view's start was.
public class UICenterOnClick : MonoBehaviour
{
	public void OnClick()
	{
		UIScrollView sv = GetComponentInParent<UIScrollView>();
		if (sv == null) return;
		Vector3 p = Vector3.Scale(sv.transform.InverseTransformPoint(transform.position), sv.transform.localScale);
		sv.transform.localPosition = new Vector3(sv.mHome.x - p.x, sv.mHome.y - p.y, sv.transform.localPosition.z);
	}
}

// Marks where dragged items are carried while dragged.
public class UIDragDropRoot : MonoBehaviour
{
	public static Transform root;

	void OnEnable() { root = transform; }

	void OnDisable() { if (root == transform) root = null; }
}

// An item that can be dragged and dropped. No pointer drives it here: OnDragStart/OnDrag/OnDragEnd
// are the drag events (the pointer's hovered object is the drop surface); subclasses override the
// steps.
public class UIDragDropItem : MonoBehaviour
{
	public bool interactable = true;

	protected Transform mParent;
	protected bool mDragging;

	protected virtual void OnDragStart() { StartDragging(); }

	protected virtual void OnDrag(Vector2 delta) { if (mDragging) OnDragDropMove(delta); }

	protected virtual void OnDragEnd() { StopDragging(UICamera.hoveredObject); }

	public virtual void StartDragging()
	{
		if (!interactable || mDragging || !enabled) return;
		mDragging = true;
		OnDragDropStart();
	}

	public virtual void StopDragging(GameObject surface)
	{
		if (!mDragging) return;
		mDragging = false;
		OnDragDropRelease(surface);
	}

	// Lifts the item out of its parent onto the drag root.
	protected virtual void OnDragDropStart()
	{
		mParent = transform.parent;
		if (UIDragDropRoot.root != null) transform.parent = UIDragDropRoot.root;
	}

	protected virtual void OnDragDropMove(Vector2 delta) { transform.localPosition += (Vector3)delta; }

	// Puts the item back where it came from.
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		transform.parent = mParent;
		OnDragDropEnd();
	}

	protected virtual void OnDragDropEnd() { }
}
