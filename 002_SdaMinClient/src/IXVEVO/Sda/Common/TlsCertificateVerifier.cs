using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Checks the certificate chain of the server certificates when doing TLS negotiations.
    /// </summary>
    public class TlsCertificateVerifier : ITlsCertificateVerifier
    {
        /// <summary>
        /// Gets or sets the trusted certificates - generally inserted by Data Manager which has certs from the server.
        /// </summary>
        /// <value>The chain of certificates.</value>
        public Collection<X509Certificate> Certificates { get; set; } = new Collection<X509Certificate>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TlsCertificateVerifier"/> class.
        /// </summary>
        public TlsCertificateVerifier()
        {
            // Adds to the process-wide callback, so it applies to every HTTPS request made through
            // ServicePointManager. With several handlers registered, only the last one's return
            // value decides.
            ServicePointManager.ServerCertificateValidationCallback += ServerCertificateValidationCallback;
        }

        /// <summary>
        /// Servers the certificate validation callback - using the registered certificates, checks the chain.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors.</param>
        /// <returns><c>true</c> if validation passes, <c>false</c> otherwise.</returns>
        public bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Only the chain's trust is decided here; a wrong host name or an expired certificate fails.
            if (chain == null || chain.ChainElements.Count < 2
                || (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None
                || chain.ChainStatus.Any(status => (status.Status & X509ChainStatusFlags.NotTimeValid) != 0))
            {
                return false;
            }

            // Index 0 is the server's own certificate and is not looked up. Every issuer above it,
            // the root included, must be in Certificates. Contains uses X509Certificate.Equals,
            // which compares issuer and serial number.
            for (var i = 1; i < chain.ChainElements.Count; ++i)
            {
                if (!Certificates.Contains(chain.ChainElements[i].Certificate))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
