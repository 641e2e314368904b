/*
 * Pops up a pooled menu of action buttons around a trigger widget and tears it down again. Init
 * records the widget's parent and offset; Update then keeps the menu over that parent each frame.
 * OpenMenu moves the widget under the menu, shows every button and fades in a shadow. CloseMenu
 * undoes this, and CloseMe pools the buttons, runs the close callback and pools the menu. Each
 * menu registers itself in GlobalUIController's open-menu list on reset and removes itself on
 * return.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Candlelight;

public class ActionMenuController : PooledObject {

	public List<ActionButtonController> ActionButtonControllers;
	public TweenAlpha ShadowTweenAlpha;
	public TweenScale ShadowTweenScale;
	public bool StayOpenByDefault;
	public bool stayOpenOnButtonUse;

	protected UIWidget widget;
	protected float Delay;
	protected float DelayIncrement = .04f;
	protected Vector3 menuPositionOffset = Vector3.zero;
	protected Transform triggerWidgetOriginalParent;
	protected Vector3 triggerWidgetPositionOffset;

    private Action closedCallback;
    private bool menuOpen;

	void Awake() {
		// Keeps the shadow's fade and scale tweens the same length, so they finish together.
		ShadowTweenAlpha.duration = ShadowTweenScale.duration;
		ActionButtonControllers = new List<ActionButtonController>();
	}

	protected override void ResetState() {
		Delay = 0;
		ActionButtonControllers.Clear();
		// Registered on every reset from the pool; ReturnToPool is the matching removal.
		Singleton<GlobalUIController>.Instance.OpenActionMenuControllers.Add(this);
	}

	void Update() {
		if (triggerWidgetOriginalParent != null) {
			// World position follows the trigger's original parent plus the recorded offset, then
			// menuPositionOffset is added in local space.
			transform.position = triggerWidgetOriginalParent.position + triggerWidgetPositionOffset;
			transform.localPosition += menuPositionOffset;
		}
	}
	
	#region Init
	public virtual void Init(UIWidget triggerWidget) {
		transform.localScale = Vector3.one;
		transform.position = triggerWidget.worldCenter;
		widget = triggerWidget;
		triggerWidgetOriginalParent = widget.transform.parent;
		// Requires the trigger widget to have a parent; that parent is what the menu tracks and
		// what the widget is put back under on close.
		triggerWidgetPositionOffset = widget.transform.position - triggerWidgetOriginalParent.position;
	}
	#endregion
	
	#region Open and Close Menu
	public void OpenMenu(Action callbackOnClose) {
		// The menuOpen flag makes repeated opens and closes no-ops, so buttons are not shown or
		// hidden twice.
		if (menuOpen) {
			return;
		}
		menuOpen = true;

		closedCallback = callbackOnClose;
		// Positions the menu before the widget is reparented under it.
		Update();
		widget.transform.parent = transform;
		NGUITools.MarkParentAsChanged(widget.gameObject);
		for (int i = 0; i < ActionButtonControllers.Count; i++) {
			ActionButtonControllers[i].Show();
		}
		if (Singleton<GlobalUIController>.Instance.LowAnimationMode) {
			ShadowTweenAlpha.GetComponent<UISprite>().alpha = ShadowTweenAlpha.to;
			ShadowTweenScale.GetComponent<UISprite>().transform.localScale = ShadowTweenScale.to;
			// Called directly because no tween runs in this mode; it closes the menu only if the
			// shadow alpha is zero.
			ShadowTweenAlphaFinished();
		}
		else {
			ShadowTweenAlpha.PlayForward();
			ShadowTweenScale.PlayForward();
		}
		AudioController.PlaySelectSFX();
	}

	public void CloseMenu(bool instant = false) {
		if (!menuOpen) {
            return;
        }

		menuOpen = false;
		for (int i = 0; i < ActionButtonControllers.Count; i++) {
			ActionButtonControllers[i].Hide();
		}
		widget.transform.parent = triggerWidgetOriginalParent;
		NGUITools.MarkParentAsChanged(widget.gameObject);
		
		if (instant) {
			ShadowTweenScale.ResetToBeginning();
			ShadowTweenAlpha.ResetToBeginning();
			// Instant close skips the shadow fade-out and pools everything at once.
			CloseMe();
		}
		else {
			if (Singleton<GlobalUIController>.Instance.LowAnimationMode) {
				ShadowTweenScale.ResetToBeginning();
				ShadowTweenAlpha.ResetToBeginning();
				// Low animation mode still waits 0.2 seconds before pooling.
				Invoke("CloseMe", .2f);
			}
			else {
				ShadowTweenScale.PlayReverse();
				ShadowTweenAlpha.PlayReverse();
			}
		}
	}

	public void ShadowTweenAlphaFinished() {
		// An alpha value of zero marks the end of the reverse fade; at the end of the forward fade
		// the value is nonzero, so the menu stays open.
		if (ShadowTweenAlpha.value == 0) {
			CloseMe();
		}
	}

	void CloseMe() {
		for (int i = 0; i < ActionButtonControllers.Count; i++) {
			ActionButtonControllers[i].ReturnToPool();
		}
		if (closedCallback != null) {
			// The close callback runs after the buttons are pooled but before the menu itself is.
			closedCallback();
		}
		ReturnToPool();
	}

	public override void ReturnToPool() {
		Singleton<GlobalUIController>.Instance.OpenActionMenuControllers.Remove(this);
		base.ReturnToPool();
	}
	#endregion
}
