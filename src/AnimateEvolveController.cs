/*
 * Plays the full-screen evolution overlay, which is taken from a pool, swapping in species sprites
 * behind staged labels and tweens. ResetState readies each reuse: the blackout fades in, the
 * labels hide and both sprites move to their tween start points. One of two coroutines then runs:
 * _AnimateNewSpecies for a single evolution, or _AnimateFinalEvolution, which cycles through the
 * other species before revealing the one with ID 35. Both tell PopulationController to finish the
 * evolve and then start _CloseOut, which fades the overlay and returns it to the pool.
 */
using UnityEngine;
using System.Collections;

public class AnimateEvolveController : PooledObject {

	public UISprite MaleSpeciesSprite;
	public UISprite FemaleSpeciesSprite;
	public UILabel TopLabel;
	public UILabel BottomLabel;
	public TweenAlpha BlackoutAlpha, EvolveUITweenAlpha;
	public TweenScale TopLabelTweenScale, BottomLabelTweenScale, DerpsTweenScale;
	public TweenPosition FemaleTweenPosition, MaleTweenPosition;

	/// <summary>
	/// Fetched again on every reuse, and read only to compare the new species' world type with the
	/// current world.
	/// </summary>
	GameState g;

	protected override void ResetState()
	{
		base.ResetState();
		g = Singleton<DataController>.Instance.CurrentGameState;

		AudioController.PlayMagicalSFX();
		BlackoutAlpha.GetComponent<UISprite>().alpha = 0;
		// Both durations are set back to 0.15 s because _CloseOut lengthens them to 0.5 s, and a
		// pooled instance keeps that value.
		BlackoutAlpha.duration = .15f;

		EvolveUITweenAlpha.GetComponent<UIWidget>().alpha = 1;
		EvolveUITweenAlpha.ResetToBeginning();
		EvolveUITweenAlpha.duration = .15f;

		HideLabels();

		// Placing the sprites at their start positions keeps a reused overlay from showing them
		// where the last run left them.
		MaleSpeciesSprite.transform.localPosition = MaleTweenPosition.from;
		FemaleSpeciesSprite.transform.localPosition = FemaleTweenPosition.from;
		MaleTweenPosition.ResetToBeginning(); FemaleTweenPosition.ResetToBeginning();

		BlackoutAlpha.PlayForward();
	}

	/// <summary>
	/// The staged reveal takes 0.15 + 0.25 + 0.2 + 0.5 + 2 = 3.1 s before the population is
	/// changed, then waits 1 s more before closing.
	/// </summary>
	public IEnumerator _AnimateNewSpecies (Species newSpecies) {
		MaleSpeciesSprite.spriteName = newSpecies.MaleSpriteName;
		FemaleSpeciesSprite.spriteName = newSpecies.FemaleSpriteName;
		yield return Yielders.WaitFor(.15f);
		ShowLabelWithText(TopLabelTweenScale, TopLabel, "Evolved To");
		yield return Yielders.WaitFor(.25f);
		FemaleTweenPosition.PlayForward();
		yield return Yielders.WaitFor(.2f);
		MaleTweenPosition.PlayForward();
		yield return Yielders.WaitFor(.5f);
		ShowLabelWithText(BottomLabelTweenScale, BottomLabel, newSpecies.SpeciesName);
		yield return Yielders.WaitFor(2f);

		// MetaEvolve runs only when the new species' world type differs from the current world,
		// and it runs before FinishEvolve.
		if (newSpecies.World.WorldType != g.CurrentWorld) {
			Singleton<PopulationController>.Instance.MetaEvolve(newSpecies);
		}
		Singleton<PopulationController>.Instance.FinishEvolve(newSpecies);
		yield return Yielders.WaitFor(1f);
		StartCoroutine(_CloseOut());
	}

	void HideLabels () {
		TopLabelTweenScale.ResetToBeginning();
		TopLabelTweenScale.gameObject.SetActive(false);
		BottomLabelTweenScale.ResetToBeginning();
		BottomLabelTweenScale.gameObject.SetActive(false);
	}

