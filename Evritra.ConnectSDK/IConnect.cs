/*
 * Internal contract to open, cancel, close and reopen a socket connection to a peer, identified by
 * its peer information.
 */
using Evritra.SDKCommon;
using Windows.Foundation;
using Windows.Networking.Sockets;

namespace Evritra.ConnectSDK
{
    interface IConnect
    {
        IAsyncOperation<StreamSocket> Connect(SelnotraPeerInformation peerInfo);

        void CancelConnect(SelnotraPeerInformation peerInfo);

        bool DisConnect(SelnotraPeerInformation peerInfo);

        IAsyncOperation<StreamSocket> ReConnect(SelnotraPeerInformation peerInfo);
    }
}
