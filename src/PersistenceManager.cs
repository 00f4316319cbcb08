using PlayFab.ClientModels;
using UnityEngine;
using InitScriptName;

using PlayFab;
using System.Collections.Generic;


/// <summary>
/// Sends saves to PlayFab when logged in to Facebook, otherwise to PlayerPrefs; a single call
/// writes to one store only.
/// </summary>
public class PersistenceManager : MonoBehaviour {

	public static string PlayFabId;

	public static void Save(){
		// Save user game data to PlayFab server and db if login to FB
		if (FacebookManager.Instance.LoggedIn) {
			Debug.Log ("Saving game data");
			var request = new UpdateUserDataRequest ();

			request.Data = new Dictionary<string, string> ();
			request.Data.Add ("level", InitScript.level.ToString());
			// Formatted with the current culture, matching the float.TryParse that reads it back
			// in InitScript.LoadGameData.
			request.Data.Add ("level_progress", InitScript.levelProgress.ToString());
			request.Data.Add ("coins", InitScript.Coins.ToString());
			request.Data.Add ("xp", InitScript.xp.ToString());

			PlayFabClientAPI.UpdateUserData (request, result => {
				Debug.Log ("Successfully updated game data");
			}, error => {
				Debug.Log ("Got error updating game data");
				Debug.Log (error.ErrorDetails);
			});
		} else {
			// save data to local storage if user not login to PlayFab
			PlayerPrefs.SetInt ("level", InitScript.level);
			PlayerPrefs.SetInt ("Coins", InitScript.Coins);
			PlayerPrefs.SetInt ("xp", InitScript.xp);
			PlayerPrefs.SetFloat ("level_progress", InitScript.levelProgress);
			PlayerPrefs.Save ();
		}
	}

	/// <summary>
	/// Writes only the coin count. The PlayFab write is asynchronous and a failure is only logged,
	/// while the caller has already changed the value in memory.
	/// </summary>
	public static void SetCoins(int coins) {
		// Save only coins to playfab server
		if (FacebookManager.Instance.LoggedIn) {
			Debug.Log ("Updating player coins");
			var request = new UpdateUserDataRequest ();

			request.Data = new Dictionary<string, string> ();
			request.Data.Add ("coins", coins.ToString());

			PlayFabClientAPI.UpdateUserData (request, result => {
				Debug.Log ("Successfully updated user coins");
			}, error => {
				Debug.Log ("Got error setting user coins");
				Debug.Log (error.ErrorDetails);
			});
		} else {
			// save data to local storage if user not login to PlayFab
			PlayerPrefs.SetInt("Coins", coins);
			PlayerPrefs.Save();
		}
	}
}
