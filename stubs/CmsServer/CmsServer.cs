// Stand-in for the CMS (https://cms.example) and the data portal (https://data-portal.example):
// one small HttpListener program on 127.0.0.1 serving both, its seed data in data/. Every answer
// is worked out from the request and the server's state. Not the real servers' code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CmsServer
{
    class Grant
    {
        public string email;
        public DateTime expires;
    }

    readonly string _data;
    readonly int _tokenSeconds;
    readonly HttpListener _listener = new HttpListener();
    readonly JArray _users;
    readonly Dictionary<string, Grant> _access = new Dictionary<string, Grant>();
    readonly Dictionary<string, string> _refresh = new Dictionary<string, string>();
    readonly object _lock = new object();

    /// <summary>Every lead the portal holds: the seed leads, then those received.</summary>
    public readonly List<JObject> Leads = new List<JObject>();
    public readonly List<JObject> Devices = new List<JObject>();
    public int Port { get; }

    public CmsServer(string dataFolder, int port, int tokenSeconds = 3600)
    {
        _data = dataFolder;
        _tokenSeconds = tokenSeconds;
        _users = JArray.Parse(System.IO.File.ReadAllText(Path.Combine(dataFolder, "users.json")));
        foreach (JObject seed in JArray.Parse(System.IO.File.ReadAllText(Path.Combine(dataFolder, "leads.json"))))
        {
            var lead = (JObject)seed["lead"];
            lead["datetime"] = DateTime.UtcNow.AddDays(-(int)seed["days_ago"]).ToString("yyyy-MM-dd HH:mm:ss");
            Leads.Add(lead);
        }
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        _listener.Start();
        Port = port;
        Task.Run(Serve);
    }

    public void Stop() { _listener.Close(); }

    static void Main(string[] args)
    {
        int port = 5080, tokenSeconds = 3600;
        string data = Path.Combine(AppContext.BaseDirectory, "data");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            if (args[i] == "--data") data = args[i + 1];
            if (args[i] == "--token-seconds") tokenSeconds = int.Parse(args[i + 1]);
        }
        new CmsServer(data, port, tokenSeconds);
        Console.WriteLine("CMS and data portal stand-in on http://127.0.0.1:" + port);
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(context));
        }
    }

    void Handle(HttpListenerContext context)
    {
        int status;
        object body;
        try
        {
            lock (_lock)
                (status, body) = Route(context.Request);
        }
        catch (Exception e)
        {
            (status, body) = (500, new { message = e.Message });
        }
        byte[] bytes = body as byte[] ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
        context.Response.StatusCode = status;
        context.Response.ContentType = body is byte[] ? "application/octet-stream" : "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    (int, object) Route(HttpListenerRequest request)
    {
        string path = request.Url.AbsolutePath;
        string text = new StreamReader(request.InputStream).ReadToEnd();
        Dictionary<string, string> form = text.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=', 2)).GroupBy(p => WebUtility.UrlDecode(p[0]))
            .ToDictionary(g => g.Key, g => g.First().Length > 1 ? WebUtility.UrlDecode(g.First()[1]) : string.Empty);

        if (path.StartsWith("/files/"))
            return ServeFile(path.Substring("/files/".Length));
        if (request.HttpMethod == "POST" && path == "/oauth/token")
            return Token(form);
        if (request.HttpMethod == "POST" && path == "/api/app_api/" && request.QueryString["action"] == "register_user")
            return RegisterLead(text);
        if (request.HttpMethod == "POST" && path == "/api/password/email")
            return FindUser(Field(form, "email")) != null
                ? (200, new { message = "We have e-mailed your password reset link!" })
                : (422, new { message = "We can't find a user with that e-mail address." });
        if (!path.StartsWith("/api/"))
            return (404, new { message = "Not found." });

        JObject user = Authorised(request.Headers["Authorization"]);
        if (user == null)
            return (401, new { message = "Unauthenticated." });

        if (request.HttpMethod == "POST" && path == "/api/user/register-device")
        {
            Devices.Add(new JObject(form.Select(f => new JProperty(f.Key, f.Value)).Append(new JProperty("email", user["email"]))));
            return (200, new { data = PublicUser(user) });
        }
        if (request.HttpMethod == "GET" && path == "/api/v2/app-data")
            return (200, new { data = AppData() });
        if (request.HttpMethod == "GET" && path == "/api/analytics")
            return (200, Analytics(user));
        if (request.HttpMethod == "POST" && path == "/api/passcode/reset")
        {
            if (!BCrypt.Net.BCrypt.Verify(Field(form, "password"), (string)user["password_hash"]))
                return (403, new { message = "The password is incorrect." });
            string passcode = Field(form, "passcode");
            if (passcode.Length != 6)
                return (422, new { message = "The passcode must be 6 characters." });
            user["admin_pin"] = BCrypt.Net.BCrypt.HashPassword(passcode);
            return (200, new { passcode });
        }
        return (404, new { message = "Not found." });
    }

    static string Field(Dictionary<string, string> form, string name) { return form.TryGetValue(name, out string v) ? v : string.Empty; }

    JObject FindUser(string email) { return _users.Cast<JObject>().FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase)); }

    (int, object) Token(Dictionary<string, string> form)
    {
        string email = null;
        if (Field(form, "grant_type") == "password")
        {
            JObject user = FindUser(Field(form, "username"));
            if (user != null && BCrypt.Net.BCrypt.Verify(Field(form, "password"), (string)user["password_hash"]))
                email = (string)user["email"];
        }
        else if (Field(form, "grant_type") == "refresh_token" && _refresh.TryGetValue(Field(form, "refresh_token"), out email))
        {
            _refresh.Remove(Field(form, "refresh_token"));
        }
        if (email == null)
            return (401, new { error = "invalid_credentials", message = "The user credentials were incorrect." });

        string access = NewToken(), refresh = NewToken();
        _access[access] = new Grant { email = email, expires = DateTime.UtcNow.AddSeconds(_tokenSeconds) };
        _refresh[refresh] = email;
        return (200, new { token_type = "Bearer", expires_in = _tokenSeconds, access_token = access, refresh_token = refresh });
    }

    static string NewToken() { return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant(); }

    JObject Authorised(string header)
    {
        if (header == null || !header.StartsWith("Bearer "))
            return null;
        if (!_access.TryGetValue(header.Substring(7), out Grant token) || token.expires < DateTime.UtcNow)
            return null;
        return FindUser(token.email);
    }

    static JObject PublicUser(JObject user)
    {
        return new JObject(user.Properties().Where(p => p.Name != "password_hash").Select(p => new JProperty(p.Name, p.Value)));
    }

    JObject AppData()
    {
        JObject data = JObject.Parse(System.IO.File.ReadAllText(Path.Combine(_data, "app-data.json")));
        foreach (JObject vehicle in data["vehicles"])
        {
            string vr = (string)vehicle["vr_experience"];
            if (!string.IsNullOrEmpty(vr))
                vehicle["vr_experience_file_size"] = new FileInfo(LocalFile(new Uri(vr).AbsolutePath.Substring("/files/".Length))).Length;
        }
        return data;
    }

    string LocalFile(string relative) { return Path.Combine(_data, "files", relative.Replace("..", string.Empty)); }

    (int, object) ServeFile(string relative)
    {
        if (relative == "brochures.zip")
        {
            string zip = Path.Combine(Path.GetTempPath(), "cms-brochures-" + Guid.NewGuid().ToString("N") + ".zip");
            ZipFile.CreateFromDirectory(Path.Combine(_data, "brochures"), zip, CompressionLevel.Fastest, true);
            byte[] bytes = System.IO.File.ReadAllBytes(zip);
            System.IO.File.Delete(zip);
            return (200, bytes);
        }
        string file = LocalFile(relative);
        return System.IO.File.Exists(file) ? (200, System.IO.File.ReadAllBytes(file)) : (404, new { message = "Not found." });
    }

    /// <summary>The portal: the body's "data" is the lead encrypted with the app's public key.</summary>
    (int, object) RegisterLead(string body)
    {
        JObject lead;
        try
        {
            byte[] encrypted = Convert.FromBase64String((string)JObject.Parse(body)["data"]);
            using RSA rsa = RSA.Create();
            rsa.FromXmlString(System.IO.File.ReadAllText(Path.Combine(_data, "rsa-jc-private.xml")));
            int block = rsa.KeySize / 8;
            var plain = new MemoryStream();
            for (int offset = 0; offset < encrypted.Length; offset += block)
                plain.Write(rsa.Decrypt(encrypted.Skip(offset).Take(block).ToArray(), RSAEncryptionPadding.Pkcs1));
            lead = JObject.Parse(Encoding.UTF8.GetString(plain.ToArray()));
        }
        catch (Exception e)
        {
            return (400, new { success = false, message = "Unreadable lead: " + e.Message });
        }
        if (string.IsNullOrEmpty((string)lead["first_name"]) || string.IsNullOrEmpty((string)lead["email"]) || !(lead["models"] is JArray) || lead["organisation"] == null)
            return (400, new { success = false, message = "Not a customer record." });
        Leads.Add(lead);
        Console.WriteLine("[portal] lead received: " + lead["first_name"] + " " + lead["surname"] + " (" + lead["models"].Count() + " model(s))");
        return (200, new { success = true });
    }

    /// <summary>Per day and model: VR views, brochure requests and the leads' activity, for the user's organisation.</summary>
    object Analytics(JObject user)
    {
        bool dealer = (string)user["organisation_type"] == "dealer";
        string key = dealer ? "dealer_id" : "event_id";
        var rows = Leads.Where(l => (int?)l["organisation"]?[key] == (int)user["organisation"][key])
            .SelectMany(l => l["models"].Select(m => new { lead = l, model = m, date = ((string)l["datetime"] ?? string.Empty).Split(' ')[0] }));
        return new
        {
            dates = rows.GroupBy(r => r.date).OrderBy(g => g.Key).Select(day => new
            {
                date = day.Key,
                models = day.GroupBy(r => (string)r.model["model_identifier"]).Select(m => new
                {
                    model_identifier = m.Key,
                    vr_views = m.Count(r => (bool?)r.model["vr_taken"] == true),
                    brochure_requests = m.Count(r => Brochures(r.model) > 0),
                    user_activity = m.Select(r => new
                    {
                        name = r.lead["first_name"] + " " + r.lead["surname"],
                        unique_id = (string)r.lead["email"],
                        brochure_views = Brochures(r.model)
                    })
                })
            })
        };
    }

    static int Brochures(JToken model)
    {
        return ((bool?)model["email_send_digital_brochure"] == true ? 1 : 0) + ((bool?)model["sms_send_digital_brochure"] == true ? 1 : 0);
    }
}
