using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Connectivity provider. Checks if we have a valid connection or not
/// </summary>
public class ConnectivityProvider : MonoBehaviour, IConnectivityProvider
{
	#region Private members

	Action<ConnectivityStatus> connectivityChanged;
	ConnectivityStatus lastConnectivity;

	#endregion

	public ConnectivityProvider()
	{

	}

	public int checkConnectivityInterval { get; set; }

	#region MonoBehaviour Methods

	void Awake()
	{ }

	public void Start()
	{
		// Stopping first keeps a second Start call from running two polling loops at once.
		StopCoroutine("CheckConnectivity");
		StartCoroutine("CheckConnectivity");
	}

	public void Stop()
	{
		StopCoroutine("CheckConnectivity");
	}

	#endregion

	#region Public methods

	public static ConnectivityStatus GetConnectivityStatus()
	{
		return Connectivity;
	}

	public void UnregisterConnectivityResponder(IConnectivityResponder responder)
	{
		// Removing a handler that is not present leaves the delegate unchanged, so registering
		// twice still yields one subscription.
		if(connectivityChanged != null)
		{
			connectivityChanged -= responder.GotConnectionResponse;
		}
	}

	public void RegisterConnectivityResponder(IConnectivityResponder responder)
	{
		// Make sure we remove the responder before we add it, so that can't be added twice
		UnregisterConnectivityResponder(responder);
		connectivityChanged += responder.GotConnectionResponse;
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Static property to ask Unity if we have a valid connection
	/// </summary>
	static ConnectivityStatus Connectivity
	{
		get
		{
			return Application.internetReachability == NetworkReachability.NotReachable 
                ? ConnectivityStatus.NoConnectivity 
                :   ConnectivityStatus.HasConnectivity;
		}
	}

	/// <summary>
	/// Coroutine loop to check connectivity
	/// </summary>
	IEnumerator CheckConnectivity()
	{
		while ( true ) {
			var response = Connectivity;
			if( response!= lastConnectivity )
			{
				// While lastConnectivity is still UnknownConnectivity the first reading only sets
				// the baseline and notifies no one; listeners hear only real changes after that.
				if ( connectivityChanged != null && lastConnectivity!= ConnectivityStatus.UnknownConnectivity )
				{
					connectivityChanged ( response );
				}
			}
			lastConnectivity = response;
			// The interval is in milliseconds: 5000 gives a 5 second wait, and 0 polls once per
			// frame.
			yield return new WaitForSeconds( 0.001f* checkConnectivityInterval );
		}
	}

	#endregion


}
