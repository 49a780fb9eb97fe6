/*
 * Relays string messages from the native plugins into C# events. Each callback method parses its
 * single string argument, raises the matching event and usually writes a debug line through
 * LogCallBack. URL and plugin handlers are stored under integer ids by the register methods.
 * invokeURLHandler and invokePluginHandler look those handlers up later, using the "id" field of a
 * JSON payload. Every event starts with an empty delegate, so it can be raised without a null
 * check even when nothing is subscribed.
 */
using System;
using Utilities;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;

/// <summary>
/// Base class for the MonoBehaviour that receives callbacks from the native platform plugins and relays them
/// into Unity code as C# events. It also keeps the registered URL and plugin handlers and invokes them when
/// the platform reports back.
/// </summary>
public abstract class PluginsCallbackBase : MonoBehaviour, IPluginCallbackReceiver
{
    private SerializationHandler serializationHandler = new SerializationHandler();
    /// <summary>
    /// Keyed by the id the native side returned when the URL pattern was registered. Unlike
    /// PluginHandlers, this dictionary is read and written without a lock.
    /// </summary>
    private readonly Dictionary<int, Action<string>> URLHandlers = new Dictionary<int, Action<string>>();
    /// <summary>
    /// Plugin handlers are added and looked up under a lock.
    /// </summary>
    private readonly Dictionary<int, Action<Dictionary<string, string>>> PluginHandlers = new Dictionary<int, Action<Dictionary<string, string>>>();
    /// <summary>
    /// Guards PluginHandlers between registerPluginHandler and invokePluginHandler.
    /// </summary>
    private readonly object pluginHandlerLock = new object();


	#region event methods

	public event Action youtubeClosedEvent = () => { };
    public void youtubeClosed(string outsideActivityIdAsString)
    {
        // The event fires before the id is parsed, so subscribers are notified even when the
        // argument is not an integer. A failed parse only logs an error, and the parsed id is not
        // used further.
        youtubeClosedEvent();
        int outsideActivityId;
        if(!int.TryParse(outsideActivityIdAsString, out outsideActivityId))
        {
            Log.Error("Plugins Callback Base: Youtube Closed: Could not retrieve the activity ID from the callback.");
        }
    } 

    public event Action webViewClosedEvent = () => { };
    public void webViewClosed(string outsideActivityIdAsString)
    {
        // Same order as youtubeClosed: notify first, then validate the id.
        webViewClosedEvent();
        int outsideActivityId;
        if(!int.TryParse(outsideActivityIdAsString, out outsideActivityId))
        {
            Log.Error("Plugins Callback Base: Web View Closed: Could not retrieve the activity ID from the callback.");
        }
    } 

    public event Action<string> reachabilityChangedEvent = (s) => { };
    public void registerURLHandler(int id, Action<string> handler)
    {
        Log.Debug($"{nameof(registerURLHandler)} got handler ID: {id}");
        // Dictionary.Add throws ArgumentException if the id is already registered.
        URLHandlers.Add(id, handler);
    }

    public void registerPluginHandler(int id, Action<Dictionary<string, string>> handler) 
    {
        lock(pluginHandlerLock)
        {
            // As with URL handlers, registering an id twice throws.
            PluginHandlers.Add(id, handler);   
        }
    }

    //Called when a URL with a scheme we've registered for is opened.
    public void invokeURLHandler(string unityParametersAsJSON)
    {
        Dictionary<string, string> urlHandlerValues = serializationHandler.Deserialize<Dictionary<string, string>>(unityParametersAsJSON);
        Action<string> handler = null;
        
        string idStr;
        string url;
        
        if(urlHandlerValues.TryGetValue("id", out idStr))
        {
            int id;
            if(int.TryParse(idStr, out id))
            {
                if(urlHandlerValues.TryGetValue("url", out url))
                {
                    if(URLHandlers.TryGetValue(id, out handler))
                    {
                        handler(url);        
                    }
                }
            }   
        } 
    }

    public void invokePluginHandler(string pluginResponse)
    {
        // The payload is a flat JSON object of strings that must contain an integer "id".
        Dictionary<string, string> handlerValues = serializationHandler.Deserialize<Dictionary<string, string>>(pluginResponse);
        Action<Dictionary<string, string>> handler = null;
        
        string idStr;
        
        if(handlerValues.TryGetValue("id", out idStr))
        {
            int id;
            if(int.TryParse(idStr, out id))
            {
                // Only the lookup is locked. The handler runs outside the lock, so a slow handler
                // does not block registration.
                lock(pluginHandlerLock)
                {
                    PluginHandlers.TryGetValue(id, out handler);
                }
                if(handler != null)
                {
                    // The routing key is removed before the call, e.g. {"id":"7","status":"ok"}
                    // reaches handler 7 as {"status":"ok"}.
                    handlerValues.Remove("id");
                    handler(handlerValues);        
                }
            }   
        }
    }

    public void imagePickerDidCancel(string empty)
    {
        LogCallBack("imagePickerDidCancel", empty);
    }

    public void imageSavedToDocuments(string filePath)
    {
        LogCallBack("imageSavedToDocuments", filePath);
    }
	
	public event Action<uint> alertViewDismissedEvent = (s) => { };
	public void alertViewDismissed(string viewID) 
	{
		uint id;
		// The event fires only when viewID parses as a uint, but the callback is logged either
		// way.
		if (uint.TryParse(viewID, out id))
		{
			alertViewDismissedEvent(id);
		}
		LogCallBack("alertViewDismissed", viewID); 
	}

