/*
 * Drives a four-page lead capture wizard in which every page is an instance of this panel, and
 * pageIndex (1 to 4) selects its behaviour. On each appearance a page clears its error styling and
 * copies its fields from Data.INSTANCE.currentCustomer. Next validates the page, writes the fields
 * back and segues by identifier to the following page. Page 1 takes title and name, page 2 contact
 * details, page 3 opt-ins and policy text, and page 4 shows a read-only summary. Page 2 detours
 * through a postcode look-up unless the user is a dealer or the model is flagged kmi.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LordaRia.UINavigation;

public class DataCapture : UIManagerPanel
{
    [Header("Generic")]
    public int pageIndex;

    /// <summary>
    /// Points at whichever page appeared most recently, because every page overwrites it in
    /// ViewWillAppear.
    /// </summary>
    public static DataCapture CURRENT_CAPTURE;

    [Header("Page 1")]
    public Dropdown_OBDAREX titleDropdown;
    public InputField firstnameInputField;
    public InputField surnameInputField;

    [Header("Page 2")]
    public InputField phoneInputField;
    public InputField emailInputField;
    public InputField postcodeInputField;

    public GameObject phonePopUp;
    public GameObject emailPopUp;
    public GameObject postcodePopUp;


    [Header("Page 3")]
    public TextMeshProUGUI optInPolicy;

    public Toggle emailToggle;
    public Toggle smsToggle;
    public Toggle phoneToggle;

    public Text optInConfirmBtnText;
    public ContentSizeFitter contentFitter;

    // SUMMARY SCREEN
    [Header("Page 4")]

    public Text dealer;
    public Text title;
    public Text firstname;
    public Text surname;
    public Text phone;
    public Text email;
    public Text postcode;


    
   public override void ViewWillAppear(bool fromBackButton)
   {  
      CURRENT_CAPTURE = this;
      switch (pageIndex)
      {
         // SCREEN 1
         case 1:
            ClearTitleErrors();
            ClearFirstNameErrors();
            ClearSurNameErrors();

            if (string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.title)){
               // The text "Title" doubles as the no-selection marker that Valid checks.
               titleDropdown.selected.text = "Title";
            } else {
               titleDropdown.selected.text = Data.INSTANCE.currentCustomer.title;
            }

            firstnameInputField.text = Data.INSTANCE.currentCustomer.first_name;
            surnameInputField.text = Data.INSTANCE.currentCustomer.surname;
         break;
         // SCREEN 2
         case 2:

            ClearPhoneErrors();
            ClearEmailErrors();
            ClearPostcodeErrors();

            phoneInputField.text = Data.INSTANCE.currentCustomer.telephone;
            emailInputField.text = Data.INSTANCE.currentCustomer.email;
            postcodeInputField.text = Data.INSTANCE.currentCustomer.postal_code;

            // A customer who opted into SMS or phone but has no number gets a highlighted phone
            // field. Page 2 validation itself still lets an empty phone through.
            if (string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.telephone)){
               if (Data.INSTANCE.currentCustomer.sms_opt_in || Data.INSTANCE.currentCustomer.phone_opt_in){
                  phoneInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
               }
            }

         break;
         // SCREEN 3
         case 3:
            // Without a telephone, the SMS and phone opt-ins are forced off and written back at
            // once, so the stored flags match the toggles before the user touches them.
            if (string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.telephone))
            {
               smsToggle.isOn = false;
               phoneToggle.isOn = false;
            } else {
               smsToggle.isOn = Data.INSTANCE.currentCustomer.sms_opt_in;
               phoneToggle.isOn = Data.INSTANCE.currentCustomer.phone_opt_in;
            }

            emailToggle.isOn = Data.INSTANCE.currentCustomer.email_opt_in;

            Data.INSTANCE.currentCustomer.sms_opt_in = smsToggle.isOn;
            Data.INSTANCE.currentCustomer.phone_opt_in = phoneToggle.isOn;

            // The fitter is switched off while the policy text and toggle visibility change, and
            // ViewDidAppear switches it back on.
            contentFitter.enabled = false;
            smsToggle.gameObject.SetActive(!Data.INSTANCE.currentModel.kmi);
            phoneToggle.gameObject.SetActive(!Data.INSTANCE.currentModel.kmi);
            emailToggle.gameObject.SetActive(!Data.INSTANCE.currentModel.kmi);

            // For kmi models the three opt-in toggles are hidden and the kmi policy is shown
            // instead. Either policy has its "<DEALER>" marker replaced by the user's name.
            if (Data.INSTANCE.currentModel.kmi)
            {
                optInPolicy.text = Data.INSTANCE.kmi_policy.Replace("<DEALER>",Data.INSTANCE.user.name);
                optInConfirmBtnText.text = "AGREE & CONTINUE";
            }else{
                optInPolicy.text = Data.INSTANCE.opt_in_policy.Replace("<DEALER>",Data.INSTANCE.user.name);
                optInConfirmBtnText.text = "NEXT";
            }
         break;
         // SCREEN 4
         case 4:

            // DealerNameForID returns null when no dealer has this dealer_id.
            dealer.text =  DealerModel.DealerNameForID(Data.INSTANCE.currentCustomer.organisation.dealer_id);
            title.text = Data.INSTANCE.currentCustomer.title;
            firstname.text = Data.INSTANCE.currentCustomer.first_name;
            surname.text = Data.INSTANCE.currentCustomer.surname;
            phone.text = (!string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.telephone)) ? Data.INSTANCE.currentCustomer.telephone : "No telephone";
            email.text = Data.INSTANCE.currentCustomer.email;
            postcode.text = Data.INSTANCE.currentCustomer.postal_code;

         break;
      }
   }

   public override void ViewDidAppear (bool fromBackButton)
   {
      switch (pageIndex)
      {
         // SCREEN 1
        case 1:
            break;

        
         // SCREEN 2
         case 2:
         break;
         // SCREEN 3
        case 3:
            // Re-enabled only once the panel has appeared, pairing with the disable in
            // ViewWillAppear.
            contentFitter.enabled = true;
            break;
         // SCREEN 4
        case 4:
            break;
      }
   }
   

   // Screen Selection all call the next 'PerformSegueWithIdentifier' from the UIPanel

   public void Next()
   {
      switch (pageIndex)
      {
         // SCREEN 1
         case 1:
            // Fields are written back only when validation passes, so a failed page leaves
            // currentCustomer unchanged.
            if (Valid() == true )
            {
               Data.INSTANCE.currentCustomer.title = titleDropdown.selected.text;
               Data.INSTANCE.currentCustomer.first_name = firstnameInputField.text;
               Data.INSTANCE.currentCustomer.surname = surnameInputField.text;

               UIManager.INSTANCE.PerformSegueWithIdentifier("DataCapture2");
            }
            break;
         
               // SCREEN 2
         case 2:
            if (Valid() == true )
            {
               Data.INSTANCE.currentCustomer.telephone = phoneInputField.text;
               Data.INSTANCE.currentCustomer.email = emailInputField.text;
               Data.INSTANCE.currentCustomer.postal_code = postcodeInputField.text;
               // Non-dealer users with non-kmi models go through the postcode look-up first;
               // PostcodePicked also segues to page 3.
               if (!Data.INSTANCE.user.organisation_type.Equals("dealer") && !Data.INSTANCE.currentModel.kmi)
               {
                   UIManager.INSTANCE.PerformSegueWithIdentifier("PostcodeLookUp");
               }
               else
               {
                   UIManager.INSTANCE.PerformSegueWithIdentifier("DataCapture3");
               }
            }
            break;


         // SCREEN 3
        case 3:

            // Valid has no page 3 rules and returns true, so these toggles are always saved.
            if (Valid() == true )
            {
               Data.INSTANCE.currentCustomer.email_opt_in = emailToggle.isOn;
               Data.INSTANCE.currentCustomer.sms_opt_in = smsToggle.isOn;
               Data.INSTANCE.currentCustomer.phone_opt_in = phoneToggle.isOn;

               UIManager.INSTANCE.PerformSegueWithIdentifier("DataCapture4");
            }
         break;

         // SCREEN 4
        case 4:
            // The summary page saves nothing and moves on without validation.
            UIManager.INSTANCE.PerformSegueWithIdentifier("ExperienceOptions");

         break;

      }
   }


   public void PostcodePicked(){
       UIManager.INSTANCE.PerformSegueWithIdentifier("DataCapture3");

   }

   // Validation
   

   public bool Valid()
   {
         // Every check runs even after one fails, so all the bad fields on a page are marked at
         // once.
         bool valid = true;

      // Pages 3 and 4 have no case here and so return true.
      switch (pageIndex)
      {
         // SCREEN 1
         case 1:
            // "Required" must fail too, because a failed check shows its error by replacing the
            // selected text; without this, a retry would pass.
            if (titleDropdown.selected.text == "Title" || titleDropdown.selected.text == "Required")
            {
               titleDropdown.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
               titleDropdown.selected.color = Color.red;
               titleDropdown.selected.text = "Required";
               valid = false;
            }
            if (string.IsNullOrEmpty(firstnameInputField.text))
            {
               firstnameInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
               firstnameInputField.placeholder.GetComponent<Text>().color = Color.red;
               firstnameInputField.placeholder.GetComponent<Text>().text = "Required";
               valid = false;
            }
            if (string.IsNullOrEmpty(surnameInputField.text))
            {
               surnameInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
               surnameInputField.placeholder.GetComponent<Text>().color = Color.red;
               surnameInputField.placeholder.GetComponent<Text>().text = "Required";
               valid = false;
            }
         break;
         // SCREEN 2
         case 2:
            // Phone is optional, but once given it must be at least 11 characters. A 10-character
            // entry turns the text red and opens phonePopUp.
            if (!string.IsNullOrEmpty(phoneInputField.text) && phoneInputField.text.Length < 11)
            {
               phoneInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
               phoneInputField.textComponent.GetComponent<Text>().color = Color.red;
               phonePopUp.SetActive(true);
               valid = false;
            }
            // An empty address gets "Required" in its placeholder. A non-empty one that fails
            // IsValidEmail gets red text and emailPopUp.
            if (string.IsNullOrEmpty(emailInputField.text))
            {
               emailInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
               emailInputField.placeholder.GetComponent<Text>().color = Color.red;
               emailInputField.placeholder.GetComponent<Text>().text = "Required";
               valid = false;
            }
            else if (!DataImporter.IsValidEmail(emailInputField.text))
            {
               emailInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
               emailInputField.textComponent.GetComponent<Text>().color = Color.red;
               emailPopUp.SetActive(true);
               valid = false;
            }

            if (string.IsNullOrEmpty(postcodeInputField.text))
            {
               postcodeInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
               postcodeInputField.placeholder.GetComponent<Text>().color = Color.red;
               postcodeInputField.placeholder.GetComponent<Text>().text = "Required";
               valid = false;
            }
            else if (postcodeInputField.text.Length > 8 || postcodeInputField.text.Length < 5)
            {
               postcodeInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBoxAlert;
               postcodeInputField.textComponent.GetComponent<Text>().color = Color.red;
               postcodePopUp.SetActive(true);
               valid = false;
            }
         break;

      }

      return valid;

   }

    /// <summary>
    /// Copies the user's organisation dealer_id onto the customer's organisation.
    /// </summary>
    public void ResetPostcodeLookUp(){
        Data.INSTANCE.currentCustomer.organisation.dealer_id = Data.INSTANCE.user.organisation.dealer_id;
    }

   #region Error Clean UP

   /// <summary>
   /// Each Clear method restores the default colour and input sprite and hides its pop-up if it has
   /// one. None of them resets the text, so callers refill the fields afterwards, as ViewWillAppear
   /// does.
   /// </summary>
   public void ClearTitleErrors()
   {
      titleDropdown.selected.color = Data.INSTANCE.defualtInputColor;
      titleDropdown.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
   }

   public void ClearFirstNameErrors()
   {
      firstnameInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
      firstnameInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
   }

   public void ClearSurNameErrors()
   {
      surnameInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
      surnameInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
   }

   public void ClearPhoneErrors()
   {
      phoneInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
      phoneInputField.textComponent.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
      phoneInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
      phonePopUp.SetActive(false);
   }

   public void ClearEmailErrors()
   {
      emailInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
      emailInputField.textComponent.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
      emailInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
      emailPopUp.SetActive(false);
   }

   public void ClearPostcodeErrors()
   {
      postcodeInputField.placeholder.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
      postcodeInputField.textComponent.GetComponent<Text>().color = Data.INSTANCE.defualtInputColor;
      postcodeInputField.GetComponent<Image>().sprite = Data.INSTANCE.inputBox;
      postcodePopUp.SetActive(false);
   }

   #endregion

   #region Opt UI

   public void SmsToggleBtn(bool isON)
   {
       Data.INSTANCE.currentCustomer.sms_opt_in = isON;
       if (isON)
       {
           // The opt-in is stored before the pop, so when page 2 next appears it highlights the
           // empty phone field.
           if (string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.telephone))
           {
               // MISSING NUMBER REQUEST
               UIManager.INSTANCE.PopPanelFromStack();
           }
       }
   }

   public void PhoneToggleBtn(bool isON)
   {
       Data.INSTANCE.currentCustomer.phone_opt_in = isON;
       if (isON)
       {

           // Follows the same rule as SmsToggleBtn, applied to phone opt-in.
           if (string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.telephone))
           {
               // MISSING NUMBER REQUEST
               UIManager.INSTANCE.PopPanelFromStack();
           }
       }
   }

   public void EmailToggleBtn(bool isON)
   {
       // Email needs no check here, because page 2 already requires a valid address.
       Data.INSTANCE.currentCustomer.email_opt_in = isON;
   }
   
   #endregion
    
}
