using System.IO;

/// <summary>
/// Server request generator. Used to generate encoded requests to the server.
/// </summary>
public class ServerRequestGenerator
{
    /// <summary>
    /// Gets the target request URL.
    /// </summary>
    /// <param name="targetID">ID of the target within the server.</param>
    /// <returns>The request URL.</returns>
	public string GetTargetRequestURL( string targetID ) 
	{
        string ret = GetBaseRequest(GlobalDataKeys.IO.ServerRequests.RequestTypes.TARGET_GET, targetID);
		// The platform is joined with a URL separator, then the app id is added as a query
		// string. For example, base/target/42 becomes
		// base/target/42/<platform>?mobile_app_id=<id>.
		ret = ret + "/" + ConfigurationManager.CurrentIdentity.Platform;
		ret = ret + "?mobile_app_id=" + ConfigurationManager.CurrentIdentity.AppID;
		return ret;
	} 

    public string GetTargetPostURL(string targetID)
    {
        // The target id is not part of this URL. PostTarget sends it in the body instead.
        return GetBaseRequest(GlobalDataKeys.IO.ServerRequests.RequestTypes.TARGET_POST);
    }

    /// <summary>
    /// Gets the card request URL.
    /// </summary>
    /// <param name="cardID">ID of the card within the server.</param>
    /// <returns>The request URL.</returns>
    public string GetCardRequestURL(int cardID)
    {
        return GetBaseRequest(GlobalDataKeys.IO.ServerRequests.RequestTypes.CARD, cardID.ToString());
    }

    /// <summary>
    /// Gets the card stream request URL.
    /// </summary>
    /// <returns>The request URL.</returns>
    public string GetCardStreamURL() 
    {
        // An explicit card stream URL on the identity overrides the templated one.
        if( !string.IsNullOrEmpty(ConfigurationManager.CurrentIdentity.CardStreamURL))
        {
            return ConfigurationManager.CurrentIdentity.CardStreamURL;
        }
        return GetBaseRequest(GlobalDataKeys.IO.ServerRequests.RequestTypes.CARD_STREAM, ConfigurationManager.CurrentIdentity.AppID.ToString());
    }

    /// <summary>
    /// Gets the request URL for the configuration file.
    /// </summary>
    /// <returns>The request URL.</returns>
    public string GetConfigurationRequestURL()
    {
        // An explicit config URL on the identity overrides the templated one.
        if (!string.IsNullOrEmpty(ConfigurationManager.CurrentIdentity.AppConfigURL))
        {
            return ConfigurationManager.CurrentIdentity.AppConfigURL;
        }

        return GetBaseRequest(GlobalDataKeys.IO.ServerRequests.RequestTypes.CONFIGURATION, ConfigurationManager.CurrentIdentity.AppID.ToString());
    }

    /// <summary>
    /// Gets a request URL based on the request type and the requested ID
    /// </summary>
    /// <param name="requestType">Specified request type</param>
    /// <param name="requestID">Requested ID</param>
    /// <returns>Request URL</returns>
    private string GetBaseRequest(string requestType, string requestID)
    {
        // The template takes the base URL, the request type and the id as {0}, {1} and {2}.
        return string.Format(GlobalDataKeys.IO.ServerRequests.Templates.SERVER_BASE_REQUEST_TEMPLATE, 
            ConfigurationManager.CurrentIdentity.BaseRequestURL, requestType, requestID);
    }

    /// <summary>
    /// Gets a base request template
    /// </summary>
    /// <param name="requestType">request type</param>
    /// <returns></returns>
    private string GetBaseRequest(string requestType)
    {
        // The POST template takes only the base URL and the request type.
        return string.Format(GlobalDataKeys.IO.ServerRequests.Templates.SERVER_BASE_REQUEST_TEMPLATE_POST, 
            ConfigurationManager.CurrentIdentity.BaseRequestURL, requestType);
    }

	/// <summary>
	/// Gets the screenshot URL.
	/// </summary>
	/// <returns>The screenshot URL.</returns>
    public string GetScreenshotURL(string id)
    {
        return GetBaseRequest(GlobalDataKeys.IO.ServerRequests.RequestTypes.SCREENSHOT, id);
    }

    /// <summary>
    /// Gets the url to post screenshots to.
    /// </summary>
    /// <returns>The screenshot upload URL.</returns>
    public string GetScreenshotUploadURL()
    {
        // Built with the POST request template: the base URL and the request type.
        return GetBaseRequest(GlobalDataKeys.IO.ServerRequests.RequestTypes.SCREENSHOT_UPLOAD);
    }
}
