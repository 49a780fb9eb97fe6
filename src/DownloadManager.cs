/*
 * Downloads remote files into a local file cache and reads cached or local files back through
 * Unity's WWW as text, bytes, textures, audio clips or deserialized models. It also decompresses
 * cached asset bundles on a background thread, uploads files as multipart POSTs, and stores
 * serialized objects in PlayerPrefs. Download checks the cache first; on a miss it records a
 * callback for the url and starts a download, and DownloadComplete adds the file to the cache and
 * fires the merged callbacks. GetAssetBundle queues jobs in assetRequests, a list shared with the
 * worker thread under a lock; after decompressing, the worker hands HandleCaching to
 * Loom.QueueOnMainThread, which flags the url so later requests load the decompressed file
 * directly. The Get coroutines go through SetUpWWW, which throws for an http(s) url that has no
 * local path, so such urls must be downloaded before they are read.
 */
using System;
using System.Collections.Specialized;
using UI.Cards;
using Utilities;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Linq;

public class DownloadManager : IConnectivityResponder
{
    /// <summary>
    /// One decompression request: the source url, the path the decompressed bundle is written to,
    /// and the two optional ways of reporting back.
    /// </summary>
    private class AssetBundleJob
    {
        public readonly string WwwUrl;
        public readonly IOManager.AssetReturned<UnityEngine.Object> ReturnAssetCallback;
        public readonly Action<System.Collections.IEnumerator> StartCoroutineAction;
        public readonly string destPath;
        /// <summary>
        /// Stays -1 until the worker measures a freshly decompressed file; when the destination
        /// already existed, HandleCaching passes -1 on to the cache.
        /// </summary>
        public long destSize = -1;

        public AssetBundleJob(string wwwUrl, string destPath, IOManager.AssetReturned<UnityEngine.Object> returnAssetCallback, Action<System.Collections.IEnumerator> startCoroutineAction)
        {
            WwwUrl = wwwUrl;
            ReturnAssetCallback = returnAssetCallback;
            StartCoroutineAction = startCoroutineAction;
            this.destPath = destPath;
        }
    }

    #region private property
    /// <summary>
    /// Longest side, in pixels, that GetTexture lets a texture keep.
    /// </summary>
    private const int MAX_TEXTURE_DIMENSION = 640;
    /// <summary>
    /// Name of the cache flag that marks a url whose bundle is already decompressed; its value is
    /// compared case-insensitively with "True".
    /// </summary>
    private const string DecompressedFlag = "DECOMPRESSED";
    private readonly ISerializationHandler serializationHandler;
    private readonly IFileCacheManager fileCacheManager;
    private readonly IFileDownloader fileDownloader;
    /// <summary>
    /// One multicast callback per url in flight. The entry exists from the moment a download starts
    /// until DownloadComplete removes it, and it is what merges concurrent requests for the same
    /// url into one download.
    /// </summary>
    private Dictionary<string, IOManager.IORequestComplete> downloadCallbacks;
    private float downloadPercent;
    /// <summary>
    /// Job queue shared with the worker thread; every access is inside lock(assetRequests) and the
    /// worker always takes index 0 first.
    /// </summary>
    private readonly List<AssetBundleJob> assetRequests = new List<AssetBundleJob>();
    /// <summary>
    /// Loop condition of AssetBundleThread; only KillDecompressionThread sets it to false.
    /// </summary>
    private bool decompressionThreadAlive = true;
    #endregion
    #region Constructor & DeConstructor
    /// <summary>
    /// Loads the cache before anything can query it, subscribes to progress reports, then starts
    /// this instance's own decompression thread.
    /// </summary>
    public DownloadManager(IFileCacheManager fileCacheManager, IFileDownloader fileDownloader, ISerializationHandler serializationHandler)
    {
        downloadCallbacks = new Dictionary<string, IOManager.IORequestComplete>();

        this.fileCacheManager = fileCacheManager;
        this.fileDownloader = fileDownloader;
        this.serializationHandler = serializationHandler;
        fileCacheManager.Load();

        //download progress changed
        fileDownloader.DownloadProgressChanged += HandleFileDownloadDownloadProgressChanged;

        //Listen for asset requests
        StartDownloadManagerAssetBundles();
    }


    /// <summary>
    /// Removes the quit-event subscription that StartDownloadManagerAssetBundles added.
    /// </summary>
    ~DownloadManager()
    {
        //Turn off the asset request listener
        StopDownloadManagerAssetBundles();
    }

    /// <summary>
    /// Forwards timing and size settings to the downloader and the cache; the units are whatever
    /// those objects use.
    /// </summary>
    public void Configure(int cacheMaxSize, int checkFinishedRefresh, int downloadTimeout)
    {
        fileDownloader.downloadTimeout = downloadTimeout;
        fileDownloader.checkFinishedRefresh = checkFinishedRefresh;

        fileCacheManager.cacheMaxSize = cacheMaxSize;
    }

