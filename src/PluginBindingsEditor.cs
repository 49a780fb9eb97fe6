using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PluginBindingsEditor : NativePluginBindingsBase, IAlertViews, IAnalytics, IBundleVersion, IDeviceData, ILogging, IMailAndSMS, IMemory, INativePluginBindings, INetworkUtilities, IPresentations, IPrinting, ISharePanels, IUniqueIDs
{
    /// <summary>
    /// Set only by the UnityMessageTarget setter. If the named object is not found there, the
    /// setter returns early and this keeps its previous value.
    /// </summary>
    private IPluginCallbackReceiver callbackReceiver;
    /// <summary>
    /// Assigned before the receiver lookup, so the getter returns the new object even when
    /// resolving the receiver fails.
    /// </summary>
    private GameObject unityMessageTarget;

    public PluginBindingsEditor(){}
                
    //Simulates an alert using a HTML file
    private static string _vendorID = null;
    /// <summary>
    /// Opens SimulatedAlert.html under the project's data folder, passing the text as the "message"
    /// query parameter. For example, message "a&amp;b" gives
    /// "...SimulatedAlert.html?message=a%26b".
    /// </summary>
    public static void SimulateAlert(string message, string url = null) {
        // Stops the game from running while focus moves to the opened page. The setting is not
        // restored afterwards.
        Application.runInBackground = false;
        
        // The message goes into the query string, so it is escaped as a whole value, reserved
        // characters such as '&', '#' and '?' included.
        string simulatedAlertPath = "file://" + Application.dataPath + "/core/coretools/Editor/SimulatedAlert.html" + "?message=" + System.Uri.EscapeDataString(message);
        
        if(!String.IsNullOrEmpty(url))
            simulatedAlertPath += "&url=" + WWW.EscapeURL(url);
        
        Application.OpenURL(simulatedAlertPath);       
    }
    
    #region AlertViews
    /// <summary>
    /// Show an alert with a title and a message.
    /// </summary> 
    /// <param name="title">My title</param>
    /// <param name="message">A loooooong message!</param>
    public void ShowAlertWithTitleAndMessage(string title, string message)
    {
        Utilities.Log.Debug("Plugin Bindings: Show Alert With Title And Message: " + title + " " + message);
        // The page has no separate title field, so the title and message are joined with a single
        // space.
        SimulateAlert(title + " " + message);
    }
    
    /// <summary>
    /// Show an alert with a title, message and button labels passed as a comma seperated string.
    /// </summary>
    /// <param name="title">Title of the alert</param>
    /// <param name="message">The message to be displayed</param>
    /// <param name="buttons">Comma seperated button labels</param>
    public void ShowAlertWithTitleMessageAndButtons(string title, string message, string buttons)
    {
        Utilities.Log.Debug("Plugin Bindings: Show Alert With Title Message And Buttons: " + title + " " + message + " " + buttons);
        // Button labels are only logged. They never reach the page, and no button result is sent
        // back.
        SimulateAlert(title + " " + message);
    }
    
    /// <summary>
    /// Logs the visual modifications requested for the prompt.
    /// </summary>
    /// <param name="borderColor">Border color in a 32 bit unsigned integer hex form, 0xAARRGGBB</param>
    /// <param name="gradientStopOne">First gradient color in a 32 bit unsigned integer hex form, 0xAARRGGBB</param>
    /// <param name="gradientStopTwo">Second gradient color in a 32 bit unsigned integer hex form, 0xAARRGGBB</param>
    public void SetPromptColors(uint borderColor, uint gradientStopOne, uint gradientStopTwo)
    {
        // Only logs. The colours appear in decimal, so 0xFF0000FF is logged as 4278190335.
        Utilities.Log.Debug("Plugin Bindings: Set Prompt Colors: " + borderColor + " " + gradientStopOne + " " + gradientStopTwo);
    }
    
    /// <summary>
    /// Show a prompt on the native environment with one textfield which callbacks
    /// </summary> 
    /// <param name="title">Title of the prompt</param>
    /// <param name="message">Message of the prompt</param>
    /// <param name="placeHolder">Label of the text field</param>        
    public void ShowPromptWithOneField(string title, string message, string placeHolder, bool autocomplete)
    {
        Utilities.Log.Debug("Plugin Bindings: Show Prompt With One Field: " + title + " " + message + " " + placeHolder + " " + autocomplete);
        
        // The prompt is never shown. The receiver is told at once, with an empty string, that the
        // prompt was cancelled, and this happens before this method returns, so callers must
        // handle the callback arriving during the call.
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Show Prompt With One Field: Simulating callback response of \"alert prompt cancelled\"");
            callbackReceiver.alertPromptCancelled(String.Empty);
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Show Prompt With One Field: Could not find the object to receive plugin callbacks");
        }
    }
    
    /// <summary>
    /// Show a prompt on the native environment with two textfields which callbacks.
    /// </summary> 
    /// <param name="title">My title</param>
    /// <param name="message">A loooooong message!</param>
    /// <param name="placeHolder1">Label of the first text field</param> 
    /// <param name="placeHolder2">Label of the second text field</param> 
    public void ShowPromptWithTwoFields (string title, string message, string placeHolder1, string placeHolder2, bool autocomplete)
    {
        Utilities.Log.Debug("Plugin Bindings: Show Prompt With Two Fields: " + title + " " + message + " " + placeHolder1 + " " + placeHolder2 + " " + autocomplete);

        // Behaves like the one-field prompt. Both placeholders and the autocomplete flag are only
        // logged.
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Show Prompt With Two Fields: Simulating callback response of \"alert prompt cancelled\"");
            callbackReceiver.alertPromptCancelled(String.Empty);
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Show Prompt With Two Fields: Could not find the object to receive plugin callbacks");
        }
    }    
    #endregion
    
    #region WebView
    public static uint CreateWebView()
    {
        // A fresh Random is created on each call. Next() is never negative, so the id lies between
        // 0 and int.MaxValue - 1. The id is not stored anywhere.
        System.Random rng = new System.Random();
        return (uint)rng.Next();
    }

    /// <summary>
    /// This and the other web view methods below have empty bodies, so any id, including one never
    /// returned by CreateWebView, is accepted without effect.
    /// </summary>
    public static void SetWebViewPosition(uint webViewID, float x, float y, bool animated, float animationDuration)
    {
        
    }

    public static void SetWebViewSize(uint webViewID, float width, float height, bool animated, float animationDuration)
    {
        
    }

    public static void SetWebViewURL(uint webViewID, string URL)
    {
        
    }
    
    public static void SetWebViewAllowScrolling(uint webViewID, bool allow)
    {
        
    }
    
    public static void SetWebViewAllowZooming(uint webViewID, bool allow)
    {
        
    }
    
    public static void ShowWebView(uint webViewID)
    {
        
    }

    public static void HideWebView(uint webViewID)
    {
        
    }

    public static void DestroyWebView(uint webViewID)
    {
        
    }
    
    /// <summary>
    /// Simulate a Web View within the Unity Editor by opening the URL
    /// </summary> 
    /// <param name="url">The URL to load</param> 
    public static void SimulateWebview(string url)
    {
        // Same focus handling as SimulateAlert. The URL is passed to Application.OpenURL
        // unchanged.
        Application.runInBackground = false;
        
        Application.OpenURL(url);
    }
    
    /// <summary>
    /// Opens the page and then reports at once that it was closed. shareMessage, shareTypes and
    /// showControls are only logged. The event id is sent as its decimal text, so 42 becomes "42".
    /// </summary>
    public void PresentWebPage(string url, string shareMessage, GlobalDataKeys.ShareType shareTypes, bool showControls, int outsideEventId)
    {
        Utilities.Log.Debug("Plugin Bindings: Present Web Page: " + url + " " + shareMessage + " " + shareTypes + " " + showControls);
        
        SimulateWebview(url);
        
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Present Web Page: Simulating callback response of \"dismissing View Controller\"");
            callbackReceiver.webViewClosed(outsideEventId.ToString());
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Present Web Page: Could not find the object to receive plugin callbacks");
        }
    }
    
    public void PresentYoutube(string videoID, int outsideEventID)
    {
        Utilities.Log.Debug("Plugin Bindings: Present Youtube: " + videoID);
        
        // Builds a watch URL from the video id. No closed callback is sent, and outsideEventID is
        // not used.
        SimulateWebview("http://www.youtube.com/watch?v=" + videoID);
    }
    
    public void PresentVimeo(string videoID, int outsideEventID)
    {
        Utilities.Log.Debug("Plugin Bindings: Present Vimeo: " + videoID);
        
        // Same as PresentYoutube with the Vimeo address. There is no callback.
        SimulateWebview("http://vimeo.com/" + videoID);
    }
    #endregion
    
    #region Mail And SMS
    /// <summary>
    /// Always reports true, so callers take the composer path and receive the cancelled callback
    /// below.
    /// </summary>
    public bool IsEmailAvailable
    {
        get 
        {
            Utilities.Log.Debug("Plugin Bindings: Is Email Available: Emulating TRUE");
            return true;
        }
    }
    
    public bool IsSMSAvailable
    {
        get 
        { 
            Utilities.Log.Debug("Plugin Bindings: Is SMS Available: Emulating TRUE");
            return true;
        }
    }
        
    /// <summary>
    /// No composer appears. The receiver immediately gets the result string "Cancelled".
    /// </summary>
    public void ShowMailComposer(string toAddress, string subject, string body, bool isHTML)
    {
        Utilities.Log.Debug("Plugin Bindings: Show Mail Composer: " + toAddress + " " + subject + " " + body + " " + isHTML);
        
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Show Mail Composer: Simulating callback response of \"dismissing View Controller\" and \"mail Composer Finished With Result (Cancelled)\"");
            callbackReceiver.mailComposerFinishedWithResult("Cancelled");
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Show Mail Composer: Could not find the object to receive plugin callbacks");
        }
    }
    
    /// <summary>
    /// This non-coroutine overload has an empty body. It neither logs nor calls back.
    /// </summary>
    public void ShowMailComposerWithScreenshot(string toAddress, string subject, string body, bool isHTML)
    {
        
    }
        
    /// <summary>
    /// Coroutine form. It must be run with StartCoroutine, because nothing happens until it is
    /// iterated. It waits one frame before sending "Cancelled", and mono is only logged.
    /// </summary>
    public IEnumerator ShowMailComposerWithScreenshot(MonoBehaviour mono, string toAddress, string subject, string body, bool isHTML)
    {        
        Utilities.Log.Debug("Plugin Bindings: Show Mail Composer With Screenshot: " + mono + " " + toAddress + " " + subject + " " + body + " " + isHTML);
        
        yield return null;
        
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Show Mail Composer With Screenshot: Simulating callback response of \"dismissing View Controller\" and \"mail Composer Finished With Result (Cancelled)\"");
            callbackReceiver.mailComposerFinishedWithResult("Cancelled");
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Show Mail Composer With Screenshot: Could not find the object to receive plugin callbacks");
        }
    }
            
    /// <summary>
    /// The attachment path, MIME type and file name are only logged. The file is not read or
    /// checked.
    /// </summary>
    public void ShowMailComposerWithAttachment(string filePathToAttachment, string attachmentMimeType, string attachmentFilename, string toAddress, string subject, string body, bool isHTML)
    {
        Utilities.Log.Debug("Plugin Bindings: Show Mail Composer With Attachment: " + filePathToAttachment + " " + attachmentMimeType + " " + attachmentFilename + " " + toAddress + " " + subject + " " + body + " " + isHTML);
        
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Show Mail Composer With Attachment: Simulating callback response of \"dismissing View Controller\" and \"mail Composer Finished With Result (Cancelled)\"");
            callbackReceiver.mailComposerFinishedWithResult("Cancelled");
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Show Mail Composer With Attachment: Could not find the object to receive plugin callbacks");
        }    
    }
            
    /// <summary>
    /// Reports "Cancelled" straight away through smsComposerFinishedWithResult.
    /// </summary>
    public void ShowSMSComposer(string body)
    {
        Utilities.Log.Debug("Plugin Bindings: Show SMS Composer: " + body);
        
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Show SMS Composer: Simulating callback response of \"dismissing View Controller\" and \"sms Composer Finished With Result (Cancelled)\"");
            callbackReceiver.smsComposerFinishedWithResult("Cancelled");
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Show SMS Composer: Could not find the object to receive plugin callbacks");
        }
    }
    #endregion
    
    #region ShareURL
    /// <summary>
    /// Shows the text in the simulated alert page, then reports the panel as closed. The payload is
    /// a two-element JSON array of service name and event id; for outsideEventId 7 it is
    /// ["facebook","7"].
    /// </summary>
    public void ShowSharePanelForMessage(string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, int outsideEventId)
    {
        Utilities.Log.Debug("Plugin Bindings: Show Share Panel: " + shareMessage + " " + subject + " " + shareMethods);
        
        SimulateAlert("Share " + shareMessage + " Subject " + subject);
        
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Show Share Panel: Simulating callback response of \"share Panel Closed\"");
            callbackReceiver.sharePanelClosed(string.Format ("[\"{0}\",\"{1}\"]", "facebook", outsideEventId.ToString()));
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Show Share Panel: Could not find the object to receive plugin callbacks");
        }
    }
        
    /// <summary>
    /// Like the message version, but the share URL goes to the alert page as its url parameter.
    /// mediaURL is only accepted, not used.
    /// </summary>
    public void ShowSharePanelForURL(string shareURL, string shareMessage, string subject, string mediaURL, GlobalDataKeys.ShareType shareMethods, int outsideEventId)
    {
        Utilities.Log.Debug("Plugin Bindings: Show Share Panel: " + shareURL + " " + shareMessage + " " + subject + " " + shareMethods);
        
        SimulateAlert("Share " + shareMessage + " Subject " + subject, shareURL);
        
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Show Share Panel: Simulating callback response of \"share Panel Closed\"");
            callbackReceiver.sharePanelClosed(string.Format ("[\"{0}\",\"{1}\"]", "facebook", outsideEventId.ToString()));
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Show Share Panel: Could not find the object to receive plugin callbacks");
        }
    }
        
    /// <summary>
    /// Unlike the other share methods, the service name in the payload is empty; for outsideEventId
    /// 7 it is ["","7"].
    /// </summary>
    public void ShowSharePanelForImage(string imagePath, string mediaURL, string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, int outsideEventId)
    {
        Utilities.Log.Debug("Plugin Bindings: Show Share Panel For Image: " + imagePath + " " + shareMessage + " " + subject + " " + shareMethods);
        
        SimulateAlert("Share " + shareMessage + " Subject " + subject + " imagePath " + imagePath);
        
        if(callbackReceiver != null)
        {
            Utilities.Log.Debug("Plugin Bindings: Show Share Panel For Image: Simulating callback response of \"share Panel Closed\"");
            callbackReceiver.sharePanelClosed(string.Format ("[\"{0}\",\"{1}\"]", string.Empty, outsideEventId.ToString()));
        }
        else
        {
            Utilities.Log.Error("Plugin Bindings: Show Share Panel For Image: Could not find the object to receive plugin callbacks");
        }
    }
    
    /// <summary>
    /// Only the alert page is opened. No closed callback is sent and viewId is unused.
    /// </summary>
    public void ShowSharePanelForURLAndImage(string shareURL, string imagePath, string shareMessage, string subject, GlobalDataKeys.ShareType shareMethods, int viewId)
    {
        Utilities.Log.Warning("ShowSharePanelForURLAndImage not implemented in Editor");
        SimulateAlert("Share " + shareMessage + " Subject " + subject + " imagePath " + imagePath, shareURL);
    }    
    #endregion   

	/// <summary>
	/// Assigning this is the only way callbacks get wired up, so it must be set before any method
	/// whose simulated response should be delivered.
	/// </summary>
	public override GameObject UnityMessageTarget
    {
        get
        {
            return unityMessageTarget;
        }
        set
        {
            unityMessageTarget = value;
            
            Utilities.Log.Debug("Plugin Bindings: Set Unity Message Target: " + value);

            // Looks the object up again by name, so a different object sharing that name can be
            // the one found. A null value throws on value.name after the field has already been
            // assigned.
            GameObject go = GameObject.Find(value.name);
            
            if(go == null)
            {
                Utilities.Log.Error("Plugin Bindings: Set Unity Message Target: Could not find the target gameobject we should send the call backs to");
                return;
            }
            
            // Whatever GetInterface returns is stored, even null. In that case the error below is
            // logged and later callback methods log their own errors.
            callbackReceiver = go.GetInterface<IPluginCallbackReceiver>();
            
            if (callbackReceiver == null)
            {
                Utilities.Log.Error("Plugin Bindings: Set Unity Message Target: The target gameobject specified could not locate the IPluginCallbackReceiver within the gameobject");
                return;
            }
        }
    }
        
	/// <summary>
	/// This and the other string properties below return the fixed text "stub" rather than real
	/// data.
	/// </summary>
	public string BundleVersion
    {
        get { return "stub"; }
    }
    
    
   	public string UserPreferredLanguage
    {
        get { return "stub"; }
    }
    
    public string CarrierName
    {
        get { return "stub"; }
    }
    
    public string MobileCountryCode
    {
        get { return "stub"; }
    }
    
    /// <summary>
    /// -1 stands for a value that is not available on the Editor.
    /// </summary>
    public int PhysicalMemory
    {
        get 
        { 
            Utilities.Log.Debug("DeviceData.PhysicalMemory not implemented on Editor");
            return -1;
        }
    }
		
	/// <summary>
	/// Empty. No request is made and nothing is reported back.
	/// </summary>
	public void GetHeaders(string url)
    {
        
    }

    public string ActiveNetworkType
    {
        get
        {
            return "stub";
        }
    }
        
	/// <summary>
	/// Per-instance counter. The pattern is ignored, and calls return 1, 2, 3 and so on in order.
	/// </summary>
	private int handlerID = 1;
    public int RegisterURLHandler(string pattern)
    {
        return handlerID++;
    }
    
    public string VendorID
    {
        get 
        { 
            // The static cache is filled from SystemInfo.deviceName only when called on the thread
            // named Utilities.Core.MAIN_THREAD_NAME. Calls from other threads before that return
            // "Unknown" and do not fill the cache.
            if(_vendorID == null && System.Threading.Thread.CurrentThread.Name == Utilities.Core.MAIN_THREAD_NAME)
                _vendorID = SystemInfo.deviceName;
            
            return _vendorID == null ? "Unknown" : _vendorID;
        }
    }
        
    public string AdvertiserID
    {
        get{ return "stub"; }
    }
    
    public string AppleAdvertiserOrVendorID
    {
        get { return "stub"; }
    }
    
	public void PrintImage(string imagePath)
    {
        // Runs "open" with the path in double quotes and any inner quotes backslash-escaped, so
        // a"b.png becomes " \"a\"b.png\"" and null becomes " \"\"".
        System.Diagnostics.Process process = new System.Diagnostics.Process();
        process.StartInfo.FileName = "open";
        process.StartInfo.Arguments = String.Format(" \"{0}\"", (imagePath ?? string.Empty).Replace("\"", "\\\""));
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.WorkingDirectory = string.Empty;
        // Shell execution must be off for the output redirection above to work.
        process.StartInfo.UseShellExecute = false;
        process.Start();
        
        // Reads all of stdout before stderr, then waits for exit. The calling thread blocks until
        // the process ends.
        string line = process.StandardOutput.ReadLine();
        while (line != null)
        {
            Debug.Log("line:" + line);
            line = process.StandardOutput.ReadLine();
        }
        
        line = process.StandardError.ReadLine();
        while (line != null)
        {
            Debug.LogWarning("error line:" + line);
            line = process.StandardError.ReadLine();
        }
        
        process.WaitForExit();
    }
    
    /// <summary>
    /// Always true, so printing paths are taken in the Editor.
    /// </summary>
    public bool PrintingIsAvailable()
    {
        return true;
    }
    
	/// <summary>
	/// Only logs an error. completionHandler is never invoked, so callers waiting on it get no
	/// result.
	/// </summary>
	public void SaveImage(string imagePath, Action<bool> completionHandler = null)
    {
        Utilities.Log.Error("SaveImage not implemented in Editor");
    }    
    
    public int Free
    {
        get 
        { 
            Utilities.Log.Debug("Memory.Free not implemented on Editor");
            return -1;
        }
    }
    
    public int Used
    {
        get 
        { 
            Utilities.Log.Debug("Memory.Used not implemented on Editor");
            return -1;
        }
    }
		
	/// <summary>
	/// Empty. Events and their parameters are dropped.
	/// </summary>
	public void FlurryLog(string eventName, Dictionary<string,string> paramsData)
    {
        
    }
	
	/// <summary>
	/// ERROR and WARNING map to their Unity log calls. Every other level goes to Debug.Log, and
	/// stackTrace is ignored.
	/// </summary>
	public void Log(GlobalDataKeys.LogLevel level, string message, string stackTrace = null)
    {
        if(level == GlobalDataKeys.LogLevel.ERROR)
            Debug.LogError(message);
        else if(level == GlobalDataKeys.LogLevel.WARNING)
            Debug.LogWarning(message);
        else
            Debug.Log(message);
    }
		
	public void ReportEvent(string eventType, string eventData)
    {
        // Joins type and data with a colon and logs them at DEBUG, e.g. "purchase" and "id=3" give
        // "purchase:id=3".
        Log(GlobalDataKeys.LogLevel.DEBUG, eventType + ":" + eventData);
    }
    
    public void ReportCrash()
    {
        // Application.Quit has no effect in the Unity Editor, so play mode keeps running.
        Application.Quit();
    }
}
