// Stand-in for the phone: the Android native plugin binding that PluginFactory creates. There is no
// phone here, so it behaves as the editor binding (PluginBindingsEditor): alerts and pages go to
// Application.OpenURL, and prompts, pages, mail, SMS and share panels answer at once through the
// callback receiver on UnityMessageTarget. What the editor binding leaves undone or cannot do on this
// machine (print, save to the photo roll, Flurry, the web view) is done as the phone would show it:
// logged, and the image copied into a photo-roll folder. Compiled with the src project, since it
// derives from a src class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PluginBindingsAndroid : PluginBindingsEditor, INativePluginBindings
{
  private static uint lastWebViewID;

  /// <summary>Whether the user lets the app use the camera (a setting of the host; granted by default).</summary>
  public static bool cameraPermission = true;

  public override bool GetCameraVideoPermission(bool ask)
  {
    return cameraPermission;
  }

  /// <summary>
  /// The phone registers for charging and battery changes; nothing reads them.
  /// </summary>
  public static void RegisterPowerReceiver()
  {
    Utilities.Log.Debug("Plugin Bindings: Register Power Receiver");
  }

  /// <summary>
  /// The printer of the phone: logs the image it is given.
  /// </summary>
  public new void PrintImage(string imagePath)
  {
    Utilities.Log.Debug("Plugin Bindings: Print Image: " + imagePath);
  }

  /// <summary>
  /// Copies the image into the photo roll (a folder under persistentDataPath) and tells the
  /// handler whether it worked.
  /// </summary>
  public new void SaveImage(string imagePath, Action<bool> completionHandler = null)
  {
    bool saved = File.Exists(imagePath);
    if (saved)
    {
      string roll = Path.Combine(Application.persistentDataPath, "PhotoRoll");
      Directory.CreateDirectory(roll);
      File.Copy(imagePath, Path.Combine(roll, Path.GetFileName(imagePath)), true);
    }
    Utilities.Log.Debug("Plugin Bindings: Save Image: " + imagePath + (saved ? " saved" : " not found"));
    if (completionHandler != null)
    {
      completionHandler(saved);
    }
  }

  /// <summary>
  /// The Flurry library of the phone: logs the event it is given.
  /// </summary>
  public new void FlurryLog(string eventName, Dictionary<string, string> paramsData)
  {
    Utilities.Log.Debug("Plugin Bindings: Flurry Log: " + eventName + " {" + string.Join(", ", paramsData.Select(pair => pair.Key + "=" + pair.Value)) + "}");
  }

  #region WebView
  /// <summary>
  /// Ids start at 1 and are never repeated.
  /// </summary>
  public static new uint CreateWebView()
  {
    uint id = ++lastWebViewID;
    LogWebView(id, "Create");
    return id;
  }

  public static new void SetWebViewPosition(uint webViewID, float x, float y, bool animated, float animationDuration)
  {
    LogWebView(webViewID, "Position " + x + "," + y);
  }

  public static void SetWebViewPositionPixels(uint webViewID, int x, int y, bool animated, float animationDuration)
  {
    LogWebView(webViewID, "Position Pixels " + x + "," + y);
  }

  public static new void SetWebViewSize(uint webViewID, float width, float height, bool animated, float animationDuration)
  {
    LogWebView(webViewID, "Size " + width + "x" + height);
  }

  public static void SetWebViewSizePixels(uint webViewID, int width, int height, bool animated, float animationDuration)
  {
    LogWebView(webViewID, "Size Pixels " + width + "x" + height);
  }

  public static new void SetWebViewURL(uint webViewID, string URL)
  {
    LogWebView(webViewID, "URL " + URL);
  }

  public static new void SetWebViewAllowScrolling(uint webViewID, bool allow)
  {
    LogWebView(webViewID, "Allow Scrolling " + allow);
  }

  public static new void SetWebViewAllowZooming(uint webViewID, bool allow)
  {
    LogWebView(webViewID, "Allow Zooming " + allow);
  }

  public static new void ShowWebView(uint webViewID)
  {
    LogWebView(webViewID, "Show");
  }

  public static new void HideWebView(uint webViewID)
  {
    LogWebView(webViewID, "Hide");
  }

  public static new void DestroyWebView(uint webViewID)
  {
    LogWebView(webViewID, "Destroy");
  }

  private static void LogWebView(uint webViewID, string action)
  {
    Utilities.Log.Debug("Plugin Bindings: Web View " + webViewID + ": " + action);
  }
  #endregion
}
