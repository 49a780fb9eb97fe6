using UnityEngine;

namespace Utilities
{
	/// <summary>
	/// MailAndSMS is a class to create email and sms messages using script
	/// 
	/// This class will trigger iOS to show the "new message" composer with 
	/// prefilled input fields and attachment if so desired.
	/// The class will also callback to tell you if the user canceled sending
	/// the message or if they did send it.
	/// 
	///			DO NOT USE YET FOR HTML MESSAGES
	///			android does not support HTML messages in the same way so be sure to design your messages to be
	///				compatible with this
	/// </summary>
	public class MailAndSMS
	{
		/// <summary>
		/// The result arrives asynchronously through the plugin callback receiver's
		/// mailComposerFinishedWithResult and smsComposerFinishedWithResult events.
		/// </summary>
		private static INativePluginBindings plugins = PluginFactory.UtilityPlugins;

		/// <summary>
		/// True if the device is capable of sending email messages.
		/// </summary>
		public static bool IsEmailAvailable
		{
			get
			{
				return plugins.IsEmailAvailable;
			}
		}
		
		/// <summary>
		/// True if the device is capable of sending SMS messages.
		/// </summary>
		public static bool IsSMSAvailable
		{
			get
			{
				return plugins.IsSMSAvailable;
			}
		}

		/// <summary>
		/// Initiates the process of showing the email composer (with values of toAddress, subject, body, isHTML)
		/// </summary>
		public static void ShowMailComposer(string toAddress, string subject, string body, bool isHTML)
		{
			plugins.ShowMailComposer(toAddress, subject, body, isHTML);
		}

		/// <summary>
		/// Initiates the process of showing the email composer (with values of toAddress, subject, body, isHTML)
		/// with a file passed in as an attachment. Use this for sharing media like photos, movies, etc.
		/// </summary>
		/// <param name="filePathToAttachment">the full path of the file to attach (e.g. Application.temporaryCachePath + "/capturedScreenshot.png")</param>
		public static void ShowMailComposerWithAttachment(string filePathToAttachment, 
		                                                  string attachmentMimeType, 
		                                                  string attachmentFilename, 
		                                                  string toAddress, string subject, string body, bool isHTML)
		{
			plugins.ShowMailComposerWithAttachment(filePathToAttachment, attachmentMimeType, attachmentFilename, toAddress, subject, body, isHTML);
		}

		/// <summary>
		/// Only the body is prefilled; the user chooses the recipient in the composer.
		/// </summary>
		public static void ShowSMSComposer(string body)
		{
			plugins.ShowSMSComposer(body);
		}
	}
}
