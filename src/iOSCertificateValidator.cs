/*
 * Validates server TLS certificates for HttpWebRequest by exporting the chain's certificates as
 * base64 DER, serializing them into one string, and asking a native function to verify them
 * against the request host. Accepted results are cached in a static dictionary from certificate
 * hash to the certificate's DNS name, so later requests whose host matches that name skip the
 * native call. A static Mutex serializes native checks, and the cache is checked once without the
 * lock and again with it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;	//Pattern matching for hostnames

#region - iOSCertificateValidator -
public class iOSCertificateValidator : ICertificateValidation {
	[DllImport("__Internal")]
	private static extern bool verifySSLCertificateAgainstHostname(string base64CertData, string hostname);
	private SerializationHandler serializationHandler = new SerializationHandler();

	/// <summary>
	/// Static, so one lock covers every validator instance; it is held only for the re-check, the
	/// native verification and the cache write.
	/// </summary>
	private static Mutex validationMutex = new Mutex();
	private static Dictionary<string, string> _accepted;
	/// <summary>
	/// Created lazily and shared; entries are added only after native acceptance and never removed
	/// here.
	/// </summary>
	private static Dictionary<string, string> Accepted
	{
		get{
			if(_accepted == null){
				_accepted = new Dictionary<string, string>();
			}
			return _accepted;
		}
	}

	#region - ICertificateValidation -
	public void InitializeCertificates(string roots, string localTrusted)
	{
		//We're doing all our verification in iOS
	}
	public void AddRemoteTrustedCertificates(string remoteTrusted)
	{
		//We're doing all our verification in iOS
	}
	#endregion

	#region - ICertificatePolicy overrides -
	public bool ValidateServerCertificate(
		object sender,
		X509Certificate certificate,
		X509Chain chain,
		SslPolicyErrors sslPolicyErrors)
	{
		// Only an HttpWebRequest supplies the RequestUri host that the cache and the native check
		// use; any other sender is rejected.
		if(sender is HttpWebRequest == false)
		{
			Utilities.Log.Error( "Unsupported SSL sender class '{0}'; we should look into this", sender.GetType().ToString() );
			return false;
		}
		HttpWebRequest request = sender as HttpWebRequest;
		string acceptedHostname;
		//See if we've validated this cert already
		if(Accepted.TryGetValue(certificate.GetCertHashString(), out acceptedHostname) && MatchesAcceptedHostname( request.RequestUri.Host, acceptedHostname ) ){
			Utilities.Log.Debug( string.Format("(iOSCertificateValidator accepting '{0}' as match for '{1}' based on previous result)", request.RequestUri.Host, acceptedHostname) );
			return true;
		}
		//Obtain the lock, and repeat the check, as whoever obtained it may have already validated this same cert
		if(!validationMutex.WaitOne(1000))
		{
			// A wait of up to one second bounds the stall; on timeout the certificate is rejected,
			// not assumed valid.
			Utilities.Log.Warning("...timed out waiting for validationMutex in iOSCertificateValidator::ValidateServerCertificate");
			return false;
		}
		if(Accepted.TryGetValue(certificate.GetCertHashString(), out acceptedHostname) && MatchesAcceptedHostname( request.RequestUri.Host, acceptedHostname ) ){
			Utilities.Log.Debug( string.Format("(iOSCertificateValidator (synchronized) accepting '{0}' as match for '{1}' based on previous result)", request.RequestUri.Host, acceptedHostname) );
			validationMutex.ReleaseMutex();
			return true;
		}
		string certificateDescription = string.Empty;
		certificateDescription += string.Format("CertificatePolicy::ValidateServerCertificate request hostname: {0}{1}", request.RequestUri.Host, Environment.NewLine);
		certificateDescription += string.Format("({0} certificates in chain)", chain.ChainElements.Count);

		// Each chain element is exported in DER form and base64-encoded, and the whole list is
		// serialized into the single string the native function receives.
		ArrayList certificateStrings = new ArrayList();
		foreach(X509ChainElement element in chain.ChainElements)
		{
			certificateStrings.Add( Convert.ToBase64String(element.Certificate.Export(X509ContentType.Cert) ) );
		}

		string serializedCertificates = serializationHandler.Serialize(certificateStrings);
		if ( verifySSLCertificateAgainstHostname(serializedCertificates, request.RequestUri.Host) ){
			Utilities.Log.Debug(certificateDescription + "...Accepting");

			// The cached name is the certificate's own DNS name, not the request host, so a
			// wildcard certificate cached here also covers other hosts matching its pattern on
			// later calls.
			X509Certificate2 x509Cert = new X509Certificate2(certificate);
			string hostname = x509Cert.GetNameInfo( X509NameType.DnsName, false );
			Utilities.Log.Debug( string.Format("Adding {0} as hostname for hash '{1}'", hostname, certificate.GetCertHashString()) );
			Accepted[certificate.GetCertHashString()] = hostname;

			// Each return after WaitOne releases the mutex on the same thread that acquired it, as
			// a Mutex requires.
			validationMutex.ReleaseMutex();
			return true;
		}

		Utilities.Log.Warning(certificateDescription + "...Rejecting");
		validationMutex.ReleaseMutex();
		return false;
	}

	/// <summary>
	/// Turns the cached name into an anchored, case-insensitive pattern where * matches any run of
	/// non-dot characters and ? one. Example: "*.a.b" becomes "^[^.]*\.a\.b$", matching "x.a.b" but
	/// not "x.y.a.b" or "a.b".
	/// </summary>
	private static bool MatchesAcceptedHostname(string host, string acceptedHostname)
	{
		if(string.IsNullOrEmpty(host) || string.IsNullOrEmpty(acceptedHostname))
		{
			return false;
		}
		string pattern = "^" + Regex.Escape( acceptedHostname ).Replace( "\\*", "[^.]*" ).Replace( "\\?", "[^.]" ) + "$";
		return Regex.IsMatch( host, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );
	}
	#endregion
}
#endregion
