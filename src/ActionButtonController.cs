/*
 * Drives one animated button inside an action menu: InitWithDetails arms its scale and position
 * tweens and a random idle drift, Show and Hide play or snap those tweens, and Update recolours
 * the button whenever its actionable state changes. Subclasses decide that state by overriding
 * CheckIfButtonActionable, which Update polls on a real-time timer. ExecuteCallback acts on the
 * last polled state, closing the parent ActionMenuController where allowed before running the
 * item's callback.
 */
using System;
using System.Text;

using UnityEngine;

public class ActionButtonController : PooledObject {

	public TweenScale TweenScale;
	public TweenPosition TweenPosition;
	public TweenPosition ButtonTweenPosition;
	public UISprite ButtonSprite;
	public UIButton Button;
	public Vector3 ScaleSize = new Vector3(1.1f, 1.1f, 1.1f);
	public ACTIONABLE Actionable;
	/// <summary>
	/// Last state the button was coloured for; compared with Actionable so colours are only reset
	/// when the state actually changes.
	/// </summary>
	public ACTIONABLE wasActionable;

	public TooltipTool TooltipTool;

	protected StringBuilder sb = new StringBuilder();
	protected ActionItem ActionItem;

	float timeSinceTick;

	protected virtual void Update() { // Button updates happen every three frames-ish
		// Uses real (unscaled) time, so polling keeps running while game time is paused or slowed.
		timeSinceTick += RealTime.deltaTime;
		if (timeSinceTick > .0333f) {
			// Resets to zero rather than subtracting the threshold, so any overshoot is dropped
			// instead of carried into the next interval.
			timeSinceTick = 0;

			CheckIfButtonActionable();
			if (Actionable != wasActionable) {
				wasActionable = Actionable;
				// An UNKNOWN state leaves the current colours as they are.
				if (Actionable == ACTIONABLE.YES) {
					SBUtils.SetDefaultButtonColors(Button, Constants.GREEN_TINT);
				} else if (Actionable == ACTIONABLE.NO) {
					SBUtils.SetDefaultButtonColors(Button, Constants.GREEN_TINT.DarkenColor(0.3f));
				}
			}
		}
	}

	public virtual void InitWithDetails(float delay, Vector3 startPosition, ActionItem actionItem, Vector3 buttonTweenPositionFrom, Vector3 buttonTweenPositionTo) {
		TweenScale.delay = delay;
		TweenPosition.delay = delay;
		transform.localScale = Vector3.zero;
		// The current local position is captured as the tween target before the button is moved to
		// startPosition; swapping these steps would make the tween end where it starts.
		TweenPosition.to = transform.localPosition;
		transform.localPosition = startPosition;
		TweenPosition.from = startPosition;
		ActionItem = actionItem;
		// Forces the next poll to count as a change, so a reused pooled button is always
		// recoloured for its new item.
		wasActionable = ACTIONABLE.UNKNOWN;

		if (Singleton<GlobalUIController>.Instance.LowAnimationMode) { 
			ButtonTweenPosition.enabled = false;
		}
		else {
			ButtonTweenPosition.enabled = true;
			ButtonTweenPosition.duration = UnityEngine.Random.Range(1.5f, 2f);
			// Picks one of the two drift directions at random, so neighbouring buttons do not bob
			// in step.
			if (UnityEngine.Random.value > .5f) {
				ButtonTweenPosition.from = buttonTweenPositionFrom;
				ButtonTweenPosition.to = buttonTweenPositionTo;
			}
			else {
				ButtonTweenPosition.from = buttonTweenPositionTo;
				ButtonTweenPosition.to = buttonTweenPositionFrom;
			}
		}
	}

	public virtual void SetTooltipDescription() {
		
	}

	public void Show() {
		TweenPosition.ResetToBeginning();
		TweenScale.ResetToBeginning();
		// In low animation mode the tweens are reset but not played, and the transform jumps
		// straight to their end values.
		if (Singleton<GlobalUIController>.Instance.LowAnimationMode) {
			transform.localScale = TweenScale.@to;
			transform.localPosition = TweenPosition.@to;
		}
		else {
			transform.localScale = Vector3.zero;
			TweenScale.PlayForward();
			TweenPosition.PlayForward();
		}
	}
	
	public void Hide() {
		TweenScale.enabled = false;
		TweenPosition.enabled = false;
		transform.localScale = Vector3.zero;
		// Puts the button back at the tween start, so the next Show grows it out from there again.
		transform.localPosition = TweenPosition.from;
	}

	#region Callback
	public virtual void CheckIfButtonActionable() {}

	public virtual void ExecuteCallback() {
		if (Actionable == ACTIONABLE.YES) {
			ActionMenuController actionMenuController = GetComponentInParent<ActionMenuController>();
			// The menu is closed instantly before the callback runs, unless either stay-open flag
			// is set on the menu.
			if (actionMenuController != null && !actionMenuController.stayOpenOnButtonUse && !actionMenuController.StayOpenByDefault) {
				actionMenuController.CloseMenu(true);
			}

			if (ActionItem != null && ActionItem.Callback != null) {
				ActionItem.Callback();
			}
			AudioController.PlaySelectSFX();
		}
		else {
			AudioController.PlayErrorSFX();
		}
	}
	#endregion
}
