// Stand-in for UnityEngine.ScriptableObject: a data asset (an Object that is not part of a GameObject). The host makes
// one with CreateInstance (which sends it Awake and OnEnable, as the engine does on load) and serves it through Resources.
using System;

namespace UnityEngine
{
  public class ScriptableObject : Object
  {
    public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    public static ScriptableObject CreateInstance(Type type)
    {
      var so = (ScriptableObject)Activator.CreateInstance(type, true);
      foreach (var message in new[] { "Awake", "OnEnable" })
        if (EngineHost.Methods(type, message).Length > 0) EngineHost.Call(so, message, null);
      return so;
    }
  }
}
