/*
 * Drives the invite-friends panel. On Start it either reuses the list FacebookManager already
 * holds or, when logged in, fetches invitable friends and starts a download coroutine for each
 * picture. PopulateUI then polls until the list and every picture are present and builds one row
 * per friend, each with a picture, a name and a toggle. The row toggles add or remove ids in
 * friend_ids, and the select-all toggle sets every row toggle. Invite sends the collected ids
 * through FacebookManager.InviteFriends. The built list is stored back in FacebookManager, so a
 * later Start skips the network.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook;

public class InvitableFriendsManager : MonoBehaviour 
{
    delegate void LoadPictureCallback(Texture2D texture);
    List<Facebook.InvitableFriend> mInvitableFriends;
    /// <summary>
    /// Holds only the most recently built row, because it is overwritten on each loop pass.
    /// </summary>
    GameObject instantiatedEntry; //Private variable to store a reference to the entry gameobject
    private int entrycount = 0;
    public GameObject prefabEntry; //Public variable to store a reference to the entry prefab
    public UnityEngine.UI.Toggle toggleSelectAll;
    public UnityEngine.UI.Button inviteFriendsButton;
    public GameObject loadingScreen;
    /// <summary>
    /// Ids of the friends currently ticked. An id is added when its toggle turns on and its first
    /// occurrence is removed when the toggle turns off.
    /// </summary>
    List<string> friend_ids = new List<string>();

    // Use this for initialization
    void Start () {

        // The toggle's new value is ignored here, because ToggleSelectAllClicked reads
        // toggleSelectAll.isOn itself.
        toggleSelectAll.onValueChanged.AddListener((a) =>
        {
            this.ToggleSelectAllClicked();
        });

        // Call invitable friends the first time
        mInvitableFriends = FacebookManager.Instance.InvitableFriends;
        // A non-null list was stored by an earlier LoadInvitableFriends, after all its pictures
        // had loaded, so rows can be built at once.
        if (mInvitableFriends != null)
            LoadInvitableFriends();
        else
            CallInvitableFriends();             
    }

    private void CallInvitableFriends()
    {
        Debug.Log("CallInvitableFriends");
        // When the user is not logged in, nothing is requested, the loading screen stays up and
        // the invite button keeps its state.
        if (FacebookManager.Instance.LoggedIn)
        {
            // The pictures load asynchronously, after this callback; the list is drawn once all
            // of them have arrived.
            FacebookManager.Instance.GetInvitableFriends((List<Facebook.InvitableFriend> invitableFriends) => {
                mInvitableFriends = invitableFriends;

                foreach (Facebook.InvitableFriend entry in mInvitableFriends)
                {
                    // A per-iteration local gives each picture callback its own friend to fill,
                    // whatever way the loop variable is captured.
                    Facebook.InvitableFriend friendEntry = entry;

                    string pictureURL = entry.PictureURL;
                    LoadPictureURL(pictureURL, (texture) => {
                        Debug.Log("pic url: " + pictureURL);
                        friendEntry.Picture = texture;
                    });
                }
            }, (string reason) => {
                Debug.LogError(reason);
            });

            // Rows are built once the friends and all their pictures have arrived.
            StartCoroutine("PopulateUI");
        }
    }

    /// <summary>
    /// Checks again each frame. Exists is false on an empty list, so an empty result goes straight
    /// to LoadInvitableFriends. With 3 friends and 2 pictures in, the loop keeps waiting.
    /// </summary>
    IEnumerator PopulateUI()
    {
        Debug.Log("PopulateUI");
        while (mInvitableFriends == null || mInvitableFriends.Exists(f => f.Picture == null))
            yield return null;

        // Load data once it has arrived
        LoadInvitableFriends();
    }

    private void LoadInvitableFriends()
    {
        Debug.Log("LoadInvitableFriends");
        if (mInvitableFriends != null)
        {
            // Stored so that the next Start takes the cached list without fetching or downloading
            // again.
            FacebookManager.Instance.SetInvitableFriends(mInvitableFriends);
            loadingScreen.gameObject.SetActive(false);
            inviteFriendsButton.interactable = true;
            foreach (Facebook.InvitableFriend entry in mInvitableFriends)
            {
                instantiatedEntry = Instantiate(prefabEntry, transform.position, transform.rotation) as GameObject;
                // Passing false keeps the row's local layout rather than its world position, so
                // the scroll view's layout places it.
                instantiatedEntry.transform.SetParent(GameObject.Find("InvitableFriendsPanel_ScrollView").transform, false);
                // Takes the first Image found in the row, the root included, so the prefab's
                // picture image must be the first one.
                UnityEngine.UI.Image image = instantiatedEntry.GetComponentInChildren<UnityEngine.UI.Image>();
                // The sprite rect is the whole picture, which LoadImageIntoTexture sizes to the
                // downloaded image, whatever the requested 64 by 64.
                image.sprite = Sprite.Create(entry.Picture, new Rect(0, 0, entry.Picture.width, entry.Picture.height), new Vector2(.5f, .5f));
                UnityEngine.UI.Text EntryText = instantiatedEntry.GetComponentInChildren<UnityEngine.UI.Text>();
                EntryText.text = "" + entry.Name;
                // The row name carries the friend id, so a row can be found by id.
                instantiatedEntry.name = "UserId" + entry.Id;

                UnityEngine.UI.Toggle toggleInvite = instantiatedEntry.GetComponentInChildren<UnityEngine.UI.Toggle>();
                
                    // A per-row copy makes each listener report its own friend's id.
                    string toggleId = entry.Id;
                    toggleInvite.onValueChanged.AddListener((a) =>
                    {
                        this.ToggleClicked(toggleId, toggleInvite);
                    });
                
            }
        }
        else
            Debug.LogError("Invitable friends still not loaded from FB servers. Edit WaitForSeconds above to longer period.");
    }

    /// <summary>
    /// The joined string and the loop are only logged. The recipients passed on are the ids in
    /// friend_ids in the order they were ticked.
    /// </summary>
    public void Invite()
    {
        Debug.Log("Invite friends to play this game...");
        
        string friendIds = string.Join(",", friend_ids.ToArray());
        Debug.Log("friend_ids:" + friendIds);

        var recipients = friend_ids.ToArray();
        foreach (var friend in recipients)
        {
            print(friend);
        }

       // The callback runs whatever the dialog's result is, because InviteFriends calls it without
       // checking the result.
       FacebookManager.Instance.InviteFriends("Come and play this exciting game!", "Select friends to invite.", friend_ids.ToArray(), () => {
                                                    Debug.Log("friends successfully invited!"); 
                                              });  
        
    }

    public void ToggleClicked(string friendId, Toggle toggle)
    {
        Debug.Log("ToggleClicked entry.Id :" + friendId);

        bool toggleIsOn = toggle.GetComponent<Toggle>().isOn;
        if (toggleIsOn)
        {
            Debug.Log("toggleId:" + friendId + " isOn");
            friend_ids.Add(friendId);
        }
        else
        {
            Debug.Log("toggleId:" + friendId + " isOff");
            friend_ids.Remove(friendId);
        }

        string friendIds = string.Join(",", friend_ids.ToArray());
        Debug.Log("friend_ids:" + friendIds);
    }

    /// <summary>
    /// Sets every Toggle under the scroll view. Each toggle whose value changes fires its own row
    /// listener, which updates friend_ids.
    /// </summary>
    public void ToggleSelectAllClicked()
    {
        bool toggleSelectAllIsOn = toggleSelectAll.isOn;
        
        if (toggleSelectAllIsOn)
        {
            Debug.Log("toggleSelectAll isOn");
        }
        else
        {
            Debug.Log("toggleSelectAll isOff");
        }

        GameObject invitablePanel = GameObject.Find("InvitableFriendsPanel_ScrollView");
        Toggle[] toggleInvitables = invitablePanel.GetComponentsInChildren<Toggle>();
        foreach (Toggle toggle in toggleInvitables)
        {
          toggle.isOn = toggleSelectAllIsOn;
        }
    }

    IEnumerator LoadPictureEnumerator(string url, LoadPictureCallback callback)
    {
        WWW www = new WWW(url);
        // This 64 by 64 texture is only a target, and LoadImageIntoTexture replaces its size and
        // contents.
        Texture2D picTexture = new Texture2D(64, 64, TextureFormat.DXT1, false);

        yield return www;

        // The bytes are copied into the texture before Dispose releases the request, so the order
        // of these two lines matters.
        www.LoadImageIntoTexture(picTexture);
        www.Dispose();

        callback(picTexture);
    }

	/// <summary>
	/// The coroutine belongs to this component, so it stops if the object is deactivated or
	/// destroyed before the download ends.
	/// </summary>
	private void LoadPictureURL(string url, LoadPictureCallback callback)
	{
		StartCoroutine (LoadPictureEnumerator (url, callback));
	}
}
