using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Resolves the service's data root and the config, logs, tracing and installers folders under
    /// it, creating each folder on first request.
    /// </summary>
    public static class DirectoryFinder
    {
        /// <summary>
        /// Syncroot for locking
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// The configuration directory path
        /// </summary>
        private const string ConfigDirectoryPath = "config";

        /// <summary>
        /// The tracing directory path
        /// </summary>
        private const string TracingDirectoryPath = "tracing";

        /// <summary>
        /// The log directory path
        /// </summary>
        private const string LogDirectoryPath = "logs";

        /// <summary>
        /// The installer directory path
        /// </summary>
        private const string InstallerDirectoryPath = "installers";

        /// <summary>
        /// Name of the data directory
        /// </summary>
        private const string DataDirectoryName = "IXVEVO";

        /// <summary>
        /// The name of this application
        /// </summary>
        private const string ApplicationName = @"HPSmartDeviceAgent\Service";

        /// <summary>
        /// Gets or sets the application data directory.
        /// </summary>
        /// <value>
        /// The application data directory.
        /// </value>
        public static string AppDataDirectory { get; set; } = FindAppDataPath();

        /// <summary>
        /// The system profile's application data path under System32
        /// </summary>
        private const string System32AppDataPath = @"c:\Windows\System32\config\systemprofile\AppData\Roaming";

        /// <summary>
        /// The system profile's application data path under SysWOW64
        /// </summary>
        private const string SysWow64AppDataPath = @"c:\Windows\SysWOW64\config\systemprofile\AppData\Roaming";

        /// <summary>
        /// The log filename
        /// </summary>
        public const string LogFilename = @"HPSmartDeviceAgent.log";

        /// <summary>
        /// Finds the application data path.
        /// </summary>
        /// <returns>System.String.</returns>
        private static string FindAppDataPath()
        {
            // A candidate is chosen only if the log file already exists there, so a root is reused
            // only when the service has written to it before. The SysWOW64 location wins when both
            // have one.
            var appDataDirectory = string.Empty;

            // Possible fallout - if we found the Svc is running with System7, which is
            // valid, but not what we expect

            try
            {
                // ApplicationName holds a backslash, so it adds two folder levels below
                // DataDirectoryName.
                appDataDirectory = Path.Combine(SysWow64AppDataPath, DataDirectoryName, ApplicationName);
                if (File.Exists(Path.Combine(appDataDirectory, LogFilename)))
                {
                    return appDataDirectory;
                }
            }
            catch (Exception)
            {
            }

            // An exception while probing one location only skips it; the next candidate is still
            // tried.
            try
            {
                appDataDirectory = Path.Combine(System32AppDataPath, DataDirectoryName, ApplicationName);
                if (File.Exists(Path.Combine(appDataDirectory, LogFilename)))
                {
                    return appDataDirectory;
                }
            }
            catch (Exception)
            {
            }

            // This is the fallback when neither system-profile location has a log file. The call
            // creates the folder and sets its permissions if the folder does not exist yet. It
            // yields an empty string if the folder still cannot be found.
            appDataDirectory = GetApplicationDataDirectory();

            return appDataDirectory;
        }

        /// <summary>
        /// Sets the application directory - support for unit testing
        /// </summary>
        /// <param name="directory">The directory.</param>
        public static void SetApplicationDirectory(string directory)
        {
            // Only the root is replaced. Later Get calls create their subfolders under it without
            // applying the permission setup.
            AppDataDirectory = directory;
        }

        /// <summary>
        /// Gets the dynamic configuration directory.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetDynamicConfigDirectory()
        {
            return GetDynamicConfigDirectory(null);
        }

        /// <summary>
        /// Gets the dynamic configuration directory.
        /// </summary>
        /// <param name="append">sub directory.</param>
        /// <returns>System.String.</returns>
        public static string GetDynamicConfigDirectory(string append)
        {
            return GetApplicationDataDirectory(ConfigDirectoryPath, append);
        }

        /// <summary>
        /// Gets the dynamic log directory.
        /// </summary>
        /// <param name="append">sub directory.</param>
        /// <returns>System.String.</returns>
        public static string GetDynamicLogDirectory(string append)
        {
            return GetApplicationDataDirectory(LogDirectoryPath, append);
        }

        /// <summary>
        /// Gets the dynamic trace directory.
        /// </summary>
        /// <param name="append">The sub directory.</param>
        /// <returns>System.String.</returns>
        public static string GetDynamicTracingDirectory(string append)
        {
            return GetApplicationDataDirectory(TracingDirectoryPath, append);
        }

        /// <summary>
        /// Gets the dynamic trace directory. Parameters can be null.
        /// </summary>
        /// <param name="install">sub directory, such as DownloadInstaller or MinClient</param>
        /// <param name="append">sub directory.</param>
        /// <returns>System.String.</returns>
        public static string GetDynamicInstallersDirectory(string install, string append)
        {
            var installerPath = InstallerDirectoryPath;
            if (install != null)
            {
                installerPath = Path.Combine(installerPath, install);
            }
            return GetApplicationDataDirectory(installerPath, append);
        }

        /// <summary>
        /// Gets the dynamic installers directory without the append option.
        /// </summary>
        /// <param name="installPath">The install path.</param>
        /// <returns>System.String.</returns>
        public static string GetDynamicInstallersDirectory(string installPath)
        {
            return GetDynamicInstallersDirectory(installPath, null);
        }

        /// <summary>
        /// Gets the dynamic installers directory.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetDynamicInstallersDirectory()
        {
            return GetDynamicInstallersDirectory(null, null);
        }

        /// <summary>
        /// Gets the application data directory.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="append">The append.</param>
        /// <returns>System.String.</returns>
        private static string GetApplicationDataDirectory(string directory, string append)
        {
            var installationDirectory = AppDataDirectory;
            // A null root is returned as an empty string here. A folder that cannot be created
            // yields null below, so callers see two different failure values.
            if (installationDirectory == null)
            {
                return string.Empty;
            }

            // An empty root combined with "config" gives the relative path "config", which
            // GetFullPath resolves against the process's current directory.
            if (!string.IsNullOrEmpty(directory))
            {
                installationDirectory = Path.GetFullPath(Path.Combine(installationDirectory, directory));
            }

            if (!string.IsNullOrEmpty(append))
            {
                installationDirectory = Path.GetFullPath(Path.Combine(installationDirectory, append));
            }

            // Subfolders are only created and never given their own access rules. They take the
            // rules inherited from the root set up in SetUpDirectory.
            if (!EnsureDirectoryExists(installationDirectory))
            {
                installationDirectory = null;
            }

            return installationDirectory;
        }

        /// <summary>
        /// Gets the application data directory.
        /// Checks to see if the directory exists and if not tries to create it.
        /// </summary>
        /// <returns>System.String.</returns>
        private static string GetApplicationDataDirectory()
        {
            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // When the profile has no roaming application data folder, the root moves under the
            // 32-bit common program files folder.
            if (string.IsNullOrEmpty(basePath))
            {
                basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
            }
            var installationDirectory = Path.GetFullPath(Path.Combine(basePath, DataDirectoryName, ApplicationName));
            // Permissions are set only when the folder is created here; an existing folder keeps
            // whatever rules it has.
            if (!Directory.Exists(installationDirectory))
            {
                SetUpDirectory(installationDirectory);
            }
            // Checked again because SetUpDirectory swallows its failures.
            if (Directory.Exists(installationDirectory))
            {
                return installationDirectory;
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets up directory.
        /// </summary>
        /// <param name="path">The path.</param>
        private static void SetUpDirectory(string path)
        {
            if (_syncRoot == null)
            {
                _syncRoot = new object();
            }

            // Serializes creation and permission setup between threads of this process.
            lock (_syncRoot)
            {
                // This runs even if another thread created the folder first, so the rules are
                // applied by whichever thread holds the lock.
                if (EnsureDirectoryExists(path))
                {
                    try
                    {
                        // The SID is read before the identity is disposed, and only the SID value
                        // is kept.
                        IdentityReference currentUserSid;
                        using (var identity = WindowsIdentity.GetCurrent())
                        {
                            currentUserSid = identity.User;
                        }
                        var seeder = new DirectorySecurity();

                        // These are the SIDs for S-1-5-18 (LocalSystem), S-1-5-32, 544 (BUILTIN\Administrators)
                        // and the current user
                        seeder.SetAccessRuleProtection(true, false);
                        // The 'true, false' passed above turns off inheritance from the parent and
                        // drops inherited rules, so only these three rules remain.
                        IdentityReference id = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                        seeder.AddAccessRule(FullControlRule(id));
                        id = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                        seeder.AddAccessRule(FullControlRule(id));
                        seeder.AddAccessRule(FullControlRule(currentUserSid));

                        // Replaces the folder's access list. If this throws
                        // UnauthorizedAccessException or NotImplementedException, the folder is
                        // left as created with its inherited permissions, and the caller still
                        // gets the path.
                        Directory.SetAccessControl(path, seeder);
                    }
                    catch (NotImplementedException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Fulls the control rule.
        /// </summary>
        /// <param name="user">The user to create the rule for.</param>
        /// <returns>FileSystemAccessRule.</returns>
        private static FileSystemAccessRule FullControlRule(IdentityReference user)
        {
            // ContainerInherit plus ObjectInherit with no propagation limit makes the rule apply
            // to the folder, every subfolder and every file created beneath it.
            return new FileSystemAccessRule(user, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                AccessControlType.Allow);
        }

        /// <summary>
        /// Ensures the directory exists. This does not SetUp the directory.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns><c>true</c> if directory exists or was created, <c>false</c> otherwise.</returns>
        public static bool EnsureDirectoryExists(string path)
        {
            // Directory.CreateDirectory also creates missing parent folders. It throws on an
            // invalid path or denied access, and those exceptions reach the caller.
            var isValid = false;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                // False only when creation returned without error yet the folder still is not
                // there.
                if (Directory.Exists(path))
                {
                    isValid = true;
                }
            }
            else
            {
                isValid = true;
            }

            return isValid;
        }
    }
}
