// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest does real HTTP with HttpClient off
// the main thread and completes on a frame, at least `latency` seconds of game time after it was
// sent, as a phone's network would. Hosts named in UNITY_HOSTS are sent to the mapped base URL.
// Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
    }
}

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data) { sectionName = name; sectionData = Encoding.UTF8.GetBytes(data ?? string.Empty); }
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get { return null; } }
        public string contentType { get { return "text/plain; charset=utf-8"; } }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = string.IsNullOrEmpty(name) ? "file" : name;
            sectionData = data;
            this.fileName = fileName;
            this.contentType = contentType ?? "application/octet-stream";
        }
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }
    }

    public class DownloadHandler
    {
        internal byte[] received;
        public byte[] data { get { return received; } }
        public string text { get { return received == null ? null : Encoding.UTF8.GetString(received); } }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        internal byte[] payload;
        public string contentType;
        public byte[] data { get { return payload; } }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public UnityWebRequest webRequest { get { return request; } }
        public override bool isDone { get { return request.isDone; } }
    }

    public class UnityWebRequest
    {
        public static float latency = 0.25f;
        static readonly HttpClient Client = new HttpClient();
        static readonly List<UnityWebRequest> Sent = new List<UnityWebRequest>();

        public string url;
        public string method;
        public DownloadHandler downloadHandler;
        public UploadHandler uploadHandler;
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        Task _task;
        float _sentAt;
        long _received, _total, _code;
        string _error;
        byte[] _body;

        /// <summary>Requests sent whose answer has not arrived yet.</summary>
        public static int pending { get { lock (Sent) { Sent.RemoveAll(r => r._task.IsCompleted); return Sent.Count; } } }

        /// <summary>
        /// Unity's two-argument constructor attaches no handlers, but this one gives the request a
        /// DownloadHandlerBuffer, so downloadHandler is not null here.
        /// </summary>
        public UnityWebRequest(string url, string method) : this(url, method, new DownloadHandlerBuffer(), null) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string url) { return new UnityWebRequest(url, "GET"); }

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            return new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data) { contentType = "application/x-www-form-urlencoded" });
        }

        public static UnityWebRequest Post(string url, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            foreach (IMultipartFormSection s in multipartFormSections)
            {
                string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + s.sectionName + "\"" + (s.fileName != null ? "; filename=\"" + s.fileName + "\"" : "") + "\r\nContent-Type: " + s.contentType + "\r\n\r\n";
                body.Write(Encoding.UTF8.GetBytes(head));
                body.Write(s.sectionData);
                body.Write(Encoding.UTF8.GetBytes("\r\n"));
            }
            body.Write(Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));
            return new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(body.ToArray()) { contentType = "multipart/form-data; boundary=" + boundary });
        }

        public void SetRequestHeader(string name, string value) { _headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _sentAt = Time.time;
            // With internetReachability set to NotReachable, nothing is sent and the request fails
            // with this error. Unity does not consult internetReachability before sending.
            _task = Application.internetReachability == NetworkReachability.NotReachable
                ? Task.FromResult(_error = "Cannot resolve destination host")
                : Task.Run(Send);
            lock (Sent) Sent.Add(this);
            return new UnityWebRequestAsyncOperation { request = this };
        }

        async Task Send()
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), MapUrl(url));
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.payload ?? new byte[0]);
                    if (uploadHandler.contentType != null)
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in _headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using HttpResponseMessage response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                _total = response.Content.Headers.ContentLength ?? 0;
                var buffer = new MemoryStream();
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    var chunk = new byte[16384];
                    int n;
                    while ((n = await stream.ReadAsync(chunk, 0, chunk.Length)) > 0)
                    {
                        buffer.Write(chunk, 0, n);
                        _received += n;
                    }
                }
                _body = buffer.ToArray();
                _code = (long)response.StatusCode;
                if (_code >= 400)
                    _error = "HTTP/1.1 " + _code + " " + response.ReasonPhrase;
            }
            catch (Exception)
            {
                // Every exception, a DNS failure or a timeout included, gives this one message and
                // leaves responseCode at 0, where Unity reports a host it cannot resolve as Cannot
                // resolve destination host.
                _error = "Cannot connect to destination host";
            }
        }

        static string MapUrl(string url)
        {
            var uri = new Uri(url);
            foreach (string pair in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                if (kv.Length == 2 && kv[0].Trim() == uri.Host)
                    return kv[1].Trim().TrimEnd('/') + uri.PathAndQuery;
            }
            return url;
        }

        public bool isDone
        {
            get
            {
                if (_task == null || !_task.IsCompleted || Time.time < _sentAt + latency)
                    return false;
                // The body is copied to downloadHandler only when isDone is read and found true.
                // Until something reads isDone, responseCode, error or downloadProgress after
                // completion, downloadHandler.data stays null. In Unity it is filled as soon as
                // the request completes.
                if (downloadHandler != null && downloadHandler.received == null)
                    downloadHandler.received = _body ?? new byte[0];
                return true;
            }
        }

        public long responseCode { get { return isDone ? _code : 0; } }
        public string error { get { return isDone ? _error : null; } }
        public float downloadProgress { get { return isDone ? 1f : _total > 0 ? (float)_received / _total : 0f; } }
    }
}
