// Stand-in for the Vuforia (QCAR 3.x) package's namespace `Vuforia`: five src files import it while the
// QCAR 3.x types they use live in the global namespace (see the other files of this folder). A namespace
// is only seen from another assembly when it holds a type, so it holds the host's reset hook.
namespace Vuforia
{
  /// <summary>Host/test hook: forgets the trackers, data sets and camera state of earlier runs (EngineHost.Reset does it too).</summary>
  public static class VuforiaHost
  {
    public static void Reset()
    {
      TrackerManager.ResetInstance();
      CameraDevice.ResetInstance();
    }
  }
}
