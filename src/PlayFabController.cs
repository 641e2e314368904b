/*
 * Connects the game to PlayFab by logging the player in with a platform-authenticated custom ID, a
 * Kongregate ticket or a username and password. It records the resulting PlayFabId and account
 * info, then hands off to DataController to save and cloud-sync. Each login path's success
 * callback ends in GetAccountInfoAndCloudSync, and LoggedIn only turns true once that fetch has
 * filled AccountInfo. Cloud sync either writes the serialized game state under one user-data key,
 * or reads it first and keeps whichever of cloud and local has more progress. A successful write
 * also checks the inventory and spawns a gift for each unclaimed item. oldCloudSaveTime and
 * showNotifications carry values from SyncGameToCloud into the asynchronous save callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SocialPlatforms;

public class PlayFabController : Singleton<PlayFabController>
{
    /// <summary>
    /// Copied into PlayFabSettings in Awake so every later request targets this title, and also
    /// sent directly with the account recovery email request.
    /// </summary>
    private string TitleId = "YOUR_PLAYFAB_TITLE_ID";
    
    /// <summary>
    /// Set from the login result and cleared by LogOut; it is also the PlayFabId that the
    /// GetUserData requests ask about.
    /// </summary>
    public string PlayFabId;
    /// <summary>
    /// Stays null until a GetAccountInfo call succeeds; a non-null value is one of the two
    /// conditions LoggedIn checks.
    /// </summary>
    public UserAccountInfo AccountInfo;

    protected override void Awake()
    {
        base.Awake();
        
        // Starting with no account info keeps LoggedIn false until a login has completed its
        // account fetch.
        AccountInfo = null;
        PlayFabSettings.TitleId = this.TitleId;
    }

    public void ConsumeInventoryItem(ItemInstance item)
    {
        // Inventory items are matched to shop entries by comparing the PlayFab ItemId with IAPID;
        // Find returns null when no entry matches.
        ShopItemData shopItem = Singleton<DataController>.Instance.GameData.ShopItems.Find(i => i.IAPID == item.ItemId);
        if (shopItem == null)
        {
            Debug.Log("unknown player inventory item");
        }
        else
        {
            
            // Each call uses up one unit of the given item instance.
            var request = new ConsumeItemRequest
            {
                ItemInstanceId = item.ItemInstanceId,
                ConsumeCount = 1
            };
            PlayFabClientAPI.ConsumeItem(request, result =>
            {
                // The shop item is granted only inside the success callback, so a consume that the
                // server rejects grants nothing.
                Singleton<IAPController>.Instance.GrantItemForFree(shopItem);
                Debug.Log("consumed player inventory item " + item.ItemId);
                
            }, error =>
            {
                Debug.LogWarning("failed to consume player inventory item: " + error.ErrorMessage);
            });
        }
    }

    /// <summary>
    /// Holds the cloud save time known before a sync started; a failed SetCloudSave writes it back
    /// into LastCloudSaveTime.
    /// </summary>
    private DateTime oldCloudSaveTime;
    /// <summary>
    /// Set only by SyncGameToCloud, so a SetCloudSave started from LoginAndSyncToPlayFab reuses
    /// whatever the last sync left here.
    /// </summary>
    private bool showNotifications;

    public void ReLoginAndSyncToPlayFab()
    {
        // After LogOut, LoggedIn is false, so the call below always takes the login branch rather
        // than the direct save.
        LogOut();
        LoginAndSyncToPlayFab();
    }

    /// <summary>
    /// When already logged in, this writes the save only if forced and CloudSyncPossible holds, and
    /// otherwise does nothing. When not logged in, it logs in, and the later account fetch hands
    /// forceCloudSave on to DataController.CloudSyncGame.
    /// </summary>
    public void LoginAndSyncToPlayFab(bool forceCloudSave = false)
    {
        
        if (LoggedIn())
        {
            if (CloudSyncPossible())
            {
                if (forceCloudSave)
                {
                    SetCloudSave();
                }
            }
        }
        else
        {
            Debug.Log("attempting PlayFab login");
            
            LoginAndSyncWithGoogleAccount(forceCloudSave);
        }
    }

    void LoginAndSyncWithCustomID(string customId, bool forceCloudSave = false)
    {
        // CreateAccount makes an unknown custom ID create a new account instead of failing;
        // ProcessLoginResultAndSync reads NewlyCreated to tell the two cases apart.
        var request = new LoginWithCustomIDRequest
        {
            TitleId = PlayFabSettings.TitleId,
            CreateAccount = true,
            CustomId = customId
        };

        PlayFabClientAPI.LoginWithCustomID(request, result =>
        {
            ProcessLoginResultAndSync(result, forceCloudSave);
        }, error =>
        {
            Debug.Log("Error logging in player with custom ID: " + error.ErrorMessage);
        });
    }

    void LoginAndSyncWithGoogleAccount(bool forceCloudSave = false)
    {
        // The platform user id serves as the PlayFab custom ID; without an authenticated social
        // user there is no id, so the method only warns.
        if (Social.localUser.authenticated)
        {
            LoginAndSyncWithCustomID(Social.localUser.id, forceCloudSave);
        }
        else
        {
            Debug.LogWarning("LoginAndSyncWithGoogleAccount() should only be called after authenticating user");
        }
    }

    void LoginAndSyncWithGameCenterAccount(bool forceCloudSave = false)
    {
        // Same flow as the Google variant: the Social.localUser id becomes the custom ID for
        // LoginWithCustomID.
        if (Social.localUser.authenticated)
        {
            LoginAndSyncWithCustomID(Social.localUser.id, forceCloudSave);
        }
        else
        {
            Debug.LogWarning("LoginAndSyncWithGameCenterAccount() should only be called after authenticating user");
        }
    }

    void LoginAndSyncWithKongregate(int kongId, string authTicket, bool forceCloudSave = false)
    {
        // The numeric Kongregate id is turned into text by string concatenation, so 12345 becomes
        // "12345".
        var request = new LoginWithKongregateRequest
        {
            TitleId = PlayFabSettings.TitleId,
            KongregateId = "" + kongId,
            AuthTicket = authTicket,
            CreateAccount = true
        };
        PlayFabClientAPI.LoginWithKongregate(request, result =>
        {
            ProcessLoginResultAndSync(result, forceCloudSave);
        }, error =>
        {
            Debug.Log("Error logging in player with Kongregate details: ");
            Debug.Log(error.ErrorMessage);
            Debug.Log("TitleId:: " + PlayFabSettings.TitleId + " KongregateId: " + kongId);
        });
    }

    void ProcessLoginResultAndSync(LoginResult result, bool forceCloudSave)
    {
        // The id is stored before the account fetch, so LoggedIn still waits on AccountInfo.
        this.PlayFabId = result.PlayFabId;
        
        if (result.NewlyCreated)
        {
            Debug.Log("(new PlayFab account " + this.PlayFabId + " created)");
            // Only a newly created account writes its PlayFabId into the current game state; an
            // existing account leaves the saved value as it was.
            Singleton<DataController>.Instance.CurrentGameState.PlayFabID = this.PlayFabId;
        }
        else
        {
            Debug.Log("(found existing PlayFab account " + this.PlayFabId + ")");
        }
        
        this.GetAccountInfoAndCloudSync(forceCloudSave);
    }

    void GetAccountInfoAndCloudSync(bool forceCloudSave = false)
    {
        // Clearing first makes LoggedIn false while the request is in flight, so SyncGameToCloud
        // refuses to run until fresh info arrives.
        this.AccountInfo = null;
        var request = new GetAccountInfoRequest
        {
            
        };
        PlayFabClientAPI.GetAccountInfo(request, result =>
        {
            this.AccountInfo = result.AccountInfo;
            // When the account has a custom ID, it becomes the game's GameSaveUniqueId before the
            // local save below.
            if (this.AccountInfo.CustomIdInfo.CustomId != null)
            {
                Singleton<DataController>.Instance.CurrentGameState.GameSaveUniqueId = this.AccountInfo.CustomIdInfo.CustomId;
            }
            // Saves locally first and only then starts the cloud sync; the false passed to
            // CloudSyncGame sits beside the caller's forceCloudSave flag.
            Singleton<DataController>.Instance.SaveGame();
            Singleton<DataController>.Instance.CloudSyncGame(false, forceCloudSave);
        }, error =>
        {
            Debug.LogWarning("couldn't get user account info: " + error.ErrorMessage);
        });
    }

    public void CheckInventory()
    {
        var request = new GetUserInventoryRequest();
        PlayFabClientAPI.GetUserInventory(request, result =>
        {
            List<ItemInstance> inventory = result.Inventory;

            // Every inventory item gets a gift on screen unless one is already showing for the
            // same item instance.
            if (inventory.Count > 0)
            {
                // Snapshot of the gift objects active in the scene; pooled gifts spawned inside
                // the loop are not added to it.
                GiftSpawnController[] spawnedGifts = GameObject.FindObjectsOfType<GiftSpawnController>();

                foreach (ItemInstance playerItem in inventory)
                {
                    bool alreadyShowingGiftForItem = false;
                    foreach (GiftSpawnController gift in spawnedGifts)
                    {
                        // Compares ItemInstanceId rather than ItemId, so two instances of the same
                        // catalog item each get their own gift.
                        if (gift.playfabConsumableItem.ItemInstanceId == playerItem.ItemInstanceId)
                        {
                            alreadyShowingGiftForItem = true;
                        }
                    }
                    if (!alreadyShowingGiftForItem)
                    {
                        // Pooled gifts are parented to the global overlay UI and initialised with
                        // the item, which ConsumeInventoryItem can later use up.
                        GiftSpawnController g = Singleton<GlobalUIController>.Instance.GiftSpawnControllerPrefab.GetPooledInstance<GiftSpawnController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
                        g.InitWithPlayfabItem(playerItem);
                    }
                }
            }
        }, error =>
        {
            Debug.LogWarning("couldn't get user inventory: " + error.ErrorMessage);
        });
    }

    /// <summary>
    /// Cloud sync needs both a completed PlayFab login and a still-authenticated platform user;
    /// losing either one returns false.
    /// </summary>
    public bool CloudSyncPossible()
    {
        if (!LoggedIn())
        {
            return false;
        }
        if (!Social.localUser.authenticated)
        {
            return false;
        }
        return true;
    }

    public bool LoggedIn()
    {
        // Both values are needed: PlayFabId is set right after login, but AccountInfo only arrives
        // after the account info request succeeds.
        return (this.AccountInfo != null && !String.IsNullOrEmpty(this.PlayFabId));
    }

    public void RecoverAccountWithEmail(string email)
    {
        var request = new SendAccountRecoveryEmailRequest
        {
            Email = email,
            TitleId = this.TitleId
        };

        // Success and failure are both reported through the CloudLoginController found in the
        // scene, with false passed as the second argument in either case.
        PlayFabClientAPI.SendAccountRecoveryEmail(request, result =>
        {
            var cloudLoginController = GameObject.FindObjectOfType<CloudLoginController>();
            cloudLoginController.SetCloudLoginStatus("Account recovery email initiated.", false);
        }, error =>
        {
            var code = error.Error;
            Debug.Log("account recovery error: " + error.ErrorMessage + " code: " + code);
            var cloudLoginController = GameObject.FindObjectOfType<CloudLoginController>();
            cloudLoginController.SetCloudLoginStatus(error.ErrorMessage, false);
        });
    }

    public void LoginWithUsernameAndPassword(string username, string password)
    {
        var request = new LoginWithPlayFabRequest
        {
            Username = username,
            Password = password
        };

        // The status shows Logged In as soon as the credentials succeed, although LoggedIn stays
        // false until GetAccountInfoAndCloudSync fills AccountInfo.
        PlayFabClientAPI.LoginWithPlayFab(request, result =>
        {
            var cloudLoginController = GameObject.FindObjectOfType<CloudLoginController>();
            cloudLoginController.SetCloudLoginStatus("Logged In!", true);
            this.PlayFabId = result.PlayFabId;
            Debug.Log("Got PlayFabID from username login: " + this.PlayFabId);
            Debug.Log("(found existing PlayFab account with username)");
            this.GetAccountInfoAndCloudSync();
        }, error =>
        {
            var code = error.Error;
            Debug.Log("login error: " + error.ErrorMessage + " code: " + code);
            var cloudLoginController = GameObject.FindObjectOfType<CloudLoginController>();
            cloudLoginController.SetCloudLoginStatus(error.ErrorMessage, false);
        });
    }

    public void SyncGameToCloud(bool forceSave, DateTime previouslyKnownCloudSaveTime, bool notifications)
    {
        if (!LoggedIn())
        {
            Debug.LogWarning("Not logged into PlayFab, can't set cloud save");
            // Notifications are optional, so a background sync can fail silently while a sync the
            // player asked for explains why.
            if (notifications)
            {
                Notification notification = new Notification("Not connected to PlayFab.", string.Empty, SFX_TYPE.NONE, false);
                Singleton<NotificationController>.Instance.SpawnNotification(notification);
            }
            return;
        }

        // These values are remembered for the asynchronous SetCloudSave callbacks, which need the
        // old time to restore on failure and the notification choice.
        this.oldCloudSaveTime = previouslyKnownCloudSaveTime;
        this.showNotifications = notifications;

        Debug.Log("trying cloud sync");
        // Forcing writes local state straight over the cloud copy; otherwise GetCloudSave compares
        // progress first, and true lets it write when local wins.
        if (forceSave)
        {
            SetCloudSave();
        }
        else
        {
            GetCloudSave(true);
        }
    }
    
    private void SetCloudSave()
    {
        // The whole exported game state is stored as one string under a single user-data key, the
        // same key GetCloudSave reads back.
        var request = new UpdateUserDataRequest
        {
            Data = new Dictionary<string, string>
            {
                { "SDEvoCloudSave", Serializer.ExportGameString(Singleton<DataController>.Instance.CurrentGameState) }
            }
        };
        PlayFabClientAPI.UpdateUserData(request, result =>
        {
            Debug.Log("updated cloud save");
            
            if (this.showNotifications)
            {
                Notification notification = new Notification("Cloud Saved.", string.Empty, SFX_TYPE.NONE, false);
                Singleton<NotificationController>.Instance.SpawnNotification(notification);
            }
            // DataController is told about the completed save before the inventory check, which
            // spawns any pending gifts.
            Singleton<DataController>.Instance.GameCloudSaved();
            CheckInventory();
        }, error =>
        {
            // A stale or missing session starts a fresh login, but the failure handling below
            // still runs, so the old save time is restored as well.
            if (error.Error == PlayFabErrorCode.InvalidSessionTicket)
            {
                Debug.Log("invalid session ticket. trying to log back in");
                
                ReLoginAndSyncToPlayFab();
            }
            else if (error.Error == PlayFabErrorCode.NotAuthenticated)
            {
                Debug.Log("player not authenticated. trying to log back in");

                ReLoginAndSyncToPlayFab();
            }

            Debug.Log("Got error setting cloud save: " + error.ErrorMessage);
            // Restoring the previous time keeps the game from treating this failed write as a
            // completed cloud save.
            Singleton<DataController>.Instance.CurrentGameState.LastCloudSaveTime = this.oldCloudSaveTime;
            if (this.showNotifications)
            {
                Notification notification = new Notification("Cloud Save Failed :(", string.Empty, SFX_TYPE.NONE, false);
                Singleton<NotificationController>.Instance.SpawnNotification(notification);
            }
        });
    }

    private void GetCloudSave(bool tryingToSaveToCloud)
    {
        var request = new GetUserDataRequest()
        {
            PlayFabId = PlayFabId,
            Keys = new List<string> { "SDEvoCloudSave" }
        };
        PlayFabClientAPI.GetUserData(request, result =>
        {
            
            // An empty result means the key has never been written; the only action left is to
            // upload when a save was requested.
            if (result.Data == null || result.Data.Count == 0)
            {
                Debug.Log("no existing cloud save found");
                if (tryingToSaveToCloud)
                {
                    Debug.Log("allowing cloud save overwrite");
                    SetCloudSave();
                }
            }
            else
            {
                // Only this key was requested, so a non-empty result holds this entry.
                string saveDataString = result.Data["SDEvoCloudSave"].Value;
                GameState cloudGameState = Serializer.GameStateFromExportString(saveDataString);
                
                // The cloud copy is loaded only when SBUtils reports it has more progress; with
                // equal progress the local state wins and, when saving, overwrites the cloud.
                if (SBUtils.GameStateHasMoreProgressThanCurrent(cloudGameState))
                {
                    Debug.Log("cloud game state has more progress than current, loading it.");
                    Singleton<DataController>.Instance.ResetGameWithNewGameState(cloudGameState, false);
                    Singleton<DataController>.Instance.CloudGameLoaded();
                }
                else if (tryingToSaveToCloud)
                {
                    Debug.Log("local save has more or same progress as cloud, allowing overwrite.");
                    SetCloudSave();
                }
                else
                {
                    Debug.Log("cloud game save doesn't have more progress than current, ignoring it.");
                }
            }

        }, error =>
        {
            Debug.Log("Got error retrieving cloud save: " + error.ErrorMessage);
            
            // Session errors trigger a relogin here too, but a failed read shows no notification
            // and changes no save time.
            if (error.Error == PlayFabErrorCode.InvalidSessionTicket)
            {
                Debug.Log("invalid session ticket. trying to log back in");
                
                ReLoginAndSyncToPlayFab();
            }
            else if (error.Error == PlayFabErrorCode.NotAuthenticated)
            {
                Debug.Log("player not authenticated. trying to log back in");

                ReLoginAndSyncToPlayFab();
            }
        });
    }

    public void SignUp(string username, string password, string email)
    {
        var request = new AddUsernamePasswordRequest()
        {
            Username = username,
            Password = password,
            Email = email
        };
        
        // AddUsernamePassword attaches these credentials to the account the player is currently
        // logged into, and the result is shown through CloudSaveSetupController.
        PlayFabClientAPI.AddUsernamePassword(request, result =>
        {
            Debug.Log("signed up for cloud success");
            var cloudSetupController = GameObject.FindObjectOfType<CloudSaveSetupController>();
            cloudSetupController.SetCloudSetupStatus("Signed Up!", true);
            // After linking, the account info is fetched again, which also saves and cloud-syncs
            // the game.
            this.GetAccountInfoAndCloudSync();
        }, error =>
        {
            var code = error.Error;
            Debug.Log("signup error: " + error.ErrorMessage + " code: " + code);
            var cloudSetupController = GameObject.FindObjectOfType<CloudSaveSetupController>();
            cloudSetupController.SetCloudSetupStatus(error.ErrorMessage, false);
        });
    }

    /// <summary>
    /// Looks up the requested keys for the current PlayFabId and writes each key and value to the
    /// log, or a notice when none exist.
    /// </summary>
    public void GetUserData(List<string> keys)
    {
        var request = new GetUserDataRequest()
        {
            PlayFabId = PlayFabId,
            Keys = keys
        };
        PlayFabClientAPI.GetUserData(request, result => {
            Debug.Log("Got PlayFab user data:");
            if (result.Data == null || result.Data.Count == 0)
            {
                Debug.Log("No PlayFab user data available");
            }
            else
            {
                foreach (var item in result.Data)
                {
                    Debug.Log("    " + item.Key + " == " + item.Value.Value);
                }
            }
        }, (error) =>
        {
            Debug.Log("Got error retrieving PlayFab user data:");
            Debug.Log(error.ErrorMessage);
        });
    }

    public void LogEvent(string eventName, Dictionary<string, object> body)
    {
    }

    public void LogOut()
    {
        // Only the local fields are cleared; LoggedIn becomes false at once, and the shown code
        // makes no server call.
        this.AccountInfo = null;
        this.PlayFabId = null;
    }
}
