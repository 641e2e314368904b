using UnityEngine;
using System.Collections;

public class ImportExportPanelController : CloseablePanel {

	public UILabel InfoLabel;
	public UIInput TextInput;
	public UIButton	ImportButton;
	public UIScrollView UIScrollView;
	
	private string startingText;

	protected override void ResetState () {
		base.ResetState ();
		
		// The label text is captured after the export has run, so startingText is what the error
		// message restores later.
		ShowCurrentGameState ();
		startingText = InfoLabel.text;
	}

	// MARK: - export

	private void ShowCurrentGameState () {
		// Brings the in-memory state up to date before serializing, so the export shows the
		// current progress.
		DataController.Instance.UpdateGameStateForSave( !GameController.Instance.OnSplashScreen );
		
		string exportStr = Serializer.ExportGameString (DataController.Instance.CurrentGameState);
		// Reset before and after setting the value, so the scroll view fits the new text length
		// starting from the top.
		this.UIScrollView.ResetPosition ();
		TextInput.value = exportStr;
		this.UIScrollView.ResetPosition ();
		
		ImportButton.isEnabled = true;		
	}



	// MARK: - import

	public void ImportButtonPressed () {
		// Disabled right away so the button cannot be pressed again during an import; it is only
		// enabled again when ShowCurrentGameState runs.
		ImportButton.isEnabled = false;
		LoadGameFromImportedString (TextInput.value);
	
	}

	private void LoadGameFromImportedString (string importStr) {
		// copy the game state over
		GameState newGS = null; 
		try {
			// Any exception thrown while parsing is logged, and it ends up in the same error path
			// as a null result.
			newGS = Serializer.GameStateFromExportString(importStr);
		} catch (System.Exception e) {
			Debug.LogWarning ("exception in importing game state: " + e.Message );
		}
		if (newGS == null) {
			StartCoroutine (_DisplayImportErrorMessage ("Unable to load game from input text."));
			return;
		}
		
		// check some progress to prevent importing a totally blank file
		if (newGS != null) {
			if (!SBUtils.GameStateHasMoreProgressThanCurrent (newGS)) {
				StartCoroutine (_DisplayImportErrorMessage("Imported game has the same or less progress than current, not loading it."));
				return;
			}

			// if the world is the same, we'll treat it as a simple continuation of the same save, otherwise
			// it's actually a full game replacement
			bool fullImport = newGS.GameSaveUniqueId != DataController.Instance.CurrentGameState.GameSaveUniqueId;
			DataController.Instance.ResetGameWithNewGameState (newGS, fullImport);
			
			NotificationController.Instance.SpawnNotification (new Notification("Save Game Imported!", string.Empty, SFX_TYPE.NONE, false) );
		} 
	}
	
	private IEnumerator _DisplayImportErrorMessage (string message) {
		InfoLabel.text = message;
		// The error stays on screen for 3 seconds; then the export text is rebuilt, which also
		// enables the import button again.
		yield return Yielders.WaitFor (3f);
		ShowCurrentGameState();
		InfoLabel.text = startingText;
	}
	
	

}
