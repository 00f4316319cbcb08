using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using InitScriptName;
using Facebook;
using Facebook.MiniJSON;
using Facebook.Unity;
using PlayFab.ClientModels;
using PlayFab;
using PlayFab.Json;

/// <summary>
/// Drives startup login: initializes Facebook, logs in if needed, links the Facebook account to
/// PlayFab, then shows the player's name, picture and friends leaderboard.
/// </summary>
public class CanvasManager : MonoBehaviour {

	public static string PlayFabId;
	public GameObject Preloader;
	public Text nameText;
	protected string fbName;
	protected Texture2D profilePic;

	public Image userPic;

	private List<LeaderboardEntry> mLeaderboard = null;
	private GameObject instantiatedEntry;
	private int entrycount;
	private int picturesPending;
	public GameObject prefabEntry;

	void Awake() {
		// Set in Awake so the title id is already in place when Start runs InitLogin, which passes
		// PlayFabSettings.TitleId in the login request.
		PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID"; 

		// The preloader stays visible until a login path calls HidePreloader; if Facebook login
		// never succeeds it stays up.
		ShowPreloader();

	}

	void Start () {

		InitLogin();
	}

	public void ShowPreloader() {

		Preloader.gameObject.SetActive(true);
	}

	private void HidePreloader() {
		Debug.Log("HidePreloader");
		Preloader.gameObject.SetActive(false);
	}

	/// <summary>
	/// The leaderboard request starts right away and does not wait for the profile callback; the
	/// two run side by side.
	/// </summary>
	private void ShowUserProfile() {
		FacebookManager.Instance.RequestPlayerInfo( profile => {
			Debug.Log("name: " + profile.FirstName + " " + profile.LastName);
			// Store fb user name to send to playfab
			fbName = profile.FirstName + " " + profile.LastName;
			// Set UI text to users fb name
			nameText.text = fbName;
			// Call coroutine to display users image
			StartCoroutine(DisplayProfilePicture());

		}, delegate (string reason) {});
		// Populate leaderboard with FB friends
		CallFriendsLeaderboard ();
	}

	private void CallFriendsLeaderboard() {
		Debug.Log ("CallFriendsLeaderboard");
		// this should show leaderboard for friends (not only yourself). This will also work for facebook login!
		if (FacebookManager.Instance.LoggedIn) {
			FacebookManager.Instance.RequestScores( leaderboard => {
				foreach (var l in leaderboard) {
					// RankLoc follows arrival order, and entrycount is a field that carries over
					// between calls, e.g. two calls of 3 entries give 0-2, then 3-5.
					l.RankLoc = entrycount;
					entrycount++;
				}
				// Store friends leaderboard list data to use in leaderboard display
				mLeaderboard = leaderboard;
				// Set before any picture request, and every request decrements it exactly once on
				// success or failure, so it reaches 0 only when all have answered. An empty list
				// gives 0, and the UI builds with no entries.
				picturesPending = mLeaderboard.Count;
				// cycle through leaderboard entries from FB to retrieve friends profile pictures
				foreach (var l in mLeaderboard) {
					// A local copy keeps each callback bound to its own entry.
					var lbEntry = l;

					FacebookManager.Instance.RequestPicture(l.Id, 50, 50, false, texture => {
						lbEntry.Picture = texture;
						picturesPending--;
					}, reason => {
						picturesPending--;
					});
				}
			}, reason => Debug.LogError (reason));
			// Call PopulateUI Coroutine, which waits until the leaderboard data and its pictures have returned.
			StartCoroutine("PopulateUI");
		}
	}

	/// <summary>
	/// Polls once per frame. mLeaderboard is only assigned when scores arrive, so the loop ends
	/// only after a successful scores reply and all of its picture replies.
	/// </summary>
	IEnumerator PopulateUI() {
		Debug.Log ("PopulateUI");
		while (mLeaderboard == null || picturesPending > 0)
			yield return null;
		LoadFBLeaderboardEntries ();
	}
		
