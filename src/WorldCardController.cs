/*
 * Shows one world in the evolutions panel: its picture, its five species cards in a grid, and
 * relays of card clicks to the panel. InitWithWorld stores the panel before calling AddSpecies,
 * because the current species' card is pressed after a short delay and reports through that panel.
 * ReturnToPool returns the species cards together with the world card.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldCardController : PooledObject {

	public WorldCardSpeciesController WorldCardSpeciesControllerPrefab;
	public UISprite BackgroundSprite;
	public UITexture WorldTexture;
	public GameObject LockUI;
	public World World;
	public UIGrid SpeciesGrid;

	public List<WorldCardSpeciesController> SpeciesCards = new List<WorldCardSpeciesController>();

	EvolutionsPanelController EvolutionsPanelController;

	public void InitWithWorld (World w, EvolutionsPanelController epc) {
		World = w;
		WorldTexture.mainTexture = SBUtils.TextureForWorldType(w.WorldType);
		// Worlds not yet reached are tinted black.
		WorldTexture.color = (w.WorldID <= Singleton<DataController>.Instance.CurrentGameState.CurrentWorldID) ? Color.white : Color.black;
		EvolutionsPanelController = epc;
		int worldClears = SBUtils.WorldClears(World.WorldType);
		int totalRPGranted = (int)w.FirstTimeRADPointsGranted;
		while (worldClears > 0) {
			totalRPGranted --;
			totalRPGranted = Mathf.Max(totalRPGranted, (int)w.MinimumRADPointsGranted);
			worldClears--;
		}
		// Zero-padded, so world 2 becomes "002" and names sort numerically as text.
		name = World.WorldID.ToString("D3");
		AddSpecies ();
	}

	void AddSpecies () {
		// World n holds species IDs 5n − 4 to 5n, so world 3 holds 11 to 15.
		int firstSpeciesID = 1 + (World.WorldID - 1) * 5;
		for (int id = firstSpeciesID; id < firstSpeciesID + 5; id++) {
			WorldCardSpeciesController wcsc = WorldCardSpeciesControllerPrefab.GetPooledInstance<WorldCardSpeciesController>(SpeciesGrid.transform);
				Species s = Singleton<DataController>.Instance.GameData.Species.Find(i => (i.SpeciesID == id));
				wcsc.InitWithSpecies(s, this);
				SpeciesCards.Add(wcsc);
			if ((int)Singleton<DataController>.Instance.CurrentGameState.CurrentSpeciesID == s.SpeciesID) {
				// The current species' card is pressed after 0.05 s, selecting it on the panel as
				// if it had been clicked.
				StartCoroutine(SBUtils._ActionAfterDelay(wcsc.SpeciesButtonPressed, .05f));
			}
		}
		SpeciesGrid.Reposition();
	}

	public void SpeciesCardSelected (WorldCardSpeciesController wcsc) {
		EvolutionsPanelController.SpeciesCardSelected(wcsc);
	}

	public void WorldCardSelected () {
		EvolutionsPanelController.WorldCardSelected(this);
	}

	public override void ReturnToPool ()
	{
		foreach (WorldCardSpeciesController wcsc in SpeciesCards) {
			wcsc.ReturnToPool();
		}
		// Clearing the list lets a pooled card start its next world empty.
		SpeciesCards.Clear();
		base.ReturnToPool();
	}
}
