/*
 * Collects the star rating for the current model and offers a test drive or brochure if these are
 * not already chosen. ViewWillAppear copies the saved choices from currentModel.customerInfo into
 * the controls. A toggle is shown only when its option is offered and not yet taken, and the
 * header appears only if a toggle is shown. NextBtn saves the rating, plus the test drive when its
 * toggle is visible, and moves on to EndChoices.
 */
using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rate.
/// </summary>
public class Rate : UIManagerPanel
{
    public GameObject addHeader;
    public Toggle testdriveToggle;
    public Toggle brouchureToggle;
    public StarRating starRating;

    /* Open */

    /// <summary>
    /// View will appear.
    /// </summary>
    /// <param name="fromBackButton">If set to <c>true</c> from back button.</param>
    public override void ViewWillAppear(bool fromBackButton)
    {
        starRating.currentRating = Data.INSTANCE.currentModel.customerInfo.star_rating;
        // Re-applying the rating through ImageClickedAtIndex updates the star images to match the
        // saved value.
        starRating.ImageClickedAtIndex(starRating.currentRating);
            
        testdriveToggle.isOn = Data.INSTANCE.currentModel.customerInfo.book_testdrive;
        brouchureToggle.isOn = Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure || Data.INSTANCE.currentModel.customerInfo.sms_send_digital_brochure;
            
        // The test drive toggle is shown only when the model offers test drives and none has been
        // booked yet.
        testdriveToggle.gameObject.SetActive(!Data.INSTANCE.currentModel.customerInfo.book_testdrive && Data.INSTANCE.currentModel.test_drive);
        brouchureToggle.gameObject.SetActive(!Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure && !Data.INSTANCE.currentModel.customerInfo.sms_send_digital_brochure && !string.IsNullOrEmpty(Data.INSTANCE.currentModel.brochure));

        addHeader.SetActive(testdriveToggle.gameObject.activeSelf || brouchureToggle.gameObject.activeSelf);
    }

    /* Actions */
    
    /// <summary>
    /// Nexts the button.
    /// </summary>
    public void NextBtn()
    {
        // A hidden toggle means a test drive was already booked or is not offered, so the saved
        // flag is left unchanged.
        if (testdriveToggle.gameObject.activeSelf)
        {
            Data.INSTANCE.currentModel.customerInfo.book_testdrive  = testdriveToggle.isOn;
        }
            
        Data.INSTANCE.currentModel.customerInfo.star_rating = starRating.currentRating;
        
        UIManager.INSTANCE.PerformSegueWithIdentifier("EndChoices");
    }
    
    /// <summary>
    /// Toggles the digital brochures.
    /// </summary>
    /// <param name="isON">If set to <c>true</c> is on.</param>
    public void DigitalBrochureToggle(bool isON)
    {
        // Turning the toggle on opens the brochure options pop-up; the brochure flags are not
        // written here or in NextBtn.
        if (isON)
        {
            UIManager.INSTANCE.PerformSegueWithIdentifier("BrochureOptionsPopUp");
        }
    }
}
