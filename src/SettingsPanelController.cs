using System;
using UnityEngine;

/// <summary>
/// Settings panel: music and sound on or off, number notation, toasts, low animation, skipping
/// battle animations, stat deltas as percentages, and a full reset of the game. Each option is
/// saved as the player preference DataController.LoadPlayerPreferences reads on load, and takes
/// effect at once.
/// </summary>
public class SettingsPanelController : CloseablePanel
{
	public UILabel MusicLabel, SFXLabel;
	public UILabel NumberNotationLabel;
	public UILabel ToastNotificationsLabel;
	public UILabel LowAnimationLabel;
	public UILabel SkipBattleAnimationLabel;
	public UILabel StatDeltasLabel;

	private GameState g;

	protected override void ResetState()
	{
		base.ResetState();
		g = Singleton<DataController>.Instance.CurrentGameState;
		PanelTitle.text = "Settings";
		UpdateLabels();
	}

	void UpdateLabels()
	{
		GlobalUIController gui = Singleton<GlobalUIController>.Instance;
		MusicLabel.text = "Music: " + OnOff(g.GetFloatPlayerPref("USER_PREF_MUSIC_VOLUME", 1f) > 0);
		SFXLabel.text = "Sound: " + OnOff(g.GetFloatPlayerPref("USER_PREF_SFX_VOLUME", 1f) > 0);
		NumberNotationLabel.text = "Numbers: " + NumberFormatting.NumberFormatNotation.ToString().ToLower();
		ToastNotificationsLabel.text = "Notifications: " + OnOff(gui.ToastNotifications);
		LowAnimationLabel.text = "Low Animation: " + OnOff(gui.LowAnimationMode);
		SkipBattleAnimationLabel.text = "Skip Battle Animation: " + OnOff(gui.SkipBattleAnimation);
		StatDeltasLabel.text = "Stat Differences: " + (gui.DisplayStatDeltasAsPercentages ? "percent" : "value");
	}

	static string OnOff(bool on)
	{
		return on ? "[00FF00]On[-]" : "[FF4444]Off[-]";
	}

	public void MusicButtonPressed()
	{
		Singleton<GameMenuController>.Instance.MusicToggled();
		UpdateLabels();
	}

	public void SFXButtonPressed()
	{
		Singleton<GameMenuController>.Instance.SFXToggled();
		UpdateLabels();
	}

	/// <summary>
	/// Steps to the next notation, back to the first after the last.
	/// </summary>
	public void NumberNotationButtonPressed()
	{
		AudioController.PlaySelectSFX();
		int next = ((int)NumberFormatting.NumberFormatNotation + 1) % Enum.GetValues(typeof(NUMBER_FORMAT_NOTATION)).Length;
		g.SetIntPlayerPref("USER_PREF_NUMBER_NOTATION", next);
		NumberFormatting.NumberFormatNotation = (NUMBER_FORMAT_NOTATION)next;
		// Strings cached in the old notation are dropped, then the numbers on show are redrawn.
		NumberFormatting.ClearStringCaches();
		Singleton<GlobalUIController>.Instance.UpdateSlurpiesCountLabel();
		Singleton<GlobalUIController>.Instance.CurrentScreenController.UpdateUI();
		UpdateLabels();
	}

	public void ToastNotificationsButtonPressed()
	{
		AudioController.PlaySelectSFX();
		GlobalUIController gui = Singleton<GlobalUIController>.Instance;
		gui.ToastNotifications = !gui.ToastNotifications;
		g.SetIntPlayerPref("USER_PREF_TOAST_NOTIFICATIONS", gui.ToastNotifications ? 1 : 0);
		UpdateLabels();
	}

	public void LowAnimationButtonPressed()
	{
		AudioController.PlaySelectSFX();
		GlobalUIController gui = Singleton<GlobalUIController>.Instance;
		gui.LowAnimationMode = !gui.LowAnimationMode;
		g.SetIntPlayerPref("USER_PREF_LOW_ANIMATION", gui.LowAnimationMode ? 1 : 0);
		gui.LowAnimationToggled();
		UpdateLabels();
	}

	public void SkipBattleAnimationButtonPressed()
	{
		AudioController.PlaySelectSFX();
		GlobalUIController gui = Singleton<GlobalUIController>.Instance;
		gui.SkipBattleAnimation = !gui.SkipBattleAnimation;
		g.SetIntPlayerPref("USER_PREF_SKIP_BATTLE_ANIMATION", gui.SkipBattleAnimation ? 1 : 0);
		UpdateLabels();
	}

	public void StatDeltasButtonPressed()
	{
		AudioController.PlaySelectSFX();
		GlobalUIController gui = Singleton<GlobalUIController>.Instance;
		gui.DisplayStatDeltasAsPercentages = !gui.DisplayStatDeltasAsPercentages;
		g.SetIntPlayerPref("USER_PREF_STAT_DELTAS_AS_PERCENTAGES", gui.DisplayStatDeltasAsPercentages ? 1 : 0);
		foreach (StandardCreatureCardController scc in Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers) {
			scc.UpdateStatDeltaLabels();
		}
		UpdateLabels();
	}

	public void ResetGameButtonPressed()
	{
		AudioController.PlaySelectSFX();
		Singleton<NotificationController>.Instance.SpawnPopup(new Popup("[FF4444]Reset Game?",
			"All progress in this save is erased. This cannot be undone!",
			ResetGameConfirmed, null, "Reset"));
	}

	public void ResetGameConfirmed()
	{
		AnalyticsHelper.LogEvent("HARD_RESET");
		// Replacing the game state also closes every open panel, this one included.
		Singleton<DataController>.Instance.HardResetSaveGame();
	}
}
