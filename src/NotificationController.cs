/*
 * Shows player-facing messages through two first-in, first-out queues. Toast notifications go to a
 * single NotificationPanelController, and popups go to pooled PopupController instances on the
 * global overlay. Only the head of each queue is on screen: a new entry is shown at once only when
 * it is the sole entry. The panel or popup must call NotificationCompleted or PopupCompleted when
 * it finishes, so the next entry appears. Both queues are emptied whenever DataController reports
 * a game state load. The class also shows release notes once per version change and opens
 * scrolling text panels, which are not queued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotificationController : Singleton<NotificationController> {

	/// <summary>
	/// A fresh pooled instance is taken from this prefab each time a popup reaches the front of the
	/// queue.
	/// </summary>
	public PopupController PopupPrefab;
	public ScrollingTextPanelController ScrollingTextPanelPrefab;

	/// <summary>
	/// The one panel that displays the notification at the head of the queue.
	/// </summary>
	public NotificationPanelController notificationPanelController;

	/// <summary>
	/// These non-generic queues hold the structs boxed, so reading an entry needs a cast back to
	/// Notification or Popup, as the Completed methods do.
	/// </summary>
	private Queue Notifications = new Queue();
	private Queue Popups = new Queue();

	/// <summary>
	/// Calls the Singleton base Awake and then subscribes GameLoaded to DataController's load
	/// event.
	/// </summary>
	protected override void Awake () {
		base.Awake();
		Singleton<DataController>.Instance.OnGameStateLoaded.Add(GameLoaded);
	}

	/// <summary>
	/// Only empties the queues. A toast or popup already on screen still calls its Completed method
	/// later, and the Count guards there turn that call into a no-op.
	/// </summary>
	private void GameLoaded() {
		Notifications.Clear();
		Popups.Clear();
	}

	/// <summary>
	/// Stores this version's key before deciding whether to show anything, so the notes appear once
	/// per version change.
	/// </summary>
	public void ShowUpdateNotes(bool forceShow) {

		// The key is "v" followed by DataController.Version; for example, a Version of "12" gives
		// "v12".
		string keyName = "v"+Singleton<DataController>.Instance.Version;

		// A null default means a game state that never stored the key reads back null, which the
		// check below treats as a first run.
		string previousKeyValue = Singleton<DataController>.Instance.CurrentGameState.GetStringPlayerPref("USER_PREF_LAST_APP_RELEASE_NOTES_VERSION_SEEN", null);
		Singleton<DataController>.Instance.CurrentGameState.SetStringPlayerPref("USER_PREF_LAST_APP_RELEASE_NOTES_VERSION_SEEN", keyName);

		//	Skip on first run, or if this version's notes were already seen and we're not forcing them to show
		if (string.IsNullOrEmpty(previousKeyValue) || (previousKeyValue == keyName && !forceShow)) {
			return;
		}

		// Reaching here means the saved key differs from this version's key, or it matches and
		// forceShow is true. With no saved key the notes are skipped even when forced, because the
		// first-run check comes first.
		string title = "Update Notes";
		// One literal joined with '+', with the newest entry first. Each entry is a header line, a
		// description line and an empty line.
		string content = 
		"[00FF00]v1.3[-] - June 20th\n" +
		"Mutation Point costs rebalanced to be slightly more expensive earlier on, massively cheaper later. Candy Game now shows scaled time remaining and when adding time. All Artifacts can now drop from any map level.\n" +
		"\n" +
		"[00FF00]v1.2[-] - June 18th\n" +
		"Sands of Time artifact added, Slurpy & Wheel spawns now won't appear while playing the Candy mini-game, fix for Horn of Rejuvenation not working if Energy is low.\n" +
		"\n" +
		"[00FF00]v1.1.3[-] - June 11th\n" +
		"Performance improvements for Time Warp and clearing maps quickly. Candy Mill tooltip now shows a per-candy time. Fixes for creatures spawning with 0 Vitality not showing up, battle sounds playing when the warfare screen isn't shown.\n" +
		"\n" +
		"[00FF00]v1.1[-] - June 8th\n" +
		"Time Warp can now be paused by default (tap on it to start/stop). Sand Stopper Artifact removed from the game - if you had it activated you'll get the Slurpy cost refunded.\n" +
		"\n" +
		"[00FF00]v1[-] - June 1st\n" +
		"Version 1! Thanks to everyone who's been playing the beta over the last months! As an *extra* thanks all beta players get 100 free Slurpies, enjoy! :)\n" +
		"\n" +
		"[00FF00]v0.34.1[-] - May 31st\n" +
		"Achievement rewards reworked to give fewer at the start, more for higher levels earned. Game menu reworked - music / sfx sliders now in settings along with the Reddit button and a new toggle for displaying stat deltas as percentages. +100% Research nodes changed to show 2x instead to be easier to read. Potion costs in the Slurpy Shop reduced. Many fixes for Derp cards getting in weird states.\n" +
		"\n" +
		"[00FF00]v0.34[-] - May 25th\n" +
		"Assigning a creature to a full job will now kick out the weakest creature in that job. Auto-sacrifice leaders option changed to affect all replaced creatures. Google version now uses Google login to cloud save instead of needing a custom signup, Google Leaderboards and Achievements systems integrated. Fix for non-interactable 'zombie' cards.\n" +
		"\n" +
		"[00FF00]v0.33[-] - May 17th\n" +
		"Slurpy Shop reworked to include Special Offers. Hyper Mutator RAD buffed (+3 > +5). Can now click/tap through Raid loot animation to speed it up. All on screen spawn items will be auto-removed after 10s to improve game performance. Game evolution requirements rebalanced again to be somewhat harder (thanks for all the feedback that these were now too easy!).\n" +
		"\n" +
		"[00FF00]v0.32[-] - May 5th\n" +
		"Inspire now has a lower default (1/200 > 1/1000) chance to spawn Candies, each stack of Inspire will buff this chance (5 stacks = 1/200). Candies from Inspire now need to be picked up. Gene Genie Potion buffed (4x > 5x), Wall Bouncer potion reworked to grant 5x Energy regen instead of instantly refilling Energy, Farsight Potion cost reduced (40 > 30). Raids button now shown by default to make it easier to understand what they are. Video ads can now spawn more frequently and will reward a few Candies or a Slurpy.\n" +
		"\n" +
		"[00FF00]v0.31[-] - May 4th\n" +
		"Game rebalance - a couple of early evolutions are now harder, all of the later ones are now (much) easier! Also adds the ability to trade Candies for Mutation Points. Fix for Potion Raids awarding the wrong Potion types.\n" +
		"\n" +
		"[00FF00]v0.30.3[-] - May 2nd\n" +
		"Artifact drop rates increased, faster map initialization, game time per evo / world now tracked in stats, Candy Mill generation rate nerfed to 1 every week from 1 every 2 days.\n" +
		"\n" +
		"[00FF00]v0.30.2[-] - May 1st\n" +
		"Raids can now be cancelled by tapping the active raid button.\n" +
		"\n" +
		"[00FF00]v0.30.1[-] - Apr 28th\n" +
		"Two new Artifacts added, Artifact map drop levels lowered, tweaks to Raid UI. Fix for population not sorting on creature level-up.\n" +
		"\n" +
		"[00FF00]v0.30[-] - Apr 27th\n" +
		"Raids feature added! Activate Artifacts to unlock. Changed timer display style to 6m 45s instead of 06:45, etc. 'N' added as a hotkey to hide/reveal unassigned Derps. Many UI panels updated to be more consistent, look neater.\n" +
		"\n" +
		"[00FF00]v0.29.1[-] - Apr 18th\n" +
		"Artifact drop rate doubled to make it easier to find them all. Updated Mutation benefit descriptions to be clearer how multipliers work. Fix for Cookie Upgrade buttons not unlocking on gaining enough Cookies to use them.\n" +
		"\n" +
		"[00FF00]v0.29[-] - Apr 18th\n" +
		"Game rebalance! Please see https://redd.it/65xsnv for discussion of why the changes were needed. Evolution requirements are now higher, Warfare Maps will grant slightly fewer buildings on average, Maps have diminishing loot/building numbers each time you reset Map level. Battle & Research reset costs now reset on each evolution, along with the Map loot / buildings diminishing returns.\n" +
		"\n" +
		"[00FF00]v0.28.4[-] - Apr 13th\n" +
		"Fixes for Candy game not updating multiplier on missed hit, Warfare screen info label missing multipliers.\n" +
		"\n" +
		"[00FF00]v0.28.3[-] - Apr 12th\n" +
		"Improved screen info labels, fixes for tutorial system breaking in some edge-cases.\n" +
		"\n" +
		"[00FF00]v0.28.2[-] - Apr 8th\n" +
		"Hyper Mutator RAD buffed to 3MP per stack (from 2MP), RAD reset cost reset. Improved Upgrade Prestige button tooltips. Unlocking Super Powered will now update running Powers. Fixes for various bugs caused by trying to drag Derps and use keybinds at the same time or trying to drag multiple Derp cards at the same time (on touch screens), Cookie Upgrade Prestige level not resetting on World change.\n" +
		"\n" +
		"[00FF00]v0.28.1[-] - Apr 6th\n" +
		"Mutation and Research cost scaling added to the Encyclopedia. Fixes for Glitchy double counting on Molten Sands.\n" +
		"\n" +
		"[00FF00]v0.28[-] - Apr 5th\n" +
		"The production screen now has 3 upgrades to boost your cookies / army / research! Radial menus reworked to stay open on use unless spawning an overlay. Artifact map drop levels lowered. Dinner Bell Artifact now works during Battle. Final world debuff ... buffed(?). Research cost curve now more aggressive to disincentivize stacking one research, research trees and reset costs reset.\n" +
		"\n" +
		"[00FF00]v0.27.6[-] - Mar 30th\n" +
		"Powers now have a 1hr maximum stackable timer. General, Angel & Reaper will keep their settings through evolution, several fixes involving moving creatures around with the population details panel open.\n" +
		"\n" +
		"[00FF00]v0.27.5[-] - Mar 29th\n" +
		"Adds mass-sacrifice button to breeding screen radial menu. Bloodthirtsty nerfed to 2x (from 3x). Fixes for default role when population details panel is open and dragging unassigned Derps 'up', Super Powered to affect Heart Burn, Selection RAD not multiplying Equalizer, handles game states with 3+ leaders on load, removes unused dialogs from past dialog panel.\n" +
		"\n" +
		"[00FF00]v0.27.4[-] - Mar 27th\n" +
		"Buildings now kept through evolutions (still reset on changing worlds) so you can stack up crazy numbers of them. Candy Mills nerfed to 1 Candy/48hrs (from 24hrs). Dialogs now insta-close on hitting the 'x' button. Free Map / Research reset cost reset now done on Meta Evolution instead of every Evolution. Stats moved onto settings panel, past dialogs can be opened from the game menu.\n" +
		"\n" +
		"[00FF00]v0.27.3[-] - Mar 25th\n" +
		"Tutorial System reworked to allow skipping dialogs, have a log of past-tutorials to re-read if you want to. Battle panel animations significantly sped up. Energy Regen research buffed to +5% additive (instead of diminishing returns). Visions RAD buffed to not impact research costs. Action menus will now close on opening Evolutions / RADs screen. Fix for formatting of small decimals.\n" +
		"\n" +
		"[00FF00]v0.27.2[-] - Mar 22nd\n" +
		"Inspire reworked to be stackable instead of a one-time unlock, Attack Power and Army HP Research moved down a tier, research trees reset. Great Fields RAD will now also increase the number of buildings found. RAD, research and map reset costs reset, current map progress reset. Mutations Panel now shows where your MP are coming from. Heart Burn Energy cost reduced to 10 (from 20). Fix(?) for random sound blips, Bloodthirsty not changing attack speed.\n" +
		"\n" +
		"[00FF00]v0.27.1[-] - Mar 21th\n" +
		"Angel/Reaper logic upgraded to also use Derp level and Angel timer won't reset when flip-flopping between Angel/Reaper. Talented nerfed to 4x (from 10x) as it was so overpowered I kept getting feedback asking if it was broken. Farsight Mutation renamed to 'Recon' and buffed to 20% (from 10%). WebGL 2 enabled for browsers that support it. Mutation Point reset cost reset. Time Warp now pauses during Evolution and Artifact animations.\n" +
		"\n" +
		"[00FF00]v0.27[-] - Mar 19th\n" +
		"Time Warp from sands / the Candy game will now start off paused unless TW is already running. Two new RADs added, Living Room RAD buffed to 2 free pop per stack (from 1), Super Sizer RAD removed. RADs have been force-reset, RAD reset cost reset, progress on current map reset. Energy Regen Research changed to be 5% per level, compounding. Map generation algorithm changed to allow 'lakes'.\n" +
		"\n" +
		"[00FF00]v0.26[-] - Mar 17th\n" +
		"Research Point costs reduced to make gaining more researches / Research MP's easier. Mutation costs curve changed be cheaper at start, more expensive later on. Freaky nerfed, Equalizer buffed. Time from Chrono Candy game nerfed to base 20s/hit (from 30s/hit), Candy can now drop in battle. Adds the Derp Hammer research and moves First Strike from a passive Idle research to Active research that costs Energy to trigger. Mutations and Research reset, all reset costs reset, research reset costs will now reset each Evolution instead of Meta Evolution.\n" +
		"\n" +
		"[00FF00]v0.25.1[-] - Mar 14th\n" +
		"Fixes for game crashing on triggering time warp, population details overlay stretching, incorrect amount of cookies being spent on population upgrades.\n" +
		"\n" +
		"[00FF00]v0.25[-] - Mar 12th\n" +
		"Evolution requirements rebalanced. Species stat gain buffed to ^3 (from ^2), Freaky mutation buffed to be +/- 2^level (from +/- level). Hyper Mutator RAD buffed to 2 MP per stack (from 1). Reset costs now go up by 5 instead of 10 Slurpies. Boot Camp nerfed to 10x (from 100x) benefit. All reset costs reset.\n" +
		"\n" +
		"[00FF00]v0.24.2[-] - Mar 7th\n" +
		"You can now import Slurpies from the old game version by importing an old game save (can only be done once!). Adds confirm for exiting Candy game if you have time remaining. Map reset costs now reset on evolution. Inspire clicks now count towards earning Mutation Points and baking stats.\n" +
		"\n" +
		"[00FF00]v0.24.1[-] - Mar 6th\n" +
		"Rebalanced stat requirements for evolutions to be (a lot) lower. Tweaks for Candy game speed, more accurate colliders for clicking Derps. Draft fixed on Battle Panel. Improved how upgrade UI behaves when closing or switching between different screens.\n" +
		"\n" +
		"[00FF00]v0.23[-] - Mar 2nd\n" +
		"Multiple Worlds and RADs re-implemented. Candy game now speeds up less quickly and misses reduce the speed multiplier. Battle map difficulty curve reduced and each map clear now grants a Mutation Point. Draft button added to population details panel. Potion:Slurpy trade ratio buffed to 3:1. Equalizer now also works every time a Derp levels up.\n" +
		"\n" +
		"[00FF00]v0.22[-] - Feb 26th\n" +
		"Candy game made slightly easier, Inspire tap benefit doubled. Artifacts in the Slurpy Shop now show the level they unlock from, costs for artifacts made cheaper overall - now 50 * (number found+1).\n" +
		"\n" +
		"[00FF00]v0.21[-] - Feb 26th\n" +
		"Candy Mills can now be found on the battle maps, each earns 1 CHRONO CANDY per day. Inspire added as a new active research - makes it so you can tap on the cookie factory to earn cookies and, rarely, candies (genius!?!). Candy can be used to play Chrono Candy Crunch - a mini-game on the production screen - to earn Time Warping. Trade re-added to the game as an Active research. Talented nerfed to 10x (from 100x).\n" +
		"\n" +
		"[00FF00]v0.20[-] - Feb 21st\n" +
		"Max offline time changed to be 3 hours by default, Fortua god upgrade reworked to be 9 levels to match the other Gods and gives +1 hour to that maximum (12 hours max Time Warp when capped). Wheel of Fortua trading now unlocks at the same time as earning the first free spin (instead of being a 200 Slurpy cost).\n" +
		"\n" +
		"[00FF00]v0.19.3.3[-] - Feb 20th\n" +
		"Fixes for research and mutation resets not working as intended.\n" +
		"\n" +
		"[00FF00]v0.19.3.2[-] - Feb 20th\n" +
		"Equalizer now multiplied by species stat multipler, improved descriptions for mutations that get multiplied.\n" +
		"\n" +
		"[00FF00]v0.19.3.1[-] - Feb 20th\n" +
		"Reworked cloud saving to reduce memory usage when syncing.\n" +
		"\n" +
		"[00FF00]v0.19.2[-] - Feb 19th\n" +
		"Added Species descriptions on the evolution pane, various bug fixes.\n" +
		"\n" +
		"[00FF00]v0.19.1[-] - Feb 18th\n" +
		"Dialog text now appears faster, the screen tab will also open the population details if you're already on that screen, minor bug fixes.\n" +
		"\n" +
		"[00FF00]v0.19[-] - Feb 17th\n" +
		"Evolutions and Mutations re-implemented, new tutorial, zillions of graphical and interface upgrades!\n" +
		"\n" +
		"[00FF00]v0.18.3[-] - Jan 19th\n" +
		"Huge performance improvements when lots of Derps unassigned, Heartburn added to the research tree, reworked how local & cloud saves get compressed and encrypted.\n" +
		"\n" +
		"[00FF00]v0.18.2[-] - Jan 13th\n" +
		"Various tweaks and fixes for researches, power menu now stays open on use by default.\n" +
		"\n" +
		"[00FF00]v0.18.1[-] - Jan 12th\n" +
		"Researches now working, Warfare buttons now working, sped up scroll wheel speed thoughout UI.\n" +
		"\n" +
		"[00FF00]v0.18[-] - Dec 25th\n" +
		"First beta version of the redesigned Slurpy Derpy!";

		// Opens straight away and does not wait for any queued popups.
		DisplayScrollingTextPanel(title, content);
	}

	/// <summary>
	/// The error sound plays at once, but the toast itself can still be dropped by the toast
	/// setting or by the duplicate check in SpawnNotification.
	/// </summary>
	public void SpawnTryAgainLaterNotification() {
		AudioController.PlayErrorSFX();
		SpawnNotification(new Notification("Try again later!", string.Empty, SFX_TYPE.NONE, false));
	}

	public void SpawnNotification(Notification notification) {

		// Returns without queuing when toasts are turned off in GlobalUIController, unless the
		// notification has ForceShow set.
		if (!GlobalUIController.Instance.ToastNotifications && !notification.ForceShow) {
			return;
		}

		//	Early out if the top notification bar already has the exact same notification
		foreach(Notification n in Notifications) {
			// The scan covers every queued entry, not only the one on screen. A match needs both
			// the message and the sprite name to be equal, while sound and ForceShow are ignored,
			// so two "Try again later!" calls made while the first is still queued leave one
			// entry.
			if (n.Message == notification.Message && n.SpriteName == notification.SpriteName) {
				return;
			}
		}

		Notifications.Enqueue(notification);

		// Only the first entry is shown from here. For example, enqueuing A and then B shows A,
		// and B appears only when A's panel calls NotificationCompleted.
		if (Notifications.Count == 1) {
			notificationPanelController.ShowWithNotification(notification);
		}
	}
		
	/// <summary>
	/// Removes the head, which is the entry on screen, then shows the new head if there is one. The
	/// first guard keeps Dequeue from throwing when GameLoaded has emptied the queue while a toast
	/// was still showing.
	/// </summary>
	public void NotificationCompleted() {
		if (Notifications.Count > 0) {
			Notifications.Dequeue();
		}
		if (Notifications.Count > 0) {
			Notification notify = (Notification)Notifications.Peek();
			notificationPanelController.ShowWithNotification(notify);
		}
	}


	/// <summary>
	/// Popups are not checked for duplicates, so each call adds an entry. Only the first queued
	/// popup gets an instance here; later ones wait for PopupCompleted.
	/// </summary>
	public void SpawnPopup(Popup dialog) {
		Popups.Enqueue(dialog);
		if (Popups.Count == 1) {
			PopupController controller = PopupPrefab.GetPooledInstance<PopupController>(GlobalUIController.Instance.GlobalOverlayUI);
			controller.InitWithDialogDetails(dialog);
		}
	}

	/// <summary>
	/// Must be called once per dismissed popup. It removes the head and takes a new pooled instance
	/// for the next popup, so each popup gets its own InitWithDialogDetails call.
	/// </summary>
	public void PopupCompleted() {
		if (Popups.Count > 0) {
			Popups.Dequeue();
		}
		if (Popups.Count > 0) {
			Popup dialog = (Popup)Popups.Peek();
			PopupController controller = PopupPrefab.GetPooledInstance<PopupController>(GlobalUIController.Instance.GlobalOverlayUI);
			controller.InitWithDialogDetails(dialog);
		}
	}

	/// <summary>
	/// Each call takes a pooled panel on the global overlay and fills it with the title and
	/// message, without checking what else is already open.
	/// </summary>
	public void DisplayScrollingTextPanel(string title, string message) {
		ScrollingTextPanelController controller = ScrollingTextPanelPrefab.GetPooledInstance<ScrollingTextPanelController>(GlobalUIController.Instance.GlobalOverlayUI);
		controller.InitWithDetails(title, message);
	}
}
