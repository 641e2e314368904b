/*
 * Runs a timed minigame inside a closeable panel, in which creatures pop up and are reported as
 * hit or missed. ResetState clears the round and starts _IntroRoutine, which keeps PauseGame set
 * until candy has bought time and a 3-2-1 countdown has run. Update then drains gameTimeRemaining
 * and shows an available creature from derpControllers at an interval. CreatureHit and
 * CreatureMissed are the public entry points that move BonusMultiplier, the spawn interval and the
 * banked timeBonus. When time runs out, _ContinueRoutine gives a short window to spend more candy
 * through CandyButtonPressed. Otherwise the panel closes and CloseForReal hands timeBonus to the
 * time warp power.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CandyGamePanelController : CloseablePanel {
    public BoxingGloveHitController BoxingGloveHitControllerPrefab;
    public UILabel GameTimeRemainingLabel;
    public UILabel BonusMultiplierLabel;
    public UILabel BonusTimeLabel;
    public UILabel CandyCountLabel;
    public UILabel StartContinueCountLabel;

    public TweenPosition CandyTweenPosition;
    public TweenScale BonusUITweenScale;
    public TweenScale TimeRemainingLabelScale;
    public UISprite Background;
    public UISprite BackgroundFill;

    public TweenAlpha BlackoutTweenAlpha;

    public bool PauseGame = false;

    public List<CandyGameDerpController> derpControllers = new List<CandyGameDerpController>();
    public List<UISprite> tintObjects = new List<UISprite>();

    public float BonusMultiplier = 1f;

    /// <summary>
    /// Raw time added per candy. The player sees it divided by BonusMultiplier, so at 1.5x one
    /// candy shows as about 6.7 seconds.
    /// </summary>
    float kTimePerCandy = 10f;

    /// <summary>
    /// Added to BonusMultiplier on each hit, and subtracted twice over on each miss.
    /// </summary>
    float kSpeedIncreasePerHit = 0.05f;

    /// <summary>
    /// Spawn interval at the start of a round. Each hit shortens it by kReductionInSpawnTimePerHit
    /// down to a floor of 0.5, so from 1.5 the floor is reached after 10 hits.
    /// </summary>
    float kDefaultTimeBetweenSpawns = 1.5f;
    float kReductionInSpawnTimePerHit = 0.1f;

    /// <summary>
    /// Raw game time, drained in Update at BonusMultiplier times real time. Labels show it divided
    /// by BonusMultiplier, which is the real seconds left at the current rate. Zero means no round
    /// is running.
    /// </summary>
    float gameTimeRemaining = 0f;
    float timeSinceSpawn = 0f;

    /// <summary>
    /// Whole seconds banked from hits. They are only paid out, as a time warp, when the panel
    /// closes.
    /// </summary>
    int timeBonus = 0;

    float timeBetweenSpawns = 0f;

    /// <summary>
    /// Cached game state, set in ResetState. The candy count and the current world are read from
    /// it.
    /// </summary>
    GameState g;

    protected override void Awake() {
        base.Awake();

        GetComponent<UIPanel>().SetAnchor(Singleton<GlobalUIController>.Instance.GlobalOverlayUI.gameObject);

        // Gives each creature controller a back-reference to this panel.
        foreach (CandyGameDerpController cgdc in derpControllers) {
            cgdc.CandyGamePanelController = this;
        }
    }
    /// <summary>
    /// Empty override: this panel does no close-button anchoring of its own.
    /// </summary>
    protected override void SetCloseButtonAnchors() { }
    protected override void ResetState() {
        base.ResetState();

        Singleton<GlobalUIController>.Instance.CloseAllActionMenus(true);

        BonusMultiplier = 1f;
        timeBonus = 0;
        gameTimeRemaining = 0f;
        // Starting timeSinceSpawn at the full interval makes the first creature appear on the
        // first unpaused frame of play.
        timeSinceSpawn = kDefaultTimeBetweenSpawns;
        timeBetweenSpawns = kDefaultTimeBetweenSpawns;

        // g must be set before the UI updates below, since UpdateCandyUI reads ChronoCandy from
        // it.
        g = Singleton<DataController>.Instance.CurrentGameState;

        UpdateCandyUI();
        UpdateTimeRemainingLabel();
        UpdateBonusMultiplierLabels();
        // Creatures are reset and hidden here; _IntroRoutine reactivates them after the title
        // animation.
        foreach (CandyGameDerpController cgdc in derpControllers) {
            cgdc.Reset();
            cgdc.gameObject.SetActive(false);
        }

        // Tints each themed sprite by the current world, and unmapped worlds fall back to green
        // with a log message. Sprites that carry a UIButton get all of their button colours set
        // instead of a plain sprite colour.
        foreach (UISprite grp in tintObjects) {
            Color c;
            switch (g.CurrentWorld) {
                default:
                    c = Color.green;
                    Debug.Log("unmapped tint for world");
                    break;
                case WORLD_TYPE.DESERT: c = new Color(249f / 255f, 179f / 255f, 73f / 255f); break;
                case WORLD_TYPE.ANOTHER_LEVEL: c = new Color(141f / 255f, 0f, 102f / 255f); break;
                case WORLD_TYPE.LAVA: c = new Color(216f / 255f, 62f / 255f, 62f / 255f); break;
                case WORLD_TYPE.CANDY: c = new Color(255f / 255f, 94f / 255f, 191f / 255f); break;
                case WORLD_TYPE.ICE: c = new Color(163f / 255f, 255f / 255f, 251f / 255f); break;
                case WORLD_TYPE.SPACE: c = new Color(255f / 255f, 67f / 255f, 11f / 255f); break;
                case WORLD_TYPE.CELESTIAL: c = new Color(108f / 255f, 101f / 255f, 253f / 255f); break;
            }
            UIButton ub = grp.GetComponent<UIButton>();
            if (ub != null) {
                ub.SetAllButtonColors(c);
            } else {
                grp.color = c;
            }
        }

        PanelTitle.text = string.Empty;
        StartContinueCountLabel.text = string.Empty;

        StartCoroutine(_IntroRoutine());
    }

    /// <summary>
    /// Holds the game paused through a staged title reveal and the tutorial dialog. It then waits
    /// with no time limit until candy is inserted, since in this class only CandyButtonPressed
    /// raises gameTimeRemaining. A 3-2-1 countdown follows, and the blackout tween plays forward
    /// before PauseGame is cleared.
    /// </summary>
    IEnumerator _IntroRoutine() {
        PauseGame = true;

        BlackoutTweenAlpha.gameObject.SetActive(true);
        BlackoutTweenAlpha.GetComponent<UISprite>().alpha = 0.5f;

        yield return Yielders.WaitFor(0.5f);

        UpdateLabelWithBounce(PanelTitle, "CHRONO");
        yield return Yielders.WaitFor(0.5f);

        UpdateLabelWithBounce(PanelTitle, "CHRONO\nCANDY");
        yield return Yielders.WaitFor(0.5f);

        UpdateLabelWithBounce(PanelTitle, "CHRONO\nCANDY\nCRUNCH!");
        yield return Yielders.WaitFor(0.5f);

        foreach (CandyGameDerpController cgdc in derpControllers) {
            cgdc.gameObject.SetActive(true);
        }

        Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.CANDY_GAME_INTRO);
        // Polls every 0.1s until the intro sequence is no longer the current dialog.
        while (Singleton<TutorialController>.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.CANDY_GAME_INTRO)
            yield return Yielders.WaitFor(0.1f);

        // If candy was already pressed during the dialog, the Insert Candy prompt is skipped.
        if (gameTimeRemaining <= 0) {
            StartContinueCountLabel.fontSize = 80;
            UpdateLabelWithBounce(StartContinueCountLabel, "Insert Candy");
        }

        while (gameTimeRemaining <= 0) {
            yield return Yielders.EndOfFrame;
        }

        UpdateLabelWithBounce(PanelTitle, "Get Ready!");
        StartContinueCountLabel.fontSize = 200;
        UpdateLabelWithBounce(StartContinueCountLabel, "3");
        yield return Yielders.WaitFor(1f);

        UpdateLabelWithBounce(StartContinueCountLabel, "2");
        yield return Yielders.WaitFor(1f);

        UpdateLabelWithBounce(StartContinueCountLabel, "1");
        yield return Yielders.WaitFor(1f);

        StartContinueCountLabel.text = string.Empty;
        PanelTitle.text = string.Empty;

        // Reset before playing because the routine began by forcing the blackout alpha to 0.5.
        BlackoutTweenAlpha.ResetToBeginning();
        BlackoutTweenAlpha.PlayForward();
        yield return Yielders.WaitFor(BlackoutTweenAlpha.duration);

        PauseGame = false;
    }

    /// <summary>
    /// Sets the text and replays the label's TweenScale from its start, so every label passed in
    /// needs a TweenScale component. The optional delay lets BonusTimeLabel bounce 0.2s after the
    /// multiplier label.
    /// </summary>
    void UpdateLabelWithBounce(UILabel l, string text, float delay = 0) {
        l.text = text;
        var ts = l.GetComponent<TweenScale>();
        ts.ResetToBeginning();
        ts.delay = delay;
        ts.PlayForward();
    }

    /// <summary>
    /// Time and spawning only advance while a round has time left and is not paused. Unscaled delta
    /// is used, so Time.timeScale has no effect here. Example: at 1.2x, one real second removes 1.2
    /// raw units, which is one displayed second.
    /// </summary>
    void Update() {
        if (gameTimeRemaining > 0 && !PauseGame) {

            gameTimeRemaining -= Time.unscaledDeltaTime * BonusMultiplier;
            gameTimeRemaining = Mathf.Max(0f, gameTimeRemaining);
            UpdateTimeRemainingLabel();

            timeSinceSpawn += Time.unscaledDeltaTime;
            if (timeSinceSpawn >= timeBetweenSpawns) {

                // Tries creature controllers in shuffled order and shows the first available one.
                // If none is available, timeSinceSpawn is not reset, so another attempt is made on
                // the next frame.
                foreach (CandyGameDerpController cgdc in derpControllers.Shuffle()) {
                    if (cgdc.Available) {
                        cgdc.ShowCreature();
                        timeSinceSpawn = 0f;
                        break;
                    }
                }
            }

            // Update stops doing work once time is zero, so this starts _ContinueRoutine once per
            // timeout.
            if (gameTimeRemaining <= 0) {
                StartCoroutine(_ContinueRoutine());
            }
        }
    }

    /// <summary>
    /// Pauses and plays the blackout in reverse. With no candy left it shows Game Over and closes.
    /// Otherwise it counts down from 5, one number per second, waiting for CandyButtonPressed to
    /// add time. If time is added, the game resumes after a countdown; if not, the panel closes.
    /// </summary>
    IEnumerator _ContinueRoutine() {
        PauseGame = true;
        BlackoutTweenAlpha.PlayReverse();
        yield return Yielders.WaitFor(BlackoutTweenAlpha.duration);

        if (g.ChronoCandy <= 0) {
            yield return Yielders.WaitFor(0.5f);
            UpdateLabelWithBounce(PanelTitle, "Game Over!");

            yield return Yielders.WaitFor(2f);

            // gameTimeRemaining is zero at this point, so this closes directly without the exit
            // popup.
            CloseButtonPressed();

            yield break;
        }

        yield return Yielders.WaitFor(0.5f);

        UpdateLabelWithBounce(PanelTitle, "Continue ?");

        int continueCount = 5;
        while (gameTimeRemaining <= 0 && continueCount > 0) {
            // The post-decrement shows 5, 4, 3, 2, 1 and leaves continueCount at 0 after the fifth
            // second, unless candy ends the loop earlier.
            UpdateLabelWithBounce(StartContinueCountLabel, string.Empty + continueCount--);

            yield return Yielders.WaitFor(1f);
        }

        if (gameTimeRemaining > 0) {
            UpdateLabelWithBounce(PanelTitle, "Get Ready!");
            StartContinueCountLabel.text = string.Empty;
            yield return Yielders.WaitFor(0.5f);

            UpdateLabelWithBounce(StartContinueCountLabel, "3");
            yield return Yielders.WaitFor(1f);

            UpdateLabelWithBounce(StartContinueCountLabel, "2");
            yield return Yielders.WaitFor(1f);

            UpdateLabelWithBounce(StartContinueCountLabel, "1");
            yield return Yielders.WaitFor(1f);

            StartContinueCountLabel.text = string.Empty;
            PanelTitle.text = string.Empty;

            BlackoutTweenAlpha.PlayForward();
            yield return Yielders.WaitFor(BlackoutTweenAlpha.duration);

            PauseGame = false;
        } else {
            PanelTitle.text = string.Empty;
            StartContinueCountLabel.text = string.Empty;
            CloseButtonPressed();
        }
    }

    /// <summary>
    /// Raises the multiplier by 0.05, then banks 20 × multiplier seconds, with the cast dropping
    /// any fraction. Example: a first hit lifts 1.0 to 1.05 and banks about 21 seconds. It also
    /// shortens the spawn interval and records the hit count and the peak multiplier as stats.
    /// </summary>
    public void CreatureHit() {
        // grow multiplier
        BonusMultiplier += kSpeedIncreasePerHit;

        // time bonus
        int timeGained = (int)(20f * BonusMultiplier);
        timeBonus += timeGained;

        // update label
        UpdateBonusMultiplierLabels();

        // sfx
        if (UnityEngine.Random.value > 0.5f)
            AudioController.PlayCritSFX();
        else
            AudioController.PlayHitSFX();

        AudioController.PlayDeathSound();

        SpawnGlove(timeGained);

        // faster spawn time
        timeBetweenSpawns -= kReductionInSpawnTimePerHit;
        timeBetweenSpawns = Mathf.Max(timeBetweenSpawns, 0.5f);

        Singleton<DataController>.Instance.CurrentGameState.IncrementPlayerStat(PLAYER_STAT_TYPE.CANDY_GAME_CREATURES_HIT,1);
        Singleton<DataController>.Instance.CurrentGameState.UpdateMaxStatValue(PLAYER_STAT_TYPE.MAX_CANDY_GAME_MULTIPLIER,BonusMultiplier);
    }

    /// <summary>
    /// Places a pooled glove effect under BackgroundFill at the position
    /// SBUtils.ScreenToParentPixels returns, and floats the gained time above it.
    /// </summary>
    void SpawnGlove(float timeGained) {
        BoxingGloveHitController bhc = BoxingGloveHitControllerPrefab.GetPooledInstance<BoxingGloveHitController>(BackgroundFill.transform);
        bhc.transform.localPosition = SBUtils.ScreenToParentPixels(BackgroundFill.transform);
        Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + SBUtils.FormatSecondsAsTimeString(timeGained), "Clock", Color.white, bhc.transform, 0, 80);
    }

    /// <summary>
    /// Ignored once time is out. A miss costs BonusMultiplier raw units, which is one displayed
    /// second at the current rate, and lowers the multiplier by 0.1 but not below 1. Example: at
    /// 1.3x, 1.3 raw units are lost and the multiplier becomes 1.2.
    /// </summary>
    public void CreatureMissed() {
        if (gameTimeRemaining > 0f) {
            float lostTime = 1f * BonusMultiplier;
            gameTimeRemaining -= lostTime;
            gameTimeRemaining = Mathf.Max(0f, gameTimeRemaining);

            BonusMultiplier -= (kSpeedIncreasePerHit * 2f);
            BonusMultiplier = Mathf.Max(BonusMultiplier, 1f);
            UpdateBonusMultiplierLabels();

            FloatingLabelController flc = Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("-" + NumberFormatting.MegaFormat(lostTime)+"s", "Hourglass", Constants.RED_TINT, BackgroundFill.transform, 0, 80);
            // SpawnFloatingLabel can return null, so the position is only set when a label came
            // back.
            if (flc != null) {
                flc.SetPosition(SBUtils.ScreenToParentPixels(BackgroundFill.transform));
            }
            UpdateTimeRemainingLabel();
            TimeRemainingLabelScale.ResetToBeginning();
            TimeRemainingLabelScale.PlayForward();

            AudioController.PlayErrorSFX();

            // Update no longer runs once time is zero, so a miss that empties the clock has to
            // start the continue routine itself.
            if (gameTimeRemaining <= 0) {
                StartCoroutine(_ContinueRoutine());
            }
        }
    }

    /// <summary>
    /// Spends one candy for kTimePerCandy raw time whenever any candy is held, paused or not. This
    /// is what releases the waits in _IntroRoutine and _ContinueRoutine. The floating label shows
    /// the displayed gain, kTimePerCandy / BonusMultiplier.
    /// </summary>
    public void CandyButtonPressed() {
        if (g.ChronoCandy > 0) {

            AudioController.PlayMagicalSFX();

            var s = CandyTweenPosition.GetComponent<UISprite>();
            // The candy sprite's depth is changed for the flight; CandyTweenPositionComplete sets
            // it back to 1000.
            s.depth = 50;
            CandyTweenPosition.ResetToBeginning();
            CandyTweenPosition.PlayForward();

            gameTimeRemaining += kTimePerCandy;

            Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + NumberFormatting.MegaFormat(kTimePerCandy / BonusMultiplier, false)+"s", "Hourglass", Constants.GREEN_TINT, CandyCountLabel.transform, 0, 80);

            UpdateTimeRemainingLabel();

            g.UpdateChronoCandy(-1);

            TimeRemainingLabelScale.ResetToBeginning();
            TimeRemainingLabelScale.PlayForward();

            // Re-enables the colour tween that UpdateTimeRemainingLabel switches off at zero.
            GameTimeRemainingLabel.GetComponent<TweenColor>().enabled = true;

            Singleton<DataController>.Instance.CurrentGameState.IncrementPlayerStat(PLAYER_STAT_TYPE.CANDY_SPENT_ON_GAME, 1);
        } else {
            AudioController.PlayErrorSFX();
        }
    }

    /// <summary>
    /// Tween completion callback: puts the candy sprite back at the tween's start position and at
    /// depth 1000.
    /// </summary>
    public void CandyTweenPositionComplete() {
        var s = CandyTweenPosition.GetComponent<UISprite>();
        s.transform.localPosition = CandyTweenPosition.from;
        s.depth = 1000;
    }

    public void UpdateCandyUI() {
        CandyCountLabel.text = string.Empty + g.ChronoCandy;
    }

    /// <summary>
    /// At zero the colour tween is stopped and the label is forced red. The text shows raw time
    /// divided by BonusMultiplier, so at 1.25x, 25 raw units display as 20 seconds.
    /// </summary>
    public void UpdateTimeRemainingLabel() {
        if (gameTimeRemaining <= 0) {
            GameTimeRemainingLabel.GetComponent<TweenColor>().enabled = false;
            GameTimeRemainingLabel.color = Constants.RED_TINT;
        }

        GameTimeRemainingLabel.text = SBUtils.FormatSecondsAsTimeString(gameTimeRemaining / BonusMultiplier);
    }

    /// <summary>
    /// Both labels stay hidden until the first hit. A miss that drops the multiplier back to 1
    /// keeps them shown, because timeBonus stays positive after any hit.
    /// </summary>
    public void UpdateBonusMultiplierLabels() {
        if (BonusMultiplier > 1f || timeBonus > 0) {
            BonusTimeLabel.gameObject.SetActive(true);
            BonusMultiplierLabel.gameObject.SetActive(true);
            UpdateLabelWithBounce(BonusMultiplierLabel, NumberFormatting.MegaFormat(BonusMultiplier) + "x");
            UpdateLabelWithBounce(BonusTimeLabel, SBUtils.FormatSecondsAsTimeString(timeBonus), 0.2f);
        } else {
            BonusTimeLabel.gameObject.SetActive(false);
            BonusMultiplierLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With time left, a popup asks first and runs CloseForReal only on confirmation; with none,
    /// the panel closes at once.
    /// </summary>
    public override void CloseButtonPressed() {
        if (gameTimeRemaining > 0) {
            Popup p = new Popup("[FF4444]Exit?", "You have game time to use still, are you sure you want to close the game?", CloseForReal, "Yes!");
            Singleton<NotificationController>.Instance.SpawnPopup(p);
        } else {
            CloseForReal();
        }
    }

    /// <summary>
    /// Closes through the base class, then turns any banked timeBonus into a time warp. The
    /// notification is spawned only while the time warp is paused.
    /// </summary>
    void CloseForReal() {
        base.CloseButtonPressed();

        if (timeBonus > 0) {
            if (Singleton<PowersController>.Instance.TimeWarpPaused) {
                Notification n = new Notification("+" + SBUtils.FormatSecondsAsTimeString(timeBonus) + " Time Warp!", "Clock", SFX_TYPE.NONE, false);
                Singleton<NotificationController>.Instance.SpawnNotification(n);
            }
            Singleton<PowersController>.Instance.TimeWarpTriggered(timeBonus);
        }
    }
}
