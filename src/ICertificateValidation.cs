using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Certificate validation plus loading of extra trusted certificates from a remote location.
/// </summary>
public interface ICertificateValidation
{
    /// <summary>
    /// Downloads a PEM bundle from the given location and adds its certificates as trusted
    /// fingerprints once the download completes.
    /// </summary>
    void AddRemoteTrustedCertificates(string remoteTrusted);

    /// <summary>
    /// Loads the bundled PEM files of root and trusted certificates; validations wait until this is done.
    /// </summary>
    void InitializeCertificates(string roots, string localTrusted);

    //
    // Summary:
    //     A System.Net.Security.RemoteCertificateValidationCallback delegate responsible
    //     for validating the certificate supplied by the remote party.
    bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);
}
