/*
 * Buffers formatted log records in a shared queue and writes them to disk from one background
 * task. The singleton constructor names the file from the date at construction and starts the
 * writer loop, which waits on an auto-reset event. Each LogAsync call formats a record, enqueues
 * it under the queue lock and sets the event. On waking, the writer drains the whole queue into a
 * list under the lock, then appends each line as UTF-8 and closes the file, so the file is open
 * only while a batch is written. LogAsync catches every exception, so logging never throws to its
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Evritra.SDKCommon
{
    class FileLogger 
    {
        /// <summary>
        /// Replaced in the constructor by a name built from the yy_MM_dd date pattern, so one
        /// logger instance keeps writing to the same file however long it runs.
        /// </summary>
        private readonly string _LogFileName = "Log.txt";
        /// <summary>
        /// Shared between every logging thread and the writer task; touched only while _QueueLock
        /// is held.
        /// </summary>
        private Queue<string> _queue = new Queue<string>();

        private FileLogger()
        {
            _LogFileName = GetFileName();
            // The loop inside never returns on its own, so the task is started and not awaited.
            WriteFileAsync();
        }

        static FileLogger _instance;
        static object _lock = new object();
        static object _QueueLock = new object();
        /// <summary>
        /// Several Set calls made before the writer wakes collapse into one wake-up, which is why
        /// the writer drains the whole queue each time, not one message.
        /// </summary>
        static AutoResetEvent _resetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check stops two threads that both saw null from building two loggers, each with
        /// its own writer task.
        /// </summary>
        public static FileLogger GetInstanceAsync()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new FileLogger();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// The Caller attributes fill in the calling method, line and source path at compile time
        /// when the caller leaves them out.
        /// </summary>
        public void LogAsync(string message, LOGSEVERITY eSeverity = LOGSEVERITY.Information, [CallerMemberName] string sCallerMethodName = "", [CallerLineNumber] int iCallerLineInFile = -1, [CallerFilePath] string sCallerFileName = "")
        {
            try
            {
                var strLogMessage = FormatLogRecord(message, eSeverity, sCallerMethodName, iCallerLineInFile, sCallerFileName);
                AddLogMessageToQueue(strLogMessage);
            }
            catch (Exception)
            {
            }
        }

        private string GetTimeStamp()
        {
            // Time of day only, with a colon before the milliseconds; the date lives in the file
            // name.
            return DateTime.Now.ToString("HH:mm:ss:fff");
        }

        private string GetFileName()
        {
            return string.Format("SDKLog_{0}.txt", DateTime.Now.ToString("yy_MM_dd"));
        }

        private string FormatLogRecord(string customMessage, LOGSEVERITY eSeverity, string sCallerMethodName, int iCallerLineInFile, string sCallerFileName)
        {
            // Keeps only the part after the last backslash; a path with no backslash is left
            // whole.
            var index = sCallerFileName.LastIndexOf('\\');
            if (index > -1)
                sCallerFileName = sCallerFileName.Substring(index + 1);

            // For example: "12:03:04:005: Error | text | Func:Run | Line:42 | File:Program.cs".
            // Each record carries its own CRLF, so the writer appends records back to back.
            return $"{GetTimeStamp()}: {eSeverity} | {customMessage} | Func:{sCallerMethodName} | Line:{iCallerLineInFile} | File:{ sCallerFileName}\r\n";
        }

        private Task WriteFileAsync()
        {
            return Task.Run(() =>
            {
                FileStream outStream = null;

                try
                {
                    // Folder under the path held by the "public" environment variable; Create does
                    // nothing if it already exists.
                    var di = new DirectoryInfo(Environment.GetEnvironmentVariable("public") + "\\Evritra\\EvritraConnect\\");
                    di.Create();
                    while (true)
                    {
                        // Blocks until AddLogMessageToQueue sets the event.
                        _resetEvent.WaitOne(Timeout.Infinite);
                        try
                        {
                            // Append mode creates the file when missing and otherwise writes at
                            // its end.
                            outStream  = new FileStream(di.FullName + _LogFileName, FileMode.Append);
                            List< string > messages;

                            // Copying out under the lock lets the slow file write run without
                            // holding it, so callers can keep enqueueing meanwhile.
                            lock (_QueueLock)
                            {
                                messages = new List< string >();
                                while (_queue.Count >= 1)
                                {
                                    messages.Add(_queue.Dequeue());
                                }
                            }
                       
                            foreach (string s in messages)
                            {
                                // GetBytes emits no byte order mark, whatever the constructor flag
                                // says.
                                var messageBytes = new UTF8Encoding(true).GetBytes(s);
                                outStream.Write(messageBytes, 0, messageBytes.Length);
                            }
                            outStream.Flush();
                            outStream.Close();
                            // Cleared so the catch and finally blocks see no open stream.
                            outStream = null;
                        }
                        catch (IOException)
                        {
                            // the file is busy: what is still queued is written with the next message
                            try { outStream?.Close(); } catch (IOException) { }
                            outStream = null;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Reached when an exception other than IOException leaves the loop and ends
                    // the task; a stream still open then is flushed and closed.
                    if (outStream != null)
                    {
                        outStream.Flush();
                        outStream.Close();
                    }
                }
            });
        }

        /// <summary>
        /// Returns false only if enqueueing or signalling throws; LogAsync ignores the result.
        /// </summary>
        private bool AddLogMessageToQueue(string strMessage)
        {
            try
            {
                lock (_QueueLock)
                {
                    _queue.Enqueue(strMessage);
                }
                // The message is enqueued before the event is set, so the woken writer always
                // finds it.
                _resetEvent.Set();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }

}
