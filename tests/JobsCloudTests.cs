// Jobs of the cloud saves and accounts (sign-in, cloud sync, cloud load/save, login and sign-up, gifts), run from the main
// scene as the host loads it, through the PlayFab stand-in. Where a job needs a Google Play sign-in, the test sets the
// player's account setting, GAME_PLAYER_ACCOUNT (the account a sign-in finds); unset, nobody signs in.
using System;
using System.Linq;
using PlayFab;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each test and disposes it afterwards, so every test leaves the
/// account setting cleared and the session ended; two tests also call Dispose midway, before a
/// second run of the game.
/// </summary>
public class JobsCloudTests : IDisposable
{
	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", null);
		PlayFabClientAPI.EndSessionForTest();
	}

	/// <summary>
	/// Finds the stored account whose custom id is the given id (the tests pass the account
	/// setting, such as g-16); FirstOrDefault gives null when none was made, and the callers below
	/// then fail on that null.
	/// </summary>
	static PlayFabAccount Account(string customId)
	{
		return PlayFabLocalStore.Load().Values.FirstOrDefault(a => a.CustomId == customId);
	}

	static GameState CloudSave(string customId)
	{
		// Parses the save written under the account's SDEvoCloudSave key, so the asserts see what
		// a later cloud load would read.
		return Serializer.GameStateFromExportString(Account(customId).Data["SDEvoCloudSave"]);
	}

	static T Open<T>() where T : UnityEngine.Object
	{
		// Half a second of frames lets a panel that was just asked for come up; FindObjectOfType
		// gives null when none is showing.
		GameScene.Step(0.5f);
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	static SaveGamesPanelController OpenSaveGames()
	{
		GameMenuController.Instance.OpenSaveGames();
		return Open<SaveGamesPanelController>();
	}

	/// <summary>Save games panel, Cloud (not connected): the login panel.</summary>
	static CloudLoginController OpenCloudLogin()
	{
		// With no cloud session this button opens the login panel; after a sign-in the same press
		// makes a cloud save, as the tests below rely on.
		OpenSaveGames().CloudSaveButtonPressed();
		return Open<CloudLoginController>();
	}

	static bool Toasted(string message)
	{
		// Waits up to 30 s of game time for the notification label to read exactly the message;
		// false if it never does.
		return GameScene.Until(() => NotificationController.Instance.notificationPanelController.NotificationLabel.text == message, 30f);
	}

	static void Resume()
	{
		// The message the engine sends when the app returns to the front; one second of frames
		// covers the sign-in, which answers two frames after it is asked.
		Engine.Broadcast("OnApplicationPause", false);
		GameScene.Step(1f);
	}

	/// <summary>No exception from the cloud parts (other parts of the game may still report theirs).</summary>
	static void NoCloudExceptions()
	{
		// Matches on the whole exception text, stack trace included, so a failure anywhere under a
		// cloud or DataController call counts.
		Assert.DoesNotContain(Engine.Exceptions, e => e.ToString().Contains("PlayFab") || e.ToString().Contains("Cloud") || e.ToString().Contains("Gift") || e.ToString().Contains("DataController"));
	}

	[Fact]
	public void J05_GooglePlaySignInAtStartAndResume()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		Assert.Contains("user unknown", Engine.Log);
		Assert.False(PlayFabController.Instance.LoggedIn());
		Assert.False(GameController.Instance.PauseProgress);

		// signed in to Google Play later: the next resume signs in and logs in to the cloud
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-5");
		// Setting the account after the start changes nothing until a resume asks for a sign-in
		// again.
		Resume();
		// The id in the log is the account setting itself, since the local user's id is read from
		// it.
		Assert.Contains("user authenticated:  g-5", Engine.Log);
		Assert.True(PlayFabController.Instance.LoggedIn());
		Assert.Equal(Account("g-5").PlayFabId, PlayFabController.Instance.PlayFabId);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J16_DeviceAccountLoginMakesTheCloudAccountAndFirstSave()
	{
		// Set before the start, so the sign-in made while the game loads already finds g-16 and
		// the first cloud login creates the account.
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-16");
		GameScene.Start();
		GameScene.PlayIntro();
		PlayFabAccount a = Account("g-16");
		Assert.Contains("(new PlayFab account " + a.PlayFabId + " created)", Engine.Log);
		// The new account's PlayFab id and the Google id both go into the local save, and a first
		// cloud save is made at once, so its time is no longer MinValue.
		Assert.Equal(a.PlayFabId, GameScene.G.PlayFabID.ToString());
		Assert.Equal("g-16", GameScene.G.GameSaveUniqueId.ToString());
		Assert.NotEqual(DateTime.MinValue, GameScene.G.LastCloudSaveTime);
		Assert.Equal("g-16", CloudSave("g-16").GameSaveUniqueId.ToString());
		Assert.Equal("Last cloud save: " + GameScene.G.LastCloudSaveTime.ToString("yyyy-MM-dd HH:mm"), OpenSaveGames().CloudSaveLabel.text);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J15_CloudSyncEveryFiveMinutes()
	{
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-15");
		GameScene.Start();
		GameScene.PlayIntro();
		GameScene.G.UpdateSlurpies(40, true, false);
		// 280 one-second frames stay short of the five-minute sync, so the cloud copy still holds
		// the 0 slurpies of the first save; 25 more (305 s in all) pass the mark and the sync
		// writes the 40.
		GameScene.Step(280f, 1f);
		Assert.Equal(0d, (double)CloudSave("g-15").DerpySlurps);
		GameScene.Step(25f, 1f);
		Assert.Equal(40d, (double)CloudSave("g-15").DerpySlurps);
		Assert.Contains("local save has more or same progress as cloud, allowing overwrite.", Engine.Log);
		NoCloudExceptions();
	}

	[Fact]
	public void J15_RulesWithoutSignInOrSession()
	{
		// no Google Play: every 5 minutes it tries to log in again, and can't
		GameScene.Start();
		GameScene.PlayIntro();
		// 305 s cover one sync attempt; without a sign-in it only logs the warning and no account
		// is stored.
		GameScene.Step(305f, 1f);
		Assert.Contains("Warning: LoginAndSyncWithGoogleAccount() should only be called after authenticating user", Engine.Log);
		Assert.Empty(PlayFabLocalStore.Load());

		// the session ended on the server side: the sync logs in again and saves
		Dispose();
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-15");
		GameScene.Start();
		GameScene.PlayIntro();
		// Ended after the intro, so the login at start has succeeded and only the session is gone
		// when the sync comes round.
		PlayFabClientAPI.EndSessionForTest();
		GameScene.G.UpdateSlurpies(40, true, false);
		GameScene.Step(305f, 1f);
		Assert.Contains("player not authenticated. trying to log back in", Engine.Log);
		// The re-login finds the account made at start instead of creating a second one.
		Assert.Contains("(found existing PlayFab account " + Account("g-15").PlayFabId + ")", Engine.Log);
		Assert.Equal(40d, (double)CloudSave("g-15").DerpySlurps);
		NoCloudExceptions();
	}

	[Fact]
	public void CloudSaveFromOneRunIsLoadedInTheNext()
	{
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-1");
		GameScene.Start();
		GameScene.PlayIntro();
		GameScene.G.UpdateSlurpies(77, true, false);
		OpenSaveGames().CloudSaveButtonPressed();
		Assert.True(Toasted("Cloud Saved."));
		Assert.Equal(77d, (double)CloudSave("g-1").DerpySlurps);

		// next run on a new device: no local save, the same Google account
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		Dispose();
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-1");
		GameScene.Start(keepData: true);
		// The cloud copy, with more progress than the blank new game, replaces it while the splash
		// is still up.
		Assert.True(GameScene.Until(() => GameScene.G.DerpySlurps == 77, 5f));
		Assert.Contains("cloud game state has more progress than current, loading it.", Engine.Log);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<IntroController>());
		GameScene.PlayIntro();
		Assert.Equal(77d, (double)GameScene.G.DerpySlurps);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J19_UsernameLoginFromTheSaveGamesPanel()
	{
		GameScene.Start();
		var accounts = PlayFabLocalStore.Load();
		// An account made straight in the store with no sign-in behind it; the account setting is
		// unset, so the username login below is the only way in.
		PlayFabAccount a = PlayFabLocalStore.NewAccount(accounts);
		a.CustomId = "g-19";
		a.Username = "alice";
		a.PasswordHash = PlayFabLocalStore.HashPassword("secret");
		PlayFabLocalStore.Save(accounts);
		GameScene.PlayIntro();

		CloudLoginController login = OpenCloudLogin();
		Assert.Null(UnityEngine.Object.FindObjectOfType<SaveGamesPanelController>());
		login.UsernameInput.value = "alice";
		login.PasswordInput.value = "wrong";
		login.LoginButtonPressed();
		// The status text and the hidden form show at once; the answer comes on the next frame and
		// the form returns within 2.5 s.
		Assert.Equal("Logging in ...", login.StatusLabel.text);
		Assert.False(login.HideableUI.activeSelf);
		GameScene.Step(0.1f);
		Assert.Equal("Invalid username or password", login.StatusLabel.text);
		GameScene.Step(2.5f);
		Assert.True(login.HideableUI.activeSelf);

		login.UsernameInput.value = "nobody";
		login.PasswordInput.value = "secret";
		login.LoginButtonPressed();
		GameScene.Step(0.1f);
		Assert.Equal("User not found", login.StatusLabel.text);
		GameScene.Step(2.5f);

		login.UsernameInput.value = "alice";
		login.PasswordInput.value = "secret";
		login.LoginButtonPressed();
		GameScene.Step(0.1f);
		Assert.Equal("Logged In!", login.StatusLabel.text);
		GameScene.Step(2.5f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<CloudLoginController>());
		// A username login takes over the account's PlayFab id, and its custom id becomes the
		// save's unique id.
		Assert.Equal(a.PlayFabId, PlayFabController.Instance.PlayFabId);
		Assert.Equal("g-19", GameScene.G.GameSaveUniqueId.ToString());
		// without Google Play this login doesn't sync
		Assert.Equal("Last cloud save: never", OpenSaveGames().CloudSaveLabel.text);
		Assert.Empty(Account("g-19").Data);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J20_SignUpFromTheLoginPanel()
	{
		// The sign-in at start makes the g-20 account and its session; the sign-up later adds to
		// that same account.
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-20");
		GameScene.Start();
		GameScene.PlayIntro();
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", null);  // signed out of Google Play: the PlayFab session stays

		CloudLoginController login = OpenCloudLogin();
		login.UsernameInput.value = "alice";
		login.PasswordInput.value = "secret";
		// Sign-up swaps the login panel for the setup panel and carries the typed username and
		// password over.
		login.SignUpButonPressed();
		CloudSaveSetupController setup = Open<CloudSaveSetupController>();
		Assert.Null(UnityEngine.Object.FindObjectOfType<CloudLoginController>());
		Assert.Equal("alice", setup.UsernameInput.value);
		Assert.Equal("secret", setup.PasswordInput.value);
		setup.EmailInput.value = "alice@example.org";
		// Link adds username, password and email to the account of the current session, which is
		// why g-20 receives them.
		setup.LinkButtonPressed();
		Assert.Equal("Connecting ...", setup.StatusLabel.text);
		GameScene.Step(0.1f);
		Assert.Equal("Signed Up!", setup.StatusLabel.text);
		GameScene.Step(2.5f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<CloudSaveSetupController>());
		PlayFabAccount a = Account("g-20");
		Assert.Equal("alice", a.Username);
		Assert.Equal(PlayFabLocalStore.HashPassword("secret"), a.PasswordHash);
		Assert.Equal("alice@example.org", a.Email);

		// the panel opens again with its Link button usable
		OpenCloudLogin().SignUpButonPressed();
		// After a successful sign-up the panel must open again with Link enabled.
		Assert.True(Open<CloudSaveSetupController>().LinkButton.isEnabled);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J20_RulesSignUpErrorsAndAccountRecovery()
	{
		GameScene.Start();
		var accounts = PlayFabLocalStore.Load();
		// An account known by username and email only; with no sign-in there is no session for
		// Link to use.
		PlayFabAccount a = PlayFabLocalStore.NewAccount(accounts);
		a.Username = "alice";
		a.Email = "alice@example.org";
		PlayFabLocalStore.Save(accounts);
		GameScene.PlayIntro();

		// no session to add a username to: the error reaches the player, the form comes back
		CloudLoginController login = OpenCloudLogin();
		login.SignUpButonPressed();
		CloudSaveSetupController setup = Open<CloudSaveSetupController>();
		setup.UsernameInput.value = "bob";
		setup.LinkButtonPressed();
		// The button is off while the request runs and on again, with the inputs, after the error
		// has been shown.
		Assert.False(setup.LinkButton.isEnabled);
		GameScene.Step(0.1f);
		Assert.Equal("Must be logged in to call this method", setup.StatusLabel.text);
		GameScene.Step(2.5f);
		Assert.True(setup.InputGrid.activeSelf);
		Assert.True(setup.LinkButton.isEnabled);
		setup.CloseButtonPressed();

		// recovery: the known address is reported as the code reports it (form back after 2 s)
		login = OpenCloudLogin();
		login.EmailInput.value = "nobody@example.org";
		login.AccountRecoveryButtonPressed();
		GameScene.Step(0.1f);
		Assert.Equal("No account with that email address", login.StatusLabel.text);
		GameScene.Step(2.5f);
		// This address differs from the stored one only in letter case and still finds alice.
		login.EmailInput.value = "ALICE@example.org";
		login.AccountRecoveryButtonPressed();
		GameScene.Step(0.1f);
		Assert.Equal("Account recovery email initiated.", login.StatusLabel.text);
		GameScene.Step(2.5f);
		Assert.True(login.HideableUI.activeSelf);
		Assert.Contains("account recovery requested for alice (no mail is sent from this machine)", Engine.Log);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J21_GiftInTheAccountInventoryIsClaimedByTapping()
	{
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-21");
		GameScene.Start();
		GameScene.PlayIntro();
		ShopItemData slurpies = DataController.Instance.GameData.ShopItems.Find(i => i.ShopItemType == SHOP_ITEM_TYPE.SLURPIES);
		// Granted after the login; the cloud save pressed below is what finds it and spawns the
		// gift.
		PlayFabLocalStore.GrantItem(Account("g-21").PlayFabId, slurpies.IAPID);
		double before = GameScene.G.DerpySlurps;

		OpenSaveGames().CloudSaveButtonPressed();
		GameScene.Step(1f);
		GiftSpawnController gift = UnityEngine.Object.FindObjectsOfType<GiftSpawnController>().Single();
		gift.GiftButtonPressed();
		GameScene.Step(2f);
		// A tap consumes the inventory item, pays its quantity and removes the gift, and the toast
		// repeats the quantity.
		Assert.Equal(before + slurpies.Quantity, (double)GameScene.G.DerpySlurps);
		Assert.Empty(Account("g-21").Inventory);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<GiftSpawnController>());
		Assert.True(Toasted(slurpies.Quantity + " Slurpies Gifted!"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J21_RulesOneGiftPerItemUnknownItemsAndItemsGoneElsewhere()
	{
		Environment.SetEnvironmentVariable("GAME_PLAYER_ACCOUNT", "g-21");
		GameScene.Start();
		GameScene.PlayIntro();
		string id = Account("g-21").PlayFabId;
		string slurpies = DataController.Instance.GameData.ShopItems.Find(i => i.ShopItemType == SHOP_ITEM_TYPE.SLURPIES).IAPID;
		string instance = PlayFabLocalStore.GrantItem(id, slurpies);
		PlayFabLocalStore.GrantItem(id, "no-such-item");
		double before = GameScene.G.DerpySlurps;

		// two cloud saves: one gift for the item, none for the unknown one
		SaveGamesPanelController panel = OpenSaveGames();
		panel.CloudSaveButtonPressed();
		GameScene.Step(1f);
		panel.CloudSaveButtonPressed();
		GameScene.Step(1f);
		Assert.Contains("Warning: something has gone very wrong with gift item: no-such-item", Engine.Log);
		// Two saves scan the inventory twice, yet exactly one gift shows, for the granted
		// instance, and none for the unknown id.
		GiftSpawnController gift = UnityEngine.Object.FindObjectsOfType<GiftSpawnController>().Single();
		Assert.Equal(instance, gift.playfabConsumableItem.ItemInstanceId);

		// consumed on another device meanwhile: tapping grants nothing
		var accounts = PlayFabLocalStore.Load();
		// Taking the item out of the store is as if another device used it while the gift was
		// still on screen.
		accounts[id].Inventory.RemoveAll(i => i.ItemInstanceId == instance);
		PlayFabLocalStore.Save(accounts);
		gift.GiftButtonPressed();
		GameScene.Step(2f);
		Assert.Contains("Warning: failed to consume player inventory item: Item not found", Engine.Log);
		Assert.Equal(before, (double)GameScene.G.DerpySlurps);
		Assert.Empty(Engine.Exceptions);
	}
}