	void ShowLabelWithText (TweenScale ts, UILabel l, string text) {
		l.gameObject.SetActive(true);
		l.text = text;
		ts.PlayForward();
	}

	public IEnumerator _AnimateFinalEvolution () {
		Singleton<GameController>.Instance.PauseProgress = true; //Don't keep getting new achievements etc.
		EvolutionsPanelController epc = FindObjectOfType<EvolutionsPanelController>();
		if (epc != null) {
			epc.AnimateClosed();
		}

		HideLabels();
		ShowLabelWithText(TopLabelTweenScale, TopLabel, "Forging");
		yield return Yielders.WaitFor(.5f);
		ShowLabelWithText(BottomLabelTweenScale, BottomLabel, "Perfection");
		
		// This species is looked up before the list is sorted, and the loop below skips its ID so
		// that it appears only at the end.
		Species ultimateSpecies = Singleton<DataController>.Instance.GameData.Species.Find(i => (i.SpeciesID == 35));
		float totalAnimTime = 15;
		// For example, with 40 species each one gets 0.375 s, split into two waits of 0.1875 s.
		// Because one species is skipped, the cycle lasts 14.625 s while the 15 s scale tween
		// runs.
		float animTimePerSpecies = totalAnimTime / Singleton<DataController>.Instance.GameData.Species.Count;
		DerpsTweenScale.duration = totalAnimTime;
		DerpsTweenScale.PlayForward ();
		
		//Sort The Species Highest ID First
		Singleton<DataController>.Instance.GameData.Species.Sort((x, y) => y.SpeciesID.CompareTo(x.SpeciesID));
		// The sort reorders the shared GameData.Species list in place, so the list stays
		// highest-ID-first after this. The sprites jump to their end positions because no position
		// tween plays here.
		MaleSpeciesSprite.transform.localPosition = MaleTweenPosition.to;
		FemaleSpeciesSprite.transform.localPosition = FemaleTweenPosition.to;
		foreach (Species s in Singleton<DataController>.Instance.GameData.Species) {
			if (s.SpeciesID != 35) {
				MaleSpeciesSprite.spriteName = s.MaleSpriteName;
				yield return Yielders.WaitFor(animTimePerSpecies / 2f);
				FemaleSpeciesSprite.spriteName = s.FemaleSpriteName;
				yield return Yielders.WaitFor(animTimePerSpecies / 2f);
			}
		}
		yield return Yielders.WaitFor(1f);
		MaleSpeciesSprite.spriteName = ultimateSpecies.MaleSpriteName;
		FemaleSpeciesSprite.spriteName = ultimateSpecies.FemaleSpriteName;
		HideLabels ();
		ShowLabelWithText(TopLabelTweenScale, TopLabel, "Ultimate");
		yield return Yielders.WaitFor(.5f);
		AudioController.PlayMagicalSFX();
		ShowLabelWithText(BottomLabelTweenScale, BottomLabel, "Evolution!");
		yield return Yielders.WaitFor (.5f);
		DerpsTweenScale.value = Vector3.one;
		DerpsTweenScale.duration = .5f; //Quick scale back down
		DerpsTweenScale.PlayReverse ();

		yield return Yielders.WaitFor(2f);
		HideLabels();
		ShowLabelWithText(TopLabelTweenScale, TopLabel, "Evolved To");
		yield return Yielders.WaitFor(.5f);
		ShowLabelWithText(BottomLabelTweenScale, BottomLabel, ultimateSpecies.SpeciesName);
		yield return Yielders.WaitFor(3f);

		Singleton<PopulationController>.Instance.FinishEvolve(ultimateSpecies);
		StartCoroutine(_CloseOut());
	}

	/// <summary>
	/// Both fades start together, and the 1 s wait outlasts their 0.5 s duration before the object
	/// goes back to the pool.
	/// </summary>
	IEnumerator _CloseOut () {
		EvolveUITweenAlpha.duration = BlackoutAlpha.duration = .5f; //Quicker for closing out
		EvolveUITweenAlpha.PlayForward();
		BlackoutAlpha.PlayReverse ();
		yield return Yielders.WaitFor(1f);
		ReturnToPool ();
	}
}
