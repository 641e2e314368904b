using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Unity IAP listener that also holds the pending-purchase state used by the Kongregate path. A
/// purchase runs SetStartPurchasingItem, then either IAPPurchased or ResetPurchasingState.
/// ItemBeingPurchased must be set whenever IAPPurchased runs.
/// </summary>
public class IAPController : Singleton<IAPController>, IStoreListener
{
	// blackout panel that prevents input while we wait for a purchase to complete
	public BlackoutPanelController BlackoutPanelController;

	// flag indicating we've started the process of buying an item (so we know we need to react when the process completes or is abandoned)
	public bool PurchasingItem = false;

	public ShopPanelController SlurpyShopPrefab;

	// the item we just started buying
	public ShopItemData ItemBeingPurchased;

	/// <summary>
	/// Static so the store connection outlives this instance; Start skips initialisation once it is
	/// set.
	/// </summary>
	private static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	void Start()
	{
		if (m_StoreController == null) {
			InitPurchaseAPI();
		}
	}

	public void OpenSlurpyShop()
	{
		// The shop cannot open while a tutorial dialog sequence is running.
		if (Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.NONE) {
			Singleton<NotificationController>.Instance.SpawnTryAgainLaterNotification();
			return;
		}
		SlurpyShopPrefab.GetPooledInstance<ShopPanelController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
	}

