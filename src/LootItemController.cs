/*
 * Pooled loot popup that shows a sprite and a plus-prefixed formatted count, then replays its
 * scale tween from the start.
 */
using UnityEngine;

public class LootItemController : PooledObject {

  public UISprite LootSprite;
  public UILabel LootCountLabel;
  public TweenScale TweenScale;

  public void InitWithLootDetails(string lootSpriteName, double lootCount) {
    LootSprite.spriteName = lootSpriteName;
    LootCountLabel.text = "+" + NumberFormatting.MegaFormat(lootCount, true);
    TweenScale.ResetToBeginning();
    TweenScale.PlayForward();
  }
}
