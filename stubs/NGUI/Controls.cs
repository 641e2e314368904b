// Stand-in for NGUI's controls and event sources (UIWidgetContainer, UIButtonColor, UIButton,
// UIProgressBar, UIInput, UIInputOnGUI, UIEventTrigger, UICamera). No input reaches them here: a click
// is delivered by calling UIButton.OnClick(), as NGUI's event system would.
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }

// Colours the target widget after the button's state.
public class UIButtonColor : UIWidgetContainer
{
	// Left to the button's own object unless the code sets it.
	[System.NonSerialized] public GameObject tweenTarget;
	public Color hover = new Color(0.88f, 0.78f, 0.59f, 1f);
	public Color pressed = new Color(0.72f, 0.64f, 0.48f, 1f);
	public Color disabledColor = Color.grey;

	Color mDefaultColor = Color.white;
	bool mInitDone;

	// The target's own colour until set.
	public Color defaultColor {
		get { Init(); return mDefaultColor; }
		set { Init(); mDefaultColor = value; }
	}

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	protected virtual void Awake() { Init(); }

	protected void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = NGUITools.Find<UIWidget>(tweenTarget);
		if (w != null) mDefaultColor = w.color;
	}

	public void UpdateColor(bool instant)
	{
		Init();
		UIWidget w = NGUITools.Find<UIWidget>(tweenTarget);
		if (w != null) w.color = isEnabled ? mDefaultColor : disabledColor;
	}
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	bool mIsEnabled = true;
	string mNormalSprite;

	public override bool isEnabled {
		get { return enabled && mIsEnabled; }
		set {
			mIsEnabled = value;
			UpdateColor(true);
		}
	}

	// The sprite shown in the normal state: set on the target's sprite.
	public string normalSprite {
		get { return mNormalSprite; }
		set {
			mNormalSprite = value;
			Init();
			UISprite s = tweenTarget.GetComponent<UISprite>();
			if (s != null) s.spriteName = value;
		}
	}

	// A click on the button: runs the onClick delegates with UIButton.current set, when enabled.
	public void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try {
			EventDelegate.Execute(onClick);
		} finally {
			current = null;
		}
	}
}

public class UIProgressBar : UIWidgetContainer
{
	public UIWidget backgroundWidget;

	[SerializeField] float mValue = 1f;

	public float value {
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}

	public float alpha {
		get {
			return backgroundWidget != null ? backgroundWidget.alpha : 1f;
		}
		set {
			if (backgroundWidget != null) backgroundWidget.alpha = value;
		}
	}
}

public class UIInput : MonoBehaviour
{
	[SerializeField] string mValue = "";

	public string value {
		get { return mValue; }
		set { mValue = value ?? ""; }
	}
}

// Present while a text field is being edited (none is, here).
public class UIInputOnGUI : MonoBehaviour { }

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;
}

public class UICamera : MonoBehaviour
{
	public static Camera currentCamera;

	public static GameObject hoveredObject { get; set; }
}
