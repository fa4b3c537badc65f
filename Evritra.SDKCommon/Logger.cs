/*
 * Static entry point that decides whether a message reaches the file logger. Each call first
 * fetches the FileLogger singleton, whose first creation also starts the writer task. Error
 * messages are always passed on; other severities only when the process command line contains
 * "-sdklogtag" or a flag file of the given name exists in the shared Evritra folder.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Evritra.SDKCommon
{
    public static class Logger
    {
        /// <summary>
        /// Refreshed from the singleton on every Log call.
        /// </summary>
        static FileLogger _instance = null;

        static string _logswitchcmdline = "-sdklogtag";
        static string _logswitchfile = "Evritra.EvritraConnect.SDKLogTag";

        public static void Log(string message, LOGSEVERITY eSeverity = LOGSEVERITY.Information,
                               [CallerMemberName]string sCallerMethodName = "", [CallerLineNumber]int iCallerLineInFile = -1, [CallerFilePath] string sCallerFileName = "")
        {
            InstanceAsync();

            // Also matches the ERROR alias; Unknown goes through the switch checks like
            // Information.
            if (eSeverity == LOGSEVERITY.Error)
            {
                if (_instance != null)
                {
                    _instance.LogAsync(message, eSeverity, sCallerMethodName, iCallerLineInFile, sCallerFileName);
                }
                return;
            }
         
            // Both checks run on every call, so adding or removing the flag file takes effect with
            // the next message; the file check is skipped when the command-line switch is present.
            if (LogSwitch() || LogSwitchFile())
            {
                if (_instance != null)
                {
                    _instance.LogAsync(message, eSeverity, sCallerMethodName, iCallerLineInFile, sCallerFileName);
                }
            }
        }

        private static void InstanceAsync()
        {
            try
            {
                _instance = FileLogger.GetInstanceAsync();
            }
            catch (Exception ex)
            {
                // Unlike failures inside FileLogger, this exception reaches the caller of Log.
                throw new Exception("No FileLogger implementation found/registered", ex);
            }
        }

        private static bool LogSwitch()
        {  
            string sCommandLine = Environment.CommandLine;
            // Lowercasing first lets "-SDKLogTag" match too; the tag may appear anywhere, even
            // inside a longer argument.
            if (sCommandLine.ToLower().Contains(_logswitchcmdline))
            {
                return true;
            }
            return false;
        }

        private static bool LogSwitchFile()
        {
            var di = new DirectoryInfo(Environment.GetEnvironmentVariable("public") + "\\Evritra\\EvritraConnect\\");
            return File.Exists(di.FullName + _logswitchfile);
        }
    }
}
