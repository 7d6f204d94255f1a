using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Saves objects as files under persistentDataPath. Runtime types are written with the data, so a
/// list of QueObject comes back holding its JsonQueObject and other subclasses. Loading a missing
/// file throws.
/// </summary>
public static class ObjectSerialisation
{
    static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    };

    public static void SaveObjectToDisk<T>(T obj, string name)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(Application.persistentDataPath + "/" + name, JsonConvert.SerializeObject(obj, typeof(T), Settings));
    }

    public static T LoadObjectFromDisk<T>(string name)
    {
        return JsonConvert.DeserializeObject<T>(File.ReadAllText(Application.persistentDataPath + "/" + name), Settings);
    }
}
