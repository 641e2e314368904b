using UnityEngine;

/// <summary>
/// Pooled entry in the trade panel's list: what is given and what is got, and how many of each.
/// Pressing it makes it the panel's current trade.
/// </summary>
public class TradeItemController : PooledObject
{
	public UISprite SellItemSprite;
	public UISprite BuyItemSprite;
	public UILabel SellQtyLabel;
	public UILabel BuyQtyLabel;

	public TradeItemData TradeItemData;

	private TradePanelController tradePanelController;

	public void InitWithTradeItemData(TradeItemData tid, TradePanelController tpc)
	{
		TradeItemData = tid;
		tradePanelController = tpc;

		SellItemSprite.spriteName = tid.SellItemSpriteName;
		BuyItemSprite.spriteName = tid.BuyItemSpriteName;
		SellQtyLabel.text = NumberFormatting.MegaFormat(tid.SellItemQty, true);
		BuyQtyLabel.text = NumberFormatting.MegaFormat(tid.BuyItemQty, true);
	}

	public void TradeItemButtonPressed()
	{
		tradePanelController.TradeItemSelected(this);
	}
}
