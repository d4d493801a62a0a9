using System.Collections.ObjectModel;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Checks the certificate chain of the server certificates when doing TLS negotiations.
    /// </summary>
    public interface ITlsCertificateVerifier
    {
        /// <summary>
        /// Gets or sets the trusted certificates.
        /// </summary>
        Collection<X509Certificate> Certificates { get; set; }

        /// <summary>
        /// Checks the server certificate chain against the trusted certificates.
        /// </summary>
        /// <returns><c>true</c> if validation passes, <c>false</c> otherwise.</returns>
        bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors sslPolicyErrors);
    }
}