    /// <summary>
    /// Only NotReachable has an effect, cancelling every in-flight download; all other statuses
    /// leave downloads running.
    /// </summary>
    public void GotConnectionResponse(ConnectivityStatus connectivity)
    {
        switch (connectivity)
        {
            case ConnectivityStatus.NotReachable:
                CancelDownloads();
                break;
            default:
                break;
        }
    }

    #endregion


    #region Manager Use

    /// <summary>
    /// Last total reported by the downloader's progress event; it is not reset between downloads.
    /// </summary>
    public float DownloadPercent
    {
        get { return downloadPercent; }
    }

    /// <summary>
    /// Completion is reported through callback as an error string, where null or empty means
    /// success. A cache hit answers with null and downloads nothing. Removing and then re-adding
    /// the delegate keeps exactly one copy, so the same callback passed twice for one url runs
    /// once, while different callbacks for a pending url all receive the same result.
    /// </summary>
    public void Download(string url, IOManager.IORequestComplete callback, CoreWebClient.HTTPMethod httpMethod = CoreWebClient.HTTPMethod.NONE, byte[] postData = null)
    {
        // A null or empty url is logged and dropped; callback is never invoked for it.
        if (string.IsNullOrEmpty(url))
        {
            Utilities.Log.Error("DownloadManager: Download: url cannot be null.");
            return;
        }

        // Url already in flight: attach to the running download instead of starting another.
        if (downloadCallbacks.ContainsKey(url))
        {
            downloadCallbacks[url] -= callback;
            downloadCallbacks[url] += callback;
        }
        else
        {
            // localPath is where the downloader writes the file on a miss.
            fileCacheManager.CheckCache(url, (inCache, localPath) =>
                                                  {
                                                      if (inCache)
                                                      {
                                                          callback(null);
                                                      }
                                                      else if (!downloadCallbacks.ContainsKey(url))
                                                      {
                                                          // Checked again inside the answer because another
                                                          // request may have registered the same url while
                                                          // this one waited on CheckCache.
                                                          downloadCallbacks.Add(url, callback);
                                                          // Every download started here finishes in
                                                          // DownloadComplete, which owns removing the
                                                          // downloadCallbacks entry.
                                                          fileDownloader.CreateDownload(url, localPath, DownloadComplete, httpMethod, postData);
                                                      }
                                                      else
                                                      {
                                                          // Another request won the race and started the
                                                          // download, so this callback joins its entry.
                                                          downloadCallbacks[url] -= callback;
                                                          downloadCallbacks[url] += callback;
                                                      }
                                                  });
        }
    }

    /// <summary>
    /// Only the downloader is told; the url's entry in downloadCallbacks is left for
    /// DownloadComplete to remove if the downloader reports back.
    /// </summary>
    public void CancelDownload(string url)
    {
        fileDownloader.CancelDownload(url);
    }

    public void CancelDownloads()
    {
        Log("Download Manager: Cancelling All Downloads");
        fileDownloader.CancelDownloads();
    }

    /// <summary>
    /// Downloads are cancelled first so that none is still writing into the cache while it is being
    /// cleared.
    /// </summary>
    public void ClearCache()
    {
        CancelDownloads();
        fileCacheManager.ClearCache();
    }

    /// <summary>
    /// Progress is stored, not forwarded; readers poll DownloadPercent.
    /// </summary>
    private void HandleFileDownloadDownloadProgressChanged(float percentTotal)
    {
        downloadPercent = percentTotal;
    }

    /// <summary>
    /// Success and failure both clear the url's entry and notify its callbacks; only success adds
    /// the data to the cache. Callers receive the downloader's error string unchanged.
    /// </summary>
    private void DownloadComplete(string url, CacheData data, string error)
    {
        IOManager.IORequestComplete methodToCall = null;

        if (string.IsNullOrEmpty(error))
        {
            Log("Download Manager: Processing finished file: " + url);
            fileCacheManager.AddFile(url, data); 
        }
        else
        {
            Log("Download Manager: File Download Failed: " + url);
        }

        // The entry is removed before the callbacks run, so a callback that requests the same url
        // again goes back through CheckCache instead of attaching to the finished download.
        if (downloadCallbacks.ContainsKey(url))
        {
            methodToCall = downloadCallbacks[url];
            downloadCallbacks.Remove(url);

            if (methodToCall != null)
            {
                // The lambda captures the merged delegate, so every callback registered up to the
                // removal receives the same error value.
                Loom.QueueOnMainThread(() => { methodToCall(error); });
            }
        }
    }

