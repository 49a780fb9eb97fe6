/*
 * Splits the native plugin's surface into twelve small interfaces that INativePluginBindings
 * combines. One platform binding implements them all, while each Utilities facade depends on only
 * one area: alerts, analytics logging, bundle version, device data, logging, mail and SMS, memory,
 * network, presentations, printing, share panels and unique IDs. Prompts, composers, web pages and
 * share panels return void, so their outcomes come back as callbacks of the kind
 * IPluginCallbackReceiver declares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The native utility plugin of a platform, as PluginFactory.UtilityPlugins hands it to the
/// Utilities facades. Each facade reaches it through one of the interfaces below.
/// </summary>
public interface INativePluginBindings : IAlertViews, IAnalytics, IBundleVersion, IDeviceData, ILogging, IMailAndSMS, IMemory, INetworkUtilities, IPresentations, IPrinting, ISharePanels, IUniqueIDs
{
	/// <summary>
	/// The GameObject that native callbacks are sent to.
	/// </summary>
	GameObject UnityMessageTarget { get; set; }

	/// <summary>
	/// SaveImage returns nothing, so its bool outcome reaches only a caller that passes
	/// completionHandler. The handler is optional and defaults to null.
	/// </summary>
	void SaveImage(string imagePath, Action<bool> completionHandler = null);
}

public interface IAlertViews
{
	void ShowAlertWithTitleAndMessage(string title, string message);
	void ShowAlertWithTitleMessageAndButtons(string title, string message, string buttons);
	void SetPromptColors(uint borderColor, uint gradientStopOne, uint gradientStopTwo);
	void ShowPromptWithOneField(string title, string message, string placeHolder, bool autocomplete);
	void ShowPromptWithTwoFields(string title, string message, string placeHolder1, string placeHolder2, bool autocomplete);
}

public interface IAnalytics
{
	void FlurryLog(string eventName, Dictionary<string, string> paramsData);
}

public interface IBundleVersion
{
	string BundleVersion { get; }
}

public interface IDeviceData
{
	string UserPreferredLanguage { get; }
	string CarrierName { get; }
	string MobileCountryCode { get; }
	int PhysicalMemory { get; }
	string StreamingAssetsPath { get; }
	string ApplicationCachePath { get; }
	bool GetCameraVideoPermission(bool ask);
	void RequestLocationPermission(bool alwaysOn);
}

public interface ILogging
{
	void Log(GlobalDataKeys.LogLevel level, string message, string stackTrace = null);
	void ReportEvent(string eventType, string eventData);
	void ReportCrash();
}

public interface IMailAndSMS
{
	bool IsEmailAvailable { get; }
	bool IsSMSAvailable { get; }
	void ShowMailComposer(string toAddress, string subject, string body, bool isHTML);
	void ShowMailComposerWithAttachment(string filePathToAttachment, string attachmentMimeType, string attachmentFilename, string toAddress, string subject, string body, bool isHTML);
	void ShowSMSComposer(string body);
}

public interface IMemory
{
	int Free { get; }
	int Used { get; }
}

public interface INetworkUtilities
{
	string ActiveNetworkType { get; }
	int RegisterURLHandler(string pattern);
}

public interface IPresentations
{
	/// <summary>
	/// The close of the page comes back through IPluginCallbackReceiver.webViewClosed, whose
	/// argument is an id in string form.
	/// </summary>
	void PresentWebPage(string url, string shareMessage, GlobalDataKeys.ShareType shareTypes, bool showControls, int outsideEventId);
	void PresentYoutube(string videoID, int outsideEventID);
	void PresentVimeo(string videoID, int outsideEventID);
}

public interface IPrinting
{
	void PrintImage(string imagePath);
	bool PrintingIsAvailable();
}

public interface ISharePanels
{
	/// <summary>
	/// outsideEventId pairs with the share event id that IPluginCallbackReceiver.sharePanelClosed
	/// hands back in its JSON array, next to the chosen share method.
	/// </summary>
	void ShowSharePanelForMessage(string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, int outsideEventId);
	void ShowSharePanelForURL(string shareURL, string shareMessage, string subject, string mediaURL, GlobalDataKeys.ShareType shareMethods, int outsideEventId);
	void ShowSharePanelForImage(string imagePath, string mediaURL, string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, int outsideEventId);
}

public interface IUniqueIDs
{
	string VendorID { get; }
	string AdvertiserID { get; }
}
