/*
 * Tests the NFC libraries and the NFC dispatch service against the simulated proximity radio.
 * NfcLibWinRTTests builds NDEF MIME records as a peer would send them and checks subscriptions,
 * one-shot publications, timeouts, capacity limits and tag queries. NfcLibTests checks that calls
 * from an unsigned caller are refused and that encryption round-trips. NalServiceTests checks that
 * a tap launches the executable registered under the app path key, and that the service process
 * stays up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xunit;
using static Evritra.Tests.TestEnvironment;
using Radio = Windows.Networking.Proximity.ProximityDevice;
using WinRT = NfcLibWinRT.NFC;

namespace Evritra.Tests
{
    /// <summary>Every test that touches the simulated NFC radio or the SDK's ports runs in this collection.</summary>
    [CollectionDefinition("Radio and SDK ports", DisableParallelization = true)]
    public class RadioAndPorts
    {
    }

    [Collection("Radio and SDK ports")]
    public class NfcLibWinRTTests
    {
        /// <summary>An NDEF MIME record as a peer device sends it.</summary>
        internal static byte[] Ndef(string type, byte[] payload)
        {
            // A payload of up to 255 bytes uses the short-record header with a one-byte length.
            // Longer ones use 0xC2 with a four-byte length, reversed to big-endian on a
            // little-endian host; 600 bytes becomes 00 00 02 58.
            var head = payload.Length <= 255
                ? new byte[] { 0xD2, (byte)type.Length, (byte)payload.Length }
                : new byte[] { 0xC2, (byte)type.Length }.Concat(BitConverter.GetBytes(payload.Length).Reverse()).ToArray();
            return head.Concat(Encoding.ASCII.GetBytes(type)).Concat(payload).ToArray();
        }

        [Fact]
        public void QuickCastTapDeliversExactlyThePayloadUntilUnsubscribed()
        {
            var nfc = new WinRT();
            var received = new List<Tuple<WinRT.AppID, byte[], uint>>();
            // The handler is given the app id, the payload and its length, and every delivery is
            // recorded in order.
            Assert.Equal(WinRT.ERROR_SUCCESS, nfc.SubscribeForData(WinRT.AppID.QuickCast, (id, data, len) => received.Add(Tuple.Create(id, data, len))));
            var shortPayload = Encoding.UTF8.GetBytes("short quickcast");
            var longPayload = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();

            Radio.Tap(Ndef("application/vnd.evritra.quickcast", shortPayload));
            Radio.Tap(Ndef("application/vnd.evritra.quickcast", longPayload));
            // A record of another app's MIME type must not reach the QuickCast subscription.
            Radio.Tap(Ndef("application/vnd.evritra.quickdisplay", shortPayload));
            Assert.Equal(WinRT.ERROR_SUCCESS, nfc.UnSubscribeForData(WinRT.AppID.QuickCast));
            // This tap comes after the unsubscribe, so only the first two taps may be delivered.
            Radio.Tap(Ndef("application/vnd.evritra.quickcast", shortPayload));

            Assert.Equal(2, received.Count);
            Assert.Equal(WinRT.AppID.QuickCast, received[0].Item1);
            Assert.Equal(shortPayload, received[0].Item2);
            Assert.Equal((uint)shortPayload.Length, received[0].Item3);
            // The 600-byte payload went through the long-record header and must arrive intact.
            Assert.Equal(longPayload, received[1].Item2);
            Assert.Equal(600u, received[1].Item3);
        }

        [Fact]
        public void PublishedRecordIsHandedToTheTappingPeerAndReportedSent()
        {
            var nfc = new WinRT();
            var callbacks = new List<Tuple<long, int>>();
            nfc.RegisterPublishDataCallback((id, code) => { lock (callbacks) callbacks.Add(Tuple.Create(id, code)); });
            var data = Encoding.UTF8.GetBytes("control me");

            Assert.Equal(WinRT.ERROR_SUCCESS, nfc.PublishData(WinRT.AppID.QuickControl, WinRT.PublishTo.NfcDevice, data, (uint)data.Length, out long publishId, 60));
            // A tap with no data stands for a peer device reading what is published.
            var sent = Radio.Tap(null);

            Assert.Contains(Ndef("application/vnd.evritra.quickcontrol", data), sent, new ByteArrayComparer());
            // The publication reports success exactly once, under the id returned by PublishData.
            Assert.Equal(new[] { Tuple.Create(publishId, WinRT.CALLBACK_PUBLISH_SUCCESS) }, callbacks);
            // The record is gone from a second tap, so a device publication is handed out only
            // once.
            Assert.DoesNotContain(Ndef("application/vnd.evritra.quickcontrol", data), Radio.Tap(null), new ByteArrayComparer());
        }

        [Fact]
        public void UntappedPublicationTimesOutAndACancelledOneReportsNothing()
        {
            var nfc = new WinRT();
            var callbacks = new List<Tuple<long, int>>();
            nfc.RegisterPublishDataCallback((id, code) => { lock (callbacks) callbacks.Add(Tuple.Create(id, code)); });
            var data = new byte[] { 1, 2, 3 };

            // Nothing taps a device, so this publication can only end by timing out.
            nfc.PublishData(WinRT.AppID.QuickCast, WinRT.PublishTo.NfcDevice, data, 3, out long timedOut, 1);
            nfc.PublishData(WinRT.AppID.QuickDisplay, WinRT.PublishTo.StaticTag, data, 3, out long cancelled, 1);
            // A cancelled publication must never call back.
            Assert.Equal(WinRT.ERROR_SUCCESS, nfc.CancelPublishData(cancelled));

            Assert.True(WaitFor(() => { lock (callbacks) return callbacks.Count > 0; }, 5000));
            // A writeable tag of 1024 bytes must not receive the cancelled static-tag record.
            Assert.DoesNotContain(Ndef("application/vnd.evritra.quickdisplay", data), Radio.TapWriteableTag(1024), new ByteArrayComparer());
            // Leaves time for any stray callback from the cancelled publication before the exact
            // list is compared.
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(new[] { Tuple.Create(timedOut, WinRT.CALLBACK_PUBLISH_TIME_OUT) }, callbacks);
        }

        [Fact]
        public void PublishRefusesMismatchedLengthAndDataOverTheRadioCapacity()
        {
            var nfc = new WinRT();
            Assert.Equal(WinRT.ERROR_SUCCESS, nfc.QueryNfcDeviceInfo(out uint capacity));
            // The reported capacity comes straight from the radio's MaxMessageBytes.
            Assert.Equal(Radio.GetDefault().MaxMessageBytes, capacity);

            // A declared length of 5 for a 4-byte array is refused as a mismatch.
            Assert.Equal(WinRT.ERROR_ARRAY_LENGTH_MISMATCH, nfc.PublishData(WinRT.AppID.QuickCast, WinRT.PublishTo.NfcDevice, new byte[4], 5, out long id, 60));
            // An array of exactly capacity bytes is already refused, so the usable size is below
            // the reported capacity.
            Assert.Equal(WinRT.ERROR_INPUT_ARRAY_LENGTH_MORETHAN_DEVICE_CAPACITY,
                nfc.PublishData(WinRT.AppID.QuickCast, WinRT.PublishTo.NfcDevice, new byte[capacity], capacity, out id, 60));
        }

        [Fact]
        public void TagInfoIsKnownOnlyOnceAWriteableTagReportedItsSize()
        {
            var nfc = new WinRT();
            // Before any tag has been tapped, the query fails with the not-found code.
            Assert.Equal(WinRT.ERROR_NFC_TAG_NOT_FOUND_TO_QUERY, nfc.QueryNfcTagInfo(out WinRT.NfcTagInfo info));

            Radio.TapWriteableTag(716);

            Assert.Equal(WinRT.ERROR_SUCCESS, nfc.QueryNfcTagInfo(out info));
            // The size comes from the writeable tag tapped above.
            Assert.Equal(716, info.MaxWriteableSize);
        }

        internal class ByteArrayComparer : IEqualityComparer<byte[]>
        {
            public bool Equals(byte[] x, byte[] y) => x.SequenceEqual(y);
            /// <summary>
            /// Hashing by length agrees with Equals, because equal sequences always have equal
            /// lengths.
            /// </summary>
            public int GetHashCode(byte[] obj) => obj.Length;
        }
    }

    [Collection("Radio and SDK ports")]
    public class NfcLibTests
    {
        [Fact]
        public void EveryGuardedCallRefusesACallerNotSignedByEvritra()
        {
            var nfc = new NfcLib.NFC();
            // Every guarded member, including CancelPublishData given the id left by the refused
            // publish, returns this same code.
            const int notSigned = NfcLib.NFC.ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            var data = new byte[] { 1 };

            Assert.Equal(notSigned, nfc.RegisterPublishDataCallback((id, code) => { }));
            Assert.Equal(notSigned, nfc.SubscribeForData(NfcLib.NFC.AppID.QuickControl, (app, d, len) => { }));
            Assert.Equal(notSigned, nfc.UnSubscribeForData(NfcLib.NFC.AppID.QuickControl));
            Assert.Equal(notSigned, nfc.PublishData(NfcLib.NFC.AppID.QuickControl, NfcLib.NFC.PublishTo.NfcDevice, data, 1, out long publishId));
            Assert.Equal(notSigned, nfc.CancelPublishData(publishId));
            Assert.Equal(notSigned, nfc.QueryNfcTagInfo(out NfcLib.NFC.NfcTagInfo info));
            Assert.Equal(notSigned, nfc.QueryNfcDeviceInfo(out uint capacity));
        }

        [Fact]
        public void EncryptThenDecryptWithTheSameKeyGivesTheDataBack()
        {
            var nfc = new NfcLib.NFC();
            var data = Encoding.UTF8.GetBytes("pairing secret");

            var encrypted = nfc.Encrypt(data, "key one");

            Assert.NotEqual(data, encrypted);
            Assert.Equal(data, nfc.Decrypt(encrypted, "key one"));
            // Decrypting with a different key must not give back the original data.
            Assert.NotEqual(data, nfc.Decrypt(encrypted, "key two"));
        }
    }

    [Collection("Radio and SDK ports")]
    public class NalServiceTests
    {
        /// <summary>
        /// The default value of this registry key holds the executable path that the dispatcher
        /// looks up.
        /// </summary>
        const string AppPathKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\QuickCast.exe";

        [Fact]
        public void QuickCastTapStartsTheRegisteredQuickCastWithThePayload()
        {
            var folder = Path.Combine(Public, "quickcast-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var quickCast = Path.Combine(folder, "QuickCast.sh");
            // The script writes each argument followed by | into a file named after itself with
            // .args appended, so the test can read what it was started with.
            File.WriteAllText(quickCast, "#!/bin/sh\nprintf '%s|' \"$@\" > \"$0.args\"\n");
            Process.Start("chmod", "+x " + quickCast).WaitForExit();
            new NalService.NfcDispatcher();
            // The quotes in the payload let the test check how the argument is passed on.
            var tap = NfcLibWinRTTests.Ndef("application/vnd.evritra.quickcast", Encoding.UTF8.GetBytes("share \"photo.jpg\""));

            Registry.LocalMachine.DeleteSubKeyTree(AppPathKey, false);
            NFPdriverInterface.ProximityDevice.Tap(tap); // no QuickCast installed: the not-found message, which WPF shows
            using (var key = Registry.LocalMachine.CreateSubKey(AppPathKey))
                key.SetValue(null, quickCast);
            try
            {
                // Registering the key after the first tap shows that the path is looked up on each
                // tap.
                NFPdriverInterface.ProximityDevice.Tap(tap);
                Assert.True(WaitFor(() => File.Exists(quickCast + ".args") && File.ReadAllText(quickCast + ".args").Length > 0));
                // The executable gets two arguments, nfc and the payload as one argument with its
                // quotes gone.
                Assert.Equal("nfc|share photo.jpg|", File.ReadAllText(quickCast + ".args"));

                // the reader is unplugged and plugged in again: taps are still handled
                File.Delete(quickCast + ".args");
                NFPdriverInterface.NfcDeviceNotify.Notify(false);
                NFPdriverInterface.NfcDeviceNotify.Notify(true);
                NFPdriverInterface.ProximityDevice.Tap(tap);
                Assert.True(WaitFor(() => File.Exists(quickCast + ".args") && File.ReadAllText(quickCast + ".args").Length > 0));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(AppPathKey, false);
            }
        }

        [Fact]
        public void TheServiceStartsAndKeepsRunning()
        {
            var service = Process.Start(new ProcessStartInfo("mono", "NalService.exe") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                // WaitForExit returning false means the process was still running after 3 seconds.
                Assert.False(service.WaitForExit(3000));
            }
            finally
            {
                // Kill runs whatever happens, so no service process outlives the test.
                service.Kill();
            }
        }
    }
}
