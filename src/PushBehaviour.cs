/*
 * Handles Parse push notifications and start-up bookkeeping. An incoming push with an "alert"
 * field shows that text in the label and reveals the button, and every payload is passed to an
 * Android helper. On start it sends the device's UTC offset hours to a cloud function, then calls
 * a second function on the first run only. It also stores a start counter capped at 3 and copies
 * it to the current user profile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Parse;
using Facebook.MiniJSON;

public class PushBehaviour : MonoBehaviour
{
    public Transform button;
    public UILabel label;

    // Kept so that OnDestroy can take it off the static event.
    EventHandler<ParsePushNotificationEventArgs> _pushReceived;

	// Use this for initialization
	void Awake () 
	{

        // The handler is stored in the field in the same expression, so OnDestroy removes this
        // exact delegate from the static event.
        ParsePush.ParsePushNotificationReceived += _pushReceived = (sender, args) => 
        {
            var helper = new AndroidJavaClass("com.parse.ParsePushUnityHelper");
            
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            var dic = Json.Deserialize(args.StringPayload) as System.Collections.IDictionary;
            // Only payloads with an "alert" key change the UI; the raw payload is forwarded to
            // Java either way.
            if(dic.Contains("alert"))
            {
                label.text = dic["alert"].ToString();
                button.active = true;
            }

            helper.CallStatic("handleParsePushNotificationReceived", activity, args.StringPayload);
        };

        // Hours drops the minutes of the offset, so +05:30 is sent as 5.
        IDictionary<string, object> dic = new Dictionary<string, object> {{ "timeZone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours }};

        ParseCloud.CallFunctionAsync<IDictionary<string, object>>("updateInstallation", dic)
            .ContinueWith(t =>
                          {
                              var firstPlay = PlayerPrefs.GetString("firstPlay");
                              // The "firstPlay" flag is checked only after updateInstallation's
                              // task has finished.
                              if(string.IsNullOrEmpty(firstPlay))
                              {
                                  ParseCloud.CallFunctionAsync<IDictionary<string, object>>("tomorrowIn18", null);
                                  PlayerPrefs.SetString("firstPlay", "done");
                                  PlayerPrefs.Save();
                              }
                          });


        var countOfStarts = PlayerPrefs.GetInt("countOfStarts");
        // Stored values of 0, 1 and 2 go up by one, and 3 stays 3.
        if(countOfStarts < 3)
            countOfStarts++;

        PlayerPrefs.SetInt("countOfStarts", countOfStarts);
        PlayerPrefs.Save();
        Core.App.Instance.CurrentUserProfile.CountOfStarts = countOfStarts;
	}

    void OnDestroy()
    {
        ParsePush.ParsePushNotificationReceived -= _pushReceived;
    }


    public void SendPush()
    {
        IDictionary<string, object> dic = new Dictionary<string, object> {{ "timeZone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours }};

        Debug.Log("Sending Push request");

        ParseCloud.CallFunctionAsync<IDictionary<string, object>>("scheduledPush", dic)
            .ContinueWith(t =>
                          {
                                var res = t.Result;
                             
                          });
     
    }


    public void CloseButton()
    {
        // Hides the button that a push alert reveals.
        button.active = false;
    }

	// Update is called once per frame
	void Update () 
	{
	    
	}

}
