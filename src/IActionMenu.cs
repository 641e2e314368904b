/// <summary>
/// Something that opens an action menu; ActionMenuClosed is the callback the menu runs when it
/// closes.
/// </summary>
public interface IActionMenu {
	void OpenActionMenu();
	void ActionMenuClosed();
}
