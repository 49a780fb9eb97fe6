// Stand-in for UnityEngine.WWW (Unity 4): loads file:// URLs and bare paths from disk and http(s):// URLs with
// HttpClient (GET, or POST with body and headers; it honours the HTTP(S)_PROXY variables), on a worker thread. It is done a frame later at the
// earliest, and a coroutine that yields it resumes once it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
  public class WWW : IDisposable, IYieldDone
  {
    static readonly HttpClient http = new HttpClient();

    readonly int startFrame = Time.frameCount;
    readonly CancellationTokenSource cancel = new CancellationTokenSource();
    readonly Task<byte[]> load;
    string failure;

    public WWW(string url)
    {
      this.url = url;
      load = Task.Run(() => Load(url, null, null));
    }
    /// <summary>A POST of postData with the given request headers.</summary>
    public WWW(string url, byte[] postData, Dictionary<string, string> headers)
    {
      this.url = url;
      load = Task.Run(() => Load(url, postData, headers));
    }

    public string url { get; private set; }

    async Task<byte[]> Load(string url, byte[] postData, Dictionary<string, string> headers)
    {
      try
      {
        if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
          var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
          if (postData != null) request.Content = new ByteArrayContent(postData);
          if (headers != null)
            foreach (var h in headers)
              if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
              {
                request.Content.Headers.Remove(h.Key);
                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
              }
          using (request)
          using (var response = await http.SendAsync(request, cancel.Token))
          {
            byte[] body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
            if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            return body;
          }
        }
        string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
        if (!File.Exists(path) && File.Exists(Uri.UnescapeDataString(path))) path = Uri.UnescapeDataString(path);
        if (!File.Exists(path)) { failure = "Couldn't open file " + path; return new byte[0]; }
        return await File.ReadAllBytesAsync(path, cancel.Token);
      }
      catch (Exception e)
      {
        failure = e is OperationCanceledException ? "Aborted" : e.Message;
        return new byte[0];
      }
    }

    /// <summary>Loaded (or failed), and not in the frame it was started in.</summary>
    public bool isDone { get { return load.IsCompleted && Time.frameCount > startFrame; } }
    bool IYieldDone.IsDone { get { return isDone; } }

    /// <summary>Null when the load went well.</summary>
    public string error { get { load.Wait(); return failure; } }
    public byte[] bytes { get { return load.Result; } }
    /// <summary>The body as UTF-8 text, without a byte order mark.</summary>
    public string text
    {
      get
      {
        byte[] b = bytes;
        int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
        return Encoding.UTF8.GetString(b, skip, b.Length - skip);
      }
    }
    /// <summary>A new texture of the loaded image; when the data is no image, the engine's small placeholder (8x8).</summary>
    public Texture2D texture
    {
      get
      {
        var t = new Texture2D(8, 8);
        t.LoadImage(bytes);
        return t;
      }
    }
    public AudioClip audioClip { get { return AudioClip.FromBytes(Path.GetFileNameWithoutExtension(url.Split('?')[0]), bytes); } }

    public void Dispose() { cancel.Cancel(); }

    /// <summary>Escapes a string for use in a URL (spaces become '+').</summary>
    public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
  }

  public class AsyncOperation : YieldInstruction, IYieldDone
  {
    readonly int doneFrame = Time.frameCount + 1;
    /// <summary>Done in the next frame.</summary>
    public bool isDone { get { return Time.frameCount >= doneFrame; } }
    bool IYieldDone.IsDone { get { return isDone; } }
  }

  public class AssetBundleRequest : AsyncOperation
  {
    internal AssetBundleRequest(Object asset) { this.asset = asset; }
    public Object asset { get; private set; }
  }

  /// <summary>Engine content cannot be read here: a bundle opened from an existing file gives blank placeholders.</summary>
  public class AssetBundle : Object
  {
    Object main;

    /// <summary>Null when there is no such file, as in the engine.</summary>
    public static AssetBundle CreateFromFile(string path)
    {
      return File.Exists(path) ? new AssetBundle { name = Path.GetFileNameWithoutExtension(path) } : null;
    }

    /// <summary>A placeholder object, not in the scene, standing for the bundle's main asset.</summary>
    public Object mainAsset
    {
      get
      {
        if (main == null)
        {
          var go = new GameObject(name);
          go.prefab = true;
          EngineHost.gameObjects.Remove(go);
          EngineHost.RefreshTree(go.transform);
          main = go;
        }
        return main;
      }
    }

    /// <summary>The named asset: a blank texture when a texture is asked for, else the main placeholder.</summary>
    public AssetBundleRequest LoadAsync(string name, Type type)
    {
      Object asset = type == typeof(Texture2D) || type == typeof(Texture) ? new Texture2D(2, 2) { name = name }
        : type.IsInstanceOfType(mainAsset) ? mainAsset : null;
      return new AssetBundleRequest(asset);
    }

    /// <summary>Frees the bundle; with true, the objects loaded from it are destroyed too.</summary>
    public void Unload(bool unloadAllLoadedObjects)
    {
      if (unloadAllLoadedObjects && main != null) DestroyImmediate(main);
      DestroyImmediate(this);
    }
  }
}
