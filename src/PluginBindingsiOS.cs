/*
 * Exposes the iOS native plugin, linked into the app through DllImport("__Internal"), as managed
 * members for the interfaces this class implements. Most members are one-line pass-throughs that
 * cast ShareType or LogLevel values to int, or reorder arguments, before calling the matching
 * native function. The web view and alert creation calls are static and address native objects by
 * uint IDs that nothing on the managed side records. Managed state is the Unity message target and
 * the temporary cache path, both also pushed to native code when set, plus a static table of
 * image-save callbacks keyed by native request ID. Image saving completes later: SaveImage
 * registers a callback and subscribes SaveImageComplete to Utilities.Core's
 * saveImageCompleteEvent, which delivers a JSON result.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using PrimativeTypes.SerializableDictionary;

#region - PluginBindingsiOS -

/// <summary>
/// One instance serves every platform service interface listed here; apart from the message target
/// and cache path getters, each member calls native code on every use and caches nothing.
/// </summary>
public class PluginBindingsiOS : NativePluginBindingsBase, IAlertViews, IAnalytics, IBundleVersion, IDeviceData, ILogging, IMailAndSMS, IMemory, INativePluginBindings, INetworkUtilities, IPresentations, IPrinting, ISharePanels, IUniqueIDs
{
	//----DLLImports(client code)----
	[DllImport("__Internal")]
	private static extern uint _galdarixCreateAlertView(string title, string message);
	[DllImport("__Internal")]
	private static extern void _galdarixShowAlertWithTitleMessageAndButtons(string title, string message, string buttons);
	[DllImport("__Internal")]
	private static extern void _galdarixSetPromptColors(uint borderColor, uint gradientStopOne, uint gradientStopTwo);
	[DllImport("__Internal")]
	private static extern void _galdarixShowPromptWithOneField(string title, string message, string placeHolder, bool autocomplete);
	[DllImport("__Internal")]
	private static extern void _galdarixShowPromptWithTwoFields(string title, string message, string placeHolder1, string placeHolder2, bool autocomplete);
	[DllImport("__Internal")]
	private static extern void _galdarixPresentWebPage(string url, string shareMessage, int shareTypes, int viewId, bool showExtendedControls);
	[DllImport("__Internal")]
	private static extern void _galdarixPresentYoutube(string videoID, int outsideEventID);
	[DllImport("__Internal")]
	private static extern void _galdarixPresentVimeo(string videoID, int outsideEventID);
	[DllImport("__Internal")]
	private static extern uint _galdarixCreateWebView();
	[DllImport("__Internal")]
	private static extern void _galdarixDestroyWebView(uint webViewID);
	[DllImport("__Internal")]
	private static extern void _galdarixSetWebViewPosition(uint webViewID, float x, float y, bool animated, float animationDuration);
	[DllImport("__Internal")]
	private static extern void _galdarixSetWebViewPositionPixels(uint webViewID, int x, int y, bool animated, float animationDuration);
	[DllImport("__Internal")]
	private static extern void _galdarixSetWebViewSize(uint webViewID, float width, float height, bool animated, float animationDuration);
	[DllImport("__Internal")]
	private static extern void _galdarixSetWebViewSizePixels(uint webViewID, int width, int height, bool animated, float animationDuration);
	[DllImport("__Internal")]
	private static extern void _galdarixSetWebViewURL(uint webViewID, string URL);
	[DllImport("__Internal")]
	private static extern void _galdarixSetWebViewAllowScrolling(uint webViewID, bool allow);
	[DllImport("__Internal")]
	private static extern void _galdarixSetWebViewAllowZooming(uint webViewID, bool allow);
	[DllImport("__Internal")]
	private static extern void _galdarixShowWebView(uint webViewID);
	[DllImport("__Internal")]
	private static extern void _galdarixHideWebView(uint webViewID);
	[DllImport("__Internal")]
	private static extern System.Boolean _galdarixWebViewCanGoBack(uint webViewID);
	[DllImport("__Internal")]
	private static extern System.Boolean _galdarixWebViewCanGoForward(uint webViewID);
	[DllImport("__Internal")]
	private static extern string _galdarixWebViewCapture(uint webViewID, string pathName);

	[DllImport("__Internal")]
	private static extern int _galdarixRegisterURLHandler(string pattern);
	[DllImport("__Internal")]
	private static extern int _galdarixGetHeaders(string url);

	[DllImport("__Internal")]
	private static extern string _galdarixNetworkStatus();

	[DllImport("__Internal")]
	private static extern bool _galdarixIsEmailAvailable();
	[DllImport("__Internal")]
	private static extern bool _galdarixIsSMSAvailable();
	[DllImport("__Internal")]
	private static extern void _galdarixShowMailComposer(string toAddress, string subject, string body, bool isHTML);
	[DllImport("__Internal")]
	private static extern void _galdarixShowMailComposerWithAttachment(string filePathToAttachment, string attachementMimeType, string attachmentFilename, string toAddress, string subject, string body, bool isHTML);
	[DllImport("__Internal")]
	private static extern void _galdarixShowSMSComposer(string body);

	[DllImport("__Internal")]
	private static extern void _galdarixShowSharePanelForMessage(string shareMessage, string subject, int shareMethods, int viewId);
	[DllImport("__Internal")]
	private static extern void _galdarixShowSharePanelForURL(string shareURL, string shareMessage, string subject, string mediaURL, string imageURL, int shareMethods, int viewId);
	[DllImport("__Internal")]
	private static extern void _galdarixShowSharePanelForImage(string imagePath, string shareMessage, string subject, string mediaURL, int shareMethods, int viewId);
	[DllImport("__Internal")]
	private static extern void _galdarixShowSharePanelForURLAndImage(string shareURL, string imagePath, string shareMessage, string subject, int shareMethods, int viewId);

	[DllImport("__Internal")]
	private static extern string _galdarixGetVendorID();
	[DllImport("__Internal")]
	private static extern string _galdarixGetAppleAdvertiserID();
	[DllImport("__Internal")]
	private static extern string _galdarixGetAppleAdvertiserOrVendorID();

	[DllImport("__Internal")]
	private static extern bool _galdarixHasVideoPermission(bool askForPermissionIfNotDetermined);
	[DllImport("__Internal")]
	private static extern void _galdarixRequestLocationPermission(bool alwaysOn);
	[DllImport("__Internal")]
	private static extern string _galdarixGetStreamingAssetsPath();
	[DllImport("__Internal")]
	private static extern string _galdarixGetAppCachePath();
	[DllImport("__Internal")]
	private static extern string _galdarixUserPreferredLanguage();
	[DllImport("__Internal")]
	private static extern string _galdarixCarrierName();
	[DllImport("__Internal")]
	private static extern string _galdarixMobileCountryCode();
	[DllImport("__Internal")]
	private static extern string _galdarixMobileNetworkCode();

	[DllImport("__Internal")]
	private static extern string _galdarixGetBundleVersion();

	[DllImport("__Internal")]
	private static extern void _galdarixSetUnityMessageTarget(string objectName);
	[DllImport("__Internal")]
	private static extern void _galdarixSetTemporaryCachePath(string temporaryCachePath);
	[DllImport("__Internal")]
	private static extern void _galdarixShutdown();

	[DllImport("__Internal")]
	private static extern int _galdarixMemoryUsed();
	[DllImport("__Internal")]
	private static extern int _galdarixMemoryFree();
	[DllImport("__Internal")]
	private static extern int _galdarixMemoryPhysical();

	[DllImport("__Internal")]
	private static extern void _galdarixPrintImage(string imagePath);

	/// <summary>
	/// Returns a request ID; SaveImage treats 0 as failure and any other value as the key that the
	/// later completion result will carry.
	/// </summary>
	[DllImport("__Internal")]
	private static extern uint _galdarixSaveImageToCameraRoll(string imagePath);

	[DllImport("__Internal")]
	private static extern void _galdarixFlurryLog(string eventName, string paramsData);
	[DllImport("__Internal")]
	private static extern void _galdarixLog(int level, string message, string stackTrace);
	[DllImport("__Internal")]
	private static extern void _galdarixReportEvent(string eventType, string eventData);
	[DllImport("__Internal")]
	private static extern void _galdarixReportCrash();

	private string streamingAssetsPath;
	private string temporaryCachePath;
	private GameObject unityMessageTarget;

	#region - INativePluginBindings -
	/// <summary>
	/// Static, so every instance shares it; in this class only SaveImageComplete uses it, to parse
	/// the native save result.
	/// </summary>
	private static JSONSerializer jsonSerializer = new JSONSerializer();

	public static uint CreateAlertView(string title, string message)
	{
		return _galdarixCreateAlertView (title, message);
	}

	/// <summary>
	/// Reuses the button-taking native entry point with "[]" as the buttons string rather than
	/// calling a separate native function.
	/// </summary>
	public void ShowAlertWithTitleAndMessage(string title, string message) {
		_galdarixShowAlertWithTitleMessageAndButtons(title, message, "[]");
	}

	public void ShowAlertWithTitleMessageAndButtons(string title, string message, string buttons) {
		_galdarixShowAlertWithTitleMessageAndButtons (title, message, buttons);
	}

	public void SetPromptColors(uint borderColor, uint gradientStopOne, uint gradientStopTwo) {
		_galdarixSetPromptColors( borderColor, gradientStopOne, gradientStopTwo );
	}

	public void ShowPromptWithOneField(string title, string message, string placeHolder, bool autocomplete) {
		_galdarixShowPromptWithOneField( title, message, placeHolder, autocomplete );
	}
	public void ShowPromptWithTwoFields(string title, string message, string placeHolder1, string placeHolder2, bool autocomplete) {
		_galdarixShowPromptWithTwoFields( title, message, placeHolder1, placeHolder2, autocomplete );
	}

	/// <summary>
	/// The ShareType value is cast to int, and the native signature takes viewId before
	/// showControls, so the last two arguments are swapped relative to this method's parameters.
	/// </summary>
	public void PresentWebPage(string url, string shareMessage, GlobalDataKeys.ShareType shareTypes, bool showControls, int viewId){
		_galdarixPresentWebPage(url, shareMessage, (int)shareTypes, viewId, showControls);
	}
	public void PresentYoutube(string videoID, int outsideEventID){
		_galdarixPresentYoutube(videoID, outsideEventID);
	}
	public void PresentVimeo(string videoID, int outsideEventID){
		_galdarixPresentVimeo(videoID, outsideEventID);
	}

	/// <summary>
	/// Returns the uint handle that every other static web view method takes as webViewID; the
	/// caller holds the only managed record of it and passes it to DestroyWebView to end it.
	/// </summary>
	public static uint CreateWebView() {
		return _galdarixCreateWebView();
	}
	public static void DestroyWebView(uint webViewID) {
		_galdarixDestroyWebView(webViewID);
	}
	/// <summary>
	/// SetWebViewPosition and SetWebViewSize take float values while their Pixels variants take
	/// ints; all four forward the animated flag and duration unchanged.
	/// </summary>
	public static void SetWebViewPosition(uint webViewID, float x, float y, bool animated, float animationDuration) {
		_galdarixSetWebViewPosition(webViewID, x, y, animated, animationDuration);
	}
	public static void SetWebViewPositionPixels(uint webViewID, int x, int y, bool animated, float animationDuration) {
		_galdarixSetWebViewPositionPixels(webViewID, x, y, animated, animationDuration);
	}
	public static void SetWebViewSize(uint webViewID, float width, float height, bool animated, float animationDuration) {
		_galdarixSetWebViewSize(webViewID, width, height, animated, animationDuration);
	}
	public static void SetWebViewSizePixels(uint webViewID, int width, int height, bool animated, float animationDuration) {
		_galdarixSetWebViewSizePixels(webViewID, width, height, animated, animationDuration);
	}
	public static void SetWebViewURL(uint webViewID, string URL) {
		_galdarixSetWebViewURL(webViewID, URL);
	}
	public static void SetWebViewAllowScrolling(uint webViewID, bool allow) {
		_galdarixSetWebViewAllowScrolling(webViewID, allow);
	}
	public static void SetWebViewAllowZooming(uint webViewID, bool allow) {
		_galdarixSetWebViewAllowZooming(webViewID, allow);
	}
	public static void ShowWebView(uint webViewID) {
		_galdarixShowWebView(webViewID);
	}
	public static void HideWebView(uint webViewID) {
		_galdarixHideWebView(webViewID);
	}
	/// <summary>
	/// Queries the native view on each call, so the answer is never a stale managed copy.
	/// </summary>
	public static bool WebViewCanGoBack(uint webViewID) {
		return _galdarixWebViewCanGoBack(webViewID);
	}
	public static bool WebViewCanGoForward(uint webViewID) {
		return _galdarixWebViewCanGoForward(webViewID);
	}
	public static string WebViewCapture(uint webViewID, string pathName) {
		return _galdarixWebViewCapture( webViewID, pathName );
	}

	public int RegisterURLHandler(string pattern) {
		return _galdarixRegisterURLHandler( pattern );
	}

	public int GetHeaders(string url) {
		return _galdarixGetHeaders(url);
	}

	/// <summary>
	/// Calls native code on every read, as do the device, carrier and ID properties below; read
	/// once and keep the value if repeated reads matter.
	/// </summary>
	public string ActiveNetworkType {
		get { return _galdarixNetworkStatus(); }
	}

	public bool IsEmailAvailable {
		get { return _galdarixIsEmailAvailable(); }
	}
	public bool IsSMSAvailable {
		get {
			return _galdarixIsSMSAvailable();
		}
	}
	public void ShowMailComposer(string toAddress, string subject, string body, bool isHTML){
		_galdarixShowMailComposer(toAddress, subject, body, isHTML);
	}
	/// <summary>
	/// A coroutine: nothing happens until the caller runs it with StartCoroutine, and it waits for
	/// Utilities.Core.TakeScreenShot, started on the given MonoBehaviour, to finish before opening
	/// the composer.
	/// </summary>
	public IEnumerator ShowMailComposerWithScreenshot(MonoBehaviour mono, string toAddress, string subject, string body, bool isHTML){
		// A GUID-based file name keeps screenshots from separate calls from overwriting each
		// other.
		string tempName = string.Format("{0}.png", Guid.NewGuid());
		yield return mono.StartCoroutine(Utilities.Core.TakeScreenShot(tempName));
		// The path joins Application.persistentDataPath with the same name, so it points at the
		// screenshot only if TakeScreenShot writes there; the recipient sees the fixed name
		// "screenshot.png" instead of the GUID name.
		string path = Application.persistentDataPath + "/" + tempName;
		ShowMailComposerWithAttachment (path, "image/png", "screenshot.png", toAddress, subject, body, isHTML);
	}
	public void ShowMailComposerWithAttachment(string filePathToAttachment, string attachmentMimeType, string attachmentFilename, string toAddress, string subject, string body, bool isHTML){
		_galdarixShowMailComposerWithAttachment(filePathToAttachment, attachmentMimeType, attachmentFilename, toAddress, subject, body, isHTML);
	}
	public void ShowSMSComposer(string body){
		_galdarixShowSMSComposer(body);
	}

	public void ShowSharePanelForMessage(string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, int viewId){
		_galdarixShowSharePanelForMessage(shareMessage, subject, (int)shareMethods, viewId);
	}

	/// <summary>
	/// The native imageURL argument is not a parameter here; it is derived from mediaURL through
	/// IOManager.GetLocalPath with false as its second argument.
	/// </summary>
	public void ShowSharePanelForURL(string shareURL, string shareMessage, string subject, string mediaURL, GlobalDataKeys.ShareType shareMethods, int viewId){
		_galdarixShowSharePanelForURL(shareURL, shareMessage, subject, mediaURL, IOManager.GetLocalPath(mediaURL, false), (int)shareMethods, viewId);
	}
	/// <summary>
	/// Parameters arrive as imagePath, mediaURL, shareMessage, subject, while the native call takes
	/// mediaURL after subject; callers follow this method's order, not the native one.
	/// </summary>
	public void ShowSharePanelForImage(string imagePath, string mediaURL, string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, int viewId){
		_galdarixShowSharePanelForImage(imagePath, shareMessage, subject, mediaURL, (int)shareMethods, viewId);
	}
	public void ShowSharePanelForURLAndImage(string shareURL, string imagePath, string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, int viewId){
		_galdarixShowSharePanelForURLAndImage(shareURL, imagePath, shareMessage, subject, (int)shareMethods, viewId);
	}

	public string VendorID {
		get { return _galdarixGetVendorID(); }
	}

	public string AdvertiserID {
		get { return _galdarixGetAppleAdvertiserID(); }
	}

	public string AppleAdvertiserOrVendorID {
		get { return _galdarixGetAppleAdvertiserOrVendorID(); }
	}

	/// <summary>
	/// ask is forwarded as the native askForPermissionIfNotDetermined flag, so false only checks
	/// and true may also prompt.
	/// </summary>
	public override bool GetCameraVideoPermission(bool ask)
	{
		return _galdarixHasVideoPermission(ask);
	}

	public override void RequestLocationPermission(bool alwaysOn)
	{
		_galdarixRequestLocationPermission(alwaysOn);
	}

	/// <summary>
	/// Overrides the base property with a path read from native code on each access.
	/// </summary>
	public override string StreamingAssetsPath
	{
		get
		{
			return _galdarixGetStreamingAssetsPath();
		}
	}
	public override string ApplicationCachePath
	{
		get
		{

			return _galdarixGetAppCachePath();
		}
	}
	public string UserPreferredLanguage {
		get { return _galdarixUserPreferredLanguage(); }
	}

	public string CarrierName {
		get { return _galdarixCarrierName(); }
	}
	public string MobileCountryCode {
		get { return _galdarixMobileCountryCode(); }
	}
	public string MobileNetworkCode {
		get { return _galdarixMobileNetworkCode(); }
	}

	public string BundleVersion {
		get { return _galdarixGetBundleVersion(); }
	}

	#region - INativePluginBindings) -
	public override GameObject UnityMessageTarget {
		get {
			return unityMessageTarget;
		}
		// value must be non-null, since its name is read for logging and sent to native code; only
		// the name crosses to native code, while the GameObject reference stays in the managed
		// field.
		set {
			unityMessageTarget = value;
			Utilities.Log.Debug( "SETTING TARGET NAME: " + value.name );
			_galdarixSetUnityMessageTarget(value.name);
		}
	}

	public string TemporaryCachePath {
		get {
			return temporaryCachePath;
		}
		// The field is stored first and then pushed to native code; the getter returns only the
		// last value set here, and null before any set.
		set {
			temporaryCachePath = value;
			_galdarixSetTemporaryCachePath( temporaryCachePath );
		}
	}

	public override void Shutdown() {
		_galdarixShutdown();
	}
	#endregion

	#region - IMemory -
	/// <summary>
	/// Used, Free and PhysicalMemory each return the native int on every read, in whatever units
	/// the native functions use.
	/// </summary>
	public int Used {
		get { return _galdarixMemoryUsed(); }
	}
	public int Free
	{
		get { return _galdarixMemoryFree(); }
	}
	public int PhysicalMemory
	{
		get { return _galdarixMemoryPhysical(); }
	}
	#endregion

	#region - IPrinting -
	public void PrintImage(string imagePath)
	{
		_galdarixPrintImage( imagePath );
	}
	/// <summary>
	/// Returns true without asking native code.
	/// </summary>
	public bool PrintingIsAvailable()
	{
		return true;
	}
	#endregion

	#region - ImageSaving -
	/// <summary>
	/// Static, so pending callbacks are shared by all instances; SaveImage adds an entry only when
	/// a handler is given, and SaveImageComplete removes it once the matching result arrives.
	/// </summary>
	private static Dictionary<uint, System.Action<bool> > saveImageCallbacks = new Dictionary<uint, System.Action<bool> >();
	/// <summary>
	/// Adding a handler for an ID that is still pending makes Dictionary.Add throw
	/// ArgumentException, so the native IDs of outstanding saves must differ.
	/// </summary>
	public void SaveImage(string imagePath, System.Action<bool> completionHandler = null)
	{
		uint elementID = _galdarixSaveImageToCameraRoll( imagePath );
		if(elementID > 0){
			if(completionHandler != null ){
				saveImageCallbacks.Add( elementID, completionHandler );
			}
			// Removing before adding keeps this instance subscribed once however many saves start;
			// without it each call would add another handler and each result would be handled
			// repeatedly. Subscription happens even without a completionHandler, so error alerts
			// still appear.
			Utilities.Core.Instance.saveImageCompleteEvent -= SaveImageComplete;
			Utilities.Core.Instance.saveImageCompleteEvent += SaveImageComplete;
		}else{
			// An element ID of 0 means the save did not start; no callback is stored and
			// completionHandler is not called.
			Utilities.Log.Error( string.Format("Failed to save image from path '{0}'", imagePath) );
		}
	}
	/// <summary>
	/// Parses the native JSON result into string pairs and handles two independent parts: an
	/// "error" key shows an alert, and "id" plus "success" dispatch the stored callback, so one
	/// result can do both.
	/// </summary>
	private void SaveImageComplete(string result)
	{
		Utilities.Log.Verbose( string.Format("saveImageComplete: '{0}'", result) );
		Dictionary<string, string> results = jsonSerializer.Deserialize<Dictionary<string, string>>(result);
		string errorString = null;
		string idString = null;
		string successString = null;
		uint id = 0;
		if(results.TryGetValue( "error", out errorString )){
			Utilities.Log.Warning( string.Format("SaveImageComplete with error '{0}'", errorString) );
			// Only the exact text "Data unavailable" chooses the settings guidance; any other
			// error text gets the generic message.
			if(errorString == "Data unavailable"){
				PluginFactory.CreateAlertView("Photo Error", "Please go to iOS Settings > Privacy > Photos to allow this app to save images to the Camera Roll", () => {
					//No-op AlertView delegate
				});
			}else{
				PluginFactory.CreateAlertView("Photo Error", "There was an error saving the image.", () => {
					//No-op AlertView delegate
				});
			}
		}
		bool success;
		// All four checks must pass, or the result is dropped and any stored callback stays
		// pending. Example: {"id":"7","success":"true"} calls the callback for 7 with true;
		// bool.TryParse accepts "true" or "True" but not "1".
		if (results.TryGetValue ("id", out idString) && results.TryGetValue ("success", out successString) && uint.TryParse (idString, out id) && bool.TryParse (successString, out success)) {
			System.Action<bool> callback;

			if (saveImageCallbacks.TryGetValue (id, out callback)) {
				Utilities.Log.Verbose( string.Format ("saveImageComplete calling back for id {0}", id));
				callback (success);
				// Removal after the call frees the ID so a later SaveImage can register it again.
				saveImageCallbacks.Remove (id);
			} else {
				Utilities.Log.Verbose( string.Format ("saveImageComplete no callback found for id {0}", id));
			}
		}
	}
	#endregion

	#region - IAnalytics -
	/// <summary>
	/// Flattens the pairs into one "key=value\n" line each, in dictionary enumeration order:
	/// {"a":"1","b":"2"} becomes "a=1\nb=2\n", and an empty dictionary sends an empty string.
	/// </summary>
	public void FlurryLog(string eventName, Dictionary<string,string> paramsData){
		string data = string.Empty;
		foreach (var kv in paramsData) {
			data += string.Format("{0}={1}\n", kv.Key, kv.Value );
		}
		_galdarixFlurryLog(eventName, data);
	}
	#endregion

	#region - ILogging -
	/// <summary>
	/// An explicit stackTrace always wins; without one, levels at or above Error capture the
	/// current managed stack via StackTraceUtility.ExtractStackTrace and lower levels send null, so
	/// this depends on LogLevel's numeric order. Example: Warning with no trace sends null, Error
	/// sends a captured trace.
	/// </summary>
	public void Log(GlobalDataKeys.LogLevel level, string message, string stackTrace = null)
	{
		if(stackTrace != null){
			_galdarixLog( (int)level, message, stackTrace );
		}else if(level >= GlobalDataKeys.LogLevel.Error){
			_galdarixLog( (int)level, message, StackTraceUtility.ExtractStackTrace () );
		}else{
			_galdarixLog( (int)level, message, null );
		}
	}
	#endregion

	#region - IReporting -
	/// <summary>
	/// ReportEvent and ReportCrash forward straight to native code with no managed processing.
	/// </summary>
	public void ReportEvent(string eventType, string eventData)
	{
		_galdarixReportEvent(eventType, eventData);
	}

	public void ReportCrash()
	{
		_galdarixReportCrash();
	}

	#endregion

	#endregion
}

#endregion
