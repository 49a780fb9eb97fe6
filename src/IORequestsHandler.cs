using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Handles a batch of IO requests and returns a single callback once they are all finished.
/// </summary>
public class IORequestsHandler
{
    /// <summary>
    /// Set once every request has reported. Errors that arrive after that are neither logged nor
    /// kept.
    /// </summary>
    private bool fired = false;
    private IOManager.IORequestComplete requestsComplete;
    private CancelDownload cancelDownload;

    /// <summary>
    /// Only the last error is kept; earlier ones are only raised as soft errors.
    /// </summary>
    private string mostRecentError;

    // Delegate for cancelling a download.
    public delegate void CancelDownload(string url);

    // List of the requests.
    private string[] requests;

    //Number of requests done so far.
    private int doneRequests;

    /// <summary>
    /// Constructs a DownloadRequest
    /// </summary>
    /// <param name="madeRequests">The Request paths</param>
    /// <param name="callback">Callback method if the request completes</param>
    /// <param name="action">The action to perform</param>
    /// <param name="downloadCancel">Delegate to cancel the on going download.</param>
    private IORequestsHandler(string[] madeRequests, IOManager.IORequestComplete callback, 
        IOManager.PerformIORequest action, CancelDownload downloadCancel)
    {
        this.cancelDownload = downloadCancel;
        // A repeated path is requested once: the download manager merges the same completion
        // method for one path into a single callback.
        this.requests = madeRequests.Distinct().ToArray();
        this.requestsComplete = callback;
        
        // Each request gets the same completion method. Completions are counted, not matched to
        // their paths.
        for (int i = 0; i < requests.Length; i++)
        {
            action(requests[i], FileRequestComplete);
        }
        // An empty batch has nothing to wait for, so it completes at once.
        if (requests.Length == 0)
        {
            fired = true;
            requestsComplete(mostRecentError);
        }
    }

    /// <summary>
    /// Handlers are held here so they stay alive until their last callback arrives, and are then
    /// removed.
    /// </summary>
    private static List<IORequestsHandler> requestsHandlers = new List<IORequestsHandler>();

    /// <summary>
    /// calls Create for the IORequestHandler class
    /// IORequestHolder create Request class and adds it to the list of Requests
    /// Make sure it get removed
    /// </summary>
    /// <param name="requests">URL we like to request</param>
    /// <param name="callback">function to be called</param>
    /// <param name="action">The action to perform</param>
    /// <param name="downloadCancel">Delegate to cancel the on going download.</param>
    public static void Create(string[] requests, IOManager.IORequestComplete callback, IOManager.PerformIORequest action, CancelDownload downloadCancel)
    {
        var handler = new IORequestsHandler(requests, callback, action, downloadCancel);
        // A batch that completed while it was being made, such as an empty one, is not kept.
        if (!handler.fired)
        {
            requestsHandlers.Add(handler);
        }
    }

    /// <summary>
    /// Callback for when a file is downloaded.
    /// </summary>
    /// <param name="error">Error from the file download, if any.</param>
    private void FileRequestComplete(string error)
    {
        if (!fired)
        {
            if (!string.IsNullOrEmpty(error))
            {
                RaiseSoftError(new IOException("Error: '" + error + "' @ IO Requests Handler: IO Requests Complete"));
                mostRecentError = error;
            }
        }
        // Counted even after firing. The completion check uses ==, so it cannot fire twice.
        doneRequests++;
        if (doneRequests == requests.Length)
        {
            fired = true;
            requestsComplete(mostRecentError);
            requestsHandlers.Remove(this);
        }
    }

    private void RaiseSoftError(Exception e)
    {
        ErrorSystem.RaiseSoftError(e);
    }
}
