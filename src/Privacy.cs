/*
 * Turns off the text's ContentSizeFitter while the panel is appearing and turns it back on once it
 * has appeared, so the layout is recalculated then.
 */
using LordaRia.UINavigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Privacy.
/// </summary>
public class Privacy : UIManagerPanel
{
    public ContentSizeFitter contentSizeFitter;

    public override void ViewWillAppear( bool fromBackButton )
    {
        base.ViewWillAppear(fromBackButton);
        contentSizeFitter.enabled = false;
    }
    
    public override void ViewDidAppear( bool fromBackButton )
    {
        base.ViewDidAppear(fromBackButton);
        contentSizeFitter.enabled = true;
    }
}
