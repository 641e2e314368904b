/*
 * Runs one cookie upgrade row whose type field picks which production, warfare or research
 * counters in the game state it reads and writes. Buying adds the chosen quantity to the upgrade
 * count and deducts a cost that grows 5% per owned upgrade. Once the count reaches 500 the row may
 * prestige, which raises the prestige level, zeroes the count and multiplies both the base cost
 * and the per-upgrade benefit. UpdateUI recomputes the derived values in dependency order, and one
 * StringBuilder is shared by the label and tooltip builders, so no build may start inside another.
 */
using UnityEngine;
using System.Text;
using System;

using CodeStage.AntiCheat.ObscuredTypes;

public class ProductionUpgradeItemController : MonoBehaviour
{
   public COOKIE_UPGRADE_TYPE upgradeType;

   public UIButton PrestigeButton;
   public UIButton UpgradeButton;
   public UILabel UpgradeNameLabel;
   public UILabel UpgradeCostLabel;
   public UILabel UpgradeCountLabel;
   public UILabel BenefitLabel;

   public TooltipTool AreaTooltip;
   public TooltipTool ButtonTooltip;

   public TweenScale TweenIconScale;


   bool canAfford;

   int upgradeCount;
   int prestigeLevel;

   /// <summary>
   /// Upgrade count at which the prestige button appears and prestiging is allowed.
   /// </summary>
   const int PRESTIGE_TRIGGER = 500;
   
   public double Benefit = 1d;
   
   double basePrestigeCost;
   /// <summary>
   /// Starts at the largest double so nothing reads as affordable before CalcUpdateCost first runs.
   /// </summary>
   ObscuredDouble upgradeCost = Double.MaxValue;
   
   /// <summary>
   /// Quantity captured by the last CalcUpdateCost; a purchase adds exactly this many, paired with
   /// the cost computed for it.
   /// </summary>
   int qtyToBuy;

   GameState g;
   
   StringBuilder sb = new StringBuilder();
   
   public void InitUI()
   {
      g = DataController.Instance.CurrentGameState;
      UpdateUI(true);
   }
   
   void UpdateUI(bool full)
   {
      // A full refresh first reloads the prestige level and base cost, because the benefit and
      // every cost below depend on them; purchases skip it since only the count changes.
      if (full)
      {
         UpdatePrestigeLevel();
         UpdateName();
      }
      UpdateCountAndBenefit();
      // The cost depends on the count just loaded, so it must follow UpdateCountAndBenefit.
      CalcUpdateCost();
      UpdateAffordability();
      UpdateUpgradeButtonState();
      UpdateToolTips();
      UpdatePrestigeButtonState();

      switch (upgradeType)
      {
         case COOKIE_UPGRADE_TYPE.PRODUCTION:
            ProductionScreenController.Instance.UpdateUI();
            break;
         case COOKIE_UPGRADE_TYPE.WARFARE:
            WarfareScreenController.Instance.UpdateUI();
            break;
         case COOKIE_UPGRADE_TYPE.RESEARCH:
            ResearchScreenController.Instance.UpdateUI();
            break;
      }
   }
   
   void UpdatePrestigeLevel()
   {
      switch (upgradeType)
      {
         case COOKIE_UPGRADE_TYPE.PRODUCTION:
            prestigeLevel = (int) g.ProductionCookiePrestigeLevel;
            break;
         case COOKIE_UPGRADE_TYPE.WARFARE:
            prestigeLevel = (int) g.WarfareCookiePrestigeLevel;
            break;
         case COOKIE_UPGRADE_TYPE.RESEARCH:
            prestigeLevel = (int) g.ResearchCookiePrestigeLevel;
            break;
         default:
            prestigeLevel = 0;
            break;
      }
      
      basePrestigeCost = CalcBasePrestigeCost(prestigeLevel);
   }
   
   double CalcBasePrestigeCost(int pLevel)
   {
      // Level 0 gives 100 and level 1 gives 1e12, each level multiplying the base by 1e10.
      return 100 * Math.Pow(1e10, pLevel);
   }
   
