// One short test a job of ../shared/JOBS.md, in its order, then the rules the jobs rest on.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Facebook.Unity;
using InitScriptName;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds a new App, which clears all static state and gives the game its own prefs,
/// accounts and graph files, with the sample graph optionally edited by one of the helpers below.
/// It then starts a scene, drives it with typed commands such as click, toggle, wait, load and
/// pause, and checks the results in PlayerPrefs, InitScript's static fields, the texts and pictures
/// of active objects, the PlayFab player's data and the requests and posts recorded in FB.Graph.
/// Graph edits take effect only when the App writes the file, so a returning-player test quits
/// first and then rewrites the graph before starting again.
/// </summary>
public class JobTests
{
	/// <summary>
	/// A stored Facebook session with these two permissions; tests that pass this start logged in
	/// without clicking FBLogin, as the logout test checks.
	/// </summary>
	static void SavedSession (JsonObject graph)
	{
		graph ["saved_session"] = new JsonArray ("public_profile", "user_friends");
	}

	// A slow network: each Graph API answer takes longer than any of the screens' waits.
	static void Slow (JsonObject graph)
	{
		SavedSession (graph);
		graph ["latency"] = 21;
	}

	static string Text (string name)
	{
		// GameObject.Find gives null for a missing or inactive object, so this throws there; only
		// the object's first Text is read.
		return GameObject.Find (name).GetComponent<Text> ().text;
	}

	static string[] Sent ()
	{
		// Each request the graph recorded, as recipient and data joined by a colon, so an invite
		// with empty data reads as "inv-2001:".
		return FB.Graph ["sent_requests"].AsArray ().Select (r => r ["to"] + ":" + r ["data"]).ToArray ();
	}

	static List<string> Permissions ()
	{
		// Read right after the call, so the checks rely on the answer arriving before
		// GetPermissions returns; an error leaves null.
		List<string> permissions = null;
		FacebookManager.Instance.GetPermissions (p => permissions = p, error => { });
		return permissions;
	}

	[Fact]
	public void FirstLaunchSetsTheDefaultsAndASecondStartKeepsWhatWasSaved ()
	{
		App app = new App ().Start ();
		// A missing key reads -1, so a fresh app must have written every one of these: Launched 1,
		// Coins 10000, level 0, xp 10, Music 1, Sound 1.
		Assert.Equal (new [] { 1, 10000, 0, 10, 1, 1 }, new [] { "Launched", "Coins", "level", "xp", "Music", "Sound" }.Select (k => PlayerPrefs.GetInt (k, -1)));
		Assert.Equal (0f, PlayerPrefs.GetFloat ("level_progress", -1));
		InitScript.Instance.SetCoins (42);
		// Quit saves PlayerPrefs and resets the statics, so the 42 must come back from the prefs
		// file, as in a new process.
		app.Quit ().Start ();
		Assert.Equal (42, InitScript.Coins);
	}

	[Fact]
	public void PlayOfflineOpensTheLoginPanelAndReadsTheGameFromTheDevice ()
	{
		App app = new App ();
		// With Launched already 1, the values below are expected back unchanged instead of the
		// first-launch defaults.
		PlayerPrefs.SetInt ("Launched", 1);
		PlayerPrefs.SetInt ("Coins", 700);
		PlayerPrefs.SetInt ("level", 3);
		PlayerPrefs.SetInt ("xp", 40);
		PlayerPrefs.SetFloat ("level_progress", .5f);
		bool loaded = false;
		// Subscribed before Start so the notice sent while starting is caught; each new App clears
		// this event field.
		InitScript.OnGetUserData += () => loaded = true;
		app.Start ();
		Assert.NotNull (GameObject.Find ("FacebookLoginPanel"));
		Assert.Equal ((700, 3, 40, .5f, true), (InitScript.Coins, InitScript.level, InitScript.xp, InitScript.levelProgress, loaded));
	}

	[Fact]
	public void FacebookLoginOfANewPlayerMakesAPlayFabAccount ()
	{
		new App ().Start ().Do ("click FBLogin");
		// The login button stays disabled once the login has gone through.
		Assert.False (GameObject.Find ("MobileLoginManager").GetComponent<MobileLoginManager> ().loginFBButton.GetComponent<Button> ().interactable);
		// The new account gets the device's defaults, every value stored as a string.
		Assert.Equal (new Dictionary<string, string> { ["coins"] = "10000", ["player_name"] = "Alice Smith", ["level"] = "0", ["level_progress"] = "0", ["xp"] = "10" }, App.PlayFabData ());
		Assert.Null (GameObject.Find ("FacebookLoginPanel"));
	}

