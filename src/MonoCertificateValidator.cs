using System;
using Utilities;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public partial class MonoCertificateValidator : ICertificateValidation
{
	public void AddRemoteTrustedCertificates(string remoteTrusted)
	{
		Log.Debug("AddRemoteTrustedCertificates");
		// The callback runs later, so certificates from this download only take effect for
		// validations made after it finishes.
		IOManager.DownloadText(remoteTrusted, (trustedPEM, url, error) =>
		{
			Log.Debug("...remoteTrusted downloaded.");
			Log.Debug("'" + error + "'");
			Log.Debug("'" + trustedPEM + "'");
			if (!string.IsNullOrEmpty(error))
			{
				Log.Error(error);
			}
			// An error is logged but does not stop parsing; any text that did arrive is still
			// added.
			if (trustedPEM != null)
			{
				AddCertificatesToCollection(trustedPEM, certificateCollection.TRUSTED);
			}
		});
	}

	/// <summary>
	/// Splitting on the END marker strips it from each piece, so it is appended back before
	/// parsing; pieces without a BEGIN marker, such as trailing whitespace, are skipped.
	/// </summary>
	private void AddCertificatesToCollection(string values, certificateCollection type)
	{
		string endCert = "-----END CERTIFICATE-----";
		string beginCert = "-----BEGIN CERTIFICATE-----";
		string[] stringSeparators = new string[] { endCert };
		string[] certs = values.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);

		Log.Debug(string.Format("Adding {0} certificates", certs.Length));
		foreach (string c in certs)
		{
			if (c.Contains(beginCert))
			{
				string pem = c + endCert;
				// Throws if a piece between markers is not a valid certificate, which stops the
				// remaining certificates in the bundle from being added.
				X509Certificate2 cert = new X509Certificate2(Encoding.UTF8.GetBytes(pem));
				if (type == certificateCollection.ROOTS)
				{
					// Roots use Add without a presence check, so a root repeated in the bundle
					// throws on the duplicate hash.
					Fingerprints.Add(cert.GetCertHashString(), cert.GetNameInfo(X509NameType.DnsName, false));
					Roots.Add(cert);
				}
				else if (type == certificateCollection.TRUSTED)
				{
					// Trusted certificates only extend the fingerprint map, never the chain store,
					// and a hash already present keeps its first name.
					if (!Fingerprints.ContainsKey(cert.GetCertHashString()))
					{
						Fingerprints.Add(cert.GetCertHashString(), cert.GetNameInfo(X509NameType.DnsName, false));
						Log.Debug(string.Format("trusted: '{0}' -> '{1}'", cert.GetCertHashString(), cert.GetNameInfo(X509NameType.DnsName, false)));
					}
				}
			}
		}
	}
	public bool ValidateServerCertificate(
	    object sender,
	    X509Certificate certificate,
	    X509Chain chain,
	    SslPolicyErrors sslPolicyErrors)
	{
		if (!(sender is HttpWebRequest))
		{
			Log.Error("MonoCertificateValidator::ValidateServerCertificate - Unsupported SSL class '{0}'; we should look into this", sender.GetType().ToString());
			return false;
		}

		// Only a zero-wait check: blocking the named main thread before roots are loaded would
		// deadlock if the loader needs that thread, so this throws instead.
		if (!rootCertsReadyEvent.WaitOne(0) && Thread.CurrentThread.Name == Utilities.Core.MAIN_THREAD_NAME)
		{
			throw new System.IO.IOException("Trying SSL download on main thread before certificates are loaded will result in deadlock :(");
		}

		// Every validation waits here until the root collection has been loaded.
		rootCertsReadyEvent.WaitOne();

		string sanMatchName = null;
		HttpWebRequest request = (HttpWebRequest)sender;

		bool known_trusted = false;

		string report = string.Empty;
		report += string.Format("request hostname: {0}{1}", request.RequestUri.Host, System.Environment.NewLine);
		report += string.Format("({0} certificates in chain)", chain.ChainElements.Count);
		report += string.Format("Fingerprint '{0}'", certificate.GetCertHashString());

		// A previously accepted hash takes precedence; explicit trust is looked up only when the
		// hash was not accepted before.
		if (!Accepted.TryGetValue(certificate.GetCertHashString(), out sanMatchName))
		{
			if (Fingerprints.TryGetValue(certificate.GetCertHashString(), out sanMatchName))
			{
				known_trusted = true;
			}
		}

		// we need to check again, incase the assignment never happened on a lookup
		if (!string.IsNullOrEmpty(sanMatchName) && Regex.IsMatch(request.RequestUri.Host, "^" + Regex.Escape(sanMatchName).Replace("\\*\\.", "[^.]+\\.").Replace("\\?", ".") + "$"))
		{
			Log.Debug(String.Format("(Accepting '{0}' as match for '{1}' based on {2})", request.RequestUri.Host, sanMatchName, (known_trusted ? "explict trust" : "previous result")));
			return true;
		}

		// A second lookup under the mutex covers a validation that finished accepting this hash
		// while this call was waiting; after four seconds without the mutex the certificate is
		// rejected.
		if (!validationMutex.WaitOne(4000))
		{
			Log.Warning("...timed out waiting for validationMutex in MonoCertificateValidator::ValidateServerCertificate");
			return false;
		}

		if (Accepted.TryGetValue(certificate.GetCertHashString(), out sanMatchName) && Regex.IsMatch(request.RequestUri.Host, "^" + Regex.Escape(sanMatchName).Replace("\\*\\.", "[^.]+\\.").Replace("\\?", ".") + "$"))
		{
			Log.Debug(String.Format("(Accepting '{0}' as match for '{1}' based on previous result)", request.RequestUri.Host, sanMatchName));
			validationMutex.ReleaseMutex();
			return true;
		}

		string ourCertSubject = "unknown";
		verifyStatus status = verifyStatus.PASSING;

        // Here we are manually determining the trust of the presented SSL certificate by loading the
		// loaded mozilla trusted CA certificates as trust roots and try to build a chain of trust back
		// from the presented cert to one of the trusted roots.

		// From the microsoft documentation for ValidateServerCertificate.SslPolicyErrors
		// SslPolicyErrors.RemoteCertificateChainErrors
		// 	   The System.Security.Cryptography.X509Certificates.X509Chain.ChainElements proeprty
		//     of chain contains the status of each element in the chain. The System.Security.Cryptography.X509Certificates.X509Chain.ChainPolicy
		//     is used to specify whether certification revocation checks are performed prior
		//     to validating the communicating parties. If chain construction and validation
		//     fails, this method returns false. This method returns false if a error occurs
		//     while validating the System.Net.Security.RemoteCertificateValidationCallback.Chain.
		if (sslPolicyErrors != SslPolicyErrors.None && sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors)
		{
			report += string.Format("Certificate error: {0}", sslPolicyErrors);
			status = verifyStatus.OTHER_REJECT;
		}
		X509Certificate2 cert2 = new X509Certificate2(certificate);
		if (cert2 == null)
		{
			report += string.Format("Failed to create X509Certificate2 from certificate");
			status = verifyStatus.OTHER_REJECT;
		}
		else
		{
			ourCertSubject = cert2.GetNameInfo(X509NameType.DnsName, false);
			report += string.Format("certificate hostname: {0}{1}", ourCertSubject, System.Environment.NewLine);
		}

		// we are now going to try to build a trusted certificate chain for the presented cert
		if (status == verifyStatus.PASSING)
		{
			// do Regex match on hostname before continuing
			if (Regex.IsMatch(request.RequestUri.Host, "^" + Regex.Escape(ourCertSubject).Replace("\\*\\.", "[^.]+\\.").Replace("\\?", ".") + "$"))
			{
				status = verifyStatus.PASSING;
			}
			else
			{
				report += string.Format("(did not match){0}", System.Environment.NewLine);
				status = verifyStatus.OTHER_REJECT;
			}

			if (status == verifyStatus.PASSING)
			{
				// build the chain, including the root
                // run this against the list of known registered CA root certs
				chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
				chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				// The bundled roots go into the extra store only, so a chain ending in one of them
				// still reports UntrustedRoot and is resolved by fingerprint below.
				chain.ChainPolicy.ExtraStore.AddRange(Roots);

				report += string.Format("Chain verification flags: {0}", chain.ChainPolicy.VerificationFlags) + System.Environment.NewLine;
				report += string.Format("Chain verification time: {0}", chain.ChainPolicy.VerificationTime) + System.Environment.NewLine;

				// May throw ArgumentException if certificate data is corrupt, leaving in place for now.
				try
				{
					chain.Build(cert2);
				}
				catch (Exception e)
				{
					report += string.Format("{0} chain.Build error: '{1}'{2}", ourCertSubject, e.Message, System.Environment.NewLine);
					report += e.StackTrace + System.Environment.NewLine;
					status = verifyStatus.OTHER_REJECT;
				}
				// chain.Build does not immediately check the root CA,
				// we need to test the rootCA fingerprint against a
				// list of known trustRoots last.
				if (status == verifyStatus.PASSING)
				{
					if (chain.ChainStatus.Length == 0)
					{
						status = verifyStatus.PASSING;
					}
					else
					{
						// UntrustedRoot is the only status that can still pass; any other status
						// rejects immediately and ends the loop.
						foreach (X509ChainStatus chainStatus in chain.ChainStatus)
						{
							report += "\t\t(status: " + chainStatus.Status + ")" + System.Environment.NewLine;

							if (chainStatus.Status == X509ChainStatusFlags.UntrustedRoot)
							{
								status = verifyStatus.VERIFY_ROOT;
							}
							else
							{
								status = verifyStatus.OTHER_REJECT;
								break;
							}
						}
					}
					if (status == verifyStatus.VERIFY_ROOT)
					{
						// the last element in the chain will be the root
						string rootHash = chain.ChainElements[(chain.ChainElements.Count - 1)].Certificate.GetCertHashString();
						string rootSubject;
						if (Fingerprints.TryGetValue(rootHash, out rootSubject))
						{
							report += string.Format("{0} looks up {1} as trusted root{2}", rootHash, rootSubject, System.Environment.NewLine);
							status = verifyStatus.PASSING;
						}
						else
						{
							report += string.Format("{0} not in trusted fingerprints...{1}", rootHash, System.Environment.NewLine);
							status = verifyStatus.OTHER_REJECT;
						}
					}
				}
			}
		}

		report += string.Format("verifyStatus:{0}{1}", status.ToString(), System.Environment.NewLine);

		if (status != verifyStatus.PASSING)
		{
			report += string.Format("Rejecting {0}({1}){2}", certificate.GetCertHashString(), ourCertSubject, System.Environment.NewLine);
			// Every path after the mutex was taken releases it exactly once before returning.
			validationMutex.ReleaseMutex();
			Log.Warning(report);

			return false;
		}

		report += string.Format("Accepting {0}({1}){2}", certificate.GetCertHashString(), ourCertSubject, System.Environment.NewLine);
		report += string.Format("Adding {0} as hostname for hash '{1}'{2}", ourCertSubject, certificate.GetCertHashString(), System.Environment.NewLine);
		// Only reached when the lookup under the mutex missed, so Add does not collide with this
		// hash unless it was accepted earlier for a name that did not match this host.
		Accepted.Add(certificate.GetCertHashString(), ourCertSubject);
		validationMutex.ReleaseMutex();
		Log.Verbose(report);

		return true;
	}

	private enum certificateCollection
	{
		ROOTS,
		TRUSTED,
	}

	private enum verifyStatus
	{
		INIT,
		VERIFY_ROOT,
		OTHER_REJECT,
		PASSING,
		ACCEPT,
	}
}
