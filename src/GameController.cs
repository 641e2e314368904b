using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

// Handles the core game loop, time sync and offline progression after launching the game, or returning to it after a time away
// While the game loop as a more global effect across multiple scenes, most per-frame updates are called in their own class, not here.
public class GameController : Singleton<GameController>
{
	public bool PauseProgress;
	public bool ApplicationHasFocus = true;
	public bool OnSplashScreen = true;
	public bool OfflineTimeCheckComplete = false;

	private WWW timeRequest;
	private DateTime KnownServerTime;
	private float secondsSinceGettingKnownTime = 0;
	private float secondsSinceSyncAttempt = 0f;
	private int secondsOffline = 0;
	private float secondsSinceCheckingSpawns = 0;
	private float spawnCheckFrequency = 10 * 60f; // seconds between checks for selecting a new random voucher spawn
	private float secondsSinceAutoPopulationBuy = 0f;

	protected GameController()
	{
		
	}

	/// <summary>
	/// Losing focus mid-drag could leave a card stuck pressed, so the drag is cancelled and the
	/// card released.
	/// </summary>
	void OnApplicationFocus (bool focusStatus)
	{
		ApplicationHasFocus = focusStatus;

		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;

		if(Singleton<GlobalUIController>.Instance.CurrentHoveredCreatureCardController != null)
		{
			Singleton<GlobalUIController>.Instance.CurrentHoveredCreatureCardController = null;
		}
		if(Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController != null)
		{
			Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController.BackgroundSprite.GetComponent<PrinerexUIDragDropItem>().CancelDragDrop();
			Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController.OnRelease();
		}
	}

	protected override void Awake () 
	{
		base.Awake();

		// cookie number suffixes
		NumberFormatting.Init();

		// make the game look smoother
		Application.targetFrameRate = 60;


		// used for periodically processing and saving game state
		Singleton<DataController>.Instance.OnGameStateLoaded.Add(GameLoaded);
		// used for applying Time Warp offline progress missed
		Singleton<PowersController>.Instance.OnTimeWarpTimeConsume.Add(ProcessTime);
		// flag for whether we've checked for offline time or not
		OfflineTimeCheckComplete = false;

		// activate google play
		GooglePlayGames.PlayGamesPlatform.Activate();
		CheckSocialLogin();
	}

	private void CheckSocialLogin()
	{
		if (!Social.localUser.authenticated)
		{
			Social.localUser.Authenticate((success) => {

			if (success)
			{
				Debug.Log("user authenticated: "+Social.localUser.userName+" "+Social.localUser.id);
				Singleton<AchievementsController>.Instance.SyncAchievements();
				Singleton<PlayFabController>.Instance.LoginAndSyncToPlayFab(false);
			}
			else
			{
				Debug.Log("user unknown");
			}

			});
		}
	}

	void Start () 
	{
		 
		Singleton<DataController>.Instance.LoadGame();

		// The seed is taken from local clock ticks cut down to an int.
		UnityEngine.Random.InitState((int)DateTime.Now.Ticks);

		AnalyticsHelper.LogEvent("LIFECYCLE", new Dictionary<string, object>{{"event", "started"}});
	}

