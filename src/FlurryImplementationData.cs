/*
 * Holds the settings for a Flurry back end and builds the implementation from them, supplying a
 * default serializer when none was given.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlurryImplementationData : IAnalyticsImplementationData
{
	public FlurryImplementationData() { }
	public FlurryImplementationData( AnalyticInterface interfaces, SerializationDelegate serializer )
	{
		this.interfaces = interfaces;
		this.serializer = serializer;
	}
	
	private AnalyticInterface interfaces;
	private SerializationDelegate serializer;

	private Dictionary<string, HashSet<string>> acceptableKeys = new Dictionary<string, HashSet<string>>();

	public IAnalyticsImplementation Create()
	{	
		// The default is stored in the field, so later Create calls reuse it.
		if ( serializer == null )
			serializer = new SerializationDelegate( IOManager.ProcessAnalyticProperties );
		
		return new FlurryImplementation( interfaces, serializer, acceptableKeys );
	}

	public override bool Equals( object otherObject )
	{
		FlurryImplementationData other = otherObject as FlurryImplementationData;

		if ( other == null )
			return false;

		// Equal when the flags match and the key maps are Equivalent, with each key's set compared
		// by AcceptableKeyValueCompare.
		return interfaces == other.interfaces 
			&& acceptableKeys.Equivalent( other.acceptableKeys, new AcceptableKeyValueCompare() );
	}

	/// <summary>
	/// The interface flags, so two settings that compare equal hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return (int)interfaces;
	}

	/// <summary>
	/// Set comparer: the same reference counts as equal, a single null does not, and a count
	/// mismatch rejects before the full SetEquals check.
	/// </summary>
	private class AcceptableKeyValueCompare : IEqualityComparer<HashSet<string>> 
	{
		public bool Equals( HashSet<string> source, HashSet<string> other )
		{
			if ( source == other )
				return true;
			else if ( source == null || other == null )
				return false;
			else if ( source.Count != other.Count )
				return false;
			
			return source.SetEquals( other );
		}

		public int GetHashCode( HashSet<string> item )
		{
			return item.GetHashCode();
		}
	}
}
