/*
 * Pooled potion button that shows a potion's icon, how many the player owns and a tooltip taken
 * from the shop entry. It subscribes to the potions menu's count-changed list on each reuse and
 * unsubscribes when it goes back to the pool, so only buttons in use repaint. InitWithDetails has
 * to run before any repaint, because it stores the item and the game state that SetButtonUI and
 * CheckIfButtonActionable read.
 */
using UnityEngine;
using System.Collections.Generic;

public class PotionsMenuActionButtonController : ActionButtonController {

	public UILabel CountLabel;
	private PotionsActionItem potionsActionItem;
	private GameState g;

	protected override void ResetState() {
		base.ResetState();
		PotionsMenuController.Instance.OnPotionCountChanged.Add(PotionCountChanged);
	}

	public void InitWithDetails(float delay, Vector3 startPosition, PotionsActionItem actionItem, Vector3 buttonTweenPositionFrom, Vector3 buttonTweenPositionTo) {
		base.InitWithDetails(delay, startPosition, actionItem, buttonTweenPositionFrom, buttonTweenPositionTo);
		potionsActionItem = actionItem;

		// Cached once per init; later count reads go through this reference.
		g = DataController.Instance.CurrentGameState;

		SetButtonUI();
		SetTooltipDescription();
	}

	/// <summary>
	/// Changes to other potion types are ignored, so each button repaints only for its own potion.
	/// </summary>
	private void PotionCountChanged(POTION_TYPE pt) {
		if (potionsActionItem.PotionType == pt) {
			SetButtonUI();
		}
	}

	/// <summary>
	/// Picks the icon and count label for each potion type; MOLTEN_SAND is shown with the time-warp
	/// icon and count. A type not listed leaves both unchanged.
	/// </summary>
	public void SetButtonUI() {
		switch (potionsActionItem.PotionType)
		{
		    case POTION_TYPE.ENERGY:
			        ButtonSprite.spriteName = "potion energy";
			        CountLabel.text = string.Empty + g.PotionCountEnergy;
			        break;
			 case POTION_TYPE.BREEDING:
			        ButtonSprite.spriteName = "potion breeding";
			        CountLabel.text = string.Empty + g.PotionCountBreeding;
			        break;
			 case POTION_TYPE.HOT_MINUTE:
			        ButtonSprite.spriteName = "potion hot minute";
			        CountLabel.text = string.Empty + g.PotionCountHotMinute;
			        break;
			 case POTION_TYPE.FARSIGHT:
			        ButtonSprite.spriteName = "potion farsight";
			        CountLabel.text = string.Empty + g.PotionCountFarsight;
			        break;
			 case POTION_TYPE.MOLTEN_SAND:
			        ButtonSprite.spriteName = "potion timewarp";
			        CountLabel.text = string.Empty + g.PotionCountTimeWarp;
			        break;
		}
	}

	public override void SetTooltipDescription() {
		base.SetTooltipDescription();

		// Each potion type maps to its shop entry by in-app purchase id, and to a number key from
		// 1 to 5 that is paired with Shift for the hotkey text.
		string hotKey = string.Empty;
		ShopItemData pd = null;
		switch (potionsActionItem.PotionType)
		{
		    case POTION_TYPE.ENERGY:
				pd = DataController.Instance.GameData.ShopItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.energypotions");
				hotKey = "1";
		        break;
			case POTION_TYPE.BREEDING:
				pd = DataController.Instance.GameData.ShopItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.breedingpotions");
				hotKey = "2";
		        break;
			case POTION_TYPE.HOT_MINUTE:
				pd = DataController.Instance.GameData.ShopItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.hotminutepotions");
				hotKey = "3";
		        break;
			case POTION_TYPE.FARSIGHT:
				pd = DataController.Instance.GameData.ShopItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.farsightpotions");
				hotKey = "4";
		        break;
			case POTION_TYPE.MOLTEN_SAND:
				pd = DataController.Instance.GameData.ShopItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.timewarppotions");
				hotKey = "5";
		        break;


		}

		// The item name goes on the first line inside color markup, followed by the description
		// with its tokens replaced, then the hotkey hint.
		string s = "[00FF00]" + pd.ItemName + "[-]\n" + SBUtils.ReplaceTokensInString(pd.Description);

		s += SBUtils.HotKeyString(new string[] { "Shift", hotKey });

		TooltipTool.TooltipText = s;
	}

	public override void CheckIfButtonActionable() {
		base.CheckIfButtonActionable();

		// A count of zero or less disables the button; farsight is also disabled once the warfare
		// map is fully revealed.
		if (potionsActionItem.PotionType == POTION_TYPE.ENERGY) {
			Actionable = g.PotionCountEnergy <= 0 ? ACTIONABLE.NO : ACTIONABLE.YES;
		} else if (potionsActionItem.PotionType == POTION_TYPE.BREEDING) {
			Actionable = g.PotionCountBreeding <= 0 ? ACTIONABLE.NO : ACTIONABLE.YES;
		} else if (potionsActionItem.PotionType == POTION_TYPE.HOT_MINUTE) {
			Actionable = g.PotionCountHotMinute <= 0 ? ACTIONABLE.NO : ACTIONABLE.YES;
		} else if (potionsActionItem.PotionType == POTION_TYPE.FARSIGHT) {
			Actionable = g.PotionCountFarsight <= 0 || WarfareScreenController.Instance.WarfareHexGridController.MapRevealed() ? ACTIONABLE.NO : ACTIONABLE.YES;
		} else if (potionsActionItem.PotionType == POTION_TYPE.MOLTEN_SAND) {
			Actionable = g.PotionCountTimeWarp <= 0 ? ACTIONABLE.NO : ACTIONABLE.YES;
		}

		// While the out-of-energy dialog is the current sequence, every potion except energy is
		// blocked.
		if (potionsActionItem.PotionType != POTION_TYPE.ENERGY && TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.ERROR_OUT_OF_ENERGY) {
			Actionable = ACTIONABLE.NO;
		}

		// Disabled buttons are drawn at half opacity.
		ButtonSprite.alpha = Actionable == ACTIONABLE.YES ? 1f : 0.5f;
	}

	public override void ReturnToPool() {
		base.ReturnToPool();
		PotionsMenuController.Instance.OnPotionCountChanged.Remove(PotionCountChanged);
	}
}
