/*
 * Pooled free-spin pickup that fades in at a random point with a 150 unit margin and resets the
 * daily-reward timer to 0. A press adds one casino wheel spin and shows a floating +1. It also
 * reveals the production screen's casino button with the new count, refreshes an open casino panel
 * if one is found, and starts the free-spins intro dialog. The pickup returns to the pool when its
 * fade-out reaches 0.
 */
using UnityEngine;

public class DailySpinSpawnController : PooledObject
{
		public UIButton SpinnerButton;

		public TweenAlpha TweenAlpha;

		protected override void ResetState ()
		{
				base.ResetState ();

				SpinnerButton.isEnabled = true;
				TweenAlpha.duration = .5f;
				TweenAlpha.PlayForward ();
				AudioController.PlayMagicalSFX ();

				UIRoot root = Singleton<GlobalUIController>.Instance.UIRoot.GetComponent<UIRoot> ();

				float xPos = Random.Range (-(root.manualWidth / 2 - 150), (root.manualWidth / 2 - 150));
				float yPos = Random.Range (-(root.manualHeight / 2 - 150), (root.manualHeight / 2 - 150));

				gameObject.transform.localPosition = new Vector3 (xPos, yPos, 0);

				Singleton<DataController>.Instance.CurrentGameState.SecondsSinceDailyReward = 0f;
		}

		public void SpinnerButtonPressed ()
		{
				// Disabled first, so a second press during the fade-out cannot add another spin.
				SpinnerButton.isEnabled = false;

				AudioController.PlaySelectSFX ();
				AudioController.PlayMagicalSFX ();

				Singleton<DataController>.Instance.CurrentGameState.CasinoWheelSpins++;

				TweenAlpha.PlayReverse ();
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel ("+1", "Spin Wheel Icon", Constants.PURPLE_TINT, SpinnerButton.transform, 0, 120, true);

				ProductionScreenController.Instance.CasinoButton.gameObject.SetActive (true);
				ProductionScreenController.Instance.CasinoSpinsLabel.text = string.Empty + Singleton<DataController>.Instance.CurrentGameState.CasinoWheelSpins;

				CasinoPanelController cpc = FindObjectOfType<CasinoPanelController> ();

				if (cpc != null) {
						cpc.UpdateSpinsUI ();
				}

				Singleton<TutorialController>.Instance.SpawnDialog (DIALOG_SEQUENCE.FREE_SPINS_INTRO);
		}

		public void TweenAlphaCompleted ()
		{
				if (TweenAlpha.value == 0) {
						ReturnToPool ();
				}
		}
}
