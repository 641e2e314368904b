/*
 * Coordinates the three cookie upgrade rows (production, warfare, research) and their shared
 * buy-quantity button. InitUI caches the game state, which the quantity methods need, before
 * initialising each row. After that, Update refreshes the rows' affordability every tenth of a
 * second while the production screen is showing. The quantity button cycles a stored player
 * preference that each row reads when it recalculates its cost.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

public class CookieUpgradeController : MonoBehaviour
{
   public ProductionUpgradeItemController ProductionUpgradeController;
   public ProductionUpgradeItemController WarfareUpgradeController;
   public ProductionUpgradeItemController ResearchUpgradeController;
   public UILabel QtyToBuyLabel;
   
   float timeSinceUpdate;
   float updateFrequency = 0.1f;
   GameState g;
   
   public void InitUI()
   {
      g = DataController.Instance.CurrentGameState;
      ProductionUpgradeController.InitUI();
      WarfareUpgradeController.InitUI();
      ResearchUpgradeController.InitUI();
      UpdateQtyButtonState();
   }
   
   void Update()
   {
      // Unscaled time keeps the refresh ticking even when the game's time scale is slowed or zero.
      timeSinceUpdate += Time.unscaledDeltaTime;
      
      if (timeSinceUpdate > updateFrequency
         && GlobalUIController.Instance.CurrentScreenController.GameScreen == GAME_SCREEN.PRODUCTION_SCREEN)
      {
         timeSinceUpdate = 0;
         UpdateUpgradeButtonStates();
      }
   }
   
   public void UpdateUpgradeButtonStates()
   {
      ProductionUpgradeController.UpdateUpgradeButtonState();
      WarfareUpgradeController.UpdateUpgradeButtonState();
      ResearchUpgradeController.UpdateUpgradeButtonState();
   }
   
   public void BuyQtyButtonPressed()
   {
      AudioController.PlaySelectSFX();
      var qty = g.GetIntPlayerPref("USER_PREF_COOKIE_UPGRADE_QTY", 1);
      // Cycles 1, 10, 100, 500 and back to 1; a stored value outside these four is left unchanged.
      if (qty == 500)
      {
         g.SetIntPlayerPref("USER_PREF_COOKIE_UPGRADE_QTY", 1);
      }
      else if (qty == 1)
      {
         g.SetIntPlayerPref("USER_PREF_COOKIE_UPGRADE_QTY", 10);
      }
      else if (qty == 10)
      {
         g.SetIntPlayerPref("USER_PREF_COOKIE_UPGRADE_QTY", 100);
      }
      else if (qty == 100)
      {
         g.SetIntPlayerPref("USER_PREF_COOKIE_UPGRADE_QTY", 500);
      }

      UpdateQtyButtonState();
      // Each row must recalculate its cost for the new quantity before its button state is redrawn
      // from that cost.
      ProductionUpgradeController.CalcUpdateCost();
      ProductionUpgradeController.UpdateUpgradeButtonState();
      
      WarfareUpgradeController.CalcUpdateCost();
      WarfareUpgradeController.UpdateUpgradeButtonState();
      
      ResearchUpgradeController.CalcUpdateCost();
      ResearchUpgradeController.UpdateUpgradeButtonState();
   }
   
   void UpdateQtyButtonState()
   {
      var qty = g.GetIntPlayerPref("USER_PREF_COOKIE_UPGRADE_QTY", 1);
      QtyToBuyLabel.text = "Buy\n" + qty + "x";
   }
   
}
