/*
 * Fades a blackout sprite in from alpha 0 after activating its object, and deactivates the object
 * once the reverse fade reaches 0.
 */
using UnityEngine;

public class BlackoutPanelController : MonoBehaviour
{
		public TweenAlpha TweenAlpha;

		public UISprite BlackoutSprite;

		public void ToggleBlackout (bool show)
		{
				if (show) {
						gameObject.SetActive (true);
						BlackoutSprite.alpha = 0;
						TweenAlpha.PlayForward ();
				} else {
						TweenAlpha.PlayReverse ();
				}
		}

		public void TweenAlphaCompleted ()
		{
				if (TweenAlpha.value == 0) {
						gameObject.SetActive (false);
				}
		}
}
