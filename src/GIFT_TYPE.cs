/*
 * Distinguishes two gift kinds, AD_REWARD at 0 and PLAYFAB_ITEM at 1.
 */
using UnityEngine;

public enum GIFT_TYPE {
	AD_REWARD,
	PLAYFAB_ITEM,
}