	void Update () 
	{
		if(g != null)
		{
			// Real time is used so frame-rate scaling doesn't change stat and energy progress.
			ProcessTime(RealTime.deltaTime, true,true);

			// tracking if and how recently since last time we checked with server
			secondsSinceSyncAttempt += RealTime.deltaTime;
			secondsSinceAutoPopulationBuy += RealTime.deltaTime;

			// every 1 seconds
			if(secondsSinceAutoPopulationBuy > 1)
			{
				TryToAutoBuyPopulation();
				secondsSinceAutoPopulationBuy = 0;
			}

			// if we have a server time, continue to keep track of time elapsed in real time
			if(KnownServerTime != DateTime.MinValue)
			{
				secondsSinceGettingKnownTime += RealTime.deltaTime;
			}
			// Periodic resync starts only after the offline check, so it never races the request
			// that has the callbacks.
			if(OfflineTimeCheckComplete)
			{
				// if we have server time and it has been longer than 5 minutes
				if(KnownServerTime != DateTime.MinValue)
				{
					if(secondsSinceSyncAttempt > 5 * 60)
					{
						// allowTimestampBlanking is false, so a failed resync keeps the last known
						// time instead of clearing it.
						StartCoroutine(_GetServerTime(null, null, 0, false));
					}				
				}
				else
				{
					if(secondsSinceSyncAttempt > 60)
					{
						StartCoroutine(_GetServerTime(null, null, 0, true));
					}
				}
			}
		}
	}

		
	/// <summary>
	/// On resume, this waits for the game state to load, then checks offline time. The first
	/// unpause on the splash screen skips that check. On pause, it saves the server-based time as
	/// the reference for the next resume.
	/// </summary>
	IEnumerator OnApplicationPause(bool paused) {
		if (!paused) 
		{
			AnalyticsHelper.LogEvent("LIFECYCLE", new Dictionary<string, object>{{"event", "unpaused"}});
			
			// wait till game is loaded
			while(g == null)
			{
				yield return null;
			}

			// the first time we unpause (start playing) don't do anything here
			if(!OnSplashScreen)
			{
				Debug.Log("unpaused");
				StartCoroutine(_CheckOfflineTimeOnUnpause());
			}

			CheckSocialLogin();

		} 
		else 
		{
			AnalyticsHelper.LogEvent("LIFECYCLE", new Dictionary<string, object>{{"event", "paused"}});
			
			if(g != null) 
			{
				// If no server time is known this stores DateTime.MinValue, which makes
				// GotServerTime skip the offline calculation on the next resume.
				g.LastKnownServerTime = CurrentServerTime();
				Debug.Log("pause time: "+g.LastKnownServerTime);
			}
		}
		yield return null;
	}
	/// <summary>
	/// The frame yield comes first so the unpause handler finishes before syncing.
	/// ProcessOfflineTime waits until success or final failure sets the completion flag.
	/// </summary>
	IEnumerator _CheckOfflineTimeOnUnpause()
	{
		yield return null;

		ServerTimeSync();

		while(!OfflineTimeCheckComplete)
		{
			yield return null;
		}

		ProcessOfflineTime();
	}

