// Stand-in for UnityEngine.Input and the device services it hands out (LocationService, Gyroscope).
// There is no device: the host or a test sets what the sensors and the screen report.
namespace UnityEngine
{
  public struct Touch
  {
    public TouchPhase phase { get; set; }
  }

  public static class Input
  {
    /// <summary>The touches of the current frame; the host sets them.</summary>
    public static Touch[] touches { get; set; } = new Touch[0];
    public static int touchCount { get { return touches.Length; } }

    static readonly int[] mouseUpFrame = { -1, -1, -1 };
    // Frame numbers start again at a reset: a release asked for in an earlier run is forgotten.
    static Input() { EngineHost.Resetting += () => mouseUpFrame[0] = mouseUpFrame[1] = mouseUpFrame[2] = -1; }
    /// <summary>Host: the given mouse button is released in frame Time.frameCount + 1 (the next frame the loop runs).</summary>
    public static void ReleaseMouseButton(int button) { mouseUpFrame[button] = Time.frameCount + 1; }
    /// <summary>True during the frame in which the button was released.</summary>
    public static bool GetMouseButtonUp(int button) { return mouseUpFrame[button] == Time.frameCount; }

    public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
    public static LocationService location { get; } = new LocationService();
    public static Gyroscope gyro { get; } = new Gyroscope();
  }

  public struct LocationInfo
  {
    public LocationInfo(float latitude, float longitude) { this.latitude = latitude; this.longitude = longitude; }
    public float latitude { get; }
    public float longitude { get; }
  }

  public class LocationService
  {
    /// <summary>Whether the user lets the app use the location (the host sets it).</summary>
    public bool isEnabledByUser { get; set; }
    public LocationServiceStatus status { get; private set; }
    /// <summary>The last fix; the host sets it.</summary>
    public LocationInfo lastData { get; set; }
    /// <summary>Runs when the user allows it, else fails, as the device does.</summary>
    public void Start() { status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed; }
    public void Stop() { status = LocationServiceStatus.Stopped; }
  }

  public class Gyroscope
  {
    public bool enabled { get; set; }
    /// <summary>Rotation rate in radians per second; the host sets it.</summary>
    public Vector3 rotationRateUnbiased { get; set; }
  }
}