	public event Action<string> alertViewTappedButtonEvent = (s) => { };
	public void alertViewClickedButton(string buttonTitle)
    {
		alertViewTappedButtonEvent(buttonTitle);
		LogCallBack("alertViewClickedButton", buttonTitle); 
    }

	public event Action alertPromptCancelledEvent = () => { };
	public void alertPromptCancelled(string empty)
    {
		alertPromptCancelledEvent();
        LogCallBack("alertPromptCancelled", empty);
    }

	public event Action<string> alertPromptEnteredTextEvent = (s) => { };
	public void alertPromptEnteredText(string text)
    {
		alertPromptEnteredTextEvent(text);
        LogCallBack("alertPromptEnteredText", text);
    }

	public event Action<string> saveImageCompleteEvent = (s) => { };
	public void saveImageComplete(string result)
    {
		saveImageCompleteEvent(result);
        LogCallBack("saveImageComplete", result);
    }

	public event Action<string> mailComposerFinishedWithResultEvent = (s) => { };
	public void mailComposerFinishedWithResult(string result)
    {
		mailComposerFinishedWithResultEvent(result);
        LogCallBack("mailComposerFinishedWithResult", result);
    }

	public event Action<string> smsComposerFinishedWithResultEvent = (s) => { };
	public void smsComposerFinishedWithResult(string result)
    {
		smsComposerFinishedWithResultEvent(result);
        LogCallBack("smsComposerFinishedWithResult", result);
    }

	public event Action<string> headersReceivedEvent = (s) => { };
	public void headersReceived(string headers)
    {
		headersReceivedEvent(headers);
        LogCallBack("headersReceived", headers);
    }

	public void reachabilityChanged(string reachability)
    {
		reachabilityChangedEvent(reachability);
        LogCallBack("reachabilityChanged", reachability);
    }

    public event Action<string> sharePanelClosedEvent = (s) => { };
    public void sharePanelClosed(string returnedData)
    {
        // Expects a two-element JSON array [reason, shareEventId], e.g. ["done","12"] raises the
        // event with "done" and then ends share event 12 in Core. A wrong element count or a
        // non-integer id logs an error and skips both the event and the Core call.
        string[] values = serializationHandler.Deserialize<string[]>(returnedData);
        if(values.Length != 2)
        {
            Log.Error("Plugins Callback Base: Share Panel Closed: Unexpected number of returned data.");
            return;
        }

        string reason = values[0];
        int shareEventId;

        if(int.TryParse(values[1], out shareEventId) == false)
        {
            Log.Error("Plugins Callback Base: Share Panel Closed: Could not parse outsideActivityId as int.");
            return;
        }

        sharePanelClosedEvent(reason);

        Core.LogShareEventEnded(shareEventId, reason);
    }

    public event Action<string> sharePanelCancelledEvent = (s) => { };
    public void sharePanelCancelled(string returnedData)
    {
        // Same format and checks as sharePanelClosed, but the share event is cancelled in Core
        // instead of ended.
        string[] values = serializationHandler.Deserialize<string[]>(returnedData);
        if(values.Length != 2)
        {
            Log.Error("Plugins Callback Base: Share Panel Closed: Unexpected number of returned data.");
            return;
        }

        string reason = values[0];
        int shareEventId;

        if(int.TryParse(values[1], out shareEventId) == false)
        {
            Log.Error("Plugins Callback Base: Share Panel Closed: Could not parse shareEventId as int.");
            return;
        }

        sharePanelCancelledEvent(reason);

        Core.CancelShareEvent(shareEventId);
    }

    public event Action iOSMemoryWarningEvent = () => { };
    public void iOSMemoryWarning()
    {
        LogCallBack("iOSMemoryWarning");
        
        // Subscribers run before the unload, so assets they release in response can be freed by
        // the same UnloadUnusedAssets pass.
        iOSMemoryWarningEvent();

        Resources.UnloadUnusedAssets();
    }

	#endregion
	
    #region Utility Functions
    
    //string utilities
    private static string GenerateLogReason(string reason, string callbackReason)
    {
        // Adds a suffix only when callbackReason is non-empty, e.g. ("share", "mail") gives "share
        // via mail", and ("share", null) stays "share".
        if(string.IsNullOrEmpty(callbackReason) == false)
        {
            reason += " via " + callbackReason;   
        }
        return reason;
    }

    //log utilities
    private static void LogCallBack(string methodName)
    {
        // A one-element array holding null, so the logged line reads "PLUGIN CALLBACK:
        // name(NULL)".
        LogCallBack(methodName, new string[1]);
    }
    
    private static void LogCallBack(string methodName, string arg)
    {
        LogCallBack(methodName, new string[]{arg});
    }
    
    /// <summary>
    /// Builds "PLUGIN CALLBACK: name(a, b)", separating arguments with commas and printing null
    /// ones as NULL, and logs it at debug level.
    /// </summary>
    private static void LogCallBack(string methodName, string[] args)
    {
        var sb = new StringBuilder("PLUGIN CALLBACK: ");
        sb.AppendFormat("{0}(", methodName);
        
        for(int i = 0; i < args.Length; i++)
        {
            if(i > 0) sb.Append(", ");
            var arg = args[i];
            sb.Append((arg != null) ? arg : "NULL");
        }

        sb.Append(")");
        Log.Debug(sb.ToString());
    }
    #endregion
}
