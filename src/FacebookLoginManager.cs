using UnityEngine;
using Facebook;
using UnityEngine.UI;

public class FacebookLoginManager : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void CloseMenu()
    {

        // Hides this menu and then shows the app invites panel, which is looked up by name under
        // the SocialComponents object.
        gameObject.SetActive(false);

        GameObject panel = GameObject.Find("SocialComponents").transform.Find("AppInvitesPanel").gameObject;
        panel.SetActive(true);

    }
}
