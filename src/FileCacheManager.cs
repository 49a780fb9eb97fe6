/*
 * Keeps a saved map from download URLs to local file records, decides whether a cached copy is
 * still current, and picks unique file names for new downloads in one download directory. After
 * changes the map is saved to the manifest file through the serialization handler. A marker file
 * is written before changes and deleted after each save, so a later Load can detect a save that
 * never finished and wipe the cache. CheckCache checks entries against the server with a header
 * request, comparing ETag first and then Last-Modified. Most public members lock cacheLock, and
 * saving nests writeLock and then dirtyBitLock inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

public class FileCacheManager : IFileCacheManager
{
    /// <summary>
    /// Asynchronous header lookup whose handler receives the response headers for url; CheckCache
    /// reads the "error", "ETag" and "Last-Modified" keys from them.
    /// </summary>
    public delegate void HeaderRequest(string url, Action<Dictionary<string, string>> handler);

    private readonly string manifestPath;
    private readonly string downloadDirectory;
    private readonly ISerializationHandler serializationHandler;
    /// <summary>
    /// The constructor sets this to Utilities.Network.AsyncGetHeaders, and CheckCache calls it
    /// through this field.
    /// </summary>
    readonly HeaderRequest getHeaders;    

    /// <summary>
    /// URLs that start with this path or with StreamingAssetsPath are treated as local files, and
    /// GetLocalPath and CheckCache answer them without consulting the map.
    /// </summary>
    readonly string ApplicationCachePath = Utilities.DeviceData.ApplicationCachePath;
    readonly string StreamingAssetsPath = Application.streamingAssetsPath;

    /// <summary>
    /// Path of the marker file: manifestPath with "fileCacheDirty" appended, so ".../manifest.json"
    /// becomes ".../manifest.jsonfileCacheDirty". If it exists at Load, a change was started but
    /// the manifest was never rewritten afterwards.
    /// </summary>
    private readonly string DirtyBitPath;

    /// <summary>
    /// Maps each source URL to its record. LoadCache replaces it wholesale and WriteCache saves it.
    /// </summary>
    Dictionary<string, CacheData> cache = new Dictionary<string, CacheData>();    
    /// <summary>
    /// Local paths handed out by GenerateLocalPath whose records are not yet in the map. They count
    /// as taken, so a second pending download gets a different name. AddFile removes a path once
    /// its record arrives.
    /// </summary>
    List<string> currentlyDownloading = new List<string>();
    
    /// <summary>
    /// Size limit in the same units as CacheData.size; the value -1 turns eviction off in AddFile.
    /// </summary>
    int _cacheMaxSize = -1;

    /// <summary>
    /// writeLock keeps manifest writes from overlapping; dirtyBitLock guards bDirty and the marker
    /// file.
    /// </summary>
    object writeLock = new object();
    object cacheLock = new object();
    object dirtyBitLock = new object();

    /// <summary>
    /// Set by SetDirtyBit. IsDirty also checks the marker file, so a marker left by an earlier run
    /// is seen as well.
    /// </summary>
    bool bDirty = false;

    /// <summary>
    /// Does not read the manifest; Load must be called before the map holds any earlier entries.
    /// </summary>
    public FileCacheManager(string downloadDirectory, string manifestPath, ISerializationHandler serializationHandler)
    {
        this.downloadDirectory = downloadDirectory;
        this.manifestPath = manifestPath;
        this.serializationHandler = serializationHandler;
        getHeaders = Utilities.Network.AsyncGetHeaders;
        DirtyBitPath = this.manifestPath + GlobalDataKeys.PlayerPrefKeys.FILE_CACHE_DIRTY_BIT;
    }

    #region IFileCacheManager implementation

    /// <summary>
    /// The default of -1 means no limit. Any other value makes AddFile evict the least recently
    /// accessed records before adding a new one.
    /// </summary>
    public int cacheMaxSize
    {
        get
        {
            return _cacheMaxSize;
        }
        set
        {
            _cacheMaxSize = value;
        }
    }

    /// <summary>
    /// Reads the manifest. If the manifest is missing or the marker shows an unfinished save, it
    /// deletes the manifest and every downloaded file instead.
    /// </summary>
    public void Load()
    {
        LoadCache();
    }

    /// <summary>
    /// A URL that is already in the map is ignored. Otherwise it evicts down to the limit, releases
    /// data.localPath from the pending list (the map entry now reserves that name), adds the record
    /// and saves the manifest.
    /// </summary>
    public void AddFile(string url, CacheData data)
    {
        lock (cacheLock)
        {
            if (!cache.ContainsKey(url))
            {
                Log("File Cache Manager: Adding: " + url);
                SetDirtyBit();
                // This runs before cache.Add, so the new record cannot be chosen for eviction and
                // its size is not part of the total being checked.
                if (cacheMaxSize != -1) { ClearToCacheLimit(url); }

                if (currentlyDownloading.Contains(data.localPath))
                {
                    currentlyDownloading.Remove(data.localPath);
                }

                cache.Add(url, data);
                WriteCache();
            }
            else
            {
                Log("File Cache Manager: Not Adding: " + url + " Already in cache.");
            }
        }
    }

    /// <summary>
    /// The URL must be in the map, because the dictionary indexer throws KeyNotFoundException
    /// otherwise. It deletes the file, drops the entry and saves the manifest.
    /// </summary>
    public void RemoveFile(string url)
    {
        Log("FileCacheManager::RemoveFile -- "+url+" -- LOCK");
        lock (cacheLock)
        {
            RemoveFile(url, cache[url], true);
        }
        Log("FileCacheManager::RemoveFile -- " + url + " -- UNLOCK");
    }

    public string GetLocalPath(string url)
    {
        if (url.StartsWith(ApplicationCachePath) || url.StartsWith(StreamingAssetsPath))
        {
            return url.Contains(GlobalDataKeys.IO.Protocols.FILE) ? url : GlobalDataKeys.IO.Protocols.FILE + url;
        }

        string localPath = null;
        lock (cacheLock)
        {
            if (cache.ContainsKey(url))
            {
                localPath = cache[url].localPath;
            }
            else
            {
                RaiseSoftError(new FileNotFoundException("File Cache Manager: File Not In Cache: " + url));
            }
        }
        return localPath;
    }

    /// <summary>
    /// Removes the manifest, deletes and recreates the download directory, and empties the map. The
    /// marker is set first, so if the process stops partway, the next Load clears the cache again.
    /// </summary>
    public void ClearCache()
    {
        lock (cacheLock)
        {
            SetDirtyBit();
            Log("File Cache Manager: Clearing Cache");
            if (File.Exists(manifestPath)) { File.Delete(manifestPath); }
            if (Directory.Exists(downloadDirectory)) { Directory.Delete(downloadDirectory, true); }
            Directory.CreateDirectory(downloadDirectory);
            if (cache != null) { cache.Clear(); }
            ClearDirtyBit();
        }
    }

    /// <summary>
    /// Calls callback(true, path) when the cached copy can be used, or callback(false, newPath)
    /// with a freshly reserved download path. For cached entries the answer depends on the header
    /// request, so the callback may run later. Except in the local-path case, the callback runs
    /// while cacheLock is held.
    /// </summary>
    public void CheckCache(string url, Action<bool, string> callback)
    {
        if (url.StartsWith(ApplicationCachePath) || url.StartsWith(StreamingAssetsPath))
        {
            callback(true, url.Contains(GlobalDataKeys.IO.Protocols.FILE) ? url : GlobalDataKeys.IO.Protocols.FILE + url);
            return;
        }

        lock (cacheLock)
        {
            if (cache.ContainsKey(url))
            {
                CacheData cacheData = cache[url];

                // A record whose file is gone is dropped from the map without saving the manifest,
                // and a new path is reserved for it.
                if (!File.Exists(cacheData.localPath))
                {
                    cache.Remove(url);
                    Debug.Log("In Cache, Not On Disk");

                    callback(false, GenerateLocalPath(url));
                    return;
                }

                // This callback may run after the cache lock is released and on another thread,
                // so it takes the lock again before it touches the cache.
                getHeaders(url, headers =>
                {
                    lock (cacheLock)
                    {
                        // A missing or empty "error" header means the header request succeeded.
                        if (!headers.ContainsKey("error") || string.IsNullOrEmpty(headers["error"]))
                        {                        
                            // ETag equality is checked first; a match reports the cached file
                            // without looking at Last-Modified.
                            if (headers.ContainsKey("ETag") && cacheData.etag == headers["ETag"])
                            {
                                Log("File Cache Manager: ETags Match" + url);
                                callback(true, cacheData.localPath);
                                return;
                            }

                        
                            if (headers.ContainsKey("Last-Modified") && !string.IsNullOrEmpty(headers["Last-Modified"]))
                            {
                                DateTime serverLastModified;

                                // If parsing fails, serverLastModified is DateTime.MinValue, which
                                // matches only a record that stores that same value.
                                DateTime.TryParse(headers["Last-Modified"], out serverLastModified);
                                if (cacheData.serverLastAccess == serverLastModified)
                                {
                                    Log("File Cache Manager: Last Modified Dates Match " + url);
                                    callback(true, cacheData.localPath);
                                    return;
                                }
                                else
                                {   
                                    Utilities.Log.Warning(String.Format("File Cache Manager: Last Modified Mismatch: url=\"{0}\", header string value=\"{1}\", header dateTime value=\"{2}\", cacheData compared={3}", url, headers["Last-Modified"], serverLastModified.ToString(), cacheData.ToString()));
                                }
                            }

                            // Reached when neither ETag nor Last-Modified matched, or the server
                            // sent neither. The stale file and its entry are removed, the manifest
                            // is saved and a new path is reserved.
                            Log("File Cache Manager: File in Cache, In Cache, Not Up to Date: " + url);

                            RemoveFile(url, cacheData, true);
                            callback(false, GenerateLocalPath(url));
                        }
                        else
                        {
                            // If the header request failed, for example while offline, the existing
                            // copy is still reported as usable, with its cached path.
                            callback(true, cacheData.localPath);
                        }
                    }
                });
            }
            else
            {
                Log("Not In Cache");
                callback(false, GenerateLocalPath(url));
            }
        }
    }

    /// <summary>
    /// Counts true answers in responded and calls callback(true) once every URL has answered true.
    /// Each false answer calls callback(false) straight away. With an empty array no callback is
    /// made.
    /// </summary>
    public void AreFilesCached(string[] urls, IOManager.CacheCheck callback)
    {
        int responded = 0;
        foreach (string url in urls)
        {
            CheckCache(url, (inCache, localPath) =>
            {
                if (!inCache)
                {
                    callback(false);
                }
                else
                {
                    ++responded;
                    if (responded == urls.Length)
                    {
                        callback(true);
                    }
                }
            }
            );
        }
        
    }

    /// <summary>
    /// Reserves a unique path in the download directory for url. It holds cacheLock because
    /// GenerateLocalPath reads the map and adds to the pending list.
    /// </summary>
    public string GetSafeLocalFileLocation(string url)
    {
        string localPath;
        lock (cacheLock)
        {
            localPath = GenerateLocalPath(url);
        }
        return localPath;
    }

    /// <summary>
    /// Points an existing record at localPath and gives it the new size. If the stored path
    /// differs, ignoring case, the old file is deleted first, so "a.png" to "A.PNG" keeps the file.
    /// URLs that are not in the map are only logged.
    /// </summary>
    public void UpdateCacheLocalPathAndSize(string url, string localPath, long size)
    {
        lock (cacheLock)
        {
            SetDirtyBit();

            CacheData oldCacheData = null;
            if (cache.TryGetValue(url, out oldCacheData))
            {
                if (oldCacheData != null)
                {
                    //If the local paths differ, delete the old file
                    if (string.Compare(oldCacheData.localPath, localPath, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        if (File.Exists(oldCacheData.localPath))
                        {
                            File.Delete(oldCacheData.localPath);
                        }
                    }
                }

                //assign cache data back to the dictionary
                oldCacheData.localPath = localPath;
                oldCacheData.size = size;
                cache[url] = oldCacheData;

                //Write the cache back because it will be requested from file immediately and will need to be up to date
                WriteCache();                
            }
            else
            {
                Utilities.Log.Debug(string.Format("UpdateCacheLocalPath called for '{0}', which is not in cache.", url));
            }
        }
    }

    /// <summary>
    /// Sets a flag on cache data
    /// </summary>
    /// <param name="url">URL of the cached data</param>
    /// <param name="flag">Key of the flag.</param>
    /// <param name="data">Value stored under the flag.</param>
    public void SetCacheFlag(string url, string flag, string data)
    {
        lock (cacheLock)
        {
            SetDirtyBit();
            if (cache.ContainsKey(url))
            {
                if (cache[url].flags.ContainsKey(flag))
                {
                    cache[url].flags.Remove(flag);
                }

                cache[url].flags.Add(flag, data);
            }
            WriteCache();
        }
    }

    /// <summary>
    /// Returns a flag on cache data
    /// </summary>
    /// <param name="url">URL of desired data</param>
    /// <param name="flag">Key being searched for in CacheData </param>
    /// <returns>Flag data</returns>
    public string GetCacheFlag(string url, string flag)
    {
        string returnValue = null;
        lock (cacheLock)
        {
            if (cache.ContainsKey(url) && cache[url].flags.ContainsKey(flag))
            {
                returnValue = cache[url].flags[flag];
            }
        }
        return returnValue;
    }

    #endregion

    private string GenerateLocalPath(string url)
    {
        url = new Uri(url).GetLeftPart(UriPartial.Path);
        //Get all currently used locations
        List<string> current = (from cacheData in cache.Values select cacheData.localPath).ToList();

        //Merge in currently downloading files
        current = current.Union(currentlyDownloading).ToList();

        //Get the string to be added to the file name
        string extension = Path.GetExtension(url);

        //Trim filename without extension, ie file.xml -> file
        string filename = Path.GetFileNameWithoutExtension(url);

        //Check for potential collisions
        var localPath = Path.Combine(downloadDirectory, filename + extension);
        int collisionFix = 0;
        // List.Contains compares exact strings, so paths that differ only in case count as
        // different here.
        while (current.Contains(localPath))
        {
            localPath = Path.Combine(downloadDirectory, filename + ++collisionFix + extension);
        }

        currentlyDownloading.Add(localPath);
        return localPath;
    }

    /// <summary>
    /// Evicts the records with the oldest lastAccess until the running total is within
    /// cacheMaxSize. Each file is deleted without saving, and the manifest is saved once at the
    /// end. Example: with a limit of 100 and records of 60 (older) and 50, the total of 110 drops
    /// the 60 record and leaves 50.
    /// </summary>
    void ClearToCacheLimit(string adding)
    {
        SetDirtyBit();
        long cacheSize = GetCacheSize();
        while (cacheSize > cacheMaxSize)
        {
            Log("File Cache Manager: Making room for " + adding);
            KeyValuePair<string, CacheData> oldestKVP = GetOldestFile();            
            if (oldestKVP.Key == adding)
            {
                Log("File Cache Manager: Cache at max size, but only current file present.");
                break;
            }
            CacheData oldest = oldestKVP.Value;
            cacheSize -= oldest.size;
            Log("FileCacheManager::ClearToCacheLimit -- cacheSize="+cacheSize+",  cacheMaxSize="+cacheMaxSize);
            RemoveFile(oldestKVP.Key, oldest, false);
        }
        WriteCache();
    }

    /// <summary>
    /// Loads the map only when the manifest exists and no marker is present. In every other case it
    /// starts from an empty map and an empty download directory.
    /// </summary>
    void LoadCache()
    {
        if (File.Exists(manifestPath) && !IsDirty())
        {
            cache = serializationHandler.Deserialize<Dictionary<string, CacheData>>(File.ReadAllText(manifestPath));
        }
        else
        {
            ClearCache();
        }
    }

    /// <summary>
    /// Every caller holds cacheLock. It sets the marker, writes the map, then removes the marker.
    /// An empty map deletes the manifest instead of writing it, so a later Load finds no manifest
    /// and clears the directory.
    /// </summary>
    void WriteCache()
    {
        Log("FileCacheManager::WriteCache  -- LOCK");
        
        lock (writeLock)
        {
            SetDirtyBit();
            if (cache.Count > 0)
            {
                Log("File Cache Manager: Writing Cache: Serializing");
                var token = serializationHandler.Serialize(cache, false);
                Log("File Cache Manager: Writing Cache: Writing");
                File.WriteAllText(manifestPath, token);
            }
            else if (File.Exists(manifestPath))
            {
                Log("File Cache Manager: Writing Cache: Deleting Manifest");
                File.Delete(manifestPath);
            }
            ClearDirtyBit();
        }
        
        Log("FileCacheManager::WriteCache  -- UNLOCK");
    }

    /// <summary>
    /// Adds up size over all records, skipping null values; an empty map gives 0.
    /// </summary>
    long GetCacheSize()
    {
        long size = 0;
        foreach (KeyValuePair<string, CacheData> current in cache)
        {
            if (current.Value != null)
            {
                size += current.Value.size;
            }
        }
        return size;
    }

    /// <summary>
    /// Deletes the file if it exists and drops the entry. Passing writeCache as false lets
    /// ClearToCacheLimit save once after several removals. Null data removes nothing.
    /// </summary>
    void RemoveFile(string url, CacheData data, bool writeCache)
    {
        Log("FileCacheManager::RemoveFile -- "+url);
        SetDirtyBit();
        if (data == null)
        {
            Log("FileCacheManager::RemoveFile -- data null!");
            return;
        }

        Log("FileCacheManager::RemoveFile -- "+url+" -- TryGetValueSuccess");
        if (File.Exists(data.localPath)) { File.Delete(data.localPath); }
        cache.Remove(url);
        if (writeCache)
        {
            WriteCache();
        }
    }

    /// <summary>
    /// True when this instance has set the flag or the marker file exists, including a marker left
    /// by an earlier run.
    /// </summary>
    bool IsDirty()
    {
        lock (dirtyBitLock)
        {
            return bDirty || File.Exists(DirtyBitPath);
        }
    }

    /// <summary>
    /// File.Create makes the marker file, or empties it if it already exists. The using block
    /// closes it so that ClearDirtyBit can delete it.
    /// </summary>
    void SetDirtyBit()
    {
        lock (dirtyBitLock)
        {
            bDirty = true;
            using (var stream = File.Create(DirtyBitPath))
            {
                stream.Flush();
                stream.Close();
            }
        }
    }

    /// <summary>
    /// Called once the manifest on disk matches the map (WriteCache) or after a full clear
    /// (ClearCache).
    /// </summary>
    void ClearDirtyBit()
    {
        lock (dirtyBitLock)
        {
            if (File.Exists(DirtyBitPath))
            {
                File.Delete(DirtyBitPath);
            }
        }
    }

    #region Utility functions

    /// <summary>
    /// Scans every record for the smallest lastAccess; on a tie the first one found is kept. The
    /// default pair means nothing has been picked yet, and an empty map returns that default with a
    /// null key and value.
    /// </summary>
    KeyValuePair<string, CacheData> GetOldestFile()
    {
        var oldest = new KeyValuePair<string, CacheData>();
        foreach (KeyValuePair<string, CacheData> kvp in cache)
        {
            if (oldest.Equals(new KeyValuePair<string, CacheData>()) || oldest.Value.lastAccess > kvp.Value.lastAccess)
            {
                oldest = kvp;
            }
        }
        return oldest;
    }

    void RaiseSoftError(Exception e)
    {
        ErrorSystem.RaiseSoftError(e);
    }

    void Log(string log)
    {
        Utilities.Log.Debug(log);
    }
    #endregion
}
