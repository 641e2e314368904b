/*
 * A pooled stat row holding an icon, an amount label and a benefit label.
 */
using UnityEngine;

public class PanelStatItemController : PooledObject
{
	public UILabel AmountLabel;
	public UILabel BenefitLabel;
	public UISprite StatSprite;
}
