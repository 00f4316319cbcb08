/*
 * Handles the social menu's buttons. Each Show method plays the click sound and activates one
 * named child panel under the SocialComponents object, and CloseMenu hides this object.
 * AppInviteFriends opens a Facebook app invite and grants coins when it completes. Logout signs
 * out, and SharePostToFacebook logs in with publish permission before posting the current level as
 * a story.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook;
using Facebook.Unity;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;
using InitScriptName;

public class SocialComponents : MonoBehaviour
{


	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{

	}

	public void AppInviteFriends() {
		// The second argument, the preview image URL, is passed as null.
		FB.Mobile.AppInvite (
			new System.Uri ( "https://fb.me/YOUR_APP_LINK_ID" ),
			null,
			delegate(IAppInviteResult result) {
				// 1000 coins are granted only when the invite completes: no Error and not cancelled.
				if(result.Error != null)
				{
					Debug.Log(result.Error);
				} else if (!result.Cancelled) {
					Debug.Log("Earned free coins for successfully invite friends");
					InitScript.Instance.AddCoins(1000);
				}
			}
		);

	}

	public void ShowAppInvitesPanel ()
	{
		SoundBase.Instance.GetComponent<AudioSource> ().PlayOneShot (SoundBase.Instance.click);
		// Transform.Find also finds inactive children, which GameObject.Find would not, so the
		// hidden panel is reached through its active parent.
		GameObject.Find ("SocialComponents").transform.Find ("AppInvitesPanel").gameObject.SetActive (true);
	}


	// Added function to allow users to logout
	public void Logout ()
	{
		
		FB.LogOut ();
		
	}

	public void ShowInvitableFriendsPanel ()
	{

		SoundBase.Instance.GetComponent<AudioSource> ().PlayOneShot (SoundBase.Instance.click);
		GameObject.Find ("SocialComponents").transform.Find ("InvitableFriendsPanel").gameObject.SetActive (true);
	}

	public void ShowAppRequestsPanel ()
	{
		SoundBase.Instance.GetComponent<AudioSource> ().PlayOneShot (SoundBase.Instance.click);
		GameObject.Find ("SocialComponents").transform.Find ("AppRequestsPanel").gameObject.SetActive (true);
	}

	public void ShowSendGiftsPanel ()
	{
		SoundBase.Instance.GetComponent<AudioSource> ().PlayOneShot (SoundBase.Instance.click);
		GameObject.Find ("SocialComponents").transform.Find ("SendGiftsPanel").gameObject.SetActive (true);
	}

	public void ShowFriendsLeaderboardPanel ()
	{
		SoundBase.Instance.GetComponent<AudioSource> ().PlayOneShot (SoundBase.Instance.click);
		GameObject.Find ("SocialComponents").transform.Find ("FriendsLeaderboardPanel").gameObject.SetActive (true);
	}


	public void CloseMenu ()
	{
		SoundBase.Instance.GetComponent<AudioSource> ().PlayOneShot (SoundBase.Instance.click);
		this.gameObject.SetActive (false);
	}

	public void SharePostToFacebook ()
	{
		SoundBase.Instance.GetComponent<AudioSource> ().PlayOneShot (SoundBase.Instance.click);
		// GetInt returns 0 when no OpenLevel key is saved, and in that case 0 is the level that
		// gets posted.
		int levelCompleted = PlayerPrefs.GetInt ("OpenLevel");
		
		// The text is looked up before the asynchronous login, so the callbacks can still write to
		// it after the menu is hidden.
		Text messageText = GameObject.Find ("MessageText").gameObject.GetComponent<Text> ();
		
		List<string> readPermissions = new List<string>() {"publish_actions"};

		// A failure of either the login or the post shows the same message.
		FacebookManager.Instance.LoginWithPublish (readPermissions, () => {
			
			FacebookManager.Instance.PostStory (levelCompleted, () => {
				this.gameObject.SetActive (false);
				messageText.text = "Posted to Facebook!";
			}, reason => {
				Debug.Log("reason:"+reason);
				messageText.text="Unable to post";
			});
			
		}, reason => {
			messageText.text = "Unable to post";
		});


		
	
	    }
}
