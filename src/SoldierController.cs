/*
 * Drives one combatant in a battle, bound to a Creature by InitWithDetails. ProcessTime fills a
 * swing meter until the soldier is READY_TO_ATTACK, and Attack then takes randomized damage from
 * the target's creature and puts both sides back into their next state. SmiteDerp lets the player
 * spend energy to strike an enemy directly and starts _ProcessHit, which flashes the sprite and,
 * on death, chains _ProcessDeath to animate and report the death to PopulationController. When
 * updateUI is false, the soldier's own visuals are skipped but HP and state still change.
 * ResetState subscribes to HP-change events and ReturnToPool unsubscribes.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class SoldierController : PooledObject {

  public UIButton SoldierButton;
  public UISprite SoldierSprite;
  public UILabel SoldierNameLabel;
  public UIProgressBar SwingTimer;
  public UIProgressBar HPBar;
  public UISprite SwingTimerHiLight;
  public UISprite HpBarHiLight;
  public TweenPosition TweenPosition;
  public TweenScale SoldierSpriteScale;
  public TweenRotation SoldierSpriteRotation;
  /// <summary>
  /// Divisor in ProcessTime, so it is the deltaTime total needed to fill the swing meter from 0 to
  /// 1.
  /// </summary>
  public float AttackSpeed;
  public SOLDIER_STATE State;
  public Creature Creature;

  /// <summary>
  /// Decides sprite flip, which side the bars sit on, the direction of lunges and knockbacks, and
  /// whether the button can be enabled.
  /// </summary>
  private bool isEnemy;
  private bool updateUI;
  private GameState g;
  private BattlePanelController BattlePanelController;

  /// <summary>
  /// Swing progress is not clamped, so it can pass 1: at 0.9, a step of 0.3 leaves it at 1.2.
  /// </summary>
  private float swing;

  protected override void ResetState() {
    base.ResetState();

    // Paired with the Remove in ReturnToPool, so a pooled soldier listens only while it is in use.
    Singleton<PopulationController>.Instance.OnCreatureHPChanged.Add(CreatureHPChanged);
  }

  public void ProcessTime(float deltaTime, bool screenUIUpdates, bool globalUIUpdates) {
    if (State == SOLDIER_STATE.PREPARING_TO_ATTACK) {
      // With AttackSpeed 2 and deltaTime 0.5, each call adds 0.25, and the fourth call reaches 1.
      swing += deltaTime / AttackSpeed;

      if (updateUI) {
        SwingTimer.value = swing;
      }

      if (swing >= 1) {
        State = SOLDIER_STATE.READY_TO_ATTACK;
      }
    }
  }

  private void CreatureHPChanged(Creature c) {
    // Every subscribed soldier receives every creature's change; reference equality keeps only its
    // own.
    if (c == Creature) {
      UpdateHPBar();
    }
  }

  public void UpdateHPBar() {
    // A dead soldier keeps its last bar value, because its HP bar fades out in _ProcessDeath.
    if (State != SOLDIER_STATE.DEAD) {
      if (updateUI) {
        // CurrentHP 30 with MaxHP 120 gives a bar value of 0.25.
        HPBar.value = (float)((double)Creature.CurrentHP / (double)Creature.MaxHP);
      }
    }
  }

  /// <summary>
  /// Must run before ProcessTime, Attack or SmiteDerp, which rely on Creature, g and
  /// BattlePanelController set here.
  /// </summary>
  public void InitWithDetails(Creature c, float attackSpeed, bool enemy, bool updateSoldierUI, BattlePanelController bpc) {
    Creature = c;
    isEnemy = enemy;
    AttackSpeed = attackSpeed;
    updateUI = updateSoldierUI;
    g = Singleton<DataController>.Instance.CurrentGameState;
    BattlePanelController = bpc;

    State = SOLDIER_STATE.PREPARING_TO_ATTACK;

    if (updateUI) {
      SoldierButton.normalSprite = c.SpriteName;
      SoldierNameLabel.text = c.Name;
      SetSoldierColor(Creature.TintColor);
    }

    swing = 0;
    // With First Strike, player soldiers start with a full meter, so their first ProcessTime call
    // makes them READY_TO_ATTACK.
    if (Singleton<PowersController>.Instance.FirstStrikeActive && !isEnemy) {
      swing = 1;
    }

    // Everything below only resets visuals left over from a previous use of this pooled object.
    if (!updateUI) {
      return;
    }

    //Make sure that our tween scripts are turned off when resetting.
    TweenColor tc = SoldierSprite.GetComponent<TweenColor>();
    // _ProcessDeath adds these tweens with Begin, and they stay on the object, so they are
    // disabled before it is shown again.
    if (tc != null) {
      tc.enabled = false;
    }
    TweenAlpha ta = SoldierSprite.GetComponent<TweenAlpha>();
    if (ta != null) {
      ta.enabled = false;
    }
    ta = HPBar.GetComponent<TweenAlpha>();
    if (ta != null) {
      ta.enabled = false;
    }
    ta = SwingTimer.GetComponent<TweenAlpha>();
    if (ta != null) {
      ta.enabled = false;
    }

    // Undoes the fade, tilt and shrink that _ProcessDeath applied.
    HPBar.alpha = 1;
    SwingTimer.alpha = 1;
    SoldierSpriteRotation.enabled = false;
    SoldierSpriteRotation.ResetToBeginning();
    SoldierSprite.transform.localRotation = Quaternion.identity;
    SoldierSpriteScale.enabled = false;
    SoldierSpriteScale.ResetToBeginning();
    SoldierSprite.transform.localScale = Vector3.one;
    SwingTimer.value = swing;

    // Safe only because State was already set to PREPARING_TO_ATTACK, not DEAD.
    UpdateHPBar();

    if (isEnemy) {
      // Enemies become clickable only once the DERP_HAMMER power is unlocked.
      if (g.UnlockedPowers.Contains(POWER_TYPE.DERP_HAMMER)) {
        SoldierButton.isEnabled = true;
      } else {
        SoldierButton.isEnabled = false;//DISABLE BUTTON
      }
      SoldierSprite.flip = UIBasicSprite.Flip.Horizontally;
      // Enemy bars sit just outside the right edge of their anchor, and player bars mirror them
      // outside the left edge.
      SwingTimer.backgroundWidget.rightAnchor.relative = 1f;
      SwingTimer.backgroundWidget.rightAnchor.absolute = 30;
      SwingTimer.backgroundWidget.leftAnchor.relative = 1f;
      SwingTimer.backgroundWidget.leftAnchor.absolute = 6;
      HPBar.backgroundWidget.rightAnchor.relative = 1f;
      HPBar.backgroundWidget.rightAnchor.absolute = 28;
      HPBar.backgroundWidget.leftAnchor.relative = 1f;
      HPBar.backgroundWidget.leftAnchor.absolute = 4;
    } else {
      SoldierButton.isEnabled = false;
      SoldierSprite.flip = UIBasicSprite.Flip.Nothing;
      SwingTimer.backgroundWidget.rightAnchor.relative = 0f;
      SwingTimer.backgroundWidget.rightAnchor.absolute = -6;
      SwingTimer.backgroundWidget.leftAnchor.relative = 0f;
      SwingTimer.backgroundWidget.leftAnchor.absolute = -30;
      HPBar.backgroundWidget.rightAnchor.relative = 0f;
      HPBar.backgroundWidget.rightAnchor.absolute = -4;
      HPBar.backgroundWidget.leftAnchor.relative = 0f;
      HPBar.backgroundWidget.leftAnchor.absolute = -28;
    }

    // The anchor values take effect only after this refresh.
    SwingTimer.backgroundWidget.ResetAndUpdateAnchors();
    HPBar.backgroundWidget.ResetAndUpdateAnchors();
  }

  void SetSoldierColor(Color c) {
    // A clickable enemy uses SetDefaultButtonColors, and every other case uses SetAllButtonColors.
    if (isEnemy && SoldierButton.isEnabled) {
      SBUtils.SetDefaultButtonColors(SoldierButton, c);
    } else {
      SBUtils.SetAllButtonColors(SoldierButton, c);
    }
  }

  public void Attack(SoldierController enemy) {
    // The attacker's meter restarts at zero after each attack.
    swing = 0;
    if (updateUI) {
      SwingTimer.value = swing;
      // The lunge points toward the other side: left for enemies, right for the player's soldiers.
      TweenPosition.to = new Vector3(isEnemy ? -10 : 10, 0, 0);
      TweenPosition.ResetToBeginning();
      TweenPosition.PlayForward();
    }
    State = SOLDIER_STATE.ATTACKING;
    enemy.State = SOLDIER_STATE.GETTING_ATTACKED;

    // AttackPower 100 gives a value from 95 to 105 after rounding.
    double damage = Math.Round((Creature.AttackPower * UnityEngine.Random.Range(0.95f, 1.05f)));
    if (double.IsNaN(damage)) {
      // A NaN damage is replaced with the largest double, so the subtraction below drops HP to
      // zero or below.
      damage = double.MaxValue;
    }
    enemy.Creature.CurrentHP = (ObscuredDouble)((double)enemy.Creature.CurrentHP - damage);

    if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN && updateUI) {
      Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("-" + NumberFormatting.MegaFormat(damage, true), "heart", Constants.RED_TINT, enemy.transform, 2, 80, false);
    }

    // Exactly zero HP counts as dead.
    if (enemy.Creature.CurrentHP <= 0) {
      enemy.State = SOLDIER_STATE.DEAD;
    } else {
      enemy.State = SOLDIER_STATE.PREPARING_TO_ATTACK;
    }
    State = SOLDIER_STATE.PREPARING_TO_ATTACK;
    // HP listeners, including the target's UpdateHPBar, are told only when damage is positive.
    if (damage > 0) {
      Singleton<PopulationController>.Instance.CreatureHPChanged(enemy.Creature);
    }
  }

  public void SmiteDerp() {
    // Energy must be above 1, and each smite costs 1.
    if (g.Energy > 1) {
      if (isEnemy) {
        if (State == SOLDIER_STATE.READY_TO_ATTACK || State == SOLDIER_STATE.PREPARING_TO_ATTACK) {
          g.UpdateEnergy(-1f, true, true);

          // The target is the soldier whose button is firing the current click, found through
          // UIButton.current.
          SoldierController sc = UIButton.current.GetComponentInParent<SoldierController>();
          // PlayerArmyPower 1000 gives 95 to 105, and PlayerArmyPower 5 rounds to 0 or 1, which
          // Math.Max raises to 1.
          double damage = Math.Max(1d, Math.Round(BattlePanelController.PlayerArmyPower * UnityEngine.Random.Range(.095f, .105f)));
          if (double.IsNaN(damage)) {
            damage = double.MaxValue;
          }
          sc.Creature.CurrentHP = (ObscuredDouble)((double)sc.Creature.CurrentHP - damage);
          if (sc.Creature.CurrentHP <= 0) {
            sc.State = SOLDIER_STATE.DEAD;
          }
          Singleton<PopulationController>.Instance.CreatureHPChanged(sc.Creature);

          BattlePanelController.HammerHit(damage);

          // This runs on BattlePanelController, so this soldier's StopAllCoroutines does not halt
          // it.
          BattlePanelController.StartCoroutine(_ProcessHit());
        }
      }
    }
  }

  /// <summary>
  /// Timeline: wait 0.1s, knock back 20 units away from the other side and tint red, wait 0.1s,
  /// then play a crit or hit sound on a coin flip.
  /// </summary>
  public IEnumerator _ProcessHit() {
    if (updateUI) {
      yield return Yielders.WaitFor(0.1f);
      TweenPosition.to = new Vector3(isEnemy ? 20 : -20, 0, 0);
      TweenPosition.ResetToBeginning();
      TweenPosition.PlayForward();
      SetSoldierColor(Constants.RED_TINT);

      yield return Yielders.WaitFor(0.1f);
      if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN) {
        if (UnityEngine.Random.value > 0.5f) {
          AudioController.PlayCritSFX();
        } else {
          AudioController.PlayHitSFX();
        }
      }
    }

    if (State == SOLDIER_STATE.DEAD) {
      NodeDetailsController ndc = Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController;
      if (ndc != null) {
        // The card is matched by reference to this soldier's Creature.
        StandardCreatureCardController sccc = ndc.CreatureCardControllers.Find(i => i.Creature == Creature);
        if (sccc != null) {
          sccc.RemoveCardAsDeadSoldier();
        }
      }

      // Started on this soldier, so ReturnToPool's StopAllCoroutines cuts it short if the soldier
      // is pooled mid-animation.
      StartCoroutine(_ProcessDeath());
    } else {
      if (updateUI) {
        SetSoldierColor(Creature.TintColor);
      }
    }
  }

  private IEnumerator _ProcessDeath() {
    if (updateUI) {
      float deathAnimTime = 0.25f;
      TweenColor.Begin(SoldierSprite.gameObject, deathAnimTime, Constants.DARK_GREY_TINT);
      TweenAlpha.Begin(SoldierSprite.gameObject, deathAnimTime, 0.5f, 0);
      TweenAlpha.Begin(HPBar.gameObject, deathAnimTime, 0, 0);
      TweenAlpha.Begin(SwingTimer.gameObject, deathAnimTime, 0, 0);
      // Tilts 30 to 50 degrees, negated for enemies.
      SoldierSpriteRotation.to = new Vector3(0, 0, UnityEngine.Random.Range(isEnemy ? -30 : 30, isEnemy ? -50 : 50));
      SoldierSpriteRotation.animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
      SoldierSpriteRotation.duration = deathAnimTime;
      SoldierSpriteRotation.PlayForward();
      // Shrinks to three quarters of the current scale, for example from 1 to 0.75.
      SoldierSpriteScale.to = new Vector3(SoldierSprite.transform.localScale.x * 0.75f, SoldierSprite.transform.localScale.y * 0.75f, 1);
      SoldierSpriteScale.duration = deathAnimTime;
      SoldierSpriteScale.PlayForward();

      if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN
        && !Singleton<GlobalUIController>.Instance.SkipBattleAnimation) {
        AudioController.PlayDeathSound();
      }

      // After the 0.25s tweens, a faded grey tint holds for another 0.25s before the death is
      // reported.
      yield return Yielders.WaitFor(deathAnimTime);
      SetSoldierColor(Constants.DARK_GREY_TINT.ChangeAlpha(0.5f));
      yield return Yielders.WaitFor(0.25f);
    }

    // Runs after the animation, or at once when updateUI is false.
    Singleton<PopulationController>.Instance.CreatureDied(Creature);

    WarfareScreenController.Instance.CheckDinnerBellSummon();
  }

  public override void ReturnToPool() {
    if (Creature != null) {
      Creature.isFighting = false;
      if (!isEnemy) {
        // Only the player's creatures are killed here, and only when their HP is below zero.
        if (Creature.CurrentHP < 0) {
          Singleton<PopulationController>.Instance.KillCreature(Creature, false);
        }
      }
    }

    SpringPosition sp = GetComponent<SpringPosition>();
    if (sp != null) {
      sp.enabled = false;
      // The SpringPosition is removed so a reused soldier does not keep moving toward an old
      // target.
      Destroy(sp);
    }

    // Stops _ProcessDeath and any other coroutine started on this soldier.
    StopAllCoroutines();

    Singleton<PopulationController>.Instance.OnCreatureHPChanged.Remove(CreatureHPChanged);

    base.ReturnToPool();
  }
}
