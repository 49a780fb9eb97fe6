/// <summary>
/// Where the app's last screenshot was written (an absolute path); empty before the first one.
/// </summary>
public static class TakeScreenshotReactorImpl
{
	public static string lastScreenshotPath = string.Empty;
}