    /// <summary>
    /// Pure pass-through to the cache manager.
    /// </summary>
    public void AreFilesCached(string[] urls, IOManager.CacheCheck callback)
    {
        fileCacheManager.AreFilesCached(urls, callback);
    }

    /// <summary>
    /// The blocking HTTP work runs on a new thread; callback receives the server's response text,
    /// or null on any failure, through Loom.QueueOnMainThread.
    /// </summary>
    public void UploadFile(string url, string file, string paramName, string contentType, NameValueCollection nvc, Action<string> callback)
    {
        var uploadThread = new Thread(() =>
                                      {
                                          HttpUploadFile(url, file, paramName, contentType, nvc, callback);
                                      });
        uploadThread.Start();
    }

    /// <summary>
    /// Builds a multipart/form-data body by hand: one part per form field, then the file part, then
    /// the closing boundary, followed by reading the response as a string.
    /// </summary>
    private void HttpUploadFile(string url, string file, string paramName, string contentType, NameValueCollection nvc, Action<string> callback)
    {
        Debug.Log(string.Format("Uploading {0} to {1}", file, url));

        // The boundary must not occur inside the body; appending the current tick count in hex
        // makes a clash with the content unlikely.
        var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
        // Separator written before every part; its leading CRLF ends the previous part's content.
        var boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
        
        var wr = (HttpWebRequest)WebRequest.Create(url);
        wr.ContentType = "multipart/form-data; boundary=" + boundary;
        wr.Method = "POST";
        wr.KeepAlive = true;
        wr.Credentials = CredentialCache.DefaultCredentials;
        
        Stream rs = null;
        try
        {
            // Opening the request stream is where an unreachable host first fails; that case
            // reports a hard error and null, and ends here.
            rs = wr.GetRequestStream();
        }
        catch (WebException e)
        {
            Loom.QueueOnMainThread(() =>
                                    {
                                        ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.UPLOAD_ERROR);
                                        callback(null);
                                    });
            return;
        }

        // A failure while writing the body, such as a file that cannot be opened, ends in the
        // same error callback as a failed response.
        WebResponse wresp = null;
        try
        {
            const string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            // Each nvc entry becomes a plain text field, encoded as UTF-8.
            foreach (string key in nvc.Keys)
            {
                rs.Write(boundarybytes, 0, boundarybytes.Length);
                var formitem = string.Format(formdataTemplate, key, nvc[key]);
                var formitembytes = Encoding.UTF8.GetBytes(formitem);
                rs.Write(formitembytes, 0, formitembytes.Length);
            }
            // Separator that opens the file part after the last field.
            rs.Write(boundarybytes, 0, boundarybytes.Length);

            // The full file path given by the caller is sent as the filename, together with the
            // caller's content type.
            var headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
            var header = string.Format(headerTemplate, paramName, file, contentType);
            var headerbytes = Encoding.UTF8.GetBytes(header);
            rs.Write(headerbytes, 0, headerbytes.Length);

            // The file is copied in 4096-byte chunks, so it is never held in memory whole.
            var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
            var buffer = new byte[4096];
            var bytesRead = 0;
            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                rs.Write(buffer, 0, bytesRead);
            }
            fileStream.Close();

            // The trailing "--" marks the end of the multipart body, and closing rs finishes the
            // request body before GetResponse is called.
            var trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            rs.Write(trailer, 0, trailer.Length);
            rs.Close();

