/*
 * Hands out shared peer connectors and accepts incoming peer sockets. GetConnectionInstance lazily
 * creates one shared factory, and CreateConnection returns a per-type IConnect cached in static
 * fields, giving null for WiFi Direct unless IsSupportWifiDirect is true. InitLocalSocket binds a
 * TCP listener and, when WiFi Direct is supported, also hooks PeerFinder requests. Both paths wrap
 * the accepted StreamSocket with its peer type and raise PeerConnectionRequestReceived.
 * UnInitLocalSocket releases the listener and the PeerFinder hook. IsSupportWifiDirect should be
 * set before InitLocalSocket, because it is read only at that moment.
 */
using Evritra.SDKCommon;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Networking.Proximity;
using Windows.Networking.Sockets;

namespace Evritra.ConnectSDK
{
    sealed class ConnectFactory
    {

        /// <summary>
        /// Creates the factory on the first call; every later call returns that same object.
        /// </summary>
        public static ConnectFactory GetConnectionInstance()
        {
            if (_instance == null)
            {
                _instance = new ConnectFactory();
                return _instance;
            }
            return _instance;
        }

        /// <summary>
        /// The connectors live in static fields, so all callers share one connector per peer type;
        /// any other type value yields null.
        /// </summary>
        public IConnect CreateConnection(SelnotraPeerType type)
        {
            Logger.Log("CreateConnection: Entry");
            switch (type)
            {
                case SelnotraPeerType.IPSubnet:
                    if (IPSubnetConnect == null)
                    {
                        IPSubnetConnect = new IPSubnetConnect();
                    }
                    return IPSubnetConnect;
                case SelnotraPeerType.WiFiDirect:
                    // The flag is checked on each call, so clearing it stops WiFi Direct
                    // connectors from being handed out even after one has been cached.
                    if (IsSupportWifiDirect)
                    {
                        if (WiFiDirectConnect == null)
                        {
                            WiFiDirectConnect = new WiFiDirectConnect();
                        }
                        return WiFiDirectConnect;
                    }
                    return null;
            }
            return null;
        }

        public void InitLocalSocket(int nPortNumber)
        {
            Logger.Log("InitLocalSocket: Entry");
            try
            {
                if (_connectListener == null)
                {
                    _connectListener = new StreamSocketListener();
                }
                _connectListener.ConnectionReceived += StreamSocketListener_ConnectionReceived;
                // Blocks until the listener is bound to the port, which is passed as a service
                // name string. A bind failure reaches the catch, where it is logged and rethrown
                // to the caller.
                _connectListener.BindServiceNameAsync(nPortNumber.ToString()).GetAwaiter().GetResult();

                if (IsSupportWifiDirect)
                {
                    // Incoming WiFi Direct requests reach the same event as TCP ones, tagged with
                    // the WiFiDirect peer type.
                    PeerFinder.ConnectionRequested += WifiDirectPeerFinder_ConnectionRequested;
                }
            }
            catch (Exception exception)
            {
                Logger.Log("Init Local Socket exception: " + exception.Message, LOGSEVERITY.ERROR);
                throw;
            }
            Logger.Log("InitLocalSocket: Exit");
        }

        /// <summary>
        /// Completes the WiFi Direct handshake before raising the event. The socket goes to
        /// subscribers, or is disposed when there are none so it is not left open. Failures are
        /// logged rather than thrown, since an async void handler has no caller to receive them.
        /// </summary>
        private async void WifiDirectPeerFinder_ConnectionRequested(object sender, ConnectionRequestedEventArgs args)
        {
            try
            {
                Logger.Log("Get Peer Connection, name=" + args.PeerInformation.DisplayName, LOGSEVERITY.ERROR);
                StreamSocket socket = await PeerFinder.ConnectAsync(args.PeerInformation);
                if (PeerConnectionRequestReceived != null)
                {
                    SelnotraPeerConnectionRequestedEventArgs eventargs = new SelnotraPeerConnectionRequestedEventArgs(socket);
                    eventargs.PeerType = SelnotraPeerType.WiFiDirect;
                    Logger.Log("Connect successful! Name=" + args.PeerInformation.DisplayName, LOGSEVERITY.ERROR);
                    PeerConnectionRequestReceived(this, eventargs);

                }
                else
                    socket.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log("Receive WifiDirect peer connect exception:" + ex.Message, LOGSEVERITY.ERROR);
            }
        }

        public void UnInitLocalSocket()
        {
            if (_connectListener != null)
            {
                _connectListener.Dispose();
                _connectListener = null;
            }
            // Removing the handler stops PeerFinder requests from reaching this factory; disposing
            // the listener ends TCP accepts.
            PeerFinder.ConnectionRequested -= WifiDirectPeerFinder_ConnectionRequested;
        }

        /// <summary>
        /// Passes an accepted TCP socket to subscribers as an IPSubnet peer; with no subscriber,
        /// the socket is disposed at once.
        /// </summary>
        private void StreamSocketListener_ConnectionReceived(StreamSocketListener sender, StreamSocketListenerConnectionReceivedEventArgs args)
        {
            try
            {
                if (this.PeerConnectionRequestReceived != null)
                {

                    SelnotraPeerConnectionRequestedEventArgs eventargs = new SelnotraPeerConnectionRequestedEventArgs(args.Socket);
                    eventargs.PeerType = SelnotraPeerType.IPSubnet;
                    this.PeerConnectionRequestReceived(this, eventargs);
                }
                else
                    args.Socket.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log("Listen connecting exception:" + ex.Message, LOGSEVERITY.ERROR);
            }

        }

        public event EventHandler<SelnotraPeerConnectionRequestedEventArgs> PeerConnectionRequestReceived;

        /// <summary>
        ///  whether the device supports wifidirect or not
        /// </summary>
        public bool IsSupportWifiDirect { get; set; }

        private StreamSocketListener _connectListener { get; set; }

        private static ConnectFactory _instance;

        private static IConnect IPSubnetConnect;
        private static IConnect WiFiDirectConnect;
    }
}
