// Stand-in for UnityEngine.Resources. Prefabs and assets are not here: Load serves what the host registered under a
// path (Register), a blank placeholder for a texture nobody registered, and null for anything else.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public static class Resources
  {
    static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    /// <summary>Host API: serves asset under path. A GameObject registered here stands for a prefab: it leaves the
    /// scene (never found, gets no messages; Instantiate makes live copies). To keep its components from waking while
    /// it is built, the host may SetActive(false) before adding them and SetActive(true) after registering.</summary>
    public static void Register(string path, Object asset)
    {
      if (asset is GameObject go) { go.prefab = true; EngineHost.gameObjects.Remove(go); EngineHost.RefreshTree(go.transform); }
      assets[path] = asset;
    }
    internal static void Clear() { assets.Clear(); }

    public static Object Load(string path) { return Load(path, typeof(Object)); }
    public static Object Load(string path, Type systemTypeInstance)
    {
      Object asset;
      if (assets.TryGetValue(path, out asset) && systemTypeInstance.IsInstanceOfType(asset)) return asset;
      if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture))
        return assets[path] = new Texture2D(2, 2) { name = path.Substring(path.LastIndexOf('/') + 1) };
      return null;
    }
    public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

    /// <summary>Every loaded object of the type: scene objects, inactive ones too, and registered assets.</summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object
    {
      var roots = EngineHost.gameObjects.Concat(assets.Values.OfType<GameObject>());
      return roots.SelectMany(g => g.components.OfType<T>().Concat(new[] { g }.OfType<T>())).Concat(assets.Values.OfType<T>()).Distinct().ToArray();
    }

    public static void UnloadUnusedAssets() { GC.Collect(); }
  }
}
