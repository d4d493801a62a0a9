/*
 * Appends level-tagged, timestamped lines to one log file in the application data directory. Every
 * instance writes to that same file, and LogName tells the sources apart.
 */
using System;
using System.IO;
using IXVEVO.Sda.Common;

namespace SdaMinClient
{
    class Tracer
    {
        public string LogFile { get; set; }

        public string LogName { get; set; }

        public Tracer(string logname)
        {
            LogName = logname;
            LogFile = Path.Combine(DirectoryFinder.AppDataDirectory, DirectoryFinder.LogFilename);
        }

        // Write a line of text to file
        private void TraceMessage(Level level, string message, Exception exception)
        {
            // Each line holds the level, local time, LogName and message, then the exception's
            // message when one is given.
            string line = $"{level}: {DateTime.Now} - {LogName}: {message} {exception?.Message}\n";
            try
            {
                // A missing directory and other IO errors are swallowed, so these logging failures
                // don't reach the caller.
                File.AppendAllText(LogFile, line);
            }
            catch (DirectoryNotFoundException)
            {
                // Nothing to see here
            }
            catch (IOException)
            {
                // Nothing to see here
            }
       }
        public void Debug(string message)
        {
            TraceMessage(Level.Debug, message, null);
        }

        public void Info(string message, Exception exception = null)
        {
            TraceMessage(Level.Info, message, exception);
        }

        public void Error(string message, Exception exception = null)
        {
            TraceMessage(Level.Error, message, exception);
        }

        /// <summary>
        /// Trace writes at Info level, the same as Info without an exception.
        /// </summary>
        public void Trace(string message)
        {
            TraceMessage(Level.Info, message, null);
        }
    }
}
