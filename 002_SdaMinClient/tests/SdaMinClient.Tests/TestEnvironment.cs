/*
 * Gives every test one app data folder for the run, plus helpers over it. The helpers write and
 * read discovery settings through the configuration file, wait for text to show up in the log, and
 * empty the installers folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.Sda.Common;
using Xunit;

// The tests share the app data directory and the configuration file, as the program's parts do.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SdaMinClient.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// A GUID in N format, 32 hex digits, makes the folder unique to this run, so leftovers of
        /// earlier runs are not read.
        /// </summary>
        public static readonly string AppData = Path.Combine(Path.GetTempPath(), "SdaMinClient.Tests." + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs before the first use of any member. The folder therefore exists, and
        /// DirectoryFinder points at it, before any settings or log file are touched.
        /// </summary>
        static TestEnvironment()
        {
            Directory.CreateDirectory(AppData);
            DirectoryFinder.SetApplicationDirectory(AppData);
        }

        public static string LogFile => Path.Combine(AppData, DirectoryFinder.LogFilename);

        /// <summary>
        /// Writes the discovery settings into the configuration file, as an administrator would.
        /// </summary>
        public static void Configure(string serverAddresses, string wellKnownServerName)
        {
            var settings = new SdaAppConfigurationSettings();
            settings.SetSetting("ServerAddresses", serverAddresses);
            settings.SetSetting("WellKnownServerName", wellKnownServerName);
            settings.Save();
        }

        public static string Saved(string name)
        {
            var settings = new SdaAppConfigurationSettings();
            settings.Load();
            return settings.GetSetting(name);
        }

        public static string WaitForLog(string text)
        {
            // Polls every 100 ms for up to 100 tries, about ten seconds, rereading the whole log
            // each time. It returns the log once it holds the text.
            for (var i = 0; i < 100; i++)
            {
                var log = File.Exists(LogFile) ? File.ReadAllText(LogFile) : string.Empty;
                if (log.Contains(text))
                {
                    return log;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException($"'{text}' was not logged");
        }

        public static void ClearInstallers()
        {
            // Deletes the files only; subfolders of the installers directory stay.
            foreach (var file in Directory.GetFiles(DirectoryFinder.GetDynamicInstallersDirectory()))
            {
                File.Delete(file);
            }
        }
    }
}
