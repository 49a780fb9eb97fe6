/*
 * Holds the cache metadata for one item: etag, size in a long, local and server access times,
 * local path, and free-form string flags.
 */
using System;
using System.Collections.Generic;

public class CacheData
{
	public string etag;
	public long size;
	public DateTime lastAccess;
	public DateTime serverLastAccess;
	public string localPath;
	public Dictionary<string, string> flags = new Dictionary<string, string>();

	public CacheData()
	{
	}

	public CacheData(string etag, long size, DateTime lastAccess, DateTime serverLastAccess, string localPath, Dictionary<string, string> flags = null)
	{
		this.etag = etag;
		this.size = size;
		this.lastAccess = lastAccess;
		this.serverLastAccess = serverLastAccess;
		this.localPath = localPath;
		// With null flags the field initializer's empty dictionary stays, so flags is never null
		// after this constructor. A given dictionary is stored by reference.
		if(flags != null)
		{
			this.flags = flags;
		}
	}
	
	public override string ToString()
	{
		// Flags are not included in this text.
		return string.Format("[CacheData: etag={0}, size={1}, lastAccess={2}, serverLastAccess={3}, localPath={4}]", etag, size, lastAccess, serverLastAccess, localPath);
	}
}
