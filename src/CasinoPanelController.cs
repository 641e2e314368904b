/*
 * Runs a prize wheel panel where the player trades two slurpies or potions for one spin and then
 * spins for rewards. ResetState fills the trade grid from pooled items, seeds Unity's random
 * generator from the lifetime spin stat and marks one segment for a doubled prize. Pressing spin
 * picks the landing angle and the reward up front, then starts the rotation tween.
 * OnWheelTweenRotationComplete spends the spin, raises the stat and pays the reward, and half a
 * second later the special segment is rerolled. The visible win indicator doubles as the spinning
 * flag that trades and spin-count updates read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CasinoPanelController : CloseablePanel {
	
	public TweenRotation WheelTweenRotation;
	public UILabel InfoLabel, ShopNagLabel, CasinoWheelSpinsCountLabel;
	public CasinoTradeItemController CasinoTradeItemControllerPrefab;
	public UIGrid TradeItemsGrid;
	public UIButton SpinButton, TradeButton;
	public UISprite WinIndicatorSprite;
	public GameObject TradeUI;
	public UISprite TradeFromSprite;
	public UILabel TradeFromCurrencyLabel, TradeToSpinsCountLabel;
	public UILabel[] RewardLabels;
	
	/// <summary>
	/// Pooled trade items this panel holds while open; ResetTradeItems appends without clearing, so
	/// ReturnToPool returns and clears them to keep six per opening.
	/// </summary>
	private List<CasinoTradeItemController> CasinoTradeItemControllers = new List<CasinoTradeItemController>();
	/// <summary>
	/// Chosen in SpinButtonPressed before the wheel moves and paid out in
	/// OnWheelTweenRotationComplete.
	/// </summary>
	private SPIN_REWARD reward;
	private GameState g;
	private CasinoTradeItemController CurrentlySelectedCasinoTradeItemController;
	/// <summary>
	/// Segment index 0 to 7 whose prize is doubled; rerolled on open and after each spin.
	/// </summary>
	private int specialSegment;
	/// <summary>
	/// Counts spins in this opening so each later spin tweens faster.
	/// </summary>
	private int spinsSinceOpening;
	
	protected override void ResetState()
	{
		base.ResetState();
		
		g = Singleton<DataController>.Instance.CurrentGameState;

		// Zeroing both ends makes the first spin start from rest, because SpinButtonPressed copies
		// to into from.
		WheelTweenRotation.from = WheelTweenRotation.to = Vector3.zero;
		WheelTweenRotation.ResetToBeginning();
		WheelTweenRotation.enabled = false;
		
		CurrentlySelectedCasinoTradeItemController = null;
		
		TradeButton.gameObject.SetActive(false);
		
		ResetTradeItems();
		
		ShowAndSetSpinButtonState();
		
		SetSpecialSegment();
		
		InfoLabel.text = "Trade potions and Slurpies for spins then spin to win prizes!"; 
		ShopNagLabel.gameObject.SetActive(false);
		TradeUI.SetActive(true);
		
		spinsSinceOpening = 0;
	}
	
	private void SetSeed() {
		int seed = 0; 
		PlayerStat playerStat = g.GetPlayerStat(PLAYER_STAT_TYPE.CASINO_WHEEL_SPINS);
		
		// Seeding from the lifetime spin stat makes the draws reproducible: the same stat value
		// always gives the same special segment and the same landing angle. The stat only rises
		// when a spin completes, so each spin gets a new seed.
		seed = (int)(double)playerStat.StatValue;
		UnityEngine.Random.InitState(seed + 3);
	}
	
	private void SetSpecialSegment() {
		SetSeed();
		// The upper bound is exclusive, giving 0 to 7.
		specialSegment = UnityEngine.Random.Range(0,8);
		
		for(int i = 0; i < RewardLabels.Length; i++) {
			UILabel l = RewardLabels[i];
			// Label 5 is never changed here.
			if(i == 5) {
				continue;
			}
			// Label 4 always stays visible and shows a duration instead of x2: 24hr while special,
			// otherwise 12hr with its colour tween stopped and its colour put back to the tween's
			// start.
			if(i == 4) {
				if(i == specialSegment) {
					l.text = "24hr";
					l.GetComponent<TweenColor>().enabled = true;
				}
				else {
					l.text = "12hr";
					TweenColor t = l.GetComponent<TweenColor>();
					t.enabled = false;
					l.color = t.from;
				}
				continue;
			}
			// Every other label is shown only when it is the special one.
			if(i == specialSegment) {
				l.gameObject.SetActive(true);
				l.text = "x2";
				l.GetComponent<TweenColor>().enabled = true;
			}
			else {
				l.gameObject.SetActive(false);
			}
		}
	}
	
	private void ShowAndSetSpinButtonState()
	{
		SpinButton.gameObject.SetActive(true);
		WinIndicatorSprite.gameObject.SetActive(false);
		CasinoWheelSpinsCountLabel.text = g.CasinoWheelSpins + string.Empty;
		// The spin button stays disabled at zero spins.
		SpinButton.isEnabled = g.CasinoWheelSpins > 0;
	}
	
	public void ShowAndSetTradeButtonState()
	{
		if(CurrentlySelectedCasinoTradeItemController != null)
		{
			TradeButton.gameObject.SetActive(true);
			// Each trade costs two of the selected item, so trading needs more than one in stock.
			TradeFromCurrencyLabel.text = "-2";
			TradeButton.isEnabled = CurrentlySelectedCasinoTradeItemController.ItemCount > 1;
		}
	}
	
	private void ResetTradeItems()
	{
		// These sprite names are the keys TradeButtonPressed switches on; the timewarp item uses
		// the MOLTEN_SAND potion type.
		AddTradeItem("slurpy", POTION_TYPE.NONE);
		AddTradeItem("potion energy", POTION_TYPE.ENERGY);
		AddTradeItem("potion farsight", POTION_TYPE.FARSIGHT);
		AddTradeItem("potion breeding", POTION_TYPE.BREEDING);
		AddTradeItem("potion hot minute", POTION_TYPE.HOT_MINUTE);
		AddTradeItem("potion timewarp", POTION_TYPE.MOLTEN_SAND);
		TradeItemsGrid.Reposition();
		// Resets the scroll view so the grid starts at its first item.
		StartCoroutine(SBUtils._ResetScrollContentsPosition(TradeItemsGrid.gameObject));
	}
	
	private void AddTradeItem(string sellItemSpriteName, POTION_TYPE potionType)
	{
		CasinoTradeItemController i = CasinoTradeItemControllerPrefab.GetPooledInstance<CasinoTradeItemController>(TradeItemsGrid.transform);
		i.InitWithItemDetails(sellItemSpriteName, potionType, this);
		CasinoTradeItemControllers.Add(i);
	}
	
	public override void ReturnToPool()
	{
		foreach(CasinoTradeItemController tradeItem in CasinoTradeItemControllers)
		{
			tradeItem.ReturnToPool();
		}
		CasinoTradeItemControllers.Clear();
		base.ReturnToPool();
	}
	
	public void SpinButtonPressed()
	{
		if(g.CasinoWheelSpins > 0)
		{
			AudioController.PlaySelectSFX();
			
			SpinButton.gameObject.SetActive(false);
			WinIndicatorSprite.gameObject.SetActive(true);
			
			// Continue from the angle where the last spin stopped.
			WheelTweenRotation.from = WheelTweenRotation.to;
			
			SetSeed();
			// Absolute target angle: the current angle plus two full turns plus 1 to 16 steps of
			// 45 degrees. Since from.z only grows from zero, the value stays positive.
			int rotationDelta = (int)WheelTweenRotation.from.z + 720 + UnityEngine.Random.Range(1, 17) * 45;
			// Maps the final angle to a segment, offset by 90 degrees. Example: from 0 with 3
			// steps gives 855; 855-90=765, 765%360=45, 45/45=1, so reward 1. From 855 with 1 step
			// gives 1620; 1530%360=90, so reward 2.
			reward = (SPIN_REWARD)((rotationDelta - 90) % 360 / 45);
			
			// Shows the count after this spin, while the real decrement waits until the tween
			// finishes.
			CasinoWheelSpinsCountLabel.text = ((int)g.CasinoWheelSpins - 1) + string.Empty;
			WheelTweenRotation.to = new Vector3(0,0,rotationDelta);
			
			// 2.5 seconds, then 2.0, 1.5 and 1.0, and 0.5 from the fifth spin on.
			WheelTweenRotation.duration = Mathf.Max(0.5f, 2.5f - 0.5f * spinsSinceOpening);
			WheelTweenRotation.ResetToBeginning();
			WheelTweenRotation.PlayForward();
			spinsSinceOpening++;
		}
	}
	
	public void OnWheelTweenRotationComplete()
	{
		g.CasinoWheelSpins--;
		ProductionScreenController.Instance.CasinoSpinsLabel.text = string.Empty + g.CasinoWheelSpins;
		// Raising the stat changes the seed for the next SetSeed call.
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.CASINO_WHEEL_SPINS, 1);
		
		if(reward == SPIN_REWARD.NOTHING)
		{
			AudioController.PlayErrorSFX();
		}
		else
		{
			AudioController.PlayMagicalSFX();
		}
		
		// Doubles the prize when the landed segment is the highlighted one.
		int modifier = (int)reward != specialSegment ? 1 : 2;
		
		switch(reward)
		{
			case SPIN_REWARD.COOKIES:
				// Twelve hours of cookie production, or twenty-four when doubled.
				double earning = SBUtils.OneHourOfCookieProduction() * modifier * 12;
				g.UpdateCookies(earning, true, false);
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + NumberFormatting.MegaFormat(earning), "Awesome Biscuit", Constants.PURPLE_TINT, WheelTweenRotation.transform, 0, 120, true);
				Singleton<NotificationController>.Instance.SpawnNotification(new Notification("+" + NumberFormatting.MegaFormat(earning, true) + " Cookies", "Awesome Biscuit", SFX_TYPE.NONE, false));
				break;
			case SPIN_REWARD.ENERGY_POTION:
				g.UpdatePotionCount(modifier, "com.norlafen.slurpyderpy.energypotions", true);
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + modifier, "potion energy", Constants.PURPLE_TINT, WheelTweenRotation.transform, 0, 120, true);
				break;
			case SPIN_REWARD.FARSIGHT_POTION:
				g.UpdatePotionCount(modifier, "com.norlafen.slurpyderpy.farsightpotions", true);
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + modifier, "potion farsight", Constants.PURPLE_TINT, WheelTweenRotation.transform, 0, 120, true);
				break;
			case SPIN_REWARD.BREEDING_POTION:
				g.UpdatePotionCount(modifier, "com.norlafen.slurpyderpy.breedingpotions", true);
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + modifier, "potion breeding", Constants.PURPLE_TINT, WheelTweenRotation.transform, 0, 120, true);
				break;
			case SPIN_REWARD.HOT_MINUTE_POTION:
				g.UpdatePotionCount(modifier, "com.norlafen.slurpyderpy.hotminutepotions", true);
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + modifier, "potion hot minute", Constants.PURPLE_TINT, WheelTweenRotation.transform, 0, 120, true);
				break;
			case SPIN_REWARD.TIME_WARP_POTION:
				g.UpdatePotionCount(modifier, "com.norlafen.slurpyderpy.timewarppotions", true);
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + modifier, "potion timewarp", Constants.PURPLE_TINT, WheelTweenRotation.transform, 0, 120, true);
				break;
			case SPIN_REWARD.NOTHING:
				break;
			case SPIN_REWARD.SLURPY:
				g.UpdateSlurpies(modifier, true, true);
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + modifier, "slurpy", Constants.PURPLE_TINT, WheelTweenRotation.transform, 0, 120, true);
				
				// Refreshes the count shown on the slurpy trade item after the win.
				CasinoTradeItemControllers.Find(i => i.ItemSprite.spriteName == "slurpy").ResetCount();
				break;
		}
		
		// Stock just changed, so check again whether the selected item can still be traded.
		ShowAndSetTradeButtonState();
		
		// Short pause before the spin button returns and the special segment is rerolled with the
		// new seed.
		Invoke("ResetWheelState", 0.5f);
	}
	
	private void ResetWheelState() {
		ShowAndSetSpinButtonState();
		
		SetSpecialSegment();
	}
	
	public void BubbleButtonPressed(CasinoTradeItemController ctic)
	{
		AudioController.PlaySelectSFX();
		// Kept for the trade button's enabled check; the sprite name copied below decides what
		// TradeButtonPressed deducts.
		CurrentlySelectedCasinoTradeItemController = ctic;
		foreach(CasinoTradeItemController c in CasinoTradeItemControllers)
		{
			if(c == ctic)
			{
				// Enlarges only the selected bubble.
				c.SetButtonScale(1.05f);
				TradeToSpinsCountLabel.text = "+1";
				TradeFromSprite.spriteName = c.ItemSprite.spriteName;
			}
			else
			{
				c.SetButtonScale(1);
			}
		}
		ShowAndSetTradeButtonState();
	}
	
	public void TradeButtonPressed()
	{
		AudioController.PlaySelectSFX();
		// One spin gained per trade, paid for with two of the item named by the trade sprite.
		g.CasinoWheelSpins++;
		ProductionScreenController.Instance.CasinoSpinsLabel.text = string.Empty + g.CasinoWheelSpins;
		switch(TradeFromSprite.spriteName)
		{
			case "slurpy":
				g.UpdateSlurpies(-2, true, false);
				// Only the slurpy item has its count refreshed here.
				CurrentlySelectedCasinoTradeItemController.ResetCount();
				break;
			case "potion energy":
				g.UpdatePotionCount(-2, "com.norlafen.slurpyderpy.energypotions", false);
				break;
			case "potion farsight":
				g.UpdatePotionCount(-2, "com.norlafen.slurpyderpy.farsightpotions", false);
				break;
			case "potion breeding":
				g.UpdatePotionCount(-2, "com.norlafen.slurpyderpy.breedingpotions", false);
				break;
			case "potion hot minute":
				g.UpdatePotionCount(-2, "com.norlafen.slurpyderpy.hotminutepotions", false);
				break;
			case "potion timewarp":
				g.UpdatePotionCount(-2, "com.norlafen.slurpyderpy.timewarppotions", false);
				break;
		}
		
		// While a spin is running, the spin button stays hidden.
		if(!WinIndicatorSprite.gameObject.activeInHierarchy) {
			ShowAndSetSpinButtonState();	
		}
		
		ShowAndSetTradeButtonState();
	}
	
	public void UpdateSpinsUI() {
		if(!WinIndicatorSprite.gameObject.activeInHierarchy) {
			CasinoWheelSpinsCountLabel.text = string.Empty + g.CasinoWheelSpins;
			ShowAndSetSpinButtonState();
		}
		else {
			// Mid-spin the pending decrement has not happened yet, so show one fewer.
			CasinoWheelSpinsCountLabel.text = string.Empty + ((int)g.CasinoWheelSpins - 1);
		}
	}
}
