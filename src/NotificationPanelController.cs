/*
 * Shows one queued notification as a timed toast. It optionally shows an icon, plays the matching
 * sound, fades in with a scale pop on the label, holds for 2 s, fades out over 0.5 s, then hides
 * itself and tells NotificationController that it has finished.
 */
using UnityEngine;
using System.Collections;

public class NotificationPanelController : MonoBehaviour
{
	public TweenAlpha NotificationTweenAlpha;
	public UILabel NotificationLabel;
	public TweenScale LabelTweenScale;
	public UISprite NotificationSprite;

	private Notification notification;

	public void ShowWithNotification(Notification n)
	{
		gameObject.SetActive(true);
		notification = n;

		// A null SpriteName means a notification with text only.
		if (n.SpriteName == null)
		{
			NotificationSprite.gameObject.SetActive(false);
		}
		else
		{
			NotificationSprite.gameObject.SetActive(true);
			NotificationSprite.spriteName = n.SpriteName;
		}

		StartCoroutine(_DisplayNotification());
	}

	private IEnumerator _DisplayNotification()
	{
		switch (notification.SFXType)
		{
			case SFX_TYPE.ACHIEVEMENT:
				AudioController.PlayAchievementSFX();
				break;
			case SFX_TYPE.SLURPY:
				AudioController.PlaySlurpySFX();
				break;
			case SFX_TYPE.MAGICAL:
				AudioController.PlayMagicalSFX();
				break;
			default:
				break;
		}

		NotificationLabel.text = notification.Message;
		// Resets only the x position, so a label moved by an earlier run starts centred again.
		NotificationLabel.transform.localPosition = new Vector3(0, NotificationLabel.transform.localPosition.y, NotificationLabel.transform.localPosition.z);
		
		NotificationTweenAlpha.PlayForward();
		LabelTweenScale.ResetToBeginning();
		LabelTweenScale.PlayForward();
		
		// Waits one frame so the sprite's anchors are recomputed after the new text and tweens
		// have been applied.
		yield return null;

		NotificationSprite.ResetAndUpdateAnchors();

		yield return Yielders.WaitFor(2f);
		
		NotificationTweenAlpha.PlayReverse();

		yield return Yielders.WaitFor(0.5f);
		
		gameObject.SetActive(false);
		
		Singleton<NotificationController>.Instance.NotificationCompleted();
	}
}
