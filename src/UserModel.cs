/*
 * Serialisable user record, read as Data.INSTANCE.user, whose organisation seeds each new
 * customer. CreateModel parses one JSON object.
 */
using System;
using UnityEngine;



[Serializable]
public class UserModel
{

	   public string name;
	   public string organisation_type;
	   public OrganisationModel organisation;
    public string email;

    public string admin_pin;


    public static UserModel CreateModel(JSONObject json)
    {        
        return JsonUtility.FromJson<UserModel>(json.ToString());
    }
}
