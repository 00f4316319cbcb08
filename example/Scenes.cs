// The engine's part: builds in code the two scenes that the game's scripts imply, as Unity would
// load them from scene files, with blank placeholders for art and sounds.
using InitScriptName;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// Program.Start calls this before its first Engine.LoadScene, so these two names are the ones
	/// the starting argument and the load command should use; each builder makes all of its scene's
	/// objects from nothing.
	/// </summary>
	public static void Register ()
	{
		Engine.AddScene ("Lobby", BuildLobby);
		Engine.AddScene ("Canvas", BuildCanvas);
	}

	/// <summary>
	/// The object is parented with worldPositionStays false and then given its own active flag.
	/// When active is false or the parent is inactive, the object is inactive in the hierarchy, and
	/// Program's show command skips it and everything under it.
	/// </summary>
	static GameObject Make (string name, Transform parent, bool active = true)
	{
		GameObject gameObject = new GameObject (name);
		if (parent != null)
			gameObject.transform.SetParent (parent, false);
		gameObject.SetActive (active);
		return gameObject;
	}

	/// <summary>
	/// Works like Make, with one component of type T added. Returning the component lets callers
	/// set its fields and still reach the object through its gameObject and transform.
	/// </summary>
	static T Make<T> (string name, Transform parent, bool active = true) where T : Component, new()
	{
		return Make (name, parent, active).AddComponent<T> ();
	}

	/// <summary>
	/// The handler goes into onClick. Program's click command invokes onClick through Engine.Call,
	/// but only while the button is found and interactable.
	/// </summary>
	static Button MakeButton (string name, Transform parent, UnityAction handler)
	{
		Button button = Make<Button> (name, parent);
		button.onClick.AddListener (handler);
		return button;
	}

	// A list row, kept under the inactive holder until copied: its pictures, then its texts, then a toggle.
	static GameObject Row (Transform holder, int images, int texts, bool toggle)
	{
		// The row is active itself but sits under the inactive Prefabs holder, so show leaves it
		// out. For example, Row (prefabs, 1, 3, false) gives Picture0, Text0, Text1 and Text2, in
		// that child order.
		GameObject row = Make ("Row", holder);
		for (int i = 0; i < images; i++)
			Make<Image> ("Picture" + i, row.transform);
		for (int i = 0; i < texts; i++)
			Make<Text> ("Text" + i, row.transform);
		if (toggle)
			Make<Toggle> ("Toggle", row.transform);
		return row;
	}

	// SoundBase first: InitScript.Awake reads it.
	static Transform MakeBase ()
	{
		// SoundBase and its AudioSource share one root object, which also gets two named blank
		// clips. InitScript is made after it, as its own root.
		SoundBase sound = Make<SoundBase> ("SoundBase", null);
		sound.gameObject.AddComponent<AudioSource> ();
		sound.click = new AudioClip { name = "click" };
		sound.coins = new AudioClip { name = "coins" };
		Make<InitScript> ("InitScript", null);
		return Make ("Prefabs", null, false).transform;
	}

	static void BuildLobby ()
	{
		// Each builder calls MakeBase first, so every scene gets its own SoundBase, InitScript and
		// Prefabs holder.
		Transform prefabs = MakeBase ();
		MobileLoginManager login = Make<MobileLoginManager> ("MobileLoginManager", null);
		MakeButton ("DisplaySocialUI", login.transform, login.DisplaySocialUI);
		MakeButton ("HideLoginPanel", login.transform, login.HideLoginPanel);
		MakeButton ("CallFBLogout", login.transform, login.CallFBLogout);

		SocialComponents social = Make<SocialComponents> ("SocialComponents", null);
		Transform menu = social.transform;
		MakeButton ("ShowAppInvitesPanel", menu, social.ShowAppInvitesPanel);
		MakeButton ("ShowAppRequestsPanel", menu, social.ShowAppRequestsPanel);
		MakeButton ("ShowSendGiftsPanel", menu, social.ShowSendGiftsPanel);
		// This button and the next start inactive, so show leaves them out until something
		// activates them.
		MakeButton ("InviteFriendsButton", menu, social.ShowInvitableFriendsPanel).gameObject.SetActive (false);
		MakeButton ("FriendsLeaderboardButton", menu, social.ShowFriendsLeaderboardPanel).gameObject.SetActive (false);
		MakeButton ("Logout", menu, social.Logout);
		MakeButton ("CloseMenu", menu, social.CloseMenu);

		// The login panel is an inactive child of the menu. Its FBLogin button is stored in the
		// login manager's loginFBButton field.
		FacebookLoginManager loginPanel = Make<FacebookLoginManager> ("FacebookLoginPanel", menu, false);
		login.loginFBButton = MakeButton ("FBLogin", loginPanel.transform, login.FBLogin).gameObject;
		MakeButton ("CloseLoginPanel", loginPanel.transform, loginPanel.CloseMenu);

		GameObject invitesPanel = Make ("AppInvitesPanel", menu, false);
		MakeButton ("AppInviteFriends", invitesPanel.transform, social.AppInviteFriends);

		InvitableFriendsManager invitable = Make<InvitableFriendsManager> ("InvitableFriendsPanel", menu, false);
		invitable.toggleSelectAll = Make<Toggle> ("SelectAll", invitable.transform);
		invitable.inviteFriendsButton = MakeButton ("Invite", invitable.transform, invitable.Invite);
		// Invite here and AcceptRequest below start non-interactable, so the click command refuses
		// them until code sets interactable.
		invitable.inviteFriendsButton.interactable = false;
		invitable.loadingScreen = Make ("Loading", invitable.transform);
		Make ("InvitableFriendsPanel_ScrollView", invitable.transform);
		invitable.prefabEntry = Row (prefabs, 1, 1, true);

		RequestListManager requests = Make<RequestListManager> ("AppRequestsPanel", menu, false);
		requests.acceptButton = MakeButton ("AcceptRequest", requests.transform, requests.AcceptRequest);
		requests.acceptButton.interactable = false;
		MakeButton ("CloseAppRequestsPanel", requests.transform, () => requests.gameObject.SetActive (false));
		requests.loadingScreen = Make ("Loading", requests.transform);
		// The sprite is a single 50 by 50 blank texture named gift, and gift is the name show
		// prints for any picture that uses it.
		requests.textures = new [] { Sprite.Create (new Texture2D (50, 50) { name = "gift" }, new Rect (0, 0, 50, 50), new Vector2 (0.5f, 0.5f)) };
		Make ("RequestListPanel_ScrollView", requests.transform);
		requests.prefabEntry = Row (prefabs, 2, 1, true);

		SendGiftsManager gifts = Make<SendGiftsManager> ("SendGiftsPanel", menu, false);
		MakeButton ("SendGifts", gifts.transform, gifts.SendGifts);
		gifts.loadingScreen = Make ("Loading", gifts.transform);
		Make ("AskLivesPanel_ScrollView", gifts.transform);
		gifts.prefabEntry = Row (prefabs, 1, 1, true);

		LivesRequestManager lives = Make<LivesRequestManager> ("AskLivesPanel", menu, false);
		// This button lives on the menu, not in the panel, and its only action is to activate the
		// inactive AskLivesPanel.
		MakeButton ("ShowAskLivesPanel", menu, () => lives.gameObject.SetActive (true));
		MakeButton ("AskLives", lives.transform, lives.AskLives);
		lives.loadingScreen = Make ("Loading", lives.transform);
		Make ("AskLivesPanel_ScrollView", lives.transform);
		lives.prefabEntry = Row (prefabs, 1, 1, true);

		LeaderboardManager leaderboard = Make<LeaderboardManager> ("FriendsLeaderboardPanel", menu, false);
		Make ("Panel_ScrollView", leaderboard.transform);
		leaderboard.prefabEntry = Row (prefabs, 1, 3, false);

		// A second SocialComponents sits on its own active root, separate from the menu's one; its
		// close button calls CloseMenu on this instance.
		SocialComponents share = Make<SocialComponents> ("SharePanel", null);
		MakeButton ("SharePostToFacebook", share.transform, share.SharePostToFacebook);
		MakeButton ("CloseSharePanel", share.transform, share.CloseMenu);
		Make<Text> ("MessageText", null);
	}

	static void BuildCanvas ()
	{
		Transform prefabs = MakeBase ();
		CanvasManager canvas = Make<CanvasManager> ("CanvasManager", null);
		// The preloader starts inactive. The CanvasManager gets its preloader, name text and user
		// picture through the fields set here.
		canvas.Preloader = Make ("Preloader", canvas.transform, false);
		canvas.nameText = Make<Text> ("NameText", canvas.transform);
		canvas.userPic = Make<Image> ("UserPic", canvas.transform);
		MakeButton ("FBLogin", canvas.transform, canvas.FBLogin);
		Make ("FriendsListPanel_ScrollView", canvas.transform);
		// A background image, then the picture, then rank, name and score.
		canvas.prefabEntry = Row (prefabs, 2, 3, false);
	}
}
