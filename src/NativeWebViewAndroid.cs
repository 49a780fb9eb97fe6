/*
 * Wraps one Android plugin web view per instance, holding the numeric id the plugin returns on
 * creation and passing it with every position, size, URL, zoom, scroll, show and hide call. The
 * constructor must run first to obtain and register the id; Destroy tears down the plugin view and
 * unregisters it. A static table shared by all instances maps each live id to its wrapper.
 */
using System;
using System.Collections.Generic;

public class NativeWebViewAndroid : INativeWebView
{
    /// <summary>
    /// Shared across all instances; an id enters on construction and leaves on Destroy.
    /// </summary>
    private static Dictionary<uint, INativeWebView> instances = new Dictionary<uint, INativeWebView>();

    private uint instanceID = 0;

    public NativeWebViewAndroid()
    {
        instanceID = PluginBindingsAndroid.CreateWebView();
        // A repeated id throws before Add, so the wrapper already registered under that id is not
        // replaced.
        if (instances.ContainsKey(instanceID)) throw new System.ApplicationException("Native Plugin returned same instanceID twice ?!");
        instances.Add(instanceID, this);
        UnityEngine.Debug.Log("######Step 2");
    }

    /// <summary>
    /// Positions and sizes are forwarded to the plugin, as floats or in pixels.
    /// </summary>
    public void SetPosition(float x, float y, bool animated = false, float animationDuration = 1)
    {
        // Float and pixel variants go to separate plugin calls; the animation flag and duration
        // pass through unchanged.
        PluginBindingsAndroid.SetWebViewPosition(instanceID, x, y, animated, animationDuration);
    }

    public void SetPositionPixels(int x, int y, bool animated = false, float animationTime = 1)
    {
        PluginBindingsAndroid.SetWebViewPositionPixels(instanceID, x, y, animated, animationTime);
    }


    public void SetSize(float width, float height, bool animated = false, float animationDuration = 1)
    {
        PluginBindingsAndroid.SetWebViewSize(instanceID, width, height, animated, animationDuration);
    }

    public void SetSizePixels(int width, int height, bool animated = false, float animationTime = 1)
    {
        PluginBindingsAndroid.SetWebViewSizePixels(instanceID, width, height, animated, animationTime);
    }

    public void SetURL(string URL)
    {
        PluginBindingsAndroid.SetWebViewURL(instanceID, URL);
    }

    public void SetAllowZooming(bool allow)
    {
        PluginBindingsAndroid.SetWebViewAllowZooming(instanceID, allow);
    }

    public void SetAllowScrolling(bool allow)
    {
        PluginBindingsAndroid.SetWebViewAllowScrolling(instanceID, allow);
    }

    public string Capture(string path = null)
    {
        Utilities.Log.Warning("NativeWebViewAndroid::Capture not implemented");
        return "Not Implemented";
    }

    public void Show()
    {
        PluginBindingsAndroid.ShowWebView(instanceID);
    }

    public void Hide()
    {
        PluginBindingsAndroid.HideWebView(instanceID);
    }

    public void Destroy()
    {
        PluginBindingsAndroid.DestroyWebView(instanceID);
        instances.Remove(instanceID);
    }
}
