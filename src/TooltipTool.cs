/*
 * Shows or hides the shared tooltip with this object's text when an OnTooltip message arrives;
 * with no text set, neither call is made.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class TooltipTool : MonoBehaviour {
    public string TooltipText; //assign in inspector for each gameObject


    void OnTooltip(bool show)
    {
        if (string.IsNullOrEmpty(TooltipText)) return;

        if (show)
        {
            PrinerexUITooltip.Show(TooltipText);
        }
        else
        {
            PrinerexUITooltip.Hide();
        }
    }
}
