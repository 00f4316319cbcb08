/*
 * Lists the player's incoming Facebook app requests as toggle rows and lets selected gift requests
 * be accepted. Each time the object is enabled, it refetches the requests plus a 50x50 sender
 * picture for each. The PopulateUI coroutine waits for every answer before LoadAppRequests
 * rebuilds the rows. Toggles maintain mSelectedAppRequests. AcceptRequest pays out and deletes the
 * selected gift requests, then disables the panel so the next enable reloads the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

using Facebook;
using Facebook.Unity;
using InitScriptName;

public class RequestListManager : MonoBehaviour {

	List<AppRequest> mAppRequests;
	List<AppRequest> mSelectedAppRequests = new List<AppRequest>();
	int picturesPending;

	//Add your object ID here
	public string objectId = "YOUR_OBJECT_ID";

	GameObject instantiatedEntry;

	public GameObject prefabEntry;

	public GameObject loadingScreen;

	public Sprite[] textures;
	public Button acceptButton;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	/// <summary>
	/// This runs on every activation, so reopening the panel always fetches a fresh list.
	/// </summary>
	void OnEnable() {
		ReadAllRequests ();
	}

	void ReadAllRequests(){
		
		Debug.Log ("ReadAllRequests");
		loadingScreen.gameObject.SetActive (true);

		if (FacebookManager.Instance.LoggedIn) {

			// The list is cleared before the fetch so the coroutine waits for the new answer
			// rather than rebuilding from the previous list.
			mAppRequests = null;
			FacebookManager.Instance.ReadAllRequests (appRequests => {
				
				
				mAppRequests = appRequests;
				// Success and failure both decrement, so the wait ends once every sender picture
				// has answered, or at once when there are zero requests.
				picturesPending = mAppRequests.Count;
				
				foreach (var item in mAppRequests) {
					
					FacebookManager.Instance.RequestPicture (item.FromId, 50, 50, false, texture => {

						item.Picture = texture;
						picturesPending--;

					}, reason => {
						picturesPending--;
					});
					
				}
				
			}, reason => Debug.LogError (reason));
			
			// This starts alongside the fetch and waits until the requests and each of their
			// picture requests have answered.
			StartCoroutine ("PopulateUI");
		}
		
	}
	
	IEnumerator PopulateUI (){
		Debug.Log ("PopulateUI");
		while (mAppRequests == null || picturesPending > 0)
			yield return null;
		LoadAppRequests ();
	}
	
	void LoadAppRequests (){
		
		Debug.Log ("LoadAppRequests");

		//fix reload request bug
		foreach (Transform child in GameObject.Find("RequestListPanel_ScrollView").transform) {     
			Destroy(child.gameObject);
		}
		// The rows' toggles are gone, and so is what they had selected.
		mSelectedAppRequests.Clear ();

		if (mAppRequests != null) {
			acceptButton.interactable = true;

			loadingScreen.gameObject.SetActive (false);
			foreach (var item in mAppRequests) {
				
				instantiatedEntry = Instantiate (prefabEntry, transform.position, transform.rotation) as GameObject;
				instantiatedEntry.transform.SetParent (GameObject.Find ("RequestListPanel_ScrollView").transform, false); /// Set parent is important - This is what makes the UI part work??

				// The sender picture goes into the first Image found and the gift icon into the
				// second.
				Image[] images = instantiatedEntry.GetComponentsInChildren<Image> ();		       
				if (item.Picture != null)
					images [0].sprite = Sprite.Create (item.Picture, new Rect (0, 0, 50, 50), new Vector2 (0.5f, 0.5f));

				Text buttonEntry = instantiatedEntry.GetComponentInChildren<Text> ();
				string actionType = item.ActionType;
				string action = string.Empty;
				// Only the same string SendGiftsManager passes as data gets a suffix and an icon;
				// other rows show just the sender's name.
				if (actionType == "sendgift") {
					action = " send you free gift!";
					images [1].sprite = textures[0];
				}
				buttonEntry.text = item.FromName + action;
				instantiatedEntry.name = "ObjectRequestId" + item.Id;

				Toggle toggleInvite = instantiatedEntry.GetComponentInChildren<Toggle> ();

				var requestId = item.Id;
				var requestType = item.ActionType;
				var fromId = item.FromId;
				toggleInvite.onValueChanged.AddListener (delegate {
					
					ToggleClicked (requestId, requestType, fromId, toggleInvite);

				});
			
			}

		} else {
			Debug.LogError ("AppRequests still not loaded from FB servers. Edit WaitForSeconds above to longer period.");
		}
		
	}

	public void ToggleClicked (string requestId, string requestType, string fromId, Toggle toggle) {
		
		Debug.Log ("ToggleClicked request.Id :" + requestId);

		// A fresh request holding only the type, id and sender is enough for AcceptRequest, which
		// reads just ActionType and Id.
		AppRequest request = new AppRequest ();

		bool toggle_is_on = toggle.GetComponent<Toggle> ().isOn;
		if (toggle_is_on) {
			Debug.Log ("requestId:" + requestId + " isOn");

			request.ActionType = requestType;
			request.Id = requestId;
			request.FromId = fromId;

			mSelectedAppRequests.Add (request);
		} else {
			Debug.Log ("requestId:" + requestId + " isOff");
			// Turning a toggle off removes selected entries whose Id matches this row's id.
			for( int i=0; i<mSelectedAppRequests.Count; i++ ) {
				if(mSelectedAppRequests[i].Id == requestId) {
					mSelectedAppRequests.RemoveAt(i);
				}
			}
		}
	}

	public void AcceptRequest() {
		Debug.Log ("AcceptRequest");
		foreach (var request in mSelectedAppRequests) {
			Debug.Log ("selected requestId: " +request.Id);
			
			string requestId = request.Id;

			
			// Only gift requests are paid, at 100 coins each, and deleted; other selected types
			// are neither rewarded nor removed from the server.
			if (request.ActionType == "sendgift") {
				InitScript.Instance.AddCoins (100);
								
				// Delete the request after click accept
				deleteAppRequest (requestId);
								
				mAppRequests = null;
			}
			
		}
		// The selection is cleared before the panel is hidden, and OnEnable refetches the list on
		// the next opening.
		mSelectedAppRequests.Clear ();
		
		this.gameObject.SetActive(false);

	}

	private void deleteAppRequest(string requestId) {
		// Success is logged. A failure is ignored, and the coins already granted are kept.
		FacebookManager.Instance.DeleteAppRequest (
			requestId,
			() => {
			Debug.Log ("request " + requestId + " successfully deleted!");
		},reason => {
		}
		);
		
	}
	
}
