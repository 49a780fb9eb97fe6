// Stand-in for Loom, the community Unity script that runs actions queued from worker threads on the
// main thread. As in the original, Current creates a "Loom" GameObject holding the component on first
// use; its Update, run by the engine stand-in's frame loop, drains the queue each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loom : MonoBehaviour
{
  static Loom _current;
  static readonly List<Action> _actions = new List<Action>();
  readonly List<Action> _currentActions = new List<Action>();

  /// <summary>The dispatcher; created on first access (do that from the main thread).</summary>
  public static Loom Current
  {
    get
    {
      Initialize();
      return _current;
    }
  }

  static void Initialize()
  {
    if (_current == null)
      _current = new GameObject("Loom").AddComponent<Loom>();
  }

  /// <summary>Queues action for the next frame's Update; safe from any thread.</summary>
  public static void QueueOnMainThread(Action action)
  {
    lock (_actions)
      _actions.Add(action);
  }

  /// <summary>Drops what is still queued and removes the dispatcher; a later Current makes a new one.</summary>
  public static void ShutDown()
  {
    lock (_actions)
      _actions.Clear();
    if (_current != null)
      Destroy(_current.gameObject);
    _current = null;
  }

  // A new run of the engine (EngineHost.Reset) starts without an earlier run's dispatcher or queue.
  static Loom() { EngineHost.Resetting += () => { lock (_actions) _actions.Clear(); _current = null; }; }

  void Awake()
  {
    _current = this;
  }

  void Update()
  {
    lock (_actions)
    {
      _currentActions.Clear();
      _currentActions.AddRange(_actions);
      _actions.Clear();
    }
    foreach (Action a in _currentActions)
      a();
  }
}
