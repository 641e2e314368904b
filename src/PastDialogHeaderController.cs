/*
 * Pooled header for one past dialog: it shows the sequence name in a colour and turns the arrow by
 * ShowFullDialogInPastDialogPanel.
 */
using UnityEngine;

public class PastDialogHeaderController : PooledObject
{
    public UILabel HeaderLabel;
    public UISprite ShownSprite;

    private PastDialogPanelController panelController;
    private bool sectionShown;
    private GameDialog dialog;

    public void InitWithDialog(GameDialog d, PastDialogPanelController pdc)
    {
        dialog = d;
        panelController = pdc;

        HeaderLabel.text = d.DialogSequenceName;
				// White when the dialog is a quest and the active-quest lookup for its sequence
				// yields a sequence other than NONE; otherwise yellow.
				if (d.Quest && Singleton<TutorialController>.Instance.ActiveQuests.Find (i => i.DialogSequence == d.DialogSequence).DialogSequence != DIALOG_SEQUENCE.NONE) {
						HeaderLabel.color = Color.white;
				} else {
						HeaderLabel.color = Constants.YELLOW_TINT;
				}
				ShownSprite.transform.localEulerAngles = new Vector3(0, 0, (d.ShowFullDialogInPastDialogPanel ? 90 : 270));
    }

    public void SectionHeaderSelected()
    {
        panelController.SectionHeaderToggled(dialog);
    }
}
