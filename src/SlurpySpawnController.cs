using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The free Slurpy pickup that now and then appears somewhere on screen. Tapping it grants one
/// Slurpy plus one per Super Sizer RAD benefit; untapped, it fades away after a minute.
/// </summary>
public class SlurpySpawnController : PooledObject
{
	public UIButton SlurpyButton;
	public TweenAlpha TweenAlpha;

	void Awake()
	{
		// Replacing the list keeps a single completion handler across pool reuse.
		TweenAlpha.onFinished = new List<EventDelegate>(){new EventDelegate(TweenAlphaCompleted)};
	}

	protected override void ResetState()
	{
		base.ResetState();

		SlurpyButton.isEnabled = true;
		TweenAlpha.duration = .5f;
		TweenAlpha.PlayForward();
		AudioController.PlaySlurpySFX();

		UIRoot root = Singleton<GlobalUIController>.Instance.UIRoot.GetComponent<UIRoot>();

		// Keeps the pickup 150 units inside each edge of the UI root.
		float xPos = Random.Range(-(root.manualWidth / 2 - 150), (root.manualWidth / 2 - 150));
		float yPos = Random.Range(-(root.manualHeight / 2 - 150), (root.manualHeight / 2 - 150));
		gameObject.transform.localPosition = new Vector3(xPos, yPos, 0);

		// The wait for the next pickup starts when this one appears, tapped or not.
		Singleton<DataController>.Instance.CurrentGameState.SecondsSinceRandomSlurpySpawn = 0f;

		Invoke("AutoRemoveMe", 60f);
	}

	void AutoRemoveMe()
	{
		if (SlurpyButton.isEnabled) {
			SlurpyButton.isEnabled = false;
			TweenAlpha.PlayReverse();
		}
	}

	public void SlurpyButtonPressed()
	{
		// Disabled first so further taps during the fade cannot grant again.
		SlurpyButton.isEnabled = false;
		AudioController.PlaySelectSFX();
		AudioController.PlayMagicalSFX();
		TweenAlpha.PlayReverse();

		int slurpies = 1 + (int)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.INCREASED_SLURPY_SPAWNS];
		Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + slurpies, "slurpy", Constants.PURPLE_TINT, SlurpyButton.transform, 0, 120, true);
		Singleton<DataController>.Instance.CurrentGameState.UpdateSlurpies(slurpies, true, false);
	}

	public void TweenAlphaCompleted()
	{
		if (TweenAlpha.value == 0) {
			ReturnToPool();
		}
	}

	public override void ReturnToPool()
	{
		// A pickup removed early must not fade out a later reuse.
		CancelInvoke();
		base.ReturnToPool();
	}
}
