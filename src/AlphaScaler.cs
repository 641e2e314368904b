/*
 * Fades a widget in and out by playing its TweenAlpha forward or in reverse, with the widget's
 * starting alpha as the tween's start.
 */
using UnityEngine;
using System.Linq;

public class AlphaScaler : MonoBehaviour
{
	private TweenAlpha tweenAlpha;

	private float startAlpha;

	private bool showing = false;

	void Start () {
		tweenAlpha = GetComponent<TweenAlpha>();
		startAlpha = GetComponent<UIWidget>().alpha;
		tweenAlpha.from = startAlpha;
	}

	public void FadeIn() {
		// The showing flag makes repeated calls in the same direction do nothing.
		if(showing) return;
		showing = true;
		tweenAlpha.PlayForward();
	}

	public void FadeOut() {
		if(!showing) return;
		showing = false;
		tweenAlpha.PlayReverse();
	}

}