	[Fact]
	public void ReturningPlayerWithASavedSessionLoadsTheGameFromPlayFabAndEarnsFreeCoins ()
	{
		App app = new App ().Start ().Do ("click FBLogin");
		// Level 4 is saved to PlayFab; the second start loads it back and 10000 plus 1000 free
		// coins gives 11000, and loading the Lobby again earns another 1000, giving 12000.
		InitScript.Instance.SetLevel (4);
		PersistenceManager.Save ();
		app.Quit ().Graph (SavedSession).Start ();
		Assert.Equal ((4, 11000), (InitScript.level, InitScript.Coins));
		Assert.Equal ("11000", App.PlayFabData () ["coins"]);
		app.Do ("load Lobby");
		Assert.Equal ("12000", App.PlayFabData () ["coins"]);
	}

	[Fact]
	public void LoginFailures ()
	{
		// A cancelled Facebook login makes no PlayFab account, so no one is logged in there.
		new App (graph => graph ["login_error"] = "User cancelled login").Start ().Do ("click FBLogin");
		Assert.Null (App.PlayFabData ());

		// Cancelled dialogs leave the login button clickable for another try.
		new App (graph => graph ["cancel_dialogs"] = true).Start ().Do ("click FBLogin");
		Assert.True (GameObject.Find ("FBLogin").GetComponent<Button> ().interactable);

		App app = new App ();
		// The token is mapped to a banned PlayFab account, so the PlayFab login fails and Facebook
		// is expected to be logged out too.
		System.IO.File.WriteAllText (app.AccountsFile, "{\"fb-token-1001\":{\"PlayFabId\":\"1\",\"Banned\":true}}");
		app.Start ().Do ("click FBLogin");
		Assert.False (FB.IsLoggedIn);
	}

	[Fact]
	public void SocialMenuOpensAndClosesItsPanelsWithTheClickSound ()
	{
		// Hiding or closing the login panel both leave the app invites panel showing.
		new App ().Start ().Do ("click HideLoginPanel", "click ShowAppInvitesPanel");
		Assert.Null (GameObject.Find ("FacebookLoginPanel"));
		Assert.NotNull (GameObject.Find ("AppInvitesPanel"));

		App app = new App ().Start ().Do ("click CloseLoginPanel");
		Assert.Null (GameObject.Find ("FacebookLoginPanel"));
		Assert.NotNull (GameObject.Find ("AppInvitesPanel"));
		app.Do ("click ShowAppRequestsPanel", "click ShowSendGiftsPanel", "click DisplaySocialUI", "click InviteFriendsButton", "click FriendsLeaderboardButton");
		foreach (string panel in new [] { "AppRequestsPanel", "SendGiftsPanel", "InvitableFriendsPanel", "FriendsLeaderboardPanel" })
			Assert.NotNull (GameObject.Find (panel));
		app.Do ("click CloseMenu");
		Assert.Null (GameObject.Find ("SocialComponents"));
		// Console output goes to the newest App's log, so only the second app's seven clicks are
		// counted, five of which play the click sound.
		Assert.Equal (5, Regex.Matches (app.Log.ToString (), "PlayOneShot click").Count);
	}

	[Fact]
	public void FriendsLeaderboardShowsOneRowPerScoreHighestFirst ()
	{
		new App (SavedSession).Start ().Do ("click DisplaySocialUI", "click FriendsLeaderboardButton", "wait 5");
		// Texts come row by row as rank, name and score, highest score first; pictures are named
		// by the user id they show.
		Assert.Equal (new [] { "1", "Carol White", "500", "2", "Bob Jones", "300", "3", "Alice Smith", "120" }, App.Texts ("Panel_ScrollView"));
		Assert.Equal (new [] { "1003", "1002", "1001" }, App.Pictures ("Panel_ScrollView"));

		// With the slow graph the pictures still arrive in the same order once the wait is long
		// enough.
		new App (Slow).Start ().Do ("click DisplaySocialUI", "click FriendsLeaderboardButton", "wait 45");
		Assert.Equal (new [] { "1003", "1002", "1001" }, App.Pictures ("Panel_ScrollView"));
	}

