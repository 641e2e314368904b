/*
 * Pooled pop-up for a found artifact that fades in at a fixed spot and, after six seconds, starts
 * the first-artifact dialog and fades out. A running, unpaused time warp is paused for the
 * pop-up's life and resumed when it returns to the pool.
 */
using UnityEngine;

public class ArtifactSpawnController : PooledObject
{
		public UISprite ArtifactSprite;

		public UILabel ArtifactNameLabel;

		public TweenAlpha TweenAlpha;

		/// <summary>
		/// Set only when this pop-up did the pausing, so it never resumes a time warp that was
		/// paused elsewhere.
		/// </summary>
		private bool unPauseTW;

		protected override void ResetState ()
		{
				base.ResetState ();

				unPauseTW = false;

				ActivePowerItem api = Singleton<DataController>.Instance.CurrentGameState.ActivePowers.Find (i => i.PowerType == POWER_TYPE.TIME_WARP);

				if (api != null && api.ActiveTimeRemaining > 0 && !Singleton<PowersController>.Instance.TimeWarpPaused) {
						Singleton<PowersController>.Instance.TimeWarpPaused = true;
						unPauseTW = true;
				}

				TweenAlpha.duration = .5f;
				TweenAlpha.PlayForward ();
				AudioController.PlayMagicalSFX ();
				Invoke ("Remove", 6f);

				gameObject.transform.localPosition = new Vector3 (0, 200, 0);
		}

		public void InitWithArtifact (ARTIFACT_TYPE type)
		{
				ArtifactData ad = Singleton<DataController>.Instance.GameData.Artifacts.Find (i => i.ArtifactType == type);

				ArtifactNameLabel.text = ad.ArtifactName;
				ArtifactSprite.spriteName = SBUtils.SpriteNameForArtifactType (type);
		}

		void Remove ()
		{
				Singleton<TutorialController>.Instance.SpawnDialog (DIALOG_SEQUENCE.FIRST_ARTIFACT_FOUND);

				TweenAlpha.PlayReverse ();
		}

		public void TweenAlphaCompleted ()
		{
				// The check for 0 separates the finished fade-out from the finished fade-in.
				if (TweenAlpha.value == 0) {
						if (unPauseTW) {
								Singleton<PowersController>.Instance.TimeWarpPaused = false;
						}
						ReturnToPool ();
				}
		}
}
