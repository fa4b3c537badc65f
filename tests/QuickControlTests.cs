/*
 * Runs xUnit checks on the QuickControl admin executable, the settings manager, the toast and
 * metrics helpers and the NFC interface, mostly against the real Windows registry and network
 * state. The admin tests start the executable either as a child process or by invoking its entry
 * point through reflection, then read the master service's Start value. The settings tests delete
 * the per-user settings key, the policy key and the installer key before and after each test, so
 * each DataManager sees a first run. Tests that write under HKEY_LOCAL_MACHINE need a process
 * allowed to write there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Evritra.TVT.CustomerFeedbackSDK;
using Microsoft.Win32;
using QuickControlCs;
using QuickControlToast;
using QuickControlUI;
using Xunit;
using Radio = Windows.Networking.Proximity.ProximityDevice;

namespace Evritra.Tests
{
    /// <summary>
    /// Checks what the admin commands do to the master service registration: a Start value of 2 is
    /// the Windows automatic start type and 4 is disabled.
    /// </summary>
    public class QuickControlAdminExecuterTests
    {
        /// <summary>
        /// Both tests delete this whole subtree when they finish, so a later run never sees an old
        /// Start value.
        /// </summary>
        const string MasterServiceKey = @"SYSTEM\CurrentControlSet\Services\QuickControlMasterSvc";

        /// <summary>
        /// Gives null when the key is absent, so an assertion against 2 or 4 fails instead of
        /// throwing when the service was never registered.
        /// </summary>
        static object MasterStartType()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(MasterServiceKey))
                return key?.GetValue("Start");
        }

        [Fact]
        public void StartCommandMakesTheMasterServiceAutomatic()
        {
            try
            {
                // Starts the executable under mono from the test's base directory so it is found
                // by its bare file name; the test then waits at most 20 seconds for it to exit.
                var run = Process.Start(new ProcessStartInfo("mono", "QuickControlAdminExecuter.exe -start") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
                Assert.True(run.WaitForExit(20000));
                Assert.Equal(2, MasterStartType());
            }
            finally
            {
                // With throwOnMissingSubKey set to false, cleanup does not throw when the run
                // never created the key.
                Registry.LocalMachine.DeleteSubKeyTree(MasterServiceKey, false);
            }
        }

        [Fact]
        public void StartRunsTheServiceAndStopStopsItAndDisablesTheMaster()
        {
            // Loads the executable's assembly in-process and takes its Main, so each command runs
            // as a plain argument array without a child process.
            var main = Assembly.Load("QuickControlAdminExecuter").EntryPoint;
            var service = new ServiceController("QuickControlService");
            try
            {
                // The string array is wrapped in an object array because Main takes one string[]
                // parameter; passed bare, it would be read as the whole argument list.
                main.Invoke(null, new object[] { new[] { "-start" } });
                Assert.Equal(ServiceControllerStatus.Running, service.Status);
                Assert.Equal(2, MasterStartType());

                // Restart must leave the same observable state as start: service running and
                // master still automatic.
                main.Invoke(null, new object[] { new[] { "-restart" } });
                Assert.Equal(ServiceControllerStatus.Running, service.Status);
                Assert.Equal(2, MasterStartType());

                // Stop is the only one of the three commands expected to change the Start value,
                // setting it from 2 to 4 while the service stops.
                main.Invoke(null, new object[] { new[] { "-stop" } });
                Assert.Equal(ServiceControllerStatus.Stopped, service.Status);
                Assert.Equal(4, MasterStartType());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(MasterServiceKey, false);
            }
        }
    }

    /// <summary>
    /// xUnit calls Dispose after each test and the constructor calls it too, so every test starts
    /// and ends without the three keys.
    /// </summary>
    public class DataManagerTests : IDisposable
    {
        const string SettingsKey = @"Software\Evritra\QuickControl";
        const string PolicyKey = @"SOFTWARE\Policies\Evritra\QuickControl";
        /// <summary>
        /// On 64-bit Windows the installer values are read from the Wow6432Node path, the view that
        /// 32-bit installers write to.
        /// </summary>
        static readonly string InstallerKey = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\Evritra\QuickControl" : @"SOFTWARE\Evritra\QuickControl";

        public DataManagerTests() => Dispose();

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(InstallerKey, false);
        }

        /// <summary>
        /// Returns the raw stored value, or null if the key is gone, so tests see the registry type
        /// itself: int for DWORD, byte[] for binary.
        /// </summary>
        static object Setting(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(SettingsKey))
                return key?.GetValue(name);
        }

        [Fact]
        public void FirstRunWritesTheDefaultsAndReadsThemBack()
        {
            var manager = new DataManager();
            // GetData on an empty key writes the defaults; the first four asserts read them
            // straight from the registry before the properties are checked.
            manager.GetData();

            Assert.Equal(1, Setting("QUICKCONTROL_ENABLED"));
            Assert.Equal(new byte[0], Setting("PASSWORD"));
            Assert.Equal(0, Setting("METRICS_ENABLED"));
            Assert.Equal(1, Setting("INITIAL_RUN"));
            Assert.True(manager.QuickControl_Enabled);
            Assert.Equal(string.Empty, manager.Password);
            Assert.False(manager.Metrics_Enabled);
            Assert.True(manager.Initial_Run);
            Assert.Equal(Dns.GetHostName(), manager.MachineName);
        }

        [Fact]
        public void GroupPolicyValuesShowAndAbsentOnesAreNotConfigured()
        {
            var manager = new DataManager();
            manager.GetData();
            // With no policy key, the policy-backed properties read as enabled, port editing
            // allowed, port 0 and metrics not configured.
            Assert.True(manager.QuickControl_Enabled_ByGP);
            Assert.True(manager.PortEditting_Enabled);
            Assert.Equal(0, manager.Port_ByGP);
            Assert.Equal(DataManager.Metrics_Status.NOT_CONFIGURED, manager.Metrics_ByGP);

            using (var policy = Registry.LocalMachine.CreateSubKey(PolicyKey))
            {
                policy.SetValue("QUICKCONTROL_ENABLED", 0, RegistryValueKind.DWord);
                policy.SetValue("PORT_EDITTING_ENABLED", 0, RegistryValueKind.DWord);
                policy.SetValue("PORT", 7000, RegistryValueKind.DWord);
                policy.SetValue("METRICS_ENABLED", 1, RegistryValueKind.DWord);
            }
            // GetData is called again so the policy values written above are read into the same
            // instance.
            manager.GetData();
            Assert.False(manager.QuickControl_Enabled_ByGP);
            Assert.False(manager.PortEditting_Enabled);
            Assert.Equal(7000, manager.Port_ByGP);
            Assert.Equal(DataManager.Metrics_Status.ENABLED, manager.Metrics_ByGP);
        }

        [Fact]
        public void PasswordIsStoredEncryptedAndReadBack()
        {
            // Setting Password on a new instance stores it at once; the instance itself is then
            // dropped.
            new DataManager { Password = "secret" };

            var stored = (byte[])Setting("PASSWORD");
            // PASSWORD_LENGTH must equal the byte count of the stored blob, not the length of the
            // plain text.
            Assert.Equal(stored.Length, Setting("PASSWORD_LENGTH"));
            // Decodes the blob as both UTF-16 and UTF-8, so the plain text is caught whichever
            // encoding it might be stored in.
            Assert.DoesNotContain("secret", Encoding.Unicode.GetString(stored) + Encoding.UTF8.GetString(stored));
            var manager = new DataManager();
            manager.GetData();
            Assert.Equal("secret", manager.Password);
        }

        [Fact]
        public void PortIs5366WhenFreeElseTheFirstFreePortFrom1024()
        {
            // Reading Port on a fresh key picks 5366 when it is free and also writes it back.
            Assert.Equal(5366, new DataManager().Port);
            Assert.Equal(5366, Setting("PORT"));

            // Removes the stored port so the next instance has to choose one again.
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey);
            var taken = new TcpListener(IPAddress.Loopback, 5366);
            taken.Start();
            try
            {
                Assert.False(DataManager.CheckPortAvailability(5366));
                // The expected port is the first of 1024 to 2023 that the helper reports unbound;
                // if 1024 and 1025 are bound, it is 1026.
                var expected = Enumerable.Range(1024, 1000).First(port => !ConnectSdkPeer.IsBound(port));
                Assert.Equal(expected, new DataManager().Port);
                Assert.Equal(expected, Setting("PORT"));
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void SettersPersistAcrossInstances()
        {
            // Each setter stores its value on assignment; the second instance sees the values only
            // after GetData.
            new DataManager { QuickControl_Enabled = false, ConnectionStatus = true, Metrics_Enabled = true, Initial_Run = false, Port = 6001 };

            var manager = new DataManager();
            manager.GetData();
            Assert.False(manager.QuickControl_Enabled);
            Assert.True(manager.ConnectionStatus);
            Assert.True(manager.Metrics_Enabled);
            Assert.False(manager.Initial_Run);
            Assert.Equal(6001, manager.Port);
        }

        [Fact]
        public void ProductInfoAndAppLinksComeFromTheInstallerKey()
        {
            using (var installer = Registry.LocalMachine.CreateSubKey(InstallerKey))
            {
                installer.SetValue("Version", "2.1.0");
                installer.SetValue("Build ID", "B42");
                installer.SetValue("GooglePlayLink", "https://play.example/qc");
                installer.SetValue("AppleStoreLink", "https://apps.example/qc");
            }
            var manager = new DataManager();
            // Product info and app links load through separate calls, so both run before any
            // property is read.
            manager.GetProductInfo();
            manager.GetAppLinks();

            Assert.Equal("2.1.0", manager.Version);
            Assert.Equal("B42", manager.Build_ID);
            Assert.Equal("https://play.example/qc", manager.GooglePlay_Link);
            Assert.Equal("https://apps.example/qc", manager.AppleStore_Link);
        }

        [Fact]
        public void MissingAppLinkRaisesTheErrorEventAndStaysEmpty()
        {
            var manager = new DataManager();
            int errors = 0;
            // Each missing link raises Error once, so with neither link in the installer key the
            // count is 2.
            manager.Error += () => errors++;

            manager.GetAppLinks();

            Assert.Equal(2, errors);
            Assert.Equal(string.Empty, manager.GooglePlay_Link);
            Assert.Equal(string.Empty, manager.AppleStore_Link);
        }

        [Fact]
        public void IPAddressIsThatOfAnEthernetOrWiFiAdapterWithItsMacAddress()
        {
            var manager = new DataManager();

            // Single needs exactly one up Ethernet or Wi-Fi adapter carrying the reported address;
            // no match or several matches fail the test.
            var adapter = NetworkInterface.GetAllNetworkInterfaces().Single(a => a.OperationalStatus == OperationalStatus.Up
                && (a.NetworkInterfaceType == NetworkInterfaceType.Ethernet || a.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                && a.GetIPProperties().UnicastAddresses.Any(u => u.Address.ToString() == manager.IPAddress));
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(manager.IPAddress).AddressFamily);
            // The MAC address is expected as upper-case hex bytes joined by colons, so bytes 0x0A
            // and 0x1B give 0A:1B.
            Assert.Equal(string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))), manager.MacAddres);
        }
    }

    public class QuickControlCsTests
    {
        [Fact]
        public void ToastIsShownAndClosedOnItsHandler()
        {
            // Initialize returns 0 on success; showing and closing are then checked through the
            // handler's IsShown flag.
            Assert.Equal(0, ToastNotifier.Initialize());
            ToastNotifier.ShowToast();
            Assert.True(ToastHandler.IsShown);
            ToastNotifier.CloseToast();
            Assert.False(ToastHandler.IsShown);
        }

        [Fact]
        public void MetricsReachTheAnalyticsServiceOnlyWhileEnabled()
        {
            // Captured once and compared at the end, so this must be the agent's live list of sent
            // events.
            var sent = OmnitureMetricCollectionAgent.Sent;
            MetricsCollector.LogMetric(MetricsCollector.MetricType.NfcConnection);
            // Metrics start disabled, so the first log sends nothing.
            Assert.Empty(sent);

            MetricsCollector.EnableMetrics();
            MetricsCollector.LogMetric(MetricsCollector.MetricType.NfcConnection);
            MetricsCollector.LogMetric(MetricsCollector.MetricType.ApplicationName, "Slides");
            MetricsCollector.DisableMetrics();
            // Logged after DisableMetrics, so it must not appear among the expected entries.
            MetricsCollector.LogMetric(MetricsCollector.MetricType.ManualConnection);

            // Only the two metrics logged between enabling and disabling arrive; the application
            // name is carried inside the second entry's text.
            Assert.Equal(new[] { Tuple.Create("QuickControl", "Mobile Device", "NFC tapped"), Tuple.Create("QuickControl", "Application Selector (Slides)", "Application") }, sent);
        }
    }

    /// <summary>
    /// The collection makes xUnit run this class one at a time with any other class in the same
    /// collection, since they share the radio and SDK ports.
    /// </summary>
    [Collection("Radio and SDK ports")]
    public class QuickControlNfcTests
    {
        [Fact]
        public void NfcInterfaceGetsNoCallbackFromTheLicensedNfcLib()
        {
            var callbacks = 0;
            // Both handlers bump one counter through Interlocked, as callbacks could arrive on
            // another thread.
            NfcInterface.ReceiveHandler onReceive = (data, len) => Interlocked.Increment(ref callbacks);
            NfcInterface.PublishHandler onPublish = (id, code) => Interlocked.Increment(ref callbacks);
            // The callbacks are set before Initialize, so none can arrive before they are in
            // place.
            NfcInterface.SetReceiveCallback(ref onReceive);
            NfcInterface.SetPublishCallback(ref onPublish);
            var payload = Encoding.UTF8.GetBytes("quick control pairing");

            Assert.Equal(0, NfcInterface.Initialize());
            NfcInterface.Publish(payload, (uint)payload.Length);
            var record = NfcLibWinRTTests.Ndef("application/vnd.evritra.quickcontrol", payload);
            // Taps the NDEF record on the proximity device and checks, comparing by content, that
            // the published record is not among what comes back.
            Assert.DoesNotContain(record, Radio.Tap(record), new NfcLibWinRTTests.ByteArrayComparer());
            NfcInterface.Close();

            // Waits half a second after Close so a late callback would still be counted.
            Thread.Sleep(500);
            Assert.Equal(0, callbacks);
        }
    }
}
