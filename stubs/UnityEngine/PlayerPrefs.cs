// Stand-in for UnityEngine.PlayerPrefs: kept in memory, read on first use from (and written on Save to)
// PlayerPrefs.json under Application.persistentDataPath. A new persistentDataPath loads that folder's file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
  public static class PlayerPrefs
  {
    class Store
    {
      public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
      public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
    }

    static readonly object gate = new object();
    static Store store;
    static string loadedFrom;

    /// <summary>
    /// Unity keeps prefs in a platform store, such as the registry or a plist, not in a file under
    /// persistentDataPath.
    /// </summary>
    static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

    static Store Current
    {
      get
      {
        string path = FilePath;
        if (store == null || path != loadedFrom)
        {
          store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
          loadedFrom = path;
        }
        return store;
      }
    }

    public static int GetInt(string key) { return GetInt(key, 0); }
    public static int GetInt(string key, int defaultValue)
    {
      lock (gate) { int v; return Current.ints.TryGetValue(key, out v) ? v : defaultValue; }
    }
    public static void SetInt(string key, int value)
    {
      lock (gate) { Current.strings.Remove(key); Current.ints[key] = value; }
    }
    public static string GetString(string key) { return GetString(key, ""); }
    public static string GetString(string key, string defaultValue)
    {
      lock (gate) { string v; return Current.strings.TryGetValue(key, out v) ? v : defaultValue; }
    }
    public static void SetString(string key, string value)
    {
      lock (gate) { Current.ints.Remove(key); Current.strings[key] = value; }
    }
    /// <summary>
    /// Only Save writes the file here; Unity also writes the prefs when the application quits.
    /// </summary>
    public static void Save()
    {
      lock (gate)
      {
        string json = JsonSerializer.Serialize(Current);
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllText(FilePath, json);
      }
    }
  }
}
