using UnityEngine;
using Facebook.Unity;
using UnityEngine.UI;
using PlayFab.ClientModels;
using System.Collections.Generic;
using PlayFab;
using InitScriptName;
using UnityEngine.SceneManagement;

/// <summary>
/// Lobby-side login. It does not force a login: without one it shows the Facebook panel and loads
/// local data.
/// </summary>
public class MobileLoginManager : MonoBehaviour {

	public string PlayFabId;
	protected string fbName;

	protected Texture2D profilePic;

	public GameObject loginFBButton;

	void Awake() {
		// Subscribed in Awake, before Start's InitLogin can trigger LoadGameData, so the first
		// load reaches AddFreeCoins.
		PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID"; 
		// Called after InitScript Load GameData
		InitScript.OnGetUserData += AddFreeCoins;
	}

	void Start () {
		InitLogin ();

	}

	// The event is static, so a destroyed manager must leave it.
	void OnDestroy () {
		InitScript.OnGetUserData -= AddFreeCoins;
	}
		
	private void InitLogin() {
		
		Debug.Log("InitLogin...");
		var fbMgr = FacebookManager.Instance;
		if (!fbMgr.InitCalled) {
			fbMgr.Initialize(() => {
				// Check existance of a user in facebook by checking is Login is true. If user not login, login with fb.
				if (fbMgr.LoggedIn) {
					Debug.Log("Already logged in");
					// The button is disabled once logged in so the login cannot be started a
					// second time.
					loginFBButton.gameObject.GetComponent<Button>().interactable = false;
					ShowUserProfile ();
					// If FB login is true, send token to PlayFab connect logic
					LoginWithFacebook (AccessToken.CurrentAccessToken.TokenString);
				} else {
					Debug.Log("Not yet login!");
					// Call game data for login check
					InitScript.Instance.LoadGameData ();
					// Get Login panel and display
					GameObject.Find ("SocialComponents").transform.Find ("FacebookLoginPanel").gameObject.SetActive (true);
					FB.ActivateApp ();
				} 
			});   
		} else {
			Debug.Log ("FacebookManager already initialized !");
			InitScript.Instance.LoadGameData ();
		}

	}

	public void FBLogin() {
		
		Debug.Log("FBLogin");

		// Read permissions only, so the plain Login call is used.
		var perms = new List<string>(){"public_profile", "user_friends"};
		FacebookManager.Instance.Login(perms, () => {
			loginFBButton.gameObject.GetComponent<Button>().interactable = false;
			ShowUserProfile ();
			// If FB login is true, send token to PlayFab connect logic
			LoginWithFacebook (AccessToken.CurrentAccessToken.TokenString);

		}, delegate (string reason) {});

	}
		
	// Retrieves Facebook player name and store it in fbName
	private void ShowUserProfile() {
		FacebookManager.Instance.RequestPlayerInfo( profile => {
			Debug.Log("name: " + profile.FirstName + " " + profile.LastName);
			// Store fb user name to send to playfab
			fbName = profile.FirstName + " " + profile.LastName;

		}, delegate (string reason) {});
	}

	/// <summary>
	/// Same starting values as CanvasManager.SetPlayerData and the first-launch defaults in
	/// InitScript.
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

		PlayFabClientAPI.LoginWithFacebook (new LoginWithFacebookRequest () {
			AccessToken = token,
			TitleId = PlayFabSettings.TitleId,
			CreateAccount = true
		}, new PlayFabClientAPI.LoginWithFacebookCallback (OnLoginResult), OnLoginError, null);
	}

	public void DisplaySocialUI() {
		// Display friends button after login
		GameObject.Find ("SocialComponents").transform.Find ("InviteFriendsButton").gameObject.SetActive (true);
		GameObject.Find ("SocialComponents").transform.Find ("FriendsLeaderboardButton").gameObject.SetActive (true);
	}

	public void HideLoginPanel() {
		GameObject.Find ("SocialComponents").transform.Find ("FacebookLoginPanel").gameObject.SetActive (false);
	}

	// Add 1000 free coins for user
	private void AddFreeCoins() {
		if (FacebookManager.Instance.LoggedIn) {
			Debug.Log ("Earn free coins for login into Facebook");
			InitScript.Instance.AddCoins (1000);
		}
	} 

	// This method handles the data if Login is Success
	private void OnLoginResult(LoginResult result) {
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
		// Hide Login Panel
		if (SceneManager.GetActiveScene ().name == "Lobby") {
			HideLoginPanel ();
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
			CallFBLogout ();
		}
		
	}

	// Pause unity view if facebook share is loading
	private void OnHideUnity(bool isGameShown) {
		if (!isGameShown) {
			// pause the game - we will need to hide
			Time.timeScale = 0;
		} else {
			// start the game back up - we're getting focus again
			Time.timeScale = 1;
		}
	}

	// Logs out of Facebook
	public void CallFBLogout() {
		FB.LogOut ();
	}
}
