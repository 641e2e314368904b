/*
 * Drives one pop-up creature in the candy minigame. ShowCreature slides it from the hidden
 * position to the shown one, and Update counts down its display time and then slides it back. A
 * press fades it, sends it back down and reports the hit to the panel. It becomes Available again
 * only when a position tween ends at the hidden position, and the fade's completion calls Reset,
 * which recomputes the tween speed from the panel's bonus multiplier.
 */
using UnityEngine;

public class CandyGameDerpController : MonoBehaviour {

	public UIButton CreatureButton;
	public TweenPosition TweenPosition;
	public TweenAlpha TweenAlpha;
	public UISprite CreatureSprite;

	public bool Available;
	public CandyGamePanelController CandyGamePanelController;

	private float positionTweenTime;
	private float displayTime;
	private bool showing;

	private Vector3 hiddenPosition;
	private Vector3 shownPosition;

	/// <summary>
	/// The tween's authored endpoints are cached here because every later call overwrites from and
	/// to.
	/// </summary>
	void Awake() {
		CreatureSprite.GetComponent<TweenScale>().delay = Random.Range(0f, 0.5f);
		hiddenPosition = TweenPosition.from;
		shownPosition = TweenPosition.to;
	}

	void Update() {
		if (showing && displayTime > 0f && CreatureButton.isEnabled) {
			displayTime -= Time.unscaledDeltaTime;

			if (displayTime <= 0) {
				TweenPosition.to = hiddenPosition;
				TweenPosition.from = CreatureSprite.transform.localPosition;
				TweenPosition.ResetToBeginning();
				TweenPosition.PlayForward();
			}
		}
	}

	public void CreatureButtonPressed() {
		CreatureButton.isEnabled = false;
		TweenAlpha.ResetToBeginning();
		TweenAlpha.PlayForward();
		TweenPosition.to = hiddenPosition;
		TweenPosition.from = CreatureSprite.transform.localPosition;
		TweenPosition.ResetToBeginning();
		TweenPosition.PlayForward();

		CandyGamePanelController.CreatureHit();
	}

	public void ShowCreature() {
		Available = false;
		showing = true;
		// Example: tween time 0.8 and multiplier 3 with a roll of 6 (the integer roll is 4 to 7)
		// gives 0.8 + 6*0.8/3 = 2.4 seconds.
		displayTime = positionTweenTime + Random.Range(4, 8) * positionTweenTime / CandyGamePanelController.BonusMultiplier;
		CreatureSprite.alpha = 1f;
		CreatureButton.isEnabled = true;
		CreatureButton.normalSprite = Random.value > 0.5f ? Singleton<PopulationController>.Instance.CurrentSpecies.MaleSpriteName : Singleton<PopulationController>.Instance.CurrentSpecies.FemaleSpriteName;
		CreatureSprite.flip = Random.value > 0.5f ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
		TweenPosition.to = shownPosition;
		TweenPosition.from = hiddenPosition;
		TweenPosition.ResetToBeginning();
		TweenPosition.PlayForward();
	}

	public void TweenAlphaComplete() {
		Reset();
	}

	public void TweenPositionComplete() {
		if (TweenPosition.value == hiddenPosition) {
			showing = false;
			Available = true;
		}
	}

	public void Reset() {
		// Multiplier 3 gives 0.8 seconds; from 10 upward the result is clamped to 0.1 seconds.
		positionTweenTime = Mathf.Max(0.1f, 1f - (CandyGamePanelController.BonusMultiplier - 1f) * 0.1f);
		TweenPosition.duration = positionTweenTime;
		Available = true;
		TweenAlpha.enabled = false;
		TweenPosition.enabled = false;
		CreatureButton.transform.localPosition = hiddenPosition;
	}
}
