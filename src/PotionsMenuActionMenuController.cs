/*
 * Places potion buttons on a single ring of radius 200 around the trigger widget, each taken from
 * a pool and given a growing delay.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PotionsMenuActionMenuController : ActionMenuController {

	public PotionsMenuActionButtonController PotionsMenuActionButtonPrefab;

	// params for button spread

	int radius = 200;

	public void Init(UIWidget triggerWidget, List<PotionsActionItem> actionItems) {
		base.Init(triggerWidget);

		int posX;
		int posY;

		double angle = Math.PI / 4.0;
		double startAngle = Math.PI / 2.0;
		for (int i = 0; i < actionItems.Count; i++) {
			// Starts straight up and steps 45° clockwise, so item 0 sits at (0, 200), item 1 at
			// (141, 141) and item 2 at (200, 0) after truncation.
			double radians = -angle * i + startAngle;
			
			posX = (int)(radius * Math.Cos(radians));
			posY = (int)(radius * Math.Sin(radians));
		
			PotionsMenuActionButtonController item = PotionsMenuActionButtonPrefab.GetPooledInstance<PotionsMenuActionButtonController>(gameObject.transform);
			item.transform.localPosition = new Vector3(posX, posY);
			ActionButtonControllers.Add (item);

			// The tween offsets are 3 units along the same direction and its reverse.
			posX = (int)(3 * Math.Cos(radians));
			posY = (int)(3 * Math.Sin(radians));
			Delay += DelayIncrement;
			PotionsActionItem ai = actionItems[i];
			item.InitWithDetails(Delay, widget.localCenter, ai, new Vector3(posX, posY), new Vector3(-posX, -posY));
		}

	}
}
