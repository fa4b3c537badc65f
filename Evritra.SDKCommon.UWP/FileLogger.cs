/*
 * Appends timestamped log lines to a dated text file in a Logs folder under the app's local data,
 * through one shared instance. Callers on any thread format a line, push it onto a locked queue
 * and signal an auto-reset event. A single background work item, started by the constructor, waits
 * on that event, drains the queue under the same lock and writes outside it, so producers do not
 * wait on file I/O.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Foundation;
using Windows.System.Threading;

namespace Evritra.SDKCommon
{
    internal class FileLogger
    {
        /// <summary>
        /// Field initializers run before the constructor body, which replaces this value with the
        /// dated name from GetFileName.
        /// </summary>
        private readonly string _LogFileName = "Log.txt";

        private static object _lock = new Object();
        private static FileLogger _instance;

        private static object _QueueLock = new Object();
        private Queue<string> _queue = new Queue<string>();

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two racing first callers from each starting a writer loop.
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
        /// Several Set calls before the next WaitOne collapse into one wake-up, which is enough
        /// because each wake-up drains the whole queue; a Set during a drain only causes one extra
        /// pass over an empty queue.
        /// </summary>
        private static AutoResetEvent _resetEvent = new AutoResetEvent(false);

        private FileLogger()
        {
            // Computed once, so with the singleton a process running past midnight keeps writing
            // to the first day's file.
            _LogFileName = GetFileName();
            Windows.System.Threading.ThreadPool.RunAsync(WriteFileAsync);
        }

        /// <summary>
        /// The severity prints as the enum member's name; any failure is swallowed, so logging does
        /// not throw to the caller.
        /// </summary>
        public void LogAsync(string message, LogSeverity eSeverity = LogSeverity.Information)
        {
            try
            {
                var strMessage = GetTimeStamp() + ": " + eSeverity + " | " + message + "\r\n";
                AddLogMessageToQueue(strMessage);
            }
            catch (Exception) { }
        }

        private string GetTimeStamp()
        {
            return DateTime.Now.ToString("HH:mm:ss:fff");
        }

        private string GetFileName()
        {
            return string.Format("SDKLog_{0}.txt", DateTime.Now.ToString("yy_MM_dd"));
        }

        private string FormatLogRecord(string customMessage, LogSeverity eSeverity, string sCallerMethodName, int iCallerLineInFile, string sCallerFileName)
        {
            // A caller path ending in \src\Foo.cs becomes Foo.cs; a name with no backslash is kept
            // whole.
            var n = sCallerFileName.LastIndexOf('\\');
            if (n > -1)
            {
                sCallerFileName = sCallerFileName.Substring(n + 1);
            }

            return GetTimeStamp() + ": " + eSeverity + " | " + customMessage +
                    " | Func:" + sCallerMethodName + " | Line:" + iCallerLineInFile + " | File:" + sCallerFileName + "\r\n";
        }

        public async void WriteFileAsync(IAsyncAction operation)
        {
            DataWriter dataWriter = null;
            IOutputStream outStream = null;

            // Any exception while opening or writing leaves the loop for the cleanup in finally.
            try
            {

                StorageFolder localFolder = ApplicationData.Current.LocalFolder;
                StorageFolder logFolder = await localFolder.CreateFolderAsync("Logs", CreationCollisionOption.OpenIfExists);
                StorageFile file = await logFolder.CreateFileAsync(_LogFileName, CreationCollisionOption.OpenIfExists);

                // Open log file
                IRandomAccessStream randomAccess = await file.OpenAsync(FileAccessMode.ReadWrite);
                // Write to end of file
                outStream = randomAccess.GetOutputStreamAt(randomAccess.Size);
                dataWriter = new DataWriter(outStream);

                while (true)
                {
                    FileLogger._resetEvent.WaitOne();

                    var listOfMessage = new List<string>();
                    // Lines are copied out under the lock because await cannot run inside a lock,
                    // and so producers are not held up by the writes.
                    lock (FileLogger._QueueLock)
                    {
                        while (_queue.Count >= 1)
                        {
                            listOfMessage.Add(_queue.Dequeue());
                        }
                    }

                    foreach (var message in listOfMessage)
                    {
                        dataWriter.WriteString(message);
                        await dataWriter.StoreAsync();
                        await dataWriter.FlushAsync();
                    }
                    listOfMessage.Clear();
                }

            }
            catch (Exception) { }
            finally
            {
                // Detaching first lets the writer be disposed without closing the stream, which is
                // disposed on its own below.
                if (dataWriter != null)
                {
                    dataWriter.DetachStream();
                    dataWriter.Dispose();
                }
                if (outStream != null) outStream.Dispose();
            }
        }

        private bool AddLogMessageToQueue(string strMessage)
        {
            try
            {
                lock (_QueueLock)
                {
                    _queue.Enqueue(strMessage);
                }
                // Set comes after the enqueue, so the woken writer finds the line already queued.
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
