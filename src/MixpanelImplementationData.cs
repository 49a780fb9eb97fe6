/*
 * Settings for a Mixpanel back end: interface flags, a token and an optional serializer, turned
 * into an implementation by Create.
 */
using System;
using UnityEngine;

public class MixpanelImplementationData : IAnalyticsImplementationData
{
	public MixpanelImplementationData() { }
	public MixpanelImplementationData( AnalyticInterface interfaces, string token, SerializationDelegate serializer )
	{
		this.interfaces = interfaces;
		this.token = token;
		this.serializer = serializer;
	}

	private AnalyticInterface interfaces;
	private string token;
	private SerializationDelegate serializer;
	
	public IAnalyticsImplementation Create()
	{
		// A missing token is reported as a soft error, and the implementation is still created
		// with it.
		if ( string.IsNullOrEmpty( token ) )
			ErrorSystem.RaiseSoftError( new System.MissingFieldException( "Mixpanel Implementation Data: Create: No Token" ) );
		
		// The default serializer is stored, so later Create calls reuse it.
		if ( serializer == null )
			serializer = new SerializationDelegate( IOManager.ProcessAnalyticProperties );
		
		return new MixpanelImplementation( interfaces, token, serializer );
	}
	public override bool Equals( object obj )
	{
		MixpanelImplementationData other = obj as MixpanelImplementationData;
		
		if ( other == null )
			return false;
		
		// Equal only when both the token and the interface flags match.
		return token == other.token	&& interfaces == other.interfaces;
	}
}
