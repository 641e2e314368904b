/*
 * Displays one creature as a pooled UI card with its sprite, name, generation, role, stat items
 * and level progress, tinted by sex. ResetState subscribes the card to time warp, level-up and
 * species-change events, and ReturnToPool unsubscribes them, so each reuse should pass through
 * both. Update calls ProcessTime about 30 times a second to refresh the XP bar, and
 * InitWithCreature fills the card and fades it in. SacrificeCreature kills the creature and runs
 * _AnimateFadeAway, whose alpha tween ends in CellTweenAlphaCompleted returning the card to the
 * pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CreatureCardController : PooledObject {
    public CREATURE_CARD_CONTEXT CreatureCardContext;
    public UISprite BackgroundSprite;
    public UISprite CreatureSprite;
    public UISprite RoleSprite;
    public UILabel NameLabel;
    public UILabel InfoLabel;

    public TweenAlpha CellTweenAlpha;
    public TweenPosition CellTweenPosition;
    public TweenScale CellTweenScale;

    public TweenScale CreatureScaleTween;

    public UIGrid StatItemGrid;

    public Creature Creature;

    protected Color genderColor;
    /// <summary>
    /// Nothing in this class adds to this list. SetStatItems treats an empty list as the first
    /// build.
    /// </summary>
    protected List<CreatureStatItemController> CreatureStatItemControllers = new List<CreatureStatItemController>();

    /// <summary>
    /// Stat types that are flagged as used when each stat item is initialised.
    /// </summary>
    public List<STAT_TYPE> utilizedStats;
    public UIPanel Panel;

    public UIProgressBar LevelProgressBar;
    public UILabel LevelProgressBarLabel;
    public UILabel LevelLabel;

    public Vector3 AssignScaleTo = new Vector3(1.2f, 1.2f, 1f);

    protected float timeSinceSpawned = 0f;

    protected GameState g;

    protected virtual void Awake() {
        // Position and scale tweens take the alpha tween's duration. A fade-out that also slides
        // or shrinks then ends all three together before CellTweenAlphaCompleted pools the card.
        CellTweenScale.duration = CellTweenPosition.duration = CellTweenAlpha.duration;
        Panel = GetComponent<UIPanel>();
    }
    protected override void ResetState() {
        base.ResetState();

        // Stops tweens left running from an earlier use of this pooled card.
        CellTweenScale.enabled = false;
        CellTweenPosition.enabled = false;
        CellTweenAlpha.enabled = false;

        // Each Add here is undone by the matching Remove in ReturnToPool.
        Singleton<PowersController>.Instance.OnTimeWarpTimeConsume.Add(ProcessTime);
        Singleton<PopulationController>.Instance.OnCreatureLevelledUp.Add(CreatureLevelled);
        Singleton<PopulationController>.Instance.OnSpeciesChanged.Add(SpeciesChanged);

        // A SpringPosition added during a fade-away is removed so a reused card starts without
        // one.
        SpringPosition sp = GetComponent<SpringPosition>();
        if (sp != null) {
            DestroyImmediate(sp);
        }

        timeSinceSpawned = 0f;

        UpdateForLowAnimationSetting();
    }
    public virtual void UpdateForLowAnimationSetting() {
        if (Singleton<GlobalUIController>.Instance.LowAnimationMode) {
            CreatureScaleTween.enabled = false;
        } else {
            // A random delay of up to a third of a second keeps cards from scaling in step.
            CreatureScaleTween.delay = UnityEngine.Random.value / 3;
            CreatureScaleTween.enabled = true;
        }
    }
    float timeSinceTick = 0f;
    /// <summary>
    /// Ticks ProcessTime at about 30 Hz of real time instead of every frame, passing on the
    /// accumulated time.
    /// </summary>
    void Update() {
        timeSinceTick += RealTime.deltaTime;
        if (timeSinceTick >= 0.0333f) {
            ProcessTime(timeSinceTick, true, true);
            timeSinceTick = 0f;
        }
    }
    /// <summary>
    /// Skipped while game progress is paused. The bar value is the XP fraction, so 150 of 600 XP
    /// gives 0.25.
    /// </summary>
    public virtual void ProcessTime(float deltaTime, bool screenUIUpdates, bool globalUIUpdates) {
        if (Singleton<GameController>.Instance.PauseProgress) { 
            return; 
        }

        LevelProgressBar.value = (float)(Creature.XP / Creature.XPRequiredToLevelUp);
        UpdateLevelProgressBarLabel();
    }
    /// <summary>
    /// g is set here first because later methods such as SacrificeCreature read it. Cards fade in
    /// from alpha 0 unless low animation mode is on.
    /// </summary>
    public virtual void InitWithCreature(Creature c, CREATURE_CARD_CONTEXT ccc, List<STAT_TYPE> usedStats) {
        g = Singleton<DataController>.Instance.CurrentGameState;

        Creature = c;

        this.CreatureCardContext = ccc;
        utilizedStats = usedStats;

        CreatureSprite.spriteName = c.SpriteName;
        CreatureSprite.color = c.TintColor;

        NameLabel.text = Creature.Name;
        SetGenerationLabel();
        RoleSprite.spriteName = Creature.RoleSpriteName;

        SetStatItems();

        genderColor = c.Sex == SEX.MALE ? Constants.BLUE_TINT : Constants.PINK_TINT;
        BackgroundSprite.color = genderColor;

        if (Singleton<GlobalUIController>.Instance.LowAnimationMode) {
            Panel.alpha = 1f;
        } else {
            Panel.alpha = 0f;
            CellTweenAlpha.from = Panel.alpha;
            CellTweenAlpha.to = 1f;
            CellTweenAlpha.ResetToBeginning();
            CellTweenAlpha.PlayForward();
        }
    }
    /// <summary>
    /// One builder shared by the label methods, each of which clears it with Length = 0 before
    /// appending.
    /// </summary>
    protected StringBuilder sb = new StringBuilder();
    protected virtual void SetGenerationLabel() {
        sb.Length = 0;
        sb.Append("Gen:");
        // Generation is cast to int, so any fraction is dropped from the label.
        sb.Append((int)Creature.Generation);

        InfoLabel.text = sb.ToString();
    }

    /// <summary>
    /// An empty item list means the first build: AddStatItem is called once per stat and the grid
    /// is laid out. Later calls re-initialise existing items in place, looking each one up by stat
    /// type.
    /// </summary>
    public virtual void SetStatItems() {
        if (CreatureStatItemControllers.Count == 0) {
            for (int i = 0; i < Creature.Stats.Count; i++) {
                AddStatItem(Creature.Stats[i]);
            }
            StatItemGrid.Reposition();
        } else {
            for (int i = 0; i < Creature.Stats.Count; i++) {
                ResetStatItem(Creature.Stats[i]);
            }
        }
    }

    protected virtual void AddStatItem(Stat s) { /* Do Nothing */}

    /// <summary>
    /// Expects an existing item with the same stat type, because Find returns null when none
    /// matches. The flag passed on tells whether this stat is in utilizedStats.
    /// </summary>
    protected virtual void ResetStatItem(Stat s) {
        CreatureStatItemController csic = CreatureStatItemControllers.Find(i => i.Stat.StatType == s.StatType);
        csic.InitWithStat(s, Creature, utilizedStats.Contains(s.StatType));
    }

    public virtual void UpdateStatLabels(bool pulseScale = false) {
        for (int i = 0; i < CreatureStatItemControllers.Count; i++) {
            CreatureStatItemController csic = CreatureStatItemControllers[i];
            csic.UpdateStatLabel(pulseScale);
        }
    }

    /// <summary>
    /// Cards whose PreviousRole is UNKNOWN or LEADER move onto the global overlay and lose any
    /// SpringPosition. In low animation mode the card returns to the pool after one frame.
    /// Otherwise a sacrificed non-leader slides down by half its background height, so a 200-high
    /// background moves 100. Any leader case shrinks to half size, and every case fades to alpha 0.
    /// </summary>
    public IEnumerator _AnimateFadeAway() {
        if (Creature.PreviousRole == CREATURE_ROLE.UNKNOWN || Creature.PreviousRole == CREATURE_ROLE.LEADER) {
            transform.parent = Singleton<GlobalUIController>.Instance.GlobalOverlayUI;
            // Lets NGUI widgets under the card pick up their new parent.
            NGUITools.MarkParentAsChanged(gameObject);

            SpringPosition sp = GetComponent<SpringPosition>();
            if (sp != null) {
                DestroyImmediate(sp);
            }
        }

        if (Singleton<GlobalUIController>.Instance.LowAnimationMode) {
            yield return null;
            ReturnToPool();
        } else {
            if (Creature.Role == CREATURE_ROLE.SACRIFICED || Creature.Role == CREATURE_ROLE.LEADER) {
                if (Creature.Role != CREATURE_ROLE.LEADER && Creature.PreviousRole != CREATURE_ROLE.LEADER) {
                    CellTweenPosition.from = BackgroundSprite.transform.localPosition;
                    CellTweenPosition.to = new Vector3(BackgroundSprite.transform.localPosition.x,
                                                        BackgroundSprite.transform.localPosition.y - (BackgroundSprite.localSize.y / 2f),
                                                       BackgroundSprite.transform.localPosition.z);
                    CellTweenPosition.ResetToBeginning();
                    CellTweenPosition.PlayForward();
                }
                if (Creature.Role == CREATURE_ROLE.LEADER || Creature.PreviousRole == CREATURE_ROLE.LEADER) {
                    CellTweenScale.from = Vector3.one;
                    CellTweenScale.to = new Vector3(0.5f, 0.5f, 1f);
                    CellTweenScale.ResetToBeginning();
                    CellTweenScale.PlayForward();
                }
            }
            CellTweenAlpha.from = Panel.alpha;
            CellTweenAlpha.to = 0f;
            CellTweenAlpha.ResetToBeginning();
            CellTweenAlpha.PlayForward();
        }
    }

    /// <summary>
    /// Called when the alpha tween ends. Fade-ins end at 1 and are ignored; only a finished
    /// fade-out pools the card.
    /// </summary>
    public void CellTweenAlphaCompleted() {
        if (CellTweenAlpha.value == 0f) {
            ReturnToPool();
        }
    }

    /// <summary>
    /// Removes the handlers added in ResetState and hides the panel before pooling.
    /// </summary>
    public override void ReturnToPool() {
        Singleton<PowersController>.Instance.OnTimeWarpTimeConsume.Remove(ProcessTime);
        Singleton<PopulationController>.Instance.OnCreatureLevelledUp.Remove(CreatureLevelled);
        Singleton<PopulationController>.Instance.OnSpeciesChanged.Remove(SpeciesChanged);

        Panel.alpha = 0f;
        base.ReturnToPool();
    }

    /// <summary>
    /// Kills the creature first, then decides how the card leaves. A former leader off the breeding
    /// screen is pooled at once, with no label and no fade. Energy labels appear only after the
    /// PORTAL_INTRO dialog has been seen, and the CELESTIAL world earns none. A former leader's
    /// label passes 120 where others pass 80.
    /// </summary>
    public virtual void SacrificeCreature() {
        AudioController.PlayDeathSound();

        Singleton<PopulationController>.Instance.KillCreature(Creature);

        // Special case where we are assigning a leader while viewing the altar
        // Need this to make the leader somewhat appear as first card in population screen
        if (Creature.PreviousRole == CREATURE_ROLE.LEADER) {
            if(Singleton<GlobalUIController>.Instance.CurrentScreen != GAME_SCREEN.BREEDING_SCREEN) {
                ReturnToPool();
                return;
            }
        }

        if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PORTAL_INTRO)) {
            float eEarned = (g.CurrentWorld == WORLD_TYPE.CELESTIAL) ? 0 : SBUtils.EnergyForSacrificingCreature(Creature);

            if (eEarned > 0) {
                if (Creature.PreviousRole == CREATURE_ROLE.LEADER) {
                    Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + eEarned, "Blue Bolt", Constants.BLUE_TINT, BackgroundSprite.transform, 0, 120);
                } else {
                    Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + eEarned, "Blue Bolt", Constants.BLUE_TINT, BackgroundSprite.transform, 0, 80);
                }
            }
        }

        // Coroutines cannot start on an inactive object, so the fade only runs while the card is
        // active in the hierarchy.
        if(gameObject.activeInHierarchy) {
            StartCoroutine(_AnimateFadeAway());
        }
    }

    public virtual void SetAsUnassigned() {
        Singleton<PopulationController>.Instance.CreatureUnassigned(Creature);
    }

    protected virtual void MoveCardToNodeDetails() { }
    
    /// <summary>
    /// Only reacts to this card's creature. Active cards update their stat labels one by one, 0.05s
    /// apart, with a pulse. Inactive cards cannot run coroutines, so they update all at once
    /// without a pulse.
    /// </summary>
    protected virtual void CreatureLevelled(Creature c) {
        if (c == Creature) { 
            UpdateLevelUI();

            if (gameObject.activeInHierarchy) {
                StopCoroutine(_UpdateStatLabelsOnLevelUp());
                StartCoroutine(_UpdateStatLabelsOnLevelUp());
            } else {
                UpdateStatLabelsOnLevelUp();
            }          
        }
    }

    void UpdateStatLabelsOnLevelUp() {
        foreach (CreatureStatItemController csic in CreatureStatItemControllers) {
            csic.UpdateStatLabel(false);
        }
    }

    IEnumerator _UpdateStatLabelsOnLevelUp(bool pulseScale = true) {
        foreach (CreatureStatItemController csic in CreatureStatItemControllers) {
            csic.UpdateStatLabel(pulseScale);
            yield return Yielders.WaitFor(0.05f);
        }
    }

    void SpeciesChanged(Species s) {
        // Picks the male or female sprite of the new species by the creature's sex.
        CreatureSprite.spriteName = Creature.Sex == SEX.MALE ? s.MaleSpriteName : s.FemaleSpriteName;
    }

    protected virtual void UpdateLevelUI() {
        UpdateLevelProgressBarLabel();
        UpdateLevelLabel();
    }

    double previousCreatureXP;
    double creatureXPRequired;
    /// <summary>
    /// A level of 1337 shows Max Level! instead of XP. Otherwise the text is rebuilt only when the
    /// rounded XP or the requirement changes, which spares the frequent ProcessTime calls. Example:
    /// XP moving from 12.1 to 12.4 rounds to 12 both times, so the text is not rebuilt.
    /// </summary>
    protected virtual void UpdateLevelProgressBarLabel() {
        if ((int)Creature.Level == 1337) {
            LevelProgressBarLabel.text = "Max Level!";
            return;
        }

        if (Math.Round(Creature.XP) != previousCreatureXP
            || Creature.XPRequiredToLevelUp != creatureXPRequired) {

            previousCreatureXP = Math.Round(Creature.XP);
            creatureXPRequired = Creature.XPRequiredToLevelUp;
            sb.Length = 0;
            sb.Append(NumberFormatting.MegaFormat(Creature.XP));
            sb.Append("/");
            sb.Append(NumberFormatting.MegaFormat(Creature.XPRequiredToLevelUp));
            LevelProgressBarLabel.text = sb.ToString();
        }
    }
    protected virtual void UpdateLevelLabel() {
        sb.Length = 0;
        sb.Append((int)Creature.Level);
        LevelLabel.text = sb.ToString();
    }
}
