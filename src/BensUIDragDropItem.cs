using UnityEngine;

/// <summary>
/// Drag-and-drop for the background of a creature card. The background follows the drag inside
/// its own card instead of moving to the drag root, and the card is told when the drag starts,
/// moves and ends, so it can preview the new role and then apply it or spring back.
/// </summary>
public class BensUIDragDropItem : UIDragDropItem
{
	protected StandardCreatureCardController cardController;

	protected override void OnDragDropStart()
	{
		cardController = GetComponentInParent<StandardCreatureCardController>();
		cardController.OnDragDropStarted();
	}

	protected override void OnDragDropMove(Vector2 delta)
	{
		base.OnDragDropMove(delta);
		cardController.OnDragDropping(delta);
	}

	protected override void OnDragDropRelease(GameObject surface)
	{
		cardController.OnDragDropFinished();
	}
}
