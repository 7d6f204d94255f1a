/*
 * Gates the admin dashboard behind the admin pin. ViewWillAppear calls Data.GetUser(false), clears
 * the entry field and shows the login button. LoginBtn checks the typed pin against the stored
 * BCrypt hash and, on a match, loads admin data before moving to AdminDashboard.
 */
using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Passcode.
/// </summary>
public class Passcode : UIManagerPanel {
    public InputField   passcodeInputField;
    public GameObject   spinner;
    public GameObject   loginBtn;

    /* Open */

    /// <summary>
    /// View will appear.
    /// </summary>
    /// <param name="fromBackButton">If set to <c>true</c> from back button.</param>
    public override void ViewWillAppear(bool fromBackButton)
    {
        Data.INSTANCE.GetUser(false);
        
        passcodeInputField.text = string.Empty;
        
        spinner.SetActive(false);
        loginBtn.SetActive(true);
    }

    /* Actions */

    /// <summary>
    /// Logins the button.
    /// </summary>
    public void LoginBtn()
    {
        // BCrypt.Verify hashes the typed text with the salt and cost stored in admin_pin and
        // compares the result with that hash.
        bool verified = BCrypt.Net.BCrypt.Verify(passcodeInputField.text, Data.INSTANCE.user.admin_pin);
        if (verified)
        {
            // The button is swapped for the spinner so it cannot be pressed again while
            // GetAdminData is loading.
            spinner.SetActive(true);
            loginBtn.SetActive(false);
            
            Data.INSTANCE.GetAdminData(() => {
                // The segue happens only in the completion callback, so the dashboard opens after
                // the admin data has arrived.
                UIManager.INSTANCE.PerformSegueWithIdentifier("AdminDashboard");
            });
        }
        else
        {
            UIManager.INSTANCE.ShowWarning("OOPS",
                                           "The admin pin you entered was incorrect.\n\nPlease try again.",
                                           "OKAY",
                                           null,
                                           (btnString) =>
                                           {
                                               UIManager.INSTANCE.PopPanelFromStack();
                                           });
        }
    }
}
