/*
 * Pooled gift pickup that fades in at a random point inside the screen and works in one of two
 * modes. As an ad reward, it fades out by itself after 10 seconds. When pressed, it grants one
 * slurpy with a 10% chance, or otherwise 1 to 3 chrono candy. As a PlayFab gift, it is matched to
 * a shop item by item id. Pressing it shows a label for slurpy items and asks PlayFabController to
 * consume the inventory item. In either mode, it returns to the pool when its fade reaches 0.
 */
using UnityEngine;

public class GiftSpawnController : PooledObject
{
		public UIButton GiftButton;

		public TweenAlpha TweenAlpha;

		public ShopItemData shopItem;

		public PlayFab.ClientModels.ItemInstance playfabConsumableItem;

		private GIFT_TYPE giftType;

		protected override void ResetState ()
		{
				base.ResetState ();

				GiftButton.isEnabled = true;
				TweenAlpha.duration = .5f;
				TweenAlpha.PlayForward ();
				AudioController.PlaySlurpySFX ();

				UIRoot root = Singleton<GlobalUIController>.Instance.UIRoot.GetComponent<UIRoot> ();

				float xPos = Random.Range (-(root.manualWidth / 2 - 150), (root.manualWidth / 2 - 150));
				float yPos = Random.Range (-(root.manualHeight / 2 - 150), (root.manualHeight / 2 - 150));

				gameObject.transform.localPosition = new Vector3 (xPos, yPos, 0);
		}

		public void InitWithPlayfabItem (PlayFab.ClientModels.ItemInstance pfi)
		{
				giftType = GIFT_TYPE.PLAYFAB_ITEM;

				playfabConsumableItem = pfi;

				// The id is cast to ObscuredString to compare with IAPID; if nothing matches, a
				// warning is logged and the object returns to the pool at once.
				shopItem = Singleton<DataController>.Instance.GameData.ShopItems.Find (i => i.IAPID == (CodeStage.AntiCheat.ObscuredTypes.ObscuredString)pfi.ItemId);

				if (shopItem == null) {
						Debug.LogWarning ("something has gone very wrong with gift item: " + pfi.ItemId);
						ReturnToPool ();
				}
		}

		public void InitWithAdReward ()
		{
				giftType = GIFT_TYPE.AD_REWARD;

				Invoke ("AutoRemoveMe", 10f);
		}

		void AutoRemoveMe ()
		{
				if (GiftButton.isEnabled) {
						GiftButton.isEnabled = false;
						TweenAlpha.PlayReverse ();
				}
		}

		public void GiftButtonPressed ()
		{
				GiftButton.isEnabled = false;
				AudioController.PlaySelectSFX ();
				AudioController.PlayMagicalSFX ();
				TweenAlpha.PlayReverse ();

				if (giftType == GIFT_TYPE.AD_REWARD) {
						if (Random.value < .1f) {
								Singleton<GlobalUIController>.Instance.SpawnFloatingLabel ("+" + (1), "slurpy", Constants.PURPLE_TINT, GiftButton.transform, 0, 120, true);
								Singleton<DataController>.Instance.CurrentGameState.UpdateSlurpies (1, true, true);
						} else {
								// Random.Range with ints excludes its maximum, so candy is 1, 2 or
								// 3.
								int candy = Random.Range (1, 4);
								Singleton<GlobalUIController>.Instance.SpawnFloatingLabel ("+" + (candy), "candy", Constants.PURPLE_TINT, GiftButton.transform, 0, 120, true);
								Singleton<DataController>.Instance.CurrentGameState.UpdateChronoCandy (candy, true, true);
						}
				} else {
						//figure out item type
						if (shopItem.ShopItemType == SHOP_ITEM_TYPE.SLURPIES) {
								Singleton<GlobalUIController>.Instance.SpawnFloatingLabel ("+" + (shopItem.Quantity), "slurpy", Constants.PURPLE_TINT, GiftButton.transform, 0, 120, true);
						} else {
								if (shopItem.ShopItemType == SHOP_ITEM_TYPE.SPECIAL_OFFER) {
										//do nothing
								} else {
										Debug.LogWarning ("unmapped shop item type for gift reward " + shopItem.IAPID);
								}
						}

						// Consumption happens for every PlayFab gift, whatever its shop item type.
						Singleton<PlayFabController>.Instance.ConsumeInventoryItem (playfabConsumableItem);
				}
		}

		public void TweenAlphaCompleted ()
		{
				if (TweenAlpha.value == 0) {
						ReturnToPool ();
				}
		}
}
