using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler recognises this attribute by its full name. Declaring it lets Init run at
    /// module load where the framework lacks the type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Evritra.Tests
{
    /// <summary>Points the product's settings at this machine before any test runs.</summary>
    static class TestEnvironment
    {
        // %PUBLIC%, one folder down, so that what the code builds from it ("<public>\Evritra\...") stays in this run's folder.
        public static readonly string Public = Path.Combine(Path.GetTempPath(), "evritra-tests-" + Guid.NewGuid().ToString("N"), "public");

        /// <summary>
        /// This runs before any test, so no code reads %PUBLIC% before it is redirected.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Public);
            // Only this process sees the change; the machine's own setting is untouched.
            Environment.SetEnvironmentVariable("public", Public);
            Environment.SetEnvironmentVariable("EVRITRA_BROADCAST_ADDRESS", "127.0.0.2");
        }

        /// <summary>What a log file holds so far (empty while it is missing), read beside the logger that writes it.</summary>
        public static string ReadShared(string path)
        {
            try
            {
                // FileShare.ReadWrite lets reading go on while the logger holds the file open for
                // writing.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return new StreamReader(stream).ReadToEnd();
            }
            catch (IOException) { return string.Empty; }
        }

        /// <summary>Waits until the condition holds, or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                // The deadline is checked only after a failed condition, so one that holds late
                // still returns true.
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
