/*
 * Event data for an incoming peer connection. The socket is fixed at construction; IsCredible and
 * PeerType are set later by code in the same assembly.
 */
using System.Net.Sockets;

namespace Evritra.ConnectSDK
{
    public sealed class SelnotraPeerConnectionRequestedEventArgs
    {
        public SelnotraPeerConnectionRequestedEventArgs(Socket oSocket)
        {
            Socket = oSocket;
        }

        public Socket Socket
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads false until it is set internally.
        /// </summary>
        public bool IsCredible
        {
            get;
            internal set;
        }

        public SelnotraPeerType PeerType
        {
            get;
            internal set;
        }
    }
}
