// Stand-in for UnityEngine's coroutine types (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame).
// A coroutine runs its first step at once, then from the frame loop: null and other values resume next frame,
// WaitForSeconds after that much frame time, WaitForEndOfFrame at the end of the frame, a Coroutine or an
// IYieldDone (WWW, AsyncOperation, ...) once done; a yielded IEnumerator runs nested until it ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  /// <summary>What an engine object yielded from a coroutine implements to hold the coroutine until it is done.</summary>
  internal interface IYieldDone { bool IsDone { get; } }

  public class YieldInstruction { }

  public sealed class WaitForSeconds : YieldInstruction
  {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public sealed class WaitForEndOfFrame : YieldInstruction { }

  public sealed class Coroutine : YieldInstruction
  {
    internal readonly MonoBehaviour owner;
    internal readonly IEnumerator root;
    internal readonly string methodName;
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    object waitFor;
    float resumeAt;
    int steppedFrame = -1;
    internal bool done;

    Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
    {
      this.owner = owner; root = routine; this.methodName = methodName;
      stack.Push(routine);
    }

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
    {
      if (routine == null) throw new NullReferenceException("routine is null");
      if (!owner.gameObject.activeInHierarchy)
      {
        Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
        return null;
      }
      var c = new Coroutine(owner, routine, methodName);
      owner.coroutines.Add(c);
      EngineHost.coroutines.Add(c);
      c.Step();
      return c;
    }

    /// <summary>True when what the coroutine waits for is over (endOfFrame: the end-of-frame pass is running).</summary>
    internal bool Ready(bool endOfFrame)
    {
      if (done) return false;
      if (waitFor is WaitForEndOfFrame) return endOfFrame;
      if (endOfFrame) return false;
      if (waitFor is WaitForSeconds) return Time.time >= resumeAt;
      if (waitFor is Coroutine c) return c.done;
      if (waitFor is IYieldDone d) return d.IsDone;
      return steppedFrame != Time.frameCount;
    }

    internal void Step()
    {
      steppedFrame = Time.frameCount;
      while (!done)
      {
        var top = stack.Peek();
        bool moved;
        try { moved = top.MoveNext(); }
        catch (Exception e) { Debug.LogException(e); Stop(); return; }
        if (!moved)
        {
          stack.Pop();
          if (stack.Count == 0) Stop();
          continue;
        }
        waitFor = top.Current;
        if (waitFor is IEnumerator nested) { stack.Push(nested); continue; }
        if (waitFor is WaitForSeconds w) resumeAt = Time.time + w.seconds;
        return;
      }
    }

    internal void Stop()
    {
      done = true;
      owner.coroutines.Remove(this);
      EngineHost.coroutines.Remove(this);
    }
  }
}
