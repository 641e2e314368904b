/*
 * Connects the game to the Kongregate browser API in both directions: C# sends JavaScript through
 * Application.ExternalEval, and the page answers by calling this object's public string-parameter
 * methods by name with SendMessage. For that reason the gameObject name is built into every
 * script. InitAPI loads the API, which leads to OnKongregateAPILoaded; that registers the ad and
 * login listeners and then reads the current user. A non-guest login starts a coroutine that
 * checks the local save against the account and logs into PlayFab again. Purchases use
 * IAPController's purchasing state, which is started before the browser call and granted or reset
 * when the callback returns.
 */
using UnityEngine;
using System;
using System.Collections;

public class KongregateAPIController : Singleton<KongregateAPIController>
{
	/// <summary>
	/// Filled from the first field of the '|'-separated user info; a value equal to
	/// GUEST_KONGREGATE_ID counts as a guest.
	/// </summary>
	public int KongregateUserId;
	public string KongregateUsername;
	public string AuthToken;
	/// <summary>
	/// Set when the page reports the API loaded; PurchaseItem calls InitAPI again while this is
	/// still false.
	/// </summary>
	public bool APIInitialized = false;
	/// <summary>
	/// True only after a user info string that is neither the guest name nor the guest id;
	/// PurchaseItem refuses to buy while it is false.
	/// </summary>
	public bool PlayerLoggedIntoKongregate = false;
	/// <summary>
	/// Either guest value alone marks the user as a guest, and a save owned by the guest name is
	/// never reset by CheckKongregateUserVsLocalSave.
	/// </summary>
	const int GUEST_KONGREGATE_ID = 0;
	const string GUEST_KONGREGATE_USERNAME = "Guest";

