/*
 * Drives one game menu button, choosing its sprite, tint and tooltip from its GAME_MENU_ACTION.
 * InitWithDetails casts the generic item and calls UpdateButtonUI. ExecuteCallback repeats that
 * refresh after the base callback, so a changed volume preference retints the SFX or music icon.
 * CheckIfButtonActionable keeps the button pressable and only shows or hides the notification
 * label.
 */
using UnityEngine;

public class GameMenuActionButtonController : ActionButtonController {

	private GameMenuActionItem gameMenuActionItem;

	public UILabel NotificationLabel;

	/// <summary>
	/// Set in CheckIfButtonActionable and used only to show or hide NotificationLabel.
	/// </summary>
	private bool showNotification;

	public override void InitWithDetails(float delay, Vector3 startPosition, ActionItem actionItem, Vector3 buttonTweenPositionFrom, Vector3 buttonTweenPositionTo) {
		base.InitWithDetails(delay, startPosition, actionItem, buttonTweenPositionFrom, buttonTweenPositionTo);
		// The cast requires a GameMenuActionItem; any other ActionItem type throws
		// InvalidCastException.
		this.gameMenuActionItem = (GameMenuActionItem)actionItem;
		this.UpdateButtonUI();
	}

	private void UpdateButtonUI() {
		this.SetButtonSprite();
		this.SetTooltipDescription();
	}

	private void SetButtonSprite() {
		// Colour and width are reset before the switch so an earlier tint or width does not
		// persist. Actions without a case keep their previous sprite name.
		this.ButtonSprite.color = Color.white;
		this.ButtonSprite.width = 96;
		switch(this.gameMenuActionItem.GameMenuAction) {
			case GAME_MENU_ACTION.ACHIEVEMENTS:
				this.ButtonSprite.spriteName = "achievements";
				break;
			case GAME_MENU_ACTION.ENCYCLOPEDIA:
				this.ButtonSprite.spriteName = "Book";
				break;
			case GAME_MENU_ACTION.SETTINGS:
				this.ButtonSprite.spriteName = "Settings";
				break;
			case GAME_MENU_ACTION.REDDIT:
				this.ButtonSprite.spriteName = "reddit";
				break;
			case GAME_MENU_ACTION.SAVES:
				this.ButtonSprite.spriteName = "disc";
				this.ButtonSprite.width = 86;
				break;
			case GAME_MENU_ACTION.SFX:
				this.ButtonSprite.spriteName = "SoundOn";
				float sfxVolume = Singleton<DataController>.Instance.CurrentGameState.GetFloatPlayerPref("USER_PREF_SFX_VOLUME", 1f);
				// Volume is read from player prefs with a default of 1. Only a value of exactly 0
				// gives the red tint; any other volume stays white.
				this.ButtonSprite.color = ((sfxVolume != 0f) ? Color.white : Constants.RED_TINT);
				this.ButtonSprite.width = 86;
				break;
			case GAME_MENU_ACTION.MUSIC:
				this.ButtonSprite.spriteName = "Music";
				float musicVolume = Singleton<DataController>.Instance.CurrentGameState.GetFloatPlayerPref("USER_PREF_MUSIC_VOLUME", 1f);
				// Same rule as SFX, using the music volume preference.
				this.ButtonSprite.color = ((musicVolume != 0f) ? Color.white : Constants.RED_TINT);
				this.ButtonSprite.width = 86;
				break;
			case GAME_MENU_ACTION.STATS:
				this.ButtonSprite.spriteName = "player";
				this.ButtonSprite.width = 86;
				break;
			case GAME_MENU_ACTION.DIALOGS:
				this.ButtonSprite.spriteName = "speech bubble";
				this.ButtonSprite.width = 86;
				break;
		}
	}

	public override void SetTooltipDescription() {
		base.SetTooltipDescription();
		// Actions without a case get an empty tooltip.
		string tooltipText = string.Empty;
		switch(this.gameMenuActionItem.GameMenuAction) {
			case GAME_MENU_ACTION.ACHIEVEMENTS:
				tooltipText = "[00FF00]Achievements[-]\nEarn Slurpies by completing achievements!";
				break;
			case GAME_MENU_ACTION.ENCYCLOPEDIA:
				tooltipText = "[00FF00]Encyclopedia of Derp[-]\nHelp and info on game concepts and features.";
				break;
			case GAME_MENU_ACTION.SETTINGS:
				tooltipText = "[00FF00]Settings[-]\nChange game settings, view your stats, etc.";
				break;
			case GAME_MENU_ACTION.REDDIT:
				tooltipText = "[00FF00]Reddit[-]\nPost feedback or ideas, get early news of game changes, discuss strategy with other players.";
				break;
			case GAME_MENU_ACTION.SAVES:
				tooltipText = "[00FF00]Saves[-]\nSet up cloud saves or import a game save etc.";
				break;
			case GAME_MENU_ACTION.MUSIC:
				tooltipText = "[00FF00]Music[-]\nWhat?! You don't like the awesome in-game music?";
				break;
			case GAME_MENU_ACTION.SFX:
				tooltipText = "[00FF00]Sound Effects[-]\nToggle sounds effects on / off.";
				break;
			case GAME_MENU_ACTION.STATS:
				tooltipText = "[00FF00]Stats[-]\nSee your game stats - how many cookies you've baked etc.";
				break;
			case GAME_MENU_ACTION.DIALOGS:
				tooltipText = "[00FF00]Messages from the Gods[-]\nRe-read all the past tutorials and quests the Gods have given.";
				break;
		}
		this.TooltipTool.TooltipText = tooltipText;
	}

	public override void CheckIfButtonActionable() {
		base.CheckIfButtonActionable();
		// Every game menu button is actionable; only the notification badge varies.
		this.Actionable = ACTIONABLE.YES;
		switch(this.gameMenuActionItem.GameMenuAction) {
			case GAME_MENU_ACTION.ACHIEVEMENTS:
				// Only ACHIEVEMENTS and ENCYCLOPEDIA read a notification flag from
				// GameMenuController. All other actions hide the label.
				this.showNotification = Singleton<GameMenuController>.Instance.AchievementNotification;
				break;
			case GAME_MENU_ACTION.ENCYCLOPEDIA:
				this.showNotification = Singleton<GameMenuController>.Instance.EncyclopediaNotification;
				break;
			default:
				this.showNotification = false;
				break;
		}
		this.NotificationLabel.gameObject.SetActive(this.showNotification);
	}

	public void OnPress() {
	}

	public override void ExecuteCallback() {
		base.ExecuteCallback();
		// Refreshes after the base callback so the sprite tint and tooltip match any preference
		// the callback changed.
		this.UpdateButtonUI();
	}
}
