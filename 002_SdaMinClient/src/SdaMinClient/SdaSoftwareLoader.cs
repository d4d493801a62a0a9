using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using IXVEVO.Sda.Common;
using System.Security.Cryptography.X509Certificates;

namespace SdaMinClient
{
    /// <summary>
    /// Finds, verifies, installs and uninstalls MSI packages by running msiexec.
    /// </summary>
    public class SdaSoftwareLoader : ISdaSoftwareLoader
    {
        private static readonly Tracer Logger = new Tracer("SdaSoftwareLoader");

        public bool LogInstallations { get; set; } = true;

        public string FileExtension { get; set; } = "*.msi";

        public IMsiVerifier MsiVerifier { get; set; }

        public SdaSoftwareLoader(IMsiVerifier msiVerifier)
        {
            MsiVerifier = msiVerifier;
        }

        /// <summary>
        /// Will try to find a file in the dynamic installers directory
        /// </summary>
        /// <param name="path">Path reported in the log</param>
        /// <returns>Found path, empty if not found.</returns>
        public string FindInstallFile(string path)
        {
            return FindInstallFile(path, string.Empty);
        }

        /// <summary>
        /// Will try to find a file in the dynamic installers directory that contains the partial filename defined;
        /// if no partial filename is defined, takes the first file in the directory.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="partialFilename"></param>
        /// <returns>Found path, empty if not found.</returns>
        public string FindInstallFile(string path, string partialFilename)
        {
            try
            {
                Logger.Debug($"SdaSoftwareLoader.FindInstallFile: Attempting to find file with {path} {partialFilename}");

                var di = new DirectoryInfo(DirectoryFinder.GetDynamicInstallersDirectory());
                Logger.Debug($"SdaSoftwareLoader.FindInstallFile: Directory Searching {di.FullName}");
                // Every file in the directory is considered, whatever its extension.
                var fullClients = di.GetFiles();
                if (fullClients.Length == 0)
                {
                    Logger.Debug("SdaSoftwareLoader.FindInstallFile: No Files in Directory");
                    return string.Empty;
                }

                // Return the first file if the partial pieces is not set.
                if (string.IsNullOrEmpty(partialFilename))
                {
                    return fullClients.FirstOrDefault()?.FullName;
                }

                // Search for the file we want.
                foreach (var fi in fullClients)
                {
                    // Contains is case sensitive, and the first match in enumeration order wins.
                    if (fi.Name.Contains(partialFilename))
                    {
                        Logger.Debug($"SdaSoftwareLoader.FindInstallFile: Found {partialFilename}");
                        return fi.FullName;
                    }
                }

                Logger.Debug($"SdaSoftwareLoader.FindInstallFile: Not Found {partialFilename}");
                return string.Empty;
            }
            catch (DirectoryNotFoundException dnfe)
            {
                Logger.Error("FindInstallFile: DirectoryNotFoundException", dnfe);
            }
            catch (IOException ioe)
            {
                Logger.Error("FindInstallFile: Exception: ", ioe);
            }
            catch (ArgumentNullException ane)
            {
                Logger.Error("FindInstallFile: ArgumentNullException: ", ane);
            }
            catch (ArgumentException ae)
            {
                Logger.Error("FindInstallFile: ArgumentException: ", ae);
            }
            catch (SecurityException se)
            {
                Logger.Error("FindInstallFile: SecurityException", se);
            }
            // Every caught exception yields the empty string, the same result as not found.
            return string.Empty;
        }

        /// <summary>
        /// Verify File Signatures
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool VerifyFileSignature(string fileName)
        {
            // This short-circuits, so an empty name or a missing file returns false without
            // calling the verifier.
            return !string.IsNullOrEmpty(fileName) && (File.Exists(fileName) && MsiVerifier.ValidateFile(fileName));
        }

        /// <summary>
        /// Note This doesn't work if an app is uninstalling and you want it to fully complete
        /// if it uninstalls with an *.exe to start it does work with the provided instance.
        /// </summary>
        /// <returns>true if the installer was run</returns>
        public bool InstallFile(string fileName)
        {
            try
            {
                Logger.Debug($"SdaSoftwareLoader.InstallFile: Attempting to install {fileName}");
                // verify the file path sent in.
                if (!File.Exists(fileName))
                {
                    Logger.Info($"SdaSoftwareLoader.InstallFile: {fileName} does not exist");
                    return false;
                }

                // The file name is quoted so a path with spaces reaches msiexec as one argument,
                // e.g. /i "C:\x y\a.msi" /L* install.log. The log path is relative to the working
                // directory.
                string args = $"/i \"{fileName}\"" + (LogInstallations ? " /L* install.log" : string.Empty);

                Logger.Debug($"SdaSoftwareLoader.InstallFile: Args: {args}");
                var exe = new ProcessStartInfo(@"C:\Windows\System32\msiexec.exe")
                {
                    Arguments = args,
                    CreateNoWindow = true
                };

                using (var process = new Process { StartInfo = exe })
                {
                    process.Start();
                    // The wait is at most 30 seconds. On timeout the exit code is not read and the
                    // method still returns true.
                    if (process.WaitForExit(30000))
                    {
                        Logger.Debug($"SdaSoftwareLoader.InstallFile: Exit code {process.ExitCode}");
                    }
                }

                // True means msiexec was started, not that the install succeeded.
                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"SdaSoftwareLoader.InstallFile: Exception caught attempting to install {fileName}", e);
                return false;
            }
        }

        /// <summary>
        /// Note This doesn't work if an app is uninstalling and you want it to fully complete, 
        /// if it uninstalls with an *.exe to start it does work.  
        /// </summary>
        public void UninstallPackage(string productCode)
        {
            Logger.Info($"SdaSoftwareLoader.UninstallPackage: Attempting to uninstall {productCode}");
            // A quote in the code would end the quoted argument early, so such codes are rejected
            // before msiexec runs.
            if (productCode != null && productCode.Contains("\""))
            {
                Logger.Info($"SdaSoftwareLoader.UninstallPackage: Invalid product code {productCode}");
                return;
            }
            try
            {
                var exe = new ProcessStartInfo(@"C:\Windows\System32\msiexec.exe");
                // /qn runs the uninstall without any user interface.
                exe.Arguments = $"/x \"{productCode}\" /qn";
                exe.CreateNoWindow = true;

                using (var process = Process.Start(exe))
                {
                    // Process.Start can return null. The wait is capped at 30 seconds and its
                    // result is ignored.
                    process?.WaitForExit(30000);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"SdaSoftwareLoader.UninstallPackage: Exception caught attempting to uninstall {productCode}", e);
            }
        }
    }
}