	private void LoadFBLeaderboardEntries() {
		// Check for the existence of friend leaderboard list we getting from FB
		if (mLeaderboard != null) {
			// Used to assign rank numbers based on friend list; since friend list is ordered by high scores.
			int i = 0;
			//enumerates through leaderboard to copy all the friends we received from FB back into our script.
			foreach (var l in mLeaderboard) {
				// Displayed rank is the 1-based position in mLeaderboard order, separate from
				// RankLoc.
				i++;
				//this creates an instance of our prefab that has the needed components to display a leaderboard entry. 
				instantiatedEntry = Instantiate(prefabEntry, this.transform.position, this.transform.rotation) as GameObject;
				//Grabs our scroll content panel
				instantiatedEntry.transform.SetParent(GameObject.Find("FriendsListPanel_ScrollView").transform,false);
				//this allows us to edit text within the entry
				var textElements = instantiatedEntry.GetComponentsInChildren<Text>();
				// The prefab must yield at least two Image components, the second being the
				// picture slot, and three Text components in the order rank, name, score.
				var imageElements = instantiatedEntry.GetComponentsInChildren<Image>();
				//this allows us to edit the entry picture
				if (l.Picture != null)
					imageElements [1].sprite = Sprite.Create(l.Picture, new Rect(0, 0, 50, 50),  new Vector2(0.5f,0.5f));
				//their rank and name
				textElements[0].text = ""+i;
				textElements[1].text = ""+l.Name;
				//their score
				textElements[2].text = ""+l.Score;
				//this renames the instance of the entry to be readable.
				instantiatedEntry.name = "Entry"+i;
			}
		} else {
			Debug.LogError("friend leaderboard still not loaded from FB servers. Edit WaitForSeconds above to longer period.");
		}
	}

	private void InitLogin() {
		
		Debug.Log("InitLogin...");
		var fbMgr = FacebookManager.Instance;
		// Only the first call initializes Facebook. Later calls skip both Facebook and PlayFab
		// login and load game data straight away.
		if (!fbMgr.InitCalled) {
			fbMgr.Initialize(() => {
				// Check existance of a user in facebook by checking is Login is true. If user not login, login with fb.
				if (fbMgr.LoggedIn) {
					Debug.Log("Already logged in");
					// Hide preloader after the loading is done!
					HidePreloader ();
					ShowUserProfile ();
					// If FB login is true, send token to PlayFab connect logic
					LoginWithFacebook (AccessToken.CurrentAccessToken.TokenString);
				} else {
					Debug.Log("Not yet login!");
					FB.ActivateApp();
					FBLogin();
				} 
			});   
		} else {
			Debug.Log("FacebookManager already initialized!");
			HidePreloader ();
			ShowUserProfile ();
			InitScript.Instance.LoadGameData ();
		}

	}

	public void FBLogin() {
		
		Debug.Log("FBLogin");

		// publish_actions is why this path uses LoginWithPublish instead of a read-only login.
		var perms = new List<string>(){"public_profile", "user_friends", "publish_actions"};
		FacebookManager.Instance.LoginWithPublish(perms, () => {
			Debug.Log ("Loggedin successfully");
			HidePreloader ();
			ShowUserProfile ();
			// If FB login is true, send token to PlayFab connect logic
			LoginWithFacebook (AccessToken.CurrentAccessToken.TokenString);
		}, delegate (string reason) {});

	}

	/// <summary>
	/// Runs only for newly created PlayFab accounts. The values match the first-launch defaults in
	/// InitScript.Awake: 10000 coins, level 0, progress 0, xp 10.
	/// </summary>
	private void SetPlayerData() {

		UpdateUserDataRequest request = new UpdateUserDataRequest ();

		request.Data = new Dictionary<string, string> ();
		// Coins count starts at 10000 for new player
		request.Data.Add ("coins", "10000");
		// Facebook name gotten from Facebook on login
		request.Data.Add ("player_name", fbName);
		request.Data.Add ("level", "0");
		request.Data.Add ("level_progress", "0");
		request.Data.Add ("xp", "10");


		PlayFabClientAPI.UpdateUserData (request, result => {
			Debug.Log ("Successfully set player initial data");
		}, error => {
			Debug.Log ("Got error setting player data");
			Debug.Log (error.ErrorDetails);
		});
	}

