/*
 * Keeps the player's coins, level, xp and level progress, plus settings and timer data, in static
 * fields that any scene can read, and exposes its own instance through Instance. Awake seeds
 * PlayerPrefs with starting values on the first launch. LoadGameData then fills the statics, from
 * PlayFab user data when Facebook is logged in and from PlayerPrefs otherwise, and raises
 * OnGetUserData when it is done. The coin-changing methods pass each new total to
 * PersistenceManager.SetCoins. The pause and disable handlers write the timer, the exit time and,
 * when not logged in, progress back to PlayerPrefs.
 */
using UnityEngine;
using PlayFab.ClientModels;
using PlayFab;
using System.Collections.Generic;

namespace InitScriptName{

	public class InitScript :  MonoBehaviour{
		public static bool sound;
		public static bool music;
		public static int waitedPurchaseCoins;

		public static bool Lauched;
		public static int level;
		public static int xp;
		public static int Coins;
		public static float levelProgress;

		public static List<string> selectedFriends;
		public static bool FirstTime;
		public static bool DataLoaded;

		public static float FreeCoinsTimer;
		public static string DateOfExit;
		public static bool loggedIn;

		public static System.DateTime today;
		public static System.DateTime DateOfRestLife;

		public static string timeForReps;
		//PlayFab
		public static string PlayFabId;	

		/// <summary>
		/// Assigned in Awake, so any caller going through Instance needs an InitScript whose Awake
		/// has already run.
		/// </summary>
		public static InitScript Instance = null;

		public delegate void OnGetUserDataAction();

		/// <summary>
		/// Raised only once LoadGameData has filled the statics. It is not raised when PlayFab
		/// returns no data or an error.
		/// </summary>
		public static event OnGetUserDataAction OnGetUserData;

		public void Awake(){

			Instance = this;

			// Retrievs Free Coins Timer
			FreeCoinsTimer = PlayerPrefs.GetFloat ("FreeCoinsTimer");

			// Gets Date when game exit
			DateOfExit = PlayerPrefs.GetString ("DateOfExit", string.Empty);
			Debug.Log ("Launched:" + PlayerPrefs.GetInt("Launched"));
			// GetInt returns 0 for a missing key, so a fresh install takes this branch once;
			// storing Launched as 1 keeps later launches out.
			if (PlayerPrefs.GetInt ("Launched") == 0) {
				// Runs on first time the app initialize
				Debug.Log ("First Time Launched");

				Coins = 10000;
				PlayerPrefs.SetInt ("Coins", Coins);
				PlayerPrefs.SetInt ("Launched", 1);
				PlayerPrefs.SetInt ("Music", 1);
				PlayerPrefs.SetInt ("Sound", 1);
				// Level progress data stores in local
				PlayerPrefs.SetInt ("level", 0);
				PlayerPrefs.SetFloat ("level_progress", 0);
				PlayerPrefs.SetInt ("xp", 10);

				PlayerPrefs.Save ();
			} 

			// The stored Sound flag is used directly as the volume, so 1 gives full volume and 0
			// silence.
			SoundBase.Instance.GetComponent<AudioSource> ().volume = PlayerPrefs.GetInt ("Sound");
		}

		void Start(){
		}	

		void Update(){
		}
		public void SetCoins(int value ) {
			Debug.Log ("coins value : " + value );
			Coins = value;
			PersistenceManager.SetCoins (Coins);
		}

		public void AddCoins(int count) {
			Debug.Log ("AddCoins :" + count);
			Coins += count;
			PersistenceManager.SetCoins(Coins);
		}

		public void AddXp(int count) {
			Debug.Log ("AddXp :" + count);
			// Unlike the coin methods, this changes only memory; PersistenceManager.Save or the
			// pause handler must write it out.
			xp += count;
		}

		public void SetLevelProgress(float val) {
			Debug.Log ("Set LevelProgress :" + val);
			levelProgress = val;
		}

