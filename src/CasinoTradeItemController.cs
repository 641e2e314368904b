/*
 * Pooled cell in the casino trade panel showing how many of one potion kind the player holds, or
 * DerpySlurps for NONE. InitWithItemDetails stores the potion type and the owning panel, then
 * reads the count. While the cell is out of the pool, it listens to PotionsMenuController's
 * count-changed event. When its own type changes, it refreshes its count and the panel's trade
 * button. Presses are forwarded to the panel together with the cell itself.
 */
using UnityEngine;

public class CasinoTradeItemController : PooledObject
{
    public UISprite ItemSprite;
    public UILabel CountLabel;
    public UISprite BubbleButton;
    public int ItemCount;

    private CasinoPanelController casinoPanelController;
    private POTION_TYPE potionType;

    protected override void ResetState()
    {
        base.ResetState();

        // Subscribed on each reuse; ReturnToPool removes the handler again.
        Singleton<PotionsMenuController>.Instance.OnPotionCountChanged.Add(new System.Action<POTION_TYPE>(PotionCountChanged));
    }

    public void InitWithItemDetails(string spriteName, POTION_TYPE pt, CasinoPanelController cpc)
    {
        potionType = pt;
        ItemSprite.spriteName = spriteName;
        casinoPanelController = cpc;

        this.ResetCount();
    }

    public void BubbleButtonPressed()
    {
        casinoPanelController.BubbleButtonPressed(this);
    }

    public void SetButtonScale(float scale)
    {
        BubbleButton.transform.localScale = new Vector3(scale, scale, 1f);
    }

    public void ResetCount()
    {
        GameState gs = Singleton<DataController>.Instance.CurrentGameState;

        switch (potionType)
        {
            case POTION_TYPE.ENERGY:
                ItemCount = (int)gs.PotionCountEnergy;
                break;
            case POTION_TYPE.FARSIGHT:
                ItemCount = (int)gs.PotionCountFarsight;
                break;
            case POTION_TYPE.BREEDING:
                ItemCount = (int)gs.PotionCountBreeding;
                break;
            case POTION_TYPE.HOT_MINUTE:
                ItemCount = (int)gs.PotionCountHotMinute;
                break;
            case POTION_TYPE.MOLTEN_SAND:
                // MOLTEN_SAND reads the time-warp potion count.
                ItemCount = (int)gs.PotionCountTimeWarp;
                break;
            case POTION_TYPE.NONE:
                ItemCount = (int)gs.DerpySlurps;
                break;
        }
        // A type not covered by the switch leaves ItemCount at its earlier value.
        CountLabel.text = string.Empty + ItemCount;
    }

    void PotionCountChanged(POTION_TYPE pt)
    {
        if (pt == potionType)
        {
            ResetCount();
            casinoPanelController.ShowAndSetTradeButtonState();
        }
    }

    public override void ReturnToPool()
    {
        base.ReturnToPool();

        Singleton<PotionsMenuController>.Instance.OnPotionCountChanged.Remove(new System.Action<POTION_TYPE>(PotionCountChanged));
    }
}
