using UnityEngine;

/// <summary>
/// Pooled icon and countdown for an active power. Timed powers run down on real time, handed in
/// by PowersController; the Time Warp runs down only by the game time it hands out while it
/// plays. Gene Genie shows the spawns left instead of a time. At zero the power ends.
/// </summary>
public class PowerTimerController : PooledObject
{
	public UISprite PowerSprite;
	public UILabel TimerLabel;
	public TooltipTool TooltipTool;

	public Power power;

	protected override void ResetState()
	{
		base.ResetState();
		// Removed in ReturnToPool, so a pooled timer stops hearing about the warp.
		Singleton<PowersController>.Instance.OnTimeWarpTimeConsume.Add(TimeWarpTimeConsumed);
	}

	public void InitWithPower(Power p)
	{
		power = p;
		PowerSprite.spriteName = p.PowerSpriteName;
		UpdateTimer(0f, false);
		UpdateTooltip();
	}

	void TimeWarpTimeConsumed(float time, bool screenUIUpdates, bool globalUIUpdates)
	{
		UpdateTimer(time, true);
	}

	/// <summary>
	/// Zero elapsed time only refreshes the display; a power ends on a tick that reaches zero.
	/// </summary>
	public void UpdateTimer(float deltaTime, bool timeWarpTime)
	{
		GameState g = Singleton<DataController>.Instance.CurrentGameState;

		if (power.PowerType == POWER_TYPE.GENE_GENIE)
		{
			TimerLabel.text = (int)g.GeneGenieSpawns + " left";
			if (deltaTime > 0f && (int)g.GeneGenieSpawns <= 0)
				Singleton<PowersController>.Instance.PowerEnded(power.PowerType, true);
			return;
		}

		ActivePowerItem api = g.ActivePowers.Find(i => i.PowerType == power.PowerType);
		if (api == null)
			return;

		if (deltaTime > 0f && timeWarpTime == (power.PowerType == POWER_TYPE.TIME_WARP))
		{
			api.ActiveTimeRemaining = (float)api.ActiveTimeRemaining - deltaTime;
			if ((float)api.ActiveTimeRemaining <= 0f)
			{
				Singleton<PowersController>.Instance.PowerEnded(power.PowerType, true);
				return;
			}
		}
		TimerLabel.text = SBUtils.FormatSecondsAsTimeString((float)api.ActiveTimeRemaining);
	}

	public void UpdateTooltip()
	{
		string tooltip = "[00FF00]" + power.PowerName + "[-]\n" + power.FormattedPowerDescription();
		if (power.PowerType == POWER_TYPE.TIME_WARP)
			tooltip += "\n\nTap to pause or resume the Time Warp." + SBUtils.HotKeyString("T");
		TooltipTool.TooltipText = tooltip;
	}

	public void TimerButtonPressed()
	{
		if (power.PowerType == POWER_TYPE.TIME_WARP)
			Singleton<PowersController>.Instance.ToggleTimeWarpPause();
	}

	public override void ReturnToPool()
	{
		Singleton<PowersController>.Instance.OnTimeWarpTimeConsume.Remove(TimeWarpTimeConsumed);
		base.ReturnToPool();
	}
}
