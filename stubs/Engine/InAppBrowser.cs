// Stand-in for the InAppBrowser plugin: prints what the browser would show or run, and lets the
// host deliver a page's message to the bridge. Not the plugin's code.
using System;
using UnityEngine;
using UnityEngine.Events;

public static class InAppBrowser
{
    public class DisplayOptions
    {
        public bool displayURLAsPageTitle = true;
        public string pageTitle;
    }

    public static void OpenURL(string url) { OpenURL(url, new DisplayOptions()); }

    public static void OpenURL(string url, DisplayOptions displayOptions)
    {
        Console.WriteLine("[InAppBrowser] open " + url + " title: " + (displayOptions.displayURLAsPageTitle ? url : displayOptions.pageTitle));
    }

    public static void ClearCache() { Console.WriteLine("[InAppBrowser] cache cleared"); }
    public static void ExecuteJS(string jsCode) { Console.WriteLine("[InAppBrowser] run " + jsCode); }
}

public class InAppBrowserBridge : MonoBehaviour
{
    [Serializable] public class BrowserJSCallback : UnityEvent<string> { }

    public BrowserJSCallback onJSCallback = new BrowserJSCallback();

    /// <summary>A message posted by the open page.</summary>
    public void JSCallback(string message) { onJSCallback.Invoke(message); }
}
