using System;

/// <summary>
/// Called once per download with its cache entry on success, or with the error.
/// </summary>
public delegate void DownloadCompleted(string url, CacheData data, string error);

/// <summary>
/// Downloads files to local paths and reports the combined progress.
/// </summary>
public interface IFileDownloader
{
	event Action<float> DownloadProgressChanged;
	int checkFinishedRefresh { get; set; }
	int downloadTimeout { get; set; }
	int Count { get; }
	void CreateDownload(string url, string dest, DownloadCompleted callback, CoreWebClient.HTTPMethod httpMethod, byte[] postData);
	void CancelDownload(string url);
	void CancelDownloads();
}
