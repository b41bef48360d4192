/*
 * Shows one button that asks the current Android activity to open an auth client; on9sAuthClient
 * logs the user ID string it receives.
 */
using UnityEngine;

public class testJar : MonoBehaviour
{
    //---------------------------------------------------------
    // Use this for initialization
    void Start () {
	
	}

    // Update is called once per frame
    //---------------------------------------------------------
    void Update () {

    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(50, 50, 250, 250), "Test Java"))
		{
			Debug.LogWarning("startGalleTecAuthClient");
            startGalleTecAuthClient();
		}
	}

    public void startGalleTecAuthClient()
    {
        // The using block disposes the Java class handle once the activity has been fetched and
        // called.
        using (var pluginClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            var jo = pluginClass.GetStatic<AndroidJavaObject>("currentActivity");
            // Passes this object's name and the method name on9sAuthClient as call arguments.
            jo.Call("nsNewActivity_AuthClient", gameObject.name, "on9sAuthClient");
        }
    }

    public void on9sAuthClient(string userID)
    {
        Debug.LogWarning("[0]on9sAuthClient: " + userID);
    }
}
