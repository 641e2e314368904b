using System;
using UnityEngine;

/// <summary>
/// Save games panel: when the game was last saved here and to the cloud, the way into cloud saves
/// (login, or a sync once logged in), and the export / import of the save as text.
/// </summary>
public class SaveGamesPanelController : CloseablePanel
{
	public ImportExportPanelController ImportExportPanelControllerPrefab;
	public CloudLoginController CloudLoginControllerPrefab;
	public UILabel LocalSaveLabel;
	public UILabel CloudSaveLabel;

	protected override void ResetState()
	{
		base.ResetState();
		PanelTitle.text = "Save Games";
		UpdateSaveLabels();
	}

	void UpdateSaveLabels()
	{
		GameState g = Singleton<DataController>.Instance.CurrentGameState;
		LocalSaveLabel.text = "Last saved: " + SaveTimeString(g.LastLocalSaveTime);
		if (Singleton<PlayFabController>.Instance.LoggedIn()) {
			CloudSaveLabel.text = "Last cloud save: " + SaveTimeString(g.LastCloudSaveTime);
		} else {
			CloudSaveLabel.text = "Cloud saves: not connected";
		}
	}

	static string SaveTimeString(DateTime t)
	{
		return t == DateTime.MinValue ? "never" : t.ToString("yyyy-MM-dd HH:mm");
	}

	/// <summary>
	/// Syncs when a cloud sync is possible; otherwise the login panel takes this one's place.
	/// </summary>
	public void CloudSaveButtonPressed()
	{
		if (Singleton<PlayFabController>.Instance.CloudSyncPossible()) {
			AudioController.PlaySelectSFX();
			Singleton<DataController>.Instance.CloudSyncGame(true, false);
			UpdateSaveLabels();
		} else {
			CloudLoginControllerPrefab.GetPooledInstance<CloudLoginController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
			CloseButtonPressed();
		}
	}

	public void ImportExportButtonPressed()
	{
		ImportExportPanelControllerPrefab.GetPooledInstance<ImportExportPanelController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
		CloseButtonPressed();
	}
}
