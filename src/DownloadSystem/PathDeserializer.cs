using System;
using System.Collections.Generic;

using Utilities;

namespace DownloadSystem
{
    // Static Class that Translates the any Path from the Encoded format to the Raw SSD path

    public static class PathDeserializer {

	    /// <summary>
	    /// Tokens embedded in a path are replaced by the device's real directories. The values are
	    /// looked up on every call, not cached.
	    /// </summary>
	    static readonly Dictionary<string, Func<string>> pathReplacementDictionary = new Dictionary<string, Func<string>>
	    {
	        { "#Sideloaded", () => { return DeviceData.ApplicationCachePath; } },
	        { "#StreamingAssets", () => DeviceData.StreamingAssetsPath }
	    };

        public static string Deserialize(string url) {

            foreach (KeyValuePair<string, Func<string>> pair in pathReplacementDictionary) {
                // Every occurrence of each token is replaced, wherever it sits in the string.
                url = url.Replace(pair.Key, pair.Value());
            }

            return url;
        }    
    }
}
