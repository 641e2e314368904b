/*
 * Base behaviour for one game screen. On Awake it registers with the global UI controller and
 * subscribes its handlers to population, powers, data and warfare events. Most creature events
 * only set uiDirty, and Update batches frame time into ticks of about 33 ms that call ProcessTime,
 * which redraws through UpdateUI only while dirty. A reward bar compares ScreenRewardProgress with
 * ScreenRewardRequirement; this class only resets the requirement to 0, which keeps the bar idle
 * until a derived screen sets it. Show and Hide fade the panel with one shared alpha tween, refill
 * or return pooled screen items, and open or close the shared node details, upgrade and action
 * menu panels.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

public abstract class ScreenController : MonoBehaviour, IActionMenu
{
	/// <summary>
	/// Assigned in GameStateChanged and kept out of Unity serialization, so it is null until the
	/// first game state arrives.
	/// </summary>
	[NonSerialized]
	public GameState g;
    public TweenAlpha PanelRevealTweenAlpha;
	public GAME_SCREEN GameScreen;
	public CREATURE_ROLE ScreenCreatureRole;
	public Transform ScaleableUI, ScreenUIOverlay;
	/// <summary>
	/// Pooled items currently shown on this screen; ReturnScreenItemsToPool returns every one and
	/// empties the list.
	/// </summary>
	public List<PooledObject> ScreenItemControllers = new List<PooledObject>();
	public List<UISprite> ScreenCreatureSprites;
	public UIButton ActionMenuButton;
	public UILabel GlobalPopulationLabel, ScreenInfoLabel;
	public UIProgressBar ScreenRewardProgressBar;
	public UILabel ScreenRewardBarLabel;
	public UILabel MutationProgressRequirementLabel;
	protected StringBuilder sb = new StringBuilder();
	protected AreaButtonController AreaButtonController;
	protected UpgradePanelController UpgradePanelController;
	protected DerpsActionMenuController DerpsActionMenuController;
	protected float timeSinceTick;
	/// <summary>
	/// Set by the creature, mutation and species handlers and cleared in UpdateUI, so bursts of
	/// events cost at most one redraw per tick.
	/// </summary>
	protected bool uiDirty;
	protected UIScrollView ScreenInfoLabelScrollView;
	protected ObscuredDouble ScreenRewardRequirement;
	protected ObscuredDouble ScreenRewardProgress;

	/// <summary>
	/// Last scale for which scroll bounds were invalidated; it starts at 0, so the first nonzero
	/// scale always invalidates.
	/// </summary>
	private float cachedScale;

	protected virtual void Awake()
	{
		Singleton<GlobalUIController>.Instance.ScreenControllers.Add(this);
		Singleton<PopulationController>.Instance.OnCreatureRoleChanged.Add(CreatureRoleChanged);
		Singleton<PopulationController>.Instance.OnCreatureDied.Add(CreatureSacrificed);
		Singleton<PopulationController>.Instance.OnCreatureLevelledUp.Add(CreatureLevelledUp);
		Singleton<PopulationController>.Instance.OnMutationChanged.Add(MutationChanged);
		Singleton<PopulationController>.Instance.OnCreatureSpawned.Add(CreatureSpawned);
		Singleton<PowersController>.Instance.OnTimeWarpTimeConsume.Add(ProcessTime);
		Singleton<DataController>.Instance.OnGameStateChanged.Add(GameStateChanged);
        Singleton<DataController>.Instance.OnGameStateLoaded.Add(GameStateLoaded);
		Singleton<DataController>.Instance.OnPostGameLoaded.Add(PostGameLoaded);
        Singleton<PopulationController>.Instance.OnSpeciesChanged.Add(SpeciesChanged);
		Singleton<PopulationController>.Instance.OnEvolve.Add(Evolved);
		WarfareScreenController.Instance.OnSpecialTileConquered.Add(SpecialTileConquered);
		Singleton<PopulationController>.Instance.OnCreatureUnassigned.Add(CreatureUnassigned);

		// A 0.1 second fade, and ScreenTweenCompleted deactivates the panel once a reverse fade
		// reaches zero.
		PanelRevealTweenAlpha.duration = 0.1f;
		PanelRevealTweenAlpha.AddOnFinished(new EventDelegate(ScreenTweenCompleted));
	}

	public virtual void GameStateChanged(GameState gs)
	{
		g = gs;
		// A new state hides the panel at once, drops its items and zeroes the requirement, which
		// makes UpdateScreenRewardProgress a no-op until it is set again.
		PanelRevealTweenAlpha.GetComponent<UIPanel>().alpha = 0;
		ReturnScreenItemsToPool();
		ScreenRewardRequirement = 0;
	}

	public virtual void GameStateLoaded(){

	}

	public virtual void PostGameLoaded()
	{
		UpdateUI();

		// The requirement is computed before progress, because the progress check compares against
		// it.
		UpdateScreenRewardRequirement();
		UpdateScreenRewardProgress();
	}

	public virtual void UpdateScreenRewardRequirement()
	{

	}

	public virtual void UpdateScreenRewardProgress()
	{
		// A requirement of 0 or less means no reward, and returning here also keeps
		// UpdateScreenRewardUI from dividing by zero.
		if(ScreenRewardRequirement <= 0) {
			return;
		}

		if(ScreenRewardProgress >= ScreenRewardRequirement) {
			GrantScreenReward();
		}

		UpdateScreenRewardUI();
	}

	public virtual void UpdateScreenRewardUI()
	{
		sb.Length = 0;
		sb.Append(NumberFormatting.MegaFormat(ScreenRewardProgress, true));
		sb.Append("/");
		sb.Append(NumberFormatting.MegaFormat(ScreenRewardRequirement, true));
		ScreenRewardBarLabel.text = sb.ToString();
		// Bar fill is the progress ratio, for example 750 of 1000 gives 0.75.
		ScreenRewardProgressBar.value = (float)(ScreenRewardProgress / ScreenRewardRequirement);
	}

	public virtual void GrantScreenReward()
	{
		if(GameScreen == GAME_SCREEN.BREEDING_SCREEN) {
			// Breeding screen progress feeds evolution; every other screen earns a mutation point
			// instead.
			Singleton<PopulationController>.Instance.EvolutionRequirementMet();
		}
		else {
			g.EarnedMutationPoints++;
            MutationsPanelController mpc = FindObjectOfType<MutationsPanelController>();
            if(mpc != null) {
                mpc.MutationPointGained();
            }
			// The floating +1 and the notification only appear while this screen is the one on
			// display.
			if(GameScreen == Singleton<GlobalUIController>.Instance.CurrentScreen) {
				Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+1", "ColorBubbles", Constants.BLUE_TINT, ScreenRewardProgressBar.backgroundWidget.transform);
				Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Mutation Point Granted!", "ColorBubbles", SFX_TYPE.ACHIEVEMENT));
			}
			UpdateScreenRewardRequirement();
			// If progress still meets the newly computed requirement, this call enters
			// GrantScreenReward again, so several points can be granted in one chain.
			UpdateScreenRewardProgress();
			UpdateScreenRewardUI();

			Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.FIRST_MUTATION_POINT_EARNED);
		}
	}

	protected virtual void Update ()
	{
		timeSinceTick += RealTime.deltaTime;
		// Real time accumulates until about 1/30 s has passed, and the whole accumulated amount is
		// passed on; for example, two 0.02 s frames tick once with 0.04.
		if(timeSinceTick >= 0.0333f) {
			// Screen UI updates are requested only for the current screen, while global UI updates
			// are always requested.
			ProcessTime(timeSinceTick, GameScreen == Singleton<GlobalUIController>.Instance.CurrentScreen, true);
			timeSinceTick = 0;
		}
	}

	public virtual void ProcessTime(float deltaTime, bool screenUIUpdates, bool globalUIUpdates)
	{
		// The base version ignores the time and both flags and only repaints a dirty UI.
		if(uiDirty) {
			UpdateUI();
		}
	}

	public virtual void UpdateUI()
	{
		uiDirty = false;
	}

	public virtual void SpecialTileConquered(WARFARE_CELL_TYPE wct)
	{
		
	}

	public virtual void Evolved()
	{
		
	}

	public virtual void CreatureRoleChanged(Creature c)
	{
		uiDirty = true;
	}

	public virtual void CreatureSacrificed(Creature c)
	{
		uiDirty = true;
	}

	public virtual void CreatureLevelledUp(Creature c)
	{
		uiDirty = true;
	}

	public virtual void CreatureUnassigned(Creature c)
	{
		uiDirty = true;
	}

	public virtual void CreatureSpawned(Creature c)
	{
		uiDirty = true;
	}

	public virtual void MutationChanged(MutationItem mi)
	{
		UpdateScreenInfoLabel();
		uiDirty = true;
	}

    public virtual void SpeciesChanged(Species s)
    {
        foreach (UISprite cs in ScreenCreatureSprites) {
            // Sprites whose names contain "female" take the species' female sprite, and all others
            // take the male one.
            if (cs.spriteName.Contains("female")) {
                cs.spriteName = s.FemaleSpriteName;
            }
            else {
                cs.spriteName = s.MaleSpriteName;
            }
        }
		uiDirty = true;
    }

	public virtual void ShowScreenController()
	{
		if(Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController != null) {
			Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.AnimateClosed();
		}
		PanelRevealTweenAlpha.gameObject.SetActive(true);
		// The delay lets a closing node details panel start fading before this panel fades in.
		PanelRevealTweenAlpha.delay = 0.1f;
		PanelRevealTweenAlpha.PlayForward();
		AddAllScreenItems();
		UpdateScreenInfoLabel();
	}

    public virtual void HideScreenController()
    {
		CloseNodeDetailsPanel();
		PanelRevealTweenAlpha.delay = 0;
		// Reversing without delay fades the panel out, and the finished callback then deactivates
		// it.
		PanelRevealTweenAlpha.PlayReverse();
		ReturnScreenItemsToPool();
    }

	public void OpenNodeDetailsPanel()
	{
		// Acts as a toggle: with no panel open, one is taken from the pool; with one open for this
		// screen's role, it is closed along with any upgrade panel; otherwise the open panel is
		// reused and set up for this screen.
		if(Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController == null) {
			Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController = 
				Singleton<GlobalUIController>.Instance.NodeDetailsPrefab.GetPooledInstance<NodeDetailsController>(ScreenUIOverlay);
		}
		else {
            UpgradePanelController upc = FindObjectOfType<UpgradePanelController>();
            // Calling ShowUpgradePanel stores the existing upgrade panel in the field, so the
            // close branch below can reach it.
            if(upc != null) {
                ShowUpgradePanel();
            }
			if(Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.NodeCreaturesRole == ScreenCreatureRole) {
				if(UpgradePanelController != null) {
					UpgradePanelController.CloseButtonPressed();
				}
				Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.CloseButtonPressed();
				return;
			}
		}
		SetupNodeDetailsController();
	}

	public virtual void SetupNodeDetailsController()
	{

	}

	public void CloseNodeDetailsPanel()
	{
		if(Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController != null) {
			Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.AnimateClosed();
		}
	}

	void ReturnScreenItemsToPool()
	{
		for(int i = 0; i < ScreenItemControllers.Count; i++) {
			PooledObject go = ScreenItemControllers[i];
			go.ReturnToPool();
		}
		ScreenItemControllers.Clear();
		// Repositions the shared grid so the layout reflects the emptied list.
		Singleton<GlobalUIController>.Instance.ScreenItemsGrid.Reposition();

	}

	public void ScreenTweenCompleted()
	{
		// A value of 0 means the tween ended fully transparent, that is, after a reverse play.
		if(PanelRevealTweenAlpha.value == 0) {
			PanelRevealTweenAlpha.gameObject.SetActive(false);
		}
	}

	public virtual void ScaleUpdated(float newScale)
	{
		ScaleableUI.localScale = new Vector3(newScale, newScale, 1f);

		// Invalidate bounds
		UIScrollView scrollView = ScaleableUI.parent.GetComponent<UIScrollView>();
		// Bounds are only recomputed when the scale really changes, which avoids resetting the
		// scroll on repeated equal values.
		if(scrollView != null && newScale != cachedScale) {
			cachedScale = newScale;
			scrollView.InvalidateBounds();
			scrollView.RestrictWithinBounds(false);
		}
	}

	public virtual void AddAllScreenItems()
	{
		ReturnScreenItemsToPool();
	}

	public virtual void NodeHoveredOver()
	{
		// Takes the transform of whatever the NGUI camera currently reports as hovered.
		SetCurrentHoveredNode(UICamera.hoveredObject.transform);
	}

	public virtual void NodeHoveredOut()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
	}

	public void NodeDraggedOver()
	{
		SetCurrentHoveredNode(UIEventTrigger.current.transform);
	}

	public void NodeDraggedOut()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
	}

	public virtual void SetCurrentHoveredNode(Transform hovered)
	{

	}

	public virtual void OpenActionMenu()
	{
		// Toggles the menu: an open one is closed, and the reference is cleared only in
		// ActionMenuClosed.
		if(DerpsActionMenuController != null) {
			DerpsActionMenuController.CloseMenu(false);
		}
		else {
			DerpsActionMenuController = Singleton<GlobalUIController>.Instance.DerpsActionMenuControllerPrefab.GetPooledInstance<DerpsActionMenuController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
			InitActionMenu();
		}
	}

	public virtual void InitActionMenu()
	{

	}

	public virtual void ActionMenuClosed()
	{
		DerpsActionMenuController = null;
	}

	public virtual void ShowUpgradePanel()
	{
		// Any upgrade panel already in the scene is reused before a new one is taken from the
		// pool.
		UpgradePanelController = FindObjectOfType<UpgradePanelController>();
		if(UpgradePanelController == null) {
			UpgradePanelController = Singleton<GlobalUIController>.Instance.UpgradePanelPrefab.GetPooledInstance<UpgradePanelController>(ScreenUIOverlay);
		}
	}

	public virtual void TriggerMassSacrifice()
	{

	}

	public virtual void TriggerMassUnassign()
	{

	}

	public virtual void UpdateGlobalPopulationLabel()
	{
		
	}

	public virtual void UpdateGlobalStatusLabel()
	{

	}

	public virtual void UpdateGlobalProgressUI(string text, float progressBarValue)
	{
		AreaButtonController.InfoLabel.text = text;
		// The progress bar is optional, but the info label is required.
		if(AreaButtonController.ProgressBar != null) {
			AreaButtonController.ProgressBar.value = progressBarValue;
		}
	}

	public virtual void UpdateGlobalProgressUI(string text)
	{
		UpdateGlobalProgressUI(text, 0f);
	}

	public virtual void UpdateScreenInfoLabel()
	{
		// The info label is refreshed only while this screen is on display.
		if(GameScreen == Singleton<GlobalUIController>.Instance.CurrentScreen) {
			SetScreenInfoLabel();
		}
	}

	public virtual void SetScreenInfoLabel()
	{
		if(ScreenInfoLabelScrollView == null) {
			// The scroll view is looked up once and cached; it is reset only when the user is not
			// dragging it, so the text does not jump under a drag.
			ScreenInfoLabelScrollView = ScreenInfoLabel.GetComponentInParent<UIScrollView>();
		}
		if(ScreenInfoLabelScrollView != null && !ScreenInfoLabelScrollView.isDragging) {
			ScreenInfoLabelScrollView.ResetPosition();
		}
	}
}
