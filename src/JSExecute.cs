/*
 * On start, subscribes to the scene's InAppBrowserBridge JavaScript callback and answers a "ping"
 * message by running javaScriptCode in the in-app browser.
 */
using UnityEngine;

public class JSExecute : MonoBehaviour
{
    public string javaScriptCode = "alert('pong!')";

    void Start()
    {
        InAppBrowserBridge inAppBrowserBridge = Object.FindObjectOfType<InAppBrowserBridge>();
        inAppBrowserBridge.onJSCallback.AddListener(OnMessageFromJS);
    }
    
    void OnMessageFromJS(string jsMessage)
    {
        if(jsMessage.Equals("ping"))
        {
            Debug.Log("Ping message received!");
            InAppBrowser.ExecuteJS(javaScriptCode);
        }
    }
}
