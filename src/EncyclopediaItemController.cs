/*
 * Pooled encyclopedia entry cell; each reuse hides its notification label, so a recycled cell
 * starts without one.
 */
using UnityEngine;

public class EncyclopediaItemController : PooledObject
{
    public UISprite ItemSprite;
    public UISprite CellBGSprite;
    public UISprite CellShadowSprite;
    public UILabel NotificationLabel;
    public UILabel ItemTitle;
    public UILabel ItemDescription;

    protected override void ResetState()
    {
        base.ResetState();
        NotificationLabel.gameObject.SetActive(false);
    }
}