	[Fact]
	public void CanvasSceneLogsInWithPublishPermissionsAndShowsThePlayerAndTheLeaderboard ()
	{
		// The Canvas scene logs in by itself with publish permission and removes its preloader.
		new App ().Start ("Canvas").Do ("wait 5");
		Assert.Null (GameObject.Find ("Preloader"));
		Assert.Contains ("publish_actions", Permissions ());
		Assert.Equal ("Alice Smith", Text ("NameText"));
		Assert.Contains ("/1001/picture", App.Pictures ("UserPic").Single ());
		Assert.Equal (new [] { "1", "Carol White", "500", "2", "Bob Jones", "300", "3", "Alice Smith", "120" }, App.Texts ("FriendsListPanel_ScrollView"));
		Assert.Equal ("10000", App.PlayFabData () ["coins"]);

		// No saved session here, only the slow graph, and the friends' pictures still fill in.
		new App (graph => graph ["latency"] = 21).Start ("Canvas").Do ("wait 45");
		Assert.Equal (new [] { "1003", "1002", "1001" }, App.Pictures ("FriendsListPanel_ScrollView"));
	}

	[Fact]
	public void InviteSendsOneRequestToExactlyTheTickedFriends ()
	{
		App app = new App (SavedSession).Start ().Do ("click DisplaySocialUI", "click InviteFriendsButton", "wait 20");
		// Invite becomes clickable once the invitable friends have loaded.
		Assert.True (GameObject.Find ("Invite").GetComponent<Button> ().interactable);
		Assert.Equal (new [] { "Dan Brown", "Eve Black", "Fay Green" }, App.Texts ("InvitableFriendsPanel_ScrollView"));
		Assert.Equal ("https://pictures.example/eve.png", App.Pictures ("InvitableFriendsPanel_ScrollView") [1]);
		// SelectAll ticks all three, then toggling inv-2002 unticks it, so one request goes to
		// 2001 and 2003 with empty data.
		app.Do ("toggle SelectAll", "toggle UserIdinv-2002", "click Invite");
		Assert.Equal (new [] { "inv-2001:", "inv-2003:" }, Sent ());

		new App (Slow).Start ().Do ("click DisplaySocialUI", "click InviteFriendsButton", "wait 22");
		Assert.Equal (new [] { "Dan Brown", "Eve Black", "Fay Green" }, App.Texts ("InvitableFriendsPanel_ScrollView"));
	}

	[Fact]
	public void AppInviteEarnsCoinsOnlyOnSuccess ()
	{
		// A successful invite adds 1000 to the PlayFab coins.
		new App (SavedSession).Start ().Do ("click ShowAppInvitesPanel", "click AppInviteFriends");
		Assert.Equal ("11000", App.PlayFabData () ["coins"]);

		// Without a login the invite earns nothing, so coins stay at 10000.
		new App ().Start ().Do ("click ShowAppInvitesPanel", "click AppInviteFriends");
		Assert.Equal (10000, InitScript.Coins);

		// A cancelled invite dialog earns nothing.
		new App (graph => { SavedSession (graph); graph ["cancel_dialogs"] = true; }).Start ().Do ("click ShowAppInvitesPanel", "click AppInviteFriends");
		Assert.Equal ("10000", App.PlayFabData () ["coins"]);
	}

	[Fact]
	public void SendGiftsSendsAGiftRequestToTheTickedFriends ()
	{
		// 1002 is ticked twice and so ends unticked, leaving the gift for 1003 only; friend names
		// start with a space.
		new App (SavedSession).Start ().Do ("click ShowSendGiftsPanel", "wait 5", "toggle UserId1002", "toggle UserId1003", "toggle UserId1002", "click SendGifts");
		Assert.Equal (new [] { " Bob Jones", " Carol White" }, App.Texts ("AskLivesPanel_ScrollView"));
		Assert.Equal (new [] { "1003:sendgift" }, Sent ());

		new App (Slow).Start ().Do ("click ShowSendGiftsPanel", "wait 45");
		Assert.Equal (new [] { "1002", "1003" }, App.Pictures ("AskLivesPanel_ScrollView"));
	}

