/*
 * Pooled hit effect that restarts its grow and fade tweens on every reset and goes back to the
 * pool through TweenAlphaCompleted.
 */
using UnityEngine;

public class HammerHitController : PooledObject {

  public TweenScale TweenScale;
  public TweenAlpha TweenAlpha;
  public UISprite HammerSprite;

  protected override void ResetState() {
    base.ResetState();

    HammerSprite.transform.localScale = Vector3.one;
    HammerSprite.alpha = 1;
    // The integer overload excludes its top value, so the spin is a whole degree from 0 to 359.
    HammerSprite.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(0, 360)));

    TweenScale.ResetToBeginning();
    TweenScale.PlayForward();

    TweenAlpha.ResetToBeginning();
    TweenAlpha.PlayForward();
  }

  public void TweenAlphaCompleted() {
    ReturnToPool();
  }
}
