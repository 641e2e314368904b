public enum SHOP_ITEM_TYPE {
	/// <summary>
	/// The god upgrades: the shop lists them as GOD and buys them as NONE, so both names share a
	/// value.
	/// </summary>
	NONE,
	GOD = NONE,
	SLURPIES,
	POTIONS,
	ARTIFACT,
	SPECIAL_OFFER,
}
