// Stand-in for NGUI's widgets (UIRect with its anchors, UIWidget, UIBasicSprite, UISprite, UITexture,
// UILabel, UIPanel, UIRoot, UIAtlas, UIFont, NGUIText): they hold their state, nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		UIRect mRect;
		Transform mTarget;
		public float relative;
		public int absolute;

		public AnchorPoint(UIRect rect, float relative)
		{
			mRect = rect;
			this.relative = relative;
		}

		// The scenes that anchor the widgets are not here: a side the code has not anchored is
		// anchored to the widget's parent.
		public Transform target {
			get { return mTarget != null ? mTarget : mRect.transform.parent; }
			set { mTarget = value; }
		}
	}

	// Each rect has its own anchors (a copy of a prefab gets fresh ones).
	[System.NonSerialized] public AnchorPoint leftAnchor, rightAnchor, bottomAnchor, topAnchor;

	protected UIRect()
	{
		leftAnchor = new AnchorPoint(this, 0f);
		rightAnchor = new AnchorPoint(this, 1f);
		bottomAnchor = new AnchorPoint(this, 0f);
		topAnchor = new AnchorPoint(this, 1f);
	}

	public abstract float alpha { get; set; }

	public void SetAnchor(Transform t) { SetAnchor(t == null ? null : t.gameObject, 0, 0, 0, 0); }

	public void SetAnchor(GameObject go) { SetAnchor(go, 0, 0, 0, 0); }

	// Stretches the rect over the target, each side offset by its pixels.
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go == null ? null : go.transform;
		Set(leftAnchor, t, 0f, left);
		Set(bottomAnchor, t, 0f, bottom);
		Set(rightAnchor, t, 1f, right);
		Set(topAnchor, t, 1f, top);
		UpdateAnchors();
	}

	static void Set(AnchorPoint a, Transform t, float relative, int absolute)
	{
		a.target = t;
		a.relative = relative;
		a.absolute = absolute;
	}

	public void UpdateAnchors() { OnAnchor(); }

	// Target rects are measured afresh on every update, so there is nothing cached to reset.
	public void ResetAndUpdateAnchors() { UpdateAnchors(); }

	protected virtual void OnAnchor() { }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mWidth = 100, mHeight = 100, mDepth;
	[SerializeField] Pivot mPivot = Pivot.Center;

	public Color color { get { return mColor; } set { mColor = value; } }

	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }

	public int width { get { return mWidth; } set { mWidth = value; } }

	public int height { get { return mHeight; } set { mHeight = value; } }

	public int depth { get { return mDepth; } set { mDepth = value; } }

	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

	// Where the pivot sits in the rect: 0..1 from the left, 0..1 from the bottom.
	internal Vector2 pivotOffset {
		get {
			int p = (int)pivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	internal Vector3 localMin { get { Vector2 p = pivotOffset; return new Vector3(-p.x * mWidth, -p.y * mHeight, 0f); } }

	internal Vector3 localMax { get { Vector2 p = pivotOffset; return new Vector3((1f - p.x) * mWidth, (1f - p.y) * mHeight, 0f); } }

	public Vector3 localCenter { get { return (localMin + localMax) * 0.5f; } }

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	public Vector3 worldCenter { get { return transform.TransformPoint(localCenter); } }

	// Places and sizes the widget in its parent's space from the anchored sides: a side lies at
	// `relative` along the target's rect (0 = left/bottom edge, 1 = right/top) plus `absolute` pixels.
	protected override void OnAnchor()
	{
		Vector3 pos = transform.localPosition;
		Vector2 p = pivotOffset;
		if (leftAnchor.target != null && rightAnchor.target != null) {
			float l = Side(leftAnchor, true), r = Side(rightAnchor, true);
			mWidth = Mathf.RoundToInt(r - l);
			pos.x = l + p.x * (r - l);
		}
		if (bottomAnchor.target != null && topAnchor.target != null) {
			float b = Side(bottomAnchor, false), t = Side(topAnchor, false);
			mHeight = Mathf.RoundToInt(t - b);
			pos.y = b + p.y * (t - b);
		}
		transform.localPosition = pos;
	}

	float Side(AnchorPoint a, bool horizontal)
	{
		Vector3 lo, hi;
		UIWidget w = NGUITools.Find<UIWidget>(a.target.gameObject);
		UIRoot root = w == null ? a.target.GetComponentInParent<UIRoot>() : null;
		if (w != null) {
			lo = w.transform.TransformPoint(w.localMin);
			hi = w.transform.TransformPoint(w.localMax);
		} else if (root != null) {
			// A target that is no widget (the root, a panel) spans the whole screen.
			Vector3 half = new Vector3(root.manualWidth * 0.5f, root.manualHeight * 0.5f, 0f);
			lo = root.transform.TransformPoint(-half);
			hi = root.transform.TransformPoint(half);
		} else {
			lo = hi = a.target.position;
		}
		Transform parent = transform.parent;
		if (parent != null) {
			lo = parent.InverseTransformPoint(lo);
			hi = parent.InverseTransformPoint(hi);
		}
		float from = horizontal ? lo.x : lo.y, to = horizontal ? hi.x : hi.y;
		return from + (to - from) * a.relative + a.absolute;
	}
}

public abstract class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	[SerializeField] Flip mFlip;
	[SerializeField] float mFillAmount = 1f;

	public Flip flip { get { return mFlip; } set { mFlip = value; } }

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	[SerializeField] string mSpriteName;

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

	// Art is a blank placeholder here; the atlas is only held.
	public UIAtlas atlas { get; set; }
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture { get; set; }
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] NGUIText.Alignment mAlignment;

	public string text { get { return mText; } set { mText = value ?? ""; } }

	public int fontSize { get { return mFontSize; } set { mFontSize = value; } }

	public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }

	public UIFont bitmapFont { get; set; }
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	public int depth { get { return mDepth; } set { mDepth = value; } }
}

public class UIRoot : MonoBehaviour
{
	// The scripts lay things out for a portrait screen 1920 units high.
	public int manualWidth = 1080;
	public int manualHeight = 1920;
}

public class UIAtlas : MonoBehaviour { }

public class UIFont : MonoBehaviour { }

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right, Justified }
}