	/// <summary>
	/// SLURPIES gifts skip IAPPurchased, so they add no PurchaseItems record. SPECIAL_OFFER gifts
	/// go through it with gift=true, which records the item, applies its contents and clears
	/// ItemBeingPurchased.
	/// </summary>
	public void GrantItemForFree(ShopItemData item)
	{
		if (item.ShopItemType == SHOP_ITEM_TYPE.SLURPIES) {
			g.UpdateSlurpies((int)item.Quantity, true, false);
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification(item.Quantity + " Slurpies Gifted!", "slurpy", SFX_TYPE.NONE));
		} else if (item.ShopItemType == SHOP_ITEM_TYPE.SPECIAL_OFFER) {
			ItemBeingPurchased = item;
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification(item.ItemName + " Gifted!", "special offer", SFX_TYPE.NONE));
			IAPPurchased(true);
		} else {
			// Other types return here, before the SHOP_ITEM_GRANTED event.
			Debug.Log("inventory item consumption not implemented "+item.IAPID);
			return;
		}

		AnalyticsHelper.LogEvent("SHOP_ITEM_GRANTED", new Dictionary<string, object>{
			{"Item", item.IAPID}
		});
	}

	/// <summary>
	/// PurchasingItem is true only for a purchase started by SetStartPurchasingItem. Gifts,
	/// restores and store deliveries with nothing pending arrive with it false.
	/// </summary>
	public void IAPPurchased(bool gift=false)
	{
		// Logged only when no purchase was started here.
		if (!PurchasingItem) {
			AnalyticsHelper.LogEvent("SHOP_ITEM_PURCHASED", new Dictionary<string, object>{
				{"Item", ItemBeingPurchased.IAPID}
			});
		}

		// find the purchasedItem in our current gameData
		PurchaseItem purchasedItem = g.PurchaseItems.Find(i => i.IAPID == ItemBeingPurchased.IAPID);

		if (ItemBeingPurchased.ShopItemType == SHOP_ITEM_TYPE.SLURPIES) {
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Purchased "+ItemBeingPurchased.Quantity+" Slurpies!", "slurpy", SFX_TYPE.MAGICAL));

			g.UpdateSlurpies((int)ItemBeingPurchased.Quantity, true, false);

			// spawn green +quantity FloatingLabel to indicate they bought it if they have the shop window open when they buy it!
			ShopPanelController spc = Object.FindObjectOfType<ShopPanelController>();
			if (spc != null) {
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + ItemBeingPurchased.Quantity, "slurpy", Constants.PURPLE_TINT, spc.BuyButton.transform, 0, 120);
			}

		} else if (ItemBeingPurchased.ShopItemType == SHOP_ITEM_TYPE.SPECIAL_OFFER) {
				if (!PurchasingItem) {
				// Only for deliveries nothing started here. A single-use offer already recorded
				// returns before the count, the reset and the save, so ItemBeingPurchased stays
				// set.
				if (purchasedItem != null && ItemBeingPurchased.SingleUse) {
					// player already has this special offer so we should have stopped them from purchasing so this is a bug
					Debug.Log("Player already has item '"+ItemBeingPurchased.ItemName+"'applied to their game save, don't double count it.");
					return;
				} else {
					// GrantItemForFree shows its own "Gifted" notification.
					if (!gift) {
						Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Restored " + ItemBeingPurchased.ItemName + "!", "special offer", SFX_TYPE.MAGICAL));
					}
				}
			} else {
				Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Purchased " + ItemBeingPurchased.ItemName + "!", "special offer", SFX_TYPE.MAGICAL));
			}

			// Only these IDs grant contents; any other special offer gets just the notification
			// and the purchase count. godlygifts only hides the video ad button for the session.
			switch ((string)ItemBeingPurchased.IAPID) {
				case "com.norlafen.slurpyderpy.godlygifts":
					if (Singleton<GlobalUIController>.Instance.VideoAdButton.activeInHierarchy) {
						// if they just bought this and it's in the session they shouldn't be able to do it again for the rest of the session
						Singleton<GlobalUIController>.Instance.VideoAdButton.SetActive(false);
					}
					break;
				case "com.norlafen.slurpyderpy.welcomepack":
					g.UpdateSlurpies(200, true, true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.breedingpotions", true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.energypotions", true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.farsightpotions", true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.hotminutepotions", true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.timewarppotions", true);
					break;
				case "com.norlafen.slurpyderpy.superevolverpack":
					g.UpdateSlurpies(100, true, true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.breedingpotions", true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.energypotions", true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.farsightpotions", true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.hotminutepotions", true);
					g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.timewarppotions", true);
					g.EarnedMutationPoints += 10;
					Singleton<NotificationController>.Instance.SpawnNotification(new Notification("+10 Mutation Points!", "ColorBubbles", SFX_TYPE.MAGICAL));
					break;
				case "com.norlafen.slurpyderpy.worldconquerorpack":
					g.UpdateSlurpies(200, true, true);
					g.UpdatePotionCount(10, "com.norlafen.slurpyderpy.breedingpotions", true);
					g.UpdatePotionCount(10, "com.norlafen.slurpyderpy.energypotions", true);
					g.UpdatePotionCount(10, "com.norlafen.slurpyderpy.farsightpotions", true);
					g.UpdatePotionCount(10, "com.norlafen.slurpyderpy.hotminutepotions", true);
					g.UpdatePotionCount(10, "com.norlafen.slurpyderpy.timewarppotions", true);
					g.EarnedRADPoints += 1;
					Singleton<NotificationController>.Instance.SpawnNotification(new Notification("+1 RAD Points!", "RAD Point", SFX_TYPE.MAGICAL));
					break;
			}
		}

		// A new record starts at 0 and the increment below makes it 1. AvailableShopItemsForArea
		// hides single-use items that have any record, and compares the worldconquerorpack count
		// with the current world.
		if (purchasedItem == null) {
			// first time purchase
			purchasedItem = new PurchaseItem(ItemBeingPurchased.IAPID, 0);
			// store a local copy of this item in our game data
			g.PurchaseItems.Add(purchasedItem);
		}

		// increment purchase count 
		purchasedItem.PurchaseCount++;

		// re-check if we should show the speical offer nag
		if (ItemBeingPurchased.ShopItemType == SHOP_ITEM_TYPE.SPECIAL_OFFER) {
			Singleton<GlobalUIController>.Instance.UpdateSpecialOfferNag();
		}

		// Clears ItemBeingPurchased, so nothing after this may read it. It also refreshes an open
		// shop after the new record exists.
		ResetPurchasingState();

		// we should add this item, save and sync so it doesn't get lost
		Singleton<DataController>.Instance.SaveGame();
		// Saved locally first, then synced.
		Singleton<DataController>.Instance.CloudSyncGame();
	}

	/// <summary>
	/// Blocks input until ResetPurchasingState runs; every outcome path must call it or the
	/// blackout stays up.
	/// </summary>
	public void SetStartPurchasingItem(ShopItemData item)
	{
		PurchasingItem = true;
		// analytics might want to know the last item we tried to buy
		ItemBeingPurchased = item;
		this.BlackoutPanelController.ToggleBlackout(true);
	}

	public void ResetPurchasingState()
	{
		PurchasingItem = false;
		// clear the item we were purchasing
		ItemBeingPurchased = null;

		if (this.BlackoutPanelController.gameObject.activeInHierarchy) {
			this.BlackoutPanelController.ToggleBlackout(false);
		}

		// Null when no shop panel is open.
		var shopPanelController = Object.FindObjectOfType<ShopPanelController>();
		if(shopPanelController != null) {
			shopPanelController.ItemPurchased();	
		}
	}

	// returns a list of items that are available in the shop, including separating special offers
	public List<ShopItemData> AvailableShopItemsForArea(SHOP_AREA shopArea)
	{
		List<ShopItemData> shopItems;
		switch (shopArea) {
			case SHOP_AREA.GODS:
				shopItems = Singleton<DataController>.Instance.GameData.ShopItems.FindAll(i => i.ShopItemType == SHOP_ITEM_TYPE.GOD);
				break;
			case SHOP_AREA.SLURPIES:
				shopItems = Singleton<DataController>.Instance.GameData.ShopItems.FindAll(i => i.ShopItemType == SHOP_ITEM_TYPE.SLURPIES);
				break;
			case SHOP_AREA.SPECIAL_OFFERS:
				shopItems = Singleton<DataController>.Instance.GameData.ShopItems.FindAll(i => i.ShopItemType == SHOP_ITEM_TYPE.SPECIAL_OFFER);

				// World 1 gives 0, so the pack is always hidden there. On world 3 (value 2) it
				// shows only while it has been bought 0 or 1 times, i.e. at most once per world
				// after the first.
				int currentWorldID = g.CurrentWorldID - 1;
				PurchaseItem purchasedItemStat = g.PurchaseItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.worldconquerorpack");
				// Find returns null when the item is not in the list, and List.Remove(null) then
				// returns false without throwing.
				if (currentWorldID == 0 || (purchasedItemStat != null && currentWorldID <= purchasedItemStat.PurchaseCount)) {
					// player is still on the same world they bought the item at, don't show until they beat that world
					shopItems.Remove(shopItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.worldconquerorpack"));
				}

				if (g.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS).StatValue == 0) {
					// player isn't far enough to need the super evolver pack, don't show it to them yet
					shopItems.Remove(shopItems.Find(i => i.IAPID == "com.norlafen.slurpyderpy.superevolverpack"));
				}

				break;
			case SHOP_AREA.POTIONS:
				shopItems = Singleton<DataController>.Instance.GameData.ShopItems.FindAll(i => i.ShopItemType == SHOP_ITEM_TYPE.POTIONS);
				break;
			default:
				// Unknown areas give an empty list, so the shop shows nothing instead of failing.
				shopItems = new List<ShopItemData>();
				Debug.LogError("unmapped shop area for items");
				break;
		}

		// remove any single use items that are already at purchase count 1
		for (int reverseIndex = shopItems.Count - 1; reverseIndex >= 0; reverseIndex--) {
			// Walking from the end keeps the indices still to visit valid after a removal. Any
			// record hides a single-use item whatever its count, including records made by gifts.
			var item = shopItems[reverseIndex];
			if (item.SingleUse) {
				PurchaseItem purchasedItemStat = g.PurchaseItems.Find(p => p.IAPID == item.IAPID);
				if (purchasedItemStat != null) {
					// purchase count 1, shouldn't be able to purchase again
					shopItems.Remove(item);
				}
			}
		}

		return shopItems;
	}

	// code based on example: https://docs.unity3d.com/Manual/UnityIAPSettingUp.html
	public void InitPurchaseAPI()
	{
		// If we have already connected to Purchasing ...
		if (IsInitialized()) {
			// ... we are done here.
			return;
		}

		// create our purchase products
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		// Only SLURPIES and SPECIAL_OFFER items become store products. Buying any other type
		// through BuyProductID finds no product and resets. This reads GameData, so the game data
		// must be loaded first.
		foreach (var item in Singleton<DataController>.Instance.GameData.ShopItems) {
			if (item.ShopItemType == SHOP_ITEM_TYPE.SLURPIES || item.ShopItemType == SHOP_ITEM_TYPE.SPECIAL_OFFER) {
				// NonConsumable products are the ones stores restore, matching the single-use
				// rule.
				if (item.SingleUse) {
					builder.AddProduct(item.IAPID, ProductType.NonConsumable);
				} else {
					builder.AddProduct(item.IAPID, ProductType.Consumable);
				}
			}
		}

		// Asynchronous: OnInitialized or OnInitializeFailed follows. Until then IsInitialized is
		// false and purchases fail.
		UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void PurchaseItem(ShopItemData item)
	{
		// Must come before BuyProductID, whose synchronous failures call ResetPurchasingState to
		// drop the blackout.
		SetStartPurchasingItem(item);
		BuyProductID(item.IAPID);
	}

	void BuyProductID(string productId)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized()) {
			// ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
			Product product = m_StoreController.products.WithID(productId);

			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase) {
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
				m_StoreController.InitiatePurchase(product);
			} else {
				// ... report the product look-up failure situation  
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				ResetPurchasingState();
			}
		} else {
			// ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initialization.
			Debug.Log("BuyProductID FAIL. Not initialized.");
			Singleton<NotificationController>.Instance.SpawnPopup(new Popup("Purchase Error", "Purchases not initialized. Check your internet connection and restart the app.", null, "Ok"));
			ResetPurchasingState();
		}
	}

	// IStoreListener required methods
	/// <summary>
	/// Called when Unity IAP is ready to make purchases.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");
		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;
	}

	/// <summary>
	/// Called when Unity IAP fails to initialize.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// No retry is made here; later purchases show the not-initialised popup.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	/// <summary>
	/// Called when a purchase completes.
	/// May be called at any time after OnInitialized().
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		// A product has been purchased. Add the corresponding content.

		ShopItemData itemData = Singleton<DataController>.Instance.GameData.ShopItems.Find(i => i.IAPID == args.purchasedProduct.definition.id);

		// Complete is returned in both branches, so the store does not deliver this purchase
		// again, even for an unrecognised product.
		if (itemData != null) {
			// The item is taken from the delivered product ID, not the pending one, so restores
			// and deliveries arriving after a restart grant the right item.
			ItemBeingPurchased = itemData;
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			IAPPurchased();
		} else {
			Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
			Singleton<NotificationController>.Instance.SpawnPopup(new Popup("Purchase Error", "Something went wrong with purchasing "+args.purchasedProduct.definition.id+", please let the developer know!", null, "Ok"));
			ResetPurchasingState();
		}

		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Is useful when saving purchased products to the cloud, and when that save is delayed.
		return PurchaseProcessingResult.Complete;
	}

	/// <summary>
	/// Called when a purchase fails.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		Singleton<NotificationController>.Instance.SpawnPopup(new Popup("Purchase Failure", "Reason: "+failureReason, null, "Ok"));
		ResetPurchasingState();
	}

	// Restore purchases previously made by this customer. Some platforms automatically restore purchases.
	// Apple currently requires explicit purchase restoration for IAP.
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized()) {
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
		    Application.platform == RuntimePlatform.OSXPlayer) {
			// ... begin restoring purchases
			Debug.Log("RestorePurchases started ...");

			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result +". If no further messages, no purchases available to restore.");
			});
		} else {
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	public string LocalPriceStringForIAPID(string IAPID)
	{
		// Returns "???" before initialisation or for an ID the store does not know.
		Product p = m_StoreController != null ? m_StoreController.products.WithID (IAPID) : null;
		if (p == null) {
			return "???";
		}
		return p.metadata.localizedPriceString;
	}
}
