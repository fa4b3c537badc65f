/*
 * Checks the UWP build of the SDK common library, which is referenced through the extern alias uwp
 * so its types do not clash with the desktop build's types of the same names. In this build the
 * packet is fifteen fixed bytes followed by the UTF-8 host name, Version parses from the left and
 * compares three parts, and the logger hands lines to registered UI command handlers. The last two
 * tests cover a second, differently named set of types and a log file in the app's local folder.
 */
extern alias uwp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using uwp::Evritra.SDKCommon;
using Version = uwp::Evritra.SDKCommon.Version;
using Windows.Storage;
using Xunit;
using static Evritra.Tests.TestEnvironment;

namespace Evritra.Tests
{
    public class SDKCommonUwpTests
    {
        /// <summary>
        /// Only the two protocol versions vary; the host name has a non-ASCII letter, so its UTF-8
        /// byte count differs from its character count.
        /// </summary>
        static PlatformInformation Info(string discovery, string transfer) =>
            new PlatformInformation(new Version(discovery), new Version(transfer), new Version("9.9.9.9"), new Version("10.0.1.7"), BrandType.Nec, DeviceType.Allinone, LanguageType.Ko, "Hôst-Z");

        [Fact]
        public void PlatformInformationPacksIntoFifteenBytesAndTheUtf8HostName()
        {
            var info = Info("1.2.3.4", "2.3.4.5");

            var bytes = PlatformInformationPacketHelper.GetBytes(info);

            // The 15 bytes are the four parts each of the discovery, transfer and OS versions,
            // then brand, device type and language; the software version is not in the packet.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 2, 3, 4, 5, 10, 0, 1, 7, 4, 4, 11 }.Concat(Encoding.UTF8.GetBytes("Hôst-Z")), bytes);
            // ByteCount must equal the length from GetBytes, counting the host name in UTF-8
            // bytes: 7 for the six characters here, so 22 in all.
            Assert.Equal(bytes.Length, PlatformInformationPacketHelper.PlatformInformationByteCount(info));
            var parsed = PlatformInformationPacketHelper.Parse(bytes);
            Assert.Equal("1.2.3.4|2.3.4.5|10.0.1.7", string.Join("|", new[] { parsed.DiscoveryProtocolVersion, parsed.TransferProtocolVersion, parsed.OSVersion }
                .Select(v => v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision)));
            Assert.Equal(new object[] { BrandType.Nec, DeviceType.Allinone, LanguageType.Ko, "Hôst-Z" }, new object[] { parsed.Brand, parsed.DeviceType, parsed.Language, parsed.HostName });
        }

        [Fact]
        public void ParseGivesNothingForNoBytesOrFewerThanFifteen()
        {
            // Parse returns null rather than throwing for a null buffer or one shorter than the 15
            // fixed bytes.
            Assert.Null(PlatformInformationPacketHelper.Parse(null));
            Assert.Null(PlatformInformationPacketHelper.Parse(new byte[14]));
        }

        [Theory]
        [InlineData("1.0.0.9", "1.1", true)]
        [InlineData("1.0", "0.9", false)]
        [InlineData("2.0", "1.0", false)]
        public void ValidateAcceptsProtocolVersionsOfTheSameMajor(string discovery, string transfer, bool valid)
        {
            Assert.Equal(valid, PlatformInformationPacketHelper.Validate(Info(discovery, transfer)));
        }

        [Fact]
        public void ValidateRefusesNothing()
        {
            Assert.False(PlatformInformationPacketHelper.Validate(null));
        }

        [Fact]
        public void VersionParsesFromTheLeftAndComparesMajorMinorBuild()
        {
            var version = new Version("1.2.3.4");
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { version.Major, version.Minor, version.Build, version.Revision });
            Assert.Equal("1.2.3.4", version.VersionString);

            Assert.Equal(1, Version.Compare(new Version("2.0"), new Version("1.9.9")));
            Assert.Equal(-1, Version.Compare(new Version("1.1.5"), new Version("1.2")));
            Assert.Equal(1, Version.Compare(new Version("1.2.3"), new Version("1.2.2.9")));
            Assert.Equal(0, Version.Compare(new Version("1.2.3.1"), new Version("1.2.3.2")));
        }

