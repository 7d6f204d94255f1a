/*
 * Lets the user pick follow-ups for the current model: a VR experience, a test drive, a digital
 * brochure or, for kmi models, a make and model newsletter request. On appear it restores each
 * toggle from the model's customerInfo and shows only the options the model supports. The toggle
 * handlers either write back to customerInfo or open a popup that collects what is still needed.
 * NextBtn sends the user to the terms step when VR is chosen and to the end choices otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using LordaRia.UINavigation;

public class ExperienceOptions : UIManagerPanel
{
	public Toggle vrToggle;
	public Toggle testDriveToggle;
	public Toggle brouchureToggle;
	public Toggle kmiToggle;
	public GameObject header;

	public override void ViewWillAppear(bool fromBackButton)
	{
		header.SetActive (!Data.INSTANCE.currentModel.kmi);

		vrToggle.isOn = Data.INSTANCE.currentModel.customerInfo.vr_taken;
		testDriveToggle.isOn = Data.INSTANCE.currentModel.customerInfo.book_testdrive;
		// A single brochure toggle stands for either delivery channel being recorded.
		brouchureToggle.isOn = Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure || Data.INSTANCE.currentModel.customerInfo.sms_send_digital_brochure;

		bool vrExperienceAvailable = false;
		// VR is offered only when the model names an experience and that experience's cache path
		// is among the files found on disk, so an experience that was never downloaded stays
		// hidden.
		if(!string.IsNullOrEmpty(Data.INSTANCE.currentModel.vr_experience) && DataImporter.instance.allFilesOnDisk.Contains(DataImporter.GetLocalCahcheFilePathForUrl(Data.INSTANCE.currentModel.vr_experience)))
		{
			vrExperienceAvailable = true;
		}
		vrToggle.gameObject.SetActive(vrExperienceAvailable);
		testDriveToggle.gameObject.SetActive(Data.INSTANCE.currentModel.test_drive);
		brouchureToggle.gameObject.SetActive(!string.IsNullOrEmpty(Data.INSTANCE.currentModel.brochure));

		// A kmi model replaces the three standard options with the newsletter toggle, and its
		// header is hidden above.
		if(Data.INSTANCE.currentModel.kmi)
		{
			kmiToggle.gameObject.SetActive(true);
			kmiToggle.isOn = Data.INSTANCE.currentModel.customerInfo.newsletter_request;

			vrToggle.gameObject.SetActive(false);
			testDriveToggle.gameObject.SetActive(false);
			brouchureToggle.gameObject.SetActive(false);
		}
		else
		{
			kmiToggle.gameObject.SetActive(false);
		}
	}

	public void NextBtn()
	{
		// The terms panel is inserted before the end choices only when VR was taken.
		if (vrToggle.isOn) {
			UIManager.INSTANCE.PerformSegueWithIdentifier ("Terms");
		} else {
			UIManager.INSTANCE.PerformSegueWithIdentifier ("EndChoices");
		}
	}
	public void VRToggle(bool isON)
	{
		Data.INSTANCE.currentModel.customerInfo.vr_taken = isON;
	}

	public void TestDriveToggle(bool isON)
	{
		if (isON) {
			// A test drive needs a phone number; without one the flag stays false and the popup
			// collects it. A booking already recorded, restored in ViewWillAppear, opens no popup.
			if(string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.telephone) && !Data.INSTANCE.currentModel.customerInfo.book_testdrive)
			{
				UIManager.INSTANCE.PerformSegueWithIdentifier ("TestDrivePhonePopUp");
			}
			else
			{
				Data.INSTANCE.currentModel.customerInfo.book_testdrive = true;
			}
		} else {
			Data.INSTANCE.currentModel.customerInfo.book_testdrive = false;
		}
	}

	public void DigitalBrochureToggle(bool isON)
	{
		// The flags are not set here; the brochure popup records the email or SMS choice. A choice
		// already recorded, restored in ViewWillAppear, opens no popup. Switching off clears both.
		if(isON && !Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure && !Data.INSTANCE.currentModel.customerInfo.sms_send_digital_brochure)
		{
			UIManager.INSTANCE.PerformSegueWithIdentifier ("BrochureOptionsPopUp");
		}
		else if(!isON)
		{
			Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure = false;
			Data.INSTANCE.currentModel.customerInfo.sms_send_digital_brochure = false;
		}
	}

	public void KmiToggle(bool isON)
	{
		// The popup opens each time the toggle turns on, and newsletter_request follows the toggle
		// whatever the popup records.
		if (isON) {
			UIManager.INSTANCE.PerformSegueWithIdentifier ("MakeModelPopUp");
		}

		Data.INSTANCE.currentModel.customerInfo.newsletter_request = isON;
	}
}
