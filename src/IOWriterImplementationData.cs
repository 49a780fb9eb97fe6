/*
 * Settings for the IOWriter back end: interface flags, a filename and a byte limit, all passed to
 * the implementation on Create.
 */
using UnityEngine;

public class IOWriterImplementationData : IAnalyticsImplementationData
{
	public IOWriterImplementationData() { }
	public IOWriterImplementationData( AnalyticInterface interfaces, string filename, long maxSizeBytes )
	{
		this.interfaces = interfaces;
		this.filename = filename;
		this.maxSizeBytes = maxSizeBytes;
	}

	private AnalyticInterface interfaces;
	private string filename;
	private long maxSizeBytes;

	public IAnalyticsImplementation Create()
	{
		// Each Create builds a new serializer delegate from IOManager.ProcessAnalyticProperties.
		return new IOWriterImplementation( interfaces, filename, maxSizeBytes, new SerializationDelegate( IOManager.ProcessAnalyticProperties ) );
	}

	public override bool Equals( object obj )
	{
		IOWriterImplementationData other = obj as IOWriterImplementationData;

		if ( other == null )
			return false;

		// Equality looks at the interface flags alone.
		return interfaces == other.interfaces;
	}
}
