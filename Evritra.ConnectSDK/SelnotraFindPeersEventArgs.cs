/*
 * Carries one discovery update as two lists, peers added and peers removed, both fixed in the
 * constructor.
 */
using System.Collections.Generic;

namespace Evritra.ConnectSDK
{
    public sealed class SelnotraFindPeersEventArgs
    {
        public SelnotraFindPeersEventArgs(IReadOnlyList<SelnotraPeerInformation> oAddedPeerInfoList, IReadOnlyList<SelnotraPeerInformation> oRemovedPeerInfoList)
        {
            // The lists are kept by reference, not copied, and stay null if null is passed.
            AddedPeerInfoList = oAddedPeerInfoList;
            RemovedPeerInfoList = oRemovedPeerInfoList;
        }

        public IReadOnlyList<SelnotraPeerInformation> AddedPeerInfoList
        {
            get;
            private set;
        }

        public IReadOnlyList<SelnotraPeerInformation> RemovedPeerInfoList
        {
            get;
            private set;
        }
    }
}
