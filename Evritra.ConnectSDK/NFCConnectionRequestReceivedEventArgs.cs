/*
 * Carries a proximity triggered-connection state and its stream socket, both fixed at
 * construction, to the event's handler.
 */
namespace Evritra.ConnectSDK
{
    using Windows.Networking.Proximity;
    using Windows.Networking.Sockets;

    /// <summary>
    /// To pass data send to app layer.
    /// </summary>
    public sealed partial class NFCConnectionRequestReceivedEventArgs
    {
        public NFCConnectionRequestReceivedEventArgs(TriggeredConnectState oState, StreamSocket oSocket)
        {
            // Both arguments are stored as given, with no null check.
            this.Socket = oSocket;
            this.TriggeredConnectionState = oState;
        }

        public StreamSocket Socket { get; private set; }

        public TriggeredConnectState TriggeredConnectionState { get; private set; }
    }
}