	[Fact]
	public void AskLivesSendsALifeRequestToTheTickedFriends ()
	{
		// Only the ticked 1002 is asked, though both friends are listed.
		new App (SavedSession).Start ().Do ("click ShowAskLivesPanel", "wait 10", "toggle UserId1002", "click AskLives");
		Assert.Equal (new [] { "1002", "1003" }, App.Pictures ("AskLivesPanel_ScrollView"));
		Assert.Equal (new [] { "1002:askforlife" }, Sent ());

		new App (Slow).Start ().Do ("click ShowAskLivesPanel", "wait 45");
		Assert.Equal (new [] { "1002", "1003" }, App.Pictures ("AskLivesPanel_ScrollView"));
	}

	[Fact]
	public void AcceptingGiftsAddsCoinsForGiftsOnlyAndDeletesThem ()
	{
		App app = new App (SavedSession).Start ().Do ("click ShowAppRequestsPanel", "wait 5");
		// Request 5001 is a gift from Bob, with a gift picture; 5002 from Carol is not.
		Assert.Equal (new [] { "Bob Jones send you free gift!", "Carol White" }, App.Texts ("RequestListPanel_ScrollView"));
		Assert.Equal (new [] { "1002", "gift", "1003" }, App.Pictures ("RequestListPanel_ScrollView"));
		// Both are ticked, but only the gift adds coins: 10000 + 100 = 10100; the panel then
		// closes.
		app.Do ("toggle ObjectRequestId5001", "toggle ObjectRequestId5002", "click AcceptRequest");
		Assert.Equal ("10100", App.PlayFabData () ["coins"]);
		Assert.Null (GameObject.Find ("AppRequestsPanel"));
		app.Do ("click ShowAppRequestsPanel", "wait 5");
		// Reopened, only Carol's request is left, so the accepted gift was deleted and the other
		// kept.
		Assert.Equal (new [] { "Carol White" }, App.Texts ("RequestListPanel_ScrollView"));

		// A tick on a closed panel must not carry over: had it, the second toggle would untick
		// 5001 and coins would stay at 10000.
		app = new App (SavedSession).Start ().Do ("click ShowAppRequestsPanel", "wait 5", "toggle ObjectRequestId5001", "click CloseAppRequestsPanel");
		app.Do ("click ShowAppRequestsPanel", "wait 5", "toggle ObjectRequestId5001", "click AcceptRequest");
		Assert.Equal ("10100", App.PlayFabData () ["coins"]);

		new App (Slow).Start ().Do ("click ShowAppRequestsPanel", "wait 45");
		Assert.Equal (new [] { "1002", "gift", "1003" }, App.Pictures ("RequestListPanel_ScrollView"));
	}

	[Fact]
	public void SharePostsTheOpenLevelOrSaysItCouldNot ()
	{
		App app = new App ();
		// The share text names the open level stored on the device.
		PlayerPrefs.SetInt ("OpenLevel", 7);
		app.Start ().Do ("click SharePostToFacebook");
		Assert.StartsWith ("I just unlocked level 7 ", (string)FB.Graph ["posts"] [0] ["description"]);
		Assert.Equal ("Posted to Facebook!", Text ("MessageText"));
		Assert.Null (GameObject.Find ("SharePanel"));

		// With publish_actions declined the post fails and says so.
		new App (graph => graph ["declined_permissions"] = new JsonArray ("publish_actions")).Start ().Do ("click SharePostToFacebook");
		Assert.Equal ("Unable to post", Text ("MessageText"));
	}

	[Fact]
	public void CoinsAreSavedToTheDeviceOfflineAndToPlayFabWhenLoggedIn ()
	{
		App app = new App ().Start ();
		InitScript.Instance.SetCoins (50);
		InitScript.Instance.AddCoins (5);
		InitScript.Instance.SpendCoins (10);
		// 50 + 5 - 10 = 45 is written to the device while offline.
		Assert.Equal (45, PlayerPrefs.GetInt ("Coins"));
		Assert.Contains ("PlayOneShot coins", app.Log.ToString ());
		app.Do ("click FBLogin");
		// Logged in, the spend goes to PlayFab (45 - 5 = 40) while the device keeps 45.
		InitScript.Instance.SpendCoins (5);
		Assert.Equal ("40", App.PlayFabData () ["coins"]);
		Assert.Equal (45, PlayerPrefs.GetInt ("Coins"));
	}

