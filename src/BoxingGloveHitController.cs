/*
 * Pooled hit effect: each reuse restores full scale and opacity, turns the glove to a random whole
 * degree from 0 to 359, and restarts the scale and fade tweens. The fade's completion callback
 * returns it to the pool.
 */
using UnityEngine;
using System;

public class BoxingGloveHitController : PooledObject {

	public TweenScale TweenScale;
	public TweenAlpha TweenAlpha;

	public UISprite BoxingGloveSprite;

	protected override void ResetState() {
		base.ResetState();

		BoxingGloveSprite.transform.localScale = Vector3.one; 
		BoxingGloveSprite.alpha = 1f;
		BoxingGloveSprite.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(0, 360)));

		TweenScale.ResetToBeginning();
		TweenScale.PlayForward();
		TweenAlpha.ResetToBeginning();
		TweenAlpha.PlayForward();
	}

	public void TweenAlphaCompleted() {
		ReturnToPool();
	}
}
