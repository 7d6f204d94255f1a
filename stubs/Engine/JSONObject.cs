// Stand-in for the JSONObject plugin (Defective Studios): the members the app calls, handing on
// to Newtonsoft.Json. Not the plugin's code.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    readonly JToken _token;

    public JSONObject() { _token = new JObject(); }
    public JSONObject(string json) { _token = JToken.Parse(json); }
    JSONObject(JToken token) { _token = token; }

    /// <summary>The value under key, or null when the key is absent.</summary>
    public JSONObject this[string key]
    {
        get { return _token is JObject o && o.TryGetValue(key, out JToken v) ? new JSONObject(v) : null; }
    }

    public List<JSONObject> list
    {
        get
        {
            if (_token is JArray a)
                return a.Select(t => new JSONObject(t)).ToList();
            if (_token is JObject o)
                return o.Properties().Select(p => new JSONObject(p.Value)).ToList();
            return new List<JSONObject>();
        }
    }

    public string str { get { return _token.Type == JTokenType.Null ? null : _token.Type == JTokenType.String ? (string)_token : _token.ToString(Formatting.None); } }
    public long i { get { return _token.Type == JTokenType.Integer || _token.Type == JTokenType.Float ? (long)_token : long.TryParse((string)_token, out long v) ? v : 0; } }
    public bool HasField(string name) { return _token is JObject o && o.ContainsKey(name); }
    public void AddField(string name, string val) { ((JObject)_token)[name] = val; }
    public override string ToString() { return _token.ToString(Formatting.None); }
}