	[Fact]
	public void ProgressIsSavedToTheDeviceOfflineAndToPlayFabWhenLoggedIn ()
	{
		App app = new App ().Start ();
		InitScript init = InitScript.Instance;
		init.SetLevel (3);
		init.AddXp (5);
		init.SetLevelProgress (.25f);
		init.AddLevelProgress (.25f);
		PersistenceManager.Save ();
		// xp 10 + 5 = 15 and progress .25 + .25 = .5 are written to the device.
		Assert.Equal ((3, 15, .5f), (PlayerPrefs.GetInt ("level"), PlayerPrefs.GetInt ("xp"), PlayerPrefs.GetFloat ("level_progress")));
		app.Do ("click FBLogin");
		// A purchase of 200 on top of the account's 10000 gives 10200 in PlayFab.
		InitScript.waitedPurchaseCoins = 200;
		init.PurchaseSucceded ();
		init.SetLevel (4);
		PersistenceManager.Save ();
		Assert.Equal (new Dictionary<string, string> { ["coins"] = "10200", ["player_name"] = "Alice Smith", ["level"] = "4", ["level_progress"] = "0.5", ["xp"] = "15" }, App.PlayFabData ());
	}

	[Fact]
	public void PauseAndExitSaveTheFreeCoinsTimerTheExitDateAndTheGame ()
	{
		App app = new App ();
		// The stored 30 must be replaced by the in-memory 12 when the pause saves.
		PlayerPrefs.SetFloat ("FreeCoinsTimer", 30);
		app.Start ();
		InitScript.FreeCoinsTimer = 12;
		InitScript.Coins = 5;
		app.Do ("pause");
		Assert.Equal ((12f, 5), (PlayerPrefs.GetFloat ("FreeCoinsTimer"), PlayerPrefs.GetInt ("Coins")));
		Assert.NotEqual ("", PlayerPrefs.GetString ("DateOfExit"));
		InitScript.FreeCoinsTimer = 9;
		app.Quit ();
		// Quit saves the timer again, now 9.
		Assert.Equal (9f, PlayerPrefs.GetFloat ("FreeCoinsTimer"));
	}

	[Fact]
	public void EachLogoutEndsTheFacebookSession ()
	{
		// Both logout buttons and the direct call must each end the session.
		foreach (string logout in new [] { "click Logout", "click CallFBLogout" }) {
			new App (SavedSession).Start ().Do (logout);
			Assert.False (FB.IsLoggedIn);
		}
		new App (SavedSession).Start ();
		FacebookManager.Instance.Logout ();
		Assert.False (FB.IsLoggedIn);
	}

	[Fact]
	public void ScoresPermissionsAndPicturesWithNoScreen ()
	{
		new App ().Start ();
		FacebookManager facebook = FacebookManager.Instance;
		// Granting publish_actions lets the score be posted; the 900 then leads the scores under
		// the player's id 1001.
		facebook.LoginWithPublish (new List<string> { "publish_actions" }, () => { }, error => { });
		facebook.PostScore (900, () => { }, error => { });
		List<Facebook.LeaderboardEntry> scores = null;
		facebook.RequestScores (s => scores = s, error => { });
		Assert.Equal (("1001", 900), (scores [0].Id, scores [0].Score));
		// Without a saved session the only permission held is the one just asked for.
		Assert.Equal (new [] { "publish_actions" }, Permissions ());
		Texture2D first = null, second = null;
		facebook.RequestPicture ("1002", 50, 50, false, t => first = t, error => { });
		facebook.Logout ();
		facebook.RequestPicture ("1002", 50, 50, false, t => second = t, error => { });
		// The same texture after logout shows that pictures are cached past the session.
		Assert.Same (first, second);
	}

	[Fact]
	public void AResponseWithoutFriendsGivesNoneAndAMissingScoreBecomesZero ()
	{
		new App (graph => {
			SavedSession (graph);
			graph.Remove ("friends");
			// The first score entry loses its score, and the test expects that entry to be 1002's.
			graph ["scores"] [0].AsObject ().Remove ("score");
		}).Start ();
		List<Facebook.Profile> friends = null;
		List<Facebook.LeaderboardEntry> scores = null;
		FacebookManager.Instance.RequestFriends (f => friends = f, error => { });
		FacebookManager.Instance.RequestScores (s => scores = s, error => { });
		// A missing friends list gives an empty list, not null.
		Assert.Empty (friends);
		Assert.Equal (0, scores.Single (s => s.Id == "1002").Score);
	}
}
