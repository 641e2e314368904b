/*
 * Fills the confirmation dialog shown before an evolution, setting the current species beside the
 * target and explaining what the reset costs and gives. InitWithSpecies must run before the
 * confirm button is pressed, because it stores the target species that CloseForEvolve passes to
 * PopulationController.Evolve. A target in a later world switches the text to the meta-evolution
 * wording.
 */
using UnityEngine;



public class EvolveConfirmPanelController : CloseablePanel
{
	public UISprite CurrentMaleSprite, CurrentFemaleSprite, NewMaleSprite, NewFemaleSprite;
	public UILabel CurrentSpeciesNameLabel, NewSpeciesNameLabel;
	public UILabel EvolveBenefitLabel, InfoLabel, SlurpyCostLabel;
	public UILabel ConfirmNoResetButtonLabel, EvolveButtonLabel;
	public UIButton ConfirmButton, ConfirmNoResetButton;
	
	Species newSpecies;
	GameState g;
	
	public void InitWithSpecies (Species speciesToEvolveTo) {
		g = Singleton<DataController>.Instance.CurrentGameState;
		Species currentSpecies = Singleton<PopulationController>.Instance.CurrentSpecies;
		newSpecies = speciesToEvolveTo;
		ConfirmButton.isEnabled = true;
		// A target whose world ID is above the current world makes this a meta evolution, with its
		// own title, explanation and button label.
		if (speciesToEvolveTo.WorldID > g.CurrentWorldID) {
			PanelTitle.text = "Meta Evolve!";
			InfoLabel.text = "Meta Evolution resets everything that Evolution does AND resets Cookie Upgrades, Warfare buildings and Mutations in order to gain new powerful buffs (RADs), ever-stronger species and a new world to conquer!";
			EvolveButtonLabel.text = "Meta Evolve!";
		}
		else {
			PanelTitle.text = "Evolve!";
			InfoLabel.text = "Evolving resets breeding, production, warfare and research progress in order to gain faster stat growth and earn more Mutation Points.";
			EvolveButtonLabel.text = "Evolve!";
		}
		CurrentMaleSprite.spriteName = currentSpecies.MaleSpriteName;
		CurrentFemaleSprite.spriteName = currentSpecies.FemaleSpriteName;
		CurrentSpeciesNameLabel.text = currentSpecies.SpeciesName;

		NewMaleSprite.spriteName = newSpecies.MaleSpriteName;
		NewFemaleSprite.spriteName = newSpecies.FemaleSpriteName;

		// The target's name stays hidden here, while its sprites are shown.
		NewSpeciesNameLabel.text = "? ? ?";

		EvolveBenefitLabel.text = "Breeding Stat Multiplier: [00FF00]" + NumberFormatting.MegaFormat(SBUtils.StatMultiplierForSpecies(speciesToEvolveTo), true) + "x[-] !";
		// The RAD line appears only when the target's world ID exceeds the current species' world
		// ID. The points shown come from the current species' world.
		if (speciesToEvolveTo.World.WorldID > Singleton<PopulationController>.Instance.CurrentSpecies.WorldID) {
			EvolveBenefitLabel.text += "\n[00FF00]+" + currentSpecies.World.FirstTimeRADPointsGranted + "[-] RAD Points (RP)";
		}
	}

	public void ConfirmEvolveButtonPressed () {
		CloseForEvolve();
	}

	void CloseForEvolve () {
		// Both buttons are disabled before Evolve, so further presses during the closing animation
		// do nothing.
		ConfirmButton.isEnabled = false;
		ConfirmNoResetButton.isEnabled = false;
		AudioController.PlaySelectSFX();
		Singleton<PopulationController>.Instance.Evolve(newSpecies);
		AnimateClosed();
	}
}
