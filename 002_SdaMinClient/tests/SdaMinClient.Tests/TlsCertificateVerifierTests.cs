/*
 * Checks TlsCertificateVerifier against a server certificate issued by a test CA. The chain passes
 * when that CA is among the trusted certificates. It fails for a name mismatch, an expired
 * certificate, other trusted certificates, a null chain or a self-signed chain. The certificates
 * are read from the Data folder beside the test assembly.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Sda.Common;
using Xunit;

namespace SdaMinClient.Tests
{
    public class TlsCertificateVerifierTests
    {
        private static X509Certificate2 Load(string name)
        {
            return new X509Certificate2(Path.Combine(Path.GetDirectoryName(typeof(TlsCertificateVerifierTests).Assembly.Location), "Data", name));
        }

        /// <summary>
        /// Builds the server certificate's chain with the test CA in the extra store and revocation
        /// checking off, so no network is needed. Build's result is not used; the tests read the
        /// chain elements. Passing a time evaluates the chain as of that time.
        /// </summary>
        private static X509Chain ServerChain(DateTime? at = null)
        {
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.ExtraStore.Add(Load("TestChainCA.cer"));
            chain.ChainPolicy.VerificationTime = at ?? DateTime.Now;
            chain.Build(Load("TestServer.cer"));
            return chain;
        }

        [Fact]
        public void ChainIssuedByATrustedCertificatePasses()
        {
            var chain = ServerChain();
            var verifier = new TlsCertificateVerifier { Certificates = new Collection<X509Certificate> { Load("TestChainCA.cer") } };

            // Two elements: the server certificate first, then the CA.
            Assert.Equal(2, chain.ChainElements.Count);
            Assert.True(verifier.ServerCertificateValidationCallback(this, chain.ChainElements[0].Certificate, chain, SslPolicyErrors.None));
            // The publishing authorities are not the machine's roots: that chain error is this verifier's to decide.
            Assert.True(verifier.ServerCertificateValidationCallback(this, chain.ChainElements[0].Certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void TrustedChainForAnotherHostOrExpiredFails()
        {
            var verifier = new TlsCertificateVerifier { Certificates = new Collection<X509Certificate> { Load("TestChainCA.cer") } };
            var chain = ServerChain();
            // One day past the server certificate's NotAfter, so the chain is built as of a time
            // when the certificate has expired.
            var expired = ServerChain(Load("TestServer.cer").NotAfter.AddDays(1));

            // A name mismatch fails even with the trusted CA, while a chain error on its own
            // passed in the previous test.
            Assert.False(verifier.ServerCertificateValidationCallback(this, chain.ChainElements[0].Certificate, chain,
                SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors));
            Assert.False(verifier.ServerCertificateValidationCallback(this, expired.ChainElements[0].Certificate, expired, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void ChainIssuedElsewhereFailsAgainstThePublishingAuthorities()
        {
            var chain = ServerChain();
            var verifier = new TlsCertificateVerifier { Certificates = MinClientController.LoadCertificates() };

            // LoadCertificates yields two certificates, and the test chain's CA is not accepted
            // through them.
            Assert.Equal(2, verifier.Certificates.Count);
            Assert.False(verifier.ServerCertificateValidationCallback(this, chain.ChainElements[0].Certificate, chain, SslPolicyErrors.None));
        }

        [Fact]
        public void MissingOrSelfSignedChainFails()
        {
            var ca = Load("TestChainCA.cer");
            var verifier = new TlsCertificateVerifier { Certificates = new Collection<X509Certificate> { ca } };
            var selfSigned = new X509Chain();
            selfSigned.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            // A chain built from the CA alone holds only that self-signed certificate, with no
            // server certificate under it.
            selfSigned.Build(ca);

            // Both fail although the presented certificate is itself the trusted CA.
            Assert.False(verifier.ServerCertificateValidationCallback(this, ca, null, SslPolicyErrors.None));
            Assert.False(verifier.ServerCertificateValidationCallback(this, ca, selfSigned, SslPolicyErrors.None));
        }
    }
}
