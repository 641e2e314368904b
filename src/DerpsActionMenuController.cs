/*
 * Lays out the population action buttons clockwise around the menu centre. Each button is drawn
 * from a pool and given its action item, the screen context and a staggered delay. The shadow
 * sprite is then sized by the number of buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DerpsActionMenuController : ActionMenuController {

	public DerpsActionButtonController DerpsActionButtonPrefab;

	/// <summary>
	/// Radius in local units used for every button.
	/// </summary>
	private int t1Distance = 200;

	public void Init(UIWidget triggerWidget, List<DerpsActionItem> actionItems, GAME_SCREEN context) {
		base.Init(triggerWidget);
		int x = 0;
		int y = 0;
		double angleStep = 0.78539816339744828;
		double angle;
		int distance = t1Distance;
		for (int i = 0; i < actionItems.Count; i++)
		{
			// Starts at angle 0 and steps 45° clockwise. With distance 200, i = 0 gives (200, 0),
			// i = 1 about (141, -141), and i = 2 gives (0, -200).
			angle = -angleStep * i;
			x = (int)(distance * Math.Cos(angle));
			y = (int)(distance * Math.Sin(angle));
			DerpsActionButtonController pooledInstance = this.DerpsActionButtonPrefab.GetPooledInstance<DerpsActionButtonController>(base.gameObject.transform);
			pooledInstance.transform.localPosition = new Vector3(x, y, 0f);
			this.ActionButtonControllers.Add(pooledInstance);
			x = (int)(3.0 * Math.Cos(angle));
			y = (int)(3.0 * Math.Sin(angle));
			// Delay grows before each init, so the first button already carries one increment.
			this.Delay += this.DelayIncrement;
			pooledInstance.InitWithDetails(this.Delay, this.widget.localCenter, actionItems[i], context, new Vector3(x, y, 0f), new Vector3(-x, -y, 0f));
		}
		UISprite shadowSprite = this.ShadowTweenScale.GetComponent<UISprite>();
		// Fewer than six buttons use the 634-wide shadow; six or more use 1116.
		if (actionItems.Count < 6)
		{
			shadowSprite.width = 634;
		}
		else
		{
			shadowSprite.width = 1116;
		}
	}
}
