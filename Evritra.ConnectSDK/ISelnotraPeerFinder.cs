/*
 * Public, disposable peer finder. Discovery starts and stops for a primary port. Switches choose
 * whether Wi-Fi Direct, UDP and UPnP discovery are allowed. Results arrive through
 * SelnotraFindPeersEvent or the async peer list. Connecting to a found peer yields a StreamSocket.
 * Incoming connection requests and socket errors are raised as events. NFC publishing of
 * connection info has its own publish, unpublish and completion event.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Networking.Sockets;

namespace Evritra.ConnectSDK
{
    public interface ISelnotraPeerFinder : IDisposable
    {
        bool StartSelnotraPeerDiscovery(SelnotraConnectPort PrimaryPort);

        bool StopSelnotraPeerDiscovery();

        bool IsBackgroundUpdatePeerListEnabled
        {
            get;
            set;
        }

        bool IsDiscoveryHostRequired
        {
            get;
            set;
        }

        bool AllowSelnotraDeviceWiFiDirect
        {
            get;
            set;
        }

        bool AllowSelnotraDiscoveryUDP
        {
            get;
            set;
        }

        bool AllowSelnotraDiscoveryUPNP
        {
            get;
            set;
        }

        event EventHandler<SelnotraFindPeersEventArgs> SelnotraFindPeersEvent;

        void FindSelnotraPeersAsync();

        IAsyncOperation<IEnumerable<SelnotraPeerInformation>> GetSelnotraPeersListAsync();

        void CancelFindSelnotraPeersAsync();

        IAsyncOperation<StreamSocket> ConnectSelnotraPeerAsync(SelnotraPeerInformation oPeerInfo);

        void CancelConnectSelnotraPeer(SelnotraPeerInformation oPeerInfo);

        /// <summary>
        /// Incoming requests carry a System.Net.Sockets.Socket, while outgoing connects return a
        /// Windows Runtime StreamSocket.
        /// </summary>
        event EventHandler<SelnotraPeerConnectionRequestedEventArgs> SelnotraPeerConnectionRequested;

        event EventHandler<SelnotraPeerSocketExceptionEventArgs> SelnotraPeerSocketException;

        void DisconnectSelnotraPeer(SelnotraPeerInformation oPeerInfo);

        void PublishConnectionInfoByNFC();

        void UnpublishConnectionInfoByNFC();

        event EventHandler<object> NFCExchangeInfoPublished;

        /// <summary>
        /// Flags value, so it can combine several transports.
        /// </summary>
        SelnotraPeerType SupportedPeerTypes
        {
            get;
        }
    }
}
