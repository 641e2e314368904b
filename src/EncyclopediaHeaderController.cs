/*
 * Pooled encyclopedia section header: it shows a title and an arrow turned 90 degrees for a shown
 * section or 270 for a hidden one, and passes its class to the panel when selected.
 */
using UnityEngine;

public class EncyclopediaHeaderController : PooledObject
{
    public UILabel HeaderLabel;
    public UISprite ShownSprite;

    private EncyclopediaPanelController panelController;
    private ENCYCLOPEDIA_CLASS encyclopediaClass;
    private bool sectionShown;

    public void InitWithClass(ENCYCLOPEDIA_CLASS c, string title, bool shown, EncyclopediaPanelController epc)
    {
        encyclopediaClass = c;
        panelController = epc;

        HeaderLabel.text = title;
        ShownSprite.transform.localEulerAngles = new Vector3(0,0,(shown ? 90 : 270));
    }

    public void SectionHeaderSelected()
    {
        panelController.SectionHeaderToggled(encyclopediaClass);
    }
}
