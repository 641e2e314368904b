/*
 * ShopItem fills one shop tile from either a ShopItemData purchase entry or an ArtifactData entry,
 * sets its sprite, label and optional banner, and reports presses back to the owning
 * ShopPanelController. ShopItemData is the serializable purchase definition. Its anti-cheat
 * obscured fields are written and read as plain primitives through ISerializable.
 */
using System;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary; 
using FullInspector;

[System.Serializable]
public class ShopItem : PooledObject {

	public UISprite BubbleSprite;
	public UISprite ItemSprite;
	public UILabel ItemLabel;
	public UISprite BannerSprite;
	public UILabel BannerLabel;

	public ShopItemData ShopItemData;
	public ArtifactData ArtifactData;

	/// <summary>
	/// Decides which data field is live: ArtifactData for ARTIFACT, ShopItemData otherwise.
	/// </summary>
	SHOP_ITEM_TYPE ShopItemType;

	ShopPanelController shopPanelController;

    public void InitWithShopItemData(ShopItemData data, ShopPanelController panelController) {
        ShopItemData = data;
        ShopItemType = ShopItemData.ShopItemType;
        shopPanelController = panelController;
        // Both helpers read ShopItemData, so it must be assigned first.
        SetBannerState();
        SetItemState();
        if (data.ShopItemType == SHOP_ITEM_TYPE.SLURPIES) {
            // The cost is truncated to an integer and zero-padded to four digits, so a cost of
            // 4.99 names the object "0004" and a cost of 120 names it "0120".
            gameObject.name = ((int)data.ItemCost).ToString("D4");
        }
    }

	public void InitWithArtifactData(ArtifactData data, ShopPanelController panelController) {
		ArtifactData = data;
		ShopItemType = SHOP_ITEM_TYPE.ARTIFACT;
		shopPanelController = panelController;
		
		// Set stuff as default, but we'll change these below.
		ItemSprite.GetComponent<UIButton>().normalSprite = SBUtils.SpriteNameForArtifactType(ArtifactData.ArtifactType);
		ItemSprite.GetComponent<TweenScale>().enabled = false;
		ItemSprite.transform.localScale = Vector3.one;
		
		switch (data.ArtifactItem.ArtifactState) {
			case ARTIFACT_STATE.ACTIVATED:
				SBUtils.SetDefaultButtonColors(ItemSprite.GetComponent<UIButton>(), Color.white);
				BubbleSprite.gameObject.SetActive(false);
				// The numeric prefix in the object name follows the state: 1 for unlocked, 2 for
				// activated, 3 for unknown.
				gameObject.name = "2. " + data.ArtifactName;
				ItemSprite.GetComponent<TweenScale>().enabled = true;
				break;
			case ARTIFACT_STATE.UNLOCKED:
				SBUtils.SetDefaultButtonColors(ItemSprite.GetComponent<UIButton>(), Constants.LIGHT_GREY_TINT);
				BubbleSprite.gameObject.SetActive(true);
				gameObject.name = "1. " + data.ArtifactName;
				break;
			case ARTIFACT_STATE.UNKNOWN:
				// Unknown artifacts get every button colour set to black, giving a silhouette,
				// with the bubble still shown.
				SBUtils.SetAllButtonColors(ItemSprite.GetComponent<UIButton>(), Color.black);
				BubbleSprite.gameObject.SetActive(true);
				gameObject.name = "3. " + data.ArtifactName;
				break;
		}

		// This returns at once for artifacts, so it changes nothing on this path.
		SetItemState();
	}

	void SetItemState() {
		if (ShopItemType == SHOP_ITEM_TYPE.ARTIFACT) {
			return;
		}

		if (ShopItemData.ShopItemType == SHOP_ITEM_TYPE.SLURPIES) {
			// Currency packs get a larger 280 square icon; other purchases get 240.
			ItemSprite.height = ItemSprite.width = 280;
        }
        else {
            ItemSprite.height = ItemSprite.width = 240;
        }

		switch (ShopItemData.ShopItemType) {
			case SHOP_ITEM_TYPE.SLURPIES:
                ItemSprite.spriteName = "slurpy";
				ItemLabel.text = "x" + ShopItemData.Quantity.ToString();
				break;
			case SHOP_ITEM_TYPE.POTIONS:
				ItemLabel.text = "x" + ShopItemData.Quantity.ToString();
				ItemSprite.spriteName = SBUtils.SpriteNameForPotionIAPID(ShopItemData.IAPID);
				break;
			case SHOP_ITEM_TYPE.GOD:
				ItemLabel.text = ShopItemData.ItemName;
				// Each of the four known product IDs selects a matching head sprite; any other ID
				// clears the sprite.
				if (ShopItemData.IAPID == "com.norlafen.slurpyderpy.vita") {
					ItemSprite.spriteName = "Vita-head";
				}
				else if (ShopItemData.IAPID == "com.norlafen.slurpyderpy.fortua") {
					ItemSprite.spriteName = "Fortua-head";
				}
				else if (ShopItemData.IAPID == "com.norlafen.slurpyderpy.tunda") {
					ItemSprite.spriteName = "Tunda-head";
				}
				else if (ShopItemData.IAPID == "com.norlafen.slurpyderpy.loko") {
					ItemSprite.spriteName = "Loko-head";
				}
				else {
					ItemSprite.spriteName = string.Empty;
				}
				break;
			case SHOP_ITEM_TYPE.SPECIAL_OFFER:
				// Special offers set only the label and keep whatever sprite is already assigned.
				ItemLabel.text = ShopItemData.ItemName;
				break;
		}
	}

