using System;
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using Facebook;
using Facebook.Unity;

public class FacebookManager
{

	// Singleton workaround.
	static FacebookManager instance = null;
	/// <summary>
	/// Created lazily on first access with no locking, so it is only meant to be used from Unity's
	/// main thread.
	/// </summary>
	public static FacebookManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new FacebookManager();
			}

			return instance;
		}
	}

	// The current user's profile.
	private Facebook.Profile mProfile = null;
	// The list of the current user's friends.
	private List<Facebook.Profile> mFriends = null;
	// The leaderboard of the current user.
	private List<Facebook.LeaderboardEntry> mLeaderboard = null;
	// Cache for all user pictures.
    private Dictionary<string, Texture2D> mPictureCache = new Dictionary<string, Texture2D>();
    // Boolean for the init 
    private bool mInitCalled = false;
    private List<Facebook.InvitableFriend> mInvitableFriends = null;

	/// <summary>
	/// Gets a value indicating whether this <see cref="FacebookManager"/> has been initialized.
	/// </summary>
	/// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
	public bool InitCalled
	{
		get
		{
			return mInitCalled;
		}
	}

	// Returns if the user is logged in or not.
	public bool LoggedIn
	{
		get
		{
			return FB.IsLoggedIn;
		}
	}

	// Returns the current user's unique ID.
	public string UserID
	{
		get
        {
			// Throws a NullReferenceException when no access token exists yet, so read this only
			// after a successful login.
			return AccessToken.CurrentAccessToken.UserId;
		}
	}

	// Returns profile info of the current user.
	public Facebook.Profile Profile
	{
		get
        {
			return mProfile;
		}
	}

	// Returns the list of friends of the current user.
	public List<Facebook.Profile> Friends
	{
		get
        {
			return mFriends;
		}
	}

	// Returns the list of invitable friends of the current user.
	public List<Facebook.InvitableFriend> InvitableFriends
	{
		get
        {
			return mInvitableFriends;
		}
	}

	/// <summary>
	/// Initializes the FB plugin.
	/// </summary>
	public void Initialize(Facebook.Callback successCallback)
	{
		// Set before FB.Init finishes, so it means Init was started, not that the SDK is ready.
		mInitCalled = true;
		FB.Init(() => {

			successCallback();
		});
	}

	public void Login(List<string> permissionString, Facebook.Callback successCallback, Facebook.Callback<string> errorCallback)
	{
		FB.LogInWithReadPermissions (permissionString, delegate(ILoginResult result) {
            // A cancelled login has no error and no session, so it goes to the error callback too.
            if (result.Error != null || result.Cancelled)
            {
				errorCallback(result.Error);
            } 
            else
            {
				successCallback();
            }
        });
	}

	public void LoginWithPublish(List<string> permissionString,Facebook.Callback successCallback, Facebook.Callback<string> errorCallback){
		FB.LogInWithPublishPermissions(permissionString, delegate(ILoginResult result) {
			if (result.Error != null || result.Cancelled)
			{
				errorCallback(result.Error);
			} 
			else
			{
				successCallback();
			}
		});
	}

	public void GetPermissions( Facebook.Callback<List<string>> successCallback, Facebook.Callback<string> errorCallback)
	{
		FB.API("/me/permissions", HttpMethod.GET, delegate(IGraphResult result) {
			if (result.Error != null)
			{
				errorCallback(result.Error);
			} 
			else
			{
				List<string> permissions = DeserializePermissions(result.RawResult);
				successCallback(permissions);
			}
		});
	}

	/// Logs the user out.
	public void Logout()
	{
		FB.LogOut();
	}

	// Requests the player's Facebook info, and returns it in a callback.
	public void RequestPlayerInfo( Facebook.Callback<Facebook.Profile> successCallback, Facebook.Callback<string> errorCallback )
	{
		FB.API("/me?fields=id,first_name,last_name", HttpMethod.GET, delegate(IGraphResult result) {
			if (result.Error != null)
			{
				errorCallback(result.Error);
			} 
			else
			{
				Facebook.Profile profile = DeserializeProfile(result.RawResult);
				successCallback(profile);
			}
		});
	}

	// Requests the user's friend list.
	public void RequestFriends( Facebook.Callback<List<Facebook.Profile>> successCallback, Facebook.Callback<string> errorCallback)
	{
		// Returns at most 100 friends; later pages are not followed.
		FB.API("/me?fields=friends.limit(100).fields(id,first_name,last_name)", HttpMethod.GET, delegate(IGraphResult result) {
			if (result.Error != null)
			{
				errorCallback(result.Error);
			} 
			else
			{
				List<Facebook.Profile> friends = DeserializeFriendProfiles(result.RawResult);
				successCallback(friends);
			}
		});
	}

	// Requests the leaderboard data from Facebook.
	public void RequestScores(Facebook.Callback<List<Facebook.LeaderboardEntry>> successCallback, Facebook.Callback<string> errorCallback)
	{
		// The limit applies to the user field; only the first page of scores is read.
		FB.API("/app/scores?fields=score,user.limit(20)", HttpMethod.GET, delegate(IGraphResult result) {
			if (result.Error != null)
			{
				errorCallback(result.Error);
			} 
			else
			{
				List<Facebook.LeaderboardEntry> leaderboard = DeserializeScores(result.RawResult);
				successCallback(leaderboard);
			}
		});
	}


	public void ReadAllRequests(Facebook.Callback<List<Facebook.AppRequest>> successCallback, Facebook.Callback<string> errorCallback)
	{
		// The current token is added to the query string, so this throws when nobody is logged in.
		string call = String.Format("/me/apprequests?access_token={0}",AccessToken.CurrentAccessToken.TokenString);
		FB.API(call, HttpMethod.GET, delegate(IGraphResult result) {
			if (result.Error != null)
			{
				errorCallback(result.Error);
			} 
			else
			{
				Debug.Log(result.RawResult);
				List<Facebook.AppRequest> appRequests = DeserializeAppRequests(result.RawResult);
				successCallback(appRequests);
			}
		});
	}

	public void DeleteAppRequest(string requestId, Facebook.Callback successCallback, Facebook.Callback<string> errorCallback)
	{
		string call = String.Format("/{0}?access_token={1}",requestId,AccessToken.CurrentAccessToken.TokenString);
		FB.API(call, HttpMethod.DELETE, delegate(IGraphResult result) {
			if (result.Error != null)
			{
				errorCallback(result.Error);
			} 
			else
			{
				successCallback();
			}
		});
	}

	/// <summary>
	/// Uses SimpleJSON to deserialize json, and maps this data to the Profile object.
	/// </summary>
	/// <returns>The profile.</returns>
	/// <param name="json">JSON string to deserialize.</param>
	private Facebook.Profile DeserializeProfile(string json)
	{
		Facebook.Profile profile   = new Facebook.Profile();
		JSONNode rootNode = JSON.Parse(json);
		
		profile.Id			= rootNode["id"];
		profile.FirstName 	= rootNode["first_name"];
		profile.LastName 	= rootNode["last_name"];
		
		return profile;
	}

	private List<string> DeserializePermissions(string json)
	{
		List<string> permissions = new List<string>();
		JSONNode rootNode = JSON.Parse(json);

		JSONNode data = rootNode["data"];
		for (int i = 0; i < data.Count; i++)
		{
			// Each entry in data is an object such as {"permission":"user_friends","status":"granted"}.
			permissions.Add(data[i]["permission"]);
		}

		return permissions;
	}

	// Uses SimpleJSON to deserialize json, and maps this data to the Profile object.
	private List<Facebook.Profile> DeserializeFriendProfiles(string json)
	{
		List<Facebook.Profile> friends = new List<Facebook.Profile>();
		JSONNode rootNode = JSON.Parse(json);

		// When the response has no friends object, SimpleJSON yields an empty node and the loop
		// produces an empty list.
		JSONNode data = rootNode["friends"]["data"];
		for (int i = 0; i < data.Count; i++)
		{
			Facebook.Profile friend = new Facebook.Profile();
			friend.Id			= data[i]["id"];
			friend.FirstName 	= data[i]["first_name"];
			friend.LastName 	= data[i]["last_name"];

			friends.Add(friend);
		}

		return friends;
	}

    private List<Facebook.InvitableFriend> DeserializeInvitableFriends(string json)
    {
        List<Facebook.InvitableFriend> invitableFriends = new List<Facebook.InvitableFriend>();
        JSONNode rootNode = JSON.Parse(json);

        JSONNode data = rootNode["data"];
        for (int i = 0; i < data.Count; i++)
        {
            Facebook.InvitableFriend invitableFriend = new Facebook.InvitableFriend();
            invitableFriend.Id = data[i]["id"];
            invitableFriend.Name = data[i]["name"];
            invitableFriend.PictureURL = data[i]["picture"]["data"]["url"];

            invitableFriends.Add(invitableFriend);
        }

        return invitableFriends;
    }

	private List<Facebook.AppRequest> DeserializeAppRequests(string json)
	{
		List<Facebook.AppRequest> appRequests = new List<Facebook.AppRequest>();
		JSONNode rootNode = JSON.Parse(json);

		JSONNode data = rootNode["data"];
		for (int i = 0; i < data.Count; i++)
		{
			Facebook.AppRequest appRequest = new Facebook.AppRequest();
			appRequest.Id = data[i]["id"];
			appRequest.FromName = data[i]["from"]["name"];
			appRequest.FromId = data[i]["from"]["id"];
			appRequest.ActionType = data[i]["data"];
            appRequest.Message = data[i]["message"];

			string jsonData = data[i]["data"];


			// Requests without a data payload are dropped, which also skips any request sent
			// through InviteFriends with empty data.
			if (jsonData != null)
			{
				appRequests.Add(appRequest);

			}
		}

		return appRequests;
	}

	/// <summary>
	/// Input is a json string, output is a list of LeaderboardEntry objects
	/// </summary>
	private List<Facebook.LeaderboardEntry> DeserializeScores(string json)
	{
		List<Facebook.LeaderboardEntry> leaderboard = new List<Facebook.LeaderboardEntry>();
		JSONNode rootNode = JSON.Parse(json);
		
		JSONNode data = rootNode["data"];
		for (int i = 0; i < data.Count ; i++)
        {
			Facebook.LeaderboardEntry entry = new Facebook.LeaderboardEntry();
			entry.Id			= data[i]["user"]["id"];
			entry.Name 			= data[i]["user"]["name"];
			// A missing or non-numeric score becomes 0.
			entry.Score			= data[i]["score"].AsInt;
		
			leaderboard.Add(entry);
		}
		return leaderboard;
	}

	// Posts the score onto FB using my own Facebook app to handle the leaderboard.
	// Only do so if the user is logged in....
	public void PostScore(int score, Facebook.Callback successCallback, Facebook.Callback<string> errorCallback)
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("score", score);
		FB.API("/" + AccessToken.CurrentAccessToken.UserId + "/scores", HttpMethod.POST, delegate(IGraphResult result) {
			if (result.Error != null)
			{
				errorCallback(result.Error);
			} 
			else
			{
				successCallback();
			}
		}, wwwForm);
	}

	/// <summary>
	/// Requests a picture via the Facebook API, and caches the results. 
	/// </summary>
	public void RequestPicture( string facebookId, int width, int height, bool ignoreCache, Facebook.Callback<Texture2D> successCallback, Facebook.Callback<string> errorCallback )
	{
		// A cached texture is returned synchronously, before this method returns; otherwise the
		// callback runs later, once the API call completes.
		if (!ignoreCache && mPictureCache.ContainsKey(facebookId))
		{
			successCallback(mPictureCache[facebookId]);
			return;
		}

		string call = String.Format("/{0}/picture?width={1}&height={2}",facebookId,width,height);

		FB.API(call, HttpMethod.GET, delegate(IGraphResult result) {
			if (result.Error != null)
			{
				errorCallback(result.Error);
			} 
			else
			{
				// The cache is keyed by id only, so a later request at a different size returns
				// the first size unless ignoreCache is set.
				mPictureCache[facebookId] = result.Texture;
				successCallback(result.Texture);
			}
		});
	}

    public void InviteFriends(string message, string title, string[] to, Facebook.Callback successCallback)
    {
        FB.AppRequest(
            message: message,
            to: to,
            data: string.Empty,
            title: title,
            callback: result => {
                successCallback();
            }
        );
    }

    public void GetInvitableFriends(Facebook.Callback<List<Facebook.InvitableFriend>> successCallback, Facebook.Callback<string> errorCallback )
    {
        string call = "me/invitable_friends?fields=picture.width(64).height(64),id,name&limit=100";
        FB.API(call, HttpMethod.GET, delegate(IGraphResult result) {
            if (result.Error != null)
            {
                errorCallback(result.Error);
            }
            else
            {
                Debug.Log(result.RawResult);
                // The field is only filled through SetInvitableFriends.
                List<Facebook.InvitableFriend> invitableFriends = DeserializeInvitableFriends(result.RawResult);
                successCallback(invitableFriends);
            }
        });
    }

    public void SetInvitableFriends(List<Facebook.InvitableFriend> value)
    {
        mInvitableFriends = value;
    }     

	public void SetFriends(List<Facebook.Profile> value)
	{
		mFriends = value;
	}



	public void PostToWall(int score)
	{

	}

	public void PostStory(int level, Facebook.Callback successCallback, Facebook.Callback<string> errorCallback)
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("link", "https://apps.facebook.com/fantasy-slots/");
		wwwForm.AddField("description", "I just unlocked level " + level.ToString() + " in this exciting game! .Come and play this game!");

		FB.API("/" + AccessToken.CurrentAccessToken.UserId + "/feed", HttpMethod.POST, delegate(IGraphResult result) {
			if (result.Error != null)
			{
				errorCallback(result.Error);
			} 
			else
			{
				successCallback();
			}
		}, wwwForm);
	}

}