   public void UpdateCountAndBenefit()
   {
      switch (upgradeType)
      {
         case COOKIE_UPGRADE_TYPE.PRODUCTION:
            upgradeCount = (int) g.ProductionCookieUpgradeCount;
            break;
         case COOKIE_UPGRADE_TYPE.WARFARE:
            upgradeCount = (int) g.WarfareCookieUpgradeCount;
            break;
         case COOKIE_UPGRADE_TYPE.RESEARCH:
            upgradeCount = (int) g.ResearchCookieUpgradeCount;
            break;
      }

      // Each upgrade adds 1% times 5 to the power of the prestige level: 10 upgrades give 1.1x at
      // level 0 and 1.5x at level 1. With no upgrades the benefit is exactly 1 and both labels are
      // hidden.
      Benefit = 1 + .01 * Math.Pow(5, prestigeLevel) * upgradeCount;
      if (Benefit > 1)
      {
         BenefitLabel.gameObject.SetActive(true);
         BenefitLabel.text = NumberFormatting.MegaFormat(Benefit) + "x";
         UpgradeCountLabel.text = "x" + NumberFormatting.MegaFormat(upgradeCount);
      }
      else
      {
         BenefitLabel.gameObject.SetActive(false);
         UpgradeCountLabel.text = string.Empty;
      }
   }

   public void CalcUpdateCost()
   {
      qtyToBuy = g.GetIntPlayerPref("USER_PREF_COOKIE_UPGRADE_QTY", 1);
      upgradeCost = CalcUpgradeCost(qtyToBuy, upgradeCount, basePrestigeCost);
   }
   
   void UpdateAffordability()
   {
      canAfford = g.Cookies >= upgradeCost;
   }
   
   double CalcUpgradeCost(int numberToBuy, int startingCount, double bpc)
   {
      // Sums one geometric term per upgrade bought: buying 10 from count 0 at base 100 costs 100 ×
      // (1 + 1.05 + … + 1.05^9) ≈ 1257.8. A quantity of zero gives 0.
      double sum = 0;

      for (int i = 0; i < numberToBuy; i++)
      {
         sum += Math.Pow(1.05, startingCount + i) * bpc;
      }
      return sum;
   }

   public void UpdateUpgradeButtonState()
   {
      // Rechecked here because the periodic refresh calls this method alone while the cookie total
      // keeps changing.
      canAfford = g.Cookies >= upgradeCost;
      sb.Length = 0;
        
      if (canAfford)
      {
         UpgradeButton.isEnabled = true; 
      }
      else
      {
         UpgradeButton.isEnabled = false;
         // The colour tag turns the cost text red while it is unaffordable.
         sb.Append("[FF4444]");
      }
      
      sb.Append(NumberFormatting.MegaFormat(upgradeCost));
      UpgradeCostLabel.text = sb.ToString();
   }

   void UpdateName()
   {
      int pLevel;
      
      switch (upgradeType)
      {
         case COOKIE_UPGRADE_TYPE.PRODUCTION:
            pLevel = (int) g.ProductionCookiePrestigeLevel;
            break;
         case COOKIE_UPGRADE_TYPE.WARFARE:
            pLevel = (int) g.WarfareCookiePrestigeLevel;
            break;
         case COOKIE_UPGRADE_TYPE.RESEARCH:
            pLevel = (int) g.ResearchCookiePrestigeLevel;
            break;
         default:
            pLevel = 0;
            break;
      }
         
      UpgradeNameLabel.text = NameForUpgradeType(upgradeType, pLevel);
   }
   
   string NameForUpgradeType(COOKIE_UPGRADE_TYPE type, int pLevel = 0)
   {
      sb.Length = 0;
      switch (type)
      {
         case COOKIE_UPGRADE_TYPE.PRODUCTION:
            sb.Append("Megawaves");
            break;
         case COOKIE_UPGRADE_TYPE.WARFARE:
            sb.Append("Slice Nukers");
            break;
         case COOKIE_UPGRADE_TYPE.RESEARCH:
            sb.Append("Kafinators");
            break;
      }
      
      if (pLevel > 0)
      {
         sb.Append(" ");
         // Level 0 gets no numeral; higher levels pass level + 1, so level 1 is shown with the
         // numeral for 2.
         sb.Append(SBUtils.RomanNumeralsForInt(pLevel+1));
      }
      
      return sb.ToString();
   }
   
