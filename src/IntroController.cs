/*
 * Runs the splash screen shown before play. After a game state loads, it shows a tip, optionally
 * plays the welcome dialog, then waits for a server time sync before offering Play, or Retry and
 * Play Anyway on failure. Control flows from GameLoaded to _IntroSequence, then ShowFadeInStuff,
 * then _GetInternetTime, and a button press leads to _AnimateAway. _AnimateAway unpauses the game,
 * processes offline time, unsubscribes from data events and destroys the object. A game state
 * change calls Init, which stops these coroutines and puts the screen back to its paused starting
 * look.
 */
using UnityEngine;
using I2;
using System.Collections;
using System;

public class IntroController : MonoBehaviour {
    #region Fields

    public UILabel VersionLabel;
    public UILabel ServerSyncLabel;
    public UILabel TipLabel;
    public UILabel PlayOrRetryButtonLabel;
    public TweenAlpha IntroAlphaTween;
    public TweenAlpha FadeInStuffTweenAlpha;
    public TweenAlpha SyncLabelTweenAlpha;
    public TweenAlpha LogoTweenAlpha;
    public TweenScale LogoTweenScale;
    public UIButton PlayOrRetryButton;
    public UIButton PlayAnywayButton;
    public UISprite FrontBlackout;
    public UISprite Logo;

    #endregion Fields

    #region Unity

    void Awake() {
        // Subscribes to load and change events. _AnimateAway removes both handlers before
        // destroying this object.
        DataController.Instance.OnGameStateLoaded.Add(GameLoaded);
        DataController.Instance.OnGameStateChanged.Add(OnGameStateChanged);

        VersionLabel.text = "v" + DataController.Instance.Version;
    }

    #endregion Unity

    #region Public

    public void PlayOrRetryButtonPressed() {
        // A server time of DateTime.MinValue means no sync has succeeded, so the button retries
        // the sync instead of starting play.
        if (GameController.Instance.CurrentServerTime() == DateTime.MinValue) {
            StartCoroutine(_GetInternetTime());
        } else {
            StartCoroutine(_AnimateAway());
        }
    }

    public void PlayAnywayButtonPressed() {
        StartCoroutine(_AnimateAway());
    }

    #endregion Public

    #region Private

    private void OnGameStateChanged(GameState gs) {
        Init();
    }

    private void Init() {
        // Stops any running intro, sync or fade coroutine so a state change restarts from a clean
        // screen.
        this.StopAllCoroutines();

        // Marks the splash screen as active and pauses progress until _AnimateAway clears both
        // flags.
        GameController.Instance.OnSplashScreen = true;
        GameController.Instance.PauseProgress = true;
        PlayOrRetryButton.gameObject.SetActive(false);
        PlayAnywayButton.gameObject.SetActive(false);

        // The fade target's alpha is forced to 0 and its tween rewound, so the content can fade in
        // again.
        FadeInStuffTweenAlpha.transform.GetComponent<UIWidget>().alpha = 0f;
        FadeInStuffTweenAlpha.ResetToBeginning();

        ServerSyncLabel.gameObject.SetActive(false);
        FrontBlackout.gameObject.SetActive(true);

        SyncLabelTweenAlpha.ResetToBeginning();
        ServerSyncLabel.alpha = 1f;

        TipLabel.text = String.Empty;
    }

    /// <summary>
    /// Both buttons are disabled first so a second press cannot start another exit.
    /// </summary>
    private IEnumerator _AnimateAway() {
        PlayOrRetryButton.isEnabled = false;
        PlayAnywayButton.isEnabled = false;
        IntroAlphaTween.PlayForward();
        GameController.Instance.OnSplashScreen = false;
        GameController.Instance.PauseProgress = false;
        // Offline time is processed after progress is unpaused, while the fade plays.
        GameController.Instance.ProcessOfflineTime();

        // Waits for the intro fade to finish before offering BREEDING_INTRO, unless that dialog is
        // already finished.
        yield return Yielders.WaitFor(IntroAlphaTween.duration);
        if (!DataController.Instance.CurrentGameState.DialogsFinished.Contains((int)DIALOG_SEQUENCE.BREEDING_INTRO)) {
            TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.BREEDING_INTRO);
        }

        DataController.Instance.OnGameStateLoaded.Remove(GameLoaded);
        DataController.Instance.OnGameStateChanged.Remove(OnGameStateChanged);

