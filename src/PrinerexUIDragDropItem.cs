using UnityEngine;

/// <summary>
/// The creature card's drag item, which can also end a drag from code: when the game loses focus
/// or the card's soldier dies while the card is held.
/// </summary>
public class PrinerexUIDragDropItem : BensUIDragDropItem
{
	/// <summary>
	/// Ends a drag in progress as if the card were let go over nothing; the card then keeps or
	/// drops the role it was previewing, as on a normal release. Does nothing when not dragging.
	/// </summary>
	public void CancelDragDrop()
	{
		StopDragging(null);
	}
}
