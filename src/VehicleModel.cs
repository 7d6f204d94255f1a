/*
 * Serialisable vehicle entries parsed from each element of a JSON array, plus
 * CustomerVehicleModel, which holds the per-vehicle choices a customer makes. The brochure pop-up
 * reads and writes the customerInfo flags, and the capture screens swap their opt-in page when kmi
 * is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class VehicleModel
{

    public string name;
    public int id;
    public string id_string;
    public string model_identifier;
    public string listing_image;
    public string vr_experience;
    public float vr_experience_offset;
    public string vr_experience_type;
    public int vr_experience_file_size;
    public string brochure;
    public bool test_drive;
    public bool kmi;

    /// <summary>
    /// The brochure pop-up reads these flags without a null check, so this must be set before that
    /// pop-up appears.
    /// </summary>
    public CustomerVehicleModel customerInfo;

    public static List<VehicleModel> CreateModel(JSONObject json)
    {
        var records = new List<VehicleModel>();

        foreach (JSONObject vehicleRecord in json.list)
        {
            records.Add(JsonUtility.FromJson<VehicleModel>(vehicleRecord.ToString()));
        }

        return records;
    }

}


[Serializable]
public class CustomerVehicleModel
{
    public string id_string;
    public string model_identifier;
    public bool email_send_digital_brochure;
    public bool sms_send_digital_brochure;
    public bool book_testdrive;
    public bool vr_taken;
    public int star_rating;
    public bool newsletter_request;

}
