/*
 * Base for panels that fade in when taken from the pool and fade out before going back. ResetState
 * registers the panel as open and saves the global scroll-wheel widget. Closing restores that
 * widget, unregisters the panel and disables its buttons, then the reversed alpha tween returns it
 * to the pool once alpha reaches zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class CloseablePanel : PooledObject {
	
	public UILabel PanelTitle;
	public UIButton CloseButton, BackgroundButton;
	public TweenAlpha PanelTweenAlpha;

	private ScrollWheelScale previousScrollWheelScaleWidget;
	
	protected virtual void Awake()
	{
		PanelTweenAlpha.duration = 0.15f;
		// Replaces any existing callbacks so both fade directions end in PanelTweenAlphaCompleted.
		PanelTweenAlpha.onFinished = new List<EventDelegate>(){new EventDelegate(PanelTweenAlphaCompleted)};
		
		SetCloseButtonAnchors();
	}
	
	protected virtual void SetCloseButtonAnchors()
	{
		UISprite closeButtonSprite = CloseButton.GetComponent<UISprite>();
		// With left -130, bottom -120, right -10 and top 0, and every edge measured from the
		// target's right or top after the two overrides below, this gives a 120 by 120 button 10
		// units in from the top-right corner.
		closeButtonSprite.SetAnchor(closeButtonSprite.leftAnchor.target.gameObject, -130,-120,-10,0);
		closeButtonSprite.leftAnchor.relative = 1;
		closeButtonSprite.bottomAnchor.relative = 1;
		closeButtonSprite.ResetAndUpdateAnchors();
	}
	
	protected override void ResetState()
	{
		// Saved so PrepForClosePanel can put it back when this panel closes.
		previousScrollWheelScaleWidget = Singleton<GlobalUIController>.Instance.ScrollWheelScaleWidget;
		Singleton<GlobalUIController>.Instance.OpenGamePanels.Add(this);
		Singleton<GlobalUIController>.Instance.CloseAllActionMenus(false);
		
		CloseButton.isEnabled = true;
		if(BackgroundButton != null)
		{
			BackgroundButton.isEnabled = true;
		}
		
		PanelTweenAlpha.PlayForward();
		AudioController.PlaySelectSFX();
	}
	
	public virtual void CloseButtonPressed()
	{
		if(CloseButton.isEnabled)
		{
			AudioController.PlaySelectSFX();
			AnimateClosed();
		}
	}
	
	public virtual void PrepForClosePanel()
	{
		Singleton<GlobalUIController>.Instance.ScrollWheelScaleWidget = previousScrollWheelScaleWidget;
		Singleton<GlobalUIController>.Instance.OpenGamePanels.Remove(this);
		
		// Disabled buttons make further close presses do nothing while the fade-out runs.
		CloseButton.isEnabled = false;
		if(BackgroundButton != null)
		{
			BackgroundButton.isEnabled = false;
		}
	}
	
	public virtual void AnimateClosed()
	{
		PrepForClosePanel();
		PanelTweenAlpha.PlayReverse();
	}
	
	public virtual void PanelTweenAlphaCompleted()
	{
		// The same callback fires after the fade-in, where value is 1, so only a finished fade-out
		// returns the panel.
		if(PanelTweenAlpha.value == 0)
		{
			ReturnToPool();
		}
	}
}
