/// <summary>
/// Result of a reachability check. The provider sets NoConnectivity/HasConnectivity; readers test
/// the same values under the names NotReachable/FullConnectivity.
/// </summary>
public enum ConnectivityStatus
{
	UnknownConnectivity = 0,
	NoConnectivity,
	HasConnectivity,
	NotReachable = NoConnectivity,
	FullConnectivity = HasConnectivity
}
