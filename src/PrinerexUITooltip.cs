using UnityEngine;

/// <summary>
/// The one tooltip on screen, in the manner of NGUI's UITooltip: TooltipTool shows it with a
/// text while the pointer rests on a widget and hides it again. Hidden, its label is empty and
/// its widgets are see-through.
/// </summary>
public class PrinerexUITooltip : MonoBehaviour
{
	public UILabel TooltipLabel;
	public UIWidget TooltipBackground;

	private static PrinerexUITooltip instance;

	void Awake()
	{
		instance = this;
		SetText(null);
	}

	void OnDestroy()
	{
		if (instance == this) {
			instance = null;
		}
	}

	public static void Show(string text)
	{
		instance.SetText(text);
	}

	public static void Hide()
	{
		instance.SetText(null);
	}

	void SetText(string text)
	{
		bool showing = !string.IsNullOrEmpty(text);
		TooltipLabel.text = showing ? text : string.Empty;
		TooltipLabel.alpha = TooltipBackground.alpha = showing ? 1f : 0f;
	}
}
