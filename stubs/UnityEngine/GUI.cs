// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUILayoutOption). Nothing is drawn
// here: the colours are kept, and layout groups are counted so an unbalanced Begin/End is reported as the engine does.
using System.Collections.Generic;

namespace UnityEngine
{
  public static class GUI
  {
    public static Color color { get; set; } = Color.white;
    public static Color backgroundColor { get; set; } = Color.white;
    public static Color contentColor { get; set; } = Color.white;
  }

  public class GUIStyle
  {
    public static GUIStyle none { get; } = new GUIStyle();
  }

  public sealed class GUILayoutOption { }

  public static class GUILayout
  {
    enum Group { Vertical, Horizontal, Scroll }
    static readonly Stack<Group> open = new Stack<Group>();

    static void End(Group group)
    {
      if (open.Count == 0 || open.Peek() != group) { Debug.LogError("GUILayout: End" + group + " without a matching Begin" + group); return; }
      open.Pop();
    }

    public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { open.Push(Group.Vertical); }
    public static void EndVertical() { End(Group.Vertical); }
    public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { open.Push(Group.Horizontal); }
    public static void EndHorizontal() { End(Group.Horizontal); }
    /// <summary>No input scrolls the view: the position comes back as given.</summary>
    public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { open.Push(Group.Scroll); return scrollPosition; }
    public static void EndScrollView() { End(Group.Scroll); }

    static readonly List<string> clicks = new List<string>();
    /// <summary>Host: the next Button drawn with this label reports a click.</summary>
    public static void QueueClick(string label) { lock (clicks) clicks.Add(label); }
    /// <summary>True when the host queued a click for this label (the click is used up).</summary>
    public static bool Button(string text) { lock (clicks) return clicks.Remove(text); }
    /// <summary>No keyboard here: the text comes back as given.</summary>
    public static string TextField(string text) { return text; }
  }
}
