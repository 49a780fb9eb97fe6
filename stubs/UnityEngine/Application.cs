// Stand-in for UnityEngine.Application, Screen and SystemInfo. What the engine reads from the device, the host
// sets here (public setters are the host's API; the app's code only reads them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
  public static class Application
  {
    static string persistentPath, cachePath;

    /// <summary>The app's writable folder: the host's choice, else one folder under the system temp folder that every start
    /// of the app finds again, as on the phone.</summary>
    public static string persistentDataPath
    {
      get { return persistentPath ?? (persistentPath = Folder("persistent")); }
      set { persistentPath = value; }
    }
    /// <summary>The app's cache folder: the host's choice, else a folder under the system temp folder.</summary>
    public static string temporaryCachePath
    {
      get { return cachePath ?? (cachePath = Folder("cache")); }
      set { cachePath = value; }
    }
    static string Folder(string kind)
    {
      string path = Path.Combine(Path.GetTempPath(), "Assembly-CSharp", kind);
      Directory.CreateDirectory(path);
      return path;
    }

    /// <summary>StreamingAssets beside the build output.</summary>
    public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    /// <summary>The player's data folder: the build output.</summary>
    public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

    /// <summary>Android by default: the project's plugin factory picks the Android binding.</summary>
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
    public static bool isEditor { get { return false; } }
    public static bool isPlaying { get { return true; } }
    public static string unityVersion { get { return "4.6.9f1"; } }
    public static bool runInBackground { get; set; }
    public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

    static SystemLanguage? language;
    /// <summary>The host's choice, else the language of the current UI culture.</summary>
    public static SystemLanguage systemLanguage
    {
      get
      {
        if (language.HasValue) return language.Value;
        var culture = System.Globalization.CultureInfo.CurrentUICulture;
        if (culture.Name.StartsWith("zh")) return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
        string iso = culture.TwoLetterISOLanguageName;
        SystemLanguage l;
        return iso == "iv" ? SystemLanguage.English
          : Enum.TryParse(new System.Globalization.CultureInfo(iso).EnglishName.Split(' ')[0], out l) ? l : SystemLanguage.Unknown;
      }
      set { language = value; }
    }

    /// <summary>URLs the app asked to open, oldest first, for the host to read.</summary>
    public static readonly List<string> openedURLs = new List<string>();
    public static void OpenURL(string url)
    {
      Debug.Log("Application.OpenURL: " + url);
      lock (openedURLs) openedURLs.Add(url);
    }

    /// <summary>Nothing is rendered here: writes a blank PNG of the screen's size (a relative name is under persistentDataPath).</summary>
    public static void CaptureScreenshot(string filename)
    {
      var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
      File.WriteAllBytes(Path.Combine(persistentDataPath, filename), texture.EncodeToPNG());
    }

    /// <summary>Set by Quit: the host may end its frame loop.</summary>
    public static bool quitRequested { get; private set; }
    /// <summary>As on a device, the app ends after the current frame: OnApplicationQuit goes out when the next frame starts.</summary>
    public static void Quit()
    {
      Debug.Log("Application.Quit");
      if (quitRequested) return;
      quitRequested = true;
      EngineHost.FrameStarted += QuitNow;
    }
    static void QuitNow() { EngineHost.FrameStarted -= QuitNow; EngineHost.Quit(); }

    static Application() { EngineHost.Resetting += () => { quitRequested = false; EngineHost.FrameStarted -= QuitNow; lock (openedURLs) openedURLs.Clear(); }; }
  }

  public static class Screen
  {
    public static int width { get; set; } = 720;
    public static int height { get; set; } = 1280;
    public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
  }

  public static class SystemInfo
  {
    public static string deviceModel { get { return AndroidJavaClass.Manufacturer + " " + AndroidJavaClass.Model; } }
    public static string deviceName { get { return Environment.MachineName; } }
    public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
  }

  /// <summary>Stand-in for a Java class reached through JNI. Only android.os.Build is known: its fields give this machine's values.</summary>
  public class AndroidJavaClass
  {
    static string Dmi(string file)
    {
      string path = "/sys/class/dmi/id/" + file;
      return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
    }
    internal static readonly string Manufacturer = Dmi("sys_vendor") ?? "unknown";
    internal static readonly string Model = Dmi("product_name") ?? Environment.MachineName;

    readonly string className;
    public AndroidJavaClass(string className) { this.className = className; }

    public T GetStatic<T>(string fieldName)
    {
      if (className == "android.os.Build" && typeof(T) == typeof(string))
      {
        if (fieldName == "MANUFACTURER") return (T)(object)Manufacturer;
        if (fieldName == "MODEL") return (T)(object)Model;
      }
      throw new Exception("java.lang.NoSuchFieldError: no static field " + fieldName + " in class " + className);
    }
  }
}