	/// <summary>
	/// Also applies Time Warp time in bulk through OnTimeWarpTimeConsume, so deltaTime can be
	/// large. PauseProgress freezes stats, spawns and energy alike.
	/// </summary>
	public void ProcessTime (float deltaTime, bool screenUIUpdates, bool globalUIUpdates)
	{
		if(PauseProgress)
		{
			return;
		}

		// INCREMENT TIME ELAPSED STATS
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.GAME_TIME_ELAPSED, deltaTime);
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.GAME_TIME_ELAPSED_THIS_EVO, deltaTime);
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.GAME_TIME_ELAPSED_THIS_WORLD, deltaTime);	


		if(g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FIRST_SLURPY_EARNED))
		{
			// INCREMENT COUNTERS AND CHECK FOR RANDOM SPAWNS
			secondsSinceCheckingSpawns += deltaTime;
			g.SecondsSinceRandomSlurpySpawn += deltaTime;
			g.SecondsSinceDailyReward += deltaTime;

			if(secondsSinceCheckingSpawns > spawnCheckFrequency)
			{
				secondsSinceCheckingSpawns = 0;
				CheckSlurpySpawn();
			}
		}

		// UPDATE ENERGY BASED ON COOLDOWN AND USE
		g.UpdateEnergy(deltaTime / 2f * g.ResearchEnergyRegenRateMultiplier * Singleton<PowersController>.Instance.WallBouncerBenefitMultiplier, globalUIUpdates, false);
	}

	public void QuitGame()
	{
		// make sure game state is saved
		Singleton<DataController>.Instance.SaveGame();

		Singleton<NotificationController>.Instance.SpawnPopup(new Popup("[FF4444]Quit?", "Are you sure you want to exit the game?", ConfirmQuit, "Exit"));
	}

	void ConfirmQuit()
	{
		AnalyticsHelper.LogEvent("LIFECYCLE", new Dictionary<string, object>{{"event", "quit"}});
		Application.Quit();
	}
	// DERP BUCKS AND PAY VOUCHERS

	void CheckSlurpySpawn()
	{
		// more ikely the more time since the last one
		if(g.SecondsSinceRandomSlurpySpawn >= (6 * 60) * 50)
		{
			// looking for a higher value - if not yet active
			if(FindObjectOfType<CandyGamePanelController>() == null)
			{
				// not currently a giveaway - are we lucky to have one today?
				int random = UnityEngine.Random.Range((int)g.SecondsSinceRandomSlurpySpawn, 25 * 60 * 60);
				if(random > 20 * 60 * 60)
				{
					SpawnFreeSlurpyPickup();
				}
			}
		}
	}		

	/// <summary>
	/// At most one pickup exists at a time.
	/// </summary>
	void SpawnFreeSlurpyPickup()
	{
		SlurpySpawnController controller = FindObjectOfType<SlurpySpawnController>();

		if(controller != null)
		{
			return;
		}

		Singleton<GlobalUIController>.Instance.SlurpySpawnControllerPrefab.GetPooledInstance<SlurpySpawnController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
	}


	public void GameLoaded()
	{
		Singleton<NotificationController>.Instance.ShowUpdateNotes(false);
	}


	private void TryToAutoBuyPopulation()
	{
		ArtifactItem signetOfControl = g.ArtifactItems.Find(i => i.ArtifactType == ARTIFACT_TYPE.SIGNET_OF_CONTROL);
		if(signetOfControl == null)
		{
			Debug.LogWarning("ai signet missing!");
			return;
		}

		// must own and activate the Signet of Control for this to work
		if(signetOfControl.ArtifactState != ARTIFACT_STATE.ACTIVATED)
		{
			return;
		}

		// UNASSIGNED

		AutoBuyPopulationUpgrades(CREATURE_ROLE.UNASSIGNED, BreedingScreenController.Instance.PopulationSizeChanged);

		// COOKIES

		AutoBuyPopulationUpgrades(CREATURE_ROLE.COOKIE_PRODUCTION, ProductionScreenController.Instance.SetPopulationAssignments);

		// SOLDIERS

		AutoBuyPopulationUpgrades(CREATURE_ROLE.SOLDIER, WarfareScreenController.Instance.SetPopulationAssignments);

		// RESEARCHERS

		AutoBuyPopulationUpgrades(CREATURE_ROLE.RESEARCH, ResearchScreenController.Instance.SetPopulationAssignments);
	}

	/// <summary>
	/// Buys upgrades repeatedly while the cookies strictly exceed the current cost, re-reading the
	/// cost after each purchase. Returns the count bought. The panel refresh, notification and
	/// callback happen only when at least one was bought.
	/// </summary>
	private int AutoBuyPopulationUpgrades(CREATURE_ROLE role, Action callback)
	{
		int upgradesBought = 0;

		while(true)
		{
			double cost = SBUtils.CookieUpgradeCost(role, 0);

			if(cost < g.Cookies)
			{
				SBUtils.UpgradePopulationLimit(role, 1);
				g.UpdateCookies(-cost);
				upgradesBought++;
			}
			else
			{
				break;
			}
		}

		if(upgradesBought > 0)
		{
			// update if relevant upgrade panel is open
			UpgradePanelController upgradePanel = FindObjectOfType<UpgradePanelController>();
			if(upgradePanel != null && upgradePanel.UpgradeContext == role)
			{
				upgradePanel.UpdateUI();
			}

			// notification
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification(""+upgradesBought+" "+SBUtils.NameForCreatureRole(role)+" Population "+(upgradesBought <= 1 ? "Upgrade" : "Upgrades")+" Bought!", "gold plus", SFX_TYPE.NONE));

			if(callback != null)
			{
				callback();
			}
		}

		return upgradesBought;
	}

	// TIME SINCE LAST PLAYED AND TIME WARP PER OFFLINE TIME

	public void ServerTimeSync ()
	{
		// secondsOffline can be set to trigger Time Warp after Derpopedia unlock on load
		secondsOffline = 0;

		// we're trying to get the real time, so unknown until we finish processing the request
		OfflineTimeCheckComplete = false;

		// if we're running in the editor quickly and want to test time warp offline behaviors, we can speed that up here
		if(Singleton<DataController>.Instance.debugMode && Singleton<DataController>.Instance.debugOfflineTime > 0) 
		{
			Debug.LogWarning("using debug offline time");
			secondsOffline = Singleton<DataController>.Instance.debugOfflineTime;
			// this removes replenished time from Time Warp
			if(Singleton<DataController>.Instance.debugMode && Singleton<DataController>.Instance.debugZeroOutTimeWarp) 
			{
				Singleton<PowersController>.Instance.PowerEnded(POWER_TYPE.TIME_WARP, false);
			}

			OfflineTimeCheckComplete = true;

			if(Singleton<DataController>.Instance.debugSkipIntro)
			{
				Singleton<GameController>.Instance.OnSplashScreen = false;
			}
		}
		else
		{
			Debug.Log("trying to get server time");
			// 2 retries, can blank out timestamp of game state if no retries left
			StartCoroutine(_GetServerTime(GotServerTime, FailedToGetServerTime, 2, true));		
		}
	}		

	void GotServerTime ()
	{
		if(g.LastKnownServerTime != DateTime.MinValue)
		{
			Debug.Log("known game save time: "+g.LastKnownServerTime);

			// offline is difference between the server time now and the server time recorded when we saved game state, which we'll process below
			secondsOffline = (int)(CurrentServerTime() - g.LastKnownServerTime).TotalSeconds;

			// if it's been over a year, assume the last known time stamp is invalid
			if(secondsOffline > (60 * 60 * 24 * 365))
			{
				secondsOffline = 0;
			}
		}

		// we have processed our last known time and compared it to current known time, we can stop trying
		OfflineTimeCheckComplete = true;
	}

	void FailedToGetServerTime ()
	{
		Debug.Log("failed to get server time, can't calculate offline progress");
		OfflineTimeCheckComplete = true;
	}

	/// <summary>
	/// Turns stored offline seconds into Time Warp time. It must run after OfflineTimeCheckComplete
	/// is set, or secondsOffline is still 0 or stale.
	/// </summary>
	public void ProcessOfflineTime ()
	{
		// only process once derpedia has been seen
		if(!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO))
		{
			return;
		}

		Debug.Log("Offline for "+SBUtils.FormatSecondsAsTimeString(secondsOffline) + ".");

		// PROCESS TIME WARP - AI ACHIEVEMENT

		if(secondsOffline >= 120)
		{
			Singleton<PowersController>.Instance.TimeWarpPaused = true;

			int numArtifactsForMax = (g.ArtifactItems.Find(i=> i.ArtifactType == ARTIFACT_TYPE.SANDS_OF_TIME).ArtifactState == ARTIFACT_STATE.ACTIVATED ? 2 : 1);

			// The cap is (7200 + FortuaUnlockLevel*3600 + 3600) * numArtifactsForMax. At level 2
			// with Sands of Time active that is (7200 + 7200 + 3600) * 2 = 36000 seconds, which is
			// 10 hours.
			secondsOffline = Mathf.Min(secondsOffline, (7200 + (int)g.FortuaUnlockLevel * 3600 + 3600) * numArtifactsForMax);

			// find Time Warp
			ActivePowerItem timeWarp = g.ActivePowers.Find(i => i.PowerType == POWER_TYPE.TIME_WARP);
			if(timeWarp == null)
			{
				Debug.Log("Creating Time Warp of "+SBUtils.FormatSecondsAsTimeString(secondsOffline) + ".");
				Singleton<PowersController>.Instance.TimeWarpTriggered(secondsOffline);
			}
			else
			{
				Debug.Log("Adding "+SBUtils.FormatSecondsAsTimeString(secondsOffline) + " to existing Time Warp of " + SBUtils.FormatSecondsAsTimeString(timeWarp.ActiveTimeRemaining) + ".");
				// add to existing Time Warp time
				timeWarp.ActiveTimeRemaining += secondsOffline;
				// Topping up an existing Time Warp never pushes it past 7 days (604800 s).
				timeWarp.ActiveTimeRemaining = Mathf.Min(timeWarp.ActiveTimeRemaining, (7 * (60 * 60 * 24)));

			}
		}
		else
		{
			Debug.Log("not offline long enough ("+secondsOffline+"s) to add to Time Warp");
		}
	}
		

	/// <summary>
	/// Fetches the server's unix time and rebases KnownServerTime on it. A failed or slow request
	/// retries while retries &gt; 0, so retries = 2 allows three attempts in total. The callbacks
	/// run only on the final outcome.
	/// </summary>
	IEnumerator _GetServerTime (Action sucessCallback, Action failureCallback, int retries, bool allowTimestampBlanking)
	{
		secondsSinceSyncAttempt = 0;

		ClearTimeRequest();
		timeRequest = new WWW("https://norlafen.com/api/time/now");
		// A request still running after 3 seconds is disposed and nulled, which the null check
		// after the yield reports as too slow.
		Invoke ("ClearTimeRequest", 3);
		yield return timeRequest; // Wait until the download is done
		
		if(timeRequest == null)
		{
			Debug.Log("server time request too slow");
			AnalyticsHelper.LogEvent("TIME_SERVER_ERROR", new Dictionary<string, object>{{"error", "request not fast enough"}});
			ProcessServerTimeRequestFailure(sucessCallback, failureCallback, retries, allowTimestampBlanking);
		}
		else if (timeRequest.error != null) 
		{
			Debug.Log("couldn't get server time error: "+ timeRequest.error);

			AnalyticsHelper.LogEvent("TIME_SERVER_ERROR", new Dictionary<string, object>{{"error", timeRequest.error}});
			ProcessServerTimeRequestFailure(sucessCallback, failureCallback, retries, allowTimestampBlanking);
		} 
		else 
		{
			string time = timeRequest.text;
			long unixTime;
			Int64.TryParse(time, out unixTime);

			// A body that isn't an integer reads as zero. Zero, negative and Int64.MaxValue stamps
			// count as failed requests and use up a retry.
			if(unixTime <= 0 || unixTime == Int64.MaxValue)
			{
				Debug.Log("invalid unix time stamp: "+unixTime);
				ProcessServerTimeRequestFailure(sucessCallback, failureCallback, retries, allowTimestampBlanking);
				AnalyticsHelper.LogEvent("TIME_SERVER_ERROR", new Dictionary<string, object>{{"error", "invalid unix time stamp"}});
			}
			else
			{
				System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
				// Values above ten digits are read as milliseconds. 1700000000000 / 1000 uses
				// integer division and gives 1700000000 seconds.
				if(unixTime > 9999999999)
				{
					// truncate the full millisecond value to seconds
					KnownServerTime = epochStart.AddSeconds(unixTime/1000);
				}
				else
				{
					KnownServerTime = epochStart.AddSeconds(unixTime);
				}

				// reset seconds elapsed since the known server time
				secondsSinceGettingKnownTime = 0;

				Debug.Log("got server time: "+KnownServerTime);

				yield return null;
				// we only get days old if we have a reliable server time
				if(g.StartedPlaying != DateTime.MinValue)
				{
					int daysSinceCreating = (int) Math.Floor((KnownServerTime - g.StartedPlaying).TotalDays);
					Singleton<AchievementsController>.Instance.CheckSecretAchievement(ACHIEVEMENT_TYPE.DERP_WRANGLER, daysSinceCreating);
					Singleton<AchievementsController>.Instance.CheckSecretAchievement(ACHIEVEMENT_TYPE.DERPOMANCER, daysSinceCreating);
				}

				if(sucessCallback != null)
				{
					sucessCallback();
				}
			}
		} 
		yield return null;	
	}

	/// <summary>
	/// Once retries reach zero, allowTimestampBlanking clears KnownServerTime so CurrentServerTime
	/// returns DateTime.MinValue instead of a stale time.
	/// </summary>
	void ProcessServerTimeRequestFailure (Action sucessCallback, Action failureCallback, int retries, bool allowTimestampBlanking)
	{
		if(retries > 0)
		{
			retries--;
			StartCoroutine(_GetServerTime(sucessCallback, failureCallback, retries, allowTimestampBlanking));
		}
		else
		{
			if(allowTimestampBlanking)
			{
				// With KnownServerTime blanked, Update switches to retrying every 60 seconds
				// instead of every 5 minutes.
				KnownServerTime = DateTime.MinValue;
			}
			if(failureCallback != null)
			{
				failureCallback();
			}
		}
	}

	void ClearTimeRequest()
	{
		if(timeRequest != null)
		{
			timeRequest.Dispose();
			timeRequest = null;
		}
	}

	/// <summary>
	/// Returns DateTime.MinValue until a server time is known, and callers treat that value as
	/// unknown.
	/// </summary>
	public DateTime CurrentServerTime()
	{
		return KnownServerTime != DateTime.MinValue ? KnownServerTime.AddSeconds(secondsSinceGettingKnownTime) : DateTime.MinValue;
	}
}
