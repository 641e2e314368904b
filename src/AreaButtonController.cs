/*
 * Drives one area tab button. It fills the tooltips of its two buttons with text chosen by
 * GameScreen, tints the screen-select button for open or closed, and shows a status line that can
 * pulse. While the pointer hovers over or drags across the tab, it publishes which creature role
 * the tab stands for. The tooltips are filled in the post-load callback that Awake registers with
 * DataController, and their texts read the current species name from PopulationController. The
 * hover and drag handlers write the same shared role on GlobalUIController and reset it to UNKNOWN
 * on exit.
 */
using UnityEngine;

public class AreaButtonController : MonoBehaviour
{
		public UIButton ScreenSelectButton;

		public UIButton NodeDetailsButton;

		public GAME_SCREEN GameScreen;

		public UILabel StatusLabel;

		public UILabel InfoLabel;

		public UIProgressBar ProgressBar;

		/// <summary>
		/// Cached from StatusLabel in Awake; SetStatusText enables or disables it to start or stop
		/// the pulsing colour.
		/// </summary>
		private TweenColor tweenColor;

		// Use this for initialization
		void Awake ()
		{
				tweenColor = StatusLabel.GetComponent<TweenColor> ();
				// The tooltip setup runs in PostGameLoaded when DataController fires
				// OnPostGameLoaded, not here in Awake.
				Singleton<DataController>.Instance.OnPostGameLoaded.Add (PostGameLoaded);
		}

		void PostGameLoaded ()
		{
				SetNodeDetailsTooltip ();
				SetScreenSelectTooltip ();
		}

		/// <summary>
		/// A GameScreen outside the four listed cases leaves the tooltip as an empty string.
		/// </summary>
		void SetNodeDetailsTooltip ()
		{
				string newText = string.Empty;

				switch (GameScreen) {
				case GAME_SCREEN.BREEDING_SCREEN:
						newText = "[00FF00]Global Population[-]: See all your assigned " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " and upgrade the global population limit!";
						break;
				case GAME_SCREEN.PRODUCTION_SCREEN:
						newText = "[00FF00]Production Population[-]: Manage or upgrade the " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " working this job!";
						break;
				case GAME_SCREEN.WARFARE_SCREEN:
						newText = "[00FF00]Warfare Population[-]: Manage or upgrade the " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " in your army!";
						break;
				case GAME_SCREEN.RESEARCH_SCREEN:
						newText = "[00FF00]Research Population[-]: Manage or upgrade the " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " working this job!";
						break;
				}

				NodeDetailsButton.GetComponent<TooltipTool> ().TooltipText = newText;
		}

		void SetScreenSelectTooltip ()
		{
				string newText = string.Empty;
				// Only the breeding text includes the species name; the other three texts are
				// fixed.
				switch (GameScreen) {
				case GAME_SCREEN.BREEDING_SCREEN:
						newText = "[00FF00]Breeding Screen[-]: Breed better " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + "!";
						break;
				case GAME_SCREEN.PRODUCTION_SCREEN:
						newText = "[00FF00]Production Screen[-]: Bake more cookies!";
						break;
				case GAME_SCREEN.WARFARE_SCREEN:
						newText = "[00FF00]Warfare Screen[-]: Conquer the enemy, capture their buildings!";
						break;
				case GAME_SCREEN.RESEARCH_SCREEN:
						newText = "[00FF00]Research Screen[-]: Boost Production and Army strength, research new Powers!";
						break;
				}
				ScreenSelectButton.GetComponent<TooltipTool> ().TooltipText = newText;
		}

		public void Open ()
		{
				SBUtils.SetDefaultButtonColors (ScreenSelectButton, Constants.GREEN_TINT);
		}

		public void Close ()
		{
				// Close passes the same GREEN_TINT through DarkenColor with 0.4, so open and
				// closed tabs differ only by that call.
				SBUtils.SetDefaultButtonColors (ScreenSelectButton, Constants.GREEN_TINT.DarkenColor (0.4f));
		}

		public void SetStatusText (string text, bool pulse = false)
		{
				// With pulse true, the TweenColor animates the label colour. With pulse false, the
				// tween is stopped and the colour is set back to white, so the label does not stay
				// on whatever colour the tween last reached.
				tweenColor.enabled = pulse;

				if (!pulse) {
						StatusLabel.color = Color.white;
				}
				StatusLabel.text = text;
		}

		public virtual void TabHoveredOver ()
		{
				// Hover and drag both publish this tab's role on GlobalUIController; the Out
				// handlers clear it back to UNKNOWN.
				Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = RoleForScreen ();
		}

		public virtual void TabHoveredOut ()
		{
				Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
		}

		public void TabDraggedOver ()
		{
				Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = RoleForScreen ();
		}

		public void TabDraggedOut ()
		{
				Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
		}

		/// <summary>
		/// Maps breeding to LEADER, production to COOKIE_PRODUCTION, warfare to SOLDIER and
		/// research to RESEARCH. Any other screen gives UNKNOWN, the same value the Out handlers
		/// set.
		/// </summary>
		CREATURE_ROLE RoleForScreen ()
		{
				switch (GameScreen) {
				case GAME_SCREEN.BREEDING_SCREEN:
						return CREATURE_ROLE.LEADER;
				case GAME_SCREEN.PRODUCTION_SCREEN:
						return CREATURE_ROLE.COOKIE_PRODUCTION;
				case GAME_SCREEN.WARFARE_SCREEN:
						return CREATURE_ROLE.SOLDIER;
				case GAME_SCREEN.RESEARCH_SCREEN:
						return CREATURE_ROLE.RESEARCH;
				default:
						return CREATURE_ROLE.UNKNOWN;
				}
		}

}
