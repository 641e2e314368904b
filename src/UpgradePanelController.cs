/*
 * Runs a panel that raises one creature role's population limit, paid in either cookies or
 * slurpies. InitWithUpgradeDetails stores the role and a callback, lays out the buttons and then
 * prices both currencies through UpdateUI. In Buy Max mode the cookie price adds up successive
 * upgrade costs to find how many the player can buy at once. A purchase runs a coroutine that
 * fades the panel, charges the currency, raises the limit, refreshes and fires the callback before
 * fading back in. The quantity mode is a player preference toggled between 1 and int.MaxValue, the
 * latter meaning buy as many as affordable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UpgradePanelController : CloseablePanel
{
    public UILabel UpgradeDescription;
    public UILabel CookieUpgradeCostLabel;
    public UILabel SlurpyUpgradeCostLabel;
    public UIButton CookieUpgradeButton;
    public UIButton SlurpyUpgradeButton;
    public UIButton BuyQtyButton;
    public UILabel QtyToBuyLabel;
    public UILabel OrLabel;
    public TweenAlpha DescriptionLabelTweenAlpha;
    public TweenAlpha CookieUpgradeButtonTweenAlpha;
    public TweenAlpha SlurpyUpgradeButtonTweenAlpha;
    public CREATURE_ROLE UpgradeContext;

    private double cookieUpgradeCost;
    private double slurpyUpgradeCost;
    private Action upgradePurchasedCallback;
    private int defaultFontSize;
    private GameState g;
    private int numberOfUpgradesPossibleToBuy;
    
    /***************************************************
    * Called by Unity
    ***************************************************/
    
    protected override void Awake()
    {
        base.Awake();
        // Kept so the purchase sequence can restore the size after showing its larger confirmation
        // text.
        defaultFontSize = UpgradeDescription.fontSize;
    }

    /// <summary>
    /// Restores the alpha and enabled states that the purchase sequence changes, for when the panel
    /// is shown again.
    /// </summary>
    protected override void ResetState()
    {
        base.ResetState();
        // The pricing and quantity methods read this cached state, so the panel must be reset
        // before UpdateUI runs.
        g = DataController.Instance.CurrentGameState;

        DescriptionLabelTweenAlpha.enabled = false;
        CookieUpgradeButtonTweenAlpha.enabled = false;
        UpgradeDescription.alpha = 1;
        CookieUpgradeButton.GetComponent<UISprite>().alpha = 1;
        CookieUpgradeButton.isEnabled = true;
        SlurpyUpgradeButton.isEnabled = true;
        BuyQtyButton.isEnabled = true;
        numberOfUpgradesPossibleToBuy = 0;
    }
    
    private void SetQtyButtonState()
    {
        
        var totalCookiesProduced = DataController.Instance.CurrentGameState.GetPlayerStat(
            PLAYER_STAT_TYPE.TOTAL_COOKIES_PRODUCED);
        // The quantity button only appears once more than 10,000 cookies have been produced in
        // total.
        if (totalCookiesProduced.StatValue > 10000)
        {
            BuyQtyButton.gameObject.SetActive(true);
            var upgradeQty = g.GetIntPlayerPref("USER_PREF_UPGRADE_QTY", 1);
            if (upgradeQty == int.MaxValue)
            {
                // Shows how many upgrades the Buy Max price covers; the OR label adds a 1x hint
                // only when that count is above one.
                QtyToBuyLabel.text = "Buy\nMax\n(" + numberOfUpgradesPossibleToBuy.ToString() + "x)";
                OrLabel.text = "OR";
                if (numberOfUpgradesPossibleToBuy > 1)
                {
                    OrLabel.text += "\n1x";
                }
            }
            else
            {
                QtyToBuyLabel.text = "Buy\n1";
                OrLabel.text = "OR";
            }
            
        }
        else
        {
            BuyQtyButton.gameObject.SetActive(false);
            OrLabel.text = "OR";
        }
    }
    
    private void Update()
    {
        // Re-tinted every frame so each price turns red as soon as the balance drops below it.
        if (cookieUpgradeCost > DataController.Instance.CurrentGameState.Cookies)
        {
            CookieUpgradeCostLabel.color = Constants.RED_TINT;
        }
        else
        {
            CookieUpgradeCostLabel.color = Color.white;
        }
        
        if (slurpyUpgradeCost > DataController.Instance.CurrentGameState.DerpySlurps)
        {
            SlurpyUpgradeCostLabel.color = Constants.RED_TINT;
        }
        else
        {
            SlurpyUpgradeCostLabel.color = Color.white;
        }
    }
    
    public void InitWithUpgradeDetails(Action a, CREATURE_ROLE context)
    {
        UpgradeContext = context;
        upgradePurchasedCallback = a;

        var evolutions =
            DataController.Instance.CurrentGameState.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS);
        // Before the first evolution the slurpy option is hidden and the cookie button is centred
        // at x 0; afterwards it moves to x -148, beside the slurpy button.
        if (evolutions.StatValue == 0)
        {
            SlurpyUpgradeButton.gameObject.SetActive(false);
            CookieUpgradeButton.transform.localPosition = new Vector3(0,
                CookieUpgradeButton.transform.localPosition.y,
                CookieUpgradeButton.transform.localPosition.z);
        }
        else
        {
            SlurpyUpgradeButton.gameObject.SetActive(true);
            CookieUpgradeButton.transform.localPosition = new Vector3(-148,
                CookieUpgradeButton.transform.localPosition.y,
                CookieUpgradeButton.transform.localPosition.z);
        }

        UpdateUI();
    }
    
    public void UpdateUI()
    {
        UpdateCookiePurchasingUI();
        UpdateSlurpyPurchasingUI();
    }

    private void UpdateSlurpyPurchasingUI()
    {
        slurpyUpgradeCost = SBUtils.SlurpyUpgradeCost(UpgradeContext);
        SlurpyUpgradeCostLabel.text = NumberFormatting.MegaFormat(slurpyUpgradeCost, true);
    }
    
    private void UpdateCookiePurchasingUI()
    {
        // The price at offset 0 always counts as one upgrade, even if unaffordable; Buy Max then
        // adds offsets 1, 2 and so on while the running total stays strictly below the cookie
        // balance.
        cookieUpgradeCost = SBUtils.CookieUpgradeCost(UpgradeContext, 0);
        numberOfUpgradesPossibleToBuy = 1;
        var upgradeQty = g.GetIntPlayerPref("USER_PREF_UPGRADE_QTY", 1);
        if (upgradeQty == int.MaxValue)
        {
            var num = 1;
            while (true)
            {
                var cost = SBUtils.CookieUpgradeCost(UpgradeContext, num);
                // For example, with 100 cookies and offset prices 10, 20, 30 and 40: totals 30 and
                // 60 are kept, 100 is not below 100, so three upgrades cost 60.
                if (cookieUpgradeCost + cost < g.Cookies)
                {
                    cookieUpgradeCost += cost;

                    num++;
                    numberOfUpgradesPossibleToBuy++;

                    
                }
                else
                {
                    break;
                }
            }
        }
        
        // Runs after the count is final because the description shows the limit raised by that
        // count; SetQtyButtonState reads the same count.
        UpgradeDescription.text = DescriptionForUpgradeContext();
        CookieUpgradeCostLabel.text = NumberFormatting.MegaFormat(cookieUpgradeCost, true);
        SetQtyButtonState();
    }
    
    private string DescriptionForUpgradeContext()
    {
        switch (UpgradeContext)
        {
            case CREATURE_ROLE.COOKIE_PRODUCTION:
                return "Increase the maximum number of "
                       + PopulationController.Instance.CurrentSpecies.SpeciesName 
                       + " that can Bake Cookies to [00FF00]" 
                       + ((int) g.CookieProductionLimit + numberOfUpgradesPossibleToBuy)
                       + "[-].";
            case CREATURE_ROLE.RESEARCH:
                return "Increase the maximum number of "
                       + PopulationController.Instance.CurrentSpecies.SpeciesName 
                       + " that can Research to [00FF00]" 
                       + ((int) g.ResearchPopulationLimit + numberOfUpgradesPossibleToBuy)
                       + "[-].";
            case CREATURE_ROLE.SOLDIER:
                return "Increase the maximum number of "
                       + PopulationController.Instance.CurrentSpecies.SpeciesName 
                       + " that can fight to [00FF00]" 
                       + ((int) g.SoldierPopulationLimit + numberOfUpgradesPossibleToBuy)
                       + "[-].";
            case CREATURE_ROLE.UNASSIGNED:
                return "Increase the maximum " + PopulationController.Instance.CurrentSpecies.SpeciesName +
                       " population size you can manage to [00FF00]" 
                       +  ((int) g.PopulationLimit + numberOfUpgradesPossibleToBuy)
                       + "[-].";
        }
        
        // Reached only for a role outside the four handled above.
        Debug.LogWarning("Unknown upgrade context");
        return String.Empty;

    }

    public void BuyUpgradeWithCookiesButtonPressed()
    {
        var g = DataController.Instance.CurrentGameState;
        // An infinite price is refused even if the balance is also infinite.
        if (g.Cookies >= cookieUpgradeCost &&
            !Double.IsInfinity(cookieUpgradeCost))
        {
            AudioController.PlayMagicalSFX();
            AudioController.PlaySelectSFX();
            
            // Closing stays blocked until the sequence re-enables the button at its end.
            CloseButton.isEnabled = false;
            StartCoroutine(_UpgradeBoughtSequence(true));
        }
        else
        {
            AudioController.PlayErrorSFX();
        }
    }
    
    public void BuyUpgradeWithSlurpiesButtonPressed()
    {
        var g = DataController.Instance.CurrentGameState;
        // Nothing is charged here; the popup's confirm action starts the purchase.
        if (g.DerpySlurps >= slurpyUpgradeCost)
        {
            NotificationController.Instance.SpawnPopup(
                new Popup(
                    
                    "[FFE900]Slurpy Upgrade!",
                    "Trade Slurpies to increase limit by +1. Population upgrades get reset during Evolution.",
                    ConfirmUpgradeWithSlurpies, 
                    null,
                    string.Empty + slurpyUpgradeCost,
                    true,
                    POPUP_COST_TYPE.SLURPIES));
            AudioController.PlaySelectSFX();
        }
        else
        {
            AudioController.PlayErrorSFX();
        }
    }
    
    private void ConfirmUpgradeWithSlurpies()
    {
        AudioController.PlayMagicalSFX();
        // The counter and analytics below run at once, while the charge happens later inside the
        // coroutine.
        StartCoroutine(_UpgradeBoughtSequence(false));
        
        string upgradeContext;
        switch (UpgradeContext)
        {
            case CREATURE_ROLE.COOKIE_PRODUCTION:
                upgradeContext = "Cookies";
                g.CookieUpgradesPurchasedWithSlurpies++;
                break;
            case CREATURE_ROLE.RESEARCH:
                upgradeContext = "Research";
                g.ResearchUpgradesPurchasedWithSlurpies++;
                break;
            case CREATURE_ROLE.SOLDIER:
                upgradeContext = "Soldiers";
                g.SoldierUpgradesPurchasedWithSlurpies++;
                break;
            case CREATURE_ROLE.UNASSIGNED:
                upgradeContext = "Population";
                g.PopulationUpgradesPurchasedWithSlurpies++;
                break;
            default:
                upgradeContext = "UNKNOWN";
                Debug.LogWarning("Unknown upgrade context");
                break;
        }
        
        AnalyticsHelper.LogEvent("SLURPIES_UPGRADE_PURCHASED", 
            new Dictionary<string, object>
            {
                {"Upgrade", upgradeContext},
                {"Cost", slurpyUpgradeCost}
            });
    }

    private IEnumerator _UpgradeBoughtSequence(bool useCookies)
    {
        UpgradeDescription.fontSize = 80;
        UpgradeDescription.text = "Upgrade Bought!";
        CookieUpgradeButton.isEnabled = false;
        SlurpyUpgradeButton.isEnabled = false;
        BuyQtyButton.isEnabled = false;
   
        // Role, callback and both prices are copied before waiting, so a change to the panel
        // during the fade does not alter what is charged or upgraded.
        var roleToUpgrade = UpgradeContext;
        var upgradeCallback = upgradePurchasedCallback;
        var cookieCost = cookieUpgradeCost;
        var slurpyCost = slurpyUpgradeCost;

        yield return Yielders.WaitFor(0.5f);
        
       
         DescriptionLabelTweenAlpha.PlayForward();
         CookieUpgradeButtonTweenAlpha.PlayForward();
         SlurpyUpgradeButtonTweenAlpha.PlayForward();
        

        yield return Yielders.WaitFor(DescriptionLabelTweenAlpha.duration);

        // Currency is deducted only after the fade-out has completed.
        if (useCookies)
        {
            g.UpdateCookies(-cookieCost, true, false);
        }
        else
        {
            g.UpdateSlurpies(-slurpyCost, true, false);
        }

        UpgradeDescription.fontSize = defaultFontSize;
        
        // A slurpy purchase always raises the limit by 1; a cookie purchase uses the count as last
        // set by UpdateCookiePurchasingUI, which is 1 unless Buy Max is on.
        var qtyUpgraded = (!useCookies ? 1 : numberOfUpgradesPossibleToBuy);
        SBUtils.UpgradePopulationLimit(roleToUpgrade, qtyUpgraded);
        // Reprices both options against the raised limit and new balance before the callback runs.
        UpdateUI();
        
        if (upgradeCallback != null)
        {
            upgradeCallback();
        }
        
        DescriptionLabelTweenAlpha.PlayReverse();
        CookieUpgradeButtonTweenAlpha.PlayReverse();
        SlurpyUpgradeButtonTweenAlpha.PlayReverse();
        
        CookieUpgradeButton.isEnabled = true;
        SlurpyUpgradeButton.isEnabled = true;
        BuyQtyButton.isEnabled = true;
        CloseButton.isEnabled = true;
    }

    public void QuantityToBuyButtonPressed()
    {
        var upgradeQty = g.GetIntPlayerPref("USER_PREF_UPGRADE_QTY", 1); 
        // Toggles between single and Buy Max; any stored value other than 1 becomes 1.
        g.SetIntPlayerPref("USER_PREF_UPGRADE_QTY", (upgradeQty == 1) ? int.MaxValue : 1);
        UpdateUI();
    }


}
