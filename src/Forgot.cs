/*
 * Password recovery form: it checks that the email is present and well formed, and marks the field
 * in red on failure. Only a valid address is passed to Data.ForgotBtn.
 */
using UnityEngine;
using UnityEngine.UI;
using LordaRia.UINavigation;

public class Forgot : UIManagerPanel
{
	public InputField emailInputField;

	public GameObject emailPopUp;

	public override void ViewWillAppear(bool fromBackButton)
	{
		// Clears error styling left from an earlier visit; only the placeholder's colour is reset,
		// not its text.
		ClearEmailErrors();
	}

	public void ClearEmailErrors()
	{
		emailInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
		emailInputField.textComponent.color = Data.INSTANCE.defualtInputColor;
		emailInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
		emailPopUp.SetActive(false);
	}

	public void Recover()
	{
		bool formValid = true;

		// Empty input puts "Required" in the placeholder. A malformed address turns the typed text
		// red and shows the email popup instead.
		if (string.IsNullOrEmpty (emailInputField.text)) {
			emailInputField.GetComponent<Image> ().sprite = Data.INSTANCE.inputBoxAlert;
			emailInputField.placeholder.GetComponent<Text> ().color = Color.red;
			emailInputField.placeholder.GetComponent<Text> ().text = "Required";
			formValid = false;
		} else if (!DataImporter.IsValidEmail (emailInputField.text)) {
			emailInputField.GetComponent<Image> ().sprite = Data.INSTANCE.inputBoxAlert;
			emailInputField.textComponent.color = Color.red;
			emailPopUp.SetActive (true);
			formValid = false;
		} 

		if (!formValid)
			return;

		Data.INSTANCE.ForgotBtn (emailInputField.text);
	}


}
