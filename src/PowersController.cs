/*
 * Runs the game's powers: triggering them from the menu or from saved state, tracking their
 * remaining time in g.ActivePowers, and keeping a pooled on-screen timer for each active power in
 * PowerTimerControllers. Timed powers go through TimerPowerTriggered, which adds or extends the
 * active entry, spawns a timer, stores the power's adjusted benefit into the matching multiplier
 * field and then charges energy through PowerTriggered. PowerEnded undoes this by resetting the
 * multiplier to 1, pooling the timer and removing the active entry. Time warp is driven by a
 * coroutine that feeds game seconds to OnTimeWarpTimeConsume listeners. The reaper, angel and
 * general auto actions are switched and stored through player prefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowersController : Singleton<PowersController>, IActionMenu {

  public PowerActionMenuController PowersActionMenuPrefab;
  public PowerActionButtonController PowersActionButtonPrefab;
  public UIWidget PowersMenuButton;
  /// <summary>
  /// Holds at most one timer per power type; SpawnTimer checks for an existing entry before adding,
  /// and PowerEnded removes it.
  /// </summary>
  public List<PowerTimerController> PowerTimerControllers = new List<PowerTimerController>();
  public PowerTimerController PowerTimerPrefab;
  public UIGrid PowerTimerGrid;

  /// <summary>
  /// Listeners are invoked in index order; PowerTriggered calls OnPowerTriggered after energy is
  /// charged, and PowerEnded calls OnPowerEnded as its last step.
  /// </summary>
  public List<System.Action<POWER_TYPE>> OnPowerTriggered = new List<System.Action<POWER_TYPE>>();
  public List<System.Action<POWER_TYPE>> OnPowerEnded = new List<System.Action<POWER_TYPE>>();
  /// <summary>
  /// Each listener receives the seconds to add and two flags, which AddGameTime always passes as
  /// true.
  /// </summary>
  public List<System.Action<float, bool, bool>> OnTimeWarpTimeConsume = new List<System.Action<float, bool, bool>>();
  /// <summary>
  /// These multipliers sit at 1 while their power is inactive; TimerPowerTriggered writes the
  /// power's AdjustedBenefit into them and PowerEnded sets them back to 1.
  /// </summary>
  public float WoohooJuiceBenefitMultiplier = 1f;
  public float SugarRushBenefitMultiplier = 1f;
  public float WallBouncerBenefitMultiplier = 1f;
  public float WarSongBenefitMultiplier = 1f;
  public float HeartBurnBenefitMultiplier = 1f;
  public float BootCampBenefitMultiplier = 1f;
  public float HotMinuteBenefitMultiplier = 1f;
  /// <summary>
  /// Starts true, and is set true again on a game state change and when a new time warp begins, so
  /// each warp waits for ToggleTimeWarpPause before it consumes time.
  /// </summary>
  public bool TimeWarpPaused = true;

  public bool FirstStrikeActive = false;
  public bool ReaperEnabled  = false;
  /// <summary>
  /// Both modes use 0 for off; EnableAngel treats 1 as promoting the best Derp, and EnableGeneral
  /// treats 1 as cautious; any other value means green stats only or aggressive.
  /// </summary>
  public int AngelMode = 0;
  public int GeneralMode = 0;

  /// <summary>
  /// Seconds between timer ticks; Update accumulates frame time until it reaches this value and
  /// then passes the whole sum.
  /// </summary>
  float powerTimerTickFrequency = 0.1f;
  private float timeSincePowerTimersTick = 0f;
  /// <summary>
  /// Non-null only while the menu is open; OpenActionMenu uses it to toggle, and ActionMenuClosed
  /// clears it.
  /// </summary>
  private PowerActionMenuController PowersActionMenuController;

  protected override void Awake()
  {
    base.Awake();
    // Both subscriptions need the DataController and ResearchScreenController instances to exist
    // already when this Awake runs.
    DataController.Instance.OnPostGameLoaded.Add(PostGameLoaded);
    ResearchScreenController.Instance.OnResearchComplete.Add(ResearchComplete);
  }

  public void SetPowersTooltip()
  {
    TooltipTool tt = PowersMenuButton.GetComponent<TooltipTool>();
    if(tt != null)
    {
      // Energy regen is shown as 0.5 per second scaled by both multipliers, e.g. 0.5 × 2 × 3 =
      // 3/s.
      tt.TooltipText = "[00FF00]Powers![-]\nUnlock more Powers via Research, consume Energy to trigger awesome effects!" +
      "\n\nEnergy Regen: [0C98D4]" + NumberFormatting.MegaFormat(0.5f * g.ResearchEnergyRegenRateMultiplier * WallBouncerBenefitMultiplier) + "/s[-]";
    }
  }

  public void ResetPowers(bool resetNonPlayerPowers = false)
  {
    //reset effects of powers when reloading
    for(int i = PowerTimerControllers.Count - 1; i >= 0; i--)
    {
      // Iterates backwards because PowerEnded removes the entry from PowerTimerControllers;
      // walking forward would skip the element after each removal.
      PowerTimerController ptc = PowerTimerControllers[i];
      POWER_TYPE pt = ptc.power.PowerType;

      if(pt == POWER_TYPE.TIME_WARP)
      {
        // With resetNonPlayerPowers, StopAllCoroutines halts ConsumeTimeWarp, along with any other
        // coroutine on this component, before the warp is ended; otherwise the time warp keeps
        // running across the reset.
        if(resetNonPlayerPowers)
          StopAllCoroutines();
        else
          continue;
      }
      else if (pt == POWER_TYPE.HOT_MINUTE || pt == POWER_TYPE.GENE_GENIE || pt == POWER_TYPE.WALL_BOUNCER)
      { //these powers should NOT be reset here
        // Hot minute, gene genie and wall bouncer survive a plain reset and are ended only when
        // resetNonPlayerPowers is true.
        if (!resetNonPlayerPowers)
          continue;
      }

      PowerEnded(ptc.power.PowerType, false);
    }
  }

  public void ResetAutoActions()
  {
    // Each call passes notifyPlayer false, so no notifications appear, but the Enable methods
    // still write the off value 0 to player prefs for any of these powers already unlocked.
    FirstStrikeActive = false;
    EnableGeneral(0, false);
    EnableReaper(false, false);
    EnableAngel(0, false);
  }

  void Update()
	{
    // While progress is paused the accumulator does not advance, so paused time is never counted
    // against power timers.
    if (GameController.Instance.PauseProgress == true)
      return;

    if (g != null)
    {
      //power timers that need to tick down regardless of player progress
      timeSincePowerTimersTick += RealTime.deltaTime;
      // For example, with frames of 0.04 s the sum reaches 0.12 on the third frame;
      // UpdatePowerTimers(0.12) runs and the sum restarts at 0, so time past the threshold is
      // passed along rather than lost.
      if (timeSincePowerTimersTick >= powerTimerTickFrequency)
      {
        UpdatePowerTimers(timeSincePowerTimersTick);
        timeSincePowerTimersTick = 0f;
      }
    }
	}

  public void PowerEnded(POWER_TYPE powerType, bool notifyPlayer)
  {
    // Powers without a multiplier field, such as time warp or gene genie, skip straight to
    // removal.
    switch (powerType)
    {
      case POWER_TYPE.BOOT_CAMP: BootCampBenefitMultiplier = 1f; break;
      case POWER_TYPE.HEART_BURN: HeartBurnBenefitMultiplier = 1f; break;
      case POWER_TYPE.WOOHOO_JUICE: WoohooJuiceBenefitMultiplier = 1f; break;
      case POWER_TYPE.WAR_SONG: WarSongBenefitMultiplier = 1f; break;
      case POWER_TYPE.SUGAR_RUSH: SugarRushBenefitMultiplier = 1f; break;
      // The energy regen text depends on this multiplier, so the tooltip is rebuilt.
      case POWER_TYPE.WALL_BOUNCER: WallBouncerBenefitMultiplier = 1f; SetPowersTooltip(); break;
      case POWER_TYPE.HOT_MINUTE: HotMinuteBenefitMultiplier = 1f; break;
      case POWER_TYPE.FIRST_STRIKE: FirstStrikeActive = false; break;
    }

    // Only the first matching timer and active entry are removed, which fits the one-per-type rule
    // kept by SpawnTimer and TimerPowerTriggered.
    PowerTimerController existingPowerTimerItem = PowerTimerControllers.Find(i => i.power.PowerType == powerType);
    if (existingPowerTimerItem != null)
    {
      existingPowerTimerItem.ReturnToPool();
      PowerTimerControllers.Remove(existingPowerTimerItem);
      // Re-lays the grid so the remaining timers can grow back toward full cell height.
      SetPowerTimersGridHeightAndReposition();
    }

    ActivePowerItem existingItem = g.ActivePowers.Find(i => i.PowerType == powerType);
    if (existingItem != null)
      g.ActivePowers.Remove(existingItem);

    for(int i = 0; i < OnPowerEnded.Count; i++)
    {
      OnPowerEnded[i](powerType);
    }
  }

  void UpdatePowerTimers(float deltaTime)
  {
    for(int i = 0; i < PowerTimerControllers.Count; i++)
    {
      PowerTimerController ptc = PowerTimerControllers[i];
      ptc.UpdateTimer(deltaTime, false);
    }
  }

  void PowerTriggered(Power p, bool updateEnergy)
  {
    if (updateEnergy)
    {
      // Energy is charged as a negative delta; an updateEnergy of false, as when restoring saved
      // powers, skips both the charge and the stats.
      g.UpdateEnergy(-p.PowerCost, true, p.PowerCost > 0);

      if (p.PowerCost > 0)
      {
        g.IncrementPlayerStat(PLAYER_STAT_TYPE.ENERGY_CONSUMED, p.PowerCost);
        g.IncrementPlayerStat(PLAYER_STAT_TYPE.POWERS_USED, 1d);
        // After spending, a balance below 10 opens the out-of-energy dialog.
        if (g.Energy < 10)
          TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.ERROR_OUT_OF_ENERGY);
      }
    }

    for(int i = 0; i < OnPowerTriggered.Count; i++)
    {
      OnPowerTriggered[i](p.PowerType);
    }
  }

  //updates multipliers of active powers
  public void UpdateActivePowerMultipliers()
  {
    // Only refreshes powers whose timer is present; hot minute and wall bouncer are not recomputed
    // here.
    UpdatePowerMultiplier(ref WoohooJuiceBenefitMultiplier, POWER_TYPE.WOOHOO_JUICE);
    UpdatePowerMultiplier(ref SugarRushBenefitMultiplier, POWER_TYPE.SUGAR_RUSH);
    UpdatePowerMultiplier(ref WarSongBenefitMultiplier, POWER_TYPE.WAR_SONG);
    UpdatePowerMultiplier(ref HeartBurnBenefitMultiplier, POWER_TYPE.HEART_BURN);
    UpdatePowerMultiplier(ref BootCampBenefitMultiplier, POWER_TYPE.BOOT_CAMP);
    GlobalUIController.Instance.CurrentScreenController.UpdateUI();
  }  

  void UpdatePowerMultiplier(ref float multiplier, POWER_TYPE pt)
  {
    PowerTimerController ptc = PowerTimerControllers.Find(i => i.power.PowerType == pt);
    if (ptc != null)
    {
      //update power multiplier
      multiplier = DataController.Instance.GameData.Powers.Find(i => i.PowerType == pt).AdjustedBenefit();

      //update power timer tooltip
      ptc.UpdateTooltip();
    }
  }

  public IEnumerator ConsumeTimeWarp()
  {
    // The first time warp ever pauses progress and shows its dialog; the loop below then waits
    // until progress resumes.
    if (!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.TIME_WARP))
    {
      TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.TIME_WARP);
      GameController.Instance.PauseProgress = true;
    }

    ActivePowerItem api = g.ActivePowers.Find(i => i.PowerType == POWER_TYPE.TIME_WARP);
    float secondsOfTimeWarpToConsumePerFrame = 0f;

    // This coroutine only reads ActiveTimeRemaining, so the loop ends only when other code lowers
    // it to zero or below, or when StopAllCoroutines in ResetPowers halts it.
    while (api.ActiveTimeRemaining > 0f)
    {
      //if dialog is open, or we're paused, we should wait until they're gone...
      if (TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.NONE &&
          GameController.Instance.PauseProgress == false &&
          TimeWarpPaused == false)
      {
        //ramp up from 3s/frame to 30s/frame, so that the early game isn't instantly skipped through
        secondsOfTimeWarpToConsumePerFrame = Mathf.Min(30, (int)(api.ActiveTimeRemaining / (1000f)));
        // For example, 12500 s remaining gives (int)12.5 = 12 s per frame; 2000 s gives 2, which
        // is raised to 3; 50000 s gives 50, which is capped at 30.
        secondsOfTimeWarpToConsumePerFrame = Mathf.Max(3f, secondsOfTimeWarpToConsumePerFrame);

        AddGameTime(secondsOfTimeWarpToConsumePerFrame);
        yield return Yielders.EndOfFrame;
      }
      else
      {
        // While blocked, it polls every 0.1 s instead of every frame.
        yield return Yielders.WaitFor(0.1f);
      }
    }

    yield return null;
  }

  public void AddGameTime(float time)
  {
    // A call made while paused is dropped, not queued; ConsumeTimeWarp calls this only when
    // unpaused.
    if (TimeWarpPaused || GameController.Instance.PauseProgress)
      return;

    for(int i = 0; i < OnTimeWarpTimeConsume.Count; i++)
    {
      OnTimeWarpTimeConsume[i](time, true, true);
    }
  }

  public void SpawnTimer(Power p)
  {
    PowerTimerController ptc = PowerTimerControllers.Find(i => i.power.PowerType == p.PowerType);
    if(ptc == null)
    {
      // New timers come from the pool, parented under the grid, and the grid is then re-laid for
      // the new count.
      ptc = PowerTimerPrefab.GetPooledInstance<PowerTimerController>(PowerTimerGrid.transform);
      ptc.InitWithPower(p);
      PowerTimerControllers.Add(ptc);
      SetPowerTimersGridHeightAndReposition();
    }
  }

  void SetPowerTimersGridHeightAndReposition()
  {
    int cellHeight = 130;

    if(PowerTimerControllers.Count > 0)
    {
      // Cells shrink to fit all timers into the widget height using integer division: 390 px with
      // 4 timers gives 97; with 2 timers it gives 195, capped to 130.
      PowerTimerGrid.cellHeight = Mathf.Min(cellHeight, PowerTimerGrid.GetComponent<UIWidget>().height / PowerTimerControllers.Count);
    }
    else
    {
      PowerTimerGrid.cellHeight = cellHeight;
    }
    
    PowerTimerGrid.Reposition();
  }
  public void InstaBreedTriggered()
  {
    Power p = DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.INSTA_BREED);

    PopulationController.Instance.SpawnCreature(SEX.NONE);

    // Insta breed always charges energy, whereas patch up passes its updateEnergy flag through.
    PowerTriggered(p, true);
    g.IncrementPlayerStat(PLAYER_STAT_TYPE.DERPS_SUMMONED, 1d);
  }

  public void PatchUpTriggered()//wrapper function so that the UnityEvent stuff can call this
  {
    PatchUpTriggered(true);
  }

  public void PatchUpTriggered(bool updateEnergy)
  {
    Power p = DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.PATCH_UP);

    for(int i = 0; i < g.Creatures.Count; i++)
    {
      Creature c = g.Creatures[i];
      // Only damaged creatures that are still alive are healed; any with CurrentHP of 0 or below
      // are skipped.
      if (c.MaxHP > c.CurrentHP && c.CurrentHP > 0)
        c.CompletelyHealUp();
    }

    PowerTriggered(p, updateEnergy);
  }

  public void TimeWarpTriggered(int duration)
  {
    Debug.Log("TW triggered with " + SBUtils.FormatSecondsAsTimeString(duration));
    // For example, a 3600 s warp with a 0.5 RAD benefit becomes (int)(3600 × 1.5) = 5400 s.
    float durationIncreaseFromRad = 1f + (float)PopulationController.Instance.RADBenefits[RAD_TYPE.LONGER_TIME_WARPS];
    duration = (int)(duration * durationIncreaseFromRad);

    Power p = DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.TIME_WARP);
    // Stored on the shared power data, so later reads of this power's Duration see the scaled
    // value.
    p.Duration = duration;

    ActivePowerItem api = g.ActivePowers.Find(i => i.PowerType == POWER_TYPE.TIME_WARP);

    //if time warp is starting from scratch, pause it
    if (api == null)
      TimeWarpPaused = true;

    // Because a fresh warp is paused above, TimerPowerTriggered also skips its start notification.
    TimerPowerTriggered(POWER_TYPE.TIME_WARP, true);
  }

  public void HotMinuteTriggered()
  {
    TimerPowerTriggered(POWER_TYPE.HOT_MINUTE, true, ref HotMinuteBenefitMultiplier);
  }

  public void WallBouncerTriggered()
  {
    TimerPowerTriggered(POWER_TYPE.WALL_BOUNCER, true, ref WallBouncerBenefitMultiplier);
    // Refreshes the energy regen text with the new multiplier.
    SetPowersTooltip();
  }

  public void WarSongTriggered()
  {
    TimerPowerTriggered(POWER_TYPE.WAR_SONG, true, ref WarSongBenefitMultiplier);
  }

  public void LovePotionTriggered()
  {
    TimerPowerTriggered(POWER_TYPE.WOOHOO_JUICE, true, ref WoohooJuiceBenefitMultiplier);
  }

  public void BootCampTriggered()
  {
    TimerPowerTriggered(POWER_TYPE.BOOT_CAMP, true, ref BootCampBenefitMultiplier);
  }

  public void SugarRushTriggered()
  {
    TimerPowerTriggered(POWER_TYPE.SUGAR_RUSH, true, ref SugarRushBenefitMultiplier);
  }

  public void HeartBurnTriggered()
  {
    TimerPowerTriggered(POWER_TYPE.HEART_BURN, true, ref HeartBurnBenefitMultiplier);
  }

  public void FirstStrikeTriggered()
  {
    FirstStrikeActive = true;
    TimerPowerTriggered(POWER_TYPE.FIRST_STRIKE, true);
  }

  void TimerPowerTriggered(POWER_TYPE powerType, bool playerTriggered)
  {
    // Throwaway target for powers with no multiplier field, such as first strike and time warp.
    float multiplier = 0f;
    TimerPowerTriggered(powerType, playerTriggered, ref multiplier);
  }

  void TimerPowerTriggered(POWER_TYPE powerType, bool playerTriggered, ref float multiplier)
  {
    // Hot minute, time warp and wall bouncer may run without being unlocked; any other locked
    // power only has its multiplier forced to 1.
    if(!g.UnlockedPowers.Contains(powerType) && powerType != POWER_TYPE.HOT_MINUTE && powerType != POWER_TYPE.TIME_WARP && powerType != POWER_TYPE.WALL_BOUNCER)
    {
      multiplier = 1f;
      return; //don't trigger powers that are NOT unlocked 
    }

    Power p = DataController.Instance.GameData.Powers.Find(i => i.PowerType == powerType);

    ActivePowerItem existingItem = g.ActivePowers.Find(i => i.PowerType == powerType);
    if (existingItem == null)
    {
      // The notification is skipped for war song, and for a time warp created while paused.
      if(powerType != POWER_TYPE.WAR_SONG)
      {
        if (powerType != POWER_TYPE.TIME_WARP || PowersController.Instance.TimeWarpPaused == false) //dont spawn notification for paused time warp
          NotificationController.Instance.SpawnNotification(new Notification(p.PowerName + "!", p.PowerSpriteName));
      }

      // New entries start at 0 s; the duration is added below only when the player triggered the
      // power.
      existingItem = new ActivePowerItem(p.PowerType, 0f);
      g.ActivePowers.Add(existingItem); //new power timer, so add!
    }

    if (playerTriggered)
    {
      // Stacks onto the remaining time, treating a negative remainder as 0; e.g. 3000 s left plus
      // 900 s gives 3900, which is cut to 3600 with a max-time notice (none for war song). Time
      // warp has no cap.
      existingItem.ActiveTimeRemaining = Mathf.Max(0f, existingItem.ActiveTimeRemaining) + p.AdjustedDuration();
      if(powerType != POWER_TYPE.TIME_WARP && existingItem.ActiveTimeRemaining > 3600f)
      {
        existingItem.ActiveTimeRemaining = Mathf.Min(3600, existingItem.ActiveTimeRemaining);
        if(powerType != POWER_TYPE.WAR_SONG)
          NotificationController.Instance.SpawnNotification(new Notification(p.PowerName + " Max Time Hit!", p.PowerSpriteName));
      }
    }

    PowerTimerController existingPowerTimerItem = PowerTimerControllers.Find(i => i.power.PowerType == powerType);
    if(existingPowerTimerItem == null)
    {
      // The time warp coroutine starts only when its timer is first created, so retriggering an
      // active warp only extends its time.
      SpawnTimer(p);
      if(powerType == POWER_TYPE.TIME_WARP)
      {
        StartCoroutine(ConsumeTimeWarp());
      }
    }
    else //reset the seconds timer on this power timer
    {
      // Runs the existing timer's update with no elapsed time, so nothing counts down here.
      existingPowerTimerItem.UpdateTimer(0f, false);
    }

    // Restored and retriggered powers both get their multiplier rewritten from the current
    // adjusted benefit.
    multiplier = p.AdjustedBenefit();

    //update energy, etc., etc.
    PowerTriggered(p, playerTriggered);
  }

  public void EnableReaper(bool enabled, bool notifyPlayer)
  {
    ReaperEnabled = enabled;

    // The preference is stored only once the reaper is unlocked, while ReaperEnabled is set
    // regardless.
    if(g.UnlockedPowers.Contains(POWER_TYPE.REAPER))
      g.SetIntPlayerPref("USER_PREF_REAPER_ENABLED", enabled == false ? 0 : 1);


    PopulationController.Instance.AutoActionCheck();

    if (notifyPlayer)
    {
      NotificationController.Instance.SpawnNotification(new Notification("Reaper " + (enabled == false ? "disabled" : "enabled"), "reaper"));
    }

  }

  public void EnableAngel(int angelMode, bool notifyPlayer)
  {
    AngelMode = angelMode;

    if (g.UnlockedPowers.Contains(POWER_TYPE.ANGEL))
      g.SetIntPlayerPref("USER_PREF_ANGEL_ENABLED", angelMode);

    PopulationController.Instance.AutoActionCheck();

    if (notifyPlayer)
    {
      if (angelMode == 0)
        NotificationController.Instance.SpawnNotification(new Notification("Angel - disabled", "angel"));
      else if (angelMode == 1)
        NotificationController.Instance.SpawnNotification(new Notification("Angel - promote best Derp", "angel"));
      else
        NotificationController.Instance.SpawnNotification(new Notification("Angel - promote all green stats only", "angel-green"));
    }
  }

  public void EnableGeneral(int generalMode, bool notifyPlayer)
  {
    GeneralMode = generalMode;

    if (g.UnlockedPowers.Contains(POWER_TYPE.GENERAL))
      g.SetIntPlayerPref("USER_PREF_GENERAL_ENABLED", generalMode);

    // The warfare screen refreshes its button and may act at once on the new mode.
    WarfareScreenController.Instance.UpdateGeneralButtonUI();
    WarfareScreenController.Instance.TryToTriggerAutoAction();

    if (notifyPlayer)
    {
      if(generalMode == 0)
        NotificationController.Instance.SpawnNotification(new Notification("General - disabled", "Tunda-head"));
      else if (generalMode == 1)
        NotificationController.Instance.SpawnNotification(new Notification("General - Cautious mode", "Tunda-head"));
      else
        NotificationController.Instance.SpawnNotification(new Notification("General - Aggressive mode", "Tunda-head"));
    }
  }

  public void ActionMenuClosed()
  {
    PowersActionMenuController = null;
  }

  public void OpenActionMenu()
  {
    // A second press while the menu is open closes it instead of opening another.
    if (PowersActionMenuController != null)
    {
      PowersActionMenuController.CloseMenu(false);
      return;
    }

    PowersActionMenuController = PowersActionMenuPrefab.GetPooledInstance<PowerActionMenuController>(GlobalUIController.Instance.GlobalOverlayUI);
    List<PowerActionItem> items = new List<PowerActionItem>();

    // Items follow this fixed order and include only unlocked powers; war song, hot minute and
    // wall bouncer have no button here.
    if (g.UnlockedPowers.Contains(POWER_TYPE.INSTA_BREED))
      items.Add(new PowerActionItem(PowersController.Instance.InstaBreedTriggered, DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.INSTA_BREED)));
    if (g.UnlockedPowers.Contains(POWER_TYPE.PATCH_UP))
      items.Add(new PowerActionItem(PowersController.Instance.PatchUpTriggered, DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.PATCH_UP)));
    if (g.UnlockedPowers.Contains(POWER_TYPE.HEART_BURN))
      items.Add(new PowerActionItem(PowersController.Instance.HeartBurnTriggered, DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.HEART_BURN)));
    if (g.UnlockedPowers.Contains(POWER_TYPE.SUGAR_RUSH))
      items.Add(new PowerActionItem(PowersController.Instance.SugarRushTriggered, DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.SUGAR_RUSH)));
    if (g.UnlockedPowers.Contains(POWER_TYPE.WOOHOO_JUICE))
      items.Add(new PowerActionItem(PowersController.Instance.LovePotionTriggered, DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.WOOHOO_JUICE)));
    if (g.UnlockedPowers.Contains(POWER_TYPE.BOOT_CAMP))
      items.Add(new PowerActionItem(PowersController.Instance.BootCampTriggered, DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.BOOT_CAMP)));
    if (g.UnlockedPowers.Contains(POWER_TYPE.FIRST_STRIKE))
      items.Add(new PowerActionItem(PowersController.Instance.FirstStrikeTriggered, DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.FIRST_STRIKE)));

    PowersActionMenuController.Init(PowersMenuButton, items);
    // ActionMenuClosed is handed to OpenMenu so the menu can call back and clear the reference.
    PowersActionMenuController.OpenMenu(ActionMenuClosed);
  }

  public void TryToTriggerPower(Power p, bool playSFX = true, bool updateEnergy = true)
  {
    //only do if we've unlocked this power
    if (!g.UnlockedPowers.Contains(p.PowerType))
    {
      return;
    }
    
    // Cost is checked only when updateEnergy is true.
    if (p.PowerCost > g.Energy && updateEnergy)
    {
      if (playSFX)
        AudioController.PlayErrorSFX();

      return; //can't afford this power...
    }
    else if (p.Actionable(updateEnergy) == false)
    {
      if (playSFX)
        AudioController.PlayErrorSFX();

      // When insta breed fails at the population limit and no dialog is open, the dialog shown
      // depends on whether any cookies have been produced.
      if (p.PowerType == POWER_TYPE.INSTA_BREED && g.Creatures.Count >= g.PopulationLimit
        && TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.NONE)
      {
        if (g.GetPlayerStat(PLAYER_STAT_TYPE.COOKIES_PRODUCED).StatValue > 0)
          TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.ERROR_POPULATION_LIMIT_HIT);
        else
          TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.ERROR_POP_LIMIT_REACHED_NO_COOKIES);
      }
      return; //dialog...
    }
    else if (playSFX)
    {
      AudioController.PlaySelectSFX();
    }

    // Only patch up receives updateEnergy; the other handlers always charge energy. Types not
    // listed here, such as war song, hot minute, wall bouncer, time warp and gene genie, do
    // nothing past the checks.
    switch (p.PowerType)
    {
      case POWER_TYPE.BOOT_CAMP: BootCampTriggered(); break;
      case POWER_TYPE.HEART_BURN: HeartBurnTriggered(); break;
      case POWER_TYPE.WOOHOO_JUICE: LovePotionTriggered(); break;
      case POWER_TYPE.PATCH_UP: PatchUpTriggered(updateEnergy); break;
      case POWER_TYPE.REAPER: BreedingScreenController.Instance.ReaperButtonToggled(); break;
      case POWER_TYPE.SUGAR_RUSH: SugarRushTriggered(); break;
      case POWER_TYPE.INSTA_BREED: InstaBreedTriggered(); break;
      case POWER_TYPE.ANGEL: BreedingScreenController.Instance.AngelButtonToggled(); break;
      case POWER_TYPE.GENERAL: WarfareScreenController.Instance.GeneralToggled(); break;
      case POWER_TYPE.FIRST_STRIKE: FirstStrikeTriggered(); break;
    }
  }

  public void AddGeneGeniePowerTimer()
  {
    // Only a timer is shown; no ActivePowers entry is created for gene genie here.
    SpawnTimer(DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.GENE_GENIE));
  }

  public void ToggleTimeWarpPause()
  {
    TimeWarpPaused = !TimeWarpPaused;
    // ConsumeTimeWarp and AddGameTime both read this flag, so toggling it resumes or halts
    // consumption.
    NotificationController.Instance.SpawnNotification(new Notification("Time Warp" + (TimeWarpPaused == false ? "!" : " Paused"), "Clock", SFX_TYPE.SELECT));
  }

  protected override void GameStateChanged(GameState gs)
  {
    base.GameStateChanged(gs);
    // A state change ends every power, including time warp and the ones the player does not
    // trigger, and then resets the grid to full cell height.
    ResetPowers(true);
    SetPowerTimersGridHeightAndReposition();
    ResetAutoActions();
    TimeWarpPaused = true;
  }

  //happens after game loaded, so that we know which powers have been unlocked
  //(because we might need to trigger HOT MINUTE, WALL BOUNCER, and TIME WARP, here
  public void PostGameLoaded()
  {
    if (g.UnlockedPowers.Contains(POWER_TYPE.INSTA_BREED) == false)
      g.UnlockedPowers.Add(POWER_TYPE.INSTA_BREED); //do this here so that if we ever want to add more powers, this code won't have to change for the unlock condition

    // Restores saved powers with playerTriggered false: no time is added and no energy is charged,
    // but timers, multipliers and the time warp coroutine come back. Each entry already exists, so
    // TimerPowerTriggered finds it and does not add to the list being enumerated.
    foreach (ActivePowerItem api in g.ActivePowers)
    {
      switch (api.PowerType)
      {
        case POWER_TYPE.BOOT_CAMP: TimerPowerTriggered(POWER_TYPE.BOOT_CAMP, false, ref BootCampBenefitMultiplier); break;
        case POWER_TYPE.WAR_SONG: TimerPowerTriggered(POWER_TYPE.WAR_SONG, false, ref WarSongBenefitMultiplier); break;
        case POWER_TYPE.WOOHOO_JUICE: TimerPowerTriggered(POWER_TYPE.WOOHOO_JUICE, false, ref WoohooJuiceBenefitMultiplier); break;
        case POWER_TYPE.SUGAR_RUSH: TimerPowerTriggered(POWER_TYPE.SUGAR_RUSH, false, ref SugarRushBenefitMultiplier); break;
        case POWER_TYPE.HEART_BURN: TimerPowerTriggered(POWER_TYPE.HEART_BURN, false, ref HeartBurnBenefitMultiplier); break;
        case POWER_TYPE.HOT_MINUTE: TimerPowerTriggered(POWER_TYPE.HOT_MINUTE, false, ref HotMinuteBenefitMultiplier); break;
        case POWER_TYPE.WALL_BOUNCER: TimerPowerTriggered(POWER_TYPE.WALL_BOUNCER, false, ref WallBouncerBenefitMultiplier); break;
        case POWER_TYPE.FIRST_STRIKE: FirstStrikeActive = true;  TimerPowerTriggered(POWER_TYPE.FIRST_STRIKE, false); break;
        case POWER_TYPE.TIME_WARP: float tw = 0f; TimerPowerTriggered(POWER_TYPE.TIME_WARP, false, ref tw); break;
      }
    }

    // Gene genie gets a timer only while spawns remain.
    if (g.GeneGenieSpawns > 0)//add a power timer for the next gene genie spawn
      AddGeneGeniePowerTimer();

    //if all pre-requisites for auto actions are met, set their states...
    if (g.UnlockedPowers.Contains(POWER_TYPE.REAPER) &&
        g.GetIntPlayerPref("USER_PREF_REAPER_ENABLED", 1) == 1)
    {
      // The reaper defaults to enabled when it is unlocked and no preference is stored yet.
      EnableReaper(true, false);
    }

    if (g.UnlockedPowers.Contains(POWER_TYPE.ANGEL))
    {
      int angelmode = g.GetIntPlayerPref("USER_PREF_ANGEL_ENABLED", 1);
      // A stored 0 leaves AngelMode as it is rather than calling EnableAngel.
      if(angelmode == 1 || angelmode == 2)
        EnableAngel(angelmode, false);
    }

    if (g.UnlockedPowers.Contains(POWER_TYPE.GENERAL))
    {
      int generalMode = g.GetIntPlayerPref("USER_PREF_GENERAL_ENABLED", 1);
      EnableGeneral(generalMode, false);
    }
    else
    {
      // General is forced off when locked, which also refreshes the warfare button.
      EnableGeneral(0, false);
    }

    SetPowersTooltip();
  }

  void ResearchComplete(ResearchData rd)
  {
    // Any feature unlock rebuilds an open powers menu.
    if(rd.ResearchTypeReward == RESEARCH_REWARD_TYPE.UNLOCK_FEATURE)
    {
      ResetPowersMenu();
    }
  }

  public void ResetPowersMenu()
  {
    if(PowersActionMenuController != null) //redo this menu opening & closing to trigger unlock animations etc...
    {
      // Closing and reopening rebuilds the item list, so a newly unlocked power gets its button.
      PowersActionMenuController.CloseMenu(true);
      OpenActionMenu();
    }
  }
}