		public void AddLevelProgress(float val) {
			Debug.Log ("AddLevelProgress :" + val);
			levelProgress += val;
		}

		public void SetLevel(int val) {
			level = val;
		}

		public void SpendCoins(int count) {
			SoundBase.Instance.GetComponent<AudioSource> ().PlayOneShot (SoundBase.Instance.coins);
			Coins = Coins - count;
			PersistenceManager.SetCoins(Coins);
		}

		public void LoadGameData() {
			Debug.Log ("Loading game data");
			// Read data from PlayFab if user is login with FB
			if (FacebookManager.Instance.LoggedIn) {
				// A null Keys list asks PlayFab for every stored key of the user.
				var request = new GetUserDataRequest () {
					PlayFabId = PlayFabId,
					Keys = null
				};
				PlayFabClientAPI.GetUserData (request, result => {
					Debug.Log ("Got user data:");
					if (result.Data == null || result.Data.Count == 0) {
						Debug.Log ("No user data available");
					} else {
						Debug.Log ("coins balance" + result.Data ["coins"].Value);
						Debug.Log ("player level: " + result.Data ["level"].Value);
						Debug.Log ("player level progress: " + result.Data ["level_progress"].Value);
						Debug.Log ("player xp: " + result.Data ["xp"].Value);

						// Once any data exists, all four keys are indexed and must be present. A
						// value that fails to parse sets its field to 0, so coins "abc" gives
						// Coins 0.
						int.TryParse (result.Data ["coins"].Value, out Coins);
						int.TryParse (result.Data ["level"].Value, out level);
						int.TryParse (result.Data ["xp"].Value, out xp);
						float.TryParse (result.Data ["level_progress"].Value, out levelProgress);

						if (OnGetUserData != null)
							OnGetUserData ();
					} 

				}, (error) => {
					Debug.Log ("Got error retrieving user coin:");
					Debug.Log (error.ErrorMessage);
				});
			} else {
				// Reading data in local if user is not login with FB
				Debug.Log ("Read data from device");
				Coins = PlayerPrefs.GetInt ("Coins");
				level = PlayerPrefs.GetInt ("level");
				xp = PlayerPrefs.GetInt ("xp");
				levelProgress = PlayerPrefs.GetFloat ("level_progress");
				if (OnGetUserData != null)
					OnGetUserData ();
			}
		}

		public void PurchaseSucceded() {
			Debug.Log ("PurchaseSucceded");
			AddCoins (waitedPurchaseCoins);
			// Cleared after crediting so that a repeated call adds no further coins.
			waitedPurchaseCoins = 0;
		}

		void OnApplicationPause(bool pauseStatus){

			if(pauseStatus == true){
				// A timer at 0 or below is not stored, which leaves the previously saved value in
				// place.
				if(FreeCoinsTimer > 0){
					PlayerPrefs.SetFloat("FreeCoinsTimer",FreeCoinsTimer);
				}
				PlayerPrefs.SetString("DateOfExit", System.DateTime.Now.ToString ());
				// Save data locally if not login to facebook or playfab
				if (!FacebookManager.Instance.LoggedIn) {
					PlayerPrefs.SetInt ("Coins", Coins);
					PlayerPrefs.SetInt ("level", level);
					PlayerPrefs.SetFloat ("level_progress", levelProgress);
					PlayerPrefs.SetInt ("xp", xp);
					PlayerPrefs.Save ();
				}
			}

		}

		void OnEnable(){

		}

		void OnDisable(){

			PlayerPrefs.SetFloat("FreeCoinsTimer",FreeCoinsTimer);
			// To prevent bugs adding period to game over to date of exit
			// We Should not save exit time if game over !
			if (Application.loadedLevel != 2) {
				PlayerPrefs.SetString ("DateOfExit", System.DateTime.Now.ToString ());
			}

			PlayerPrefs.Save ();
		}
	}
}
