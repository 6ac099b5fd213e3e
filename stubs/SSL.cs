// Stand-in for the SSL save store: JSON files under Application.persistentDataPath, written by
// Unity's JSON rules.
using System.IO;
using UnityEngine;

public static class SSL
{
    /// <summary>
    /// Writes value to path, making the folders it needs. persistent is true at every call.
    /// </summary>
    public static void SaveJSON<T>(T value, string path, bool persistent)
    {
        string file = Full(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, JsonUtility.ToJson(value));
    }

    /// <summary>
    /// Lays the file over an existing UnityEngine.Object in place; any other value is replaced.
    /// A missing file leaves value as it is.
    /// </summary>
    public static void LoadJSON<T>(ref T value, string path, bool persistent)
    {
        string file = Full(path);
        if (!File.Exists(file))
        {
            Debug.Log("No save at " + path);
            return;
        }
        string json = File.ReadAllText(file);
        if (value is Object target)
        {
            JsonUtility.FromJsonOverwrite(json, target);
        }
        else
        {
            value = (T)JsonUtility.FromJson(json, typeof(T));
        }
    }

    public static bool Exists(string path)
    {
        return File.Exists(Full(path)) || Directory.Exists(Full(path));
    }

    /// <summary>
    /// Deletes a file, or a folder with all it holds ("slot1/").
    /// </summary>
    public static void Delete(string path)
    {
        string file = Full(path);
        if (Directory.Exists(file))
        {
            Directory.Delete(file, true);
        }
        else if (File.Exists(file))
        {
            File.Delete(file);
        }
    }

    static string Full(string path)
    {
        return Path.Combine(Application.persistentDataPath, path);
    }
}
