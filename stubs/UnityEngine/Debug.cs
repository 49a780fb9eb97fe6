// Stand-in for UnityEngine.Debug, StackTraceUtility and UnityException: logs go to the console.
using System;

namespace UnityEngine
{
  public static class Debug
  {
    static readonly object gate = new object();

    static void Write(string level, object message, Object context)
    {
      string text = message == null ? "Null" : message.ToString();
      // The context's name is appended to the text here; Unity leaves the message as is and uses
      // the context to point at the object in the Editor.
      if (!ReferenceEquals(context, null)) text += " (" + context.name + ")";
      lock (gate)
      {
        if (level == null) Console.Out.WriteLine(text);
        else Console.Error.WriteLine(level + ": " + text);
      }
    }

    public static void Log(object message) { Write(null, message, null); }
    public static void Log(object message, Object context) { Write(null, message, context); }
    public static void LogWarning(object message) { Write("Warning", message, null); }
    public static void LogWarning(object message, Object context) { Write("Warning", message, context); }
    public static void LogError(object message) { Write("Error", message, null); }
    public static void LogError(object message, Object context) { Write("Error", message, context); }
    public static void LogException(Exception exception) { Write("Exception", exception, null); }
  }

  public static class StackTraceUtility
  {
    /// <summary>The caller's stack, this frame left out.</summary>
    public static string ExtractStackTrace() { return new System.Diagnostics.StackTrace(1, true).ToString(); }
  }

  public class UnityException : Exception
  {
    public UnityException(string message) : base(message) { }
  }
}
