/// <summary>
/// Polls reachability every checkConnectivityInterval milliseconds and tells its responders of changes.
/// </summary>
public interface IConnectivityProvider
{
	int checkConnectivityInterval { get; set; }
	void Start();
	void RegisterConnectivityResponder(IConnectivityResponder responder);
	void UnregisterConnectivityResponder(IConnectivityResponder responder);
}