	private void LoginWithFacebook(string token) {
		Debug.Log ("LoginWithFacebook");

		// CreateAccount makes PlayFab create an account for an unknown Facebook user;
		// OnLoginResult tells the two cases apart by NewlyCreated.
		PlayFabClientAPI.LoginWithFacebook (new LoginWithFacebookRequest () {
			AccessToken = token,
			TitleId = PlayFabSettings.TitleId,
			CreateAccount = true
		}, new PlayFabClientAPI.LoginWithFacebookCallback (OnLoginResult), OnLoginError, null);
	}
	// This method handles the data if Login is Success
	private void OnLoginResult(LoginResult result) {
		Debug.Log ("OnLoginResult");
		// Set global variable PlayFabId
		PlayFabId = result.PlayFabId;
		Debug.Log ("Got PlayFabID: " + PlayFabId);
		// If new account, set player initial data
		if (result.NewlyCreated) {
			Debug.Log ("(new account)");
			// Set player initial data
			SetPlayerData ();
		} else {
			Debug.Log ("(existing account)");
			// Load player game data i.e. PlayFab coins
			InitScript.Instance.LoadGameData ();

		}
	}

	// This method handles the data if Login is Failed
	private void OnLoginError(PlayFabError error) {
		// Initialization of error
		string errorMessage = string.Empty;
		// Check Errors
		if (error.Error == PlayFabErrorCode.InvalidParams && error.ErrorDetails.ContainsKey("Password")){
			errorMessage = "Invalid Password";
		} else if (error.Error == PlayFabErrorCode.InvalidParams && error.ErrorDetails.ContainsKey("Username") || 
			error.Error == PlayFabErrorCode.InvalidUsername){
			errorMessage = "Invalid Username";
		} else if (error.Error == PlayFabErrorCode.AccountNotFound){
			errorMessage = "Account Not Found, you must have a linked PlayFab account. " +
				"Start by registering a new account or using your device id";
		} else if (error.Error == PlayFabErrorCode.AccountBanned){
			errorMessage = "Account Banned";
		} else if (error.Error == PlayFabErrorCode.InvalidUsernameOrPassword){
			errorMessage = "Invalid Username or Password";
		} else {
			errorMessage = string.Format("Error {0}: {1}", error.HttpCode, error.ErrorMessage);
		}
		Debug.LogError (errorMessage);

		// If not login to PlayFab and FB is login, logout from facebook
		if (FB.IsLoggedIn) {
			FacebookManager.Instance.Logout ();
		}

	}

	/// <summary>
	/// Time.timeScale 0 stops time-scaled updates while the game view is hidden; 1 restores normal
	/// speed.
	/// </summary>
	private void OnHideUnity(bool isGameShown) {
		if (!isGameShown) {
			// pause the game - we will need to hide
			Time.timeScale = 0;
		} else {
			// start the game back up - we're getting focus again
			Time.timeScale = 1;
		}
	}
		
	IEnumerator DisplayProfilePicture() {
		Debug.Log ("DisplayProfilePicture");
		if (Facebook.Unity.FB.IsLoggedIn) {
			string url = "https://graph.facebook.com/";
			// To get user picture
			url += Facebook.Unity.AccessToken.CurrentAccessToken.UserId + "/picture";
			// Get access token
			url += "?access_token=" + Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;

			// Here we are setting the url to www and will wait until we get data in www or request to time out.
			WWW www = new WWW(url);
			// Suspends the coroutine until the download finishes or fails.
			yield return www;
			// Getting the user image and storing it in profilePic texture
			profilePic = www.texture;
			www.Dispose ();
			// Assign the user image to the UI image
			userPic.sprite = Sprite.Create(profilePic, new Rect(0, 0, 50, 50),  new Vector2(0, 0));
		}
	}

}
