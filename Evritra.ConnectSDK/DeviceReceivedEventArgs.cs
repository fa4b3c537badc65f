namespace Evritra.ConnectSDK
{
    /// <summary>
    /// A peer that a search has just found.
    /// </summary>
    public sealed class DeviceReceivedEventArgs
    {
        public DeviceReceivedEventArgs(SelnotraPeerInformation oPeerInfo)
        {
            peerInfo = oPeerInfo;
        }

        /// <summary>
        /// Set only by the constructor; handlers can read the peer but not replace it.
        /// </summary>
        public SelnotraPeerInformation peerInfo
        {
            get;
            private set;
        }
    }
}
