/*
 * Loads dealer records from JSON and ranks them by great-circle distance from a postcode. The
 * postcode's outcode is matched case-insensitively against Data.INSTANCE.postcode_locations for
 * coordinates. GetClosestDealers then sorts the full Data.INSTANCE.dealers list using Distance as
 * the key. DealerNameForID resolves a dealer_id to a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[Serializable]
public class DealerModel
{

    public string name;
    public int id;
    public int lorvitra_id;
    public int dealer_id;
    public string address_1;
    public string address_2;
    public string address_3;
    public string address_4;
    public string city;
    public string postcode;
    public string country;

    public float latitude;
    public float longitude;

    public static List<DealerModel> CreateModel(JSONObject json)
    {
        var records = new List<DealerModel>();

        foreach (JSONObject dealerRecord in json.list)
        {
            records.Add(JsonUtility.FromJson<DealerModel>(dealerRecord.ToString()));
        }

        return records;
    }

    public static List<DealerModel> GetClosestDealers(string postcode)
    {
        try
        {
            // Treats the last three characters as the inward code; the space between the two halves
            // is trimmed, so "AB1 2CD" and "AB12CD" both give outcode "AB1".
            string outcode = postcode.Substring(0, postcode.Length - 3).Trim();

            PostcodeModel pm = Data.INSTANCE.postcode_locations.Where(location => location.outcode.Equals(outcode, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            // The catch turns any failure into null rather than an empty list. Examples are a
            // postcode shorter than three characters, or an outcode with no entry, where pm is
            // null and the sort key throws when ToList runs.
            return Data.INSTANCE.dealers.OrderBy(dealer => Distance(new Vector2(pm.latitude, pm.longitude), new Vector2(dealer.latitude, dealer.longitude))).ToList();
        }
        catch
        {
            return null;
        }
    }

    public static string DealerNameForID(int id)
    {
        // If several dealers share a dealer_id, the first in list order wins; if none matches, the
        // result is null.
        return Data.INSTANCE.dealers.Where(dealer => dealer.dealer_id == id).Select(dealer => dealer.name).FirstOrDefault();
    }

    /// <summary>
    /// x is latitude and y is longitude, in degrees, as GetClosestDealers builds them. The
    /// spherical law of cosines gives the central angle. Its degrees times 60 give nautical miles,
    /// times 1.1515 give statute miles, and the last factor converts to kilometres. One degree of
    /// latitude apart comes out at about 111.2 km.
    /// </summary>
    public static double Distance(Vector2 sourceLocation, Vector2 targetLocation)
    {
        double longitudeDelta = sourceLocation.y - targetLocation.y;

        double distance = Math.Sin(Deg2Rad(sourceLocation.x)) * Math.Sin(Deg2Rad(targetLocation.x))
                          + Math.Cos(Deg2Rad(sourceLocation.x)) * Math.Cos(Deg2Rad(targetLocation.x))
                          * Math.Cos(Deg2Rad(longitudeDelta));
        distance = Math.Acos(distance);
        distance = Rad2Deg(distance);
        distance = distance*60*1.1515;
        distance *= 1.609344;//KM

        return (distance);
    }

    public static double Deg2Rad(double _deg)
    {
        return (_deg * Math.PI / 180.0);
    }

    public static double Rad2Deg(double rad)
    {
        return (rad / Math.PI * 180.0);
    }


}
