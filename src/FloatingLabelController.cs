/*
 * Pooled floating label: InitWithInfo places it near a parent with text, icon and colour, then
 * raises it while fading, and returns it to the pool at alpha 0. The panel depth is either passed
 * in or set one above the nearest panel on or above the parent.
 */
using UnityEngine;

public class FloatingLabelController : PooledObject
{
		public UISprite Sprite;

		public UILabel Label;

		public UIPanel Panel;

		public TweenPosition TweenPosition;

		public TweenAlpha TweenAlpha;

		public void InitWithInfo (string text, string spriteName, Color labelColor, Transform parent, int depth, int fontSize)
		{
				Label.fontSize = fontSize;
				if (depth != 0) {
						Panel.depth = depth;
				} else {
						UIPanel p = parent.GetComponent<UIPanel> ();
						if (p == null) {
								p = parent.GetComponentInParent<UIPanel> ();
						}
						if (p != null) {
								Panel.depth = p.depth + 1;
						}
				}

				Label.text = text;
				Sprite.spriteName = spriteName;
				Label.color = labelColor;
				transform.localScale = parent.localScale;
				// The jitter is in world units: x within 0.05 either side, y from 0.08 below to
				// 0.05 above the parent.
				transform.position = new Vector3 (Random.Range (parent.position.x - .05f, parent.position.x + .05f), Random.Range (parent.position.y - .08f, parent.position.y + .05f), 0);

				SetTweenPosition ();

				TweenAlpha.ResetToBeginning ();
				TweenAlpha.PlayForward ();
		}

		void SetTweenPosition ()
		{
				TweenPosition.from = transform.localPosition;
				UIRoot root = Singleton<GlobalUIController>.Instance.UIRoot.GetComponent<UIRoot> ();

				// Rises 200 but stops 50 below the top edge; at manualHeight 720, a label at y 300
				// ends at 310, not 500.
				TweenPosition.to = new Vector3 (transform.localPosition.x, Mathf.Min (transform.localPosition.y + 200, (root.manualHeight / 2) - 50), transform.localPosition.z);
				TweenPosition.ResetToBeginning ();
				TweenPosition.PlayForward ();
		}

		public void TweenAlphaCompleted ()
		{
				if (TweenAlpha.value == 0) {
						ReturnToPool ();
				}
		}

		public void SetPosition (Vector2 pos)
		{
				transform.localPosition = pos;
				SetTweenPosition ();
		}
}
