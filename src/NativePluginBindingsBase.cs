/*
 * Default platform hooks for subclasses to override: Unity's streaming-assets and persistent-data
 * folders, camera permission always granted, and empty location-permission and shutdown calls.
 */
using UnityEngine;

public abstract class NativePluginBindingsBase
{

    public virtual string StreamingAssetsPath
    {
        get { return Application.streamingAssetsPath; }
    }

    public virtual string ApplicationCachePath
    {
        get { return Application.persistentDataPath; }
    }

    public abstract GameObject UnityMessageTarget { get; set; }

    public virtual bool GetCameraVideoPermission(bool ask)
    {
        return true;
    }

    public virtual void RequestLocationPermission(bool alwaysOn)
    {

    }

    public virtual void Shutdown()
    {

    }
}
