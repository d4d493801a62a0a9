using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Checks the signature of files - used to verify file is trusted.
    /// </summary>
    /// <seealso cref="IXVEVO.Sda.Common.IMsiVerifier" />
    public class MsiVerifier : IMsiVerifier
    {
        /// <summary>
        /// The action GUID for the generic Authenticode verification (WINTRUST_ACTION_GENERIC_VERIFY_V2).
        /// </summary>
        private const string WintrustActionGenericVerifyV2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        /// <summary>
        /// The subject name expected in the signing certificate.
        /// </summary>
        private const string StandardSubjectName = "CN=Example Vendor, OU=Example Vendor Security, O=Example Vendor, STREET=1 Example Way, L=Example City, S=ST, PostalCode=00000, C=US";

        /// <summary>
        /// The issuer expected for the signing certificate.
        /// </summary>
        private const string StandardIssuer = "CN=COMODO RSA Code Signing CA, O=COMODO CA Limited, L=Salford, S=Greater Manchester, C=GB";

        /// <summary>
        /// Represents the InvalidHandleValue type and value, derived from
        /// https://msdn.microsoft.com/de-de/library/windows/desktop/ms724935.aspx .
        /// </summary>
        private static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// Validates the authenticode signature of the specified file.
        /// </summary>
        /// <param name="fileName">The file name of the file to verify.</param>
        /// <returns><c>true</c> if the file is signed and the signature could be verified, otherwise <c>false</c>.</returns>
        public bool ValidateFile(string fileName)
        {
            // Declared outside the try so the finally block can free their native memory even when
            // a constructor or the native call throws.
            WinTrustFileInfo fileInfo = null;
            WinTrustData trustData = null;

            try
            {
                // Defines the file we want to check
                fileInfo = new WinTrustFileInfo(fileName);

                // Organize the structures needed to call the WinVerifyTrust
                trustData = new WinTrustData(fileName, fileInfo);

                // Define an action GUID that tells WinVerifyTrust what we want:
                var policyGuid = new Guid(WintrustActionGenericVerifyV2);

                // Passing INVALID_HANDLE_VALUE as the window handle means there is no interactive
                // user, so WinVerifyTrust shows no UI.
                var status = NativeMethods.WinVerifyTrust(InvalidHandleValue, policyGuid, trustData);

                // Authenticode trust alone is not enough. The signer certificate must also build a
                // valid chain and match the expected subject and issuer exactly.
                if (status == WinVerifyTrustResult.Success)
                {
                    // Loads the signer's certificate from the signed file. Exceptions from this or
                    // from Verify are not caught and leave the method after the finally block
                    // runs.
                    var certificate2 = new X509Certificate2(fileName);
                    var verify = certificate2.Verify();
                    // This is an ordinal comparison of the full distinguished names as .NET
                    // formats them. Any change in field order, spacing or case on a renewed
                    // certificate makes the match fail.
                    var match = certificate2.Subject.Equals(StandardSubjectName) && certificate2.Issuer.Equals(StandardIssuer);
                    return verify && match;
                }
            }
            finally
            {
                // Both objects own CoTaskMem blocks. They may only be freed after the native call
                // has returned, because the call reads the file path through these pointers.
                fileInfo?.Dispose();
                trustData?.Dispose();
            }

            // Reached for every status other than Success.
            return false;
        }

        /// <summary>
        /// Class needed for passing a file to be validated.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WinTrustFileInfo : IDisposable
        {
            /// <summary>
            /// The size of this structure.
            /// </summary>
            private uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));

            /// <summary>
            /// Pointer to the path of the file to be verified.
            /// </summary>
            private IntPtr pszFilePath;

            /// <summary>
            /// Optional handle to the open file.
            /// </summary>
            private IntPtr hFile = IntPtr.Zero;

            /// <summary>
            /// Optional pointer to the subject type GUID.
            /// </summary>
            private IntPtr pgKnownSubject = IntPtr.Zero;

            /// <summary>
            /// Initializes a new instance of the <see cref="WinTrustFileInfo"/> class.
            /// </summary>
            /// <param name="filePath">The file path to the file to be verified.</param>
            public WinTrustFileInfo(string filePath)
            {
                // Field order in this class mirrors the native file-info structure that
                // WINTRUST_DATA points to, with StructSize first. This object owns the path block,
                // which must be freed with FreeCoTaskMem; the copy made in WinTrustData only
                // borrows it.
                pszFilePath = Marshal.StringToCoTaskMemAuto(filePath);
            }

            /// <summary>
            /// Finalizes an instance of the <see cref="WinTrustFileInfo" /> class.
            /// </summary>
            ~WinTrustFileInfo()
            {
                // Runs only if Dispose was never called, since Dispose suppresses finalization.
                if (IntPtr.Zero != pszFilePath)
                {
                    Marshal.FreeCoTaskMem(pszFilePath);
                }
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                // Frees the path now and stops the finalizer from freeing it a second time.
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Used to Dispose of this class.
            /// </summary>
            /// <param name="disposing">if set to <c>true</c> indicates that we are freeing resources.</param>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Freeing IntPtr.Zero is a no-op, so a second Dispose does nothing.
                    Marshal.FreeCoTaskMem(pszFilePath);
                    pszFilePath = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Class needed for the verification process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WinTrustData : IDisposable
        {
            /// <summary>
            /// The size of this structure.
            /// </summary>
            private uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));

            /// <summary>
            /// Data passed to the policy provider.
            /// </summary>
            private IntPtr PolicyCallbackData = IntPtr.Zero;

            /// <summary>
            /// Data passed to the subject interface package.
            /// </summary>
            private IntPtr SIPClientData = IntPtr.Zero;

            /// <summary>
            /// The kind of user interface to show.
            /// </summary>
            private WinTrustDataUiChoice UIChoice = WinTrustDataUiChoice.None;

            /// <summary>
            /// The revocation checks to perform.
            /// </summary>
            private WinTrustDataRevocationChecks RevocationChecks;

            /// <summary>
            /// What the info pointer refers to.
            /// </summary>
            private WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;

            /// <summary>
            /// Pointer to the file information.
            /// </summary>
            private IntPtr FileInfoPtr;

            /// <summary>
            /// The state action to perform.
            /// </summary>
            private WinTrustDataStateAction StateAction;

            /// <summary>
            /// Handle to the state data.
            /// </summary>
            private IntPtr StateData = IntPtr.Zero;

            /// <summary>
            /// Reserved.
            /// </summary>
            private string URLReference;

            /// <summary>
            /// Additional processing flags.
            /// </summary>
            private WinTrustDataProvFlags ProvFlags = WinTrustDataProvFlags.RevocationCheckChainExcludeRoot;

            /// <summary>
            /// The context of the verification.
            /// </summary>
            private WinTrustDataUiContext UIContext;

            /// <summary>
            /// Initializes a new instance of the <see cref="WinTrustData"/> class.
            /// </summary>
            /// <param name="fileName">The file name of the file to be verified.</param>
            /// <param name="fileInfo">An instance of <see cref="WinTrustFileInfo"/> that defines the file to be verified.</param>
            /// <exception cref="ArgumentNullException">Thrown if <see paramref="fileName"/> is null.</exception>
            internal WinTrustData(string fileName, WinTrustFileInfo fileInfo)
            {
                if (fileName == null)
                {
                    throw new ArgumentNullException(nameof(fileName));
                }

                // From MSDN ():
                // Unicode-Only operating systems, consider using the extended DWORD values dwProvFlags if installing Windows Server 2003 or Windows XP.
                // The flags WSS_USE_DEFAULT_OSVER_CHECK, WSS_DISABLE_MD2_MD4 and WSS_LIFETIME_SIGNING_FLAG are valid for Windows Server Vista or later.
                if (Environment.OSVersion.Version.Major > 6 ||
                    (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1) ||
                    (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1 && !String.IsNullOrEmpty(Environment.OSVersion.ServicePack)))
                {
                    // The flag is added when the version is above 6.1, or exactly 6.1 with any
                    // service pack string. For example, 6.1 with an empty ServicePack keeps only
                    // RevocationCheckChainExcludeRoot, while 6.2 or 10.0 also gets
                    // DisableMd2AndMd4.
                    ProvFlags |= WinTrustDataProvFlags.DisableMd2AndMd4;
                }

                // Set up file information pointer.
                FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                // Copies the field values, including the path pointer, into native memory. The
                // WINTRUST_DATA block therefore points at fileInfo's string, so fileInfo must not
                // be disposed before WinVerifyTrust returns. fDeleteOld is false because the block
                // is freshly allocated and holds nothing to release.
                Marshal.StructureToPtr(fileInfo, FileInfoPtr, false);
            }

            /// <summary>
            /// Finalizes an instance of the <see cref="WinTrustData" /> class.
            /// </summary>
            ~WinTrustData()
            {
                // This object frees only its own copy of the file info, never the path string it
                // contains.
                if (IntPtr.Zero != FileInfoPtr)
                {
                    Marshal.FreeCoTaskMem(FileInfoPtr);
                }
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                // Frees the block now and stops the finalizer from freeing it again.
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Helper function to free unmanaged resources used by this instance of the <see cref="WinTrustData"/> class.
            /// </summary>
            /// <param name="disposing">Defines whether the main destructor is invoked or the class is actually disposed. If true, method is invoked from Dispose() method, otherwise from the main destructor.</param>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Freed as a single block; the path string inside it belongs to
                    // WinTrustFileInfo.
                    Marshal.FreeCoTaskMem(FileInfoPtr);
                    FileInfoPtr = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// P/Invoke declarations - encapsulate these so they are called only from this class.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// WinVerifyTrust has only one form, so ExactSpelling binds that name without trying A
            /// or W suffixes. The GUID goes by pointer through LPStruct. The class is marshalled by
            /// reference as the WINTRUST_DATA structure, so field order in WinTrustData must match
            /// the native layout. HRESULTs not listed in WinVerifyTrustResult still come back, as
            /// unnamed values that differ from Success.
            /// </summary>
            [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
            internal static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId, [In] WinTrustData pWvtData);
        }

        /// <summary>
        /// Defines what we are doing with the trust data.
        /// </summary>
        internal enum WinTrustDataUiChoice : UInt32
        {
            /// <summary>
            /// display all
            /// </summary>
            All = 1,

            /// <summary>
            /// do not display
            /// </summary>
            None,

            /// <summary>
            /// non-good only
            /// </summary>
            NoBad,

            /// <summary>
            /// non-bad only
            /// </summary>
            NoGood
        }

        /// <summary>
        /// Defines what kind of revocation check to perform.
        /// </summary>
        internal enum WinTrustDataRevocationChecks : UInt32
        {
            /// <summary>
            /// no additional revocation checking
            /// </summary>
            None,

            /// <summary>
            /// entire chain
            /// </summary>
            WholeChain
        }

        /// <summary>
        /// Defines what the main data field represents.
        /// </summary>
        internal enum WinTrustDataChoice : UInt32
        {
            /// <summary>
            /// filepath specifed by WINTRUST_FILE_INFO
            /// </summary>
            File = 1,

            /// <summary>
            /// catalog specifed by WINTRUST_CATALOG_INFO
            /// </summary>
            Catalog,

            /// <summary>
            /// blob specifed by WINTRUST_BLOB_INFO
            /// </summary>
            Blob,

            /// <summary>
            /// signer specifed by WINTRUST_SGNR_INFO
            /// </summary>
            Signer,

            /// <summary>
            /// certificate specifed by WINTRUST_CERT_INFO
            /// </summary>
            Certificate
        }

        /// <summary>
        /// Defines what action should be performed on the trust data.
        /// </summary>
        internal enum WinTrustDataStateAction : UInt32
        {
            /// <summary>
            /// These numbers go straight to native code and must keep their values, as in the other
            /// enums here. WinTrustDataUiChoice starts at 1, so None is 2. WinTrustData leaves
            /// StateAction at Ignore, so no state handle is created and no Close call is needed.
            /// </summary>
            Ignore = 0x00000000,
            Verify = 0x00000001,
            Close = 0x00000002,
            AutoCache = 0x00000003,
            AutoCacheFlush = 0x00000004
        }

        /// <summary>
        /// Defines what the context of the trust data is.
        /// </summary>
        internal enum WinTrustDataUiContext : UInt32
        {
            /// <summary>
            /// check for execution
            /// </summary>
            Execute,

            /// <summary>
            /// check for installation
            /// </summary>
            Install
        }

        /// <summary>
        /// Defines some additional processing option.
        /// </summary>
        [Flags]
        internal enum WinTrustDataProvFlags : UInt32
        {
            /// <summary>
            /// uses IE 4 trust flag (WinVerifyTrust)
            /// </summary>
            UseIe4TrustFlag = 0x00000001,

            /// <summary>
            /// no IE 4 chaining (WinVerifyTrust)
            /// </summary>
            NoIe4ChainFlag = 0x00000002,

            /// <summary>
            /// do not check for usages (WinVerifyTrust)
            /// </summary>
            NoPolicyUsageFlag = 0x00000004,

            /// <summary>
            /// do not perform revocation check (WinVerifyTrust)
            /// </summary>
            RevocationCheckNone = 0x00000010,

            /// <summary>
            /// only check end cert for revocation (WinVerifyTrust)
            /// </summary>
            RevocationCheckEndCert = 0x00000020,

            /// <summary>
            /// check the end cert and the whole chain for revocation (WinVerifyTrust)
            /// </summary>
            RevocationCheckChain = 0x00000040,

            /// <summary>
            /// check the whole chain except the root for revocation (WinVerifyTrust)
            /// </summary>
            RevocationCheckChainExcludeRoot = 0x00000080,

            /// <summary>
            /// CertTrustCertificatePolicies is run in AUTHENTICODE mode (WinVerifyTrust)
            /// </summary>
            SaferFlag = 0x00000100,

            /// <summary>
            /// Specifies whether the authenticated attributes of the SignerInfo structure are hashed using MD5 or SHA-1 hash algorithm. (WinVerifyTrust)
            /// </summary>
            HashOnlyFlag = 0x00000200,

            /// <summary>
            /// Default check to which operating system version the hash should apply. Can only be used together with WSS_VERIFY_SPECIFIC.
            /// From MSDN: Unicode-Only operating systems, consider using the extended DWORD values dwProvFlags if installing Windows Server 2003 or Windows XP. (WinVerifyTrust)
            /// </summary>
            UseDefaultOsverCheck = 0x00000400,

            /// <summary>
            /// The signature is checked at the time identified in the timestamp. Can only be used together with WSS_VERIFY_SPECIFIC.
            /// From MSDN: Unicode-Only operating systems, consider using the extended DWORD values dwProvFlags if installing Windows Server 2003 or Windows XP.
            /// </summary>
            LifetimeSigningFlag = 0x00000800,

            /// <summary>
            /// Only use the URL to retrieve the cached information. For more information on this structure and a sample, see WinTrustCachedOnlyUrlRetrieval. Can only be used together with WSS_VERIFY_SPECIFIC.
            /// From MSDN: Unicode-Only operating systems, consider using the extended DWORD values dwProvFlags if installing Windows Server 2003 or Windows XP.
            /// </summary>
            CacheOnlyUrlRetrieval = 0x00001000,

            /// <summary>
            /// From MSDN: Unicode-Only operating systems, consider using the extended DWORD values dwProvFlags if installing Windows Server 2003 or Windows XP.
            /// </summary>
            DisableMd2AndMd4 = 0x00002000
        }

        /// <summary>
        /// Results for the call to WinVerifyTrust(..)
        /// <see cref="https://msdn.microsoft.com/library/windows/desktop/aa388163%28v=vs.85%29.aspx"/>
        /// </summary>
        internal enum WinVerifyTrustResult : UInt32
        {
            /// <summary>
            /// 0x00000000
            /// no error occurred.
            /// </summary>
            Success = 0,

            /// <summary>
            /// 0x800B0001
            /// The trust provider is not recognized on this system.
            /// Value is: -2146762495.
            /// </summary>
            ProviderUnknown = 0x800B0001,

            /// <summary>
            /// 0x800B0002
            /// The trust provider does not support the specified action.
            /// Value is -2146762494.
            /// </summary>
            ActionUnknown = 0x800B0002,

            /// <summary>
            /// 0x800B0003
            /// The trust provider does not support the form specified for the subject.
            /// Value is -2146762493.
            /// </summary>
            SubjectFormUnknown = 0x800B0003,

            /// <summary>
            /// 0x800B0004
            /// The subject failed the specified verification action.
            /// Value is -2146762492.
            /// </summary>
            SubjectNotTrusted = 0x800B0004,

            /// <summary>
            /// 0x800B0100
            /// No signature was present in the subject.
            /// Value is -2146762240.
            /// </summary>
            FileNotSigned = 0x800B0100,

            /// <summary>
            /// 0x800B0111
            /// The signing certificate is explicitly marked as not trusted by the end user.
            /// Value is -2146762223.
            /// </summary>
            SubjectExplicitlyDistrusted = 0x800B0111,

            /// <summary>
            /// 0x80096010
            /// The digital signature of the object did not verify.
            /// Value is -2146869232.
            /// </summary>
            SignatureOrFileCorrupt = 0x80096010,

            /// <summary>
            /// 0x800B0101
            /// A required certificate is not within its validity period when verifying against the current system clock or the timestamp in the signed file.
            /// Value is -2146762239.
            /// </summary>
            SubjectCertExpired = 0x800B0101,

            /// <summary>
            /// 0x800B010C
            /// A certificate was explicitly revoked by its issuer.
            /// Value is -2146762228.
            /// </summary>
            SubjectCertificateRevoked = 0x800B010C,

            /// <summary>
            /// 0x800B0109
            /// The certificate or certificate chain is based on an untrusted root.
            /// Value is -2146762231.
            /// </summary>
            UntrustedRoot = 0x800B0109
        }
    }
}
