/*
 * A static logger that sends each message to every registered UICommandHandler on a background
 * task. Both Log overloads go through _Log, which always passes errors and passes other severities
 * only when LogAll is set. It tags a message with the style "Error" or "Info" and, when
 * DetailRequired is set, also writes the caller's location for errors. Handlers are added and
 * removed under a lock on the shared list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Evritra.SDKCommon
{
    public sealed class Logger
    {
        static Logger()
        {
            // The handler list is created here and is also the lock object for every access to it.
            UICommands = new List<UICommandHandler>();
        }

        private static void WriteLog(string log, string style = "")
        {
            if(log == null)
            {
                return;
            }
            // Log returns before any handler runs.
            var task = Task.Run(async () =>
            {
                var lines = log.Split('\n');
                List<UICommandHandler> handlers;
                // The handlers are copied under the lock, so registration changes during a
                // dispatch don't affect that dispatch, and Execute runs without the lock held.
                lock (UICommands) handlers = new List<UICommandHandler>(UICommands);
                foreach (var t in lines)
                {
                    // "a\nb" gives each handler "a\r\n" and then "b\r\n". The async lambda is not
                    // awaited by ForEach, so the next Execute starts before the previous one
                    // finishes.
                    handlers.ForEach(async x => await x.Execute(t + "\r\n", style));
                }
            });
        }

        internal static void RegistUICommandHandler(UICommandHandler handler)
        {
            lock (UICommands) UICommands.Add(handler);
        }

        internal static void UnRegistUICommandHandler(UICommandHandler handler)
        {
            lock (UICommands) UICommands.Remove(handler);
        }

        internal static bool LogAll { get; set; }
        internal static bool DetailRequired { get; set; } = false;

        private static bool DebugShouldLog(LOGSEVERITY eSeverity)
        {
            // Unknown, Information and Reserved pass only when LogAll is set.
            return LogAll || (eSeverity == LOGSEVERITY.Error);
        }

        public static string LogSwitchTag
        {
            get { return m_sLogSwitchTag; }
        }
        
        private static string m_sLogSwitchTag = "#########";
        private static Boolean m_bRecordInfoTag = true;

        static List<UICommandHandler> UICommands = null;

        public static void Log(string message)
        {
            _Log(message, LOGSEVERITY.Information);
        }

        public static void Log(string message, LOGSEVERITY eSeverity)
        {
            _Log(message, eSeverity);
        }

        public static void SetRecordInformationTag(bool bRecordInfoTag)
        {
            m_bRecordInfoTag = bRecordInfoTag;
        }

        private static void _Log(string message, LOGSEVERITY eSeverity)
        {
            if (message != null && DebugShouldLog(eSeverity))
            {
                // Every non-Error severity, including Unknown, is styled "Info".
                if (eSeverity == LOGSEVERITY.Error)
                {
                    WriteLog(message, "Error");
                }
                else
                {
                    WriteLog(message, "Info");
                }
                if (eSeverity == LOGSEVERITY.Error && DetailRequired)
                {
                    System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(true);
                    // Frame 0 is _Log, frame 1 is the public Log overload and frame 2 is that
                    // overload's caller.
                    StackFrame frame = stackTrace.GetFrame(2);

                    System.Type declaringType = frame.GetMethod().DeclaringType;

                    System.Reflection.MethodBase methodBase = frame.GetMethod();

                    string file = frame.GetFileName();
                    string funcName = declaringType == null ? methodBase.Name :
                            string.Format("{0}::{1}", declaringType.Name, methodBase.Name);
                    // This is 0 when no line information is available for the frame.
                    int line = frame.GetFileLineNumber();
                    var sErrorMessage = $"LogError : {funcName} FagileLine:{line} \nDetail:{message}\r\n";
                    WriteLog(sErrorMessage, "Error");
                }
            }
        }
    }
}