        [Fact]
        public void LoggerSendsErrorsAlwaysAndInformationOnlyWhenLoggingAll()
        {
            var lines = new List<string>();
            // Lines are added under a lock because the handler may be called from another thread.
            var handler = new UICommandHandler((text, style) => { lock (lines) lines.Add(style + ":" + text); return Task.CompletedTask; });
            Logger.RegistUICommandHandler(handler);
            try
            {
                // Setting the record-information tag alone still drops the information line here;
                // only LogAll lets it through.
                Assert.Equal("#########", Logger.LogSwitchTag);
                Logger.SetRecordInformationTag(true);
                Logger.Log("quiet info");
                // A multi-line message is split and each line is sent on its own with a CRLF
                // ending, so this one call gives two handler lines.
                Logger.Log("first\nsecond", LOGSEVERITY.Error);
                Assert.True(WaitFor(() => { lock (lines) return lines.Count == 2; }));

                Logger.LogAll = true;
                Logger.Log("loud info");
                Assert.True(WaitFor(() => { lock (lines) return lines.Count == 3; }));
                Assert.Equal(new[] { "Error:first\r\n", "Error:second\r\n", "Info:loud info\r\n" }, lines);
            }
            finally
            {
                // Resets LogAll and removes the handler so later tests start with information off
                // and no extra handler.
                Logger.LogAll = false;
                Logger.UnRegistUICommandHandler(handler);
            }
        }

        [Fact]
        public async Task EveryLineReachesTheHandlersWhileOthersRegister()
        {
            int lines = 0;
            bool done = false;
            var leading = new UICommandHandler((text, style) => Task.CompletedTask);
            var handler = new UICommandHandler((text, style) => { Interlocked.Increment(ref lines); return Task.CompletedTask; });
            Logger.RegistUICommandHandler(leading);
            Logger.RegistUICommandHandler(handler);
            // Registers and removes another handler in a loop while lines are logged, so delivery
            // must not miss a line or throw while the handler list changes.
            var churn = Task.Run(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    var other = new UICommandHandler((text, style) => Task.CompletedTask);
                    Logger.RegistUICommandHandler(other);
                    Logger.UnRegistUICommandHandler(other);
                }
            });
            try
            {
                for (int i = 0; i < 200; i++)
                    Logger.Log("error " + i, LOGSEVERITY.Error);

                // All 200 lines must reach the counting handler within five seconds.
                Assert.True(WaitFor(() => lines == 200, 5000));
            }
            finally
            {
                // Stops the churn loop and awaits it before the two handlers are removed.
                Volatile.Write(ref done, true);
                await churn;
                Logger.UnRegistUICommandHandler(leading);
                Logger.UnRegistUICommandHandler(handler);
            }
        }

        [Fact]
        public void GeneratedLoggerAppendsToTheLocalFolderLog()
        {
            var id = Guid.NewGuid().ToString("N");
            Logger2.SetRecordInformationTag(true);
            Logger2.Log("info " + id);
            Logger2.Log("error " + id, LogSeverity.Error);

            // The log lives in a Logs folder inside the app's local folder, one file per day,
            // named like the desktop log.
            var file = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Logs", string.Format("SDKLog_{0}.txt", DateTime.Now.ToString("yy_MM_dd")));
            Assert.True(WaitFor(() => ReadShared(file).Contains("error " + id)));
            // The information line appears because SetRecordInformationTag(true) was called; each
            // line has the form severity, bar, text.
            Assert.Contains("Information | info " + id, ReadShared(file));
        }

        [Fact]
        public void GeneratedPlatformInformationRoundTrips()
        {
            var info = new PlatformInformation2("uid-9", "host-9");

            var parsed = PlatformInformationPacketHelper2.Parse(PlatformInformationPacketHelper2.GetBytes(info));

            // The two-argument constructor builds the host name as the uid padded to 128
            // characters followed by the host.
            Assert.Equal("uid-9".PadRight(128) + "host-9", parsed.HostName);
            Assert.Equal(0, VersionNumber.Compare(info.OSVersion, parsed.OSVersion));
            // Brand, device type and language set by the two-argument constructor must survive the
            // round trip.
            Assert.Equal(new object[] { ManufacturerBrand.Think, DeviceKind.Notebook, LanguageCode.En }, new object[] { parsed.Brand, parsed.DeviceType, parsed.Language });
        }
    }
}
