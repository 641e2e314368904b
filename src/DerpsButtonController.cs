/*
 * Shows a species on the button by copying its male and female sprite names.
 */
using UnityEngine;

public class DerpsButtonController : MonoBehaviour
{
		public UISprite MaleSprite;

		public UISprite FemaleSprite;

		public void UpdateDerpSprites (Species s)
		{
				MaleSprite.spriteName = s.MaleSpriteName;
				FemaleSprite.spriteName = s.FemaleSpriteName;
		}
}
