/*
 * Opens web pages and YouTube or Vimeo videos through the native plugin. Each Present method first
 * records an analytics event through Core, then calls the pause notifier supplied by Init, then
 * asks the plugin to show the content. The URL variants extract a video id with a regex and pass
 * it to the id variants. A sharing event id of -1 is passed to the plugin.
 */
using System;
using UnityEngine;
using Utilities;
using System.Text.RegularExpressions;

namespace Utilities
{
	public static class Presentations
	{
		private static INativePluginBindings plugins = PluginFactory.UtilityPlugins;

		/// <summary>
		/// Defaults to a no-op, so the Present methods can run before Init without throwing.
		/// </summary>
		private static Action notifyApplicationWillPause = () => { };

		internal static void Init(Action notifyApplicationWillPause)
		{ 
			Presentations.notifyApplicationWillPause = notifyApplicationWillPause;
		}
		
		public static void PresentWebPage(string url, string shareMessage, GlobalDataKeys.ShareType shareTypes, bool showExtendedControls = false, string experienceId = "", string targetId = "", string projectId = "", string contentId = "")
		{
			int sharingEventId = -1;
			Core.UrlVisitedEvent(url, experienceId, targetId, projectId, contentId);
			notifyApplicationWillPause();
			plugins.PresentWebPage(url, shareMessage, shareTypes, showExtendedControls, sharingEventId);
		}

		public static void PresentYoutube(string videoID, string experienceID, string targetID, string projectId, string contentId)
		{
            int sharingEventId = -1;
            Core.VideoPlayedEvent(videoID, experienceID, targetID, projectId, contentId, true, 0, AnalyticsKeys.App.Parameters.VIDEO_SERVICE_YOUTUBE);
			notifyApplicationWillPause();
			plugins.PresentYoutube(videoID, sharingEventId);
		}

		public static void PresentYoutubeWithURL(string videoURL, string experienceID, string targetID, string projectId, string contentId)
		{
			string pattern = "(youtu\\.be\\/|youtube\\.com\\/(watch\\?(.*&)?v=|(embed|v)\\/))([^\\?&\"'\\>]+)";
			Regex regex = new Regex (pattern);
			Match match = regex.Match (videoURL);
			if (match.Success) 
			{
				string newVideoID = match.Groups [5].Value;
                notifyApplicationWillPause();
				PresentYoutube(newVideoID, experienceID, targetID, projectId, contentId);
			} 
			else
			{
				// When no id is found, no analytics event is sent and the pause notifier is not
				// called.
				Log.Error ("Failed to find a youtube videoID in '" + videoURL + "'");
			}
		}

        public static void PresentVimeoWithID(string videoID, string experienceID, string targetID, string projectId, string contentId)
        {
            int sharingEventId = -1;
            Core.VideoPlayedEvent(videoID, experienceID, targetID, projectId, contentId, true, 0, AnalyticsKeys.App.Parameters.VIDEO_SERVICE_VIMEO);
            notifyApplicationWillPause();
            plugins.PresentVimeo(videoID, sharingEventId);
        }

        public static void PresentVimeoWithURL(string videoURL, string experienceID, string targetID, string projectId, string contentId)
        {
            string pattern = ".*vimeo.*/([0-9]+)";
            Regex regex = new Regex(pattern);
            Match match = regex.Match(videoURL);
            if (match.Success)
            {
                string newVideoID = match.Groups[1].Value;
                notifyApplicationWillPause();
                PresentVimeoWithID(newVideoID, experienceID, targetID, projectId, contentId);
            }
            else
            {
                Log.Error("Failed to find a youtube videoID in '" + videoURL + "'");
            }
        }
	}
}
