/*
 * Runs a panel that offers fixed-ratio exchanges between game resources, either as a general store
 * or as a menu for building and destroying buildings. ResetState loads the shared GameState into
 * g, and InitInMode must run after it: it sets the titles, restores the saved quantity step and
 * fills the grid with pooled TradeItemControllers, each holding a TradeItemData. Picking an entry
 * stores it in currentTradeItemData, and from then on Update refreshes the owned counts and the
 * buy and sell amounts about thirty times a second. Pressing the trade button recomputes those
 * amounts, takes the sell amount from the game state and adds the buy amount, then refreshes this
 * panel and, in build mode, other screens.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One offered exchange: giving SellItemQty of the sell item yields BuyItemQty of the buy item. The
/// sprite names also key the owned-count, naming and state-update switches below.
/// </summary>
public class TradeItemData {
    public string SellItemSpriteName;
    public string BuyItemSpriteName;

    public double SellItemQty;
    public double BuyItemQty;
}

public class TradePanelController : CloseablePanel
{
    public TradeItemController TradeItemControllerPrefab;
    public UIGrid TradeItemGrid;
    public UILabel TradeDescriptionLabel;

    public UIButton TradeButton;
    public UIButton TradeQtyPrefButton;

    public UISprite TradeButtonSellItemSprite;
    public UISprite TradeButtonBuyItemSprite;
    public UILabel TradeSellQtyLabel;
    public UILabel TradeBuyQtyLabel;
    public UILabel SellItemOwnedLabel;
    public UILabel BuyItemOwnedLabel;

    public UILabel TradeQtyPrefButtonLabel;
    public TweenColor TradeButtonLabelTweenColor;
    public UILabel TradeButtonLabel;

    public UISprite TitleSprite;

    /// <summary>
    /// Selects between the store and build catalogues, and which player pref holds the quantity
    /// step.
    /// </summary>
    private TRADE_MODE tradeMode;

    private List<TradeItemController> TradeItemControllers = new List<TradeItemController>();

    private TradeItemData currentTradeItemData;
    /// <summary>
    /// Collects real frame time so that UpdateTradeUI runs at most once per 0.0333 seconds.
    /// </summary>
    private float timeSinceTick = 0f;
    private GameState g;
    /// <summary>
    /// Quantity step, one of 1, 10 or 100 batches, or Int32.MaxValue for as many batches as the
    /// owned sell item allows.
    /// </summary>
    private int tradeQtyPref;

    /// <summary>
    /// UpdateTradeUI computes these and TradeButtonPressed reads them, so they must be recomputed
    /// right before a trade is applied.
    /// </summary>
    private double maxPossibleToBuy;
    private double qtyToBuy;
    private double qtyToSell;
    private double ownedQtyOfSellItem;
    private double ownedQtyOfBuyItem;


    /// <summary>
    /// Hides the trade and quantity buttons and clears the selection, so Update does no refresh
    /// until an entry is picked again.
    /// </summary>
    protected override void ResetState ()
    {
        base.ResetState();
        // g must be set here before InitInMode runs, because InitInMode reads the player prefs
        // through it.
        g = Singleton<DataController>.Instance.CurrentGameState;

        // Overrides
        TradeButton.gameObject.SetActive(false);
        currentTradeItemData = null;
        TradeQtyPrefButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Store and build modes keep separate quantity steps under different pref keys, so a step
    /// chosen in one mode does not carry over to the other.
    /// </summary>
    public void InitInMode(TRADE_MODE mode) {
        tradeMode = mode;
        if (tradeMode == TRADE_MODE.GENERAL_STORE) {
            PanelTitle.text = "Trading Post";
            TitleSprite.spriteName = "trade";

            TradeDescriptionLabel.text = "To get started, select the items you want to trade.";
            TradeButtonLabel.text = "Trade";
            tradeQtyPref = g.GetIntPlayerPref("USER_PREF_TRADE_QTY", 1);
        } else {
            PanelTitle.text = "Build!";
            TitleSprite.spriteName = "wood boards";

            TradeDescriptionLabel.text = "To get started, select a building to [00FF00]build[-] or to  [FF4444]destroy[-].";
            tradeQtyPref = g.GetIntPlayerPref("USER_PREF_BUILD_QTY", 1);
        }
        SetQtyButtonState();
        ResetTradeItems();
    }

    void Update() {
        timeSinceTick += RealTime.deltaTime;
        // The null check holds off refreshes until TradeItemSelected stores an entry, since
        // UpdateTradeUI dereferences currentTradeItemData.
        if (timeSinceTick >= 0.0333f && currentTradeItemData != null) { // 30 fps
            timeSinceTick = 0f;
            UpdateTradeUI();
        }
    }

    void UpdateTradeUI() {
        ownedQtyOfSellItem = QtyOwnedForSpriteName(currentTradeItemData.SellItemSpriteName);
        ownedQtyOfBuyItem = QtyOwnedForSpriteName(currentTradeItemData.BuyItemSpriteName);

        SellItemOwnedLabel.text = NumberFormatting.MegaFormat(ownedQtyOfSellItem, true);
        // A zero owned count for the buy item shows as blank. For example, "ColorBubbles" always
        // counts as 0 in QtyOwnedForSpriteName.
        BuyItemOwnedLabel.text = (ownedQtyOfBuyItem == 0) ? String.Empty : NumberFormatting.MegaFormat(ownedQtyOfBuyItem, true);

        // Only whole batches count. For example, owning 25 candy on the candy-for-slurpy entry (10
        // for 1) gives floor(25/10) = 2 batches, times 1, so at most 2 slurpies.
        maxPossibleToBuy = Math.Floor(ownedQtyOfSellItem / currentTradeItemData.SellItemQty) * currentTradeItemData.BuyItemQty;

        // Caps the buy amount at the chosen number of batches. For example, step 10 on
        // slurpy-for-candy (1 for 3) allows up to 30 candy, but never more than maxPossibleToBuy.
        switch (tradeQtyPref) {
            case 1:
                qtyToBuy = Math.Min(maxPossibleToBuy, 1 * currentTradeItemData.BuyItemQty);
                break;
            case 10:
                qtyToBuy = Math.Min(maxPossibleToBuy, 10 * currentTradeItemData.BuyItemQty);
                break;
            case 100:
                qtyToBuy = Math.Min(maxPossibleToBuy, 100 * currentTradeItemData.BuyItemQty);
                break;
            case Int32.MaxValue:
                qtyToBuy = maxPossibleToBuy;
                break;
            default:
                break;
        }
        // Converts the buy amount back into a sell amount. In the first branch, qtyToBuy /
        // BuyItemQty counts batches, and every such entry added below sells 1 per batch, so buying
        // 6 candy at 1 for 3 costs 2 slurpies. The second branch multiplies by SellItemQty, which
        // is exact because every such entry buys 1 per batch.
        if (currentTradeItemData.SellItemQty < currentTradeItemData.BuyItemQty) {
            qtyToSell = qtyToBuy / currentTradeItemData.BuyItemQty;
        } else {
            qtyToSell = qtyToBuy * currentTradeItemData.SellItemQty;
        }

        // Stays disabled, with the label tween off, until the player can afford at least one whole
        // batch.
        TradeButton.isEnabled = TradeButtonLabelTweenColor.enabled = qtyToBuy > 0;

        TradeSellQtyLabel.text = "-" + NumberFormatting.MegaFormat(qtyToSell, true);
        TradeBuyQtyLabel.text = "+" + NumberFormatting.MegaFormat(qtyToBuy, true);
    }

    /// <summary>
    /// Maps a sprite name to the player's current holding in the game state; names not listed count
    /// as 0. Most holdings are cast to int first, which drops any fraction.
    /// </summary>
    double QtyOwnedForSpriteName(string spriteName) {
        switch (spriteName) {
            case "Awesome Biscuit":
                return g.Cookies;
            case "slurpy":
                return g.DerpySlurps;
            case "candy":
                return (int)g.ChronoCandy;
            case "wood boards":
                return (int)g.BuildingMaterials;
            case "cookie factory":
                return (int)g.CookieFactoriesConquered;
            case "armory icon":
                return (int)g.ArmoriesConquered;
            case "candy mill":
                return (int)g.CandyMillsConquered;
            case "university":
                return (int)g.UniversitiesConquered;
            case "potion energy":
                return (int)g.PotionCountEnergy;
            case "potion breeding":
                return (int)g.PotionCountBreeding;
            case "potion farsight":
                return (int)g.PotionCountFarsight;
            case "potion hot minute":
                return (int)g.PotionCountHotMinute;
            case "potion timewarp":
                return (int)g.PotionCountTimeWarp;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Int32.MaxValue shows as "Max" and any other step shows its number.
    /// </summary>
    void SetQtyButtonState() {
        if (tradeQtyPref == Int32.MaxValue) {
            TradeQtyPrefButtonLabel.text = "Qty:\nMax";
        } else {
            TradeQtyPrefButtonLabel.text = "Qty:\n" + tradeQtyPref;
        }
    }

    /// <summary>
    /// The store entries are fixed, while building prices in build mode depend on artifact states.
    /// TradeItemControllers is only emptied by ReturnToPool, not here.
    /// </summary>
    void ResetTradeItems() {
        if (tradeMode == TRADE_MODE.GENERAL_STORE) {
            AddTradeItem("slurpy", "candy", 1, 3);
            AddTradeItem("candy", "slurpy", 10, 1);
            AddTradeItem("candy", "ColorBubbles", 50, 1);
            AddTradeItem("potion energy", "slurpy", 3, 1);
            AddTradeItem("potion breeding", "slurpy", 3, 1);
            AddTradeItem("potion farsight", "slurpy", 3, 1);
            AddTradeItem("potion hot minute", "slurpy", 3, 1);
            AddTradeItem("potion timewarp", "slurpy", 3, 1);
        } else {
            // Work boots
            int buildingCost = Int32.MaxValue;
            // If the work boots artifact is missing, buildingCost stays at Int32.MaxValue, so
            // floor(owned / cost) is 0 for any smaller holding and no building can be bought.
            ArtifactItem workBootsAI = g.ArtifactItems.Find(i => i.ArtifactType == ARTIFACT_TYPE.WORK_BOOTS);
            if (workBootsAI == null) {
                Debug.LogWarning("Hrmmm error in getting work boots AI");
            } else {
                // Costs 10 boards per building, or 8 once the boots are activated.
                buildingCost = (workBootsAI.ArtifactState != ARTIFACT_STATE.ACTIVATED) ? 10 : 8;
            }

            AddTradeItem("wood boards", "armory icon", buildingCost, 1);
            AddTradeItem("wood boards", "candy mill", buildingCost, 1);
            AddTradeItem("wood boards", "cookie factory", buildingCost, 1);
            AddTradeItem("wood boards", "university", buildingCost, 1);

            // Bag of Collecting
            int materialsPerDestroyedBuilding = 0;
            ArtifactItem bagOfCollectingAI = g.ArtifactItems.Find(i => i.ArtifactType == ARTIFACT_TYPE.BAG_OF_COLLECTING);
            if (bagOfCollectingAI == null) {
                Debug.LogWarning("Hrmmm error in getting bag AI");
            } else {
                // Gives 3 boards per destroyed building, or 4 once the bag is activated.
                materialsPerDestroyedBuilding = (bagOfCollectingAI.ArtifactState != ARTIFACT_STATE.ACTIVATED) ? 3 : 4;
            }

            AddTradeItem("armory icon", "wood boards", 1, materialsPerDestroyedBuilding);
            AddTradeItem("candy mill", "wood boards", 1, materialsPerDestroyedBuilding);
            AddTradeItem("cookie factory", "wood boards", 1, materialsPerDestroyedBuilding);
            AddTradeItem("university", "wood boards", 1, materialsPerDestroyedBuilding);
        }
        // Lays out the grid after every new entry has been parented under it.
        TradeItemGrid.Reposition();
        StartCoroutine(SBUtils._ResetScrollContentsPosition(TradeItemGrid.gameObject));
    }

    void AddTradeItem(string sellItemSpriteName, string buyItemSpriteName, double sellQty, double buyQty) {
        TradeItemData tid = new TradeItemData {
            SellItemSpriteName = sellItemSpriteName,
            BuyItemSpriteName = buyItemSpriteName,
            SellItemQty = sellQty,
            BuyItemQty = buyQty
        };
        // Each pooled instance is kept in TradeItemControllers, so ReturnToPool can return it and
        // TradeItemSelected can highlight it.
        TradeItemController tic = TradeItemControllerPrefab.GetPooledInstance<TradeItemController>(TradeItemGrid.transform);

        tic.InitWithTradeItemData(tid, this);
        TradeItemControllers.Add(tic);
    }

    /// <summary>
    /// Returns every entry to the pool and empties the list before the panel itself is pooled, so
    /// the next InitInMode starts with no leftover entries.
    /// </summary>
    public override void ReturnToPool ()
    {
        foreach (TradeItemController tic in TradeItemControllers) {
            tic.ReturnToPool();
        }
        TradeItemControllers.Clear();

        base.ReturnToPool();
    }


    public void TradeItemSelected(TradeItemController tic) {
        AudioController.PlaySelectSFX();

        // Holds the same TradeItemData instance that the entry holds.
        currentTradeItemData = tic.TradeItemData;

        UpdateTradeUI();
        UpdateDescription();
        TradeButton.gameObject.SetActive(true);
        TradeButtonBuyItemSprite.spriteName = currentTradeItemData.BuyItemSpriteName;
        TradeButtonSellItemSprite.spriteName = currentTradeItemData.SellItemSpriteName;

        // Scales the chosen entry to 1.05 and resets all others to 1, so only one entry looks
        // selected.
        foreach (TradeItemController tmpTic in TradeItemControllers) {
            if (tmpTic == tic) {
                tmpTic.gameObject.transform.localScale = new Vector3(1.05f, 1.05f, 1f);
            } else {
                tmpTic.gameObject.transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// Builds the ratio text with plurals from ItemNameForIcon; for example, candy-for-slurpy names
    /// 10 "Candies" and 1 "Slurpy". In build mode it also labels the button "Build!" when boards
    /// are spent and "Destroy!" otherwise.
    /// </summary>
    void UpdateDescription() {
        string desc = "Trade ratio: [FF4444]" + NumberFormatting.MegaFormat(currentTradeItemData.SellItemQty, true) + " " + ItemNameForIcon(currentTradeItemData.SellItemSpriteName, currentTradeItemData.SellItemQty) + "[-] for [00FF00]" + NumberFormatting.MegaFormat(currentTradeItemData.BuyItemQty, true) + " " + ItemNameForIcon(currentTradeItemData.BuyItemSpriteName, currentTradeItemData.BuyItemQty) + "[-].";
        if (currentTradeItemData.BuyItemSpriteName == "ColorBubbles") {
            desc += "\nMutation Points reset each time you reach a new World.";
        }
        TradeQtyPrefButton.gameObject.SetActive(true);

        if (tradeMode != TRADE_MODE.GENERAL_STORE) {
            if (currentTradeItemData.SellItemSpriteName == "wood boards") {
                TradeButtonLabel.text = "Build!";
            } else {
                TradeButtonLabel.text = "Destroy!";
            }
        }

        TradeDescriptionLabel.text = desc;
    }

    /// <summary>
    /// Uses the singular form only when qty is exactly 1. All potion sprites share the word
    /// "Potion", and unlisted names fall through to the placeholder below.
    /// </summary>
    string ItemNameForIcon(string iconName, double qty) {
        switch (iconName) {
            case "Awesome Biscuit":
                return (qty == 1) ? "Cookie" : "Cookies";
            case "slurpy":
                return (qty == 1) ? "Slurpy" : "Slurpies";
            case "wood boards":
                return (qty == 1) ? "Building Material" : "Building Materials";
            case "cookie factory":
                return (qty == 1) ? "Cookie Factory" : "Cookie Factories";
            case "armory icon":
                return (qty == 1) ? "Armory" : "Armories";
            case "university":
                return (qty == 1) ? "University" : "Universities";
            case "candy mill":
                return (qty == 1) ? "Candy Mill" : "Candy Mills";
            case "candy":
                return (qty == 1) ? "Candy" : "Candies";
            case "ColorBubbles":
                return (qty == 1) ? "Mutation Point" : "Mutation Points";
            case "potion energy":
            case "potion breeding":
            case "potion farsight":
            case "potion hot minute":
            case "potion timewarp":
                return (qty == 1) ? "Potion" : "Potions";
            default:
                break;
        }
        return "ummm ?";
    }

    /// <summary>
    /// Cycles through 1, 10, 100, Max and back to 1, and any other stored value also resets to 1.
    /// The step is saved under the current mode's key, and new amounts show from the next Update
    /// tick.
    /// </summary>
    public void TradeQtyPrefButtonPressed() {
        if (tradeQtyPref == 1) {
            tradeQtyPref = 10;
        } else if (tradeQtyPref == 10) {
            tradeQtyPref = 100;
        } else if (tradeQtyPref == 100) {
            tradeQtyPref = Int32.MaxValue;
        } else {
            tradeQtyPref = 1;
        }

        if (tradeMode == TRADE_MODE.GENERAL_STORE) {
            g.SetIntPlayerPref("USER_PREF_TRADE_QTY", tradeQtyPref);
        } else {
            g.SetIntPlayerPref("USER_PREF_BUILD_QTY", tradeQtyPref);
        }

        SetQtyButtonState();
    }

    public void TradeButtonPressed() {
        // Recomputes the amounts from current holdings so the trade uses up-to-date numbers. If
        // nothing is affordable, this leaves the button disabled and the early return skips the
        // trade.
        UpdateTradeUI();
        if (!TradeButton.isEnabled) { return; }
        // Stays disabled while the trade is applied; the refresh at the end enables it again if
        // another batch is affordable.
        TradeButton.isEnabled = false;

        AudioController.PlaySelectSFX();

        // Takes the sell amount from the matching holding. Buildings, candy, materials and potions
        // are changed by whole numbers through an int cast.
        switch (currentTradeItemData.SellItemSpriteName) {
            case "Awesome Biscuit":
                g.Cookies -= qtyToSell;
                break;
            case "slurpy":
                g.DerpySlurps -= qtyToSell;
                break;
            case "wood boards":
                g.UpdateBuildingMaterials(-(int)qtyToSell, true, false);
                break;
            case "cookie factory":
                g.CookieFactoriesConquered -= (int)qtyToSell;
                break;
            case "armory icon":
                g.ArmoriesConquered -= (int)qtyToSell;
                break;
            case "candy mill":
                g.CandyMillsConquered -= (int)qtyToSell;
                break;
            case "university":
                g.UniversitiesConquered -= (int)qtyToSell;
                break;
            case "candy":
                g.UpdateChronoCandy((int)-qtyToSell, true, false);
                break;
            case "potion energy":
                g.UpdatePotionCount((int)-qtyToSell, "com.norlafen.slurpyderpy.energypotions", false);
                break;
            case "potion breeding":
                g.UpdatePotionCount((int)-qtyToSell, "com.norlafen.slurpyderpy.breedingpotions", false);
                break;
            case "potion farsight":
                g.UpdatePotionCount((int)-qtyToSell, "com.norlafen.slurpyderpy.farsightpotions", false);
                break;
            case "potion hot minute":
                g.UpdatePotionCount((int)-qtyToSell, "com.norlafen.slurpyderpy.hotminutepotions", false);
                break;
            case "potion timewarp":
                g.UpdatePotionCount((int)-qtyToSell, "com.norlafen.slurpyderpy.timewarppotions", false);
                break;
            default:
                Debug.Log("ISSUES!!!!");
                break;
        }

        // Credits the bought item. Mutation points raise both the earned and the traded totals by
        // the same amount.
        switch (currentTradeItemData.BuyItemSpriteName) {
            case "Awesome Biscuit":
                g.Cookies += qtyToBuy;
                break;
            case "slurpy":
                g.UpdateSlurpies(qtyToBuy, true, false);
                break;
            case "wood boards":
                g.UpdateBuildingMaterials((int)qtyToBuy, true, false);
                break;
            case "cookie factory":
                g.CookieFactoriesConquered += (int)qtyToBuy;
                break;
            case "university":
                g.UniversitiesConquered += (int)qtyToBuy;
                break;
            case "candy mill":
                g.CandyMillsConquered += (int)qtyToBuy;
                break;
            case "armory icon":
                g.ArmoriesConquered += (int)qtyToBuy;
                break;
            case "candy":
                g.UpdateChronoCandy((int)qtyToBuy, true, false);
                break;
            case "ColorBubbles":
                g.EarnedMutationPoints += (int)qtyToBuy;
                g.TradeMutationPoints += (int)qtyToBuy;
                break;
            default:
                Debug.Log("ISSUES!!!!");
                break;
        }

        // Pops a notification with the gained amount, the item's name and its icon.
        Singleton<NotificationController>.Instance.SpawnNotification(new Notification("+" + NumberFormatting.MegaFormat(qtyToBuy, true) + " " + ItemNameForIcon(currentTradeItemData.BuyItemSpriteName, qtyToBuy), currentTradeItemData.BuyItemSpriteName, SFX_TYPE.NONE, false));

        // Refreshes amounts, the enabled state and the description from the new holdings.
        UpdateTradeUI();
        UpdateDescription();
        Singleton<GlobalUIController>.Instance.UpdateSlurpiesCountLabel();
        // Build trades change building counts and materials, so the warfare, production and
        // research screens are refreshed as well.
        if (tradeMode != TRADE_MODE.GENERAL_STORE) {
            WarfareScreenController.Instance.UpdateWarfareBenefitMultipliers();
            WarfareScreenController.Instance.AddAllScreenItems();
            WarfareScreenController.Instance.UpdateBuildingMaterialUI();
            ProductionScreenController.Instance.UpdateProductionNumbers();
            ResearchScreenController.Instance.UpdateUI();
            WarfareScreenController.Instance.UpdateUI();
        }
    }
}
