/*
 * Button handlers that open pageToOpen in the in-app browser with a fixed title instead of the
 * URL, or that clear that browser's cache.
 */
using UnityEngine;


public class BrowserOpener : MonoBehaviour
{
    public string pageToOpen = "http://www.google.com";

    public void OnButtonClicked()
    {
        InAppBrowser.DisplayOptions options = new InAppBrowser.DisplayOptions();
        options.displayURLAsPageTitle = false;
        options.pageTitle = "InAppBrowser example";

        InAppBrowser.OpenURL(pageToOpen, options);
    }

    public void OnClearCacheClicked()
    {
        InAppBrowser.ClearCache();
    }
}
