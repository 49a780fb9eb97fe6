// Stand-in for NGUI's EventDelegate: a serializable (target, method name) pair that calls the
// target's parameterless method by reflection, as NGUI's button onClick lists hold them.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
  [SerializeField] MonoBehaviour mTarget;
  [SerializeField] string mMethodName;

  EventDelegate() { }

  public EventDelegate(MonoBehaviour target, string methodName)
  {
    mTarget = target;
    mMethodName = methodName;
  }

  /// <summary>Calls the method if the target still exists and is enabled; false otherwise.</summary>
  public bool Execute()
  {
    if (mTarget == null || !mTarget.enabled || string.IsNullOrEmpty(mMethodName))
      return false;
    for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
    {
      MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
      if (m != null)
      {
        m.Invoke(mTarget, null);
        return true;
      }
    }
    Debug.LogError("EventDelegate: " + mTarget.GetType() + " has no method " + mMethodName + "()");
    return false;
  }

  /// <summary>Executes each delegate of the list in order.</summary>
  public static void Execute(List<EventDelegate> list)
  {
    if (list == null)
      return;
    foreach (EventDelegate del in list.ToArray())
      if (del != null)
        del.Execute();
  }
}
