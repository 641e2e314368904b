// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenScale, TweenPosition, TweenRotation,
// TweenColor), SpringPosition and TypewriterEffect: they advance frame by frame, set their target, and
// run their onFinished delegates when done.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
}

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public AnimationCurve animationCurve;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	// How far along the tween is (0..1); written from outside to start a tween part way.
	public float mFactor;

	int mDirection = 1;
	bool mStarted, mPlayed;
	float mStartTime;

	// A tween waits until the code plays, begins or enables it (the scenes that would set some to
	// play on load are not here).
	void Awake() { if (!mPlayed) enabled = false; }

	void Update()
	{
		float delta = RealTime.deltaTime;
		float time = RealTime.time;
		if (!mStarted) {
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;
		if (style == Style.Once) {
			if (duration <= 0f || (mDirection > 0 && mFactor >= 1f) || (mDirection < 0 && mFactor <= 0f)) {
				mFactor = Mathf.Clamp01(mFactor);
				Sample(mFactor, true);
				enabled = false;
				EventDelegate.Execute(onFinished);
				return;
			}
		} else if (mFactor > 1f || mFactor < 0f) {
			if (style == Style.Loop) {
				mFactor -= Mathf.Floor(mFactor);
			} else {
				mFactor = Mathf.Clamp01(mFactor > 1f ? 2f - mFactor : -mFactor);
				mDirection = -mDirection;
			}
		}
		Sample(mFactor, false);
	}

	public void Sample(float factor, bool isFinished)
	{
		float f = animationCurve != null && animationCurve.keys != null && animationCurve.keys.Length > 0 ? animationCurve.Evaluate(factor) : factor;
		OnUpdate(f, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	// The way the tween last played.
	public AnimationOrTween.Direction direction { get { return mDirection < 0 ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; } }

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	public void Play(bool forward)
	{
		mDirection = forward ? 1 : -1;
		mPlayed = true;
		if (!enabled) {
			enabled = true;
			mStarted = false;
		}
		if (duration <= 0f) Update();
	}

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0 ? 1f : 0f;
		Sample(mFactor, false);
	}

	public void AddOnFinished(EventDelegate del) { EventDelegate.Add(onFinished, del); }

	// Gets (or adds) the tween on the object and starts it afresh.
	protected static T Begin<T>(GameObject go, float duration, float delay) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1;
		comp.style = Style.Once;
		comp.duration = duration;
		comp.delay = delay;
		comp.mPlayed = true;
		comp.enabled = true;
		return comp;
	}

	protected static float Mix(float a, float b, float f) { return a * (1f - f) + b * f; }

	protected static Vector3 Mix(Vector3 a, Vector3 b, float f) { return a * (1f - f) + b * f; }
}

public class TweenAlpha : UITweener
{
	// Unless set, a fade in when played forward and out when played in reverse, as the panels use it.
	public float from = 0f;
	public float to = 1f;

	float mAlpha = 1f;

	// The alpha of the widget or panel on the same object; an object without one keeps it here.
	public float value {
		get { UIRect r = NGUITools.Find<UIRect>(gameObject); return r != null ? r.alpha : mAlpha; }
		set { mAlpha = value; UIRect r = NGUITools.Find<UIRect>(gameObject); if (r != null) r.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mix(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha, float delay)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration, delay);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f) {
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = Mix(from, to, factor); }
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = Mix(from, to, factor); }
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

	// Euler angles are mixed, so a turn of more than half a circle goes the long way as asked.
	protected override void OnUpdate(float factor, bool isFinished) { value = Quaternion.Euler(Mix(from, to, factor)); }
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	Color mColor = Color.white;

	// The colour of the widget on the same object; an object without one keeps it here.
	public Color value {
		get { UIWidget w = NGUITools.Find<UIWidget>(gameObject); return w != null ? w.color : mColor; }
		set { mColor = value; UIWidget w = NGUITools.Find<UIWidget>(gameObject); if (w != null) w.color = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration, 0f);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f) {
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

// Pulls the object's local position towards `target`, faster the farther it is; stops on arrival.
public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	// Waits until the code enables it, as the tweens do.
	void Awake() { enabled = false; }

	void Update()
	{
		float delta = Time.deltaTime;
		Vector3 pos = transform.localPosition;
		float f = 1f - Mathf.Exp(-strength * delta);
		pos = pos + (target - pos) * f;
		if ((target - pos).sqrMagnitude < 0.0001f) {
			transform.localPosition = target;
			enabled = false;
			EventDelegate.Execute(onFinished);
		} else {
			transform.localPosition = pos;
		}
	}
}

// Shows the text of the label on the same object twenty characters a second; colour tags such as
// [00FF00] or [-] appear whole.
public class TypewriterEffect : MonoBehaviour
{
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	string mFullText = "";
	int mOffset;
	float mNextChar;
	bool mActive;

	public bool isActive { get { return mActive; } }

	void Start() { if (!mActive) ResetToBeginning(); }

	public void ResetToBeginning()
	{
		UILabel label = GetComponent<UILabel>();
		mFullText = label != null ? label.text : "";
		mOffset = 0;
		mNextChar = RealTime.time;
		mActive = true;
		if (label != null) label.text = "";
	}

	void Update()
	{
		if (!mActive) return;
		while (mOffset < mFullText.Length && mNextChar <= RealTime.time) {
			if (mFullText[mOffset] == '[') {
				int end = mFullText.IndexOf(']', mOffset);
				if (end > 0) mOffset = end;
			}
			mOffset++;
			mNextChar += 1f / 20f;
		}
		if (mOffset >= mFullText.Length) {
			Finish();
			return;
		}
		UILabel label = GetComponent<UILabel>();
		if (label != null) label.text = mFullText.Substring(0, mOffset);
	}

	// Shows the whole text at once and ends the effect.
	public void Finish()
	{
		if (!mActive) return;
		mActive = false;
		mOffset = mFullText.Length;
		UILabel label = GetComponent<UILabel>();
		if (label != null) label.text = mFullText;
		EventDelegate.Execute(onFinished);
	}
}
