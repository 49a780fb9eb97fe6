/*
 * Settings object that creates a debug analytics implementation for its stored interface flags.
 */
using UnityEngine;

public class AnalyticsDebugImplementationData : IAnalyticsImplementationData
{
	public AnalyticsDebugImplementationData() { }
	public AnalyticsDebugImplementationData( AnalyticInterface interfaces )
	{
		this.interfaces = interfaces;
	}
	
	private AnalyticInterface interfaces;

	public IAnalyticsImplementation Create()
	{	
		return new AnalyticsDebugImplementation( interfaces );
	}

	/// <summary>
	/// Equal when both objects are this type with the same flags, and the hash is the flags as an
	/// int, so equal objects hash alike.
	/// </summary>
	public override bool Equals( object obj )
	{
		AnalyticsDebugImplementationData other = obj as AnalyticsDebugImplementationData;
		if ( other == null )
			return false;
		return interfaces == other.interfaces;
	}	

	public override int GetHashCode()
	{
		return (int)interfaces;
	}
}
