/*
 * Discovers other devices on the local subnet over UDP by broadcasting discovery packets and
 * collecting the replies. InitSearchTask must run first: it binds a listening socket to the app
 * port and creates a second client socket, and both feed the same receive handler. SearchDevice
 * clears the peer list and broadcasts a discovery packet five times, one second apart, from the
 * client socket. The handler ignores packets from this machine or for another port, answers each
 * Discovery packet with an ACK to its sender, and for each ACK from a new host name raises
 * SearchDeviceEventReceived and stores the peer. GetPeerListAsync hands back the peers gathered so
 * far.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Evritra.SDKCommon;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Evritra.ConnectSDK
{
    class IPSubnetSearch : ISearch, IDisposable
    {
        /// <summary>
        /// Bound to the app port, so it receives broadcasts from other devices and answers them on
        /// the same socket.
        /// </summary>
        private DatagramSocket _datagramSocket = null;
        /// <summary>
        /// Never bound explicitly, but sending through it gives it a local port, and ACK replies
        /// sent back to that port arrive at this socket's handler.
        /// </summary>
        private DatagramSocket _clientSocket = null;

        /// <summary>
        /// The flag and port are stored before Task.Run so that the bind and every later port check
        /// use the new port; errors are rethrown, so a caller awaiting this sees the failure.
        /// </summary>
        public IAsyncAction InitSearchTask(bool bEnableDiscoveryHost, SelnotraConnectPort ePort)
         {
            bIsDiscoveryHostEnabled = bEnableDiscoveryHost;
            eAppPort = ePort;
            return Task.Run(async () =>
            {
                try
                {
                    InitPeerList();

                    _datagramSocket = new DatagramSocket();
                    _datagramSocket.MessageReceived += DatagramSocket_MessageReceived;
                    // The bind takes the port as text, so the enum's integer value is converted to
                    // its decimal string.
                    await _datagramSocket.BindServiceNameAsync(Convert.ToString((int)eAppPort));

                    _clientSocket = new DatagramSocket();
                    _clientSocket.MessageReceived += DatagramSocket_MessageReceived;
                }
                catch (Exception e)
                {
                    Logger.Log("Init Search exception: " + e.Message, LOGSEVERITY.ERROR);
                    throw;
                }
            }).AsAsyncAction();           
        }

        public IAsyncAction SearchDevice()
        {
            return Task.Run(async () =>
            {
                try
                {
                    // The list is cleared, so a device found by an earlier search is reported
                    // through the event again.
                    InitPeerList();
                    // Awaits all five sends, about five seconds; failures are logged and not
                    // passed to the caller.
                    await SendDiscoverypacket();
                }
                catch (Exception e)
                {
                    Logger.Log("Search Device exception: " + e.Message, LOGSEVERITY.ERROR);
                }
            }).AsAsyncAction();
        }

        public IAsyncOperation<IEnumerable<SelnotraPeerInformation>> GetPeerListAsync()
        {
            // Returns the same list object the receive handler keeps adding to; Task.Run only
            // moves the cast off the caller's thread.
            return Task.Run(() => { return (IEnumerable<SelnotraPeerInformation>)peerList; }).AsAsyncOperation<IEnumerable<SelnotraPeerInformation>>();
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // The null checks let Dispose run before InitSearchTask has created the sockets;
                // errors are logged rather than thrown.
                _clientSocket?.Dispose();
                _datagramSocket?.Dispose();
            }
            catch (Exception e)
            {
                Logger.Log("Dispose exception:" + e.Message, LOGSEVERITY.ERROR);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 创建搜索Device事件注册通知
        /// </summary>
        public event EventHandler<DeviceReceivedEventArgs> SearchDeviceEventReceived;

        #region private function and member
        private IAsyncAction SendDiscoverypacket()
        {
            return Task.Run(async () =>
            {
                try
                {
                    // The port number is passed as the app id; a receiver drops any packet whose
                    // Header.Reserved differs from its own eAppPort.
                    BroadcastCommandPacket packet = GetBroadcastDiscoveryPacket((uint)eAppPort);

                    // The environment variable can override the target; otherwise the limited
                    // broadcast address is used.
                    HostName remoteHostName = new HostName(Environment.GetEnvironmentVariable("EVRITRA_BROADCAST_ADDRESS") ?? "255.255.255.255");
                    // Sending from _clientSocket makes its local port the source, so replies come
                    // back to that socket.
                    var stream = await _clientSocket.GetOutputStreamAsync(remoteHostName, Convert.ToString((int)eAppPort));
                    // The delay comes before each write, so the first packet leaves after one
                    // second and the fifth after about five; repeating gives lost UDP datagrams
                    // another chance.
                    for (int i = 0; i < 5; ++i)
                    {
                        await Task.Delay(1000);
                        await stream.WriteAsync(packet.GetBytes().AsBuffer());
                    }
                    Logger.Log("Send Broadcast Discovery Packet 5 times.");
                }
                catch (Exception e)
                {
                    Logger.Log("Send discovery packet exception: " + e.Message, LOGSEVERITY.ERROR);
                }
            }).AsAsyncAction();
        }

        /// <summary>
        /// Writes one ACK packet to the given stream; failures are logged, not thrown.
        /// </summary>
        private async Task SendDiscoveryACKpacket(IOutputStream oStream)
        {
            try
            {
                BroadcastCommandPacket packet = GetBroadcastDiscoveryACKPacket((uint)eAppPort);
                await oStream.WriteAsync(packet.GetBytes().AsBuffer());
                Logger.Log("Send Broadcast Discovery ACK Packet.");

            }
            catch (Exception e)
            {
                Logger.Log("Send discovery ACK packet exception: " + e.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// An async void event handler has no caller to await it, so every exception must be caught
        /// here.
        /// </summary>
        async void DatagramSocket_MessageReceived(DatagramSocket sender, DatagramSocketMessageReceivedEventArgs args)
        {
            try
            {
                var stream = await sender.GetOutputStreamAsync(args.RemoteAddress, args.RemotePort);
                //handle packet
                //读取数据

                byte[] _bytes = new byte[Packet.BufferSize];
                args.GetDataReader().ReadBytes(_bytes);

                //连接自己不处理
                if (NetworkInterfaceHelper.IsLocalQuickCast(args.RemoteAddress.CanonicalName))
                {
                    // Packets from this machine's own addresses, such as its own broadcasts, are
                    // dropped before parsing.
                    Logger.Log("Get local QuickCast, filter itself.CanonicalName=" + args.RemoteAddress.CanonicalName);
                    return;
                }
                BroadcastCommandPacket packet = BroadcastCommandPacket.Parse(_bytes);

                Logger.Log("Get a packet, Name=" + packet.PlatformInformation.HostName + ", Type=" + packet.Header.Type);

                //连接自己不处理
                if (ConnectCommonHelper.IsLocalHost(packet.PlatformInformation.HostName))
                    return;

                //如果不是一个应用的消息不处理
                if ((uint)eAppPort != packet.Header.Reserved)
                    return;

                // The peer is built before the type check; for Discovery it is used only for
                // logging, and only an ACK puts it into the list.
                SelnotraPeerInformation peer = new SelnotraPeerInformation();
                // 获得IP地址
                peer.IPAddress = args.RemoteAddress.CanonicalName;
                // 设置连接类型
                peer.Type = SelnotraPeerType.IPSubnet;
                // 获得平台信息
                peer.PlatformInformation = new PlatformInformation(packet.PlatformInformation);

                // A Discovery packet gets an ACK sent to the sender's address and port, and it
                // adds nothing to this side's list; the sender learns of this host from that ACK.
                if (packet.Header.Type == PacketType.Discovery)
                {
                    //send discovery ACK
                    var oStream = await sender.GetOutputStreamAsync(args.RemoteAddress, args.RemotePort);
                    //发送discover ACK包
                    var ackPacket = GetBroadcastDiscoveryACKPacket((uint)eAppPort);
                    await oStream.WriteAsync(ackPacket.GetBytes().AsBuffer());
                    Logger.Log("Send Discovery ACK to " + peer.Name);
                }
                else if (packet.Header.Type == PacketType.DiscoveryACK)
                {
                    // Duplicates are matched by host name. With no event subscriber the peer is
                    // not added either, and the event is raised before the peer is added.
                    if (!IsExistPeerList(peer.PlatformInformation.HostName) && null != SearchDeviceEventReceived)
                    {
                        SearchDeviceEventReceived(this, new DeviceReceivedEventArgs(peer));
                        Logger.Log("Send LAN device to Search Event, Name=" + peer.Name + ", IP=" + peer.IPAddress);
                        peerList.Add(peer);
                    }
                    else
                    {
                        Logger.Log("Exist same Peer in list, name=" + peer.Name + ", IP=" + peer.IPAddress);
                    }
                }
                else
                {
                    Logger.Log("Unknown packet type! type=" + packet.Header.Type);
                }
            }
            catch (Exception e)
            {
                Logger.Log("IPSubnet Search DatagramSocket_MessageReceived exception:" + e.Message);
            }
        }

        /// <summary>
        /// This builder and the ACK builder below differ only in the boolean passed to the packet
        /// constructor: false here, true for the ACK.
        /// </summary>
        private BroadcastCommandPacket GetBroadcastDiscoveryPacket(uint appId)
        {
            return new BroadcastCommandPacket(ConnectCommonHelper.GetPlatformInformation, false, appId);
        }

        private BroadcastCommandPacket GetBroadcastDiscoveryACKPacket(uint appId)
        {
            return new BroadcastCommandPacket(ConnectCommonHelper.GetPlatformInformation, true, appId);
        }

        void InitPeerList()
        {
            peerList.Clear();
        }

        bool IsExistPeerList(string peerName)
        {
            foreach (var peer in peerList)
            {
                // The compare ignores case, so "Desk-PC" matches a stored "desk-pc" and counts as
                // already found.
                if (String.Compare(peerName, peer.PlatformInformation.HostName, StringComparison.OrdinalIgnoreCase).Equals(0))
                    return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Shared by SearchDevice, InitSearchTask, the receive handler and GetPeerListAsync.
        /// </summary>
        List<SelnotraPeerInformation> peerList = new List<SelnotraPeerInformation>();

        bool bIsDiscoveryHostEnabled = false;
        /// <summary>
        /// This default port is used until InitSearchTask replaces it.
        /// </summary>
        SelnotraConnectPort eAppPort = SelnotraConnectPort.SelnotraDiscoveryApp_QuickCast;

        CancellationTokenSource DatagramSocketHandleToken = null;
    }
}
