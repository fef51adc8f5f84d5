/*
 * Shares a screenshot on Android. Awake publishes the component as a static instance, and Start
 * keeps it alive across scene loads. Share_Image is a coroutine and must be started with
 * StartCoroutine. It waits for the frame to finish and captures the screen to a PNG in the
 * persistent data folder. It then builds an ACTION_SEND intent that points at the file and starts
 * it from the current Unity activity.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class ShareItManager : MonoBehaviour
{

    public static ShareItManager instance;

    void Awake()
    {
        // The last ShareItManager to wake replaces any earlier one.
        instance = this;
    }

    void Start()
    {
        DontDestroyOnLoad(this);
    }

    public IEnumerator Share_Image()
    {

        // ReadPixels copies from the active render target, so capturing waits until the whole
        // frame has been drawn.
        yield return new WaitForEndOfFrame();

        Texture2D screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
        screenTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenTexture.Apply();

        byte[] dataToSave = screenTexture.EncodeToPNG();
        // The encoded bytes are kept, so the texture is destroyed at once to free its memory.
        Destroy(screenTexture);

        // The name has one-second resolution, so two shares within the same second write to the
        // same file.
        string destination = System.IO.Path.Combine(Application.persistentDataPath, System.DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".png");

        File.WriteAllBytes(destination, dataToSave);

        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);

        intentObject.Call<AndroidJavaObject>("setType", "image/png");

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

        currentActivity.Call("startActivity", intentObject);
    }
}
