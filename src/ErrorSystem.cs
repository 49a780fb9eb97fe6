using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles error logging and messages displayed to the user.
/// </summary>
public class ErrorSystem
{
  /// <summary>
  /// Global ErrorSystem.
  /// </summary>
  private static ErrorSystem instance;

  /// <summary>
  /// AnalyticsError to log errors to a file as PA.
  /// </summary>
  private readonly IAnalyticsError analytics;
  
  /// <summary>
  /// The Queue for Error to be raised if RaiseError
  /// is called before initialized.
  /// </summary>
  private static Queue<Error> errors = new Queue<Error>();
  
  /// <summary>
  /// Initializes a new instance of the <see cref="ErrorSystem"/> class.
  /// </summary>
  /// <param name="reporter">Reporter.</param>
  public ErrorSystem(IAnalyticsError reporter)
  {
    if (reporter == null)
    {
      Debug.LogError("null analytics reporter sent to error system!");
    }

    analytics = reporter;
    // The most recently built instance serves all static raise calls. Queued errors are not
    // flushed here but on the next raise.
    instance = this;
  }
  
  /// <summary>
  /// A print to log error and a soft error message to analytics.
  /// </summary>
  /// <param name="e">Exception to raise error for.</param>
  public static void RaiseSoftError(Exception e)
  {
    RaiseError(e);
  }
  
  /// <summary>
  /// Throws an error and shows message to user.
  /// </summary>
  /// <param name="e">Exception to raise error for.</param>
  /// <param name="messageKey">Key to localized message to show user.</param>
  public static void RaiseHardError(Exception e, string messageKey)
  {
    RaiseError(e, messageKey);
  }
  
  /// <summary>
  /// Log the exception and (optionally) notify error with message.
  /// Also report error to analytics.
  /// </summary>
  /// <param name="e">Exception to raise error for.</param>
  /// <param name="messageKey">Key to localized message to show user.</param>
  private static void RaiseError(Exception e, string messageKey = null)
  {
    if (instance == null)
    {
      // Before any instance exists, each error is stored with RaiseError as its callback, so a
      // later replay takes the same log and notify path.
      errors.Enqueue(new Error(RaiseError, e, messageKey));
    }
    else
    {
      // Queued errors are flushed first, so they are logged before this one and the original order
      // is kept. A replayed entry enters RaiseError again and finds the queue already emptied.
      instance.FlushErrors();
      instance.Log(e);
      
      if (!string.IsNullOrEmpty(messageKey))
      {
        instance.NotifyUser(messageKey);
      }
    }
  }

  /// <summary>
  /// Flushes the errors.
  /// </summary>
  private void FlushErrors()
  {
    Error[] queued = errors.ToArray();
    errors.Clear();
    foreach (Error error in queued)
    {
      error.Process();
    }
  }
  
  /// <summary>
  /// Log the specified exception.
  /// </summary>
  /// <param name="e">Exception to raise error for.</param>
  private void Log(Exception e)
  {
    string errorMessage = string.Format("Error: {0}: {1}", e.GetType().FullName, e.Message);
      Utilities.Log.Error(errorMessage);
    
    // A null reporter is accepted (the constructor only logs it). Errors then go to the log only.
    if (analytics != null)
    {
      analytics.LogError(new AnalyticsDefaultErrorParameters("Error", errorMessage));
    }
  }
  
  /// <summary>
  /// Notifies the user.
  /// </summary>
  /// <param name="messageKey">Key to localized message to show user.</param>
  private void NotifyUser(string messageKey)
  {
    string message = Localization.instance.Get(messageKey);
    // The alert shows for any non-empty lookup result. An empty result suppresses it, because
    // callers only pass non-empty keys.
    if (!string.IsNullOrEmpty(message) || message == messageKey)
    {
      // Alert creation is queued through Loom.QueueOnMainThread rather than done on the calling
      // thread.
      Loom.QueueOnMainThread(() =>
      {
        PluginFactory.CreateAlertView("Error", Localization.instance.Get(messageKey), delegate () {});
      });
    }
  }

  /// <summary>
  /// Error class for queued errors if the error system has
  /// not initialized yet.
  /// </summary>
  private class Error
  {
    /// <summary>
    /// The signature matches RaiseError, so a replayed entry keeps its message key and still shows
    /// its alert.
    /// </summary>
    public delegate void ErrorDelegate(Exception e, string messageKey);
    public ErrorDelegate callback;
    public Exception e;
    public string messageKey;

    public Error(ErrorDelegate callback, Exception e, string messageKey = null)
    {
      this.callback = callback;
      this.e = e;
      this.messageKey = messageKey;
    }

    public void Process()
    {
      callback(e, messageKey);
    }
  }
}
