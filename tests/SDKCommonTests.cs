/*
 * Checks the desktop SDK common library: the daily log file under the public folder, the platform
 * information packet, and a Version type that parses from the right. Log tests tag each line with
 * a fresh GUID so entries from earlier runs on the same day cannot satisfy them. They poll with
 * WaitFor because lines may reach the file after Log returns.
 */
using System;
using System.IO;
using Evritra.SDKCommon;
using Xunit;
using static Evritra.Tests.TestEnvironment;
using Version = Evritra.SDKCommon.Version;

namespace Evritra.Tests
{
    public class SDKCommonTests
    {
        // The folder as 011's FileLogger and Logger build it from %PUBLIC%.
        static string LogFolder => new DirectoryInfo(Environment.GetEnvironmentVariable("public") + "\\Evritra\\EvritraConnect\\").FullName;

        /// <summary>
        /// One file per day, named by two-digit year, month and day, so a test running across
        /// midnight would look in the new day's file.
        /// </summary>
        static string LogFile => LogFolder + string.Format("SDKLog_{0}.txt", DateTime.Now.ToString("yy_MM_dd"));

        internal static string ReadLog() => ReadShared(LogFile);

        [Fact]
        public void LoggerWritesErrorsAlwaysAndInformationOnlyWhenTheFlagFileExists()
        {
            var id = Guid.NewGuid().ToString("N");
            Logger.Log("info without switch " + id);
            Logger.Log("error " + id, LOGSEVERITY.Error);
            // Both Error and ERROR severities are written even without the flag file.
            Logger.Log("ERROR alias " + id, LOGSEVERITY.ERROR);
            Assert.True(WaitFor(() => ReadLog().Contains("ERROR alias " + id)));
            Assert.Contains("error " + id, ReadLog());
            // Information lines are dropped while the flag file is absent.
            Assert.DoesNotContain("info without switch " + id, ReadLog());

            var flag = LogFolder + "Evritra.EvritraConnect.SDKLogTag";
            // An empty file with this name in the log folder lets information lines through; it is
            // deleted in finally so other tests see it switched off.
            File.WriteAllText(flag, string.Empty);
            try
            {
                Logger.Log("info with switch " + id);
                Assert.True(WaitFor(() => ReadLog().Contains("info with switch " + id)));
            }
            finally
            {
                File.Delete(flag);
            }
        }

        [Fact]
        public void LinesLoggedWhileAnotherProgramHoldsTheFileAreWrittenOnceItIsFree()
        {
            var id = Guid.NewGuid().ToString("N");
            Logger.Log("before " + id, LOGSEVERITY.Error);
            // Waiting for this line also makes sure the file exists before FileMode.Open below,
            // which requires it.
            Assert.True(WaitFor(() => ReadLog().Contains("before " + id)));

            // Holds the log file with no sharing for half a second, so the logger cannot write to
            // it during that time.
            using (new FileStream(LogFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Logger.Log("while held " + id, LOGSEVERITY.Error);
                System.Threading.Thread.Sleep(500);
            }
            Logger.Log("after " + id, LOGSEVERITY.Error);

            Assert.True(WaitFor(() => ReadLog().Contains("after " + id)));
            // The line logged while the file was held must still appear once the file is free.
            Assert.Contains("while held " + id, ReadLog());
        }

        [Fact]
        public void PlatformInformationRoundTripsBehindADiscoveryHeader()
        {
            // The host name is the uid padded to 128 characters followed by the machine name, the
            // layout the two-argument constructor also builds.
            var info = new PlatformInformation(new Version(1, 2, 3, 4), new Version(2, 3, 4, 5), new Version(3, 4, 5, 6), new Version(10, 0, 1, 7),
                BrandType.Idea, DeviceType.Tablet, LanguageType.Ja, "uid-7".PadRight(128) + "Host-A");
            var buffer = new byte[4096];
            var bytes = PlatformInformationPacketHelper.GetBytes(info);
            // The packet is copied to offset 16 of a larger buffer, and Parse is given that
            // offset, so it must start reading there.
            Array.Copy(bytes, 0, buffer, 16, bytes.Length);

            var parsed = PlatformInformationPacketHelper.Parse(buffer, 4096, 16);

            foreach (var pair in new[] { Tuple.Create(info.DiscoveryProtocol, parsed.DiscoveryProtocol), Tuple.Create(info.TransferProtocol, parsed.TransferProtocol),
                                         Tuple.Create(info.SoftwareVersion, parsed.SoftwareVersion), Tuple.Create(info.OSVersion, parsed.OSVersion) })
                Assert.Equal(0, Version.Compare(pair.Item1, pair.Item2));
            Assert.Equal(BrandType.Idea, parsed.Brand);
            Assert.Equal(DeviceType.Tablet, parsed.DeviceType);
            Assert.Equal(LanguageType.Ja, parsed.Language);
            Assert.Equal(info.HostName, parsed.HostName);
        }

        [Fact]
        public void BriefPlatformInformationPadsTheUidTo128Characters()
        {
            var info = new PlatformInformation("uid-1", "Host-B");
            Assert.Equal("uid-1".PadRight(128) + "Host-B", info.HostName);
            Assert.True(info.Validate());
            Assert.Equal(info.HostName, PlatformInformationPacketHelper.Parse(PlatformInformationPacketHelper.GetBytes(info)).HostName);
        }

        [Fact]
        public void ParseRefusesABufferTooShortForTheFixedPart()
        {
            // A 96-byte buffer with data starting at 16 leaves 80 bytes, which Parse must reject
            // with ArgumentException as too short for the fixed part.
            Assert.Throws<ArgumentException>(() => PlatformInformationPacketHelper.Parse(new byte[96], 96, 16));
        }

        [Fact]
        public void ValidateRefusesPlatformInformationWithoutVersions()
        {
            var info = new PlatformInformation(null, null, null, null, BrandType.Think, DeviceType.Notebook, LanguageType.En, "host");
            Assert.False(info.Validate());
        }

        /// <summary>
        /// Missing leading parts become zero, so the last number is always the revision; a part
        /// that is not a number turns all four parts into zero.
        /// </summary>
        [Theory]
        [InlineData("1.2.3.4", 1, 2, 3, 4)]
        [InlineData("2.3.4", 0, 2, 3, 4)]
        [InlineData("3.4", 0, 0, 3, 4)]
        [InlineData("4", 0, 0, 0, 4)]
        [InlineData("1.x", 0, 0, 0, 0)]
        public void VersionParsesFromTheRight(string text, int major, int minor, int build, int revision)
        {
            var version = new Version(text);
            Assert.Equal(new[] { major, minor, build, revision }, new[] { version.Major, version.Minor, version.Build, version.Revision });
        }

        /// <summary>
        /// Compare returns 1, -1 or 0 from the first part that differs, in the order major, minor,
        /// build, revision.
        /// </summary>
        [Theory]
        [InlineData("2.0.0.0", "1.9.9.9", 1)]
        [InlineData("1.1.0.0", "1.2.0.0", -1)]
        [InlineData("1.1.2.0", "1.1.1.9", 1)]
        [InlineData("1.1.1.1", "1.1.1.2", -1)]
        [InlineData("1.1.1.1", "1.1.1.1", 0)]
        public void VersionCompareOrdersByMajorMinorBuildRevision(string left, string right, int expected)
        {
            Assert.Equal(expected, Version.Compare(new Version(left), new Version(right)));
        }
    }
}
