/*
 * Serialisable lead record that the capture screens fill in. It has two helpers: one starts a
 * fresh customer seeded from the user's organisation, and the other queues
 * Data.INSTANCE.currentCustomer for submission. Submission serialises the record to JSON, encrypts
 * it with a named public key and queues it under a single "data" field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



[Serializable]
public class CustomerModel
{

	 public string datetime;
    public string organisation_type;
    public OrganisationModel organisation;

    public string title;
    public string first_name;
    public string surname;
    public string email;
    public string telephone;

    public bool checkbox_disclaimer;
    public bool parent_disclaimer;
    public bool email_opt_in;
    public bool sms_opt_in;
    public bool phone_opt_in;
    public List<CustomerVehicleModel> models;
    public string postal_code;
    public string additional_info;
    public string current_make; // current make
    public string current_model;

    /// <summary>
    /// Telephone is not required here. JsonUtility writes fields only, so this property never
    /// appears in the submitted JSON.
    /// </summary>
    public bool isComplete
    {
        get
        {
            return ((!String.IsNullOrEmpty(title))&& (!String.IsNullOrEmpty(first_name)) && (!String.IsNullOrEmpty(surname)) && (!String.IsNullOrEmpty(email)) && (!String.IsNullOrEmpty(postal_code)));
        }
    }

    public static void SubmitCustomer()
    {
        string customerJson = JsonUtility.ToJson(Data.INSTANCE.currentCustomer);

        // The whole customer JSON is encrypted as one piece, then wrapped so the queued payload is
        // an object with just the "data" string.
        string publicKey = Encryption.GetKeyString("rsa-jc-public");
        string encryptedData = Encryption.GenerateEncrypedMessage(customerJson,publicKey);

        JSONObject data = new JSONObject();
        data.AddField("data",encryptedData);

        DataQue.AddJson(Data.SUBMIT_URL_ENCRYPTED,data.ToString(), null);
    }

   public static void NewCustomer(){
      Data.INSTANCE.currentCustomer = new CustomerModel();
       Data.INSTANCE.currentCustomer.organisation_type = Data.INSTANCE.user.organisation_type;
       // This copies the reference, so the customer and the user share one OrganisationModel.
       // Setting dealer_id to 0 below therefore also zeroes the customer's dealer_id.
       Data.INSTANCE.currentCustomer.organisation = Data.INSTANCE.user.organisation;
       Data.INSTANCE.currentCustomer.models = new List<CustomerVehicleModel>();

      Data.INSTANCE.currentModel = new VehicleModel();

      if (Data.INSTANCE.user.organisation_type.Equals("event")){
        Data.INSTANCE.user.organisation.dealer_id = 0;
      }
   }

}
