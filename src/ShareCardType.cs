/// <summary>
/// What a share is about; its name is sent to analytics as the share type.
/// </summary>
public enum ShareCardType
{
	app
}
