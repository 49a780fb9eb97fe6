/*
 * Declares the URL-keyed file cache. Entries are added with their CacheData and looked up for a
 * local path. They can be checked one at a time or in batches through callbacks, and each can
 * carry named string flags.
 */
using System;

/// <summary>
/// Maps remote URLs to cached local files.
/// </summary>
public interface IFileCacheManager
{
	int cacheMaxSize { get; set; }
	void Load();
	void AddFile(string url, CacheData data);
	void RemoveFile(string url);
	string GetLocalPath(string url);
	void ClearCache();
	void CheckCache(string url, Action<bool, string> callback);
	void AreFilesCached(string[] urls, IOManager.CacheCheck callback);
	string GetSafeLocalFileLocation(string url);
	void UpdateCacheLocalPathAndSize(string url, string localPath, long size);
	void SetCacheFlag(string url, string flag, string data);
	string GetCacheFlag(string url, string flag);
}
