/*
 * Places power buttons around the trigger widget, up to five on an inner ring of radius 200 and
 * the rest on an outer ring of radius 359, then sizes the shadow.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PowerActionMenuController : ActionMenuController {

	public PowerActionButtonController PowerActionButtonPrefab;

	// params for button spread

	int t1Distance = 200;
	int t2Distance = 359;

	public void Init(UIWidget triggerWidget, List<PowerActionItem> actionItems ) {
		base.Init(triggerWidget);

		int posX;
		int posY;

		// The inner ring starts straight up and turns 45° counterclockwise, so item 0 sits at (0,
		// 200) and item 4 at (0, -200).
		double angle = Math.PI / 4.0;
		double startAngle = Math.PI / 2.0;

		int buttonDistance = t1Distance;
		for (int i = 0; i < actionItems.Count; i++) {
			int step = i;
			if (i >= 5) {
				angle = Math.PI / 7.0;
				startAngle = Math.PI - angle;
				// Outer steps are π/7, starting from π − π/7. With exactly six items the single
				// outer button sits at π instead, which gives (-359, 0).
				if (actionItems.Count == 6) {
					startAngle = Math.PI;
				}
				buttonDistance = t2Distance;
				step = i - 5;
			}

			double radians = angle * step + startAngle;

			posX = (int)(buttonDistance * Math.Cos(radians));
			posY = (int)(buttonDistance * Math.Sin(radians));
		
			PowerActionButtonController item = PowerActionButtonPrefab.GetPooledInstance<PowerActionButtonController>(gameObject.transform);
			item.transform.localPosition = new Vector3(posX, posY);
			ActionButtonControllers.Add (item);

			posX = (int)(3 * Math.Cos(radians));
			posY = (int)(3 * Math.Sin(radians));
			Delay += DelayIncrement;
			PowerActionItem ai = actionItems[i];
			item.InitWithDetails(Delay, widget.localCenter, ai, new Vector3(posX, posY), new Vector3(-posX, -posY));
		}

		UISprite shadowSprite = ShadowTweenScale.GetComponent<UISprite>();
		// The shadow is 634 wide for up to five buttons and 1116 wide for six or more.
		if (actionItems.Count < 6) {
			shadowSprite.width = 634;
		} else {
			shadowSprite.width = 1116;
		}
	}
}
