/*
 * Serialisable organisation record whose factory parses a single JSON object through JsonUtility.
 */
using System;
using UnityEngine;

[Serializable]
public class OrganisationModel
{
    public int dealer_id;
    public int event_id;
    public string name;
    public string campaign_code;

    public static OrganisationModel CreateModel(JSONObject json)
    {         
        return JsonUtility.FromJson<OrganisationModel>(json.ToString());       
    }
}
