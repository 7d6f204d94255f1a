using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Test drive phone pop up.
/// </summary>
public class TestDrivePhonePopUp : UIManagerPanel
{
    public Toggle phoneToggle;
    public InputField phoneInputField;
    public GameObject phonePopUp;

    /* Open */

    /// <summary>
    /// View will appear.
    /// </summary>
    /// <param name="fromBackButton">If set to <c>true</c> from back button.</param>
    public override void ViewWillAppear(bool fromBackButton)
    {
        // Clears any error state left from the last time the pop-up was open.
        ClearPhoneErrors(false);
        phoneInputField.text = Data.INSTANCE.currentCustomer.telephone;
    }

    /* Actions */
    
    /// <summary>
    /// Confirm this instance.
    /// </summary>
    public void Confirm()
    {
        bool proceed = true;
        
        if (string.IsNullOrEmpty(phoneInputField.text))
        {
            phoneInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
            phoneInputField.placeholder.GetComponent<Text>().color = Color.red;
            phoneInputField.placeholder.GetComponent<Text>().text = "Required";
            proceed = false;
        }
        else if (phoneInputField.text.Length < 11)
        {
            phoneInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
            phoneInputField.textComponent.color = Color.red;
            phonePopUp.SetActive(true);
            proceed = false;
        }

        if (proceed)
        {
            Data.INSTANCE.currentCustomer.telephone = phoneInputField.text;
            // Booking is recorded only after a valid number; Cancel leaves the booking flag
            // unchanged.
            Data.INSTANCE.currentModel.customerInfo.book_testdrive = true;
            UIManager.INSTANCE.PopPanelFromStack();
        }
    }

    /// <summary>
    /// Cancel this instance.
    /// </summary>
    public void Cancel()
    {
        UIManager.INSTANCE.PopPanelFromStack();
        // Turns the phone toggle off after the pop-up closes so it shows no booking.
        phoneToggle.isOn = false;
    }
    
    /// <summary>
    /// Clears the phone errors.
    /// </summary>
    /// <param name="isON">If set to <c>true</c> is on.</param>
    public void ClearPhoneErrors(bool isON = false)
    {
        // Resets the error styling only when called with false; passing true does nothing.
        if (!isON)
        {
            phoneInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
            phoneInputField.textComponent.color = Data.INSTANCE.defualtInputColor;
            phoneInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
            phonePopUp.SetActive(false);
        }
    }
}
