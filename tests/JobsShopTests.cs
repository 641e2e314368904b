// Jobs of the shop, purchases, ads, spawns and achievements, run from the main scene as the host loads it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class JobsShopTests
{
	/// <summary>
	/// Product ids used to pick tiles and to match purchase records and log lines; FORTUA reuses
	/// the game's constant, so the god tile and its analytics entry carry the same id.
	/// </summary>
	const string FORTUA = Constants.FORTUA_IAP, SLURPIES1 = "com.norlafen.slurpyderpy.slurpies1", WELCOME = "com.norlafen.slurpyderpy.welcomepack";

	/// <summary>
	/// Each access goes through GameScene.G, so it follows whatever state the scene holds at that
	/// moment, including after a restart or reset.
	/// </summary>
	static GameState G { get { return GameScene.G; } }

	// The store keeps its controller in statics of IAPController, which a run of the game starts without;
	// the tests share one process, so each new run clears them before it starts.
	static void ClearStore()
	{
		// Both fields are private statics, so reflection sets them to null; if either name changes
		// in IAPController, GetField returns null and SetValue throws, failing every test that
		// calls this.
		foreach (string f in new[] { "m_StoreController", "m_StoreExtensionProvider" })
			typeof(IAPController).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>
	/// Finishing one dialog can leave another queued, so this keeps finishing until the sequence
	/// reads NONE.
	/// </summary>
	static void Calm()
	{
		while (TutorialController.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.NONE) GameScene.FinishDialog();
	}

	/// <summary>A new player past the intro who has earned some slurpies (and read the first-slurpy dialog).</summary>
	static void Play(int slurpies = 100)
	{
		ClearStore();
		GameScene.Start();
		GameScene.PlayIntro();
		Calm();
		// Earning a first slurpy raises the FIRST_SLURPY_EARNED dialog; waiting for it and
		// finishing it here keeps it from opening later over a shop a test has opened.
		G.UpdateSlurpies(1, true, false);
		GameScene.Until(() => TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.FIRST_SLURPY_EARNED, 5f);
		Calm();
		// The balance is set after the dialog, so the one slurpy earned above does not count:
		// Play(100) leaves exactly 100.
		G.DerpySlurps = slurpies;
	}

	/// <summary>
	/// Returns the label's current text, from whichever notification set it last.
	/// </summary>
	static string Toast() { return NotificationController.Instance.notificationPanelController.NotificationLabel.text; }
	/// <summary>
	/// Null when no popup is open, which tests use to show that none appeared.
	/// </summary>
	static PopupController Popup() { return UnityEngine.Object.FindObjectOfType<PopupController>(); }
	/// <summary>
	/// Matches by prefix, so log lines with reasons or values after the checked text still count.
	/// </summary>
	static bool Logged(string line) { return Engine.Log.Any(l => l.StartsWith(line)); }

	/// <summary>Opens the shop (the slurpies button) if it isn't open, and presses an area's button.</summary>
	static ShopPanelController Shop(Func<ShopPanelController, UIButton> area = null)
	{
		// Dialogs are finished first because OpenSlurpyShop refuses while one runs, showing "Try
		// again later!" instead (see J90).
		Calm();
		ShopPanelController shop = UnityEngine.Object.FindObjectOfType<ShopPanelController>();
		// An open panel is reused, so switching areas does not reopen the shop; a new one needs
		// half a second of steps to appear.
		if (shop == null) {
			IAPController.Instance.OpenSlurpyShop();
			GameScene.Step(0.5f);
			shop = UnityEngine.Object.FindObjectOfType<ShopPanelController>();
		}
		// ShopAreaButtonPressed takes its area from UIButton.current, so the static is set only
		// for the call and reset to null afterwards, keeping a later handler from seeing this
		// button.
		if (area != null) {
			UIButton.current = area(shop);  // as the area button's click delivers it
			shop.ShopAreaButtonPressed();
			UIButton.current = null;
		}
		return shop;
	}

	/// <summary>
	/// Tiles come in hierarchy order, which the label-order assertions depend on.
	/// </summary>
	static ShopItem[] Tiles(ShopPanelController shop) { return shop.ShopItemsGrid.GetComponentsInChildren<ShopItem>(); }

	/// <summary>
	/// Single throws when no tile or more than one carries the id, so a missing or duplicated item
	/// fails at selection; the cast gives a plain string for the comparison.
	/// </summary>
	static void Select(ShopPanelController shop, string iapid) { Tiles(shop).Single(t => (string)t.ShopItemData.IAPID == iapid).ShopItemButtonPressed(); }
	static void Select(ShopPanelController shop, ARTIFACT_TYPE type) { Tiles(shop).Single(t => t.ArtifactData.ArtifactType == type).ShopItemButtonPressed(); }
	/// <summary>
	/// Reads the artifact from the game state rather than from a tile, so tests can change its
	/// state before the shop draws it.
	/// </summary>
	static ArtifactItem Artifact(ARTIFACT_TYPE type) { return G.ArtifactItems.Single(a => a.ArtifactType == type); }

	// ---- the shop and its areas

	[Fact]
	public void J90_OpenTheSlurpyShop()
	{
		ClearStore();
		GameScene.Start();
		GameScene.PlayIntro();
		Calm();
		// Before any slurpy is earned the slurpies button stays hidden; it shows only after the
		// first-slurpy dialog is finished.
		Assert.False(GlobalUIController.Instance.SlurpiesButton.activeSelf);
		G.UpdateSlurpies(10, true, false);
		// Waits up to five seconds of game time for any dialog, then checks that it is the
		// first-slurpy one.
		GameScene.Until(() => TutorialController.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.NONE, 5f);
		Assert.Equal(DIALOG_SEQUENCE.FIRST_SLURPY_EARNED, TutorialController.Instance.CurrentDialogSequence);
		// Refused while a dialog runs.
		IAPController.Instance.OpenSlurpyShop();
		GameScene.Step(0.2f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<ShopPanelController>());
		Assert.Equal("Try again later!", Toast());

		Calm();
		Assert.True(GlobalUIController.Instance.SlurpiesButton.activeSelf);
		ShopPanelController shop = Shop();
		// The shop opens on the gods area with nothing selected, so the buy button stays hidden.
		Assert.Equal("God Upgrades!", shop.PanelTitle.text);
		Assert.Equal(new[] { "Vita", "Loko", "Tunda", "Fortua" }, Tiles(shop).Select(t => t.ItemLabel.text));
		Assert.False(shop.BuyButton.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J91_BrowseShopAreasAndSelectItems()
	{
		// Play leaves 100 slurpies, enough for every slurpy-priced item checked here.
		Play();
		ShopPanelController shop = Shop(s => s.SlurpiesButton);
		Assert.Equal("Slurpies!", shop.PanelTitle.text);
		// Six slurpy packs in order; only the last is checked for a banner.
		Assert.Equal(new[] { "x10", "x55", "x120", "x260", "x750", "x2000" }, Tiles(shop).Select(t => t.ItemLabel.text));
		Assert.Equal("+100% Free!", Tiles(shop).Last().BannerLabel.text);
		Select(shop, SLURPIES1);
		Assert.Equal("A cup of Slurpies.", shop.DescriptionLabel.text);
		Assert.Equal("N/A", shop.ItemCostLabel.text);  // the store's price string; the stand-in knows no price

		shop = Shop(s => s.PotionsButton);
		Assert.Equal(5, Tiles(shop).Length);
		Select(shop, Constants.ENERGY_POTION_IAP);
		Assert.Equal("[00FF00]Wall Bouncer[-] potions. Faster Energy regeneration for a while.", shop.DescriptionLabel.text);
		// Potions are priced in slurpies, so the cost is a plain number rather than a store price
		// string.
		Assert.Equal("10", shop.ItemCostLabel.text);

		// Special offers: World Conqueror is hidden in the first world, Super Evolver until an evolution.
		shop = Shop(s => s.SpecialOffersButton);
		Assert.Equal(new[] { "Welcome Pack", "Godly Gifts" }, Tiles(shop).Select(t => t.ItemLabel.text));
		// One evolution is what reveals Super Evolver; the special-offers list is redrawn only
		// when that area is pressed again below.
		G.SetPlayerStatToValue(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS, 1);
		shop = Shop(s => s.GodsButton);
		// A god still locked by research shows the hint and no buy button.
		Select(shop, Constants.VITA_IAP);
		Assert.StartsWith("Research the [00FF00]", shop.DescriptionLabel.text);
		Assert.False(shop.BuyButton.gameObject.activeSelf);
		shop = Shop(s => s.SpecialOffersButton);
		Assert.Equal(new[] { "Welcome Pack", "Super Evolver Pack", "Godly Gifts" }, Tiles(shop).Select(t => t.ItemLabel.text));

		shop = Shop(s => s.ArtifactsButton);
		// All twelve artifacts show as tiles even when not found; DINNER_BELL is still locked, so
		// it shows the unknown text and neither the buy nor the reset button.
		Assert.Equal(12, Tiles(shop).Length);
		Select(shop, ARTIFACT_TYPE.DINNER_BELL);
		Assert.Equal("Unknown Artifact. Keep clearing Maps for a chance to discover it.", shop.DescriptionLabel.text);
		Assert.False(shop.BuyButton.gameObject.activeSelf);
		Assert.False(shop.ArtifactsResetButton.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	// ---- slurpy purchases

	[Fact]
	public void J92_BuyAGodUpgradeWithSlurpies()
	{
		Play(100);
		ShopPanelController shop = Shop(s => s.GodsButton);
		// The first Fortua level costs 5: 100 - 5 = 95, and the analytics item is the id with the
		// new level 1 appended.
		Select(shop, FORTUA);
		Assert.Equal("5", shop.ItemCostLabel.text);
		shop.BuyButtonPressed();
		Assert.Equal(1, (int)G.FortuaUnlockLevel);
		Assert.Equal(95d, (double)G.DerpySlurps);
		Assert.Equal("95", GlobalUIController.Instance.SlurpyCountLabel.text);
		Assert.Contains("[Analytics] SHOP_ITEM_PURCHASED {Item=" + FORTUA + "1}", Engine.Log);
		// Half a second lets the FORTUA_UNLOCKED dialog start.
		GameScene.Step(0.5f);
		Assert.Equal(DIALOG_SEQUENCE.FORTUA_UNLOCKED, TutorialController.Instance.CurrentDialogSequence);

		// The dialog closed the shop; the next level costs more and shows the longer offline cap.
		shop = Shop(s => s.GodsButton);
		Select(shop, FORTUA);
		// Level 2 costs 10, so the price doubles between the first two levels.
		Assert.Equal("10", shop.ItemCostLabel.text);
		Assert.EndsWith("current: [00FF00]4 hours[-])", shop.DescriptionLabel.text);
		// At the cap of 9 the buy button hides.
		G.FortuaUnlockLevel = 9;
		Select(shop, FORTUA);
		Assert.False(shop.BuyButton.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J93_BuyPotionsWithSlurpies()
	{
		// The energy potion costs 10 (see J91): 15 - 10 = 5 left, and one purchase adds five
		// potions.
		Play(15);
		ShopPanelController shop = Shop(s => s.PotionsButton);
		Select(shop, Constants.ENERGY_POTION_IAP);
		shop.BuyButtonPressed();
		Assert.Equal(5, (int)G.PotionCountEnergy);
		Assert.Equal(5d, (double)G.DerpySlurps);
		// The toast and the potions menu button appear only after a step.
		GameScene.Step(0.5f);
		Assert.Equal("+5 Wall Bouncer Potions!", Toast());
		Assert.True(PotionsMenuController.Instance.PotionsMenuButton.gameObject.activeSelf);

		// Too few slurpies for the next: the price shows red, the button is off, and a press buys nothing.
		Select(shop, Constants.BREEDING_POTION_IAP);
		// With 5 slurpies left the breeding potion is out of reach; BuyButtonPressed is called on
		// the disabled button to show that the controller itself buys nothing.
		Assert.False(shop.BuyButton.isEnabled);
		Assert.Equal(Constants.RED_TINT, shop.ItemCostLabel.color);
		shop.BuyButtonPressed();
		Assert.Equal(0, (int)G.PotionCountBreeding);
		Assert.Equal(5d, (double)G.DerpySlurps);
		Assert.Empty(Engine.Exceptions);
	}

	// ---- real money (billing stand-in: unpaid unless the test approves one purchase)

	[Fact]
	public void J94_BuySlurpiesWithRealMoneyFailsUnpaid()
	{
		Play(5);
		ShopPanelController shop = Shop(s => s.SlurpiesButton);
		Select(shop, SLURPIES1);
		// A real-money press blacks out the screen and disables close and buy while the store
		// answers.
		shop.BuyButtonPressed();
		Assert.True(IAPController.Instance.BlackoutPanelController.gameObject.activeSelf);
		Assert.False(shop.CloseButton.isEnabled);
		Assert.False(shop.BuyButton.isEnabled);
		Assert.Contains("[Analytics] SHOP_ITEM_PURCHASE_ATTEMPT {Item=" + SLURPIES1 + "}", Engine.Log);

		// A second later the failure arrives: a popup with the reason, an unchanged balance, no
		// purchase record, and the controls back on.
		GameScene.Step(1f);
		Assert.Equal("Purchase Failure", Popup().PanelTitle.text);
		Assert.Equal("Reason: PurchasingUnavailable", Popup().MessageLabel.text);
		Assert.Equal(5d, (double)G.DerpySlurps);
		Assert.Empty(G.PurchaseItems);
		Assert.False(IAPController.Instance.BlackoutPanelController.gameObject.activeSelf);
		Assert.True(shop.CloseButton.isEnabled);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J94_AnApprovedPurchaseGrantsWhatTheCodeGives()
	{
		Play(5);
		ShopPanelController shop = Shop(s => s.SlurpiesButton);
		Select(shop, SLURPIES1);
		// Approval covers only the next purchase, so it is set just before the press.
		StandardPurchasingModule.ApproveNextPurchaseForTest();
		shop.BuyButtonPressed();
		GameScene.Step(1f);
		// 5 + 10 from the first pack = 15, recorded as one purchase of that id.
		Assert.Equal(15d, (double)G.DerpySlurps);
		Assert.Equal("Purchased 10 Slurpies!", Toast());
		Assert.Equal(1, (int)G.PurchaseItems.Single(p => p.IAPID == SLURPIES1).PurchaseCount);
		Assert.True(shop.CloseButton.isEnabled);
		Assert.Null(Popup());

		// A special offer: its pack, and it leaves the list as a single-use item.
		shop = Shop(s => s.SpecialOffersButton);
		Select(shop, WELCOME);
		StandardPurchasingModule.ApproveNextPurchaseForTest();
		shop.BuyButtonPressed();
		GameScene.Step(1f);
		// The welcome pack adds 200 slurpies (15 + 200 = 215) and five time-warp potions.
		Assert.Equal(215d, (double)G.DerpySlurps);
		Assert.Equal(5, (int)G.PotionCountTimeWarp);
		// Reads the same shop object; the special-offers list is redrawn after the purchase
		// without the area being pressed.
		Assert.DoesNotContain(Tiles(shop), t => t.ItemLabel.text == "Welcome Pack");
		// The next purchase is unpaid again.
		Select(shop, "com.norlafen.slurpyderpy.godlygifts");
		shop.BuyButtonPressed();
		GameScene.Step(1f);
		Assert.Equal("Purchase Failure", Popup().PanelTitle.text);
		// Find returns null when no record exists, so a failed purchase leaves no entry at all.
		Assert.Null(G.PurchaseItems.Find(p => p.IAPID == "com.norlafen.slurpyderpy.godlygifts"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J95_StoreStartsAndRestoresPurchases()
	{
		Play(5);
		// Play starts the store, which logs its success.
		Assert.True(Logged("OnInitialized: PASS"));
		// A desktop player has no store restore to ask for.
		IAPController.Instance.RestorePurchases();
		Assert.True(Logged("RestorePurchases FAIL. Not supported on this platform."));

		// A restore (as Google delivers one) arrives as a purchase the game did not start: granted once.
		Product pack = new Product(new ProductDefinition(WELCOME, ProductType.NonConsumable));
		// ProcessPurchase is called directly with a hand-built product, as the store would deliver
		// one.
		IAPController.Instance.ProcessPurchase(new PurchaseEventArgs(pack));
		GameScene.Step(0.5f);
		Assert.Equal("Restored Welcome Pack!", Toast());
		// 5 + 200 from the welcome pack = 205; the second delivery of the same non-consumable adds
		// nothing, and its count stays at 1.
		Assert.Equal(205d, (double)G.DerpySlurps);
		IAPController.Instance.ProcessPurchase(new PurchaseEventArgs(pack));
		Assert.Equal(205d, (double)G.DerpySlurps);
		Assert.Equal(1, (int)G.PurchaseItems.Single().PurchaseCount);
		// An id the game doesn't know.
		IAPController.Instance.ProcessPurchase(new PurchaseEventArgs(new Product(new ProductDefinition("x", ProductType.Consumable))));
		GameScene.Step(0.5f);
		Assert.Equal("Purchase Error", Popup().PanelTitle.text);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J95_AStoreThatDidNotStartRefusesPurchases()
	{
		Play(5);
		ClearStore();  // as after OnInitializeFailed
		ShopPanelController shop = Shop(s => s.SlurpiesButton);
		Select(shop, SLURPIES1);
		// With no store controller the price reads "???", where a started store with no price
		// gives "N/A".
		Assert.Equal("???", shop.ItemCostLabel.text);
		// The press stops at an error popup: the balance stays 5 and the close button is enabled.
		shop.BuyButtonPressed();
		GameScene.Step(1f);
		Assert.Equal("Purchase Error", Popup().PanelTitle.text);
		Assert.StartsWith("Purchases not initialized.", Popup().MessageLabel.text);
		Assert.Equal(5d, (double)G.DerpySlurps);
		Assert.True(shop.CloseButton.isEnabled);
		Assert.Empty(Engine.Exceptions);
	}

	// ---- artifacts

	[Fact]
	public void J96_ActivateAnArtifact()
	{
		Play(200);
		Artifact(ARTIFACT_TYPE.WORK_BOOTS).ArtifactState = ARTIFACT_STATE.UNLOCKED;  // found in battle loot
		Artifact(ARTIFACT_TYPE.DINNER_BELL).ArtifactState = ARTIFACT_STATE.UNLOCKED;
		ShopPanelController shop = Shop(s => s.ArtifactsButton);
		Select(shop, ARTIFACT_TYPE.WORK_BOOTS);
		Assert.Equal("[00FF00]Work Boots[-]: Better trades at the Trading Post.", shop.DescriptionLabel.text);
		// The first activation costs 50: 200 - 50 = 150.
		Assert.Equal("Activate:\n50", shop.ItemCostLabel.text);
		shop.BuyButtonPressed();
		Assert.Equal(ARTIFACT_STATE.ACTIVATED, Artifact(ARTIFACT_TYPE.WORK_BOOTS).ArtifactState);
		Assert.Equal(150d, (double)G.DerpySlurps);
		// The reset button appears once any artifact is active.
		Assert.True(shop.ArtifactsResetButton.gameObject.activeSelf);
		Assert.Contains("[Analytics] ARTIFACT_ACTIVATED {Artifact=Work Boots, Cost=50}", Engine.Log);
		GameScene.Step(0.5f);
		Assert.Equal(DIALOG_SEQUENCE.ARTIFACT_ACTIVATED, TutorialController.Instance.CurrentDialogSequence);

		// The second costs 100; the Dinner Bell turns on its draft.
		shop = Shop(s => s.ArtifactsButton);
		Select(shop, ARTIFACT_TYPE.DINNER_BELL);
		Assert.Equal("Activate:\n100", shop.ItemCostLabel.text);
		shop.BuyButtonPressed();
		// 150 - 100 = 50; the Dinner Bell also stores its player pref as 1, and the buy button
		// hides for an activated artifact.
		Assert.Equal(50d, (double)G.DerpySlurps);
		Assert.True(WarfareScreenController.Instance.DinnerBellEnabled);
		Assert.Equal(1, G.GetIntPlayerPref("USER_PREF_DINNER_BELL_ENABLED", 0));
		Assert.False(shop.BuyButton.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J97_DeactivateAllArtifactsForHalfTheRefund()
	{
		// Starting at 0 makes the balance after the reset equal to the refund.
		Play(0);
		// Activated by setting state, with nothing paid, yet the refund is worked from the
		// activation costs, 50 and 100.
		Artifact(ARTIFACT_TYPE.WORK_BOOTS).ArtifactState = ARTIFACT_STATE.ACTIVATED;
		Artifact(ARTIFACT_TYPE.DINNER_BELL).ArtifactState = ARTIFACT_STATE.ACTIVATED;
		// CUP_OF_GAINZ is only unlocked, so it adds nothing to the refund.
		Artifact(ARTIFACT_TYPE.CUP_OF_GAINZ).ArtifactState = ARTIFACT_STATE.UNLOCKED;
		WarfareScreenController.Instance.DinnerBellEnabled = true;
		// With the bell on, one raid is allowed.
		WarfareScreenController.Instance.UpdateRaidsState();
		Assert.Equal(1, WarfareScreenController.Instance.AllowedRaids);
		GameScene.FinishDialog(WarfareScreenController.Instance.RaidsButtonPressed);  // the second artifact's lesson opens the raids
		ShopPanelController shop = Shop(s => s.ArtifactsButton);
		Assert.True(shop.ArtifactsResetButton.gameObject.activeSelf);
		shop.ArtifactsResetButtonPressed();
		GameScene.Step(0.5f);
		Assert.Equal("[FFE900]Deactivate?", Popup().PanelTitle.text);
		Assert.Contains("regain [00FF00]75[-] Slurpies", Popup().MessageLabel.text);  // (50 + 100) / 2
		// Confirming pays 75, sets every listed artifact to UNLOCKED, turns the bell off and takes
		// the raid away.
		Popup().ConfirmButtonPressed();
		GameScene.Step(1f);
		Assert.Equal(75d, (double)G.DerpySlurps);
		Assert.All(new[] { ARTIFACT_TYPE.WORK_BOOTS, ARTIFACT_TYPE.DINNER_BELL, ARTIFACT_TYPE.CUP_OF_GAINZ }, t => Assert.Equal(ARTIFACT_STATE.UNLOCKED, Artifact(t).ArtifactState));
		Assert.False(WarfareScreenController.Instance.DinnerBellEnabled);
		Assert.Equal(0, WarfareScreenController.Instance.AllowedRaids);
		Assert.False(shop.ArtifactsResetButton.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	// ---- the video-ad gift (the ad service's callbacks arrive through the Kongregate layer)

	[Fact]
	public void J98_VideoAdRewardGift()
	{
		Play(0);
		GameObject adButton = GlobalUIController.Instance.VideoAdButton;
		Assert.False(adButton.activeSelf);
		// The availability callback alone shows the button; an empty payload is enough.
		KongregateAPIController.Instance.OnAdsAvailable("");
		Assert.True(adButton.activeSelf);

		// Pressing hides the button and asks the page to show the ad through an eval line in the
		// log.
		AdController.Instance.VideoAdButtonPressed();
		Assert.False(adButton.activeSelf);
		Assert.True(Logged("[ExternalEval] kongregate.mtx.showIncentivizedAd();"));
		// Completion spawns a gift, which needs a step to appear before it is tapped.
		KongregateAPIController.Instance.OnAdCompleted("");
		Assert.Contains("[Analytics] VIDEO_AD_COMPLETED", Engine.Log);
		GiftSpawnController gift = UnityEngine.Object.FindObjectOfType<GiftSpawnController>();
		GameScene.Step(1f);
		gift.GiftButtonPressed();
		// Both currencies start at 0 after Play(0), so their sum is the prize, between 1 and 3.
		double won = G.DerpySlurps + G.ChronoCandy;
		Assert.InRange(won, 1d, 3d);
		GameScene.Step(1f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<GiftSpawnController>());
		Assert.False(adButton.activeSelf);  // the next ad waits ten minutes

		// Ten minutes, stepped one second at a time.
		GameScene.Step(600f, 1f);
		Assert.True(adButton.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J98_AdGiftsAndTheAdButtonFollowTheirRules()
	{
		Play(0);
		// An untapped gift goes away after ten seconds, with nothing granted.
		KongregateAPIController.Instance.OnAdCompleted("");
		// At 9 s the gift is still there; by 11 s it is gone.
		GameScene.Step(9f);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<GiftSpawnController>());
		GameScene.Step(2f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<GiftSpawnController>());
		Assert.Equal(0d, (double)G.DerpySlurps + G.ChronoCandy);

		// The skip-ads offer hides the button for good.
		KongregateAPIController.Instance.OnAdsAvailable("");
		Assert.True(GlobalUIController.Instance.VideoAdButton.activeSelf);
		// Approved before the shop opens; it covers only the next purchase.
		StandardPurchasingModule.ApproveNextPurchaseForTest();
		ShopPanelController shop = Shop(s => s.SpecialOffersButton);
		Select(shop, "com.norlafen.slurpyderpy.godlygifts");
		shop.BuyButtonPressed();
		GameScene.Step(1f);
		// After the Godly Gifts purchase the button hides and stays hidden when the status is
		// recomputed, even with an ad available.
		Assert.False(GlobalUIController.Instance.VideoAdButton.activeSelf);
		AdController.Instance.UpdateAdButtonStatus();
		Assert.False(GlobalUIController.Instance.VideoAdButton.activeSelf);
		// No ad available: no button.
		KongregateAPIController.Instance.OnAdsUnavailable("");
		Assert.False(GlobalUIController.Instance.VideoAdButton.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	// ---- artifact-found and free-slurpy spawns

	[Fact]
	public void Job32_ArtifactFoundPopup()
	{
		Play(0);
		// A ten-minute time warp is started so the popup's pause of it can be checked; the flag is
		// cleared afterwards so the warp starts out running.
		PowersController.Instance.TimeWarpTriggered(600);
		GameScene.Step(0.5f);
		Calm();
		PowersController.Instance.TimeWarpPaused = false;
		// As battle loot hands out an artifact.
		Artifact(ARTIFACT_TYPE.SANDS_OF_TIME).ArtifactState = ARTIFACT_STATE.UNLOCKED;
		// Taken from the prefab's pool onto the global overlay.
		ArtifactSpawnController found = GlobalUIController.Instance.ArtifactSpawnControllerPrefab.GetPooledInstance<ArtifactSpawnController>(GlobalUIController.Instance.GlobalOverlayUI);
		found.InitWithArtifact(ARTIFACT_TYPE.SANDS_OF_TIME);
		Assert.Equal("Sands of Time", found.ArtifactNameLabel.text);
		Assert.True(PowersController.Instance.TimeWarpPaused);

		// After 6.5 s the popup is gone, the first-artifact dialog runs and the warp runs again.
		GameScene.Step(6.5f);
		Assert.Equal(DIALOG_SEQUENCE.FIRST_ARTIFACT_FOUND, TutorialController.Instance.CurrentDialogSequence);
		Assert.Null(UnityEngine.Object.FindObjectOfType<ArtifactSpawnController>());
		Assert.False(PowersController.Instance.TimeWarpPaused);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Job33_FreeSlurpyPickup()
	{
		Play(0);
		// The free-slurpy spawn is checked only with this dialog finished.
		Assert.Contains((int)DIALOG_SEQUENCE.FIRST_SLURPY_EARNED, G.DialogsFinished);
		// After a long time without one, the 10-minute check always finds a pickup due.
		G.SecondsSinceRandomSlurpySpawn = 80000f;
		GameScene.Step(601f, 1f);
		SlurpySpawnController pickup = UnityEngine.Object.FindObjectOfType<SlurpySpawnController>();
		Assert.NotNull(pickup);
		// The spawn restarts the counter, and at most one check's worth of time has passed since.
		Assert.InRange((float)G.SecondsSinceRandomSlurpySpawn, 0f, 600f);
		pickup.SlurpyButtonPressed();
		Assert.Equal(1d, (double)G.DerpySlurps);
		GameScene.Step(1f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<SlurpySpawnController>());

		// None comes before five hours have passed since the last.
		GameScene.Step(1200f, 1f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<SlurpySpawnController>());
		Assert.Empty(Engine.Exceptions);
	}

	// ---- achievements

	static AchievementItem Achievement(ACHIEVEMENT_TYPE t) { return G.AchievementItems.Single(a => a.AchievementType == t); }

	[Fact]
	public void J99_AchievementProgressIsTrackedAsTheGameRuns()
	{
		Play(0);
		AchievementItem evolutions = Achievement(ACHIEVEMENT_TYPE.EVOLUTIONS);
		Assert.Equal(ACHIEVEMENT_STATE.EARNING, evolutions.AchievementState);
		// No menu badge while nothing is claimable.
		Assert.False(GameMenuController.Instance.NotificationLabel.gameObject.activeSelf);
		// The first evolution counts.
		G.IncrementPlayerStat(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS, 1);
		Assert.Equal(ACHIEVEMENT_STATE.CLAIMABLE, evolutions.AchievementState);
		Assert.Equal(1, (int)evolutions.LevelEarned);
		// The toast and the dialog come after 1.5 s; the badge shows a claim waiting.
		GameScene.Step(1.5f);
		Assert.Equal("Evolutions I Unlocked!", Toast());
		Assert.Equal(DIALOG_SEQUENCE.ACHIEVEMENT_EARNED, TutorialController.Instance.CurrentDialogSequence);
		Assert.True(GameMenuController.Instance.NotificationLabel.gameObject.activeSelf);

		// Wheel spins count toward their goal; progress stops at the requirement.
		AchievementItem spins = Achievement(ACHIEVEMENT_TYPE.WHEEL_SPINS);
		// 999 + 5 = 1004, but progress stops at the requirement, 1000.
		G.IncrementPlayerStat(PLAYER_STAT_TYPE.CASINO_WHEEL_SPINS, 999);
		Assert.Equal(999d, spins.Progress);
		Assert.Equal(ACHIEVEMENT_STATE.EARNING, spins.AchievementState);
		G.IncrementPlayerStat(PLAYER_STAT_TYPE.CASINO_WHEEL_SPINS, 5);
		Assert.Equal(1000d, spins.Progress);
		Assert.Equal(ACHIEVEMENT_STATE.CLAIMABLE, spins.AchievementState);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J99_SecretAchievementsAreEarnedByAGeneration9001BirthAndALevel100Death()
	{
		Play(0);
		PopulationController p = PopulationController.Instance;
		// Both parents at generation 9000, so their next child is the generation 9001 the test
		// name refers to.
		p.King.Generation = p.Queen.Generation = 9000;
		int count = G.Creatures.Count;
		// Polls every 0.1 s for up to 35 s for a new creature.
		Assert.True(GameScene.Until(() => G.Creatures.Count > count, 35f, 0.1f));
		Assert.Equal(ACHIEVEMENT_STATE.CLAIMABLE, Achievement(ACHIEVEMENT_TYPE.OVER_9000).AchievementState);
		StandardCreatureCardController card = p.UnassignedCreatureCardControllers.Last();
		// The last unassigned card's creature is raised to level 100 before it is sacrificed.
		card.Creature.Level = 100;
		card.SacrificeCreature();
		Assert.Equal(ACHIEVEMENT_STATE.CLAIMABLE, Achievement(ACHIEVEMENT_TYPE.UNPLUG).AchievementState);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J100_ClaimAnAchievementReward()
	{
		Play(0);
		G.IncrementPlayerStat(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS, 1);
		GameScene.Step(0.5f);
		Calm();
		GameMenuController.Instance.OpenAchievements();
		GameScene.Step(0.5f);
		AchievementsPanelController panel = UnityEngine.Object.FindObjectOfType<AchievementsPanelController>();
		// The row counts claimed levels out of three, so it reads 0/3 before the claim.
		Assert.Equal("Claim 3 Slurpies", panel.ClaimButtonLabel.text);
		Assert.Contains(panel.AchievementsGrid.GetComponentsInChildren<EncyclopediaItemController>(), r => r.ItemTitle.text == "Evolutions (0/3)");

		// The claim pays 3 slurpies (0 + 3) and raises LevelClaimed to 1.
		panel.ClaimButtonPressed();
		AchievementItem evolutions = Achievement(ACHIEVEMENT_TYPE.EVOLUTIONS);
		Assert.Equal(3d, (double)G.DerpySlurps);
		Assert.Equal(1, (int)evolutions.LevelClaimed);
		Assert.Equal("Nothing to claim", panel.ClaimButtonLabel.text);
		Assert.False(panel.ClaimButton.isEnabled);
		EncyclopediaItemController row = panel.AchievementsGrid.GetComponentsInChildren<EncyclopediaItemController>().Single(r => r.ItemTitle.text.StartsWith("Evolutions"));
		Assert.Equal("Evolutions (1/3)", row.ItemTitle.text);
		GameScene.Step(1.5f);
		// The badge goes once nothing is left to claim.
		Assert.False(GameMenuController.Instance.NotificationLabel.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J101_ClaimedAchievementsAreSentToGooglePlayOnceSignedIn()
	{
		Play(0);
		// Not signed in at first: the claim is kept, but nothing is posted.
		Assert.False(Social.localUser.authenticated);
		G.IncrementPlayerStat(PLAYER_STAT_TYPE.CASINO_WHEEL_SPINS, 1000);
		Achievement(ACHIEVEMENT_TYPE.WHEEL_SPINS).ClaimReward();
		AchievementsController.Instance.SyncAchievements();
		// The leaderboard submissions run 10 s after the load, and every minute.
		GameScene.Step(15f);
		// 15 s covers the run at 10 s, and still no post appears.
		Assert.DoesNotContain(Engine.Log, l => l.Contains("achievement post"));
		// Saved so the restart below loads the claimed level.
		DataController.Instance.SaveGame();

		// Signed in at the next start: the claimed level is sent, and a new claim at once. (The stand-in fails every report.)
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-101");
		try {
			// The account variable set above signs the player in at this start.
			GameScene.Start(true);
			GameScene.Step(1f);
			Assert.Contains(Achievement(ACHIEVEMENT_TYPE.WHEEL_SPINS).ad.AchievementIDs[0] + " achievement post failed", Engine.Log);
			G.IncrementPlayerStat(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS, 1);
			Achievement(ACHIEVEMENT_TYPE.EVOLUTIONS).ClaimReward();
			GameScene.Step(0.5f);
			// A claim made while signed in is posted within half a second.
			Assert.Contains(Achievement(ACHIEVEMENT_TYPE.EVOLUTIONS).ad.AchievementIDs[0] + " achievement post failed", Engine.Log);
			Assert.Empty(Engine.Exceptions);
		} finally {
			// Clears the account and the session so later tests in the process start signed out.
			Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", null);
			PlayFab.PlayFabClientAPI.EndSessionForTest();
		}
	}

	// ---- analytics

	[Fact]
	public void J105_AnalyticsEventsAreLogged()
	{
		Play(0);
		Assert.Contains("[Analytics] LIFECYCLE {event=started}", Engine.Log);
		// Protected values are handed on as plain values, written into the caller's dictionary.
		Dictionary<string, object> values = new Dictionary<string, object> { { "Level", (ObscuredInt)3 }, { "Cookies", (ObscuredDouble)2.5 }, { "Name", (ObscuredString)"x" } };
		// LogEvent writes the plain values back into this dictionary, which the type check reads.
		AnalyticsHelper.LogEvent("TEST", values);
		Assert.Equal(new[] { typeof(int), typeof(double), typeof(string) }, values.Values.Select(v => v.GetType()));
		// Without values, only the event name is logged.
		AnalyticsHelper.LogEvent("PLAIN");
		Assert.Contains("[Analytics] PLAIN", Engine.Log);
	}

	// ---- debug settings

	[Fact]
	public void J109_DebugSettingsStayOffUnlessSetAgainAfterAwake()
	{
		Play(0);
		DataController dc = DataController.Instance;
		Assert.False(dc.debugMode);  // forced off by Awake
		// With debug mode off, the reset ignores debugSlurpies and leaves 0.
		dc.debugSlurpies = 500;
		dc.HardResetSaveGame();
		GameScene.Step(0.5f);
		Assert.Equal(0d, (double)G.DerpySlurps);

		// Only after debug mode is set again does the reset use the debug amount, 500.
		dc.debugMode = true;
		dc.HardResetSaveGame();
		GameScene.Step(0.5f);
		Assert.Equal(500d, (double)G.DerpySlurps);
		Assert.Empty(Engine.Exceptions);
	}
}
