/*
 * Drives one creature's card in the population or node-details scroll views. It runs two
 * auto-action countdowns, reaper and angel, which tick only while the creature is unassigned and
 * end in a sacrifice or a silent promotion to leader. A vertical drag-drop gesture or the pooled
 * action menu changes the creature's role, and the card then moves or animates into the scroll
 * view for that role. Cards coordinate through GlobalUIController's pressed, hovered and menued
 * card references and its hovered role, which are cleared on every exit. ResetState subscribes to
 * PopulationController's HP event and ReturnToPool unsubscribes, so each pooled use must pass
 * through both.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class StandardCreatureCardController : CreatureCardController, IActionMenu {
    /// <summary>
    /// Springs the card back to its target; it is enabled after a scroll-view move or a failed
    /// drop, and disabled when a promotion takes over positioning.
    /// </summary>
    public SpringPosition CardSpringPosition;
    public UIProgressBar HealthBar;
    public CreatureActionMenuController CreatureActionMenuPrefab;
    public StandardCreatureStatItemController StandardStatItemPrefab;

    //Auto actions
    public GameObject AutoActionUI;
    public UISprite AutoActionBackgroundSprite;
    public UISprite AutoActionSprite;
    public UILabel AutoActionTimerLabel;
    /// <summary>
    /// The blocked flags are set by BlockAutoAction and, in this class, cleared only by
    /// ResetOnInitOrMove.
    /// </summary>
    public bool AngelBlocked;
    public bool AngelActive;
    public bool ReaperActive;
    public bool ReaperBlocked;
    /// <summary>
    /// Remaining seconds on each countdown; ProcessTime decrements them, and zero means none is set
    /// yet.
    /// </summary>
    public float ReaperAutoActionTime;
    public float AngelAutoActionTime;

    //Drag/drop tween
    public TweenRotation CardRotation;

    //drag/Drop action UI
    public UISprite NewRoleSprite;
    public TweenAlpha NewRoleSpriteTweenAlpha;
    public UIButton ActionMenuTriggerButton;
    private CreatureActionMenuController CreatureActionMenuController;
    private Vector3 actionMenuUIPosition;
    /// <summary>
    /// Accumulated vertical drag needed before a drop changes role; it also scales the new-role
    /// sprite's fade, so 40 pixels gives alpha 0.5.
    /// </summary>
    private const int DRAG_ACTION_THRESHOLD = 80; //pixels
    /// <summary>
    /// Sum of all drag deltas since the drag started; it is zeroed on reset and when the card snaps
    /// back.
    /// </summary>
    private Vector2 combinedDragDropDelta;
    /// <summary>
    /// Role to apply on drop; while it equals Creature.Role, dropping does nothing.
    /// </summary>
    private CREATURE_ROLE newDragDropCreatureRole;
    /// <summary>
    /// True between OnPress and OnRelease; it freezes both countdowns but not their expiry checks.
    /// </summary>
    private bool pauseAutoAction = false;

    protected override void Awake() {
        base.Awake();
        // Randomises the auto-action pulse so each card gets a slightly different delay and
        // duration.
        TweenScale autoActionTween = AutoActionBackgroundSprite.transform.parent.GetComponentInChildren<TweenScale>();
        autoActionTween.delay = UnityEngine.Random.Range(0f, 0.3f);
        autoActionTween.duration = UnityEngine.Random.Range(0.4f, 0.5f);
        //store transform position
        actionMenuUIPosition = StatItemGrid.transform.parent.localPosition;
    }

    //called when grabbed from pool and synced with Creature and stat item items
    protected override void ResetState() {
        base.ResetState();
        // Matched by the Remove in ReturnToPool, so each use from the pool holds one subscription.
        Singleton<PopulationController>.Instance.OnCreatureHPChanged.Add(CreatureHPChanged);
        //move stat grid up a little bit
        StatItemGrid.transform.parent.localPosition = actionMenuUIPosition;
        CardSpringPosition.enabled = false;
        CardSpringPosition.target = Vector3.zero;
        BackgroundSprite.transform.localPosition = Vector3.zero;
        BackgroundSprite.transform.localScale = Vector3.one;
        PrinerexUIDragDropItem dragDropComponent = BackgroundSprite.GetComponent<PrinerexUIDragDropItem>();
        // Re-enabled because ResetScrollViewAndPanel disables dragging when the card has no scroll
        // view.
        dragDropComponent.enabled = dragDropComponent.interactable = true;
        ResetOnInitOrMove();
        ResetScrollViewAndPanel();
    }

    /// <summary>
    /// Clears timers, blocks, drag state and the role sprite. It runs on pool reuse and on every
    /// scroll-view move, so a moved card starts with no countdown and ToggleAngelActive computes a
    /// fresh angel time.
    /// </summary>
    private void ResetOnInitOrMove() {
        AngelActive = false;
        ReaperActive = false;
        ReaperAutoActionTime = 0f;
        AngelAutoActionTime = 0f;
        AutoActionUI.SetActive(false);
        InfoLabel.gameObject.SetActive(true);
        ReaperBlocked = false;
        AngelBlocked = false;
        pauseAutoAction = false;
        NewRoleSpriteTweenAlpha.enabled = false;
        NewRoleSpriteTweenAlpha.GetComponent<UISprite>().alpha = 0f;
        RoleSprite.spriteName = SBUtils.SpriteNameForCreatureRole(Creature.Role);
        combinedDragDropDelta = Vector2.zero;
        UpdateLevelUI();
        newDragDropCreatureRole = Creature.Role;
    }

    public void ResetScrollViewAndPanel() {
        // The card's drag-scroll is bound to whichever scroll view now contains it, or null when
        // there is none.
        UIScrollView scrollView = GetComponentInParent<UIScrollView>();
        BackgroundSprite.GetComponent<UIDragScrollView>().scrollView = scrollView;
        //Setting the depth to the scrollview panel ensures the press is sent to that object and the 
        //scrollview can be dragged. The drag and drop method takes this over too.
        if (scrollView == null) {
            // Without a scroll view, the card is only handled when a dialog is shown: it sits one
            // panel above the dialog and cannot be drag-dropped.
            if (Singleton<TutorialController>.Instance.DialogController != null) { //dragdropping is allowed
                Panel.depth = Singleton<TutorialController>.Instance.DialogController.GetComponent<UIPanel>().depth + 1;
                BackgroundSprite.GetComponent<PrinerexUIDragDropItem>().enabled = false;
            }
            else {
                Debug.LogError("The unthinkable happened");
            }
        }
        else {
            // Matching the scroll view's panel depth lets presses reach that scroll view.
            Panel.depth = scrollView.GetComponentInParent<UIPanel>().depth;
        }
    }
    public override void InitWithCreature(Creature c, CREATURE_CARD_CONTEXT ccc, List<STAT_TYPE> usedStats) {
        base.InitWithCreature(c, ccc, usedStats);
        UpdateHealthBar();
        // The creature sprite starts at one third opacity.
        CreatureSprite.color = CreatureSprite.color.ChangeAlpha(0.333f);
		if (!Singleton<GameController>.Instance.OnSplashScreen) {
			AudioController.PlaySpawnSound();
		}
        UpdateLevelUI();
        newDragDropCreatureRole = Creature.Role;

        if (ActionMenuTriggerButton != null){
            SBUtils.SetDefaultButtonColors(ActionMenuTriggerButton, genderColor);
            // The disabled colour is set to the default so the card looks the same during the 0.3
            // second lockout.
            ActionMenuTriggerButton.disabledColor = ActionMenuTriggerButton.defaultColor;
            ActionMenuTriggerButton.isEnabled = false;
            BackgroundSprite.color = ActionMenuTriggerButton.defaultColor;
            // Re-enables the button after 0.3 seconds; CancelInvoke in PrepareForRemoval or
            // PromoteToRole cancels it if the card leaves first.
            Invoke("EnableButton", 0.3f);
        }
    }

    private void EnableButton() {
        ActionMenuTriggerButton.isEnabled = true;
    }

    // Assign and Anim/Moving methods
    private IEnumerator _AnimateAssign() {
        GameObject newParent = Singleton<GlobalUIController>.Instance.GetGameObjectForPromotion(Creature);
        // A null target sends the card through the fade-away path instead.
        if (newParent == null) {
            // the creature is dead or something
            StartCoroutine(_AnimateFadeAway());
            yield break;
        }
        //animate into the new location if possible - promote animation with corrections for scroll bar etc
        if(Singleton<GlobalUIController>.Instance.LowAnimationMode){
            // In low animation mode the card skips the tweens and returns to the pool after one
            // frame.
            yield return null; //wait a frame
        }
        else{
            transform.parent = newParent.transform;
            SpringPosition sp = GetComponent<SpringPosition>();
            // The SpringPosition is removed at once so it cannot fight the tween after
            // reparenting.
            if (sp != null) { GameObject.DestroyImmediate(sp); } //accels switching scroll views

            CellTweenPosition.from = BackgroundSprite.transform.localPosition;
            // Tweening the background to minus the card's local position cancels the card's offset
            // within its new parent.
            CellTweenPosition.to = -transform.localPosition;
            CellTweenPosition.ResetToBeginning();
            CellTweenPosition.PlayForward();

            CellTweenAlpha.PlayReverse();
            if (Creature.Role == CREATURE_ROLE.LEADER) {
                CellTweenScale.from = BackgroundSprite.transform.localScale;
                CellTweenScale.to = AssignScaleTo;
                CellTweenScale.ResetToBeginning();
                CellTweenScale.PlayForward();
            }

            // Pooling waits only for the alpha tween, so the position and scale tweens should not
            // be longer.
            yield return Yielders.WaitFor(CellTweenAlpha.duration);
        }
        ReturnToPool();
    }

    public void ToggleReaperActive(bool shown) {
        if (!shown) {
            ReaperActive = false;
            //turn off timer if auto actions not active
            if (!AngelActive) {
                AutoActionUI.SetActive(false);
                InfoLabel.gameObject.SetActive(true);
            }
        }
        else {
            ReaperActive = true;
            AutoActionUI.SetActive(true);
            AutoActionSprite.GetComponent<UIButton>().normalSprite = "reaper";
            // The countdown is 60 seconds less 6 per unlock level, so level 3 gives 42 seconds; at
            // level 10 or above it is zero or less and ProcessTime sacrifices on the next tick.
            ReaperAutoActionTime = 60f - (int)Singleton<DataController>.Instance.CurrentGameState.LokoUnlockLevel * 6f;
            AutoActionTimerLabel.gameObject.SetActive(true);
            AutoActionBackgroundSprite.gameObject.SetActive(true);
            InfoLabel.gameObject.SetActive(false);
            AutoActionTimerLabel.text = SBUtils.FormatSecondsAsTimeString(ReaperAutoActionTime);
            AutoActionTimerLabel.color = Constants.RED_TINT;
            AutoActionBackgroundSprite.color = genderColor.ChangeAlpha(0.5f);
        }
    }
    /// <summary>
    /// Passing zero keeps any angel time already stored.
    /// </summary>
    public void ToggleAngelActive(bool shown) {
        ToggleAngelActive(shown, 0f);
    }
    /// <summary>
    /// A nonzero autoActionTimeRemaining overrides the timer. With zero, an existing nonzero time
    /// is kept, otherwise 60 less 6 per unlock level is used, for example 48 seconds at level 2.
    /// </summary>
    public void ToggleAngelActive(bool shown, float autoActionTimeRemaining) {
        if (!shown) {
            AngelActive = false;
            //turn off timer if auto actions not active
            if (!ReaperActive) {
                AutoActionUI.SetActive(false);
                InfoLabel.gameObject.SetActive(true);
            }
        }
        else {
            AngelActive = true;
            AutoActionUI.SetActive(true);
            // The green sprite is used unless AngelMode is NO_REPOPULATION.
            AutoActionSprite.GetComponent<UIButton>().normalSprite = Singleton<PowersController>.Instance.AngelMode != ANGEL_MODE.NO_REPOPULATION ? "angel-green" : "angel";
            if (autoActionTimeRemaining != 0f) {
                AngelAutoActionTime = autoActionTimeRemaining;
            }
            else if(AngelAutoActionTime == 0f) {
                //loaded creatures may already have this set
                AngelAutoActionTime = 60f - (int)Singleton<DataController>.Instance.CurrentGameState.VitaUnlockLevel * 6f;
            }
            AutoActionTimerLabel.gameObject.SetActive(true);
            InfoLabel.gameObject.SetActive(false);
            AutoActionBackgroundSprite.gameObject.SetActive(true);
            AutoActionBackgroundSprite.color = genderColor.ChangeAlpha(0.5f);
            AutoActionTimerLabel.text = SBUtils.FormatSecondsAsTimeString(AngelAutoActionTime);
            AutoActionTimerLabel.color = Constants.GREEN_TINT;
        }
    }

    /// <summary>
    /// Runs base processing first. While progress isn't paused and the creature is unassigned, it
    /// counts down whichever timers are active and fires them at zero.
    /// </summary>
    public override void ProcessTime(float deltaTime, bool screenUIUpdates, bool globalUIUpdates) {
        base.ProcessTime(deltaTime, screenUIUpdates, globalUIUpdates);

        // While progress is paused the timers neither count down nor fire.
        if(Singleton<GameController>.Instance.PauseProgress){
            return;
        }
        //time passes only for unassigned creatures
        if (Creature.Role == CREATURE_ROLE.UNASSIGNED) {
            if (ReaperActive) {
                if (ReaperAutoActionTime > 0 && !pauseAutoAction) {
                    ReaperAutoActionTime -= deltaTime;
                }
                // A reaper that reaches zero switches itself off and sacrifices the creature.
                if (ReaperAutoActionTime <= 0) {
                    ReaperActive = false;
                    SacrificeCreature();
                    AutoActionTimerLabel.text = string.Empty;
                }
                else {
                    AutoActionTimerLabel.text = SBUtils.FormatSecondsAsTimeString(ReaperAutoActionTime);
                }
            }
            if (AngelActive) {
                if (AngelAutoActionTime > 0 && !pauseAutoAction) {
                    AngelAutoActionTime -= deltaTime;
                }
                if (AngelAutoActionTime <= 0) {
                    // The promotion is silent. If it is refused, the angel stays active at zero
                    // and retries on every tick, showing a zero time.
                    if (PromoteToRole(CREATURE_ROLE.LEADER, false)) {
                        AngelActive = false;
                        AutoActionTimerLabel.text = string.Empty;
                    }
                    else {
                        AutoActionTimerLabel.text = SBUtils.FormatSecondsAsTimeString(0);
                    }
                }
                else {
                    AutoActionTimerLabel.text = SBUtils.FormatSecondsAsTimeString(AngelAutoActionTime);
                }
            }
        }
    }

    // Action Menu methods
    public void SetAsLeader() {
        PromoteToRole(CREATURE_ROLE.LEADER);
    }
    public void SetAsCookieProduction() {
        PromoteToRole(CREATURE_ROLE.COOKIE_PRODUCTION);
    }
    public void SetAsSoldier() {
        PromoteToRole(CREATURE_ROLE.SOLDIER);
    }
    public void SetAsResearch() {
        PromoteToRole(CREATURE_ROLE.RESEARCH);
    }
    /// <summary>
    /// Closes the menu and cancels pending invokes before the base class unassigns.
    /// </summary>
    public override void SetAsUnassigned() {
        PrepareForRemoval();
        base.SetAsUnassigned();
    }

    // moving card after death or for error reasons
    public void RemoveCardAsDeadSoldier() {
        // If this card is mid-press, the drag is cancelled and OnRelease clears the global pressed
        // reference and the countdown pause before removal.
        if(Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController == this){
            BackgroundSprite.GetComponent<PrinerexUIDragDropItem>().CancelDragDrop();
            OnRelease();
        }
        PrepareForRemoval();
        StartCoroutine(_AnimateFadeAway());
    }

    //call this to cancel timers which may go off and bug us. Called from drag drop 
    //move and RemoveCardAsDeadSoldier
    private void PrepareForRemoval() {
        if (CreatureActionMenuController != null) {
            CreatureActionMenuController.CloseMenu(false);
        }
        ActionMenuTriggerButton.isEnabled = false;
        CancelInvoke();
    }
    // Stats UI methods
    protected override void AddStatItem(Stat s) {
        base.AddStatItem(s);
        //place and init stats
        StandardCreatureStatItemController csic = StandardStatItemPrefab.GetPooledInstance<StandardCreatureStatItemController>(StatItemGrid.transform);
        csic.InitWithStat(s, Creature, utilizedStats.Contains(s.StatType));
        CreatureStatItemControllers.Add(csic);
    }

    // Creature card movement/removing methods
    public void MoveCardToUnassigned() {
        //move creature back home
        Singleton<PopulationController>.Instance.CreatureUnassigned(Creature);
        ResetOnInitOrMove();
        Singleton<PopulationController>.Instance.MoveCreatureCardToPopulationScrollview(this);
        CardMovedScrollviews();
    }
    /// <summary>
    /// Reads CurrentNodeDetailsController without a null check; PromoteToRole calls this only when
    /// that controller exists.
    /// </summary>
    protected override void MoveCardToNodeDetails() {
        //move creature to node
        NodeDetailsController ndc = Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController;
        ResetOnInitOrMove();
        ndc.MoveCreatureCardToScrollview(this);
        CardMovedScrollviews();
    }

    /// <summary>
    /// Follows any reparent: rebuilds stat items, springs the card into place, flags the source
    /// view for tidy-up and rebinds scroll view and panel depth.
    /// </summary>
    public void CardMovedScrollviews(){
        SetStatItems();
        CardSpringPosition.enabled = true;
        //loaded nodes can get their created sprites stolen on name clashes :[
        NGUITools.MarkParentAsChanged(gameObject);
        TidyUpFromCardRemove();
        ResetScrollViewAndPanel();
    }
    public override void SacrificeCreature() {
        PrepareForRemoval();
        base.SacrificeCreature();
    }

    // Promote to Role methods
    public bool PromoteToRole(CREATURE_ROLE role, bool playErrorSFXIfCantPromote = true) {
        if (CreatureActionMenuController != null) {
            // Closes any open menu before checking, with the promotion flag passed.
            CreatureActionMenuController.CloseMenu(true);
        }
        bool canPromote = Singleton<PopulationController>.Instance.CreatureCardControllerActionable(this, Creature.Role, role, false);
        if (canPromote) {
            //returns false if it's dead
            CardSpringPosition.enabled = false;
            // The panel's own SpringPosition, if there is one, is stopped too so nothing pulls the
            // card back during the move.
            SpringPosition sp = Panel.GetComponent<SpringPosition>();
            if (sp != null){ sp.enabled = false;}
            NodeDetailsController ndc = Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController;
            if (ndc == null || (ndc != null && ndc.NodeCreaturesRole != role && ndc.NodeCreaturesRole != CREATURE_ROLE.LEADER)) {
                //doesn't bug out if returned to same node details
                CancelInvoke();
            }
            Singleton<PopulationController>.Instance.ChangeCreatureRole(Creature, role);
            if (ndc != null && (ndc.NodeCreaturesRole == role || ndc.NodeCreaturesRole == CREATURE_ROLE.LEADER)) {
                //immediate move, with red screen flashes and things
                MoveCardToNodeDetails();
            }
            else {
                //for animating to a different role
                ActionMenuTriggerButton.isEnabled = false;
                // The button stays disabled for the animation; the card goes back to the pool at
                // its end.
                StartCoroutine(_AnimateAssign());
            }
            return true;
        }
        else {
            // Auto-actions pass false so a repeated angel retry stays silent.
            if (playErrorSFXIfCantPromote) {
                AudioController.PlayErrorSFX();
            }
            return false;
        }
    }
    // Clean up for movement of card to unassigned or another role
    public override void ReturnToPool() {
        TidyUpFromCardRemove();
        Singleton<PopulationController>.Instance.OnCreatureHPChanged.Remove(CreatureHPChanged);
        base.ReturnToPool();
    }

    /// <summary>
    /// Flags the view the card left for a count and scroll update, chosen by the creature's
    /// previous role. It clears any global hovered, menued or pressed reference to this card, so
    /// none points at a pooled card.
    /// </summary>
    private void TidyUpFromCardRemove() {
        //do these here because it catches all exits
        if (Creature.PreviousRole == CREATURE_ROLE.UNASSIGNED) {
            // The card was moved from the Unassigned scroll view and the PopulationController count & scroll needs updating.
            Singleton<PopulationController>.Instance.TidyUpNeeded = true;
        }
        else if (Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController != null) {
            // The card was moved from a nodeDetails scrollview and the nodeDetailsView 
            // count & scroll needs updating
            Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.TidyUpNeeded = true;
        }
        if (Singleton<GlobalUIController>.Instance.CurrentHoveredCreatureCardController == this) {
            Singleton<GlobalUIController>.Instance.CurrentHoveredCreatureCardController = null;
        }
        if (Singleton<GlobalUIController>.Instance.CurrentMenuedCreatureCardController == this) {
            Singleton<GlobalUIController>.Instance.CurrentMenuedCreatureCardController = null;
        }
        if (Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController == this) {
            Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController = null;
        }
    }

    // Creature level up and convenience methods
    private void CreatureHPChanged(Creature c) {
        // The HP event is shared by all cards, so each card filters for its own creature.
        if (c == Creature) {
            UpdateHealthBar();
        }
    }
    /// <summary>
    /// The bar appears only when more than 0.01 HP is missing, for example 7 of 10 gives 0.7 and
    /// hides the info label.
    /// </summary>
    private void UpdateHealthBar() {
        if (HealthBar != null) {
            if (Creature.MaxHP - Creature.CurrentHP > 0.01f) {
                HealthBar.value = (float)(Creature.CurrentHP / Creature.MaxHP);
                HealthBar.gameObject.SetActive(true);
                InfoLabel.gameObject.SetActive(false);
            }
            else {
                HealthBar.gameObject.SetActive(false);
                // The info label comes back only with no countdown showing, since the timer UI
                // takes its place.
                if (!ReaperActive && !AngelActive) {
                    InfoLabel.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Blocks whichever timer is active, checking the reaper first, so each call blocks at most
    /// one.
    /// </summary>
    public void BlockAutoAction() {
        //for second breakout failure case
        if (ReaperActive) {
            ReaperBlocked = true;
            ToggleReaperActive(false);
        }
        else if (AngelActive) {
            AngelBlocked = true;
            ToggleAngelActive(false);
            //now the angel's blocked we have to check for the second node breakout case
            Singleton<PopulationController>.Instance.AngelCheck();
        }
    }
    public override void UpdateForLowAnimationSetting() {
        base.UpdateForLowAnimationSetting();
        // The auto-action pulse is off in low animation mode.
        AutoActionSprite.GetComponent<TweenScale>().enabled = !Singleton<GlobalUIController>.Instance.LowAnimationMode;
    }

    //UIButton hover
    public void OnHoverOver() {
        Singleton<GlobalUIController>.Instance.CurrentHoveredCreatureCardController = this;
        SetHoveredRole();
    }
    public void OnHoverOut() {
        Singleton<GlobalUIController>.Instance.CurrentHoveredCreatureCardController = null;
        SetUnHoveredRole();
    }

    //ondraggedover/out will be reported even
    //if we're the thing getting dragged,
    //so we need to make sure it's not us here
    public void OnDraggedOver() {
        SetHoveredRole();
    }
    public void OnDraggedOut() {
        SetUnHoveredRole();
    }

    //UIButton press action
    public void OnPress() {
        // Closes every action menu, marks this card as pressed and clears the hovered role so no
        // earlier target remains.
        Singleton<GlobalUIController>.Instance.CloseAllActionMenus(false);
        Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController = this;
        Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
        //this stops that fiddly countdown when the card can't auto action
        pauseAutoAction = true;
    }

    //UI drag+drop
    public void OnRelease() {
        Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController = null;
        pauseAutoAction = false;
    }
    public void OnDragDropStarted() {
        //order with expand actions - will take the press from the expand panel on drag drop
        Panel.depth = UIDragDropRoot.root.GetComponent<UIPanel>().depth;
        CardRotation.enabled = true;
        CardRotation.mFactor = 0.5f;
        //close menu if we started drag drop
        if (CreatureActionMenuController != null) {
            CreatureActionMenuController.CloseMenu(false);
        }
    }
    /// <summary>
    /// Stops the wobble and applies newDragDropCreatureRole unless the creature is fighting.
    /// Sacrifice and unassign always count as done, while promotions count only if PromoteToRole
    /// succeeds.
    /// </summary>
    public void OnDragDropFinished() {
        CardRotation.enabled = false;
        BackgroundSprite.transform.localRotation = Quaternion.identity;
        //switch roles if we did something!
        bool didSomething = false;
        if (newDragDropCreatureRole != Creature.Role) {
            if (Creature.isFighting) {
                //if the creature is fighting, cancel everything
            }
            else {
                switch (newDragDropCreatureRole) {
                    case CREATURE_ROLE.SACRIFICED:
                        SacrificeCreature();
                        didSomething = true;
                    break;
                    case CREATURE_ROLE.LEADER:
                        didSomething = PromoteToRole(CREATURE_ROLE.LEADER);
                    break;
                    case CREATURE_ROLE.COOKIE_PRODUCTION:
                        didSomething = PromoteToRole(CREATURE_ROLE.COOKIE_PRODUCTION);
                    break;
                    case CREATURE_ROLE.RESEARCH:
                        didSomething = PromoteToRole(CREATURE_ROLE.RESEARCH);
                    break;
                    case CREATURE_ROLE.SOLDIER:
                        didSomething = PromoteToRole(CREATURE_ROLE.SOLDIER);
                    break;
                    case CREATURE_ROLE.UNASSIGNED:
                        MoveCardToUnassigned();
                        didSomething = true;
                    break;
                }
            }
        }
        // After a refused or empty drop, a card still inside a scroll view springs back, fades the
        // role sprite and clears the accumulated drag.
        if (!didSomething) {
            //snap back to where it was - otherwise we don't do anything as we're already setting it
            UIScrollView sv = GetComponentInParent<UIScrollView>();
            if (sv != null) {
                Panel.depth = GetComponentInParent<UIScrollView>().GetComponentInParent<UIPanel>().depth;
                CardSpringPosition.target = Vector3.zero;
                CardSpringPosition.enabled = true;
                NewRoleSpriteTweenAlpha.from = NewRoleSpriteTweenAlpha.value;
                NewRoleSpriteTweenAlpha.to = 0f;
                NewRoleSpriteTweenAlpha.PlayForward();
                combinedDragDropDelta = Vector2.zero;
            }
        }
    }
    public void OnDragDropping(Vector2 delta) {
        // Deltas are summed so the role choice depends on the total vertical distance since the
        // drag began.
        combinedDragDropDelta += delta;
        AdjustCardUIForDragDropMovement();
    }
    /// <summary>
    /// Picks the role a drop would give and updates the new-role sprite. Upward drags show the
    /// promotion role and downward drags the demotion role. For example, +100 pixels on the
    /// production screen with nothing hovered selects COOKIE_PRODUCTION at full alpha, while -40
    /// shows sacrifice at alpha 0.5 without changing the role.
    /// </summary>
    private void AdjustCardUIForDragDropMovement() {
        //don't change anything if it's the leader
        if (Creature.Role == CREATURE_ROLE.LEADER) {
            // Leaders are never re-roled by dragging.
            return;
        }
        CREATURE_ROLE promotionRole;
        // Without a hovered card, the promotion role comes from the open node details view, or
        // else from the current screen.
        if (Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole == CREATURE_ROLE.UNKNOWN) {
            if (Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController != null) {
                promotionRole = Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.NodeCreaturesRole;
            } else {
                switch (Singleton<GlobalUIController>.Instance.CurrentScreen) {
                    case GAME_SCREEN.BREEDING_SCREEN:
                        promotionRole = CREATURE_ROLE.LEADER;
                    break;
                    case GAME_SCREEN.PRODUCTION_SCREEN:
                        promotionRole = CREATURE_ROLE.COOKIE_PRODUCTION;
                    break;
                    case GAME_SCREEN.WARFARE_SCREEN:
                        promotionRole = CREATURE_ROLE.SOLDIER;
                    break;
                    case GAME_SCREEN.RESEARCH_SCREEN:
                        promotionRole = CREATURE_ROLE.RESEARCH;
                    break;
                    default:
                        promotionRole = CREATURE_ROLE.LEADER; // error catching here
                    break;
                }
            }
        }
        else {
            promotionRole = Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole;
        }
        CREATURE_ROLE demotionRole;
        // When a card is hovered, promotion and demotion both become its role, so drag direction
        // no longer matters.
        if (Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole == CREATURE_ROLE.UNKNOWN) {
            demotionRole = CREATURE_ROLE.SACRIFICED;
        } else {
            demotionRole = Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole;
        }
        if (combinedDragDropDelta.y > 0) {
            NewRoleSprite.spriteName = SBUtils.SpriteNameForCreatureRole(promotionRole);
        }
        else {
            NewRoleSprite.spriteName = SBUtils.SpriteNameForCreatureRole(demotionRole);
        }
        //change colours and role depending on the settings
        if (Mathf.Abs(combinedDragDropDelta.y) > DRAG_ACTION_THRESHOLD || Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole != CREATURE_ROLE.UNKNOWN) {
            if (combinedDragDropDelta.y > 0) {
                newDragDropCreatureRole = promotionRole;
            } else {
                newDragDropCreatureRole = demotionRole;
            }
        }
        else {
            newDragDropCreatureRole = Creature.Role;
        }
        // Tweening from the current value avoids a jump as the target alpha changes every drag
        // frame.
        NewRoleSpriteTweenAlpha.from = NewRoleSpriteTweenAlpha.value;
        if (Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole != CREATURE_ROLE.UNKNOWN) {
            NewRoleSpriteTweenAlpha.to = 1f;
        }
        else {
            NewRoleSpriteTweenAlpha.to = Mathf.Clamp01(Mathf.Abs(combinedDragDropDelta.y) / DRAG_ACTION_THRESHOLD);
        }
        NewRoleSpriteTweenAlpha.PlayForward();
    }

    //private methods we don't need to integrate with drag drop
    private void SetHoveredRole() {
        if (Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController == null) {
            Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = Creature.Role;
        }
        else if (Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController.Creature.Role != Creature.Role) {
            Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = Creature.Role;
        }
    }
    private void SetUnHoveredRole() {
        // The target is cleared only while another card is being dragged.
        if (Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController != null && this != Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController) {
            Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
        }
    }

    protected override void CreatureLevelled(Creature c) {
        base.CreatureLevelled(c);
        //update all the stat items in case we're the leader
        if (c.Role == CREATURE_ROLE.LEADER && c.Sex == Creature.Sex) {
            UpdateStatDeltaLabels();
        }
    }
    public void UpdateStatDeltaLabels() {
        foreach (StandardCreatureStatItemController sccsic in CreatureStatItemControllers) {
            sccsic.UpdateDeltaLabel();
        }
    }

    //IActionMenu

    public void ActionMenuClosed() {
        CreatureActionMenuController = null;
        if (CreatureScaleTween != null) {
            CreatureScaleTween.duration = CreatureScaleTween.duration * 3;
        }
        StatItemGrid.transform.parent.localPosition = actionMenuUIPosition;
        Singleton<GlobalUIController>.Instance.CurrentMenuedCreatureCardController = null;
    }
    /// <summary>
    /// Leaders get no menu, a second press closes the open one, and a card still fading is ignored.
    /// Otherwise it builds a pooled menu whose options depend on dialogs started. Leader is offered
    /// in every menu that opens, and Sleep only for assigned creatures.
    /// </summary>
    public void OpenActionMenu() {
        //you can't delete leaders!
        if (Creature.Role == CREATURE_ROLE.LEADER) {
            return;
        }
        //if we have a menu open, close that and not ourselves
        if (CreatureActionMenuController != null) {
            CreatureActionMenuController.CloseMenu(false);
            return;
        }//if we're animating still, stop for unmerge animations
        else if (CellTweenAlpha.enabled) {
            return;
        }
        //otherwise set a new menu
        CreatureActionMenuController = CreatureActionMenuPrefab.GetPooledInstance<CreatureActionMenuController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);

        List<CreatureActionItem> actions = new List<CreatureActionItem>();
        List<int> dialogsStarted = Singleton<DataController>.Instance.CurrentGameState.DialogsStarted;
        //send unashamedly back to stanky cupboard
        if (Creature.Role != CREATURE_ROLE.UNASSIGNED) {
            actions.Add(new CreatureActionItem(MoveCardToUnassigned, "Modifiers_Sleep", CREATURE_ROLE.UNASSIGNED));
        }
        //hold off adding sacrifice until an execution
        if (dialogsStarted.Contains((int)DIALOG_SEQUENCE.SACRIFICE_INTRO)) {
            actions.Add(new CreatureActionItem(SacrificeCreature, "Skull", CREATURE_ROLE.SACRIFICED));
        }
        //must always be let to breed - lulzy!
        actions.Add(new CreatureActionItem(SetAsLeader, "CrownIcon", CREATURE_ROLE.LEADER));
        if (dialogsStarted.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO)) {
            actions.Add(new CreatureActionItem(SetAsCookieProduction, "Awesome Biscuit", CREATURE_ROLE.COOKIE_PRODUCTION));
        }
        //hold off soldiers until a node can be captured
        if (dialogsStarted.Contains((int)DIALOG_SEQUENCE.WARFARE_INTRO)) {
            actions.Add(new CreatureActionItem(SetAsSoldier, "Sword", CREATURE_ROLE.SOLDIER));
        }
        //and hold off research until encoding is unlocked
        if (dialogsStarted.Contains((int)DIALOG_SEQUENCE.RESEARCH_INTRO)) {
            actions.Add(new CreatureActionItem(SetAsResearch, "lightbulb", CREATURE_ROLE.RESEARCH));
        }

        CreatureActionMenuController.Init(Creature, StatItemGrid.transform.parent.GetComponent<UIWidget>(), actions);
        CreatureActionMenuController.OpenMenu(ActionMenuClosed);
        if (CreatureScaleTween != null) {
            // The scale tween runs three times faster while the menu is open.
            CreatureScaleTween.duration = CreatureScaleTween.duration / 3;
        }
        AudioController.PlaySelectSFX();
        Singleton<GlobalUIController>.Instance.CurrentMenuedCreatureCardController = this;
    }
}
