/*
 * Shows one species inside a world card, styled by its unlock status. Unlocked species show their
 * name and full color, a species being worked on shows a live percentage, a species ready to
 * evolve shows rays and a pulse, and any other shows "? ? ?". ResetState subscribes to
 * OnSpeciesUnlocked and starts a once-per-second percentage refresh, and ReturnToPool
 * unsubscribes. A press centers the scroll view on the card and passes the selection up through
 * its world card to the panel.
 */
using UnityEngine;

public class WorldCardSpeciesController : PooledObject {

	/// <summary>
	/// CardStatus is the status last applied to the visuals, while other methods read
	/// Species.SpeciesUnlockStatus directly.
	/// </summary>
	public SPECIES_UNLOCK_STATUS CardStatus;
	public Species Species;

	public GameObject Rays;

	public UILabel SpeciesNameLabel;
	public UIButton SpeciesButton;
	public TweenScale CreatureTweenScale, EvolutionAvailableTweenScale;
	public UISprite AreaEffect;

	WorldCardController WorldCardController;

	protected override void ResetState()
	{
		base.ResetState();
		SpeciesButton.transform.localScale = Vector3.one;
		SetScale(1f);
		InvokeRepeating ("UpdateSpeciesUnlockPercentage", 1f, 1f);
		Singleton<PopulationController>.Instance.OnSpeciesUnlocked.Add(SpeciesUnlocked);
	}

	public void InitWithSpecies (Species s, WorldCardController wcc) {
		Species = s;
		SpeciesButton.normalSprite = s.FemaleSpriteName;
		WorldCardController = wcc;
		name = s.SpeciesID.ToString("D3");
		SetStatus(s.SpeciesUnlockStatus);
		EvolutionAvailableTweenScale.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Resets to the locked look first, so a status change never leaves rays, tweens or white
	/// colors left over from a previous status.
	/// </summary>
	public void SetStatus (SPECIES_UNLOCK_STATUS newStatus) {
		CardStatus = newStatus;
		SBUtils.SetDefaultButtonColors(SpeciesButton, Color.black);
		CreatureTweenScale.enabled = false;
		Rays.SetActive(false);
		EvolutionAvailableTweenScale.enabled = false;

		switch (CardStatus) {
			case SPECIES_UNLOCK_STATUS.COMPLETED_EVOLUTION: case SPECIES_UNLOCK_STATUS.CURRENT:
				SpeciesNameLabel.text = Species.SpeciesName;
				SBUtils.SetDefaultButtonColors(SpeciesButton, Color.white);
				CreatureTweenScale.enabled = true;
				break;
			case SPECIES_UNLOCK_STATUS.WORKING_ON:
				UpdateSpeciesUnlockPercentage();
				break;
			case SPECIES_UNLOCK_STATUS.READY_TO_EVOLVE:
				SpeciesNameLabel.text = "[00FF00]100%";
				Rays.SetActive(true);
                                EvolutionAvailableTweenScale.enabled = true;
				break;
			default:
				SpeciesNameLabel.text = "? ? ?";
				break;
		}
	}

	public void UpdateSpeciesUnlockPercentage () {
		if (Species.SpeciesUnlockStatus == SPECIES_UNLOCK_STATUS.WORKING_ON) {
			// For example, progress of 30 against a requirement of 120 gives 25%. Clamp01 caps the
			// value at 100% once progress passes the requirement.
			SpeciesNameLabel.text = NumberFormatting.MegaFormat(Mathf.Clamp01((float)((double)Singleton<PopulationController>.Instance.EvolutionProgress /
				(double)Singleton<PopulationController>.Instance.EvolutionRequirement)) * 100f) + "%";
		}
	}

	public void SpeciesButtonPressed ()
	{
		// Requires a UICenterOnClick on an ancestor, which scrolls the panel to this card.
		this.GetComponentInParent<UICenterOnClick>().OnClick();
		WorldCardController.SpeciesCardSelected(this);
		SetScale(1.1f);
		AudioController.PlaySelectSFX();
	}
	
	public void SetScale (float scale) {
		// Ready-to-evolve cards keep their button scale, and only the area effect grows.
		if (Species.SpeciesUnlockStatus != SPECIES_UNLOCK_STATUS.READY_TO_EVOLVE) {
			SpeciesButton.transform.parent.localScale = new Vector3(scale, scale, 1f);
		}
		if (scale > 1f) {
			AreaEffect.transform.localScale = new Vector3(1.25f, 1.25f, 1f);
		}
		else {
			AreaEffect.transform.localScale = Vector3.one;
		}
	}

	public void SpeciesUnlocked (Species s) {
		if (s == Species) {
			SetStatus(s.SpeciesUnlockStatus);
		}
	}

	public override void ReturnToPool ()
	{
		base.ReturnToPool();

		Singleton<PopulationController>.Instance.OnSpeciesUnlocked.Remove(SpeciesUnlocked);
	}
}