	public void InitAPI()
	{
		// The script checks that kongregateUnitySupport exists before using it, so on a page
		// without it only a console message is logged and OnKongregateAPILoaded is never called;
		// the callback name in the string must match that method exactly.
		Application.ExternalEval( @"
			if(typeof(kongregateUnitySupport) != 'undefined'){
        		kongregateUnitySupport.initAPI('" + gameObject.name + @"', 'OnKongregateAPILoaded');
      		}else{
				console.log('kongregateUnitySupport undefined');
			}");
	}

	// called when the KongregateAPI successfully loads but the user may or may not be signed in
	public void OnKongregateAPILoaded(string userInfoString)
	{
		APIInitialized = true;
			
		Debug.Log("Kongregate API loaded");

		// Each listener forwards one ad event to the On... method of the same name on this object
		// with an empty string, since SendMessage delivers a string argument; the listeners are
		// added before initializeIncentivizedAds is requested.
		Application.ExternalEval(@"
			console.log('adding ads handlers');

			kongregate.mtx.addEventListener('adsAvailable', function(e){
				var unityObject = kongregateUnitySupport.getUnityObject();
				unityObject.SendMessage('" + gameObject.name + @"', 'OnAdsAvailable', '');
			});
			kongregate.mtx.addEventListener('adsUnavailable', function(e){
				var unityObject = kongregateUnitySupport.getUnityObject();
				unityObject.SendMessage('" + gameObject.name + @"', 'OnAdsUnavailable', '');
			});
			kongregate.mtx.addEventListener('adOpened', function(e){
				var unityObject = kongregateUnitySupport.getUnityObject();
				unityObject.SendMessage('" + gameObject.name + @"', 'OnAdOpened', '');
			});
			kongregate.mtx.addEventListener('adCompleted', function(e){
				var unityObject = kongregateUnitySupport.getUnityObject();
				unityObject.SendMessage('" + gameObject.name + @"', 'OnAdCompleted', '');
			});
			kongregate.mtx.addEventListener('adAbandoned', function(e){
				var unityObject = kongregateUnitySupport.getUnityObject();
				unityObject.SendMessage('" + gameObject.name + @"', 'OnAdAbandoned', '');
			});

			console.log('requesting ads initialize');
			kongregate.mtx.initializeIncentivizedAds();
		");

		// The login listener joins id, username and token with '|' in the same order that
		// OnKongregateUserInfo reads indexes 0, 1 and 2.
		Application.ExternalEval(@"
			console.log('adding login handler');
			kongregate.services.addEventListener('login', function(){
				var unityObject = kongregateUnitySupport.getUnityObject();
        		var services = kongregate.services;
        		var params=[services.getUserId(), services.getUsername(),
           		services.getGameAuthToken()].join('|');
	 			unityObject.SendMessage('" + gameObject.name + @"', 'OnKongregateUserInfo', params);
    		});
		");

		// call the handler once here because we may or may not have already logged in during the kongregateUnitySupport load
		OnKongregateUserInfo(userInfoString);
	}

	/// <summary>
	/// The ignored parameter exists only because the page calls this through SendMessage with a
	/// string.
	/// </summary>
	public void OnAdsAvailable(string notUsed)
	{
		Debug.Log("ads available");
		Singleton<AdController>.Instance.IncentivizedAdAvailable = true;
	}

	public void OnAdsUnavailable(string notUsed)
	{
		Debug.Log("no ads available");
		Singleton<AdController>.Instance.IncentivizedAdAvailable = false;
	}

	public void OnAdOpened(string notUsed)
	{
		Singleton<AdController>.Instance.VideoAdOpened();
	}

	public void OnAdCompleted(string notUsed)
	{
		Singleton<AdController>.Instance.VideoAdCompleted();
	}

	public void OnAdAbandoned(string notUsed)
	{
		Singleton<AdController>.Instance.VideoAdAbandoned();
	}

	public void PlayVideoAd()
	{
		// The timer is reset before the ad is requested, so it restarts even if the ad never
		// opens.
		Singleton<DataController>.Instance.CurrentGameState.SecondsSinceAdShown = 0;
		Application.ExternalEval("kongregate.mtx.showIncentivizedAd();");
	}

	public void OnKongregateUserInfo(string userInfoString)
	{
		// Needs at least three '|'-separated fields; for example "123|Name|tok" gives id 123,
		// username "Name" and token "tok". Fewer fields throw IndexOutOfRangeException, and a
		// non-numeric first field makes Convert.ToInt32 throw.
		string[] userInfoParsed = userInfoString.Split('|');
		KongregateUserId = Convert.ToInt32(userInfoParsed[0]);
		KongregateUsername = userInfoParsed[1];
		AuthToken = userInfoParsed[2];

		Debug.Log("Kongregate User Info: " + KongregateUsername +
			", userId: " + KongregateUserId);

		// Only a non-guest submits the LoggedIn stat and starts the save check.
		if (KongregateUsername == GUEST_KONGREGATE_USERNAME || KongregateUserId == GUEST_KONGREGATE_ID) {
			PlayerLoggedIntoKongregate = false;
		} else {
			PlayerLoggedIntoKongregate = true;
			Application.ExternalEval("kongregate.stats.submit(\"LoggedIn\", 1);");
			StartCoroutine(CheckKongregateUserVsLocalSave());
		}

	}

	/// <summary>
	/// Backslashes are doubled first so the backslashes added by the later replacements are not
	/// doubled again; quotes and line breaks are then escaped so the value stays inside a
	/// single-quoted JavaScript literal. Null is returned unchanged.
	/// </summary>
	static string EscapeForJs(string value)
	{
		if (value == null) {
			return value;
		}
		return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
	}

	IEnumerator CheckKongregateUserVsLocalSave()
	{
		// Waits one frame at a time, because the login callback can arrive before any game state
		// has been loaded.
		while (Singleton<DataController>.Instance.CurrentGameState == null) {
			yield return null;
		}

		var gameState = Singleton<DataController>.Instance.CurrentGameState;
		// An empty owner or a guest owner keeps the save, a different name hard-resets it, and the
		// same name does nothing.
		if (string.IsNullOrEmpty(gameState.KongregateUsername)) {
			Debug.Log("save is from an older game save or never known ... ignore");
		} else if (gameState.KongregateUsername == GUEST_KONGREGATE_USERNAME) {
			Debug.Log("save is from a guest account ... ignore");
		} else if (gameState.KongregateUsername != KongregateUsername) {
			Debug.Log("Kongregate user (" + KongregateUsername + ") different from local save game user (" + gameState.KongregateUsername + ") - resetting local game");
			Singleton<DataController>.Instance.HardResetSaveGame();
		}
		// Only a save with no owner or a guest owner is stamped with the current username.
		if (string.IsNullOrEmpty(gameState.KongregateUsername)
			|| gameState.KongregateUsername == GUEST_KONGREGATE_USERNAME) {
			gameState.KongregateUsername = KongregateUsername;
		}

		// login to playfab (which will cloud save)
		Singleton<PlayFabController>.Instance.LogOut();
		// Runs on every non-guest login after any reset. Afterwards the user's item list is
		// requested, and each owned item's identifier is sent back one at a time to
		// RestoreKongregatePurchase.
		Singleton<PlayFabController>.Instance.LoginAndSyncToPlayFab();

		// check the player has purchased on this user, if it's new see if it's an expected user based on our local save
		Application.ExternalEval(@"
			kongregate.mtx.requestUserItemList('" + EscapeForJs(KongregateUsername) + @"', function(result){
			    if(result.success){
					var unityObject = kongregateUnitySupport.getUnityObject();
			        for( var i = 0; i < result.data.length; i++ ){
			         	var item = result.data[i];
						unityObject.SendMessage('" + gameObject.name + @"', 'RestoreKongregatePurchase', item.identifier);
			         }
			    }
			});");
	}

	/// <summary>
	/// Used instead of the store purchase path; it drives the same IAPController state.
	/// </summary>
	public void PurchaseItem(ShopItemData item)
	{
		// A guest is shown the registration box and no purchase is started.
		if (!PlayerLoggedIntoKongregate) {
			Application.ExternalEval(@"
				kongregate.services.showRegistrationBox();
			");
			if (!APIInitialized) {
				// retry loading the API in case it failed to load earlier
				InitAPI();
			}

			// return state back to normal (don't block the screen waiting for a purchase that will never happen)
			Singleton<IAPController>.Instance.ResetPurchasingState();
			return;
		}

		// Sets ItemBeingPurchased and the blackout before the browser call;
		// OnKongregatePurchaseResultSuccess grants whatever item this call stored.
		Singleton<IAPController>.Instance.SetStartPurchasingItem(item);

		// The page reports the outcome by calling one of two methods on this object by name.
		Application.ExternalEval(@"
			kongregate.mtx.purchaseItems(['" + item.IAPID + @"'], function(result){
				var unityObject = kongregateUnitySupport.getUnityObject();
				if(result.success){
					unityObject.SendMessage('" + gameObject.name + @"', 'OnKongregatePurchaseResultSuccess', '');
				}else{
					unityObject.SendMessage('" + gameObject.name + @"', 'OnKongregatePurchaseResultFailed', '');
				}
			});");
	}

	/// <summary>
	/// Only logs the identifier it receives.
	/// </summary>
	public void RestoreKongregatePurchase(string purchaseId)
	{
		Debug.Log("restore purchase ID : " + purchaseId);
	}

	/// <summary>
	/// IAPPurchased grants the item stored by PurchaseItem and resets the purchasing state. The
	/// item list is then requested with null for the current user, and useItemInstance is called on
	/// every item in it, not just the new one.
	/// </summary>
	public void OnKongregatePurchaseResultSuccess(string notUsed)
	{
		// grant purchased item
		Singleton<IAPController>.Instance.IAPPurchased();

		// consume the item
		Application.ExternalEval(@"
			kongregate.mtx.requestUserItemList(null, function(result){
				console.log('requestUserItemList result:');
				console.log(result);
			    if(result.success){
			        for(var i = 0; i < result.data.length; i++ ){
			         	var item = result.data[i];
						console.log('consuming '+item.identifier+' id: '+item.id);
						kongregate.mtx.useItemInstance(item.id, function(result){
			    			console.log('consume item '+result.id+' result: '+result.success);
						});
			         }
			    }else{
					console.log('request user items failed');
				}
			});");

	}

	public void OnKongregatePurchaseResultFailed(string notUsed)
	{
		// return state back to normal with a failure
		Singleton<IAPController>.Instance.ResetPurchasingState();
	}
}
