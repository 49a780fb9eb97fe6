/*
 * Shows native share panels for a message, URL, image or screenshot. Each call first starts a
 * share event in Core, which supplies a sharing event id, and then passes that id to the plugin
 * along with the content. The screenshot path is a coroutine that captures the screen to a PNG
 * file and then shares it as an image.
 */
using UnityEngine;
using Utilities;
using System.IO;
using System.Collections;

namespace Utilities
{
	public class SharePanels
	{
		private static INativePluginBindings plugins = PluginFactory.UtilityPlugins;

		public static void ShowSharePanelForMessage(string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, AExperience experience)
		{
			// The Facebook flag is cleared, e.g. Facebook|Twitter becomes Twitter. A request for
			// Facebook alone leaves None, which logs an error and returns before any tracking
			// starts or any panel is shown.
			shareMethods &= ~GlobalDataKeys.ShareType.Facebook;

			if (shareMethods == GlobalDataKeys.ShareType.None)
			{
				Log.Error("Don't call ShowSharePanelForMessage on Android for only Facebook!");
				return;
			}

            int sharingEventId;
			// Message shares always pass -1 as the card id.
			Core.StartTrackingShareEvent(ShareCardType.app, experience, out sharingEventId, -1);

			plugins.ShowSharePanelForMessage(shareMessage, subject, shareMethods, sharingEventId);
		}

        public static void ShowSharePanelForURL(string shareURL, string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, AExperience experience = null, int cardId = -1, string mediaURL = null)
		{
            int sharingEventId;
            Core.StartTrackingShareEvent(ShareCardType.app, experience, out sharingEventId, cardId);
            plugins.ShowSharePanelForURL(shareURL, shareMessage, subject, mediaURL, shareMethods, sharingEventId);
		}

		public static void ShowSharePanelForImage(string imagePath, string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, AExperience experience = null, int cardId = -1, string mediaURL = null)
		{
            int sharingEventId;
            Core.StartTrackingShareEvent(ShareCardType.app, experience, out sharingEventId, cardId);
            plugins.ShowSharePanelForImage(imagePath, mediaURL, shareMessage, subject, shareMethods, sharingEventId);
		}

		public static IEnumerator ShowSharePanelForScreenshot(string shareMessage, string subject, 
				GlobalDataKeys.ShareType shareMethods, AExperience experience)
		{
			// ReadPixels must run after the frame has finished rendering, so the coroutine waits
			// for the end of the frame first. It has to be started with StartCoroutine to run at
			// all.
			yield return new WaitForEndOfFrame();

			// Create a texture the size of the screen
			var width = Screen.width;
			var height = Screen.height;
			var texture = new Texture2D(width, height, TextureFormat.RGB24, false);

			// Copies the whole screen into the texture's CPU-side pixels, which EncodeToPNG then
			// reads.
			texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			yield return 0;

			// Save the screenshot as a png
			var tempFilePath = Application.temporaryCachePath + "/screenshot.png";
			// The same temporary file name is used every time, so each screenshot overwrites the
			// previous one.
			File.WriteAllBytes(tempFilePath, texture.EncodeToPNG());
			Object.Destroy(texture);
			
			// The default card id of -1 and no media URL apply here.
			ShowSharePanelForImage(tempFilePath, shareMessage, subject, shareMethods, experience);
		}
	}
}
