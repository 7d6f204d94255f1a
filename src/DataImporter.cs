using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class FileDownload
{
    public string url;
    public string localPath;
    public byte[] bytes;
    public string error;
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

    public enum Type {file=0,data=1};
    public Type type;
    public string key;
    public string value;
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
    /// Seconds between Poll checks and between retries.
    /// </summary>
    public int pollTime = 10;
    public List<QueObject> que = new List<QueObject>();

    void Awake()
    {
        // The static Add methods go through instance, so they need this Awake to have run first.
        instance = this;
        this.que = GetQue();
        this.Poll();
    }
    void Poll()
    {
        if (DataImporter.isConnected && this.que.Count > 0)
        {
            this.PostQue();
            // No reschedule here; PostResponce schedules the next Poll once the post finishes.
            return;
        }

        // When offline or the queue is empty, check again every pollTime seconds.
        this.Invoke("Poll",this.pollTime);

    }

    public static void ClearQue()
    {
        if (instance != null)
        {
            instance.que = new List<QueObject>();
        }
        System.IO.File.Delete(Application.persistentDataPath + "/Que");
    }

    public static void AddForm(string _url, WWWForm _form,Dictionary<string, string> _headers =null)
    {
        if (!URL.IsUrlValid(_url))
        {
            Debug.LogError("Invalid url");
            return;
        }
        instance.que.Add(new FormQueObject { url = _url, form = _form.data, headers = _headers });
        // The queue is saved before posting, so the new entry is kept on disk even if the send
        // never completes.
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
            if(mps.GetType() == typeof(MultipartFormFileSection))
            {
                // For file sections, the section's bytes (decoded as UTF-8) go in key and the file
                // name in value. PostQue rebuilds the file section from these two fields in that
                // order.
                lim.Add(new MultiPartModel { type = MultiPartModel.Type.file, key = Encoding.UTF8.GetString(mps.sectionData), value = mps.fileName });
                continue;
            }
            lim.Add(new MultiPartModel { type = MultiPartModel.Type.data, key = mps.sectionName, value = Encoding.UTF8.GetString(mps.sectionData) });
        }

        instance.que.Add(new MultiPartFormQueObject { url= _url, multiPartForm= lim, headers = _headers });
        ObjectSerialisation.SaveObjectToDisk(instance.que, DataQue.QUE_KEY);
        instance.PostQue();
    }

    void PostQue()
    {
        if (que.Count == 0)
        {
            return;
        }
        // This cancels every pending Invoke on this component, including a scheduled Poll, so a
        // timer cannot start a second post of the same head while this one is in flight.
        this.CancelInvoke();
        // The head is always the oldest entry; items leave only from the front, so uploads go out
        // in the order they were added.
        QueObject qo = que.First();

        if (qo.GetType() == typeof(JsonQueObject))
        {
            DataImporter.PostJsonToUrl(qo.url, ((JsonQueObject)qo).json, PostResponce, null);
        }else if (qo.GetType() == typeof(FormQueObject))
        {
            DataImporter.PostDataToUrl(qo.url, ((FormQueObject)qo).form, PostResponce, null);
        }else if (qo.GetType() == typeof(MultiPartFormQueObject))
        {
            List<IMultipartFormSection> multiPartForm = new List<IMultipartFormSection>();
            foreach(MultiPartModel mpm in ((MultiPartFormQueObject)qo).multiPartForm)
            {
                if(mpm.type== MultiPartModel.Type.file)
                {
                    multiPartForm.Add(new MultipartFormFileSection(mpm.key, mpm.value));
                }else
                {
                    multiPartForm.Add(new MultipartFormDataSection(mpm.key, mpm.value));
                }
            }

            DataImporter.PostMultipartFormToUrl(qo.url, multiPartForm, PostResponce, null);
        }



    }
    /// <summary>
    /// On failure the head stays in place and is retried after pollTime. On success it is removed
    /// and the next item is posted straight away. Either way the queue is saved and a Poll is
    /// scheduled.
    /// </summary>
    void PostResponce(string responce, string error)
    {
        if (error == null)
        {
            que.Remove(que.First());
            if (que.Count != 0)
            {
                PostQue();
            }
        }
        ObjectSerialisation.SaveObjectToDisk(que, DataQue.QUE_KEY);
        this.Invoke("Poll", this.pollTime);
    }
    /// <summary>
    /// If loading throws for any reason, such as a missing or unreadable file, the queue starts
    /// empty.
    /// </summary>
    List<QueObject> GetQue()
    {
        try
        {
            return ObjectSerialisation.LoadObjectFromDisk<List<QueObject>>(DataQue.QUE_KEY);
        }
        catch
        {
            return new List<QueObject>();
        }
    }
}
