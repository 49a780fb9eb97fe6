/// <summary>
/// A web view shown by the platform over the app, placed in screen pixels.
/// </summary>
public interface INativeWebView
{
	void SetPositionPixels(int x, int y, bool animated = false, float animationTime = 1);
	void SetSizePixels(int width, int height, bool animated = false, float animationTime = 1);
	void SetURL(string URL);
	void SetAllowZooming(bool allow);
	void SetAllowScrolling(bool allow);
	void Show();
	void Hide();
	void Destroy();
}

/// <summary>
/// Handle of a native alert; PluginFactory.CreateAlertView hands out none yet.
/// </summary>
public interface INativeAlertView
{
}