   void UpdatePrestigeButtonState()
   {
      bool prestigeIsAvailable = upgradeCount >= PRESTIGE_TRIGGER;
      if (prestigeIsAvailable)
      {
         // This is called on every refresh while the count stays at or above the trigger.
         TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.PRODUCTION_UPGRADE_PRESTIGE_AVAILABLE);
         PrestigeButton.isEnabled = true; 
         PrestigeButton.gameObject.SetActive(true);
         
         // One upgrade from count 0 at the next level's base cost, so going from level 0 to 1
         // shows 1e12.
         var cost = CalcUpgradeCost(1, 0, CalcBasePrestigeCost(prestigeLevel + 1));
         var costString = NumberFormatting.MegaFormat(cost);
         PrestigeButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Prestige[-] your " + NameForUpgradeType(upgradeType, prestigeLevel) + 
            " into [00FF00]" + NameForUpgradeType(upgradeType, prestigeLevel+1) +
            "[-]! Prestiged Upgrades are more expensive (cost restarts at [00FF00]" + 
            costString + "[-]) but [00FF00]5x[-] more powerful per Prestige!"; 
      }
      else
      {
         PrestigeButton.isEnabled = false; 
         PrestigeButton.gameObject.SetActive(false);
      }
   }
   
   void UpdateToolTips()
   {
      // The name is built before sb is cleared because NameForUpgradeType clears and reuses the
      // same builder.
      var name = NameForUpgradeType(upgradeType, 0);
      
      sb.Length = 0;
      sb.Append("[00FF00]");
      sb.Append(name);
      sb.Append("[-]");
      sb.Append(" boost ");
      switch (upgradeType)
      {
         case COOKIE_UPGRADE_TYPE.PRODUCTION:
            sb.Append("Production");
            break;
         case COOKIE_UPGRADE_TYPE.WARFARE:
            sb.Append("Warfare");
            break;
         case COOKIE_UPGRADE_TYPE.RESEARCH:
            sb.Append("Research");
            break;
      }
      sb.Append(" ");
      sb.Append(PopulationController.Instance.CurrentSpecies.SpeciesName);
      sb.Append(".");

      if (upgradeCount > 0)
      {
         sb.Append("\n");
         sb.Append("[00FF00]");
         sb.Append(NumberFormatting.MegaFormat(upgradeCount));
         sb.Append("[-] = ");
         sb.Append("[00FF00]");
         sb.Append(NumberFormatting.MegaFormat(Benefit));
         sb.Append("x[-]");
      }
      
      AreaTooltip.TooltipText = sb.ToString();
      ButtonTooltip.TooltipText = sb.ToString();
   }
   
   public void UpgradeButtonPressed()
   {
      // Purchases are refused while any tutorial dialog sequence is running.
      if (TutorialController.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.NONE)
      {
         NotificationController.Instance.SpawnTryAgainLaterNotification();
         return;
      }

      UpdateAffordability();
      
      if (canAfford)
      {
         AudioController.PlaySelectSFX();
         switch (upgradeType)
         {
            case COOKIE_UPGRADE_TYPE.PRODUCTION:
               g.ProductionCookieUpgradeCount += qtyToBuy;
               break;
            case COOKIE_UPGRADE_TYPE.WARFARE:
               g.WarfareCookieUpgradeCount += qtyToBuy;
               break;
            case COOKIE_UPGRADE_TYPE.RESEARCH:
               g.ResearchCookieUpgradeCount += qtyToBuy;
               break;
         }

         // The count is raised before cookies are deducted; UpdateUI(false) then reloads the count
         // and prices the next purchase from it.
         g.UpdateCookies(-(double)upgradeCost, true, false);
         UpdateUI(false);
         TweenIconScale.ResetToBeginning();
         TweenIconScale.PlayForward();
      }
   }
   
   public void PrestigeButtonPressed()
   {
      // Rejects the press by count alone, whatever the button's enabled state.
      if (upgradeCount < PRESTIGE_TRIGGER) return;
      if (TutorialController.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.NONE)
      {
         NotificationController.Instance.SpawnTryAgainLaterNotification();
         return;
      }
      PrestigeButton.isEnabled = false;
      Prestige();
   }
   
   void Prestige()
   {
      switch (upgradeType)
      {
         case COOKIE_UPGRADE_TYPE.PRODUCTION:
            g.ProductionCookiePrestigeLevel++;
            g.ProductionCookieUpgradeCount = 0;
            break;
         case COOKIE_UPGRADE_TYPE.WARFARE:
            g.WarfareCookiePrestigeLevel++;
            g.WarfareCookieUpgradeCount = 0;
            break;
         case COOKIE_UPGRADE_TYPE.RESEARCH:
            g.ResearchCookiePrestigeLevel++;
            g.ResearchCookieUpgradeCount = 0;
            break;
      }

      // A full refresh reloads the new level, base cost and name; with the count now 0 the
      // prestige button is hidden again.
      UpdateUI(true);
   }
}
