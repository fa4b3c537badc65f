namespace Evritra.ConnectSDK
{
    using Windows.Foundation.Collections;

    /// <summary>
    /// To pass data send to app layer.
    /// </summary>
    public sealed partial class SelnotraFindPeersEventArgs
    {
        public SelnotraFindPeersEventArgs(IVectorView<SelnotraPeerInformation> oAddedPeerInfoList, IVectorView<SelnotraPeerInformation> oRemovedPeerInfoList)
        {
            this.AddedPeerList = oAddedPeerInfoList;
            this.RemovedPeerList = oRemovedPeerInfoList;
        }
    }
}
