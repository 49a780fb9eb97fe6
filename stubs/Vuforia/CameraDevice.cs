// Stand-in for Vuforia (QCAR 3.x): CameraDevice and Image. No camera here: the host or a test gives the
// frame (CameraImage); GetCameraImage hands it out while the camera runs and its pixel format was asked for
// with SetFrameFormat. Focus and torch requests are kept for the host to read.
using System.Collections.Generic;
using UnityEngine;

public class Image
{
  public enum PIXEL_FORMAT { GRAYSCALE = 3 }

  public Image(PIXEL_FORMAT pixelFormat, int width, int height, byte[] pixels)
  {
    PixelFormat = pixelFormat;
    BufferWidth = width;
    BufferHeight = height;
    Pixels = pixels;
  }

  public PIXEL_FORMAT PixelFormat { get; private set; }
  public int BufferWidth { get; private set; }
  public int BufferHeight { get; private set; }
  public byte[] Pixels { get; private set; }
}

public class CameraDevice
{
  public enum CameraDirection { CAMERA_DEFAULT }
  public enum FocusMode { FOCUS_MODE_TRIGGERAUTO = 1, FOCUS_MODE_CONTINUOUSAUTO = 2 }

  private static CameraDevice instance;
  public static CameraDevice Instance { get { return instance ?? (instance = new CameraDevice()); } }
  internal static void ResetInstance() { instance = null; }
  static CameraDevice() { EngineHost.Resetting += ResetInstance; }

  private readonly object frameLock = new object();
  private readonly HashSet<Image.PIXEL_FORMAT> frameFormats = new HashSet<Image.PIXEL_FORMAT>();
  private Image cameraImage;
  private bool initialized;

  /// <summary>Host setting: whether the device has a torch.</summary>
  public bool HasFlash = true;
  /// <summary>The last focus mode the camera accepted, and the torch state.</summary>
  public FocusMode CurrentFocusMode { get; private set; }
  public bool FlashTorchOn { get; private set; }
  public bool IsStarted { get; private set; }

  /// <summary>Host/test hook: the frame the camera currently sees (read from worker threads).</summary>
  public Image CameraImage
  {
    get { lock (frameLock) return cameraImage; }
    set { lock (frameLock) cameraImage = value; }
  }

  public bool Init(CameraDirection cameraDirection)
  {
    initialized = true;
    return true;
  }

  public bool Deinit()
  {
    IsStarted = false;
    initialized = false;
    return true;
  }

  public bool Start()
  {
    IsStarted = initialized;
    return IsStarted;
  }

  public bool SetFrameFormat(Image.PIXEL_FORMAT format, bool enabled)
  {
    lock (frameLock)
    {
      if (enabled) frameFormats.Add(format);
      else frameFormats.Remove(format);
    }
    return true;
  }

  /// <summary>The current frame in the asked format, or null (camera stopped, format not asked for, no frame).</summary>
  public Image GetCameraImage(Image.PIXEL_FORMAT format)
  {
    lock (frameLock)
    {
      if (!IsStarted || !frameFormats.Contains(format) || cameraImage == null || cameraImage.PixelFormat != format)
        return null;
      return cameraImage;
    }
  }

  public bool SetFocusMode(FocusMode focusMode)
  {
    if (!initialized)
      return false;
    CurrentFocusMode = focusMode;
    return true;
  }

  public bool SetFlashTorchMode(bool on)
  {
    if (!initialized || !HasFlash)
      return false;
    FlashTorchOn = on;
    return true;
  }
}