        // Handlers were removed just above, so the data events do not call into the destroyed
        // object.
        Destroy(this.gameObject);
    }

    private void GameLoaded() {
        this.StartCoroutine(_IntroSequence());

        TipData tipData = NextTipData();
        string tipText = "[00FF00]Tip[-]: " + tipData.Tip;
        tipText += "\nGame still in development, all feedback appreciated! community.example/feedback";
        TipLabel.text = tipText;
    }

    /// <summary>
    /// Starts at the saved index, clamped to the last tip, and keeps only tips flagged Mobile.
    /// Every pass advances the index with wrap-around and saves it. For example, with 5 tips and a
    /// saved index of 4, a non-mobile tip 4 stores 0, and the next pass tries tip 0.
    /// </summary>
    private TipData NextTipData() {
        TipData returnTip = null;

        while (returnTip == null) {
            int lastIndex = DataController.Instance.CurrentGameState.GetIntPlayerPref("USER_PREF_TIP_INDEX", 0);
            lastIndex = Mathf.Min(lastIndex, DataController.Instance.GameData.Tips.Count - 1);

            returnTip = DataController.Instance.GameData.Tips[lastIndex];
            if (!returnTip.Mobile) returnTip = null;

            ++lastIndex;

            if (lastIndex >= DataController.Instance.GameData.Tips.Count) {
                lastIndex = 0;
            }

            DataController.Instance.CurrentGameState.SetIntPlayerPref("USER_PREF_TIP_INDEX", lastIndex);
        }

        return returnTip;
    }

    /// <summary>
    /// Waits one frame first. If WELCOME is not finished, it fades the logo out, drops the blackout
    /// and shows the welcome dialog, whose callback is ShowFadeInStuff. Otherwise ShowFadeInStuff
    /// runs at once.
    /// </summary>
    private IEnumerator _IntroSequence() {
        GameState g = DataController.Instance.CurrentGameState;
        yield return Yielders.EndOfFrame;
        if (!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.WELCOME)) {
            yield return Yielders.WaitFor(0.25f);
            LogoTweenAlpha.from = Logo.alpha;
            LogoTweenAlpha.to = 0f;
            LogoTweenAlpha.PlayForward();
            yield return Yielders.WaitFor(LogoTweenAlpha.duration);
            FrontBlackout.gameObject.SetActive(false);
            TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.WELCOME, 1f, ShowFadeInStuff);
        } else {
            ShowFadeInStuff();
        }
    }

    /// <summary>
    /// Stops GameController's coroutines before starting a new sync. It then polls each frame until
    /// the offline time check reports complete.
    /// </summary>
    private IEnumerator _GetInternetTime() {
        GameController.Instance.StopAllCoroutines();
        GameController.Instance.ServerTimeSync();
        PlayOrRetryButton.gameObject.SetActive(false);
        PlayAnywayButton.gameObject.SetActive(false);
        ServerSyncLabel.gameObject.SetActive(true);
        ServerSyncLabel.text = "Syncing with server ...";

        while (!GameController.Instance.OfflineTimeCheckComplete) {
            yield return null;
        }

        LogoTweenScale.gameObject.SetActive(true);
        LogoTweenScale.PlayForward();
        // The logo fades back to full alpha only when it is not already at 1.
        if (Logo.alpha != 1f) {
            LogoTweenAlpha.from = Logo.alpha;
            LogoTweenAlpha.to = 1f;
            LogoTweenAlpha.PlayForward();
        }

        // The message differs by whether LEADERING_INTRO has been finished. Retry and Play Anyway are
        // both offered.
        if (GameController.Instance.CurrentServerTime() == DateTime.MinValue) {
            if (DataController.Instance.CurrentGameState.DialogsFinished.Contains((int)DIALOG_SEQUENCE.LEADERING_INTRO)) {
                ServerSyncLabel.text = "Sync failed, offline progress couldn't be calculated :(\nPlease check your internet connection before retrying!";
            } else {
                ServerSyncLabel.text = "Couldn't get internet time (needed for tracking offline progress)\nPlease check your internet connection before retrying!";
            }
            PlayOrRetryButtonLabel.text = "Retry";
            PlayAnywayButton.gameObject.SetActive(true);
        } else {
            ServerSyncLabel.text = "Sync Complete!";
            PlayOrRetryButtonLabel.text = "Play !";
        }
        PlayOrRetryButton.gameObject.SetActive(true);

        // After one second, the sync label fades out, but only if the sync succeeded. Failure
        // messages stay visible.
        yield return Yielders.WaitFor(1f);
        if (GameController.Instance.CurrentServerTime() != DateTime.MinValue) {
            SyncLabelTweenAlpha.PlayForward();
        }
    }

    /// <summary>
    /// The content fades in unless it is already at full value, and the logo always tweens to full
    /// alpha. The sync starts last.
    /// </summary>
    private void ShowFadeInStuff() {
        if (FadeInStuffTweenAlpha.value != 1f) {
            FadeInStuffTweenAlpha.PlayForward();
        }

        LogoTweenAlpha.from = Logo.alpha;
        LogoTweenAlpha.to = 1f;
        LogoTweenAlpha.PlayForward();

        this.StartCoroutine(_GetInternetTime());
    }

    #endregion Private
}
