using System.Threading;

/// <summary>
/// The public IP address as Utilities.Core looked it up; ip stays empty until the lookup answers
/// and is RequestManager.IP_ADDRESS_ERROR when it failed.
/// </summary>
public class IPResult
{
	public string ip = string.Empty;
	public bool acquired;
	public readonly ManualResetEvent aquiredEvent = new ManualResetEvent(false);
}
