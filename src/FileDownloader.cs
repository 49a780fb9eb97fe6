/*
 * Runs several HTTP downloads to files at the same time and reports their combined progress. Each
 * FileDownload starts its own thread, which may fetch headers to learn the size and then starts a
 * transfer through CoreWebClient. Progress events feed UpdateTotalDownloaded, which keeps running
 * byte totals and raises DownloadProgressChanged with a fraction. When a transfer ends it calls
 * HandleFinishedDownloads, which finalizes finished entries, removes cancelled ones and resets
 * everything once all entries have finished. Finalizing joins the thread and queues the callback
 * on the main thread through Loom. The downloads map is guarded by modifyingDownloadsLock, taken
 * after calculatingDownloadLock where both are needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Net;
using System.Threading;
using UnityEngine;

public class FileDownloader : IFileDownloader
{

    /// <summary>
    /// Set when an entry is removed or a reported value shrinks. The next progress update then
    /// re-adds totals from all entries instead of applying a difference.
    /// </summary>
    private bool recalculateDownload = false;
    /// <summary>
    /// Running sums for the current batch; both are reset to 0 once every entry has finished.
    /// </summary>
    private long totalDownloaded;
    private long downloadsTotalSize;
    private bool reportedConnectivityError;
    private readonly object modifyingDownloadsLock = new object();
    private readonly object calculatingDownloadLock = new object();
    Dictionary<string, FileDownload> downloads = new Dictionary<string, FileDownload>();

    /// <summary>
    /// Receives totalDownloaded divided by downloadsTotalSize. It is invoked directly from
    /// UpdateTotalDownloaded on the thread that delivered the update, not queued to the main
    /// thread.
    /// </summary>
    public event Action<float> DownloadProgressChanged;

    /// <summary>
    /// DefaultConnectionLimit is a process-wide setting that caps concurrent connections per host
    /// at 8 for service points created after this. That limits how many of these transfers can run
    /// in parallel against one server.
    /// </summary>
    public FileDownloader(int downloadTimeout, int checkFinishedRefresh)
    {
        Count = 0;
        ServicePointManager.DefaultConnectionLimit = 8;
        this.downloadTimeout = downloadTimeout;
        this.checkFinishedRefresh = checkFinishedRefresh;
    }

    #region IFileDownloader implementation

    public int checkFinishedRefresh { get; set; }

    public int downloadTimeout { get; set; }

    public int Count { private set; get; }

    /// <summary>
    /// The transfer starts at once, because the FileDownload constructor launches its thread. A URL
    /// already in the map is ignored, including a finished one that has not been cleared yet, and
    /// the new callback is then never called.
    /// </summary>
    public void CreateDownload(string url, string dest, DownloadCompleted callback, CoreWebClient.HTTPMethod httpMethod, byte[] postData)
    {
        lock (modifyingDownloadsLock)
        {
            if (!downloads.ContainsKey(url))
            {
                Debug.Log("FILE_DOWNLOAD: ADD: " + url);
                downloads.Add(url,
                    new FileDownload(url, dest, callback, UpdateTotalDownloaded, HandleFinishedDownloads, downloadTimeout, httpMethod, postData));
                Count = downloads.Count;
            }
        }
    }

    /// <summary>
    /// Unknown URLs raise a soft error. Cancelling marks the entry as finished, and
    /// HandleFinishedDownloads then sends its callback and removes it. The lock is reentrant, so
    /// that nested call can take it again.
    /// </summary>
    public void CancelDownload(string url)
    {
        lock (modifyingDownloadsLock)
        {
            if (downloads.ContainsKey(url))
            {
                downloads[url].CancelDownload();
                HandleFinishedDownloads();
            }
            else
            {
                RaiseSoftError(new IOException("File Download: Cancel Download: Not Downloading File: " + url));
            }
        }
    }

    /// <summary>
    /// Cancels every entry, then finalizes all of them in one pass, which also clears the map
    /// because every entry is now finished.
    /// </summary>
    public void CancelDownloads()
    {
        lock (modifyingDownloadsLock)
        {
            String[] urls = downloads.Keys.ToArray();
            for (int i = 0; i < urls.Length; ++i)
            {
                downloads[urls[i]].CancelDownload();
            }
            HandleFinishedDownloads();
        }
    }

    #endregion

    #region IFileDownloader Helper

    /// <summary>
    /// allFinished is worked out before cancelled entries are removed and Count drops. Example:
    /// with three entries all finished and one cancelled, the cancelled one is removed (Count 2),
    /// then the rest are cleared and the totals reset. With two of three finished and none
    /// cancelled, both get their callbacks but stay in the map, so their bytes still count toward
    /// the progress fraction.
    /// </summary>
    void HandleFinishedDownloads()
    {
        lock (modifyingDownloadsLock)
        {
            if (Count == 0) { return; }

            var finished = (from download in downloads where download.Value.IsFinished select download.Key).ToArray();
            bool allFinished = finished.Length == Count && finished.Length != 0;
            if (finished.Length > 0)
            {
                foreach (string key in finished)
                {
                    if (downloads.ContainsKey(key))
                    {
                        // Sends the callback only the first time, so entries finalized in an
                        // earlier pass are not reported twice.
                        downloads[key].FinalizeDownload();                        
                        if(downloads[key].IsCancelled)
                        {
                            Debug.Log("FILE_DOWNLOAD: REMOVE: " + key);
                            downloads.Remove(key);                            
                            Count = downloads.Count;
                            recalculateDownload = true;
                        }
                    }
                    else
                    {
                        LogError("ATTEMPTING REMOVAL OF " + key + " TOO MUCH");
                    }
                }
            }

            if (allFinished)
            {
                Log("File Download: All Downloads Finished");
                foreach(KeyValuePair<string,FileDownload> download in downloads)
                {
                    Debug.Log("FILE_DOWNLOAD: CLEARING: " + download.Key);
                }
                downloads.Clear();
                Count = downloads.Count;
                totalDownloaded = 0;
                downloadsTotalSize = 0;
            }
        }
    }

    /// <summary>
    /// Adds the change in one entry's counts to the batch totals. Example: an entry going from 200
    /// to 500 bytes adds 300, and totals of 300 out of 1200 then give 0.25. A value that shrinks
    /// only sets recalculateDownload: that change is not applied, and the next update re-adds
    /// DownloadedAmount and TotalAmount across all entries.
    /// </summary>
    void UpdateTotalDownloaded(string url, long bytesReceived, long bytesTotal, long lastBytesRecieved, long lastBytesTotal)
    {
        lock (calculatingDownloadLock)
        {
            lock (modifyingDownloadsLock)
            {
                if (!downloads.ContainsKey(url))
                {
                    return;//already removed
                }

                if (recalculateDownload)
                {
                    totalDownloaded = 0;
                    downloadsTotalSize = 0;
                    foreach (KeyValuePair<string, FileDownload> download in downloads)
                    {
                        totalDownloaded += download.Value.DownloadedAmount;
                        downloadsTotalSize += download.Value.TotalAmount;
                    }
                    recalculateDownload = false;
                }
                else
                {
                    if (lastBytesRecieved < bytesReceived)
                    {
                        totalDownloaded -= lastBytesRecieved;
                        totalDownloaded += bytesReceived;
                    }
                    else if (lastBytesRecieved > bytesReceived) //Reset?: Smaller than what we expected
                    {
                        recalculateDownload = true;
                    }

                    if (lastBytesTotal < bytesTotal)
                    {
                        downloadsTotalSize -= lastBytesTotal;
                        downloadsTotalSize += bytesTotal;
                    }
                    else if (lastBytesTotal > bytesTotal) //Reset?: Smaller than what we expected
                    {
                        recalculateDownload = true;
                    }
                }

                // Skipped until some total is known, which avoids dividing by zero.
                if (this.downloadsTotalSize > 0)
                {
                    var percent = (float)((double)this.totalDownloaded / this.downloadsTotalSize);
                    // Raised only when a handler is subscribed.
                    DownloadProgressChanged?.Invoke(percent);
                }
            }
        }
    }
        
    void Log(string log)
    {
        Utilities.Log.Debug(log);
    }

    void LogError(string log)
    {
        Utilities.Log.Error(log);
    }

    void RaiseSoftError(Exception e)
    {
        ErrorSystem.RaiseSoftError(e);
    }
    #endregion

    /// <summary>
    /// One transfer. Its own thread starts the request, and the client's completion handler records
    /// either cacheData or an error, which is what IsFinished checks.
    /// </summary>
    private class FileDownload
    {

        /// <summary>
        /// Carries the new counts together with the previous ones, so the receiver can apply just
        /// the difference.
        /// </summary>
        public delegate void DownloadUpdated(string url, long bytesReceived, long bytesTotal, long lastBytesRecieved, long lastBytesTotal);

        private readonly string url;
        private readonly string dest;
        private readonly DownloadCompleted requestComplete;
        private readonly DownloadUpdated requestUpdated;
        private readonly Action completedNotifier;

        /// <summary>
        /// The highest counts seen so far; they only ever grow.
        /// </summary>
        private long downloadedAmount, totalAmount;
        /// <summary>
        /// Makes sure requestComplete runs at most once.
        /// </summary>
        private bool sent;
        /// <summary>
        /// Null or empty while running or after success, GlobalDataKeys.IO.CANCELED after a cancel,
        /// and the transfer's error message otherwise.
        /// </summary>
        private string error;
        /// <summary>
        /// Set only on success; when it is present, the entry counts as finished.
        /// </summary>
        private CacheData cacheData;

        Thread downloadThread = null;
        CoreWebClient client;

        /// <summary>
        /// The thread is started here, so the transfer begins as soon as the object exists.
        /// </summary>
        public FileDownload(string urlFrom, string destTo, DownloadCompleted complete, DownloadUpdated updated, Action completedAction, int downloadTimeout, 
            CoreWebClient.HTTPMethod httpMethod, byte[] postData)
        {
            Log("File Download: Instantiating: " + urlFrom + " downloadTimeout: "+downloadTimeout);            
            requestComplete = complete;
            requestUpdated = updated;
            completedNotifier = completedAction;
            url = urlFrom;
            dest = destTo;
            downloadThread = new Thread(() => {
                Download(downloadTimeout, httpMethod, postData);
            });            
            downloadThread.Start();
        }

        public bool IsCancelled
        {
            get
            {
                // Calling Equals on the constant means a null error gives false rather than
                // throwing.
                return GlobalDataKeys.IO.CANCELED.Equals(error);
            }
        }

        public bool IsFinished
        {
            get
            {
                return !string.IsNullOrEmpty(error) || cacheData != null;
            }
        }

        public long DownloadedAmount
        {
            get
            {
                return this.downloadedAmount;
            }
        }

        public long TotalAmount
        {
            get
            {
                return totalAmount;
            }
        }

        /// <summary>
        /// Joins the download thread, then posts requestComplete(url, cacheData, error) to the main
        /// thread. Callers hold modifyingDownloadsLock, so that lock stays held until the Join
        /// returns.
        /// </summary>
        public void FinalizeDownload()
        {
            if (!sent)
            {
                sent = true;
                ClearFileDownload();
                Loom.QueueOnMainThread(()=> {
                    requestComplete(url, cacheData, error);
                });
            }
        }

        /// <summary>
        /// client is null until Download has created it, and the empty catch absorbs that case too.
        /// Setting error marks the entry as finished and cancelled, and the partial file at dest is
        /// deleted when possible.
        /// </summary>
        public void CancelDownload()
        {
            Log("File Download: Cancelling "+url);
            try {
                //try canceling but could be unsupported mehtod or disposed
                client.CancelAsync();
            } catch { }
            error = GlobalDataKeys.IO.CANCELED;            
            if (File.Exists(dest))
            {
                try {
                    // A transfer that is still writing the file can keep it open, and deleting it
                    // then fails; the remaining downloads are still cancelled.
                    File.Delete(dest);
                } catch (IOException) { }
            }
        }

        /// <summary>
        /// For methods other than POST, a header request first looks up Content-Length so progress
        /// has a total early; that answer may arrive before or after the transfer's own progress
        /// events. The transfer itself is started with DownloadFileAsync, and its outcome comes
        /// through the two handlers attached before it.
        /// </summary>
        void Download(int downloadTimeoutMilliseconds, CoreWebClient.HTTPMethod httpMethod, byte[] postData)
        {
            var uri = new Uri(url);
            if(httpMethod != CoreWebClient.HTTPMethod.POST)
            {
                //Gather total size of file
                Utilities.Network.AsyncGetHeaders(url, (headers) =>
                {
                    string contentLength;
                    if (headers.TryGetValue("Content-Length", out contentLength))
                    {
                        long length;
                        Int64.TryParse(headers["Content-Length"], out length);
                        // The total only grows, and a parse failure gives 0, which is ignored.
                        // The previous total is passed so a size already counted from progress is
                        // not added again.
                        long lastTotal = totalAmount;
                        if (totalAmount < length)
                        {
                            totalAmount = length;
                        }
                        // bytesReceived and lastBytesRecieved are both 0 here, so only the change
                        // in the total is applied.
                        requestUpdated(url, 0, totalAmount, 0, lastTotal);
                    }
                });
            }

            Log("File Download: Downloading: " + url);
            // A download cancelled before its client existed is not started.
            if (IsCancelled) { return; }

            client = new CoreWebClient(downloadTimeoutMilliseconds, httpMethod, postData);
            // Sends the process's default credentials to servers that ask for authentication.
            client.Credentials = CredentialCache.DefaultNetworkCredentials;
            //Attach to completed to check status of requests
            client.DownloadFileCompleted += HandleClientDownloadFileCompleted;
            client.DownloadProgressChanged += HandleClientDownloadProgressChanged;
            client.DownloadFileAsync(uri, dest);
        }

        /// <summary>
        /// Disposes the client, then records the outcome: cancelled, an error message, or a
        /// CacheData built from the saved file and the response headers. It then calls
        /// completedNotifier, which is HandleFinishedDownloads, on the thread that raised this
        /// event.
        /// </summary>
        void HandleClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if(client != null)
            {
                client.Dispose();
            }
            // A cancel that comes as the transfer ends has already deleted the file.
            if (e.Cancelled || IsCancelled)
            {
                Log("File Download: Handle Client Download File Completed: Cancelled: "+url);
                error = GlobalDataKeys.IO.CANCELED;
            }
            else if (e.Error != null)
            {
                Log("File Download: Handle Client Download File Completed: Error: " + e.Error.Message + " url: " + url);
                error = e.Error.Message;                
            }
            else
            {
                Log("File Download: Handle Client Download File Completed: Complete: "+url);
                FileInfo info = new FileInfo(dest);
                
                // Stays the default DateTime when Last-Modified is missing or cannot be parsed.
                DateTime last = new DateTime();
                if (!DateTime.TryParse(client.ResponseHeaders[HttpRequestHeader.LastModified], out last))
                {
                    Utilities.Log.Warning(String.Format("File Download: Handle Client Download File Completed: Could not get the last modified date from the file \"{0}\".", url));
                }

                string etag = client.ResponseHeaders.Get("ETag");
                if (string.IsNullOrEmpty(etag))
                {
                    Utilities.Log.Warning(String.Format("File Download: Handle Client Download File Completed: Could not get the ETag from the file \"{0}\".", url));
                }

                // Passes the ETag, the file length, the file's last access time in UTC, the
                // server's Last-Modified, the local path and no flags.
                cacheData = new CacheData(etag, info.Length, info.LastAccessTimeUtc, last, dest, null);
            }

            if (!string.IsNullOrEmpty(error))
            {
                RaiseSoftError(new IOException("File Download: Handle Client Download File Completed: " + url + " " + error));
            }
            completedNotifier();
        }

        /// <summary>
        /// Keeps the largest counts seen and passes the previous ones along, so a late or repeated
        /// event never lowers the totals.
        /// </summary>
        void HandleClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var lastBytesRecieved = downloadedAmount;
            if (downloadedAmount < e.BytesReceived)
            {
                downloadedAmount = e.BytesReceived;
            }
            var lastBytesTotalAmount = totalAmount;
            if (totalAmount < e.TotalBytesToReceive)
            {
                totalAmount = e.TotalBytesToReceive;
            }
            requestUpdated(url, DownloadedAmount, TotalAmount, lastBytesRecieved, lastBytesTotalAmount);
        }

        /// <summary>
        /// Waits for Download to return on its thread, then drops the reference so a second call
        /// does nothing.
        /// </summary>
        void ClearFileDownload()
        {
            Log("File Download: Cleaning Up Objects: "+url);
            if (downloadThread != null)
            {
                try
                {
                    downloadThread.Join();
                }
                catch(ThreadInterruptedException e)
                {
                    Utilities.Log.Error("Error joining download thread: "+e.Message);
                }
                downloadThread = null;
            }
        }

        void Log(String log)
        {
            Utilities.Log.Debug(log);
        }

        void RaiseSoftError(Exception e)
        {
            ErrorSystem.RaiseSoftError(e);
        }

    }

}
