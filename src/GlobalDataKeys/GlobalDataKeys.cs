/*
 * Shared string constants and two enums: file and directory names, URL scheme prefixes, server
 * request paths, form field names and format templates, PlayerPrefs keys, sharing channels and log
 * levels. The file cache and downloader read IO.CANCELED, IO.Protocols.FILE and
 * PlayerPrefKeys.FILE_CACHE_DIRTY_BIT.
 */
namespace GlobalDataKeys
{
    public static class IO
    {
        /// <summary>
        /// FileDownload stores this as its error text to mark a cancelled transfer, and IsCancelled
        /// compares against it.
        /// </summary>
        public static readonly string CANCELED = "CANCELED";

        public static class FileNames
        {
            public static readonly string JSON_MANIFEST_FILE_NAME = "manifest.json";
            public static readonly string JSON_APP_CONFIG_FILE_NAME = "appconfig.json";
            public static readonly string IDENTITY_JSON_FILE_NAME = "identity.json";
            public static readonly string JSON_LOCAL_TEXT_FILE_NAME = "localText.json";
            public static readonly string TEMP_SCREENSHOT_FILE_NAME = "temp.png";
        }

        public static class DirectoryNames
        {
            public static readonly string FILE_CACHE_DIRECTORY = "downloads";
        }

        public static class Protocols
        {
            public static readonly string HTTP = "http://";
            public static readonly string HTTPS = "https://";
            /// <summary>
            /// FileCacheManager puts this in front of the local paths it returns, unless the string
            /// already contains it.
            /// </summary>
            public static readonly string FILE = "file://";
            public static readonly string JAR = "jar:";
        }

        public static class ServerRequests
        {
            public static class RequestTypes
            {
                public static readonly string SCREENSHOT = "screenshots";
                public static readonly string SCREENSHOT_UPLOAD = "screenshots.json";
                public static readonly string CONFIGURATION = "configuration";
                public static readonly string TARGET_GET = "target/vws_target";
                public static readonly string TARGET_POST = "target";
                public static readonly string CARD = "card";
                public static readonly string CARD_STREAM = "cards/mobile_app";
            }

            public static class UploadFields
            {
                public static class Screenshots
                {
                    /// <summary>
                    /// Form field names in bracket notation, one for each screenshot attribute.
                    /// </summary>
                    public static readonly string APP_ID = "screenshot[app_id]";
                    public static readonly string CONTENT_ID = "screenshot[content_id]";
                    public static readonly string EXPERIENCE_ID = "screenshot[experience_id]";
                    public static readonly string FILE = "screenshot[file]";
                }
            }

            public static class Templates
            {
                /// <summary>
                /// Composite format strings that join their arguments with slashes:
                /// String.Format(template, "a", "b", "c") gives "a/b/c", and the POST form takes
                /// two arguments.
                /// </summary>
                public static readonly string SERVER_BASE_REQUEST_TEMPLATE = "{0}/{1}/{2}";
                public static readonly string SERVER_BASE_REQUEST_TEMPLATE_POST = "{0}/{1}";
            }
        }
    }

    public static class PlayerPrefKeys
    {
        public static readonly string APP_VERSION_KEY = "appVersion";
        public static readonly string FAVOURITES_KEY = "favourites";
        public static readonly string DEBUG_KEY = "debugmenu";
        public static readonly string ALLOW_GPS_KEY = "allowGPS";
        public static readonly string FIRST_RUN_KEY = "firstRun";
        /// <summary>
        /// FileCacheManager appends this to its manifest path to name its marker file.
        /// </summary>
        public static readonly string FILE_CACHE_DIRTY_BIT = "fileCacheDirty";
    }

    /// <summary>
    /// Share channels offered by the share panels and web views; the native side reads the same bits.
    /// </summary>
    [System.Flags]
    public enum ShareType
    {
        /// <summary>
        /// Aliases share values: None equals NONE and Facebook equals FACEBOOK. Bits combine, so
        /// FACEBOOK | EMAIL is 5, and ALL is 1 | 2 | 4 | 8 = 15.
        /// </summary>
        NONE = 0,
        None = NONE,
        FACEBOOK = 1,
        Facebook = FACEBOOK,
        TWITTER = 2,
        EMAIL = 4,
        PINTEREST = 8,
        ALL = FACEBOOK | TWITTER | EMAIL | PINTEREST
    }

    /// <summary>
    /// Level of a message handed to the native log, lowest first.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Values run from 0 (VERBOSE) up to 3 (ERROR), and Error is an alias of ERROR, so a test
        /// such as level &gt;= WARNING selects the two highest levels.
        /// </summary>
        VERBOSE,
        DEBUG,
        WARNING,
        ERROR,
        Error = ERROR
    }
}
