/*
 * Pooled candy pickup that appears near the centre, then fades in and glides to a random point
 * inside the screen. A press grants one chrono candy and fades the pickup out; left alone, it
 * fades out by itself after 10 seconds. It returns to the pool when the fade reaches 0.
 */
using System;
using UnityEngine;

public class CandySpawnController : PooledObject
{
    public UIButton CandyButton;
    public TweenAlpha TweenAlpha;
    public TweenPosition TweenPosition;

    protected override void ResetState()
    {
        base.ResetState();

        // Stays disabled until EnableMe runs at 0.25 s, which matches the fade-in duration.
        this.CandyButton.isEnabled = false;
        this.TweenAlpha.duration = 0.25f;

        AudioController.PlaySlurpySFX();

        base.gameObject.transform.localPosition = new Vector3(UnityEngine.Random.Range(-100, 100), UnityEngine.Random.Range(-100, 100), 0f);
        UIRoot uiRoot = Singleton<GlobalUIController>.Instance.UIRoot.GetComponent<UIRoot>();
        // The ints make Random.Range exclude its maximum, with a 150 margin on the sides and 250
        // top and bottom; at manualWidth 1280, x runs from -490 to 489.
        float x = UnityEngine.Random.Range(-(uiRoot.manualWidth / 2 - 150), (uiRoot.manualWidth / 2 - 150));
        float y = UnityEngine.Random.Range(-(uiRoot.manualHeight / 2 - 250), ((uiRoot.manualHeight / 2 - 250)));
        this.TweenPosition.from = base.gameObject.transform.localPosition;
        this.TweenPosition.to = new Vector3(x, y, 0f);
        this.TweenAlpha.PlayForward();
        this.TweenPosition.PlayForward();
        base.Invoke("EnableMe", 0.25f);
        base.Invoke("AutoRemoveMe", 10f);
    }

    void EnableMe()
    {
        this.CandyButton.isEnabled = true;
    }

    void AutoRemoveMe()
    {
        // Skips the fade when a press has already disabled the button and started the fade-out.
        if (this.CandyButton.isEnabled)
        {
            this.CandyButton.isEnabled = false;
            this.TweenAlpha.PlayReverse();
        }
    }

    public void CandyButtonPressed()
    {
        this.CandyButton.isEnabled = false;
        AudioController.PlayMagicalSFX();
        this.TweenAlpha.PlayReverse();
        Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+1", "candy", Constants.PURPLE_TINT, this.CandyButton.transform, 0, 120, true);
        Singleton<DataController>.Instance.CurrentGameState.UpdateChronoCandy(1, true, true);
    }

    public void TweenAlphaCompleted()
    {
        if (this.TweenAlpha.value == 0f)
        {
            base.ReturnToPool();
        }
    }
}
