/*
 * Fills a reusable popup from a Popup description and sends button presses to that description's
 * callbacks. InitWithDialogDetails copies the title, message and button text. When a cost type is
 * set, it shows a currency icon beside the confirm label, and it disables confirm if the cost
 * can't be afforded. ResetState undoes that disabling and the red tint so a reused panel starts
 * clean. Confirm runs the stored action and then animates closed, while close runs the cancel
 * action. When the fade-out finishes, NotificationController is told the popup is done.
 */
using System;
using UnityEngine;

public class PopupController : CloseablePanel
{
    public UIButton ConfirmButton;

    public UILabel ConfirmButtonLabel;
    public UILabel MessageLabel;
    public UISprite ConfirmButtonSprite;

    private Action ConfirmCallbackAction;

    private Popup popupDetails;

    public void InitWithDialogDetails(Popup details)
    {
        popupDetails = details;
        ConfirmCallbackAction = details.ConfirmAction;

        PanelTitle.text = details.Title;
        MessageLabel.text = details.Message;
        ConfirmButtonLabel.text = details.ConfirmButtonText;

        if (details.PopupCostType != POPUP_COST_TYPE.NONE)
        {
            ConfirmButtonSprite.gameObject.SetActive(true);
            // Moves the label 28 units right to leave room for the currency icon; the else branch
            // puts it back at 0.
            ConfirmButtonLabel.transform.localPosition = new Vector3(28f, ConfirmButtonLabel.transform.localPosition.y, 0);


            switch (details.PopupCostType)
            {
                case POPUP_COST_TYPE.MUTATION_POINTS:
                    ConfirmButtonSprite.spriteName = "ColorBubbles";
                    break;
                case POPUP_COST_TYPE.SLURPIES:
                    ConfirmButtonSprite.spriteName = "slurpy";
                    break;
                case POPUP_COST_TYPE.RAD_POINTS:
                    ConfirmButtonSprite.spriteName = "RAD Point";
                    break;
            }

            // This branch only disables and tints the button; it never turns them back on, which
            // ResetState does before the panel is shown again.
            if (!details.CanAfford)
            {
                ConfirmButtonLabel.color = Constants.RED_TINT;
                ConfirmButton.isEnabled = false;
            }
        }
        else
        {
            ConfirmButtonSprite.gameObject.SetActive(false);
            ConfirmButtonLabel.transform.localPosition = new Vector3(0f, ConfirmButtonLabel.transform.localPosition.y, 0);
        }
    }

    protected override void ResetState()
    {
        base.ResetState();

        ConfirmButtonLabel.color = Color.white;
        ConfirmButton.isEnabled = true;
    }

    public void ConfirmButtonPressed()
    {
        AudioController.PlaySelectSFX();
        // Both buttons are disabled before the callback runs, so a second tap during the close
        // animation can't fire the confirm action twice.
        ConfirmButton.isEnabled = false;
        BackgroundButton.isEnabled = false;
        ConfirmCallbackAction?.Invoke();
        AnimateClosed();
    }
    public override void CloseButtonPressed()
    {
        base.CloseButtonPressed();

        popupDetails.CancelAction?.Invoke();
    }
    public override void PanelTweenAlphaCompleted()
    {
        base.PanelTweenAlphaCompleted();

        // The alpha tween runs both ways, and only an alpha of 0 (fully faded out) counts as the
        // popup closing.
        if (PanelTweenAlpha.value == 0)
        {
            Singleton<NotificationController>.Instance.PopupCompleted();
        }
    }
}
