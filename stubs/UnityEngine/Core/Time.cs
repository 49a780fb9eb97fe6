// Stand-in for UnityEngine.Time: frame time, advanced by EngineHost by a fixed step per frame.
using System.Diagnostics;

namespace UnityEngine
{
  public static class Time
  {
    internal static readonly Stopwatch clock = Stopwatch.StartNew();
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
  }
}
