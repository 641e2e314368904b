/*
 * Drives the game menu button. A check once a second shows a badge label while any achievement is
 * claimable or the encyclopedia flag is set. Pressing the button toggles a pooled action menu that
 * offers five actions. The menu reference is held until ActionMenuClosed clears it, so each press
 * either closes the open menu or builds a new one. Each action opens a pooled panel under the
 * global overlay or shows past dialogs, and two more methods toggle music and sound volume.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

// Game menu button that opens an action menu for settings, achievements, encyclopedia, dialogs and save games
public class GameMenuController : Singleton<GameMenuController>, IActionMenu
{
	public GameMenuActionMenuController GameMenuActionMenuControllerPrefab;
	public SettingsPanelController SettingsPanelPrefab;
	public AchievementsPanelController AchievementsPanelPrefab;

	public EncyclopediaPanelController EncyclopediaPrefab;
	public SaveGamesPanelController SaveGamesPanelControllerPrefab;

	// PERSISTENT NODE REFERENCES
	public UIButton GameMenuButton;
	public UIWidget GameMenuUI;
	public UILabel NotificationLabel;
	public bool AchievementNotification = false;

	public bool EncyclopediaNotification = false;

	GameMenuActionMenuController GameMenuActionMenuController;


	protected override void Awake()
	{
		base.Awake();

		TooltipTool GameMenuTooltip = GameMenuButton.GetComponent<TooltipTool>();
		GameMenuTooltip.TooltipText = "[00FF00]Game Menus[-]\nSettings, Achievements, Encyclopedia!";
	}

	void Start()
	{
		// The first check runs one second after Start and then repeats every second. It is invoked
		// by its method name, so renaming CheckIfNotificationLabelShouldShow stops the badge
		// updating without any compile error.
		InvokeRepeating("CheckIfNotificationLabelShouldShow", 1f, 1f);
	}


	void CheckIfNotificationLabelShouldShow()
	{
		// Only the achievement flag is recomputed here. EncyclopediaNotification keeps whatever
		// value it already holds.
		this.AchievementNotification = g.AchievementItems.Find(i => i.AchievementState == ACHIEVEMENT_STATE.CLAIMABLE) != null;
		if(this.AchievementNotification || this.EncyclopediaNotification)
		{
			NotificationLabel.gameObject.SetActive(true);
		}
		else
		{
			NotificationLabel.gameObject.SetActive(false);
		}
	}

	public void ActionMenuClosed()
	{
		// This method is passed to OpenMenu as the close callback. Once it runs, the next button
		// press builds a fresh menu instead of trying to close the old one.
		GameMenuActionMenuController = null;
	}

	public void OpenActionMenu()
	{
		// if it's already open, just close it then
		if(this.GameMenuActionMenuController != null)
		{
			// The reference is not cleared here; only ActionMenuClosed clears it.
			this.GameMenuActionMenuController.CloseMenu(false);
		}
		else
		{
			this.GameMenuActionMenuController = this.GameMenuActionMenuControllerPrefab.GetPooledInstance<GameMenuActionMenuController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);

            List<GameMenuActionItem> availableActions = new List<GameMenuActionItem>();

            // Actions reach Init in the order they are added to this list.
            availableActions.Add(new GameMenuActionItem(OpenEncyclopedia, GAME_MENU_ACTION.ENCYCLOPEDIA));
            availableActions.Add(new GameMenuActionItem(OpenDialogs, GAME_MENU_ACTION.DIALOGS));
            availableActions.Add(new GameMenuActionItem(OpenAchievements, GAME_MENU_ACTION.ACHIEVEMENTS));
            availableActions.Add(new GameMenuActionItem(OpenSaveGames, GAME_MENU_ACTION.SAVES));
            availableActions.Add(new GameMenuActionItem(OpenSettings, GAME_MENU_ACTION.SETTINGS));

			this.GameMenuActionMenuController.Init(GameMenuUI, availableActions);
			this.GameMenuActionMenuController.OpenMenu(ActionMenuClosed);
		}
    }

    public void OpenSettings()
    {
		SettingsPanelPrefab.GetPooledInstance<SettingsPanelController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
    }

    public void OpenAchievements()
    {
		AchievementsPanelPrefab.GetPooledInstance<AchievementsPanelController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
	}

    public void OpenEncyclopedia()
    {
		EncyclopediaPrefab.GetPooledInstance<EncyclopediaPanelController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
    }

    public void OpenSaveGames()
    {
		SaveGamesPanelControllerPrefab.GetPooledInstance<SaveGamesPanelController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
		AudioController.PlaySelectSFX();
	}

   public void MusicToggled()
    {
		AudioController.PlaySelectSFX();

		// Only an exact 0 counts as muted. A stored 0 becomes 1, and any other value, such as 0.4,
		// becomes 0. With no saved pref the default of 1 applies, so the first press mutes.
		float currentVolume = g.GetFloatPlayerPref("USER_PREF_MUSIC_VOLUME", 1f);
		Singleton<AudioController>.Instance.SetMusicVolume(currentVolume == 0 ? 1 : 0);
    }

    public void SFXToggled()
    {
		AudioController.PlaySelectSFX();

		// Same toggle rule as the music setting above, applied to sound effects.
		float currentVolume = g.GetFloatPlayerPref("USER_PREF_SFX_VOLUME", 1f);
		Singleton<AudioController>.Instance.SetSFXVolume(currentVolume == 0 ? 1 : 0);
    }
    public void OpenDialogs()
    {
		AudioController.PlaySelectSFX();

		Singleton<TutorialController>.Instance.ShowPastDialogs();
    }

}
