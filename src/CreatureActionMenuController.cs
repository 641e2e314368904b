/*
 * Lays out a creature's action buttons on a circle around the menu centre. Each button is taken
 * from a pool, placed, and given the creature, its action item and a staggered delay. Buttons run
 * clockwise 45° apart, starting from straight below the centre. Each button also gets a small
 * tween offset pointing along its own direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CreatureActionMenuController : ActionMenuController {

	public CreatureActionButtonController CreatureActionButtonPrefab;

	public Creature Creature;

	/// <summary>
	/// Distance in local units from the menu centre to each button.
	/// </summary>
	public int radius = 200;

	public void Init(Creature creature, UIWidget triggerWidget, List<CreatureActionItem> actionItems) {
		base.Init(triggerWidget);
		this.Creature = creature;
		this.menuPositionOffset = new Vector3(0f, -45f, 0f);
		int x = 0;
		int y = 0;
		// 3π/2 radians (270°), so the first button lands at (0, -radius). angleStep is π/4.
		double startAngle = 4.71238898038469;
		double angleStep = 0.78539816339744828;
		// Unassigned creatures start one step (45°) earlier, and a second step earlier until
		// SACRIFICE_INTRO has started, shifting the arc to fit a different button set.
		if (creature.Role == CREATURE_ROLE.UNASSIGNED) {
			startAngle -= angleStep;
			if (!Singleton<DataController>.Instance.CurrentGameState.DialogsStarted.Contains((int)DIALOG_SEQUENCE.SACRIFICE_INTRO)) {
				startAngle -= angleStep;
			}
		}
		for (int i = 0; i < actionItems.Count; i++)
		{
			// The angle decreases as i grows, so buttons go clockwise. Example with radius 200 and
			// no shift: i = 0 gives (0, -200), and i = 1 gives about (-141, -141) after the int
			// cast truncates toward zero.
			double angle = -angleStep * i + startAngle;
			x = (int)(radius * Math.Cos(angle));
			y = (int)(radius * Math.Sin(angle));
			CreatureActionButtonController pooledInstance = this.CreatureActionButtonPrefab.GetPooledInstance<CreatureActionButtonController>(base.gameObject.transform);
			pooledInstance.transform.localPosition = new Vector3(x, y, 0f);
			this.ActionButtonControllers.Add(pooledInstance);
			// Delay grows before each init, so the first button already carries one increment and
			// each later button starts later.
			this.Delay += this.DelayIncrement;
			CreatureActionItem actionItem = actionItems[i];
			// Reuses x and y for a 3-unit vector at the same angle. The tween runs from that
			// vector to its negation, for example from (0, -3) to (0, 3) for the first button.
			x = (int)(3.0 * Math.Cos(angle));
			y = (int)(3.0 * Math.Sin(angle));
			pooledInstance.InitWithDetails(creature, this.Delay, this.widget.localCenter, actionItem, new Vector3(x, y, 0f), new Vector3(-x, -y, 0f));
		}
		UISprite shadowSprite = this.ShadowTweenScale.GetComponent<UISprite>();
		shadowSprite.width = 634;
	}
}
