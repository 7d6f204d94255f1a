/*
 * Serialisable record holding names, identifiers, a long count and a date.
 */
using System;



[Serializable]
public class UserActivityModel
{
    public string name;
    public string unique_id;
    public string model_identifier;
    public long brochure_views;
    public DateTime date;

}
