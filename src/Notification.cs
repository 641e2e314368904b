/*
 * Defines the two value types that NotificationController queues: Notification for short toast
 * messages, and Popup for dialogs with a confirm action and an optional cancel action.
 */
using UnityEngine;
using System;
using CGT;
using DG.Tweening;

public struct Notification
{
	/// <summary>
	/// Only the message is required. Setting ForceShow to true lets SpawnNotification queue the
	/// toast even when toast notifications are turned off.
	/// </summary>
	public Notification(string message, string spriteName="", SFX_TYPE sfxType=SFX_TYPE.NONE, bool forceShow=false)
	{
		Message = message;
		SpriteName = spriteName;
		SFXType = sfxType;
		ForceShow = forceShow;
	}

	public string Message;
	public string SpriteName;
	public SFX_TYPE SFXType;
	public bool ForceShow;
}

public struct Popup
{
	/// <summary>
	/// The shorter constructors pass through to the full one, with no cancel action where it is
	/// left out, CanAfford true and POPUP_COST_TYPE.NONE.
	/// </summary>
	public Popup(string title, string message, Action confirmAction, string confirmButtonText)
		: this(title, message, confirmAction, null, confirmButtonText, true, POPUP_COST_TYPE.NONE)
	{
	}

	public Popup(string title, string message, Action confirmAction, Action cancelAction, string confirmButtonText)
		: this(title, message, confirmAction, cancelAction, confirmButtonText, true, POPUP_COST_TYPE.NONE)
	{
	}

	public Popup(string title, string message, Action confirmAction, Action cancelAction, string confirmButtonText, bool canAfford, POPUP_COST_TYPE popupCostType)
	{
		Title = title;
		Message = message;
		ConfirmAction = confirmAction;
		CancelAction = cancelAction;
		ConfirmButtonText = confirmButtonText;
		CanAfford = canAfford;
		PopupCostType = popupCostType;
	}

	public string Title;
	public string Message;
	public string ConfirmButtonText;
	public Action ConfirmAction;
	public Action CancelAction;
	public bool CanAfford;
	public POPUP_COST_TYPE PopupCostType;
}
