using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Utilities;

/// <summary>
/// Certificate stores of the validator: fingerprints (hash to DNS name) of the bundled roots and
/// trusted certificates, the root collection used to build chains, and the hashes accepted so far.
/// </summary>
public partial class MonoCertificateValidator
{
	private readonly Dictionary<string, string> Fingerprints = new Dictionary<string, string>();
	private readonly Dictionary<string, string> Accepted = new Dictionary<string, string>();
	private readonly X509Certificate2Collection Roots = new X509Certificate2Collection();
	private readonly EventWaitHandle rootCertsReadyEvent = new ManualResetEvent(false);
	private readonly Mutex validationMutex = new Mutex();

	/// <summary>
	/// Loads the two PEM bundles from the streaming assets. The ready event is set even when loading
	/// fails, since every validation waits on it; loading stops at the first bundle that fails.
	/// </summary>
	public void InitializeCertificates(string roots, string localTrusted)
	{
		try
		{
			AddCertificatesToCollection(File.ReadAllText(Path.Combine(Utilities.DeviceData.StreamingAssetsPath, roots)), certificateCollection.ROOTS);
			AddCertificatesToCollection(File.ReadAllText(Path.Combine(Utilities.DeviceData.StreamingAssetsPath, localTrusted)), certificateCollection.TRUSTED);
		}
		catch (Exception e)
		{
			Log.Error("MonoCertificateValidator: InitializeCertificates: " + e.Message);
		}
		finally
		{
			rootCertsReadyEvent.Set();
		}
	}
}
