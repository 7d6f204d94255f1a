/*
 * Queues outgoing posts so they survive restarts and lost connections, and fetches, caches and
 * posts data through Unity web requests. DataQue saves its list of pending JSON, form and
 * multipart posts to disk on every add and every answer. It sends only the head of that list
 * through DataImporter, and removes the head only when the answer has no error, so a failed post
 * is retried on a later Poll. DataImporter runs each request as a coroutine on its instance and
 * hands back (text, error). It stores downloaded files under names derived from their URLs so
 * later calls read them from disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class FileDownload
{
    public string url;
    public string localPath;
    /// <summary>
    /// File contents, read from the cache or from the response; stays null when the download
    /// failed.
    /// </summary>
    public byte[] bytes;
    /// <summary>
    /// Unity's error text when the download failed, null on success.
    /// </summary>
    public string error;
    /// <summary>
    /// The running request; Update reads its downloadProgress for the batch progress.
    /// </summary>
    public UnityWebRequest www;
}

[Serializable]
public class QueObject
{
    public string url;
    public Dictionary<string, string> headers;
}

[Serializable]
public class JsonQueObject : QueObject
{
    public string json;
}
[Serializable]
public class FormQueObject : QueObject
{
    public byte[] form;
}
[Serializable]
public class MultiPartModel
{

    /// <summary>
    /// File entries keep raw bytes in data; data entries keep their text in value and leave data
    /// unset.
    /// </summary>
    public enum Type {file=0,data=1};
    public Type type;
    public string key;
    public string value;
    public byte[] data;
}
[Serializable]
public class MultiPartFormQueObject:QueObject
{
    public List<MultiPartModel> multiPartForm;
}
public class DataQue : MonoBehaviour
{
    public static DataQue instance;
    public const string QUE_KEY = "Que";
    /// <summary>
    /// Seconds between Poll attempts while offline, with nothing queued, or after an answer.
    /// </summary>
    public int pollTime = 10;
    /// <summary>
    /// Pending posts, oldest first; only the head is ever being sent.
    /// </summary>
    public List<QueObject> que = new List<QueObject>();
    /// <summary>
    /// True from the start of a post until PostResponce handles its answer.
    /// </summary>
    bool _posting;

    void Awake()
    {
        instance = this;
        // Reloads the queue saved by an earlier run, so unsent posts survive a restart.
        this.que = GetQue();
        this.Poll();
    }
    /// <summary>
    /// When it posts, Poll does not schedule itself again; PostResponce schedules the next Poll
    /// once the answer arrives.
    /// </summary>
    void Poll()
    {
        if (DataImporter.isConnected && this.que.Count > 0)
        {
            this.PostQue();
            return;
        }

        this.Invoke("Poll",this.pollTime);

    }

    public static void ClearQue()
    {
        if (instance != null)
        {
            instance.que = new List<QueObject>();
        }
        // The saved file is deleted even when no DataQue instance exists yet.
        System.IO.File.Delete(Application.persistentDataPath + "/" + DataQue.QUE_KEY);
    }

    public static void AddForm(string _url, WWWForm _form,Dictionary<string, string> _headers =null)
    {
        if (!URL.IsUrlValid(_url))
        {
            Debug.LogError("Invalid url");
            return;
        }
        // Only the encoded bytes of the form are stored; PostQue later sends them through
        // PostDataToUrl as an url-encoded body.
        instance.que.Add(new FormQueObject { url = _url, form = _form.data, headers = _headers });
        // Saving before posting keeps the entry on disk if the app quits while the request is in
        // flight.
        ObjectSerialisation.SaveObjectToDisk(instance.que, DataQue.QUE_KEY);
        instance.PostQue();
    }
    public static void AddJson(string _url, string _json, Dictionary<string, string> _headers = null)
    {
        if (!URL.IsUrlValid(_url))
        {
            Debug.LogError("Invalid url");
            return;
        }
        instance.que.Add(new JsonQueObject { url = _url, json = _json, headers = _headers });
        ObjectSerialisation.SaveObjectToDisk(instance.que, DataQue.QUE_KEY);
        instance.PostQue();
    }

    public static void AddMultipartForm(string _url, List<IMultipartFormSection> _multiPartForm, Dictionary<string, string> _headers = null)
    {
        if (!URL.IsUrlValid(_url))
        {
            Debug.LogError("Invalid url");
            return ;
        }
        List<MultiPartModel> lim = new List<MultiPartModel>();
        foreach (IMultipartFormSection mps in _multiPartForm)
        {
            // Exact type comparison, so only MultipartFormFileSection itself is stored as a file
            // entry.
            if(mps.GetType() == typeof(MultipartFormFileSection))
            {
                // For file sections, the section name goes in key, the file name in value and the
                // bytes unchanged in data. PostQue rebuilds the file section from these three fields.
                lim.Add(new MultiPartModel { type = MultiPartModel.Type.file, key = mps.sectionName, value = mps.fileName, data = mps.sectionData });
                continue;
            }
            // Section bytes are decoded as UTF-8 to store them as text; PostQue builds a
            // MultipartFormDataSection from that string again.
            lim.Add(new MultiPartModel { type = MultiPartModel.Type.data, key = mps.sectionName, value = Encoding.UTF8.GetString(mps.sectionData) });
        }

        instance.que.Add(new MultiPartFormQueObject { url= _url, multiPartForm= lim, headers = _headers });
        ObjectSerialisation.SaveObjectToDisk(instance.que, DataQue.QUE_KEY);
        instance.PostQue();
    }

    void PostQue()
    {
        // While a post is in flight, neither Poll nor an Add posts the head a second time.
        if (que.Count == 0 || _posting)
        {
            return;
        }
        // This cancels every pending Invoke on this component, including a scheduled Poll.
        this.CancelInvoke();
        // The oldest entry goes first, so posts reach the server in the order they were added.
        QueObject qo = que.First();
        _posting = true;

        // Dispatch uses the exact runtime type that AddJson, AddForm or AddMultipartForm stored.
        if (qo.GetType() == typeof(JsonQueObject))
        {
            DataImporter.PostJsonToUrl(qo.url, ((JsonQueObject)qo).json, PostResponce, qo.headers);
        }else if (qo.GetType() == typeof(FormQueObject))
        {
            DataImporter.PostDataToUrl(qo.url, ((FormQueObject)qo).form, PostResponce, qo.headers);
        }else if (qo.GetType() == typeof(MultiPartFormQueObject))
        {
            List<IMultipartFormSection> multiPartForm = new List<IMultipartFormSection>();
            foreach(MultiPartModel mpm in ((MultiPartFormQueObject)qo).multiPartForm)
            {
                if(mpm.type== MultiPartModel.Type.file)
                {
                    // The file section is rebuilt with a null content type.
                    multiPartForm.Add(new MultipartFormFileSection(mpm.key, mpm.data, mpm.value, null));
                }else
                {
                    multiPartForm.Add(new MultipartFormDataSection(mpm.key, mpm.value));
                }
            }

            DataImporter.PostMultipartFormToUrl(qo.url, multiPartForm, PostResponce, qo.headers);
        }



    }
    /// <summary>
    /// Called by the request coroutine with error null on success.
    /// </summary>
    void PostResponce(string responce, string error)
    {
        _posting = false;
        if (error == null)
        {
            // Only a successful answer removes the head. With a queue of [A, B], a failed A leaves
            // [A, B], which is saved and retried on the Poll scheduled below.
            que.Remove(que.First());
            if (que.Count != 0)
            {
                PostQue();
            }
        }
        ObjectSerialisation.SaveObjectToDisk(que, DataQue.QUE_KEY);
        // Scheduled after every answer, after PostQue has cancelled earlier invokes when it chains
        // to the next post.
        this.Invoke("Poll", this.pollTime);
    }
    List<QueObject> GetQue()
    {
        try
        {
            // Any exception while loading gives an empty queue instead.
            return ObjectSerialisation.LoadObjectFromDisk<List<QueObject>>(DataQue.QUE_KEY);
        }
        catch
        {
            return new List<QueObject>();
        }
    }
}

/// <summary>
/// Sits on the Data object. Downloads files into the cache under persistentDataPath + "/cache",
/// answers cached files from disk, and sends the app's GET and POST requests and the OAuth grants.
/// Callbacks get (text, error): error is null on success and Unity's error words otherwise.
/// </summary>
public class DataImporter : MonoBehaviour
{
    public static DataImporter instance;

    /// <summary>
    /// Full cache paths known to be on disk; GetFileFromUrl checks this list and the file itself
    /// before it downloads.
    /// </summary>
    public List<string> allFilesOnDisk = new List<string>();
    /// <summary>
    /// Downloads still in flight; CleanUpOldWithKeepFiles spares their target files.
    /// </summary>
    public List<FileDownload> downloads = new List<FileDownload>();

    /// <summary>
    /// True while file downloads are in flight; batchProgress is the share of the current batch
    /// done, from 0 to 1.
    /// </summary>
    public bool isBatching;
    public float batchProgress;

    /// <summary>
    /// Downloads started and finished in the current batch; both go back to zero when the last one
    /// ends.
    /// </summary>
    int _batchSize;
    int _batchDone;

    public static bool isConnected
    {
        // Checks only that a network is available, not that any server answers.
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    static string CacheFolder
    {
        get { return Application.persistentDataPath + "/cache"; }
    }

    void Awake()
    {
        instance = this;
        // Creating an existing folder does nothing; the folder must exist before CachedFiles lists
        // it.
        Directory.CreateDirectory(CacheFolder);
        allFilesOnDisk = CachedFiles();
    }

    /// <summary>
    /// The cache's files, named as GetLocalCahcheFilePathForUrl names them.
    /// </summary>
    static List<string> CachedFiles()
    {
        return Directory.GetFiles(CacheFolder).Select(f => CacheFolder + "/" + Path.GetFileName(f)).ToList();
    }

    void Update()
    {
        if (isBatching && _batchSize > 0)
        {
            // Finished downloads count as 1 each and running ones by their progress. With 3
            // started, 1 done and two at 0.5 and 0.25, progress is (1 + 0.75) / 3 ≈ 0.58.
            batchProgress = (_batchDone + downloads.Sum(d => d.www.downloadProgress)) / _batchSize;
        }
    }

    public static bool IsValidEmail(string email)
    {
        return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    /// <summary>
    /// One stable file name per URL, keeping the URL's extension.
    /// </summary>
    public static string GetLocalCahcheFilePathForUrl(string url)
    {
        // The extension comes from the part before any query, but the hash covers the whole URL.
        // So "x/a.png?v=1" and "x/a.png?v=2" get different files, both ending in .png.
        string extension = Path.GetExtension(url.Split('?')[0]);
        using (SHA1 sha = SHA1.Create())
        {
            // Twenty hash bytes as lowercase hex give a 40-character name.
            string hash = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(url)).Select(b => b.ToString("x2")));
            return CacheFolder + "/" + hash + extension;
        }
    }

    public static void GetFileFromUrl(string url, Action<FileDownload> callback = null)
    {
        string localPath = GetLocalCahcheFilePathForUrl(url);
        if (instance.allFilesOnDisk.Contains(localPath) && File.Exists(localPath))
        {
            if (callback != null)
                callback(new FileDownload { url = url, localPath = localPath, bytes = File.ReadAllBytes(localPath) });
            return;
        }

        // Coroutines run on the instance, so it must be awake and active.
        instance.StartCoroutine(instance.Download(url, localPath, callback));
    }

    IEnumerator Download(string url, string localPath, Action<FileDownload> callback)
    {
        FileDownload download = new FileDownload { url = url, localPath = localPath, www = UnityWebRequest.Get(url) };
        downloads.Add(download);
        isBatching = true;
        _batchSize++;

        yield return download.www.SendWebRequest();

        if (download.www.error == null)
        {
            download.bytes = download.www.downloadHandler.data;
            // Overwrites any older file at the same path.
            File.WriteAllBytes(localPath, download.bytes);
            if (!allFilesOnDisk.Contains(localPath))
                allFilesOnDisk.Add(localPath);
        }
        else
        {
            download.error = download.www.error;
        }

        downloads.Remove(download);
        _batchDone++;
        // The batch ends only when no download is left running, so progress spans downloads
        // started at different times.
        if (downloads.Count == 0)
        {
            isBatching = false;
            batchProgress = 1f;
            _batchSize = 0;
            _batchDone = 0;
        }

        // The callback runs after the bookkeeping; on failure bytes is null and error holds
        // Unity's text.
        if (callback != null)
            callback(download);
    }

    /// <summary>
    /// Loads the image at url into texture once it is on disk.
    /// </summary>
    public static void GetTextureFromUrl(string url, Texture2D texture)
    {
        if (string.IsNullOrEmpty(url))
            return;

        GetFileFromUrl(url, (FileDownload data) =>
        {
            // Failed downloads leave the texture unchanged.
            if (data.bytes != null)
                texture.LoadImage(data.bytes);
        });
    }

    public static void GetJsonFromUrl(string url, Action<string, string> callback, Dictionary<string, string> headers = null)
    {
        Send(UnityWebRequest.Get(url), callback, headers);
    }

    public static void PostFormToUrl(string url, WWWForm form, Action<string, string> callback, Dictionary<string, string> headers = null)
    {
        Send(UnityWebRequest.Post(url, form), callback, headers);
    }

    public static void PostJsonToUrl(string url, string json, Action<string, string> callback, Dictionary<string, string> headers = null)
    {
        // The JSON string is sent as the raw UTF-8 body.
        UploadHandlerRaw upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json)) { contentType = "application/json" };
        Send(new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), upload), callback, headers);
    }

    public static void PostDataToUrl(string url, byte[] data, Action<string, string> callback, Dictionary<string, string> headers = null)
    {
        // Used by DataQue to resend the saved bytes of a WWWForm.
        UploadHandlerRaw upload = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" };
        Send(new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), upload), callback, headers);
    }

    public static void PostMultipartFormToUrl(string url, List<IMultipartFormSection> form, Action<string, string> callback, Dictionary<string, string> headers = null)
    {
        Send(UnityWebRequest.Post(url, form), callback, headers);
    }

    static void Send(UnityWebRequest www, Action<string, string> callback, Dictionary<string, string> headers)
    {
        if (headers != null)
        {
            // Headers are set before the coroutine starts the request.
            foreach (KeyValuePair<string, string> header in headers)
                www.SetRequestHeader(header.Key, header.Value);
        }

        instance.StartCoroutine(instance.SendAndAnswer(www, callback));
    }

    IEnumerator SendAndAnswer(UnityWebRequest www, Action<string, string> callback)
    {
        yield return www.SendWebRequest();

        if (callback != null)
            callback(www.downloadHandler.text, www.error);
    }

    /// <summary>
    /// Password grant with OAuthConfig.USER_NAME and PASSWORD, or the refresh grant. The tokens
    /// are stored on success; rejected credentials call failed, any other failure calls error.
    /// </summary>
    public static void OAuth(string url, bool refresh, Action success, Action failed, Action<string> error)
    {
        WWWForm form = new WWWForm();
        if (refresh)
        {
            form.AddField("grant_type", "refresh_token");
            form.AddField("refresh_token", OAuthConfig.refreshToken);
        }
        else
        {
            form.AddField("grant_type", "password");
            form.AddField("username", OAuthConfig.USER_NAME);
            form.AddField("password", OAuthConfig.PASSWORD);
        }

        // The outcome depends only on Unity's error text, which contains the HTTP status for
        // rejected requests.
        PostFormToUrl(url, form, (text, _error) =>
        {
            if (_error == null)
            {
                // The response must carry both tokens; they replace the stored pair before success
                // runs.
                JSONObject json = new JSONObject(text);
                OAuthConfig.accessToken = json["access_token"].str;
                OAuthConfig.refreshToken = json["refresh_token"].str;
                success();
            }
            else if (_error.Contains("401") || _error.Contains("400"))
            {
                failed();
            }
            else
            {
                error(_error);
            }
        });
    }

    /// <summary>
    /// Deletes every cached file that is not the cache file of one of the given URLs.
    /// </summary>
    public void CleanUpOldWithKeepFiles(List<string> keepUrls)
    {
        // Empty and null URLs are skipped before hashing; the rest map to paths in the same form
        // CachedFiles returns, so Contains compares like with like.
        List<string> keep = keepUrls.Where(u => !string.IsNullOrEmpty(u)).Select(GetLocalCahcheFilePathForUrl).ToList();

        foreach (string file in CachedFiles())
        {
            // A file that a running download targets is kept even if no kept URL names it.
            if (!keep.Contains(file) && downloads.Find(d => d.localPath == file) == null)
            {
                File.Delete(file);
                allFilesOnDisk.Remove(file);
            }
        }
    }
}
