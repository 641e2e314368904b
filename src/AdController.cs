using UnityEngine;

/// <summary>
/// Incentivised video ads. The ad service reports whether an ad can be shown and what became of
/// the one started; a watched ad gives a gift to tap. The ad button shows while an ad is
/// available, once the first Slurpy dialog is done, to players without the skip-ads offer, and at
/// most once every AD_INTERVAL seconds.
/// </summary>
public class AdController : Singleton<AdController>
{
	const float AD_INTERVAL = 600f;
	// The store id of the skip-ads special offer ends so.
	const string SKIP_ADS_IAP_END = ".godlygifts";

	private bool incentivizedAdAvailable = false;

	public bool IncentivizedAdAvailable {
		get {
			return incentivizedAdAvailable;
		}
		set {
			incentivizedAdAvailable = value;
			UpdateAdButtonStatus();
		}
	}

	void Update()
	{
		if (g == null)
			return;

		// The time since the last ad counts up here; PlayVideoAd sets it back to zero.
		bool wasWaiting = g.SecondsSinceAdShown < AD_INTERVAL;
		g.SecondsSinceAdShown += Time.deltaTime;
		if (wasWaiting && g.SecondsSinceAdShown >= AD_INTERVAL)
			UpdateAdButtonStatus();
	}

	public void UpdateAdButtonStatus()
	{
		if (g == null)
			return;

		bool show = incentivizedAdAvailable
			&& g.SecondsSinceAdShown >= AD_INTERVAL
			&& g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FIRST_SLURPY_EARNED)
			&& g.PurchaseItems.Find(i => i.IAPID.EndsWith(SKIP_ADS_IAP_END)) == null;
		Singleton<GlobalUIController>.Instance.VideoAdButton.SetActive(show);
	}

	public void VideoAdButtonPressed()
	{
		AudioController.PlaySelectSFX();
		Singleton<GlobalUIController>.Instance.VideoAdButton.SetActive(false);
		Singleton<KongregateAPIController>.Instance.PlayVideoAd();
	}

	public void VideoAdOpened()
	{
		// The game stays quiet while the ad plays.
		Singleton<AudioController>.Instance.Mute(true);
	}

	public void VideoAdCompleted()
	{
		Singleton<AudioController>.Instance.Mute(false);

		GiftSpawnController gift = Singleton<GlobalUIController>.Instance.GiftSpawnControllerPrefab.GetPooledInstance<GiftSpawnController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
		gift.InitWithAdReward();
		AnalyticsHelper.LogEvent("VIDEO_AD_COMPLETED");

		UpdateAdButtonStatus();
	}

	public void VideoAdAbandoned()
	{
		Singleton<AudioController>.Instance.Mute(false);
		UpdateAdButtonStatus();
	}
}