	void SetBannerState() {
		if (BannerSprite != null) {
			// The banner starts hidden; only the slurpies and special offer cases turn it back on.
			BannerSprite.gameObject.SetActive(false);
		}
		
		switch (ShopItemData.ShopItemType) {
			case SHOP_ITEM_TYPE.ARTIFACT:
				break;
			case SHOP_ITEM_TYPE.SLURPIES:
				// Every slurpies pack except the base one shows a bonus banner, whose text depends
				// on the pack ID.
				if (ShopItemData.IAPID != "com.norlafen.slurpyderpy.slurpies1") {
					BannerSprite.gameObject.SetActive(true);
					switch ((string)ShopItemData.IAPID) {
						case "com.norlafen.slurpyderpy.slurpies5":
							BannerLabel.text = "+10% Free!";
							break;
						case "com.norlafen.slurpyderpy.slurpies10":
							BannerLabel.text = "+20% Free!";
							break;
						case "com.norlafen.slurpyderpy.slurpies20":
							BannerLabel.text = "+30% Free!";
							break;
						case "com.norlafen.slurpyderpy.slurpies50":
							BannerLabel.text = "+50% Free!";
							break;
						case "com.norlafen.slurpyderpy.slurpies100":
							BannerLabel.text = "+100% Free!";
							break;
					}
				}

				break;
			case SHOP_ITEM_TYPE.POTIONS:
				break;
			case SHOP_ITEM_TYPE.GOD:
				break;
			case SHOP_ITEM_TYPE.SPECIAL_OFFER:
				BannerSprite.gameObject.SetActive(true);
				if (ShopItemData.IAPID == "com.norlafen.slurpyderpy.godlygifts") {
					// Text inside the [00FF00] and [-] tags is drawn in green by the label's
					// colour markup.
					BannerLabel.text = "[00FF00]Skip Ads![-]";
				}
				else {
					// Uses the quantity as a multiplier, so a quantity of 3 reads "3x Value!".
					BannerLabel.text = "[00FF00]" + ShopItemData.Quantity + "x Value![-]";
				}
				break;
		}
	}

	public void ShopItemButtonPressed() {
		if (ShopItemType == SHOP_ITEM_TYPE.ARTIFACT) {
			// Calls the ItemSelected overload that matches the item's data type.
			shopPanelController.ItemSelected(ArtifactData);
		}
		else {
			shopPanelController.ItemSelected(ShopItemData);
		}
	}
}

[System.Serializable] 
public class ShopItemData : ISerializable
{
	public SHOP_ITEM_TYPE ShopItemType;
	public string ItemName;
	public ObscuredDouble ItemCost;
	public ObscuredInt Quantity;
	public string Description;
	public ObscuredString IAPID;
	public ObscuredBool SingleUse;

    /// <summary>
    /// Parameterless constructor for code and inspector creation; the private constructor below is
    /// used only when deserializing.
    /// </summary>
    public ShopItemData() {

    }

	private ShopItemData(SerializationInfo info, StreamingContext context) {
		// Keys must match the names written in GetObjectData exactly, or the value cannot be found
		// when the object is read back.
		ShopItemType = (SHOP_ITEM_TYPE)info.GetValue("ShopItemType", typeof(SHOP_ITEM_TYPE));
		ItemName = (string)info.GetValue("ItemName", typeof(string));
		ItemCost = (double)info.GetValue("ItemCost", typeof(double));
		Quantity = (int)info.GetValue("Quantity", typeof(int));
		Description = (string)info.GetValue("Description", typeof(string));
		IAPID = (string)info.GetValue("IAPID", typeof(string));
		SingleUse = (bool)info.GetValue("SingleUse", typeof(bool));
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("ShopItemType", ShopItemType);
		info.AddValue("ItemName", ItemName);
		// Obscured values are cast to plain primitives, so the stored form holds the real values,
		// not their obscured encoding.
		info.AddValue("ItemCost", (double)ItemCost);
		info.AddValue("Quantity", (int)Quantity);
		info.AddValue("Description", Description);
		info.AddValue("IAPID", IAPID);
		info.AddValue("SingleUse", (bool)SingleUse);
	}
}