            // GetResponse blocks until the server answers; an HTTP error status raises a
            // WebException, which lands in the catch below.
            wresp = wr.GetResponse();
            var responseStream = wresp.GetResponseStream();
            var reader = new StreamReader(responseStream);
            var responseString =reader.ReadToEnd();
            wresp.Close();
            Debug.Log(string.Format("File uploaded, server response is: {0}", responseString));
            // Only a complete read of the response reaches the success callback.
            Loom.QueueOnMainThread(() => callback(responseString));
        }
        catch(Exception ex)
        {
            // A response that was obtained before a later step failed is closed before the failure
            // is reported.
            if (wresp != null)
            {
                wresp.Close();
                wresp = null;
            }
            
            Loom.QueueOnMainThread(() =>
            {
                ErrorSystem.RaiseHardError(ex, GlobalDataKeys.ErrorKeys.UPLOAD_ERROR);
                callback(null);
            });
        }
        finally
        {
            wr = null;
        }
    }

    /// <summary>
    /// Only http and https urls are mapped through the cache, which yields the downloaded file's
    /// path or an empty value when the file isn't cached. Every other string, such as a local or
    /// StreamingAssets path, is returned unchanged.
    /// </summary>
    public string GetLocalPath(string url)
    {
        if (url.StartsWith(GlobalDataKeys.IO.Protocols.HTTP) ||
            url.StartsWith(GlobalDataKeys.IO.Protocols.HTTPS))
        {
            return fileCacheManager.GetLocalPath(url);
        }
        else
        {
            return url;
        }
    }

    public System.Collections.IEnumerator GetText(string url, IOManager.AssetReturned<string> callback, bool removeFromCache = false)
    {
        using (var www = SetUpWWW(url, removeFromCache))
        {
            yield return www;
            callback(www.text, url, www.error);

            if (removeFromCache)
            {
                fileCacheManager.RemoveFile(url);
            }
        }
    }

    /// <summary>
    /// Same flow as GetText, returning the raw bytes.
    /// </summary>
    public System.Collections.IEnumerator GetBytes(string url, IOManager.AssetReturned<byte[]> callback, bool removeFromCache)
    {
        using (var www = SetUpWWW(url, removeFromCache))
        {
            yield return www;
            callback(www.bytes, url, www.error);
        
            if (removeFromCache)
            {
                fileCacheManager.RemoveFile(url);
            }
        }
    }

    /// <summary>
    /// Same flow as GetText, except that oversized textures are scaled down before callback
    /// receives them.
    /// </summary>
    public System.Collections.IEnumerator GetTexture(string url, IOManager.AssetReturned<Texture2D> callback, bool removeFromCache)
    {
        using (var www = SetUpWWW(url, removeFromCache))
        {
            yield return www;

            Texture2D response = www.texture;
            
            // if the texture is larger than max size then scale it down
            if (response.width > MAX_TEXTURE_DIMENSION || response.height > MAX_TEXTURE_DIMENSION)
            {
                Utilities.Log.Warning(string.Format("DownloadManager::GetTexture resizing large texture ({0}, {1})px from '{2}'... ",
                                          response.width, response.height, url));
                
                // scale the largest dimension to MATCH the max size, the other will be equal or smaller
                if (response.width > response.height)
                {
                    // The float cast keeps the aspect ratio from being truncated by integer
                    // division, which would turn 720/1280 into 0.
                    TextureScale.Bilinear(response, MAX_TEXTURE_DIMENSION, (int)Math.Round(MAX_TEXTURE_DIMENSION * (float)response.height / response.width));
                }
                else
                {
                    // Portrait and square images land here: 1000x2000 becomes round(640 * 1000 /
                    // 2000) = 320 by 640, and 800x800 becomes 640x640.
                    TextureScale.Bilinear(response, (int)Math.Round(MAX_TEXTURE_DIMENSION * (float)response.width / response.height), MAX_TEXTURE_DIMENSION);
                }
                
                // The size is read back from the same response object after scaling.
                Utilities.Log.Warning(string.Format("...to ({0}, {1})px", response.width, response.height));
                
            }
            
            callback(response, url, www.error);
            
            if (removeFromCache)
            {
                fileCacheManager.RemoveFile(url);
            }
        }
    }

    /// <summary>
    /// Same flow as GetText, returning an AudioClip.
    /// </summary>
    public System.Collections.IEnumerator GetAudioClip(string url, IOManager.AssetReturned<AudioClip> callback, bool removeFromCache)
    {
        using (var www = SetUpWWW(url, removeFromCache))
        {
            yield return www;
            callback(www.audioClip, url, www.error);

            if (removeFromCache)
            {
                fileCacheManager.RemoveFile(url);
            }
        }
    }

    /// <summary>
    /// patterns and requests are parallel arrays: requests[i] is the url list for patterns[i], so
    /// requests needs at least as many entries as patterns. Each pattern is a regex tested against
    /// SystemInfo.deviceModel, and every match starts its own chain, so patterns "iPad.*" and ".*"
    /// on an iPad model both run, side by side.
    /// </summary>
    public void EvaluateInitialCacheRequests(string[] patterns, string[][] requests)
    {
        Utilities.Log.Debug("DownloadManager::EvaluateInitialCacheRequests()");
        
        Utilities.Log.Verbose(string.Format("temporaryCachePath = '{0}'", Application.temporaryCachePath));

        int i = 0;
        foreach (var pattern in patterns)
        {
            Utilities.Log.Debug(string.Format("evaluating '{0}'", pattern));
            
            Regex pexp = new Regex(pattern);

            if (pexp.IsMatch(SystemInfo.deviceModel))
            {
                LoadRequests(new Queue<string>(requests[i]));
            }
            ++i;
        }
    }

    /// <summary>
    /// Downloads one url at a time: each completion decompresses the bundle when the download
    /// succeeded, then recurses to take the next url. A failure skips decompression but the chain
    /// continues; an empty queue ends it.
    /// </summary>
    private void LoadRequests(Queue<string> requests)
    {
        string request = requests.Count > 0 ? requests.Dequeue() : null;
        if (request != null)
        {
            ProfileReport.Report(ProfileReport.ProfileType.PreDownload, ProfileReport.ProfileFlag.Begin, request);
            Download(request, (error) =>
                                  {
                                      ProfileReport.Report(ProfileReport.ProfileType.PreDownload, ProfileReport.ProfileFlag.End, request);
                                      if (string.IsNullOrEmpty(error))
                                      {
                                          // With no callback and no coroutine starter, a newly
                                          // decompressed bundle only gets its flag and new path
                                          // recorded in HandleCaching; getNext false puts the job
                                          // at the back of the queue.
                                          GetAssetBundle(request, null, null, false);
                                      }
                                      LoadRequests(requests);
                                  });
        }
    }
    
    /// <summary>
    /// Creates a WWW for the local file. Will throw a FileNotFoundException if local file isn't downloaded yet.
    /// </summary>
    /// <param name="url">Url of asset.</param>
    /// <param name="removeFromCache">remove from cache when pass -- for self temp files</param>
    /// <returns>WWW for the local file</returns>
    public WWW SetUpWWW(string url, bool removeFromCache)
    {
        // The file protocol is prepended only when the path lacks it; the test uses Contains, so a
        // path holding that text anywhere is used as is.
        string local = GetLocalPath(url);
        if (string.IsNullOrEmpty(local))
        {
            throw new FileNotFoundException(string.Format("SetUpWWW expects file to be downloaded (GetLocalPath('{0}' is null)", url));
        }
        if (!local.Contains(GlobalDataKeys.IO.Protocols.FILE))
        {
            local = GlobalDataKeys.IO.Protocols.FILE + local;
        }
        return new WWW(local);
    }

    /// <summary>
    /// Two routes. A url already flagged as decompressed skips the worker: its cached path already
    /// points at the decompressed file, and the bundle is loaded straight away. Otherwise a job
    /// targeting GetSafeLocalFileLocation is queued, at the front when getNext is true so the
    /// worker takes it next, or at the back.
    /// </summary>
    public void GetAssetBundle(string wwwUrl, IOManager.AssetReturned<UnityEngine.Object> callback, System.Action<System.Collections.IEnumerator> startCoroutine, bool getNext)
    {
        string localFlag = fileCacheManager.GetCacheFlag(wwwUrl, DecompressedFlag);
        // Compare returns 0 only on a match; a missing or other flag value falls through to the
        // decompression route.
        if (String.Compare(localFlag, Boolean.TrueString, StringComparison.OrdinalIgnoreCase) == 0)
        {
            // File has already been decompressed, so return the pointer to this file
            var request = new AssetBundleJob(wwwUrl, GetLocalPath(wwwUrl), callback, startCoroutine);
            // GetLocalPath returns the decompressed path here because HandleCaching stored it
            // together with the flag.
            Loom.QueueOnMainThread(() =>
                                            {
                                                startCoroutine(CreateTemporaryBundle(request));
                                            });
        }
        else
        {
            Utilities.Log.Debug(string.Format("GetAssetBundle '{0}'", wwwUrl));
            var request = new AssetBundleJob(wwwUrl, fileCacheManager.GetSafeLocalFileLocation(wwwUrl), callback, startCoroutine);

            // Same lock object the worker takes, so inserting never interleaves with a dequeue.
            lock (assetRequests)
            {
                if (getNext)
                {
                    assetRequests.Insert(0, request);
                }
                else
                {
                    assetRequests.Add(request);
                }
            }
        }
    }

    private void StartDownloadManagerAssetBundles()
    {
        // The kill handler is subscribed before the thread starts, so the quit event can always
        // end the loop.
        ApplicationManager.DoOnApplicationQuit += KillDecompressionThread;

        new Thread(AssetBundleThread)
        {
            // Background, so a process that quits without ApplicationManager's quit event still ends.
            IsBackground = true,
            Priority = System.Threading.ThreadPriority.BelowNormal
        }.Start();
    }



    /// <summary>
    /// Only unsubscribes; the worker loop itself keeps its flag.
    /// </summary>
    private void StopDownloadManagerAssetBundles()
    {
        ApplicationManager.DoOnApplicationQuit -= KillDecompressionThread;
    }

    /// <summary>
    /// The worker notices on its next loop check, so a decompression already in progress runs to
    /// the end.
    /// </summary>
    private void KillDecompressionThread()
    {
        decompressionThreadAlive = false;
    }

    //Code to be run in separate thread
    private void AssetBundleThread()
    {
        while (decompressionThreadAlive)
        {
            AssetBundleJob request = null;
            lock (assetRequests)
            {
                if (assetRequests.Count > 0)
                {
                    request = assetRequests[0];
                    assetRequests.RemoveAt(0);
                }
            }

            if (request == null)
            {
                Thread.Sleep(10);
            }
            else
            {
                // The source is the downloaded, still compressed file; an empty path means it was
                // never downloaded, and that error is reported only if a callback exists.
                var sourcePath = GetLocalPath(request.WwwUrl);
                ProfileReport.Report(ProfileReport.ProfileType.Decompress, ProfileReport.ProfileFlag.Begin, request.WwwUrl);
                if (string.IsNullOrEmpty(sourcePath))
                {
                    if (request.ReturnAssetCallback != null)
                    {
                        Loom.QueueOnMainThread(
                            () => request.ReturnAssetCallback(null, request.WwwUrl,
                                                               "GetAssetBundle expects file to be downloaded (GetLocalPath('" +
                                                               request.WwwUrl + "' is null)"));
                    }
                }
                else
                {
                    string error = null;

                    // Only decompress the file if the decompressed file doesn't exist yet
                    if (!File.Exists(request.destPath))
                    {
                        try
                        {
                            Utilities.Log.Debug("Starting Decompression!   InPath: " + sourcePath + "   --   OutPath: " + request.destPath);

                            // The return code is only logged; success is judged by whether the
                            // destination file exists afterwards.
                            int r = AssetBundleTool.Decompress_7zLZMA_CPP(sourcePath, request.destPath);
                            Utilities.Log.Debug("Decompression result = " + r);

                            FileInfo destInfo = new FileInfo(request.destPath);
                            if (!destInfo.Exists)
                            {
                                error = "Failed to access decompressed file to get the new file size.";
                            }
                            else
                            {
                                request.destSize = destInfo.Length;
                            }
                        }
                        catch (Exception e)
                        {
                            // An empty exception message becomes "Unknown error" so that the
                            // failure is never mistaken for success below.
                            error = string.IsNullOrEmpty(e.Message) ? "Unknown error" : e.Message;
                        }
                    }
                    ProfileReport.Report(ProfileReport.ProfileType.Decompress, ProfileReport.ProfileFlag.End, request.WwwUrl);

                    // Pass back a pointer to the AssetBundle or pass the error message
                    if (!string.IsNullOrEmpty(error))
                    {
                        // Without a callback the error is dropped, for example for the jobs queued
                        // by LoadRequests.
                        if (request.ReturnAssetCallback != null)
                        {
                            Loom.QueueOnMainThread(() => { request.ReturnAssetCallback(null, request.WwwUrl, error); });
                        }
                    }
                    else
                    {
                        // HandleCaching runs on the main thread, after the profiling end mark has
                        // been recorded.
                        Loom.QueueOnMainThread(() =>
                                               {
                                                   HandleCaching(request);
                                               });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the url as decompressed and points its cache entry at the new path and size, so later
    /// GetLocalPath and GetAssetBundle calls use the decompressed file. Then it loads the asset
    /// when a coroutine starter exists; otherwise a callback receives a null asset with a null
    /// error, which means only "decompressed".
    /// </summary>
    private void HandleCaching(AssetBundleJob request)
    {
        fileCacheManager.SetCacheFlag(request.WwwUrl, DecompressedFlag, bool.TrueString);
        fileCacheManager.UpdateCacheLocalPathAndSize(request.WwwUrl, request.destPath, request.destSize);
        if (request.StartCoroutineAction != null)
        {
            request.StartCoroutineAction(CreateTemporaryBundle(request));
        }
        else if (request.ReturnAssetCallback != null)
        {
            request.ReturnAssetCallback(null, request.WwwUrl, null);
        }
    }

    /// <summary>
    /// Loads the bundle from disk, requests "mainAsset" asynchronously, and falls back to
    /// bundle.mainAsset when that yields nothing. Unload(false) frees the bundle but keeps the
    /// loaded asset usable by the callback's owner. When destPath is empty or CreateFromFile
    /// returns null, the coroutine ends without calling back.
    /// </summary>
    System.Collections.IEnumerator CreateTemporaryBundle(AssetBundleJob request)
    {
        if (!string.IsNullOrEmpty(request.destPath))
        {
            AssetBundle bundle = AssetBundle.CreateFromFile(request.destPath);
            if (bundle != null)
            {
                ProfileReport.Report(ProfileReport.ProfileType.ExtractAssetFromBundle, ProfileReport.ProfileFlag.Begin, request.WwwUrl);

                AssetBundleRequest loadRequest = bundle.LoadAsync("mainAsset", typeof(UnityEngine.Object));
                yield return loadRequest;

                UnityEngine.Object asset = loadRequest.asset;
                if (asset == null)
                {
                    asset = bundle.mainAsset;
                }

                ProfileReport.Report(ProfileReport.ProfileType.ExtractAssetFromBundle, ProfileReport.ProfileFlag.End, request.WwwUrl);

                if (request.ReturnAssetCallback != null)
                {
                    request.ReturnAssetCallback(asset, request.WwwUrl, null);
                }
                bundle.Unload(false);
            }
        }
    }

    #endregion

    #region Error Handling

    /// <summary>
    /// Thin wrappers so error and debug output go through the shared systems.
    /// </summary>
    private void RaiseSoftError(Exception e)
    {
        ErrorSystem.RaiseSoftError(e);
    }

    private void Log(string log)
    {
        Utilities.Log.Debug(log);
    }

    #endregion

    #region Card Specific Downloads

    public System.Collections.IEnumerator GetCard(string url, IOManager.AssetReturned<CardBase> callback, bool removeFromCache)
    {
        using (var www = SetUpWWW(url, removeFromCache))
        {
            yield return www;

            var card = ProcessCard(www.text);
            callback(card, url, www.error);

            if (removeFromCache)
            {
                fileCacheManager.RemoveFile(url);
            }
        }
    }

    /// <summary>
    /// maxCards of zero or less means all cards.
    /// </summary>
    public System.Collections.IEnumerator GetCardStream(string url, int maxCards, IOManager.AssetReturned<CardBase[]> callback, bool removeFromCache)
    {
        using (var www = SetUpWWW(url, removeFromCache))
        {
            yield return www;
            
            CardBase[] cards = ProcessCardStream(www.text, maxCards);
            callback(cards, url, www.error);

            if (removeFromCache)
            {
                fileCacheManager.RemoveFile(url);
            }
        }
    }

    #endregion

    #region Target Specific Downloads

    public System.Collections.IEnumerator GetTarget(string url, IOManager.AssetReturned<Target> callback, bool removeFromCache = false)
    {
        using (var www = SetUpWWW(url, removeFromCache))
        {
            yield return www;

            var target = ProcessTarget(www.text);
            callback(target, url, www.error);

            if (removeFromCache)
            {
                fileCacheManager.RemoveFile(url);
            }
        }
    }

    #endregion

    #region Configuration Specific Downloads

    public System.Collections.IEnumerator GetConfiguration(string url, IOManager.AssetReturned<Configuration> callback, bool removeFromCache = false)
    {
        using (var www = SetUpWWW(url, removeFromCache))
        {
            yield return www;

            var config = ProcessConfiguration(www.text);
            callback(config, url, www.error);

            if (removeFromCache)
            {
                fileCacheManager.RemoveFile(url);
            }
        }
    }

    public System.Collections.IEnumerator GetIdentity(IOManager.AssetReturned<Identity> callback)
    {
        // A StreamingAssets path doesn't start with http or https, so GetLocalPath hands it to
        // SetUpWWW unchanged.
        var url = Path.Combine(DeviceData.StreamingAssetsPath, GlobalDataKeys.IO.FileNames.IDENTITY_JSON_FILE_NAME);
        Utilities.Log.Debug("Getting identity.json from '" + url + "'");
        using (var www = SetUpWWW(url, false))
        {
            yield return www;
            Utilities.Log.Verbose("GetIdentity got 'something' :) ");
            Utilities.Log.Verbose(www.text);
            var identity = ProcessIdentity(www.text);
            callback(identity, url, www.error);
        }
    }

    /// <summary>
    /// Shared pattern of the Process methods: any deserialization exception is raised as an
    /// INTERNAL_ERROR hard error and null is returned instead.
    /// </summary>
    private Identity ProcessIdentity(string data)
    {
        Identity identity = null;
        try
        {
            identity = serializationHandler.Deserialize<Identity>(data);
        }
        catch (Exception e)
        {
            ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
        }
        return identity;
    }

    /// <summary>
    /// The pair carries the url as Key and the callback as Value; a null or empty Key selects the
    /// default localization file in StreamingAssets.
    /// </summary>
    public System.Collections.IEnumerator GetLocalization(KeyValuePair<string, IOManager.AssetReturned<LocalizationConfig.Data>> args)
    {
        var url = !string.IsNullOrEmpty(args.Key) ? args.Key : Path.Combine(DeviceData.StreamingAssetsPath, GlobalDataKeys.IO.FileNames.JSON_LOCAL_TEXT_FILE_NAME);
        IOManager.AssetReturned<LocalizationConfig.Data> callback = args.Value;
        using (var www = SetUpWWW(url, false))
        {
            yield return www;
            var localization = ProcessLocalization(www.text);
            callback(localization, url, www.error);
        }
    }

    private LocalizationConfig.Data ProcessLocalization(string data)
    {
        LocalizationConfig.Data localization = null;
        try
        {
            localization = serializationHandler.Deserialize<LocalizationConfig.Data>(data);
        }
        catch (Exception e)
        {
            ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
        }
        return localization;
    }

    public Target ProcessTarget(string data)
    {
        Target target = null;

        try
        {
            target = serializationHandler.Deserialize<Target>(data);
        }
        catch (Exception e)
        {
            ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
        }

        return target;
    }

    public Configuration ProcessConfiguration(string data)
    {
        Configuration configuration = null;

        try
        {
            // Null data is skipped without raising an error, so a missing file gives a null
            // configuration silently.
            if (data != null)
            {
                configuration = serializationHandler.Deserialize<Configuration>(data);
            }
        }
        catch (Exception e)
        {
            configuration = null;
            ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
        }

        return configuration;
    }

    public CardBase ProcessCard(string data)
    {
        CardBase card = null;

        try
        {

            // A null binding would make GetCard throw, which the catch below also turns into a
            // hard error.
            var cardBinding = serializationHandler.Deserialize<CardDataBinding>(data);
            card = cardBinding.GetCard(null);
        }
        catch (Exception e)
        {
            ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
        }

        return card;
    }

    public CardBase[] ProcessCardStream(string data, int maxCards)
    {
        CardBase[] cards = null;

        try
        {
            var cardBindings = serializationHandler.Deserialize<CardDataBinding[]>(data);
            // Select is lazy, so with Take only the needed bindings are converted: 10 bindings
            // with maxCards 3 call GetCard three times, while maxCards 0 converts all 10.
            cards = maxCards <= 0 ? 
                cardBindings.Select(card => card.GetCard(null)).ToArray() : 
                cardBindings.Select(card => card.GetCard(null)).Take(maxCards).ToArray();
        }
        catch (Exception e)
        {
            ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
        }

        return cards;
    }

    public string ProcessAnalyticProperties(object data)
    {
        string json = null;
        try
        {
            // Returns the JSON text, or null after a hard error if serialization fails.
            json = serializationHandler.Serialize(data, true);

        }
        catch (Exception e)
        {
            ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
        }
        return json;
    }

    #endregion

    #region Video Specific Downloads

    /// <summary>
    /// The deserializer in ProcessScreenshotResponse fills these public fields from the server's
    /// reply.
    /// </summary>
    public class ScreenshotResponse
    {
        public string id;
        public string shareUrl;
        public string imageUrl;
    }


    public ScreenshotResponse ProcessScreenshotResponse(string response)
    {
        ScreenshotResponse screenshotResponse = null;

        try
        {
            screenshotResponse = serializationHandler.Deserialize<ScreenshotResponse>(response);
        }
        catch (Exception e)
        {
            ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
        }

        return screenshotResponse;
    }

    #endregion

    #region Save to Key
    /// <summary>
    /// Serializes the data and stores it in PlayerPrefs under the given key.
    /// </summary>
    public void WriteToKey(string key, object data)
    {
        // An empty key or null data raises a soft error and writes nothing; a serialization
        // failure raises a hard error and leaves the stored value untouched because json stays
        // empty.
        if (!string.IsNullOrEmpty(key))
        {
            if (data != null)
            {
                string json = string.Empty;
                try
                {
                    json = serializationHandler.Serialize(data, false);
                }
                catch (Exception e)
                {
                    ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
                }

                if (!string.IsNullOrEmpty(json))
                {
                    PlayerPrefs.SetString(key, json);
                }
            }
            else
            {
                ErrorSystem.RaiseSoftError(new Exception("Download Manager: Write to Key: Data Null: " + key));
            }
        }
        else
        {
            ErrorSystem.RaiseSoftError(new Exception("Download Manager: Write to Key: Key Null or Empty: " + (data != null ? data.GetType().FullName : "null")));
        }
    }

    /// <summary>
    /// A key never written yields PlayerPrefs' empty-string default, which is still handed to the
    /// deserializer. An empty key or a failed deserialization returns default(T), meaning null for
    /// reference types.
    /// </summary>
    public T ReadFromKey<T>(string key)
    {
        if (!string.IsNullOrEmpty(key))
        {
            string data = PlayerPrefs.GetString(key);
            try
            {
                return serializationHandler.Deserialize<T>(data);
            }
            catch (Exception e)
            {
                ErrorSystem.RaiseHardError(e, GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
            }
        }
        else
        {
            ErrorSystem.RaiseSoftError(new Exception("Download Manager: Read from Key: Key Null or Empty: " + typeof(T).FullName));
        }

        return default(T);
    }

    #endregion

    #region Models

    #endregion
}
