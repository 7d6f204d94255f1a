/*
 * Sign-in form: it checks the email and password locally and marks each failed field in red. Only
 * when every check passes does it store the credentials in OAuthConfig and start the OAuth
 * request. Success loads the user and closes this panel, a rejected login shows a warning and
 * restores the button, and other errors go to Data.ApiCallFailed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LordaRia.UINavigation;

public class Login : UIManagerPanel
{
	public InputField emailInputField;
	public InputField passwordInputField;

	public GameObject emailPopUp;

	public GameObject spinner;

	public GameObject loginBtn;

	public override void ViewWillAppear(bool fromBackButton)
	{
		// The fields are cleared on every appearance so earlier credentials are not left on
		// screen.
		emailInputField.text = string.Empty;
		passwordInputField.text = string.Empty;

		ClearEmailErrors();
		ClearPasswordErrors();

		spinner.SetActive (false);
		loginBtn.SetActive (true);
	}

	public void ClearEmailErrors()
	{
		emailInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
		emailInputField.textComponent.color = Data.INSTANCE.defualtInputColor;
		emailInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
		emailPopUp.SetActive(false);
	}

	public void ClearPasswordErrors()
	{
		passwordInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
		passwordInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
	}

	public void LogIn()
	{
		bool formValid = true;

		if(string.IsNullOrEmpty(emailInputField.text))
		{
			emailInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
			emailInputField.placeholder.GetComponent<Text>().color = Color.red;
			emailInputField.placeholder.GetComponent<Text>().text = "Required";
			formValid = false;
		}
		else if(!DataImporter.IsValidEmail(emailInputField.text))
		{
			emailInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
			emailInputField.textComponent.color = Color.red;
			emailPopUp.SetActive(true);
			formValid = false;
		}

		// The password is checked even after an email failure, so every bad field is flagged at
		// once.
		if(string.IsNullOrEmpty(passwordInputField.text))
		{
			passwordInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
			passwordInputField.placeholder.GetComponent<Text>().color = Color.red;
			passwordInputField.placeholder.GetComponent<Text>().text = "Required";
			formValid = false;
		}

		if (!formValid)
			return;

		// The spinner replaces the button while the request runs, so the form cannot be submitted
		// twice.
		spinner.SetActive (true);
		loginBtn.SetActive (false);

		// Credentials go into OAuthConfig before the OAuth call is made.
		OAuthConfig.USER_NAME = emailInputField.text;
		OAuthConfig.PASSWORD = passwordInputField.text;

		DataImporter.OAuth (Data.BASE_URL + Data.AUTH, false, LoginSuccess, LoginFailed, Data.INSTANCE.ApiCallFailed);

	}

	public void LoginSuccess()
	{
		spinner.SetActive (false);
		// User data is requested before this panel is popped.
		Data.INSTANCE.GetUser (true);
		UIManager.INSTANCE.PopPanelFromStack ();
	}

	public void LoginFailed()
	{
		spinner.SetActive (false);
		loginBtn.SetActive (true);

		// Pressing the warning's button pops the top panel from the stack.
		UIManager.INSTANCE.ShowWarning ("OOPS", "The email address or password you entered was incorrect.\n\nPlease try again.", "OKAY", null, (string btnString) => {
			UIManager.INSTANCE.PopPanelFromStack ();
		});
	}
}
