/*
 * Runs the potions button. Opening it builds a pooled pop-up menu of the potion types the player
 * holds or has used before, and picking an entry calls the matching private Use method. Each Use
 * method re-checks its count, spends one potion through ConsumePotion, raises a usage stat, logs
 * an analytics event and triggers the effect on another controller. The public TryToUse methods
 * let other code fire a potion directly and report whether it was used. When PotionCountChanged is
 * called, it refreshes the total label and passes the type on to every listener in
 * OnPotionCountChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PotionsMenuController : Singleton<PotionsMenuController>, IActionMenu
{
    public PotionsMenuController()
    {

    }

    /// <summary>
    /// PotionCountChanged runs these listeners in list order with the changed potion type. The list
    /// is public, so other code adds and removes entries directly.
    /// </summary>
    public System.Collections.Generic.List<System.Action<POTION_TYPE>> OnPotionCountChanged = new System.Collections.Generic.List<Action<POTION_TYPE>>();
    public PotionsMenuActionMenuController PotionsMenuActionMenuControllerPrefab;
    public UIButton PotionsMenuButton;
    public UIWidget PotionsMenuIcon;
    public UILabel PotionsCountLabel;
    /// <summary>
    /// Holds the menu currently shown, or null when none is open. OpenActionMenu uses it as a
    /// toggle, and ActionMenuClosed clears it.
    /// </summary>
    private PotionsMenuActionMenuController PotionsMenuActionMenuController;

    protected override void Awake()
    {
        base.Awake();
        PotionsMenuButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Potions![-] Speed up time itself, recharge your Energy, etc.";
    }

    protected override void GameStateChanged(GameState gs)
    {
        base.GameStateChanged(gs);
        // Recomputes the total on every game state change, so the label does not depend only on
        // PotionCountChanged being called.
        this.UpdateCountLabel();
    }

    public void ActionMenuClosed()
    {
        // This is passed to OpenMenu as the close callback, so the next OpenActionMenu call builds
        // a fresh menu instead of closing a stale one.
        this.PotionsMenuActionMenuController = null;
    }

    public void OpenActionMenu()
    {
        // A second press while the menu is open closes it rather than opening another.
        if (this.PotionsMenuActionMenuController != null)
        {
            this.PotionsMenuActionMenuController.CloseMenu(false);
        }
        else
        {
            this.PotionsMenuActionMenuController = this.PotionsMenuActionMenuControllerPrefab.GetPooledInstance<PotionsMenuActionMenuController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
            List<PotionsActionItem> actionItems = new List<PotionsActionItem>();
            // A type is listed if at least one potion is held or its matching used stat is above
            // zero, so a type once tried stays visible at count zero. For example, zero energy
            // potions with a stat of 3 still lists ENERGY, and picking it does nothing because
            // UseEnergyPotion checks the count itself.
            if ((int)g.PotionCountEnergy > 0 || (double)g.GetPlayerStat(PLAYER_STAT_TYPE.ENERGY_POTIONS_USED).StatValue > 0.0)
            {
                actionItems.Add(new PotionsActionItem(new Action(UseEnergyPotion), POTION_TYPE.ENERGY));
            }
            if ((int)g.PotionCountBreeding > 0 || (double)g.GetPlayerStat(PLAYER_STAT_TYPE.GENE_GENIE_POTIONS_USED).StatValue > 0.0)
            {
                actionItems.Add(new PotionsActionItem(new Action(UseBreedingPotion), POTION_TYPE.BREEDING));
            }
            if ((int)g.PotionCountHotMinute > 0 || (double)g.GetPlayerStat(PLAYER_STAT_TYPE.HOT_MINUTE_POTIONS_USED).StatValue > 0.0)
            {
                actionItems.Add(new PotionsActionItem(new Action(UseHotMinutePotion), POTION_TYPE.HOT_MINUTE));
            }
            if ((int)g.PotionCountFarsight > 0 || (double)g.GetPlayerStat(PLAYER_STAT_TYPE.FARSIGHT_POTIONS_USED).StatValue > 0.0)
            {
                actionItems.Add(new PotionsActionItem(new Action(UseFarsightPotion), POTION_TYPE.FARSIGHT));
            }
            // The time warp count and the molten sands stat both feed the MOLTEN_SAND entry.
            if ((int)g.PotionCountTimeWarp > 0 || (double)g.GetPlayerStat(PLAYER_STAT_TYPE.MOLTEN_SANDS_POTIONS_USED).StatValue > 0.0)
            {
                actionItems.Add(new PotionsActionItem(new Action(UseMoltenSandPotion), POTION_TYPE.MOLTEN_SAND));
            }
            // Init receives the button's widget and the entries before OpenMenu shows the menu
            // with ActionMenuClosed as its close callback.
            this.PotionsMenuActionMenuController.Init(this.PotionsMenuButton.GetComponent<UIWidget>(), actionItems);
            this.PotionsMenuActionMenuController.OpenMenu(new Action(ActionMenuClosed));
        }
    }

    public bool TryToUseEnergyPotion()
    {
        // Refuses when energy is already at its limit. For example, energy 50 of 50 returns false
        // and keeps the potion.
        if ((int)g.PotionCountEnergy > 0 && (float)g.Energy < (float)g.EnergyLimit)
        {
            this.UseEnergyPotion();
            return true;
        }
        return false;
    }

    private void UseEnergyPotion()
    {
        // This guard covers the menu path, which can list this entry while the count is zero.
        if ((int)g.PotionCountEnergy <= 0)
            return;
        // The potion is spent first, then the stat, the analytics event, the notification and the
        // effect follow.
        this.ConsumePotion("com.norlafen.slurpyderpy.energypotions");
        g.IncrementPlayerStat(PLAYER_STAT_TYPE.ENERGY_POTIONS_USED, 1.0);
        string name = "USED POTION";
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("potion", "wall bouncer");
        AnalyticsHelper.LogEvent(name, dictionary);
        Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Wall Bouncer!", "potion energy", SFX_TYPE.NONE, false));
        Singleton<PowersController>.Instance.WallBouncerTriggered();
    }

    public bool TryToUseBreedingPotion()
    {
        if ((int)g.PotionCountBreeding > 0)
        {
            this.UseBreedingPotion();
            return true;
        }
        return false;
    }

    private void UseBreedingPotion()
    {
        if ((int)g.PotionCountBreeding <= 0)
            return;
        this.ConsumePotion("com.norlafen.slurpyderpy.breedingpotions");
        g.IncrementPlayerStat(PLAYER_STAT_TYPE.GENE_GENIE_POTIONS_USED, 1.0);
        string name = "USED POTION";
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("potion", "gene genie");
        AnalyticsHelper.LogEvent(name, dictionary);
        Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Gene Genie!", "potion breeding", SFX_TYPE.NONE, false));
        // Adds 20 to GeneGenieSpawns, converting to int for the sum and back to the obscured type
        // for storage.
        g.GeneGenieSpawns = (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)((int)g.GeneGenieSpawns + 20);
        Singleton<PowersController>.Instance.AddGeneGeniePowerTimer();
    }

    public bool TryToUseHotMinutePotion()
    {
        if ((int)g.PotionCountHotMinute > 0)
        {
            this.UseHotMinutePotion();
            return true;
        }
        return false;
    }

    private void UseHotMinutePotion()
    {
        if ((int)g.PotionCountHotMinute <= 0)
            return;
        this.ConsumePotion("com.norlafen.slurpyderpy.hotminutepotions");
        g.IncrementPlayerStat(PLAYER_STAT_TYPE.HOT_MINUTE_POTIONS_USED, 1.0);
        string name = "USED POTION";
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("potion", "hot minute");
        AnalyticsHelper.LogEvent(name, dictionary);
        Singleton<PowersController>.Instance.HotMinuteTriggered();
    }

    public bool TryToUseFarsightPotion()
    {
        // Refused once the warfare map is fully revealed, since the effect only reveals unscouted
        // tiles.
        if ((int)g.PotionCountFarsight > 0 && !WarfareScreenController.Instance.WarfareHexGridController.MapRevealed())
        {
            this.UseFarsightPotion();
            return true;
        }
        return false;
    }

    private void UseFarsightPotion()
    {
        if ((int)g.PotionCountFarsight <= 0)
            return;
        this.ConsumePotion("com.norlafen.slurpyderpy.farsightpotions");
        g.IncrementPlayerStat(PLAYER_STAT_TYPE.FARSIGHT_POTIONS_USED, 1.0);
        string name = "USED POTION";
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("potion", "farsight");
        AnalyticsHelper.LogEvent(name, dictionary);
        WarfareScreenController.Instance.WarfareHexGridController.RevealUnscoutedTiles();
    }

    /// <summary>
    /// The time warp count backs the potion that the private method and its analytics event call
    /// molten sand.
    /// </summary>
    public bool TryToUseTimeWarpPotion()
    {
        if ((int)g.PotionCountTimeWarp > 0)
        {
            this.UseMoltenSandPotion();
            return true;
        }
        return false;
    }

    private void UseMoltenSandPotion()
    {
        if ((int)g.PotionCountTimeWarp <= 0)
            return;
        this.ConsumePotion("com.norlafen.slurpyderpy.timewarppotions");
        g.IncrementPlayerStat(PLAYER_STAT_TYPE.MOLTEN_SANDS_POTIONS_USED, 1.0);
        string name = "USED POTION";
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("potion", "molten sand");
        AnalyticsHelper.LogEvent(name, dictionary);
        Singleton<PowersController>.Instance.TimeWarpTriggered(3600);
    }

    private void ConsumePotion(string potionIAPID)
    {
        // Every Use method spends exactly one potion here, lowering the count tied to the given
        // purchase identifier.
        g.UpdatePotionCount(-1, potionIAPID, false);
    }

    public void PotionCountChanged(POTION_TYPE p)
    {
        // The label is refreshed before listeners run, so a listener reading it sees the new
        // total.
        this.UpdateCountLabel();
        foreach (Action<POTION_TYPE> onPotionCountChanged in this.OnPotionCountChanged)
            onPotionCountChanged(p);
    }

    private void UpdateCountLabel()
    {
        // Shows the sum of all five counts. For example, 2 energy plus 1 farsight and none of the
        // others gives 3. Adding string.Empty only turns the number into text.
        this.PotionsCountLabel.text = string.Empty + ((int)g.PotionCountEnergy + (int)g.PotionCountBreeding + (int)g.PotionCountFarsight + (int)g.PotionCountHotMinute + (int)g.PotionCountTimeWarp).ToString();
    }
}
