// Stand-in for PlayFab's client SDK and its game server (PlayFab, PlayFab.ClientModels): one account
// per Facebook access token, kept in the file that the PLAYFAB_ACCOUNTS_FILE setting names.
// Callbacks run at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab.ClientModels
{
	public class LoginWithFacebookRequest
	{
		public string AccessToken;
		public string TitleId;
		public bool? CreateAccount;
	}

	public class LoginResult
	{
		public string PlayFabId;
		public bool NewlyCreated;
	}

	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
	}

	public class UpdateUserDataResult
	{
	}

	public class GetUserDataRequest
	{
		public string PlayFabId;
		public List<string> Keys;
	}

	public class GetUserDataResult
	{
		public Dictionary<string, UserDataRecord> Data;
	}

	public class UserDataRecord
	{
		public string Value;
	}
}

namespace PlayFab
{
	public enum PlayFabErrorCode
	{
		InvalidParams,
		InvalidUsername,
		AccountNotFound,
		AccountBanned,
		InvalidUsernameOrPassword,
		NotAuthenticated,
	}

	public class PlayFabError
	{
		public int HttpCode;
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		public Dictionary<string, List<string>> ErrorDetails;
	}

	public static class PlayFabSettings
	{
		public static string TitleId;
	}

	public static class PlayFabClientAPI
	{
		public delegate void LoginWithFacebookCallback (LoginResult result);

		class Account
		{
			public string PlayFabId { get; set; }
			public bool Banned { get; set; }
			public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string> ();
		}

		static string loggedIn;

		static string FilePath { get { return Environment.GetEnvironmentVariable ("PLAYFAB_ACCOUNTS_FILE") ?? "PlayFabAccounts.json"; } }

		static Dictionary<string, Account> Load ()
		{
			return File.Exists (FilePath) ? JsonSerializer.Deserialize<Dictionary<string, Account>> (File.ReadAllText (FilePath)) : new Dictionary<string, Account> ();
		}

		static void Store (Dictionary<string, Account> accounts)
		{
			File.WriteAllText (FilePath, JsonSerializer.Serialize (accounts, new JsonSerializerOptions { WriteIndented = true }));
		}

		static PlayFabError Error (PlayFabErrorCode code, int httpCode, string message)
		{
			return new PlayFabError { Error = code, HttpCode = httpCode, ErrorMessage = message };
		}

		static PlayFabError NotLoggedIn ()
		{
			return Error (PlayFabErrorCode.NotAuthenticated, 401, "This API method requires a logged-in player");
		}

		/// <summary>
		/// TitleId is never checked and customData is dropped, though PlayFab hands it back in the
		/// result. The token string itself keys the account, where PlayFab goes by the Facebook
		/// user behind the token, so here each new token makes or finds a different account.
		/// </summary>
		public static void LoginWithFacebook (LoginWithFacebookRequest request, LoginWithFacebookCallback resultCallback, Action<PlayFabError> errorCallback, object customData)
		{
			if (string.IsNullOrEmpty (request.AccessToken)) {
				PlayFabError error = Error (PlayFabErrorCode.InvalidParams, 400, "Invalid input parameters");
				error.ErrorDetails = new Dictionary<string, List<string>> { ["AccessToken"] = new List<string> { "The AccessToken field is required." } };
				errorCallback (error);
				return;
			}
			Dictionary<string, Account> accounts = Load ();
			bool created = !accounts.TryGetValue (request.AccessToken, out Account account);
			if (created && request.CreateAccount != true) {
				errorCallback (Error (PlayFabErrorCode.AccountNotFound, 400, "User not found"));
				return;
			}
			if (!created && account.Banned) {
				errorCallback (Error (PlayFabErrorCode.AccountBanned, 403, "The account making this request is currently banned"));
				return;
			}
			if (created) {
				account = accounts [request.AccessToken] = new Account { PlayFabId = (accounts.Count + 1).ToString ("X16") };
				Store (accounts);
			}
			loggedIn = account.PlayFabId;
			Debug.Log ("PlayFab: logged in " + loggedIn + (created ? " (account made)" : ""));
			resultCallback (new LoginResult { PlayFabId = loggedIn, NewlyCreated = created });
		}

		// Merged into the logged-in player's data; a null value removes the key.
		public static void UpdateUserData (UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Dictionary<string, Account> accounts = Load ();
			Account account = accounts.Values.FirstOrDefault (a => loggedIn != null && a.PlayFabId == loggedIn);
			if (account == null) {
				errorCallback (NotLoggedIn ());
				return;
			}
			foreach (KeyValuePair<string, string> pair in request.Data)
				if (pair.Value == null)
					account.Data.Remove (pair.Key);
				else
					account.Data [pair.Key] = pair.Value;
			Store (accounts);
			Debug.Log ("PlayFab: data of " + loggedIn + " set: " + string.Join (", ", request.Data.Select (p => p.Key + "=" + p.Value)));
			resultCallback (new UpdateUserDataResult ());
		}

		// The data of request.PlayFabId, or of the logged-in player when it is null.
		public static void GetUserData (GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (loggedIn == null) {
				errorCallback (NotLoggedIn ());
				return;
			}
			string id = request.PlayFabId ?? loggedIn;
			Account account = Load ().Values.FirstOrDefault (a => a.PlayFabId == id);
			if (account == null) {
				errorCallback (Error (PlayFabErrorCode.AccountNotFound, 400, "User not found"));
				return;
			}
			resultCallback (new GetUserDataResult {
				Data = account.Data.Where (p => request.Keys == null || request.Keys.Contains (p.Key))
					.ToDictionary (p => p.Key, p => new UserDataRecord { Value = p.Value })
			});
		}
	}
}

namespace PlayFab.Json
{
	// Placeholder: CanvasManager imports this namespace and uses nothing from it.
	public static class JsonWrapper
	{
	}
}
