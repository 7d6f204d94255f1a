/*
 * Pop-up for choosing whether the current vehicle's digital brochure goes by SMS, email or both.
 * Its toggles load from currentModel.customerInfo and its phone field from currentCustomer. Send
 * writes all three back and closes the panel only when validation passes. The preview button is
 * dimmed every frame while Data.INSTANCE.brochuresDownload is false.
 */
using UnityEngine;
using UnityEngine.UI;
using LordaRia.UINavigation;



public class BrochureOptionsPopUp : UIManagerPanel
{
   public Toggle brochureToggle;

   public Toggle smsToggle;
   public InputField phoneInputField;
   public Toggle emailToggle;

   public GameObject phonePopUp;

   public Image previewBtn;

 public override void ViewWillAppear(bool fromBackButton)
   {  
    ClearPhoneErrors();
    // currentModel.customerInfo is read without a null check, so it must exist before this panel
    // appears.
    phoneInputField.text = Data.INSTANCE.currentCustomer.telephone;

    smsToggle.isOn = Data.INSTANCE.currentModel.customerInfo.sms_send_digital_brochure;
    emailToggle.isOn = Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure;
   }

   private void LateUpdate() {
        if (Data.INSTANCE.brochuresDownload){
            previewBtn.color = Color.white;
        }
        else{
            // The button is set to 30% alpha while brochures are unavailable; because the check
            // runs every frame, it brightens once the flag turns true.
            previewBtn.color = new Color(1f,1f,1f,0.3f);
        }
   }

   public void PreviewBtn()
   {
       Data.INSTANCE.ShowBrochure(Data.INSTANCE.currentModel.brochure);
   }

   public void Send()
   {
      bool submit = true;

      // The phone number is checked only when SMS is chosen. An empty field shows "Required" in
      // the placeholder; fewer than 11 characters turns the text red and opens phonePopUp.
      if (smsToggle.isOn)
      {
        if (string.IsNullOrEmpty(phoneInputField.text)){
          phoneInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
          phoneInputField.placeholder.GetComponent<Text>().color = Color.red;
          phoneInputField.placeholder.GetComponent<Text>().text = "Required";
          submit = false;
        }else if (phoneInputField.text.Length < 11)
        {
          phoneInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
          phoneInputField.textComponent.GetComponent<Text>().color = Color.red;
          phonePopUp.SetActive(true);
          submit = false;
        }
      
        
      }


      // With neither channel chosen, the send is refused without any visible error.
      if (!smsToggle.isOn && !emailToggle.isOn)
      {
          submit = false;
      }


      if (submit)
      {
        Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure = emailToggle.isOn;
        Data.INSTANCE.currentModel.customerInfo.sms_send_digital_brochure = smsToggle.isOn;
        // The phone field is written back even when only email is chosen.
        Data.INSTANCE.currentCustomer.telephone = phoneInputField.text;
        UIManager.INSTANCE.PopPanelFromStack();
      }

      

   }

   public void Cancel()
   {
       UIManager.INSTANCE.PopPanelFromStack();
       brochureToggle.isOn = false;
   }


   public void ClearPhoneErrors(bool isON=false)
   {
        // Passing true skips the reset, so the errors stay until this is called with false or no
        // argument.
        if (!isON)
        {
            phoneInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
            phoneInputField.textComponent.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
            phoneInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
            phonePopUp.SetActive(false);
        }
   }

   

}
