/*
 * Drives the evolutions panel: a horizontal scroll view of world cards, each holding species
 * cards, plus info labels for the world in view and for the selected species. ResetState builds
 * the cards and subscribes to PopulationController's unlocked and changed events. ReturnToPool
 * returns the cards and unsubscribes, so the two must stay paired. Each frame, Update works out
 * which card is in view, refreshes the world text and drops a species selection that belongs to
 * another world. Species cards report clicks up through their world card, and the Evolve button
 * opens a pooled confirm panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvolutionsPanelController : CloseablePanel {

	public EvolveConfirmPanelController EvolveConfirmPanelControllerPrefab;
	public UILabel WorldLabel, WorldNameLabel, WorldDescriptionLabel;
	public UILabel SpeciesNameLabel, SpeciesDescriptionLabel;
	public UILabel EvolveButtonLabel;
	public UIButton EvolveButton;
	public UIScrollView WorldCardsScrollview;
	public WorldCardController WorldCardControllerPrefab;
	public TweenAlpha WorldInfoTweenAlpha, DerpInfoTweenAlpha;

	List<WorldCardController> WorldCards = new List<WorldCardController>();
	int CARD_SPACING = 10;
	int CARD_WIDTH = 1500;
	WorldCardSpeciesController currentSelectedSpeciesCard;
	/// <summary>
	/// Number of cards built, used in Update as the upper clamp for the world index.
	/// </summary>
	int worldsShown;
	int currentWorldIndex;

	GameState g;

	protected override void ResetState()
	{
		base.ResetState();
		g = Singleton<DataController>.Instance.CurrentGameState;

		AddWorldCards();
		// Starting at -1 makes the first Update see a change and fill the world labels.
		currentWorldIndex = -1;
		Singleton<PopulationController>.Instance.OnSpeciesUnlocked.Add(SpeciesUnlocked);
		Singleton<PopulationController>.Instance.OnSpeciesChanged.Add(SpeciesChanged);
		Singleton<GlobalUIController>.Instance.CloseAllActionMenus(true);
	}

	void AddWorldCards () {
		int offsetX = 0;
		worldsShown = 0;
		// Each world holds five consecutive species IDs, so an ID divisible by five (for example
		// 10) is the last species of its world. Only then can the next world's first species be
		// bred.
		bool canBreedFirstOfNextWorld = ((int)g.CurrentSpeciesID % 5 == 0);
		
		foreach (World w in Singleton<DataController>.Instance.GameData.Worlds) {
			// The loop stops at the first world past the limit, so it relies on Worlds being in
			// ascending ID order. For example, in world 2 with species 8, worlds 1 and 2 show;
			// with species 10, world 3 shows as well.
			if (w.WorldID == g.CurrentWorldID + 1 && canBreedFirstOfNextWorld == false)  { //Can't even breed into next world yet so no need to show anymore
				break;
			}
			else if (w.WorldID > (g.CurrentWorldID + 1)) { //Don't bother showing more than one world in the future
				break;
			}
			worldsShown++;
			WorldCardController wcc = WorldCardControllerPrefab.GetPooledInstance<WorldCardController>(WorldCardsScrollview.transform);
			wcc.InitWithWorld(w, this);
			wcc.transform.localPosition = new Vector3(offsetX, 0, 0);
			// Cards sit 1510 units apart: 0, 1510, 3020 and so on.
			offsetX += (CARD_SPACING + CARD_WIDTH);
			WorldCards.Add(wcc);
		}
		WorldCardsScrollview.horizontalScrollBar.value = 0;
	}

	void Update () {
		// Adding half a card step (integer 755) before dividing rounds to the nearest card. A
		// scroll x of -1000 gives (1000 + 755) / 1510 = 1.16, so index 1. The result is clamped to
		// the cards actually built.
		int newWorldIndex = Mathf.Clamp((int)((-WorldCardsScrollview.transform.localPosition.x + (CARD_SPACING + CARD_WIDTH) / 2) / (CARD_SPACING + CARD_WIDTH)), 0, worldsShown-1);
		if (newWorldIndex != currentWorldIndex) {
			currentWorldIndex = newWorldIndex;
			World worldData = WorldCards[currentWorldIndex].World;
			// Worlds beyond the current one keep their name and description hidden.
			if (worldData.WorldID > g.CurrentWorldID) {
				WorldNameLabel.text = "? ? ?";
				WorldDescriptionLabel.text = "Meta-Evolve to switch worlds and unlock new Species!";
			}
			else {
				WorldNameLabel.text = worldData.WorldName;
				WorldDescriptionLabel.text = SBUtils.ReplaceTokensInString(worldData.WorldDescription);
			}
			WorldLabel.text = "WORLD " + SBUtils.ToWords(worldData.WorldID, string.Empty).ToUpper();
			WorldInfoTweenAlpha.ResetToBeginning();
			WorldInfoTweenAlpha.PlayForward();
			// Card index i is treated as world ID i + 1, so scrolling away from a selected
			// species' world deselects it and fades out its info.
			if (currentSelectedSpeciesCard != null && (currentSelectedSpeciesCard.Species.WorldID != (currentWorldIndex + 1))) {
				currentSelectedSpeciesCard.SetScale(1f);
				DerpInfoTweenAlpha.PlayReverse();
				currentSelectedSpeciesCard = null;
			}
		}
	}

	public void SpeciesCardSelected (WorldCardSpeciesController wcsc) {
		if (currentSelectedSpeciesCard != null && currentSelectedSpeciesCard != wcsc) {
			currentSelectedSpeciesCard.SetScale(1f);
		}
		currentSelectedSpeciesCard = wcsc;
		UpdateSpeciesInfo();
	}

	/// <summary>
	/// Starts from the locked layout (button hidden, description shown, name hidden), and each
	/// status then reveals more. The info fade restarts on every call.
	/// </summary>
	void UpdateSpeciesInfo () {
		EvolveButton.gameObject.SetActive(false);
		SpeciesDescriptionLabel.gameObject.SetActive(true);
		SpeciesNameLabel.text = "? ? ?";
		if (currentSelectedSpeciesCard.Species.SpeciesUnlockStatus == SPECIES_UNLOCK_STATUS.CURRENT
		    	|| currentSelectedSpeciesCard.Species.SpeciesUnlockStatus == SPECIES_UNLOCK_STATUS.COMPLETED_EVOLUTION) {
			SpeciesNameLabel.text = currentSelectedSpeciesCard.Species.SpeciesName;
			SpeciesDescriptionLabel.text = currentSelectedSpeciesCard.Species.Description;
		}
		else if (currentSelectedSpeciesCard.Species.SpeciesUnlockStatus == SPECIES_UNLOCK_STATUS.READY_TO_EVOLVE) {
			SpeciesDescriptionLabel.text = string.Empty;
			EvolveButton.gameObject.SetActive(true);
			if (currentSelectedSpeciesCard.Species.WorldID > g.CurrentWorldID) {
				EvolveButtonLabel.text = "Meta Evolve!";
			}
			else {
				EvolveButtonLabel.text = "Evolve!";
			} 
			SpeciesDescriptionLabel.gameObject.SetActive(false);
		}
		else if (currentSelectedSpeciesCard.Species.SpeciesUnlockStatus == SPECIES_UNLOCK_STATUS.WORKING_ON) {
			SpeciesDescriptionLabel.text = "Keep breeding higher stats to enable Evolution to this Species!";
		}
		else {
			SpeciesDescriptionLabel.text = "Keep Evolving to unlock this Species!";
		}
		DerpInfoTweenAlpha.ResetToBeginning();
		DerpInfoTweenAlpha.PlayForward();
	}

	public void WorldCardSelected (WorldCardController wcc) {
		// Clicking a different world's card clears the species selection, the same way Update does
		// when scrolling away.
		if (wcc.World.WorldID != currentWorldIndex + 1 && currentSelectedSpeciesCard != null) {
			currentSelectedSpeciesCard.SetScale(1f);
			DerpInfoTweenAlpha.PlayReverse();
			currentSelectedSpeciesCard = null;
		}
	}

	/// <summary>
	/// Handler for OnSpeciesUnlocked, which refreshes the info only when the event concerns the
	/// selected species.
	/// </summary>
	public void SpeciesUnlocked (Species s) {
		if (currentSelectedSpeciesCard != null && s == currentSelectedSpeciesCard.Species) {
			UpdateSpeciesInfo();
		}
	}
	
	/// <summary>
	/// Handler for OnSpeciesChanged, which rebuilds every card from the current state. The
	/// selection is dropped because its card goes back to the pool.
	/// </summary>
	public void SpeciesChanged (Species s) {
		currentSelectedSpeciesCard = null;
		ReturnWorldCards();
		AddWorldCards();
	}

	public void EvolveButtonPressed () {
		// The confirm panel receives PopulationController.NextSpecies rather than the selected
		// card's species, and it is parented under the global overlay.
		EvolveConfirmPanelController ecpc = EvolveConfirmPanelControllerPrefab.GetPooledInstance<EvolveConfirmPanelController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
		ecpc.InitWithSpecies(Singleton<PopulationController>.Instance.NextSpecies);
	}

	/// <summary>
	/// Clearing the list after returning the cards keeps AddWorldCards from appending to cards
	/// already back in the pool.
	/// </summary>
	void ReturnWorldCards () {
		foreach (WorldCardController wcc in WorldCards) {
			wcc.ReturnToPool();
		}
		WorldCards.Clear();
	}
	
	public override void ReturnToPool ()
	{
		ReturnWorldCards();
		Singleton<PopulationController>.Instance.OnSpeciesUnlocked.Remove(SpeciesUnlocked);
		Singleton<PopulationController>.Instance.OnSpeciesChanged.Remove(SpeciesChanged);
		base.ReturnToPool();
	}
}
