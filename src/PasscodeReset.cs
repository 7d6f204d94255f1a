/*
 * Sends a new 6-character admin pin, together with the account password, to the reset endpoint.
 * ResetBtn checks the pin length and then posts a form with a bearer-token header. ResetCallback
 * stores the returned pin in user.admin_pin and returns to the Passcode panel.
 */
using System.Collections.Generic;
using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Passcode reset.
/// </summary>
public class PasscodeReset : UIManagerPanel {
    public InputField   passcodeInputField;
    public InputField   passwordInputField;
    public GameObject   spinner;
    public GameObject   resetBtn;

    /* Open */

    /// <summary>
    /// View will appear.
    /// </summary>
    /// <param name="fromBackButton">If set to <c>true</c> from back button.</param>
    public override void ViewWillAppear(bool fromBackButton)
    {
        passcodeInputField.text = string.Empty;
        passwordInputField.text = string.Empty;
        
        spinner.SetActive(false);
        resetBtn.SetActive(true);
    }

    /* Actions */
    
    /// <summary>
    /// Resets the button.
    /// </summary>
    public void ResetBtn()
    {
        // The pin length is checked before any request is made; exactly 6 characters are required,
        // so both 5 and 7 are rejected.
        if (passcodeInputField.text.Length != 6)
        {
            Data.INSTANCE.ApiCallFailed("Admin pin length must be\n6 characters"); return;
        }

        spinner.SetActive(true);
        resetBtn.SetActive(false);
                
        // The bearer token comes from OAuthConfig.accessToken at the moment of the call.
        Dictionary<string,string> headers = new Dictionary<string,string> {
            {"X-Requested-With", "XMLHttpRequest"},
            {"Authorization", "Bearer " + OAuthConfig.accessToken}
        };
        
        WWWForm form = new WWWForm();
        form.AddField("password", passwordInputField.text);
        form.AddField("passcode", passcodeInputField.text);
        // ResetCallback receives the response text and an error string, and a null error means
        // success.
        DataImporter.PostFormToUrl(Data.BASE_URL + Data.PASSCODE_RESET, form, ResetCallback, headers);
    }
    
    /// <summary>
    /// Resets the callback.
    /// </summary>
    /// <param name="jsonString">Json string.</param>
    public void ResetCallback(string jsonString, string error)
    {
        if (error == null)
        {
            JSONObject statusData = new JSONObject(jsonString);
        
            // The returned "passcode" value replaces user.admin_pin, which is what
            // Passcode.LoginBtn verifies against.
            Data.INSTANCE.user.admin_pin = statusData["passcode"].str;
            
            UIManager.INSTANCE.ShowWarning("ADMIN PIN RESET",
                                           "Your new admin pin is: " + Data.INSTANCE.user.admin_pin,
                                           "OKAY",
                                           null,
                                           (btnString) =>
                                           {
                                               // Returns to the Passcode panel, whose
                                               // ViewWillAppear resets its field and button.
                                               UIManager.INSTANCE.PopToPanelWithIdentifier("Passcode");
                                           });
        }
        else
        {
            Data.INSTANCE.ApiCallFailed(error);
        }
    }
}
