/*
 * Exercises the SDK's peer finder over loopback. It covers UDP discovery and its acknowledgements,
 * TCP data and control links with heartbeats, incoming connection requests, NFC trigger exchange
 * over the simulated radio, the native socket interface and disposal. Each test plays the remote
 * peer itself. It builds packets with the ConnectSdkPeer helpers, opens listeners and UDP clients
 * from TestEnvironment, and checks what the shared Finder sends, returns or raises as events.
 * Every test that attaches a Finder handler detaches it in a finally block. Most also disconnect
 * peers or stop listeners there, because the finder and ports carry over to the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ConnectSDKInterface;
using Evritra.ConnectSDK;
using Evritra.ConnectSDK.Trigger;
using Xunit;
using static Evritra.Tests.ConnectSdkPeer;
using static Evritra.Tests.TestEnvironment;
using Radio = Windows.Networking.Proximity.ProximityDevice;

namespace Evritra.Tests
{
    /// <summary>
    /// Joins the collection defined with DisableParallelization, so these tests never run at the
    /// same time as the NFC tests that share the radio and ports.
    /// </summary>
    [Collection("Radio and SDK ports")]
    public class ConnectSdkTests
    {
        static SelnotraPeerInformation Peer(string ip = "127.0.0.2") => new SelnotraPeerInformation { IPAddress = ip, Type = SelnotraPeerType.IPSubnet };

        /// <summary>
        /// Returns true only when the connect fails with ConnectionRefused, which is how the tests
        /// tell that nothing listens on a port. A successful connect and every other socket error
        /// both give false, and exceptions other than SocketException propagate.
        /// </summary>
        static bool Refused(int port)
        {
            try
            {
                new TcpClient().Connect(IPAddress.Loopback, port);
                return false;
            }
            catch (SocketException ex)
            {
                return ex.SocketErrorCode == SocketError.ConnectionRefused;
            }
        }

        [Fact]
        public void StartOpensDiscoveryAndBothListenersAndStopClosesTheListeners()
        {
            StartAndWait(QuickControl);

            Finder.StopSelnotraPeerDiscovery();
            // The control listener sits one port below the app port, so a stop must close both
            // QuickControl and QuickControl - 1.
            Assert.True(WaitFor(() => Refused(QuickControl) && Refused(QuickControl - 1)));

            // Checks that discovery starts again after a stop, and leaves it running as the other
            // tests expect.
            StartAndWait(QuickControl);
        }

        [Fact]
        public async Task FindPeersReportsAnAnsweringPeerOnceUntilCancelled()
        {
            StartAndWait(QuickControl);
            var found = new List<SelnotraPeerInformation>();
            // The handler can run off the test thread, so the list is locked both here and
            // wherever the test reads it.
            EventHandler<SelnotraFindPeersEventArgs> onFound = (sender, e) => { lock (found) found.AddRange(e.AddedPeerInfoList); };
            Finder.SelnotraFindPeersEvent += onFound;
            var peerA = new Evritra.SDKCommon.PlatformInformation("peer-a-uid", "peer-a");
            try
            {
                using (var peer = Udp(QuickControl))
                {
                    Finder.FindSelnotraPeersAsync();
                    IPEndPoint sdk = null;
                    // Blocks until the SDK's discovery datagram arrives, and records the SDK's
                    // endpoint in sdk so the acknowledgements can be sent back to it.
                    var discovery = peer.Receive(ref sdk);
                    Assert.Equal(Discovery, TypeOf(discovery));
                    Assert.Equal((uint)QuickControl, AppPortOf(discovery));
                    Assert.Equal(Me.HostName, PlatformInformationOf(discovery).HostName);

                    // Four acknowledgements, of which only the first may be reported. Peer-b
                    // answers for a different app port, the third carries our own platform
                    // information, and the fourth repeats peer-a.
                    peer.Send(Packet(DiscoveryACK, QuickControl, peerA), 4096, sdk);
                    peer.Send(Packet(DiscoveryACK, QuickDisplay, new Evritra.SDKCommon.PlatformInformation("peer-b-uid", "peer-b")), 4096, sdk);
                    peer.Send(Packet(DiscoveryACK, QuickControl, Me), 4096, sdk);
                    peer.Send(Packet(DiscoveryACK, QuickControl, peerA), 4096, sdk);
                    Assert.True(WaitFor(() => { lock (found) return found.Count > 0; }));
                    // Gives the remaining three datagrams time to raise an event before the test
                    // asserts that there was exactly one.
                    Thread.Sleep(1000);
                    var peerInfo = Assert.Single(found);
                    Assert.Equal("127.0.0.2", peerInfo.IPAddress);
                    // The reported UID is space-padded to 128 characters and the name comes back
                    // upper-cased.
                    Assert.Equal("peer-a-uid".PadRight(128), peerInfo.UID);
                    Assert.Equal("PEER-A", peerInfo.Name);
                    Assert.Single(await Finder.GetSelnotraPeersListAsync(), p => p.IPAddress == "127.0.0.2");

                    Finder.CancelFindSelnotraPeersAsync();
                    // After the cancel, background updating must be off before the late
                    // acknowledgement is sent; otherwise the check below would prove nothing.
                    Assert.True(WaitFor(() => !Finder.IsBackgroundUpdatePeerListEnabled));
                    peer.Send(Packet(DiscoveryACK, QuickControl, new Evritra.SDKCommon.PlatformInformation("peer-c-uid", "peer-c")), 4096, sdk);
                    Thread.Sleep(1000);
                    // Peer-c's acknowledgement arrives after the cancel and must not add a second
                    // report.
                    Assert.Single(found);
                }
            }
            finally
            {
                Finder.SelnotraFindPeersEvent -= onFound;
            }
        }

        [Fact]
        public void ASearchStartedDuringAnotherReportsThePeersItFinds()
        {
            StartAndWait(QuickControl);
            int found = 0;
            EventHandler<SelnotraFindPeersEventArgs> onFound = (sender, e) => Interlocked.Increment(ref found);
            Finder.SelnotraFindPeersEvent += onFound;
            try
            {
                using (var peer = Udp(QuickControl))
                {
                    Finder.FindSelnotraPeersAsync();
                    Thread.Sleep(1000);
                    // The second call starts while the first search is still running; the test
                    // needs that overlap.
                    Finder.FindSelnotraPeersAsync();
                    // the first search has sent its discoveries and given way to the second
                    Thread.Sleep(5500);
                    IPEndPoint sdk = null;
                    // Reads one queued discovery, whichever search sent it, only to learn the
                    // SDK's endpoint for the reply.
                    peer.Receive(ref sdk);
                    peer.Send(Packet(DiscoveryACK, QuickControl, new Evritra.SDKCommon.PlatformInformation("peer-e-uid", "peer-e")), 4096, sdk);

                    // Any event within 3000 counts, which shows the second search still listens
                    // for answers after the first one stopped.
                    Assert.True(WaitFor(() => found > 0, 3000));
                }
            }
            finally
            {
                Finder.SelnotraFindPeersEvent -= onFound;
                // Cancels in finally so the search does not keep running into later tests.
                Finder.CancelFindSelnotraPeersAsync();
            }
        }

        [Fact]
        public void AStartOnAPortTakenByAnotherProgramLogsTheFailedBind()
        {
            const int port = 13700;
            // Holds port 13700 on every address, so the SDK's bind on that port is bound to fail.
            var taken = new TcpListener(IPAddress.Any, port);
            taken.Start();
            // The log grows across tests, so failures are counted before and after the start
            // rather than checked for presence.
            Func<int> failures = () => System.Text.RegularExpressions.Regex.Matches(SDKCommonTests.ReadLog(), "Init Local Socket exception").Count;
            int before = failures();
            try
            {
                Finder.StopSelnotraPeerDiscovery();
                // Casting an int to the enum type is allowed for any value, which is how an
                // unnamed port reaches the start call.
                Finder.StartSelnotraPeerDiscovery((SelnotraConnectPort)port);

                Assert.True(WaitFor(() => failures() > before));
            }
            finally
            {
                // Stops the failed discovery before releasing the port, so that no later start
                // finds it half set up.
                Finder.StopSelnotraPeerDiscovery();
                taken.Stop();
            }
        }

        [Fact]
        public void DiscoveryFromAPeerIsAnsweredWithOurPlatformInformation()
        {
            StartAndWait(QuickControl);
            // Binds the pretend peer to an ephemeral port, so its discovery comes from an address
            // the SDK has not seen.
            using (var peer = Udp(0))
            {
                // Each WaitFor attempt sends a fresh discovery and waits at most 500 ms. A timeout
                // throws SocketException, which returns false, and the next attempt resends.
                peer.Client.ReceiveTimeout = 500;
                byte[] answer = null;
                Assert.True(WaitFor(() =>
                {
                    peer.Send(Packet(Discovery, QuickControl, new Evritra.SDKCommon.PlatformInformation("peer-d-uid", "peer-d")), 4096, new IPEndPoint(IPAddress.Loopback, QuickControl));
                    try
                    {
                        IPEndPoint from = null;
                        answer = peer.Receive(ref from);
                        return true;
                    }
                    catch (SocketException)
                    {
                        return false;
                    }
                }));
                Assert.Equal(DiscoveryACK, TypeOf(answer));
                Assert.Equal((uint)QuickControl, AppPortOf(answer));
                Assert.Equal(Me.HostName, PlatformInformationOf(answer).HostName);
            }
        }

        /// <summary>Connects to a hand-made peer on the QuickDisplay port and hands the test its data and control links.</summary>
        static async Task WithConnectedPeer(Action<SelnotraPeerInformation, Socket, Socket> test)
        {
            // Data goes to QuickDisplay and control to the port below it, and both listeners must
            // exist before the connect.
            UseAppPort(QuickDisplay);
            var data = Listen(QuickDisplay);
            var control = Listen(QuickDisplay - 1);
            var peer = Peer();
            try
            {
                // The returned socket must also be stored on the peer info, since the tests later
                // use peer.Socket as the data link.
                var socket = await Finder.ConnectSelnotraPeerAsync(peer);
                Assert.Same(socket, peer.Socket);
                // Accepts in the order the SDK opens its links, data first and then control. Both
                // are disposed after the test body returns.
                using (var dataLink = data.AcceptSocket())
                using (var controlLink = control.AcceptSocket())
                    test(peer, dataLink, controlLink);
            }
            finally
            {
                // Disconnects before stopping the listeners, so a test that has already
                // disconnected only repeats the call.
                Finder.DisconnectSelnotraPeer(peer);
                data.Stop();
                control.Stop();
            }
        }

        [Fact]
        public Task ConnectOpensDataAndControlLinksWithHeartBeatsAndDisconnectClosesBoth() => WithConnectedPeer((peer, dataLink, controlLink) =>
        {
            peer.Socket.Send(Encoding.UTF8.GetBytes("over the data link"));
            var received = new byte[18];
            // The text is 18 ASCII characters, so the 18-byte buffer takes it in a single receive.
            Assert.Equal(18, dataLink.Receive(received));
            Assert.Equal("over the data link", Encoding.UTF8.GetString(received));

            Assert.Equal(CheckConnection, TypeOf(ReadPacket(controlLink)));
            var first = DateTime.Now;
            // Timestamps after the first heartbeat and measures the wait for the second. The
            // interval must fall between 3 and 8 seconds.
            Assert.Equal(CheckConnection, TypeOf(ReadPacket(controlLink)));
            Assert.InRange((DateTime.Now - first).TotalSeconds, 3, 8);

            Finder.DisconnectSelnotraPeer(peer);
            // A zero-byte receive means the SDK closed the data link.
            Assert.Equal(0, dataLink.Receive(received));
            // Drains the control link until ReadPacket returns null. This only ends once
            // disconnect has also closed the control link.
            while (ReadPacket(controlLink) != null)
            {
            }
        });

        [Fact]
        public Task APeerAnsweringHeartBeatsKeepsTheControlLink() => WithConnectedPeer((peer, dataLink, controlLink) =>
        {
            var lastHeartBeat = DateTime.MinValue;
            // Echoes a CheckConnection packet for every heartbeat received, and stops only when
            // the control link closes.
            var answering = Task.Run(() =>
            {
                while (ReadPacket(controlLink) != null)
                {
                    lastHeartBeat = DateTime.Now;
                    controlLink.Send(Packet(CheckConnection, 0));
                }
            });

            // Lets many heartbeat intervals pass while the peer keeps answering.
            Thread.Sleep(36000);

            // A finished echo task would mean the SDK dropped the link even though the peer
            // answered.
            Assert.False(answering.IsCompleted);
            // A heartbeat within the last 6 seconds shows the SDK is still sending them, not just
            // keeping the socket open.
            Assert.InRange((DateTime.Now - lastHeartBeat).TotalSeconds, 0, 6);
        });

        [Fact]
        public Task APeerClosingTheControlLinkRaisesOneSocketException()
        {
            NewFinder();
            return WithConnectedPeer((peer, dataLink, controlLink) =>
            {
                var raised = new List<SelnotraPeerSocketExceptionEventArgs>();
                EventHandler<SelnotraPeerSocketExceptionEventArgs> onException = (sender, e) => { lock (raised) raised.Add(e); };
                // Waits for the first heartbeat, so the control link is live before the handler is
                // attached and the close is the only failure seen.
                ReadPacket(controlLink);
                Finder.SelnotraPeerSocketException += onException;
                try
                {
                    controlLink.Close();

                    Assert.True(WaitFor(() => { lock (raised) return raised.Count > 0; }, 2000));
                    // The extra second catches any duplicate event before Assert.Single checks
                    // that the close was reported exactly once.
                    Thread.Sleep(1000);
                    lock (raised)
                        Assert.Contains(Assert.Single(raised).ExceptionType, new[] { SocketExceptionType.NetworkException, SocketExceptionType.LocalIOException });
                }
                finally
                {
                    Finder.SelnotraPeerSocketException -= onException;
                }
            });
        }

        [Fact]
        public async Task AReconnectReplacesTheControlLinkWithoutASocketException()
        {
            UseAppPort(QuickDisplay);
            var data = Listen(QuickDisplay);
            var control = Listen(QuickDisplay - 1);
            int raised = 0;
            EventHandler<SelnotraPeerSocketExceptionEventArgs> onException = (sender, e) => Interlocked.Increment(ref raised);
            var first = Peer();
            // Two separate peer infos at the same address, so the second connect replaces the
            // first's links.
            var second = Peer();
            Finder.SelnotraPeerSocketException += onException;
            try
            {
                await Finder.ConnectSelnotraPeerAsync(first);
                using (data.AcceptSocket())
                using (var oldControl = control.AcceptSocket())
                {
                    Assert.Equal(CheckConnection, TypeOf(ReadPacket(oldControl)));
                    await Finder.ConnectSelnotraPeerAsync(second);
                    using (data.AcceptSocket())
                    using (var newControl = control.AcceptSocket())
                    {
                        // The old control link has to reach end of stream once the second connect
                        // opens its own.
                        while (ReadPacket(oldControl) != null)
                        {
                        }
                        Assert.Equal(CheckConnection, TypeOf(ReadPacket(newControl)));
                        Thread.Sleep(1000);
                        // Closing the old control link as part of a reconnect must not be reported
                        // as a socket exception.
                        Assert.Equal(0, raised);
                    }
                }
            }
            finally
            {
                Finder.SelnotraPeerSocketException -= onException;
                Finder.DisconnectSelnotraPeer(first);
                Finder.DisconnectSelnotraPeer(second);
                data.Stop();
                control.Stop();
            }
        }

        [Fact]
        public async Task ConnectWhereNobodyListensGivesNoSocketAndCancelClosesTheSocket()
        {
            UseAppPort(QuickDisplay);
            Assert.Null(await Finder.ConnectSelnotraPeerAsync(Peer("127.0.0.3")));

            // Only the data port is listened on this time; the cancel below must still close the
            // data link.
            var data = Listen(QuickDisplay);
            var peer = Peer();
            try
            {
                await Finder.ConnectSelnotraPeerAsync(peer);
                using (var dataLink = data.AcceptSocket())
                {
                    Finder.CancelConnectSelnotraPeer(peer);
                    // The cancel clears the peer's socket and closes it, which the zero-byte
                    // receive on the accepted side confirms.
                    Assert.Null(peer.Socket);
                    Assert.Equal(0, dataLink.Receive(new byte[1]));
                }
            }
            finally
            {
                Finder.DisconnectSelnotraPeer(peer);
                data.Stop();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task ACancelDuringAConnectGivesNoSocketAndReachesOnlyItsPeer(bool cancelThisPeer)
        {
            UseAppPort(QuickDisplay);
            // A backlog of 0 holds one waiting connection: while it waits, the peer drops the SDK's SYN, so its connect hangs.
            var data = Listen(QuickDisplay, 0);
            var waiting = new TcpClient();
            // This client takes the one backlog slot, so the SDK's connect to the same port stays
            // pending.
            waiting.Connect(PeerAddress, QuickDisplay);
            var peer = Peer();
            try
            {
                var connecting = Task.Run(async () => await Finder.ConnectSelnotraPeerAsync(peer));
                // Waits until IsConnecting reports the SDK's connect in progress, so the cancel or
                // disconnect hits a connect that has not finished.
                Assert.True(WaitFor(() => IsConnecting(QuickDisplay)));
                if (cancelThisPeer)
                    Finder.CancelConnectSelnotraPeer(peer);
                else
                    Finder.DisconnectSelnotraPeer(Peer("127.0.0.3"));
                // Accepting and dropping the waiting client frees the backlog slot, so the pending
                // connect can go through.
                data.AcceptSocket().Dispose();

                // True case: the cancelled connect yields null. False case: the connect to this
                // peer succeeds and yields a socket.
                Assert.Equal(cancelThisPeer, await connecting == null);
            }
            finally
            {
                Finder.DisconnectSelnotraPeer(peer);
                waiting.Close();
                data.Stop();
            }
        }

        [Fact]
        public void APeerConnectingToTheAppPortIsRequestedWithItsSocket()
        {
            StartAndWait(QuickControl);
            var requests = new List<SelnotraPeerConnectionRequestedEventArgs>();
            EventHandler<SelnotraPeerConnectionRequestedEventArgs> onRequest = (sender, e) => { lock (requests) requests.Add(e); };
            Finder.SelnotraPeerConnectionRequested += onRequest;
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, QuickControl);
                    Assert.True(WaitFor(() => { lock (requests) return requests.Count > 0; }));
                    // The socket handed over by the event is the server side of this connection,
                    // so its remote end is the client's local endpoint.
                    Assert.Equal(client.Client.LocalEndPoint, requests[0].Socket.RemoteEndPoint);
                    Assert.Equal(SelnotraPeerType.IPSubnet, requests[0].PeerType);
                }
            }
            finally
            {
                Finder.SelnotraPeerConnectionRequested -= onRequest;
            }
        }

        [Fact]
        public void NativeInterfaceServesEachIncomingConnectionAsAWorker()
        {
            var workers = new List<int>();
            // Calling CloseAll before any Initialize is expected to do nothing and not throw.
            ConnectSdkInterface.CloseAll(); // before any Initialize: nothing to close
            Assert.Equal(0, ConnectSdkInterface.Initialize(QuickControl));
            // The callback receives one worker id per accepted connection. The ids are collected
            // under a lock because they arrive on another thread.
            ConnectSdkInterface.RegisterCallback(id => { lock (workers) workers.Add(id); });
            Assert.True(WaitFor(() => IsBound(QuickControl)));
            using (var first = new TcpClient())
            using (var second = new TcpClient())
            {
                first.Connect(IPAddress.Loopback, QuickControl);
                Assert.True(WaitFor(() => { lock (workers) return workers.Count == 1; }));
                first.Client.Send(Encoding.UTF8.GetBytes("from peer"));
                // A return of 0 means success, and data holds exactly the bytes the peer sent.
                Assert.Equal(0, ConnectSdkInterface.Read(out byte[] data, workers[0], out int error));
                Assert.Equal("from peer", Encoding.UTF8.GetString(data));
                // the socket's keep-alive is set in the native tcp_keepalive layout: three 32-bit fields
                Assert.Equal(new byte[] { 1, 0, 0, 0, 0xD0, 7, 0, 0, 0xF4, 1, 0, 0 }, new KeepAliveValues().GetBytes());
                Assert.Equal(0, ConnectSdkInterface.Send(Encoding.UTF8.GetBytes("to peer"), workers[0], out error));
                var received = new byte[7];
                Assert.Equal(7, first.Client.Receive(received));
                Assert.Equal("to peer", Encoding.UTF8.GetString(received));

                // Closing a worker closes its connection, so the peer reads zero bytes. Later
                // reads on that worker return 10001 instead of 0.
                ConnectSdkInterface.Close(workers[0]);
                Assert.Equal(0, first.Client.Receive(received));
                Assert.Equal(10001, ConnectSdkInterface.Read(out data, workers[0], out error));

                second.Connect(IPAddress.Loopback, QuickControl);
                Assert.True(WaitFor(() => { lock (workers) return workers.Count == 2; }));
                // After the peer's orderly shutdown, Read still returns 0 but with an empty array.
                second.Client.Shutdown(SocketShutdown.Send);
                Assert.Equal(0, ConnectSdkInterface.Read(out data, workers[1], out error));
                Assert.Empty(data);
                // DisconnectAll ends the remaining worker's connection but leaves the listener
                // open; CloseAll below closes it.
                ConnectSdkInterface.DisconnectAll();
                Assert.Equal(0, second.Client.Receive(received));
            }

            ConnectSdkInterface.CloseAll();
            Assert.True(WaitFor(() => Refused(QuickControl)));
            NewFinder(); // Initialize turned UDP discovery off on the host's finder
        }

        /// <summary>
        /// Builds the NDEF record a tapping peer sends. The payload is the serialized
        /// TriggerExchangeInfo encoded as UTF-16, naming a peer at 127.0.0.2.
        /// </summary>
        static byte[] TriggerTap(string hostName, bool isBack = false) => NfcLibWinRTTests.Ndef("application/vnd.evritra.quickcontrol", Encoding.Unicode.GetBytes(
            Serialize(new TriggerExchangeInfo { HostName = hostName, IP = "127.0.0.2", Mask = "", Gateway = "", SupportedPeerTypes = SelnotraPeerType.IPSubnet, IsBack = isBack })));

        static IEnumerable<TriggerExchangeInfo> TriggerRecords(IEnumerable<byte[]> sent) =>
            sent.Where(r => (r[0] & 0x07) == 2 && Encoding.ASCII.GetString(r, (r[0] & 0x10) != 0 ? 3 : 6, r[1]) == "application/vnd.evritra.quickcontrol").Select(Deserialize);

        [Fact]
        public void PublishingByNfcHandsOurAddressToTheTappingPeerUntilUnpublished()
        {
            StartAndWait(QuickControl);
            int published = 0;
            EventHandler<object> onPublished = (sender, e) => Interlocked.Increment(ref published);
            Finder.NFCExchangeInfoPublished += onPublished;
            try
            {
                Finder.PublishConnectionInfoByNFC();
                Assert.True(WaitFor(() => published > 0));
                // A tap with no data returns what our side sends, which must be exactly one
                // trigger record.
                var info = Assert.Single(TriggerRecords(Radio.Tap(null)));
                Assert.Equal(Me.HostName, info.HostName);
                Assert.False(info.IsBack);
                // The published IP must be one of this machine's own unicast addresses.
                Assert.Contains(IPAddress.Parse(info.IP), System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(a => a.GetIPProperties().UnicastAddresses).Select(a => a.Address));

                Finder.PublishConnectionInfoByNFC();
                Assert.True(WaitFor(() => published > 1));
                Finder.UnpublishConnectionInfoByNFC();
                // After unpublishing, a tap gets no trigger record at all.
                Assert.Empty(TriggerRecords(Radio.Tap(null)));
            }
            finally
            {
                Finder.NFCExchangeInfoPublished -= onPublished;
            }
        }

        [Fact]
        public void ATapFromAPeerNamedAfterUsConnectsToIt()
        {
            UseAppPort(QuickDisplay);
            var data = Listen(QuickDisplay);
            var requests = new List<SelnotraPeerConnectionRequestedEventArgs>();
            EventHandler<SelnotraPeerConnectionRequestedEventArgs> onRequest = (sender, e) => { lock (requests) requests.Add(e); };
            Finder.SelnotraPeerConnectionRequested += onRequest;
            try
            {
                // Appending z gives a name that follows ours; for such a peer our side opens the
                // connection itself.
                Radio.Tap(TriggerTap(Me.HostName + "z"));

                using (var dataLink = data.AcceptSocket())
                {
                    Assert.True(WaitFor(() => { lock (requests) return requests.Count > 0; }));
                    Assert.True(requests[0].IsCredible);
                    Assert.Equal(SelnotraPeerType.IPSubnet, requests[0].PeerType);
                    // The requested socket is the SDK's outgoing connection to the tapping peer's
                    // address on the app port.
                    Assert.Equal(new IPEndPoint(PeerAddress, QuickDisplay), requests[0].Socket.RemoteEndPoint);
                }
            }
            finally
            {
                Finder.SelnotraPeerConnectionRequested -= onRequest;
                data.Stop();
            }
        }

        [Fact]
        public void ATapFromAPeerNamedBeforeUsIsAnsweredWithOurInformation()
        {
            // For a name that comes before ours, the SDK does not connect. It publishes an answer
            // with IsBack set instead.
            Radio.Tap(TriggerTap("a-peer-named-before"));

            TriggerExchangeInfo answer = null;
            // Keeps tapping until the published answer shows up, and keeps the first trigger
            // record found.
            Assert.True(WaitFor(() => (answer = TriggerRecords(Radio.Tap(null)).FirstOrDefault()) != null));
            Assert.Equal(Me.HostName, answer.HostName);
            Assert.True(answer.IsBack);
        }

        [Fact]
        public async Task SupportedPeerTypesAndTheStandInSearches()
        {
            Assert.Equal(SelnotraPeerType.IPSubnet | SelnotraPeerType.NFC, Finder.SupportedPeerTypes);

            StartAndWait(QuickControl);
            Finder.AllowSelnotraDeviceWiFiDirect = true;
            try
            {
                Finder.FindSelnotraPeersAsync();
                Thread.Sleep(1500);
                // With no peer answering within 1.5 seconds, the list stays empty even with Wi-Fi
                // Direct allowed.
                Assert.Empty(await Finder.GetSelnotraPeersListAsync());
            }
            finally
            {
                Finder.CancelFindSelnotraPeersAsync();
                // Resets the flag so later tests see the default.
                Finder.AllowSelnotraDeviceWiFiDirect = false;
            }
        }

        [Fact]
        public void DisposeReleasesTheSockets()
        {
            NewFinder();
            try
            {
                StartAndWait(QuickCast);

                Finder.Dispose();

                // After Dispose, the finder must no longer hold either TCP port or the port
                // checked with IsBound's true flag.
                Assert.True(WaitFor(() => !IsBound(QuickCast) && !IsBound(QuickCast - 1) && !IsBound(QuickCast, true)));
            }
            finally
            {
                // ForgetFinder runs whatever happens, because this finder is disposed and must not
                // be reused.
                ForgetFinder();
            }
        }
    }
}
