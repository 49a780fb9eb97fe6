// Stand-in for the old, instance-based NGUI Localization: a component holding the current language's
// key -> text table. Get gives the key back when the table has no text for it.
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
  static Localization mInstance;

  Dictionary<string, string> mDictionary = new Dictionary<string, string>();
  string mLanguage;

  /// <summary>The scene's Localization; one is created on its own object if there is none.</summary>
  public static Localization instance
  {
    get
    {
      if (mInstance == null)
      {
        mInstance = (Localization)FindObjectOfType(typeof(Localization));
        if (mInstance == null)
        {
          GameObject go = new GameObject("_Localization");
          DontDestroyOnLoad(go);
          mInstance = go.AddComponent<Localization>();
        }
      }
      return mInstance;
    }
  }

  /// <summary>Name of the language set last.</summary>
  public string currentLanguage { get { return mLanguage; } }

  /// <summary>The instance's text for key.</summary>
  public static string Localize(string key)
  {
    return instance.Get(key);
  }

  public string Get(string key)
  {
    string val;
    return key != null && mDictionary.TryGetValue(key, out val) ? val : key;
  }

  /// <summary>Makes dictionary the text table of the language languageName.</summary>
  public void Set(string languageName, Dictionary<string, string> dictionary)
  {
    mLanguage = languageName;
    mDictionary = dictionary ?? new Dictionary<string, string>();
  }

  void Awake()
  {
    if (mInstance == null)
      mInstance = this;
  }
}
