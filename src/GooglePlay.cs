/*
 * On Start, activates Google Play Games as Unity's Social provider and signs in the local user,
 * logging the user name or a failure.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GooglePlay : MonoBehaviour {

    static System.Action<bool> mw;
   

	// Use this for initialization
	void Start () {
        GooglePlayGames.PlayGamesPlatform.Activate();
        Social.localUser.Authenticate((bool success) => {
            if (success) {
                Debug.Log("Welcome " + Social.localUser.userName);
            }
            else {
                Debug.Log("Authentication failed.");
            }
        });
    }
	
	// Update is called once per frame
	void Update () {

	}
    
}
