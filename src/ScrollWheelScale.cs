using UnityEngine;

/// <summary>
/// Zooms the current screen's scalable UI: each scroll (NGUI sends OnScroll with the wheel
/// delta; a pinch arrives the same way) adds the delta to the screen's scale, kept between
/// MinScale and MaxScale. Each screen keeps its own scale.
/// </summary>
public class ScrollWheelScale : MonoBehaviour
{
	public float MinScale = 0.5f;
	public float MaxScale = 1.5f;

	public void OnScroll(float delta)
	{
		ScreenController sc = Singleton<GlobalUIController>.Instance.CurrentScreenController;
		if (sc == null || sc.ScaleableUI == null) {
			return;
		}
		sc.ScaleUpdated(Mathf.Clamp(sc.ScaleableUI.localScale.x + delta, MinScale, MaxScale));
	}

	/// <summary>
	/// Applies the current screen's scale again, within the limits.
	/// </summary>
	public void UpdateScrollContentScale()
	{
		OnScroll(0f);
	}
}
