// Stand-in for UnityEngine's plain enums and constants (values as in the engine).
namespace UnityEngine
{
  /// <summary>
  /// Only a few of the engine's members are declared, each with its engine number; Unity's other
  /// values, such as other platforms, have no name here.
  /// </summary>
  public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

  public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

  public enum SystemLanguage
  {
    Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
    Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
    Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
    Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
  }

  public enum ScreenOrientation { Unknown = 0, Portrait = 1, LandscapeLeft = 3 }

  public enum DeviceOrientation { Unknown = 0, Portrait = 1, LandscapeLeft = 3, FaceUp = 5 }

  public static class SleepTimeout
  {
    public const int NeverSleep = -1;
    public const int SystemSetting = -2;
  }

  public enum TouchPhase { Ended = 3 }

  public enum LocationServiceStatus { Stopped = 0, Initializing = 1, Running = 2, Failed = 3 }

  public enum FilterMode { Bilinear = 1 }

  public enum TextureWrapMode { Clamp = 1 }

  public enum TextureFormat { RGB24 = 3, ARGB32 = 5, RGB565 = 7 }
}
