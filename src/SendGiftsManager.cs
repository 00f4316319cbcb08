/*
 * Shows the player's friends as toggle rows and sends a Facebook app request offering free coins
 * to the checked ones. Start reuses FacebookManager's friend list when one is present. Otherwise
 * it fetches the friends and a 50x50 picture for each, and the PopulateUI coroutine waits for all
 * answers before LoadFriends builds the rows. Row toggles keep friend_ids in step with the checked
 * friends, and SendGifts addresses that list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using Facebook;
using Facebook.Unity;


public class SendGiftsManager : MonoBehaviour
{
	List<Profile> mFriends;
	List<string> friend_ids = new List <string> ();
	GameObject instantiatedEntry;
	int entrycount;
	int picturesPending;
	public GameObject prefabEntry;

	//Add your object ID here
	public string objectId = "YOUR_OBJECT_ID";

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

		// Without a login, no fetch or coroutine runs and the loading screen is not hidden.
		if (FacebookManager.Instance.LoggedIn) {

			FacebookManager.Instance.RequestFriends (friends => {


				mFriends = friends;
				// Both picture callbacks decrement, so with 5 friends the list is built after the
				// fifth answer, whether it succeeded or failed.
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

			// This runs alongside the fetch and builds once the friends and each of their picture
			// requests have answered.
			StartCoroutine ("PopulateUI");
		}

	}

	IEnumerator PopulateUI ()
	{
		Debug.Log ("PopulateUI");
		// mFriends stays null until the friends callback runs, which keeps the initial count of 0
		// from ending the wait.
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
				// The rows go under the object named AskLivesPanel_ScrollView. Passing false makes
				// them use the parent's local layout rather than keep their world placement.
				instantiatedEntry.transform.SetParent (GameObject.Find ("AskLivesPanel_ScrollView").transform, false); /// Set parent is important - This is what makes the UI part work??



				Image image = instantiatedEntry.GetComponentInChildren<Image> ();
				if (entry.Picture != null)
					image.sprite = Sprite.Create (entry.Picture, new Rect (0, 0, 50, 50), new Vector2 (0.5f, 0.5f));
				Text buttonEntry = instantiatedEntry.GetComponentInChildren<Text> ();
				buttonEntry.text = " " + entry.FirstName + " " + entry.LastName;
				instantiatedEntry.name = "UserId" + entry.Id;

				Toggle toggleInvite = instantiatedEntry.GetComponentInChildren<Toggle> ();
				// The captured id and toggle tie each listener to its own row.
				var toggleId = entry.Id;
				toggleInvite.onValueChanged.AddListener(delegate {
					ToggleClicked(toggleId, toggleInvite);
				});
			}
		} else {
			Debug.LogError ("Friends still not loaded from FB servers. Edit WaitForSeconds above to longer period.");
		}
	}

	public void SendGifts ()
	{
		Debug.Log ("sending gifts to your friends...");

		var giftFriendIds = string.Join (",", friend_ids.ToArray ());
		Debug.Log ("friend_ids:" + giftFriendIds);
	
		string[] recipients = friend_ids.ToArray ();

		foreach (string recipient in recipients)
			print (recipient);
		
		// The request is sent as SEND with the sendgift data tag, and the callback only logs the
		// raw result.
		FB.AppRequest (
			message: "I just sent free coins to you!",
			actionType: OGActionType.SEND,
			objectId: objectId,
			to: recipients,
			data: "sendgift", 
			title: "Send a gift",
			callback: delegate (IAppRequestResult result) { 
				Debug.Log ("send gift successfully!");
				Debug.Log ("result" + result.RawResult);
			}
		);

		
	}

	public void ToggleClicked (string friendId, Toggle toggle)
	{
		Debug.Log ("ToggleClicked entry.Id :" + friendId);
		// Turning a toggle on appends the id, and turning it off removes the id's first
		// occurrence, so the list tracks the checked rows.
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
