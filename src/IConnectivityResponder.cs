/// <summary>
/// Told by the connectivity provider whenever the reachability changes.
/// </summary>
public interface IConnectivityResponder
{
	void GotConnectionResponse(ConnectivityStatus connectivity);
}
