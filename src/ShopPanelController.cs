/*
 * Runs the shop panel. It fills a grid with pooled ShopItem cells for the chosen area, shows the
 * picked item's description and price, and carries out purchases. Opening the panel runs
 * ResetState, which caches the current GameState in g and rebuilds the area through
 * ResetAreaDetails and ResetPurchasableItems. Each cell is given this controller, and the two
 * ItemSelected overloads record the selection, write the description and call SetBuyButtonUI.
 * BuyButtonPressed then acts on that recorded selection. Artifacts, god upgrades and potions are
 * paid in Slurpies (DerpySlurps) at once, while store items go through IAPController with Close
 * and Buy disabled until ItemPurchased re-enables them.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopPanelController : CloseablePanel {

	public UILabel DescriptionLabel;
	public UIButton BuyButton;

	public UISprite CurrencySprite;
	public UILabel ItemCostLabel;

	public UIButton GodsButton;
	public UIButton SlurpiesButton;
	public UIButton PotionsButton;
	public UIButton ArtifactsButton;
	public UIButton SpecialOffersButton;

	public UIButton ArtifactsResetButton;

	public UIGrid ShopItemsGrid;

	public ShopItem GodItemPrefab;
	public ShopItem SlurpyItemPrefab;
	public ShopItem ArtifactItemPrefab;
	public ShopItem BonusPackItemPrefab;

	/// <summary>
	/// Shop entry picked in a non-artifact area. It is cleared on every grid rebuild and read by
	/// SetBuyButtonUI and BuyButtonPressed, so those rely on an ItemSelected call having run first.
	/// </summary>
	private ShopItemData itemToBePurchased;
	/// <summary>
	/// Artifact picked in the artifacts area. Unlike itemToBePurchased, it is not cleared when the
	/// grid is rebuilt.
	/// </summary>
	private ArtifactData selectedArtifact;
	/// <summary>
	/// Kept across panel openings, so the shop reopens on the last area viewed; it starts on the
	/// gods area.
	/// </summary>
	private SHOP_AREA currentShopArea = SHOP_AREA.GODS;
	/// <summary>
	/// Set by ResetState, which has to run before any method that reads it.
	/// </summary>
	private GameState g;


	void Start() {
		ArtifactsResetButton.GetComponent<TooltipTool>().TooltipText = "Reset Activated Artifacts.";
	}

	/// <summary>
	/// The game state is cached first because SetArtifactsResetButton, reached through
	/// ResetAreaDetails, reads g. Existing cells are then returned to the pool and any open action
	/// menus are closed.
	/// </summary>
	protected override void ResetState() {
		base.ResetState();
		g = Singleton<DataController>.Instance.CurrentGameState;
		RemoveAllPurchases();
		ResetAreaDetails();
		Singleton<GlobalUIController>.Instance.CloseAllActionMenus(true);
	}

	/// <summary>
	/// Refreshes everything that depends on currentShopArea. The buy button stays hidden until an
	/// item is selected again.
	/// </summary>
	private void ResetAreaDetails() {
		BuyButton.gameObject.SetActive(false);
		SetAreaTitle();
		ResetAreaSelectButtons();
		SetArtifactsResetButton();
		ResetPurchasableItems();
	}

	/// <summary>
	/// NONE shares the Slurpies title, and a value outside the listed cases leaves the title empty.
	/// </summary>
	private void SetAreaTitle() {
		string title = string.Empty;
		switch (this.currentShopArea) {
			case SHOP_AREA.NONE:
				title = "Slurpies!";
				break;
			case SHOP_AREA.GODS:
				title = "God Upgrades!";
				break;
			case SHOP_AREA.SLURPIES:
				title = "Slurpies!";
				break;
			case SHOP_AREA.POTIONS:
				title = "Potions!";
				break;
			case SHOP_AREA.ARTIFACTS:
				title = "Artifacts!";
				break;
			case SHOP_AREA.SPECIAL_OFFERS:
				title = "Special Offers!";
				break;
		}

		this.PanelTitle.text = title;
	}

	/// <summary>
	/// All five area buttons go back to green, then only the one matching currentShopArea is tinted
	/// yellow as the active tab.
	/// </summary>
	private void ResetAreaSelectButtons() {
		SBUtils.SetDefaultButtonColors(GodsButton, Constants.GREEN_TINT);
		SBUtils.SetDefaultButtonColors(SlurpiesButton, Constants.GREEN_TINT);
		SBUtils.SetDefaultButtonColors(PotionsButton, Constants.GREEN_TINT);
		SBUtils.SetDefaultButtonColors(ArtifactsButton, Constants.GREEN_TINT);
		SBUtils.SetDefaultButtonColors(SpecialOffersButton, Constants.GREEN_TINT);

		if (currentShopArea == SHOP_AREA.GODS) {
			SBUtils.SetAllButtonColors(GodsButton, Constants.YELLOW_TINT);
		} else if (currentShopArea == SHOP_AREA.SLURPIES) {
			SBUtils.SetAllButtonColors(SlurpiesButton, Constants.YELLOW_TINT);
		} else if (currentShopArea == SHOP_AREA.POTIONS) {
			SBUtils.SetAllButtonColors(PotionsButton, Constants.YELLOW_TINT);
		} else if (currentShopArea == SHOP_AREA.ARTIFACTS) {
			SBUtils.SetAllButtonColors(ArtifactsButton, Constants.YELLOW_TINT);
		} else if (currentShopArea == SHOP_AREA.SPECIAL_OFFERS) {
			SBUtils.SetAllButtonColors(SpecialOffersButton, Constants.YELLOW_TINT);
		}
	}

	/// <summary>
	/// Shown only in the artifacts area and only while at least one artifact is ACTIVATED; with
	/// zero activated the button hides.
	/// </summary>
	private void SetArtifactsResetButton() {
		this.ArtifactsResetButton.gameObject.SetActive(currentShopArea == SHOP_AREA.ARTIFACTS && 
			g.ArtifactItems.FindAll(
				i => i.ArtifactState == ARTIFACT_STATE.ACTIVATED
			).Count > 0
		);
	}

	/// <summary>
	/// Rebuilds the grid for the current area. It drops the previous item selection, sets the area
	/// description, spawns one pooled cell per entry, and appends a notice when the area has none.
	/// </summary>
	public void ResetPurchasableItems() {
		int itemCount = 0;
		this.itemToBePurchased = null;
		BuyButton.gameObject.SetActive(false);

		RemoveAllPurchases();

		switch (this.currentShopArea) {
			case SHOP_AREA.ARTIFACTS:
				DescriptionLabel.text = "Artifacts can be found in Battle loot, activate them with Slurpies to unlock their powers. Activating [00FF00]2[-] Artifacts also enables [00FF00]Raiding[-]!\n\nEach activation raises the cost of the next by 50, once activated Artifact effects are permanent.";
				break;
			case SHOP_AREA.GODS:
				DescriptionLabel.text = "Trade with the Gods to upgrade Powers or to unlock new game features!";
				break;
			case SHOP_AREA.POTIONS:
				DescriptionLabel.text = "Buy potions to unleash awesome temporary effects!";
				break;
			case SHOP_AREA.SLURPIES:
				DescriptionLabel.text = "Buy more Slurpies! Use them to activate Artifacts, upgrade Powers or buy Potions.";
				break;
			case SHOP_AREA.SPECIAL_OFFERS:
				DescriptionLabel.text = "Special Offers unlock at various milestones throughout the game.";
				break;
		}

		// The artifacts area lists every ArtifactItem in the game state whatever its state, so
		// UNKNOWN artifacts get cells too.
		if (this.currentShopArea == SHOP_AREA.ARTIFACTS) {
			foreach (ArtifactItem artifact in g.ArtifactItems) {
				ShopItem artifactShopItem = ArtifactItemPrefab.GetPooledInstance<ShopItem>(ShopItemsGrid.transform);
				artifactShopItem.InitWithArtifactData(artifact.ArtifactData, this);
				itemCount++;
			}
		} else {
			// Other areas take their entries from IAPController for the current area.
			List<ShopItemData> itemsForArea = Singleton<IAPController>.Instance.AvailableShopItemsForArea(this.currentShopArea);

			ShopItem itemPrefab;
			if (this.currentShopArea == SHOP_AREA.GODS) {
				itemPrefab = GodItemPrefab;
			} else if (this.currentShopArea == SHOP_AREA.SLURPIES) {
				itemPrefab = SlurpyItemPrefab;
			} else if (this.currentShopArea == SHOP_AREA.SPECIAL_OFFERS) {
				itemPrefab = BonusPackItemPrefab;
			} else {
				// POTIONS, and any area not matched above, uses the Slurpy cell layout.
				itemPrefab = SlurpyItemPrefab;
			}

			for (int i = 0; i < itemsForArea.Count; i++) {
				ShopItemData shopItemData = itemsForArea[i];
				ShopItem shopItem = itemPrefab.GetPooledInstance<ShopItem>(ShopItemsGrid.transform);
				shopItem.InitWithShopItemData(shopItemData, this);
				itemCount++;
			}
		}

		// itemCount counts spawned cells, so an empty list adds the notice after the area
		// description.
		if (itemCount == 0) {
			DescriptionLabel.text = DescriptionLabel.text + "\n\nNothing available currently!";
		}

		// Cells are laid out after spawning, then a coroutine resets the scroll position.
		ShopItemsGrid.Reposition();
		StartCoroutine(SBUtils._ResetScrollContentsPosition(ShopItemsGrid.gameObject));
	}

	/// <summary>
	/// Hands every ShopItem found under the grid back to its pool instead of destroying it.
	/// </summary>
	private void RemoveAllPurchases() {
		ShopItem[] componentsInChildren = ShopItemsGrid.GetComponentsInChildren<ShopItem>();
		foreach (ShopItem itemToRemove in componentsInChildren) {
			itemToRemove.ReturnToPool();
		}
	}

	/// <summary>
	/// Handles an artifact cell. It records the artifact, shows its hint or description by state,
	/// updates the buy area and enlarges only the chosen cell.
	/// </summary>
	public void ItemSelected(ArtifactData data) {
		AudioController.PlaySelectSFX();
		this.selectedArtifact = data;
		ARTIFACT_STATE artifactState = data.ArtifactItem.ArtifactState;

		// Any state other than the three named ones leaves the previous description text in place.
		switch (artifactState) {
			case ARTIFACT_STATE.UNKNOWN:
				DescriptionLabel.text = "Unknown Artifact. Keep clearing Maps for a chance to discover it.";
				break;
			case ARTIFACT_STATE.UNLOCKED:
			case ARTIFACT_STATE.ACTIVATED:
				DescriptionLabel.text = "[00FF00]" + data.ArtifactName + "[-]: " + SBUtils.ReplaceTokensInString(data.Description);
				break;
			default:
				break;
		}

		SetBuyButtonUI();

		// Cells are matched by reference to the selected ArtifactData. The chosen one is scaled to
		// 1.1 and every other one is set back to 1.
		ShopItem[] componentsInChildren = ShopItemsGrid.GetComponentsInChildren<ShopItem>();
		foreach (ShopItem shopItem in componentsInChildren) {
			if (shopItem.ArtifactData == this.selectedArtifact) {
				shopItem.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
			} else {
				shopItem.transform.localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// Handles a non-artifact cell. For god upgrades it also recomputes ItemCost from the current
	/// level before SetBuyButtonUI reads it, so this order of steps matters.
	/// </summary>
	public void ItemSelected(ShopItemData item) {
		AudioController.PlaySelectSFX();
		this.itemToBePurchased = item;

		// A god upgrade stays locked while its power is missing from UnlockedPowers and its level
		// is still 0. Once any level is bought, the normal description shows even if the power is
		// missing.
		if (item.IAPID == Constants.LOKO_IAP
			&& !Singleton<DataController>.Instance.CurrentGameState.UnlockedPowers.Contains(POWER_TYPE.REAPER)
			&& g.LokoUnlockLevel == 0) {

			DescriptionLabel.text = "Research the [00FF00]" + Singleton<DataController>.Instance.GameData.Powers.Find(p => p.PowerType == POWER_TYPE.REAPER).PowerName + "[-] Power to unlock Loko for purchase.";
		} else if (item.IAPID == Constants.VITA_IAP
			&& !Singleton<DataController>.Instance.CurrentGameState.UnlockedPowers.Contains(POWER_TYPE.ANGEL)
			&& g.VitaUnlockLevel == 0) {

			DescriptionLabel.text = "Research the [00FF00]" + Singleton<DataController>.Instance.GameData.Powers.Find(p => p.PowerType == POWER_TYPE.ANGEL).PowerName + "[-] Power to unlock Vita for purchase.";
		} else if (item.IAPID == Constants.TUNDA_IAP
			&& !Singleton<DataController>.Instance.CurrentGameState.UnlockedPowers.Contains(POWER_TYPE.GENERAL)
			&& g.TundaUnlockLevel == 0) {

			DescriptionLabel.text = "Research the [00FF00]" + Singleton<DataController>.Instance.GameData.Powers.Find(p => p.PowerType == POWER_TYPE.GENERAL).PowerName + "[-] Power to unlock Tunda for purchase.";
		} else {
			string newDescription = SBUtils.ReplaceTokensInString(item.Description);

			// Each level costs 5 times the next level, so level 2 gives 5 * (2 + 1) = 15 Slurpies.
			// The timer drops 6 s per level, so level 2 reads 60 - 12 = 48s; the shown cap is 9.
			if (item.IAPID == Constants.VITA_IAP) {
				item.ItemCost = 5 * (g.VitaUnlockLevel + 1);
				newDescription += "\nCurrent level: [00FF00]" + g.VitaUnlockLevel + "/9[-]";
				if (g.VitaUnlockLevel > 0) {
					newDescription += " (default: [00FF00]60s[-], current: [00FF00]" + (60 - g.VitaUnlockLevel * 6) + "s[-])";
				}
			} else if (item.IAPID == Constants.LOKO_IAP) {
				item.ItemCost = 5 * (g.LokoUnlockLevel + 1);
				newDescription += "\nCurrent level: [00FF00]" + g.LokoUnlockLevel + "/9[-]";
				if (g.LokoUnlockLevel > 0) {
					newDescription += " (default: [00FF00]60s[-], current: [00FF00]" + (60 - g.LokoUnlockLevel * 6) + "s[-])";
				}
			} else if (item.IAPID == Constants.TUNDA_IAP) {
				item.ItemCost = 5 * (g.TundaUnlockLevel + 1);
				newDescription += "\nCurrent level: [00FF00]" + g.TundaUnlockLevel + "/9[-]";
				if (g.TundaUnlockLevel > 0) {
					newDescription += " (default: [00FF00]60s[-], current: [00FF00]" + (60 - g.TundaUnlockLevel * 6) + "s[-])";
				}
			} else if (item.IAPID == Constants.FORTUA_IAP) {
				// Fortua instead adds one hour per level to a 3 hour default, so level 2 shows 3 +
				// 2 = 5 hours.
				item.ItemCost = 5 * (g.FortuaUnlockLevel + 1);
				newDescription += "\nCurrent level: [00FF00]" + g.FortuaUnlockLevel + "/9[-]";
				if (g.FortuaUnlockLevel > 0) {
					newDescription += " (default: [00FF00]3 hours[-], current: [00FF00]" + (3 + g.FortuaUnlockLevel) + " hours[-])";
				}
			}

			// Potion entries are prefixed with the item name in green.
			if (item.ShopItemType == SHOP_ITEM_TYPE.POTIONS) {
				newDescription = "[00FF00]" + item.ItemName + "[-] potions. " + newDescription;
			}

			DescriptionLabel.text = newDescription;
		}

		this.SetBuyButtonUI();

		// Uses the same highlight rule as the artifact overload, matching the recorded
		// ShopItemData by reference.
		var shopItems = ShopItemsGrid.GetComponentsInChildren<ShopItem>();
		foreach (ShopItem shopItem in shopItems) {
			if (shopItem.ShopItemData == this.itemToBePurchased) {
				shopItem.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
			} else {
				shopItem.transform.localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// Sets up the buy button and cost label for the current selection. The artifacts branch reads
	/// selectedArtifact and the other branch reads itemToBePurchased.
	/// </summary>
	private void SetBuyButtonUI() {
		if (currentShopArea == SHOP_AREA.ARTIFACTS) {
			// The activation price depends only on how many artifacts are already ACTIVATED, so it
			// is the same whichever artifact is selected.
			int cost = SBUtils.NextArtifactActivationCost(g.ArtifactItems.FindAll(
				i => i.ArtifactState == ARTIFACT_STATE.ACTIVATED
			).Count);

			// Only UNLOCKED artifacts can be activated. For other states the cost text still
			// shows, but the button is hidden.
			if (selectedArtifact.ArtifactItem.ArtifactState == ARTIFACT_STATE.UNLOCKED) {
				BuyButton.gameObject.SetActive(true);
			} else {
				BuyButton.gameObject.SetActive(false);
			}

			CurrencySprite.spriteName = "slurpy";
			CurrencySprite.gameObject.SetActive(true);

			ItemCostLabel.fontSize = 54;
			ItemCostLabel.text = "Activate:\n" + cost;
			ItemCostLabel.alignment = NGUIText.Alignment.Center;
			ItemCostLabel.pivot = UIWidget.Pivot.Center;
			ItemCostLabel.transform.localPosition = new Vector3(45, ItemCostLabel.transform.localPosition.y, 0f);

			// Too few Slurpies turns the price red and disables the button, which stays visible.
			if (cost > g.DerpySlurps) {
				ItemCostLabel.color = Constants.RED_TINT;
				BuyButton.isEnabled = false;
			} else {
				ItemCostLabel.color = Color.white;
				BuyButton.isEnabled = true;
			}
		} else {
			BuyButton.gameObject.SetActive(true);

			ItemCostLabel.fontSize = 120;
			ItemCostLabel.alignment = NGUIText.Alignment.Left;

			// POTIONS and NONE items are paid in Slurpies; every other type is a store purchase
			// priced by IAPController.
			if (itemToBePurchased.ShopItemType == SHOP_ITEM_TYPE.POTIONS ||
				itemToBePurchased.ShopItemType == SHOP_ITEM_TYPE.NONE) {

				// A NONE-type upgrade hides the button at the level cap of 9, or while its power
				// is not unlocked and its level is 0; Fortua checks only the cap. Returning here
				// skips the price setup.
				if (itemToBePurchased.ShopItemType == SHOP_ITEM_TYPE.NONE && (
					(itemToBePurchased.IAPID == Constants.VITA_IAP && (g.VitaUnlockLevel >= 9 || (!g.UnlockedPowers.Contains(POWER_TYPE.ANGEL) && g.VitaUnlockLevel == 0)))
					|| (itemToBePurchased.IAPID == Constants.FORTUA_IAP && g.FortuaUnlockLevel >= 9)
					|| (itemToBePurchased.IAPID == Constants.TUNDA_IAP && (g.TundaUnlockLevel >= 9 || (!g.UnlockedPowers.Contains(POWER_TYPE.GENERAL) && g.TundaUnlockLevel == 0))) 
					|| (itemToBePurchased.IAPID == Constants.LOKO_IAP && (g.LokoUnlockLevel >= 9 || (!g.UnlockedPowers.Contains(POWER_TYPE.REAPER) && g.LokoUnlockLevel == 0))))) {

					this.BuyButton.gameObject.SetActive(false);
					return;
				}
					
				CurrencySprite.spriteName = "slurpy";
				ItemCostLabel.text = string.Empty + itemToBePurchased.ItemCost;
				CenterCostLabel(false);

				// Same affordability rule as artifacts: an ItemCost above the current Slurpies
				// shows red and disables buying.
				if (itemToBePurchased.ItemCost > Singleton<DataController>.Instance.CurrentGameState.DerpySlurps) {
					this.ItemCostLabel.color = Constants.RED_TINT;
					this.BuyButton.isEnabled = false;
				} else {
					this.ItemCostLabel.color = Color.white;
					this.BuyButton.isEnabled = true;
				}

			} else {
				// Store items show the localized price string in yellow, centered with the
				// currency icon hidden, and buying is always enabled.
				ItemCostLabel.text = Singleton<IAPController>.Instance.LocalPriceStringForIAPID(itemToBePurchased.IAPID);
				ItemCostLabel.color = Constants.YELLOW_TINT;
				CenterCostLabel(true);
				BuyButton.isEnabled = true;
			}
		}
	}

	/// <summary>
	/// Switches between a centered price without the icon (x = 0) and a left-pivoted price beside
	/// the Slurpy icon (x = -75), keeping the label's current y.
	/// </summary>
	private void CenterCostLabel(bool centered) {
		CurrencySprite.gameObject.SetActive(!centered);
		if (centered) {
			ItemCostLabel.alignment = NGUIText.Alignment.Center;
			ItemCostLabel.pivot = UIWidget.Pivot.Center;
			ItemCostLabel.transform.localPosition = new Vector3(0f, ItemCostLabel.transform.localPosition.y, 0f);
		} else {
			ItemCostLabel.alignment = NGUIText.Alignment.Left;
			ItemCostLabel.pivot = UIWidget.Pivot.Left;
			ItemCostLabel.transform.localPosition = new Vector3(-75f, ItemCostLabel.transform.localPosition.y, 0f);
		}

		// Reapplies the widget's anchors after its position and pivot change.
		ItemCostLabel.UpdateAnchors();
	}

	private int KredsForItem() {
		if (itemToBePurchased.ItemCost == 0.99) {
			return 10;
		}
		if (itemToBePurchased.ItemCost == 2.99) {
			return 30;
		}
		if (itemToBePurchased.ItemCost == 4.99) {
			return 50;
		}
		if (itemToBePurchased.ItemCost == 9.99) {
			return 100;
		}
		if (itemToBePurchased.ItemCost == 19.99) {
			return 200;
		}
		if (itemToBePurchased.ItemCost == 49.99) {
			return 500;
		}
		if (itemToBePurchased.ItemCost == 99.99) {
			return 1000;
		}

		return 999999;
	}

	/// <summary>
	/// Carries out the purchase for the current selection, checking funds again at press time
	/// instead of relying on the button's enabled state.
	/// </summary>
	public void BuyButtonPressed() {
		AudioController.PlaySelectSFX();
		GameState currentGameState = Singleton<DataController>.Instance.CurrentGameState;

		if (this.currentShopArea == SHOP_AREA.ARTIFACTS) {
			// Recomputed from the activated count at press time with the same call SetBuyButtonUI
			// uses.
			int cost = SBUtils.NextArtifactActivationCost(currentGameState.ArtifactItems.FindAll(
				i => i.ArtifactState == ARTIFACT_STATE.ACTIVATED
			).Count);

			// Needs enough Slurpies and a recorded artifact. The state entry is found by
			// ArtifactType and must still be UNLOCKED, so a second press after activation does
			// nothing.
			if (currentGameState.DerpySlurps >= cost && this.selectedArtifact != null) {
				ArtifactItem artifactItem = currentGameState.ArtifactItems.Find(i => i.ArtifactType == this.selectedArtifact.ArtifactType);
				if (artifactItem != null && artifactItem.ArtifactState == ARTIFACT_STATE.UNLOCKED) {
					artifactItem.ArtifactState = ARTIFACT_STATE.ACTIVATED;
					Singleton<NotificationController>.Instance.SpawnNotification(new Notification(this.selectedArtifact.ArtifactName + " Activated!", String.Empty, SFX_TYPE.NONE, true));
					// Slurpies are deducted only after the state has changed to ACTIVATED.
					currentGameState.UpdateSlurpies(-cost, true, false);
					string eventName = "ARTIFACT_ACTIVATED";
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("Artifact", this.selectedArtifact.ArtifactName);
					dictionary.Add("Cost", "" + cost);

					AnalyticsHelper.LogEvent(eventName, dictionary);
					BuyButton.gameObject.SetActive(false);

					// Re-initialises only the matching cell so it shows its new state, stopping at
					// the first match.
					ShopItem[] componentsInChildren = ShopItemsGrid.GetComponentsInChildren<ShopItem>();
					foreach (ShopItem item in componentsInChildren) {
						if (item.ArtifactData == this.selectedArtifact) {
							item.InitWithArtifactData(this.selectedArtifact, this);
							break;
						}
					}

					// Shows the reset button now that at least one artifact is ACTIVATED.
					SetArtifactsResetButton();

					// Dinner Bell switches its feature on and stores 1 under its player pref; Cup
					// of Gainz resets the current map.
					if (this.selectedArtifact.ArtifactType == ARTIFACT_TYPE.DINNER_BELL) {
						WarfareScreenController.Instance.DinnerBellEnabled = true;
						currentGameState.SetIntPlayerPref("USER_PREF_DINNER_BELL_ENABLED", 1);
						WarfareScreenController.Instance.UpdateDinnerBellUI();
					} else if (this.selectedArtifact.ArtifactType == ARTIFACT_TYPE.CUP_OF_GAINZ) {
						WarfareScreenController.Instance.ResetCurrentMap();
					}
					Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.ARTIFACT_ACTIVATED);
					// Raid state is refreshed after every successful activation.
					WarfareScreenController.Instance.UpdateRaidsState();
				}
			}
		} else {
			// Slurpy-priced items. purchased stays false if funds are short or the IAPID matches
			// none of the branches, and then nothing is charged or logged.
			if (itemToBePurchased.ShopItemType == SHOP_ITEM_TYPE.NONE || itemToBePurchased.ShopItemType == SHOP_ITEM_TYPE.POTIONS) {
				bool purchased = false;

				if (currentGameState.DerpySlurps >= itemToBePurchased.ItemCost) {
					if (itemToBePurchased.IAPID == Constants.VITA_IAP) {
						Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.VITA_UNLOCKED);
						currentGameState.VitaUnlockLevel++;

						// With the Angel power unlocked, Angel is switched off and then back to
						// its previous mode, so it is applied again after the level rises.
						if (currentGameState.UnlockedPowers.Contains(POWER_TYPE.ANGEL)) {
							int currentAngel = Singleton<PowersController>.Instance.AngelMode;
							Singleton<PowersController>.Instance.EnableAngel(ANGEL_MODE.OFF, false);
							Singleton<PowersController>.Instance.EnableAngel(currentAngel, false);
						}

						purchased = true;
					} else if (itemToBePurchased.IAPID == Constants.TUNDA_IAP) {
						Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.TUNDA_UNLOCKED);
						currentGameState.TundaUnlockLevel++;
						purchased = true;

						// The auto-action time is refreshed right after Tunda's level rises.
						WarfareScreenController.Instance.UpdateGeneralAutoActionTime();
					} else if (itemToBePurchased.IAPID == Constants.LOKO_IAP) {
						Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.LOKO_UNLOCKED);
						currentGameState.LokoUnlockLevel++;

						// Reaper is likewise disabled and re-enabled when its power is unlocked.
						if (currentGameState.UnlockedPowers.Contains(POWER_TYPE.REAPER)) {
							Singleton<PowersController>.Instance.EnableReaper(false, false);
							Singleton<PowersController>.Instance.EnableReaper(true, false);
						}

						purchased = true;
					} else if (itemToBePurchased.IAPID == Constants.FORTUA_IAP) {
						currentGameState.FortuaUnlockLevel++;
						purchased = true;

						Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.FORTUA_UNLOCKED);
					} else if (itemToBePurchased.IAPID == Constants.ENERGY_POTION_IAP) {
						purchased = true;

						Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + itemToBePurchased.Quantity, "potion energy", Constants.YELLOW_TINT, BuyButton.transform, 0, 120, true);
						currentGameState.UpdatePotionCount((int)itemToBePurchased.Quantity, Constants.ENERGY_POTION_IAP, true);
					} else if (itemToBePurchased.IAPID == Constants.BREEDING_POTION_IAP) {
						purchased = true;

						Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + itemToBePurchased.Quantity, "potion breeding", Constants.YELLOW_TINT, BuyButton.transform, 0, 120, true);
						currentGameState.UpdatePotionCount((int)itemToBePurchased.Quantity, Constants.BREEDING_POTION_IAP, true);
					} else if (itemToBePurchased.IAPID == Constants.HOTMINUTE_POTION_IAP) {
						purchased = true;

						Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + itemToBePurchased.Quantity, "potion hot minute", Constants.YELLOW_TINT, BuyButton.transform, 0, 120, true);
						currentGameState.UpdatePotionCount((int)itemToBePurchased.Quantity, Constants.HOTMINUTE_POTION_IAP, true);
					} else if (itemToBePurchased.IAPID == Constants.FARSIGHT_POTION_IAP) {
						purchased = true;

						Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + itemToBePurchased.Quantity, "potion farsight", Constants.YELLOW_TINT, BuyButton.transform, 0, 120, true);
						currentGameState.UpdatePotionCount((int)itemToBePurchased.Quantity, Constants.FARSIGHT_POTION_IAP, true);
					} else if (itemToBePurchased.IAPID == Constants.TIMEWARP_POTION_IAP) {
						purchased = true;

						Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + itemToBePurchased.Quantity, "potion timewarp", Constants.YELLOW_TINT, BuyButton.transform, 0, 120, true);
						currentGameState.UpdatePotionCount((int)itemToBePurchased.Quantity, Constants.TIMEWARP_POTION_IAP, true);
					}
				}

				if (purchased) {
					// The charge happens once here after a successful branch. It uses ItemCost as
					// set by the last ItemSelected call, such as 15 for a level-2 upgrade.
					currentGameState.UpdateSlurpies(-itemToBePurchased.ItemCost, true, false);

					string eventName = "SHOP_ITEM_PURCHASED";
					string itemName = itemToBePurchased.IAPID;
					// Upgrade events append the level after the increment, so a purchase made at
					// level 2 logs the IAPID followed by 3.
					if (itemToBePurchased.ShopItemType == SHOP_ITEM_TYPE.NONE) {
						switch (itemName) {
							case Constants.VITA_IAP:
								itemName += currentGameState.VitaUnlockLevel;
								break;
							case Constants.LOKO_IAP:
								itemName += currentGameState.LokoUnlockLevel;
								break;
							case Constants.TUNDA_IAP:
								itemName += currentGameState.TundaUnlockLevel;
								break;
							case Constants.FORTUA_IAP:
								itemName += currentGameState.FortuaUnlockLevel;
								break;
						}
					}

					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("Item", itemName);
					AnalyticsHelper.LogEvent(eventName, dictionary);

					if (itemToBePurchased.ShopItemType == SHOP_ITEM_TYPE.NONE) {
						// Upgrades are re-selected from GameData so that ItemCost, the description
						// and the cap check reflect the new level.
						this.ItemSelected(Singleton<DataController>.Instance.GameData.ShopItems.Find((ShopItemData i) => i.IAPID == itemToBePurchased.IAPID));
					}
				}
			} else {
				// Store purchase: Close and Buy stay disabled until ItemPurchased runs, and
				// IAPController handles the transaction.
				CloseButton.isEnabled = false;
				BuyButton.isEnabled = false;

				string eventName = "SHOP_ITEM_PURCHASE_ATTEMPT";
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("Item", itemToBePurchased.IAPID);

				AnalyticsHelper.LogEvent(eventName, dictionary);
				Singleton<IAPController>.Instance.PurchaseItem(this.itemToBePurchased);
			}
		}
	}

	/// <summary>
	/// UIButton.current identifies the button that sent the click. A click on the already active
	/// area, or from any other button, rebuilds nothing.
	/// </summary>
	public void ShopAreaButtonPressed() {
		AudioController.PlaySelectSFX();
		SHOP_AREA shopAreaBeforeChange = this.currentShopArea;

		if (UIButton.current == GodsButton) {
			this.currentShopArea = SHOP_AREA.GODS;
		} else if (UIButton.current == SlurpiesButton) {
			this.currentShopArea = SHOP_AREA.SLURPIES;
		} else if (UIButton.current == PotionsButton) {
			this.currentShopArea = SHOP_AREA.POTIONS;
		} else if (UIButton.current == ArtifactsButton) {
			this.currentShopArea = SHOP_AREA.ARTIFACTS;
		} else if (UIButton.current == SpecialOffersButton) {
			this.currentShopArea = SHOP_AREA.SPECIAL_OFFERS;
		}

		if (this.currentShopArea != shopAreaBeforeChange) {
			ResetAreaDetails();
		}
	}

	/// <summary>
	/// Passes ArtifactResetConfirmed as the popup's action with an OK label, and shows the refund
	/// amount in the text.
	/// </summary>
	public void ArtifactsResetButtonPressed() {
		Singleton<NotificationController>.Instance.SpawnPopup(new Popup("[FFE900]Deactivate?", "You can deactivate all of your Artifacts to regain [00FF00]" + SBUtils.ArtifactSlurpyResetRefund() + "[-] Slurpies (half of the activation cost).", ArtifactResetConfirmed, "OK"));
	}

	private void ArtifactResetConfirmed() {
		// The refund is read before any artifact is changed, then every ACTIVATED artifact is set
		// back to UNLOCKED.
		int slurpyRefund = SBUtils.ArtifactSlurpyResetRefund();
		g.UpdateSlurpies(slurpyRefund, true, true);

		foreach (ArtifactItem item in g.ArtifactItems) {
			if (item.ArtifactState == ARTIFACT_STATE.ACTIVATED) {
				item.ArtifactState = ARTIFACT_STATE.UNLOCKED;

				// Cup of Gainz resets the map and Dinner Bell refreshes its UI as each is
				// deactivated.
				if (item.ArtifactType == ARTIFACT_TYPE.CUP_OF_GAINZ) {
					WarfareScreenController.Instance.ResetCurrentMap();
				} else if (item.ArtifactType == ARTIFACT_TYPE.DINNER_BELL) {
					WarfareScreenController.Instance.UpdateDinnerBellUI();
				} 
			}
		}

		// The time warp pause and the Dinner Bell flag are cleared on every reset, even if those
		// artifacts were not active.
		Singleton<PowersController>.Instance.TimeWarpPaused = false;
		WarfareScreenController.Instance.DinnerBellEnabled = false;
		WarfareScreenController.Instance.UpdateRaidsState();
		// With no ACTIVATED artifacts left, this hides the reset button; the grid rebuild then
		// shows the new states.
		SetArtifactsResetButton();
		ResetPurchasableItems();
	}

	/// <summary>
	/// Re-enables the buttons disabled at the store purchase step. Special offers are rebuilt so
	/// that the list is fetched again from IAPController.
	/// </summary>
	public void ItemPurchased() {
		this.BuyButton.isEnabled = true;
		this.CloseButton.isEnabled = true;
		if (itemToBePurchased.ShopItemType == SHOP_ITEM_TYPE.SPECIAL_OFFER) {
			this.ResetPurchasableItems();
		}
	}


}
