/*
 * Shows the Facebook leaderboard. On Start, if the user is logged in, it requests scores and
 * numbers each entry. It then asks FacebookManager for a 50 by 50 picture per entry and counts
 * down picturesPending whether each request succeeds or fails. LoadEntries polls each frame until
 * the scores have arrived and no picture request is pending. It then builds one row per entry with
 * a one-based rank, the name, the score and the picture.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook;

public class LeaderboardManager : MonoBehaviour 
{
    List<Facebook.LeaderboardEntry> mLeaderboard;
    GameObject instantiatedEntry; //Private variable to store a reference to the entry gameobject
    /// <summary>
    /// Gives each entry its RankLoc in arrival order.
    /// </summary>
    private int entrycount = 0;
    private int picturesPending = 0;
    public GameObject prefabEntry; //Public variable to store a reference to the entry prefab

    // Use this for initialization
    void Start () {
        CallLeaderboard();
    }	

    private void CallLeaderboard ()
	{
		Debug.Log ("CallLeaderboard");
        if (FacebookManager.Instance.LoggedIn)
        {
			FacebookManager.Instance.RequestScores((List<Facebook.LeaderboardEntry> leaderboard) => {
                foreach (Facebook.LeaderboardEntry entry in leaderboard)
                {
                    entry.RankLoc = entrycount;
                    entrycount++;
                }
                mLeaderboard = leaderboard;
                // Set before any picture request, because a cached picture answers inside
                // RequestPicture and decrements the count during the loop.
                picturesPending = mLeaderboard.Count;
				
                foreach (Facebook.LeaderboardEntry entry in mLeaderboard)
                {
                    Facebook.LeaderboardEntry lbEntry = entry;
                    // lbEntry is a per-iteration copy, so each callback fills its own entry.
                    FacebookManager.Instance.RequestPicture (entry.Id, 50, 50, false, (Texture2D texture) => {
                        lbEntry.Picture = texture;
                        picturesPending--;
                    }, (string reason) => {
                        picturesPending--;
                    });
                }
            }, (string reason) => {
                Debug.LogError(reason);
            });

            StartCoroutine("LoadEntries");
        }
    }

    IEnumerator LoadEntries()
    {
        // Entries are built once the scores and each picture request have answered.
        while (mLeaderboard == null || picturesPending > 0)
            yield return null;

        if (mLeaderboard != null)
        {
            int rank = 0;
            foreach (Facebook.LeaderboardEntry entry in mLeaderboard)
            {
                rank++;
                instantiatedEntry = Instantiate(prefabEntry, transform.position, transform.rotation) as GameObject;
                instantiatedEntry.transform.SetParent(GameObject.Find("Panel_ScrollView").transform, false);
                // The prefab's Text components must come in hierarchy order as rank, name and
                // score, and there must be at least three.
                UnityEngine.UI.Text[] EntryText = instantiatedEntry.GetComponentsInChildren<UnityEngine.UI.Text>();
                UnityEngine.UI.Image image = instantiatedEntry.GetComponentInChildren<UnityEngine.UI.Image>();
                // A failed picture request leaves Picture null, so that row keeps the prefab's own
                // sprite.
                if (entry.Picture != null)
                    image.sprite = Sprite.Create(entry.Picture, new Rect(0, 0, 50, 50), new Vector2(.5f, .5f));
                // The displayed rank starts at 1, while RankLoc starts at 0.
                EntryText[0].text = "" + rank;
                EntryText[1].text = "" + entry.Name;
                EntryText[2].text = "" + entry.Score;
                instantiatedEntry.name = "Entry" + rank;
            }
        }
        else
            Debug.LogError("leaderboard still not loaded from FB servers. Edit WaitForSeconds above to longer period.");
    }
}
