/*
 * A pooled loot row. ResetState replays the scale-in tweens on the icon and the count, and
 * InitWithLootDetails sets the sprite name and a count label. For example, a count of 5 shows
 * "x5".
 */
using UnityEngine;

public class RaidLootItemController : PooledObject
{
    public UISprite LootSprite;
    public UILabel LootLabel;

    protected override void ResetState()
    {
        base.ResetState();

        TweenScale ts = this.LootSprite.GetComponent<TweenScale>();
        ts.ResetToBeginning();
        ts.PlayForward();

        ts = this.LootLabel.GetComponent<TweenScale>();
        ts.ResetToBeginning();
        ts.PlayForward();

    }

    public void InitWithLootDetails(string spriteName, int count)
    {
        this.LootSprite.spriteName = spriteName;
        this.LootLabel.text = "x" + count;
    }
}
