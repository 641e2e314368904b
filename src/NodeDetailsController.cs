/*
 * Shows the details panel for one creature role: a header, a grid of per-creature stat benefits,
 * and scrollable cards for every living creature in that role, or in all four roles for the LEADER
 * node. ResetState subscribes to population, research and power events; PanelClosed unsubscribes
 * them. Both AnimateClosed and InstantExit go through PanelClosed, so every way of closing drops
 * the listeners. InitWithNodeDetails sets the role and stats. Cards are built only while the
 * panel's alpha is non-zero, either straight away if the panel is already shown or once the
 * fade-in tween completes. The event handlers then keep the card list, the sort order and the stat
 * grid in step with game changes.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

public class NodeDetailsController : CloseablePanel
{
	public PanelStatItemController PanelStatItemPrefab;
	public UIButton UpgradeButton;
	public UIButton SortButton;
	public UIButton MassUnassignButton;
	public UIButton MassSacrificeButton;
	public UIButton DraftButton;
	public UISprite BackgroundSprite;
	public UISprite NodeSprite;
	public CREATURE_ROLE NodeCreaturesRole;
	/// <summary>
	/// Stats this node's creatures use; they are shared with every card placed here and drive both
	/// the stat grid and the sort.
	/// </summary>
	public List<STAT_TYPE> utilizedStats;
	public UILabel InfoLabel;
	public UIGrid CreatureCardGrid;
	/// <summary>
	/// Cards currently shown in the grid, in display order after SortCreatureCards; handlers look
	/// cards up here by creature.
	/// </summary>
	public List<StandardCreatureCardController> CreatureCardControllers = new List<StandardCreatureCardController>();
	public UIScrollView CreatureScrollView;
	public UIGrid StatsGrid;
	public UIWidget UnassignedArea;
	public UILabel SortDescription;

	/// <summary>
	/// Set from outside after a card leaves the grid; Update handles it by repositioning the grid
	/// and scroll view on a later frame.
	/// </summary>
	public bool TidyUpNeeded = false;
	
	private GameState g;
	private DERP_SORT_MODE derpSortMode;
	/// <summary>
	/// Reused buffer for the stat benefit text; it is cleared before each stat row is built.
	/// </summary>
	private StringBuilder sb = new StringBuilder();
	/// <summary>
	/// Real time accumulated by Update, read together with TidyUpNeeded.
	/// </summary>
	private float timeSinceTick;

	protected override void Awake ()
	{
		base.Awake();

	}

	/// <summary>
	/// Centres a 140 px square close button horizontally on its left anchor's target, with the
	/// bottom anchor relative to the target's top. That places the button from 154 px to 14 px
	/// below the top edge.
	/// </summary>
	protected override void SetCloseButtonAnchors ()
	{
		UISprite s = CloseButton.GetComponent<UISprite>();
		s.SetAnchor(s.leftAnchor.target.gameObject, -70, -154, 70, -14);
		s.leftAnchor.relative = 0.5f;
		s.rightAnchor.relative = 0.5f;
		s.bottomAnchor.relative = 1f;
		s.ResetAndUpdateAnchors();
	}

	private void Update()
	{
		// Uses RealTime rather than scaled time, so the tidy-up still happens when the game time
		// scale is changed.
		timeSinceTick += RealTime.deltaTime;
		if (timeSinceTick >= 0.0333f && TidyUpNeeded) {
			TidyUpAfterCardReturn();
		}
	}
	
	/// <summary>
	/// Runs on each reuse of the panel. It rebinds the game state, re-anchors the full-screen
	/// background and the unassigned drop area, and registers the listeners that PanelClosed
	/// removes. The role is reset to UNKNOWN until InitWithNodeDetails supplies one.
	/// </summary>
	protected override void ResetState ()
	{
		base.ResetState ();
		g = Singleton<DataController>.Instance.CurrentGameState;

		BackgroundSprite.SetAnchor(Singleton<GlobalUIController>.Instance.UnadjustedScreenUI);
		UnassignedArea.SetAnchor(Singleton<GlobalUIController>.Instance.UIRoot);

		// set up listeners
		Singleton<PopulationController>.Instance.OnCreatureLevelledUp.Add(CreatureLevelled);
		Singleton<PopulationController>.Instance.OnCreatureUnassigned.Add(CreatureUnassigned);
		Singleton<PopulationController>.Instance.OnCreatureRoleChanged.Add(CreatureRoleChanged);
		Singleton<PopulationController>.Instance.OnCreatureDied.Add(CreatureDied);
		ResearchScreenController.Instance.OnResearchComplete.Add(ResearchComplete);
		Singleton<PowersController>.Instance.OnPowerTriggered.Add(PowerTriggered);
		Singleton<PowersController>.Instance.OnPowerEnded.Add(PowerEnded);

		NodeCreaturesRole = CREATURE_ROLE.UNKNOWN;
	}

	public void InitWithNodeDetails(CREATURE_ROLE role, STAT_TYPE usedStat)
	{
		InitWithNodeDetails(role, new List<STAT_TYPE>() { usedStat });
	}

	/// <summary>
	/// The LEADER role stands for all assigned creatures, so it gets the population icon and title
	/// and has no Draft button. Any other role gets its own name and sprite. Cards are added here
	/// only when the panel is already visible; otherwise PanelTweenAlphaCompleted adds them after
	/// the fade-in.
	/// </summary>
	public void InitWithNodeDetails(CREATURE_ROLE role, List<STAT_TYPE> usedStats)
	{
		gameObject.SetActive(true);

		NodeCreaturesRole = role;

		if (NodeCreaturesRole == CREATURE_ROLE.LEADER)
		{
			NodeSprite.spriteName = "Population Icon";
			PanelTitle.text = "All assigned " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName;
			DraftButton.gameObject.SetActive(false);
		}
		else
		{
			DraftButton.gameObject.SetActive(true);
			PanelTitle.text = SBUtils.NameForCreatureRole(NodeCreaturesRole) + " " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName;
			NodeSprite.spriteName = SBUtils.SpriteNameForCreatureRole(NodeCreaturesRole);
		}

		utilizedStats = usedStats;
		SetupStatsGrid();
		UpdateInfoPanelNumbers();

		// force update of creature cards if our tween is already assigned and in position
		if (PanelTweenAlpha.value != 0)
		{
			AddCreaturesForNode();
		}

		SetSortLabel();

		SetTooltips();
	}

	private void SetTooltips()
	{
		string speciesName = Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName;
		SortButton.GetComponent<TooltipTool>().TooltipText = "Change how assigned " + speciesName + " are sorted.";
		
		if (NodeCreaturesRole == CREATURE_ROLE.LEADER)
		{
			UpgradeButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Upgrade[-] the total population size you can manage.";
			MassUnassignButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Unassign[-] all " + speciesName + " from Production, Warfare and Research.";
			MassSacrificeButton.GetComponent<TooltipTool>().TooltipText = "[FF4444]Sacrifice[-] all " + speciesName + " in Production, Warfare and Research..";
		}
		else
		{
			string roleString = SBUtils.NameForCreatureRole(NodeCreaturesRole);
			UpgradeButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Upgrade[-] the number of " + speciesName + " working the " + roleString + " role";
			MassUnassignButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Unassign[-] all " + roleString + " " + speciesName + ".";
			MassSacrificeButton.GetComponent<TooltipTool>().TooltipText = "[FF4444]Sacrifice[-] all " + roleString + " " + speciesName + ".";
			DraftButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Draft[-] any unassigned " + speciesName + " to this job.";
		}
	}

	/// <summary>
	/// Rebuilds the stat rows from scratch. Old rows are returned to the pool first, so a LEADER
	/// node, a null or empty list, or a leading NONE stat leaves the grid empty. Each row shows the
	/// benefit of a single creature ("1") for one stat. That value is the product of the current
	/// research, building, upgrade, mutation and power multipliers.
	/// </summary>
	private void SetupStatsGrid()
	{
		// return items to pool
		PanelStatItemController[] items = StatsGrid.GetComponentsInChildren<PanelStatItemController>();
		for (int i = 0; i < items.Count(); i++)
		{
			items[i].ReturnToPool();
		}

		if (NodeCreaturesRole == CREATURE_ROLE.LEADER || utilizedStats == null || utilizedStats.Count == 0 || utilizedStats[0] == STAT_TYPE.NONE)
		{
			return;
		}

		PowersController pc = Singleton<PowersController>.Instance;

		for (int i = 0; i < utilizedStats.Count(); i++)
		{
			STAT_TYPE statType = utilizedStats[i];
			PanelStatItemController statItem = PanelStatItemPrefab.GetPooledInstance<PanelStatItemController>(StatsGrid.transform);
			
			statItem.StatSprite.spriteName = SBUtils.SpriteNameForStatType(statType);
			statItem.AmountLabel.text = "1";
			
			// Clears the shared builder. A role that has no case here therefore ends up with an
			// empty benefit label instead of the text from the previous row.
			sb.Length = 0;
			switch (NodeCreaturesRole) {
			case CREATURE_ROLE.SOLDIER:
				switch (statType) {
				case STAT_TYPE.STRENGTH:
					sb.Append("= ");
					// With Synergy unlocked, each soldier is worth 2^(army size − 1). For example,
					// with 3 soldiers and every other multiplier at 1, the row reads "= 4 Attack".
					sb.Append(NumberFormatting.MegaFormat(1d * g.ResearchAttackPowerMultiplier * g.ArmoryMultiplier * ProductionScreenController.Instance.CookieUpgradeController.WarfareUpgradeController.Benefit * Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED] * 
					    (Singleton<DataController>.Instance.CurrentGameState.UnlockedPowers.Contains(POWER_TYPE.SYNERGY) ? Mathf.Pow(2,WarfareScreenController.Instance.PlayerArmy.Count - 1) : 1)));
					sb.Append(" Attack");
					break;
				case STAT_TYPE.VITALITY:
					sb.Append("= ");
					sb.Append(NumberFormatting.MegaFormat(10d * g.ResearchHPMultiplier * g.ArmoryMultiplier * ProductionScreenController.Instance.CookieUpgradeController.WarfareUpgradeController.Benefit * Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED] *
					    (Singleton<DataController>.Instance.CurrentGameState.UnlockedPowers.Contains(POWER_TYPE.SYNERGY) ? Mathf.Pow(2,WarfareScreenController.Instance.PlayerArmy.Count - 1) : 1)));
					sb.Append(" Health");
					break;
				case STAT_TYPE.AGILITY:
					// Agility has no number, so the amount is blanked and the row only says "=
					// Speed".
					statItem.AmountLabel.text = string.Empty;
					sb.Append("= Speed");
					break;
				}
				break;
			case CREATURE_ROLE.COOKIE_PRODUCTION:
				sb.Append("= ");
				// Base output is 0.1 per second per worker. It is halved in the ANOTHER_LEVEL
				// world and doubled per extra worker with Synergy. With 3 workers and everything
				// else at 1, Synergy and that world give 0.1 × 4 × 0.5 = 0.2/s.
				sb.Append(NumberFormatting.MegaFormat(0.1 * g.ResearchCookieProductionMultiplier * pc.SugarRushBenefitMultiplier * pc.HotMinuteBenefitMultiplier * g.CookieFactoryMultiplier * Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED] *
				    (Singleton<DataController>.Instance.CurrentGameState.UnlockedPowers.Contains(POWER_TYPE.SYNERGY) ? Mathf.Pow(2,ProductionScreenController.Instance.CookieWorkers.Count - 1) : 1) *
				    (g.CurrentWorld == WORLD_TYPE.ANOTHER_LEVEL ? 0.5: 1d) *
					ProductionScreenController.Instance.CookieUpgradeController.ProductionUpgradeController.Benefit));
				sb.Append("/s");
				break;
			case CREATURE_ROLE.RESEARCH:
				sb.Append("= ");
				// Research uses the university multiplier, the research multiplier and the
				// research upgrade, plus the same Synergy doubling counted over the researcher
				// list.
				sb.Append(NumberFormatting.MegaFormat(0.1 * g.UniversityMultiplier * g.ResearchResearchMultiplier *
				    (Singleton<DataController>.Instance.CurrentGameState.UnlockedPowers.Contains(POWER_TYPE.SYNERGY) ? Mathf.Pow(2,ResearchScreenController.Instance.Researchers.Count - 1) : 1) *
					ProductionScreenController.Instance.CookieUpgradeController.ResearchUpgradeController.Benefit));
				sb.Append("/s");
				break;
			}

			statItem.BenefitLabel.text = sb.ToString();
		}

		StatsGrid.Reposition();
	}

	public override void AnimateClosed()
	{
		// inform screencontroller if panel is closing
		
		PanelClosed();

		base.AnimateClosed();
	}

	/// <summary>
	/// Disables each card's action menu before the cards go back to the pool. It also clears the
	/// hovered role and this panel's global reference. Leaving a LEADER or SOLDIER node recomputes
	/// the army, since cards may have moved in or out of it.
	/// </summary>
	private void PanelClosed()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;

		foreach (StandardCreatureCardController card in CreatureCardControllers)
		{
			card.ActionMenuTriggerButton.isEnabled = false;
		}

		ReturnCreatureCardControllersToPool();
		
		// remove listeners
		
		Singleton<PopulationController>.Instance.OnCreatureUnassigned.Remove(CreatureUnassigned);
		Singleton<PopulationController>.Instance.OnCreatureLevelledUp.Remove(CreatureLevelled);
		Singleton<PopulationController>.Instance.OnCreatureRoleChanged.Remove(CreatureRoleChanged);
		Singleton<PopulationController>.Instance.OnCreatureDied.Remove(CreatureDied);
		ResearchScreenController.Instance.OnResearchComplete.Remove(ResearchComplete);
		Singleton<PowersController>.Instance.OnPowerTriggered.Remove(PowerTriggered);
		Singleton<PowersController>.Instance.OnPowerEnded.Remove(PowerEnded);

		Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController = null;

		if (NodeCreaturesRole == CREATURE_ROLE.LEADER || NodeCreaturesRole == CREATURE_ROLE.SOLDIER)
		{
			WarfareScreenController.Instance.UpdateCurrentArmyState();
		}
	}

	private void TidyUpAfterCardReturn()
	{
		// Repositions first so the scroll view bounds reflect the shortened grid before the
		// content is pulled back into range and the scrollbars are refreshed.
		CreatureCardGrid.Reposition();
		CreatureScrollView.RestrictWithinBounds(false,true,false);
		CreatureScrollView.UpdateScrollbars();
		TidyUpNeeded = false;
	}

	#region add creature cards
	
	/// <summary>
	/// This fires after both the fade-in and the fade-out. Only a non-zero alpha, meaning the panel
	/// is shown, fills in the cards.
	/// </summary>
	public override void PanelTweenAlphaCompleted ()
	{
		if (PanelTweenAlpha.value != 0)
		{
			AddCreaturesForNode();
		}

		base.PanelTweenAlphaCompleted ();
	}

	private void ReturnCreatureCardControllersToPool()
	{
		for (int i = 0; i < CreatureCardControllers.Count; i++)
		{
			CreatureCardControllers[i].ReturnToPool();
		}
		
		CreatureCardControllers.Clear();
	}

	/// <summary>
	/// Always starts from an empty card list, so calling it again does not create duplicate cards.
	/// The LEADER node lists leaders first, then production, soldiers and research, in that order.
	/// </summary>
	private void AddCreaturesForNode()
	{
		ReturnCreatureCardControllersToPool();

		// make creature cards for each creature in pool
		if (NodeCreaturesRole == CREATURE_ROLE.LEADER)
		{
			AddCreaturesInRole(CREATURE_ROLE.LEADER);
			AddCreaturesInRole(CREATURE_ROLE.COOKIE_PRODUCTION);
			AddCreaturesInRole(CREATURE_ROLE.SOLDIER);
			AddCreaturesInRole(CREATURE_ROLE.RESEARCH);
		}
		else
		{
			AddCreaturesInRole(NodeCreaturesRole);
		}

		StartCoroutine(SBUtils._ResetScrollContentsPosition(CreatureCardGrid.gameObject));
	}

	private void AddCreaturesInRole(CREATURE_ROLE role)
	{
		List<Creature> creatures = g.Creatures.FindAll(i => i.Role == role);

		foreach (Creature c in creatures)
		{
			AddCreatureToNode(c);
		}
	}

	/// <summary>
	/// Takes over a card that already exists elsewhere rather than pooling a new one. The card
	/// picks up this node's stats and context. A reset of the scroll position is started only when
	/// the grid was empty before.
	/// </summary>
	public void MoveCreatureCardToScrollview(StandardCreatureCardController ccc)
	{
		if (CreatureCardControllers.Count == 0)
		{
			StartCoroutine(SBUtils._ResetScrollContentsPosition(CreatureCardGrid.gameObject));
		}
		CreatureCardControllers.Add(ccc);
		ccc.utilizedStats = utilizedStats;
		ccc.transform.parent = CreatureCardGrid.transform;

		ccc.CreatureCardContext = SBUtils.CreatureCardContextForCreatureRole(NodeCreaturesRole);

		SortCreatureCards();
	}

	/// <summary>
	/// Creatures with zero or negative HP get no card. Each added card re-sorts the whole list, so
	/// adding n cards sorts n times.
	/// </summary>
	public void AddCreatureToNode(Creature c)
	{
		if (c.CurrentHP <= 0)
		{
			return;
		}
		
		StandardCreatureCardController standardCreatureCardPrefab = Singleton<PopulationController>.Instance.StandardCreatureCardPrefab;
		StandardCreatureCardController ccc = standardCreatureCardPrefab.GetPooledInstance<StandardCreatureCardController>(CreatureCardGrid.transform);
		CreatureCardControllers.Add(ccc);
		ccc.InitWithCreature(c, SBUtils.CreatureCardContextForCreatureRole(NodeCreaturesRole), utilizedStats);
		
		SortCreatureCards();
	}
	
	public void SortCreatureCards()
	{
		// The sort mode is read from the stored preference each time, defaulting to 0. A change
		// made in the sort selector therefore applies on the next sort.
		derpSortMode = (DERP_SORT_MODE)g.GetIntPlayerPref("USER_PREF_ASSIGNED_DERP_SORT_MODE", 0);
		
		SBUtils.SortCreatureCards(utilizedStats, derpSortMode, CreatureCardControllers);
		CreatureCardGrid.Reposition();
		
		// update the sort-by text
		SetSortLabel ();
	}

	private void SetSortLabel()
	{
		derpSortMode = (DERP_SORT_MODE)g.GetIntPlayerPref("USER_PREF_ASSIGNED_DERP_SORT_MODE", 0);
		
		SortDescription.text = "Sort:\n" + SBUtils.SortModeDescriptionForSortType(derpSortMode, true);
	}

	#endregion add creature cards

	#region update info panel number

	/// <summary>
	/// Only production and research show a total rate. Soldiers and every other role leave the
	/// label blank.
	/// </summary>
	public void UpdateInfoPanelNumbers()
	{
		switch (NodeCreaturesRole) {
		case CREATURE_ROLE.COOKIE_PRODUCTION:
			InfoLabel.text = NumberFormatting.MegaFormat(ProductionScreenController.Instance.TotalCookiesPerSecond) + "/s";
			break;
		case CREATURE_ROLE.SOLDIER:
			InfoLabel.text = string.Empty;
			break;
		case CREATURE_ROLE.RESEARCH:
			InfoLabel.text = NumberFormatting.MegaFormat(ResearchScreenController.Instance.ResearchPerSecond) + "/s";
			break;
		default:
			InfoLabel.text = string.Empty;
			break;
		}
	}
	
	#endregion update info panel numbers

	#region node hover

	/// <summary>
	/// Decides which role a drop onto the hovered widget would mean. Over the unassigned area it is
	/// UNASSIGNED, unless the dragged creature's role is UNKNOWN. Over the node it is UNKNOWN,
	/// meaning no move, when the LEADER node is dragged onto by a creature whose role is not
	/// UNKNOWN, or when the creature already has this role. Otherwise it is the node's role. With
	/// nothing dragged, it is the node's role.
	/// </summary>
	private CREATURE_ROLE RoleForTransform(Transform t)
	{
		CREATURE_ROLE currentNodeRole = NodeCreaturesRole;
		StandardCreatureCardController draggedCCC = Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController;

		if (t == UnassignedArea.transform)
		{
			if (draggedCCC != null && draggedCCC.Creature.Role == CREATURE_ROLE.UNKNOWN)
			{
				return CREATURE_ROLE.UNKNOWN;
			}

			return CREATURE_ROLE.UNASSIGNED;
		}

		if (draggedCCC != null)
		{
			if (NodeCreaturesRole == CREATURE_ROLE.LEADER && draggedCCC.Creature.Role != CREATURE_ROLE.UNKNOWN)
			{
				return CREATURE_ROLE.UNKNOWN;
			}

			if (draggedCCC.Creature.Role != currentNodeRole)
			{
				return currentNodeRole;
			}
			else
			{
				return CREATURE_ROLE.UNKNOWN;
			}

		}
		return currentNodeRole;
	}

	#endregion node hover

	#region button events

	/// <summary>
	/// Reuses a sort selector already in the scene if there is one. Otherwise it takes a pooled one
	/// under the current screen's overlay.
	/// </summary>
	public void SortMethodButtonPressed()
	{
		SortSelectController ssc = FindObjectOfType<SortSelectController>(); 
		
		if (ssc == null)
		{
			ssc = Singleton<GlobalUIController>.Instance.SortSelectControllerPrefab.GetPooledInstance<SortSelectController>(Singleton<GlobalUIController>.Instance.CurrentScreenController.ScreenUIOverlay);
		}
		
		ssc.SetSortModes(false);
	}

	/// <summary>
	/// The mass-action buttons forward to the screen controller whose ScreenCreatureRole equals
	/// this node's role. One such controller must exist, because List.Find returns null when none
	/// matches.
	/// </summary>
	public void UpgradeButtonPressed()
	{
		Singleton<GlobalUIController>.Instance.ScreenControllers.Find(i => i.ScreenCreatureRole == NodeCreaturesRole).ShowUpgradePanel();
	}

	public void MassUnassignButtonPressed()
	{
		Singleton<GlobalUIController>.Instance.ScreenControllers.Find(i => i.ScreenCreatureRole == NodeCreaturesRole).TriggerMassUnassign();
	}

	public void MassSacrificeButtonPressed()
	{
		Singleton<GlobalUIController>.Instance.ScreenControllers.Find(i => i.ScreenCreatureRole == NodeCreaturesRole).TriggerMassSacrifice();
	}

	public void DraftButtonPressed()
	{
		// Drafts creatures from UNASSIGNED into this node's role using the PREFER_REAPERS option.
		Singleton<PopulationController>.Instance.MoveToRoleFromRole(NodeCreaturesRole, CREATURE_ROLE.UNASSIGNED, DRAFT_OPTION.PREFER_REAPERS);
	}

	#endregion button events

	#region listeners

	/// <summary>
	/// Levelling changes stats, so the cards are re-sorted only in the stat-based modes. It uses
	/// the mode cached by the last sort.
	/// </summary>
	private void CreatureLevelled(Creature c)
	{
		if (c.Role == NodeCreaturesRole || NodeCreaturesRole == CREATURE_ROLE.LEADER)
		{
			if (derpSortMode == DERP_SORT_MODE.STATS_ASCENDING || derpSortMode == DERP_SORT_MODE.STATS_DESCENDING)
			{
				SortCreatureCards();
			}
		}
	}

	/// <summary>
	/// Removes the card from this panel's list. A creature whose previous role was LEADER has its
	/// card handed to the population scroll view, with its role icon updated to the new role.
	/// </summary>
	private void CreatureUnassigned(Creature c)
	{
		// animate card back to body
		StandardCreatureCardController ccc = CreatureCardControllers.Find(i => i.Creature == c);
		if (ccc != null)
		{
			CreatureCardControllers.Remove(ccc);

			if (c.PreviousRole == CREATURE_ROLE.LEADER)
			{
				ccc.RoleSprite.spriteName = SBUtils.SpriteNameForCreatureRole(c.Role);
				Singleton<PopulationController>.Instance.MoveCreatureCardToPopulationScrollview(ccc);
				ccc.CardMovedScrollviews();
			}
		}
	}

	private void CreatureRoleChanged(Creature c)
	{
		StandardCreatureCardController ccc = CreatureCardControllers.Find(i => i.Creature == c);
		if (ccc != null)
		{
			CreatureCardControllers.Remove(ccc);
			CheckForExLeaderCardRemove(ccc);
		}

		// When some creature becomes leader, the remaining cards are refreshed to compare their
		// stats against it.
		if (c.Role == CREATURE_ROLE.LEADER)
		{
			// update all stats
			SBUtils.UpdateCreatureCardControllersStatsVsNewLeader(CreatureCardControllers, c);
		}
	}

	private void CreatureDied(Creature c)
	{
		StandardCreatureCardController ccc = CreatureCardControllers.Find(i => i.Creature == c);
		if (ccc != null)
		{
			CreatureCardControllers.Remove(ccc);

			CheckForExLeaderCardRemove(ccc);

			CreatureCardGrid.Reposition();
		}
	}

	// fade card away on role change
	private void CheckForExLeaderCardRemove(StandardCreatureCardController ccc)
	{
		// Applies only on the all-assigned (LEADER) node, and only to a creature whose previous
		// role was LEADER.
		if (NodeCreaturesRole == CREATURE_ROLE.LEADER && ccc.Creature.PreviousRole == CREATURE_ROLE.LEADER)
		{
			StartCoroutine(ccc._AnimateFadeAway());
		}
	}

	/// <summary>
	/// Research and power events change the multipliers that SetupStatsGrid reads, so the rows are
	/// rebuilt on each one.
	/// </summary>
	private void ResearchComplete(ResearchData r)
	{
		SetupStatsGrid();
	}

	private void PowerTriggered(POWER_TYPE p)
	{
		SetupStatsGrid();
	}

	private void PowerEnded(POWER_TYPE p)
	{
		SetupStatsGrid();
	}

	#endregion listeners

	private void TriggerMassSacrifice()
	{
		MassSacrifice();
	}

	/// <summary>
	/// Returns how many cards were shown, which excludes dead creatures, and sacrifices the role
	/// only when that count is above zero. It is called with no node role check, so on the LEADER
	/// node it passes LEADER to SacrificeAllCreaturesInRole.
	/// </summary>
	public int MassSacrifice()
	{
		int sacrificeCount = CreatureCardControllers.Count;
		if (sacrificeCount > 0)
		{
			Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(NodeCreaturesRole);
		}
		return sacrificeCount;
	}

	private void TriggerMassUnassign()
	{
		Singleton<PopulationController>.Instance.UnassignFromRole(NodeCreaturesRole);
	}

	private void TriggerDraftUnassigned()
	{
		Singleton<PopulationController>.Instance.MoveToRoleFromRole(NodeCreaturesRole, CREATURE_ROLE.UNASSIGNED, DRAFT_OPTION.PREFER_REAPERS);
	}

	/// <summary>
	/// Closes with no animation. It does the base close preparation and the listener teardown,
	/// forces alpha to 0 so the panel reads as hidden, then returns the panel to the pool.
	/// </summary>
	public void InstantExit()
	{
		PrepForClosePanel();
		PanelClosed();
		PanelTweenAlpha.value = 0;
		ReturnToPool();
	}

	#region node interaction

	// confusing, but this is different than clicking on the node card
	public virtual void NodeHoveredOver()
	{
		// UIEventTrigger.current is the widget that fired the event, which is either the node
		// itself or the unassigned area.
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = RoleForTransform(UIEventTrigger.current.transform);
	}
	
	public virtual void NodeHoveredOut()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
	}

	public void NodeDraggedOver()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = RoleForTransform(UIEventTrigger.current.transform);
	}

	public void NodeDraggedOut()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
	}

	#endregion node interaction
}
