/*
 * Lays out game-menu buttons around the trigger widget, the first three on an inner ring and the
 * rest on an outer ring. Each button is taken from a pool and given a staggered delay.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameMenuActionMenuController : ActionMenuController {

	public GameMenuActionButtonController GameMenuActionButtonPrefab;

	// params for button spread

	int t1Distance = 200;
	int t2Distance = 379;

	public void Init(UIWidget triggerWidget, List<GameMenuActionItem> actionItems ) {
		base.Init(triggerWidget);

		int posX;
		int posY;

		double angle = Math.PI / 4.0;
		double startAngle = 0;
		int buttonDistance = t1Distance;
		for (int i = 0; i < actionItems.Count; i++) {

			int step = i;
			// From the fourth item on, the radius is 379 and the steps are 22.5° clockwise,
			// starting again at 0. Item 4 lands at (350, -145) after truncation.
			if (i >= 3) {
				angle = Math.PI / 8.0;
				startAngle = 0;
				buttonDistance = t2Distance;
				step = i - 3;
			}

			double radians = -angle * step + startAngle;
			
			posX = (int)(buttonDistance * Math.Cos(radians));
			posY = (int)(buttonDistance * Math.Sin(radians));
		
			GameMenuActionButtonController item = GameMenuActionButtonPrefab.GetPooledInstance<GameMenuActionButtonController>(gameObject.transform);
			item.transform.localPosition = new Vector3(posX, posY);
			ActionButtonControllers.Add (item);

			Delay += DelayIncrement;

			GameMenuActionItem ai = actionItems[i];

			// A 3-unit offset along the button's direction, for example (2, -2) at -45°, gives the
			// start and end of the button's small tween.
			posX = (int)(3 * Math.Cos(radians));
			posY = (int)(3 * Math.Sin(radians));
			item.InitWithDetails(Delay, widget.localCenter, ai, new Vector3(posX, posY), new Vector3(-posX, -posY));
			
			UISprite shadowSprite = ShadowTweenScale.GetComponent<UISprite>();
			if (actionItems.Count < 4) {
				shadowSprite.width = 634;
			} else {
				shadowSprite.width = 1116;
			}
		}
	}
}
