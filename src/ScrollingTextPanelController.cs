/// <summary>
/// Shows a title and a scrolling text label, resetting the scroll view both before and after the
/// text changes.
/// </summary>
public class ScrollingTextPanelController : CloseablePanel
{
    public UIScrollView UIScrollView;
    public UILabel ScrollingTextLabel;

    public void InitWithDetails(string title, string scrollingText)
    {
        PanelTitle.text = title;
        this.UIScrollView.ResetPosition();
        ScrollingTextLabel.text = scrollingText;
        this.UIScrollView.ResetPosition(); 
    }
}
