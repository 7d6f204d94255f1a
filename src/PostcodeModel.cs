/*
 * Serialisable outcode location. CreateModel parses each element of a JSON array into a list, and
 * DealerModel looks these up by outcode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



[Serializable]
public class PostcodeModel
{

	 public string outcode;
    public float latitude;
    public float longitude;

    public static List<PostcodeModel> CreateModel(JSONObject json)
    {
        var records = new List<PostcodeModel>();

        foreach (JSONObject postcodeRecord in json.list)
        {
            records.Add(JsonUtility.FromJson<PostcodeModel>(postcodeRecord.ToString()));
        }

        return records;
    }
}
