namespace Evritra.ConnectSDK
{
    using Windows.Networking.Sockets;

    /// <summary>
    /// To pass data send to app layer.
    /// </summary>
    public sealed partial class SelnotraPeerConnectionRequestedEventArgs
    {
        public SelnotraPeerConnectionRequestedEventArgs(StreamSocket oSocket)
        {
            this.Socket = oSocket;
        }
    }
}
