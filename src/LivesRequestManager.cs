/*
 * Shows the player's friends as toggle rows and sends a Facebook app request asking the checked
 * ones for a life. Start reuses the friend list FacebookManager already holds. Otherwise it
 * fetches the list and a 50x50 picture per friend, and the PopulateUI coroutine waits for all
 * answers before LoadFriends builds one prefab row per friend. Each row's toggle updates
 * friend_ids, and AskLives sends the request to those ids.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using Facebook;
using Facebook.Unity;


public class LivesRequestManager : MonoBehaviour
{
	List<Profile> mFriends;
	List<string> friend_ids = new List <string> ();
	GameObject instantiatedEntry;
	int entrycount;
	int picturesPending;
	public GameObject prefabEntry;

	public GameObject loadingScreen;

	// Use this for initialization
	void Start ()
	{
		mFriends = FacebookManager.Instance.Friends;
		if (mFriends != null) {
			LoadFriends ();
		} else {
			CallFriends ();
		}
	}

	void CallFriends ()
	{
		Debug.Log ("CallFriends");

		// When not logged in, nothing is fetched and no coroutine starts, so the loading screen is
		// never hidden.
		if (FacebookManager.Instance.LoggedIn) {

			FacebookManager.Instance.RequestFriends (friends => {


				mFriends = friends;
				// There is one count per friend, and the success and failure callbacks both
				// decrement it. With 3 friends the rows are built after the third answer; with
				// none they are built at once.
				picturesPending = mFriends.Count;

				foreach (var friendEntry in mFriends) {

					FacebookManager.Instance.RequestPicture (friendEntry.Id, 50, 50, false, texture => {

						friendEntry.Picture = texture;
						picturesPending--;

					}, reason => {
						picturesPending--;
					});

				}

			}, reason => Debug.LogError (reason));

			// This starts alongside the fetch, not from its callback. It waits until the friends
			// and each of their picture requests have answered, and then builds.
			StartCoroutine ("PopulateUI");
		}

	}

	IEnumerator PopulateUI ()
	{
		Debug.Log ("PopulateUI");
		// This polls once per frame. mFriends only becomes non-null in the friends callback, so
		// the initial count of 0 cannot end the wait early.
		while (mFriends == null || picturesPending > 0)
			yield return null;
		LoadFriends ();
	}

	void LoadFriends ()
	{

		Debug.Log ("LoadFriends");

		if (mFriends != null) {
			FacebookManager.Instance.SetFriends (mFriends);
			loadingScreen.gameObject.SetActive (false);

			foreach (Profile entry in mFriends) {


				instantiatedEntry = Instantiate (prefabEntry, transform.position, transform.rotation) as GameObject;
				// Passing false keeps the prefab's local layout values under the scroll view
				// instead of its world placement.
				instantiatedEntry.transform.SetParent (GameObject.Find ("AskLivesPanel_ScrollView").transform, false); /// Set parent is important - This is what makes the UI part work??



				Image image = instantiatedEntry.GetComponentInChildren<Image> ();
				// Without a picture the prefab's own sprite stays; the 50x50 rect matches the size
				// requested in CallFriends.
				if (entry.Picture != null)
					image.sprite = Sprite.Create (entry.Picture, new Rect (0, 0, 50, 50), new Vector2 (0.5f, 0.5f));
				Text buttonEntry = instantiatedEntry.GetComponentInChildren<Text> ();
				buttonEntry.text = " " + entry.FirstName + " " + entry.LastName;
				instantiatedEntry.name = "UserId" + entry.Id;

				Toggle toggleInvite = instantiatedEntry.GetComponentInChildren<Toggle> ();
				// Each listener captures its own row's id and toggle, so a click reports the
				// friend it belongs to.
				var toggleId = entry.Id;
				toggleInvite.onValueChanged.AddListener(delegate {
					ToggleClicked(toggleId, toggleInvite);
				});
			}
		} else {
			Debug.LogError ("Friends still not loaded from FB servers. Edit WaitForSeconds above to longer period.");
		}
	}

	public void AskLives ()
	{
		Debug.Log ("Ask lives from your friends...");

		// The joined string is only logged; the request goes to the array built below.
		var askFriendIds = string.Join (",", friend_ids.ToArray ());
		Debug.Log ("friend_ids:" + askFriendIds);
	
		string[] recipients = friend_ids.ToArray ();

		foreach (string recipient in recipients)
			print (recipient);
		
		string message = "Please give me a life to play the game next level?";

		string objectId = "YOUR_OBJECT_ID";
			
		FB.AppRequest (
				message: message,
				actionType: OGActionType.ASKFOR,
				objectId: objectId,
				to: recipients,
				data: "askforlife", 
				title: "Ask a life from  friend",
				callback: delegate (IAppRequestResult result) { 
					Debug.Log ("askfor live request sent !");
					Debug.Log ("result" + result.RawResult);
				}
		);

	}

	public void ToggleClicked (string friendId, Toggle toggle)
	{
		Debug.Log ("ToggleClicked entry.Id :" + friendId);
		// Turning a toggle on appends the id, and turning it off removes the id's first
		// occurrence, so friend_ids mirrors the checked rows.
		bool toggle_is_on = toggle.GetComponent<Toggle> ().isOn;
		if (toggle_is_on) {
			Debug.Log ("toggleId:" + friendId + " isOn");
			friend_ids.Add (friendId);
		} else {
			Debug.Log ("toggleId:" + friendId + " isOff");
			friend_ids.Remove (friendId);
		}

		var friendIds = string.Join (",", friend_ids.ToArray ());
		Debug.Log ("friend_ids:" + friendIds);

	}

	public void RewardingSender ()
	{
	}

}
