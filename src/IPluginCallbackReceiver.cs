/// <summary>
/// The receiver of the answers a native plugin sends back (PluginsCallbackBase); a binding that
/// simulates the native side calls these directly.
/// </summary>
public interface IPluginCallbackReceiver
{
	void webViewClosed(string outsideActivityIdAsString);
	void alertPromptCancelled(string empty);
	void mailComposerFinishedWithResult(string result);
	void smsComposerFinishedWithResult(string result);
	/// <summary>
	/// returnedData is a JSON array of the share method and the share event id.
	/// </summary>
	void sharePanelClosed(string returnedData);
}
