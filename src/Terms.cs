/*
 * Requires agreement before VR. The toggles and button are reset on appear, Update enables Agree
 * whenever either toggle is on, and AgreeBtn saves both disclaimer flags before going to the VR
 * panel.
 */
using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Terms.
/// </summary>
public class Terms : UIManagerPanel
{
    public Toggle           agreeToggle;
    public Toggle           parentToggle;
    public Button           agreeBtn;
    public ContentSizeFitter contentSizeFitter;

    public override void ViewWillAppear( bool fromBackButton )
    {
        agreeToggle.isOn = false;
        parentToggle.isOn = false;
        agreeBtn.interactable = false;
        // As in Privacy, the fitter is off while appearing and turned on again in ViewDidAppear.
        contentSizeFitter.enabled = false;
    }
    
    public override void ViewDidAppear( bool fromBackButton )
    {
        base.ViewDidAppear(fromBackButton);
        contentSizeFitter.enabled = true;
    }

	private void Update()
	{
        // This is re-checked every frame, so the button follows the toggles with no change
        // handlers.
        agreeBtn.interactable = agreeToggle.isOn || parentToggle.isOn;
    }

    /// <summary>
    /// Agrees the button.
    /// </summary>
    public void AgreeBtn()
    {
        Data.INSTANCE.currentCustomer.checkbox_disclaimer = agreeToggle.isOn;
        Data.INSTANCE.currentCustomer.parent_disclaimer = parentToggle.isOn;
        UIManager.INSTANCE.PerformSegueWithIdentifier("VR");
    }
}
