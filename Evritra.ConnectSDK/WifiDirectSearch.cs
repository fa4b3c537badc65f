using Evritra.SDKCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.Proximity;

namespace Evritra.ConnectSDK
{
    /// <summary>
    /// Singleton that browses for Wi-Fi Direct peers, keeps them in peerList and raises
    /// SearchDeviceEventReceived once for each peer name not yet listed.
    /// </summary>
    class WifiDirectSearch : ISearch, IDisposable
    {
        /// <summary>
        /// Created eagerly when the class is first used, so GetInstance needs no locking.
        /// </summary>
        private static WifiDirectSearch instance = new WifiDirectSearch();
        List<SelnotraPeerInformation> peerList = new List<SelnotraPeerInformation>();

        public event EventHandler<DeviceReceivedEventArgs> SearchDeviceEventReceived;

        /// <summary>
        /// private constructor,avoid create instance
        /// </summary>
        private WifiDirectSearch()
        {
        }

        /// <summary>
        /// Get Singleton instance
        /// </summary>
        /// <returns></returns>
        public static WifiDirectSearch GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Init Search Device Platform
        /// </summary>
        public IAsyncAction InitSearchTask(bool bEnableDiscoveryHost, SelnotraConnectPort ePort)
        {
            // Runs on the thread pool. Exceptions are logged and swallowed, so the returned action
            // completes normally even when setup failed.
            return Task.Run(() =>
            {
                try
                {
                    InitPeerList();

                    if (IsSupportedWiFiDirect())
                    {
                        // Restricts discovery to Wi-Fi Direct only.
                        PeerFinder.AllowBluetooth = false;
                        PeerFinder.AllowWiFiDirect = true;

                        //Here host use hostname
                        if (ConnectCommonHelper.GetPlatformInformation != null)
                        {
                            // Peers see this host by its host name. Without platform information
                            // the display name keeps its previous value.
                            PeerFinder.DisplayName = ConnectCommonHelper.GetPlatformInformation.HostName;
                        }

                        // Restarts the finder so that it runs with the settings just applied.
                        PeerFinder.Stop();
                        PeerFinder.Start();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("InitSearchTask catch a exception: " + ex.Message);
                }
            }).AsAsyncAction();
        }

        /// <summary>
        /// Search Device to Connect
        /// </summary>
        public IAsyncAction SearchDevice()
        {
            // Clears the found list first, then browses until a round returns peers or about 10
            // seconds pass. Exceptions are logged and swallowed.
            return Task.Run(async () =>
            {
                try
                {
                    //Init Search Peer List
                    InitPeerList();

                    if (IsSupportedWiFiDirect())
                    {
                        //Finding peers keep watching until time up

                        //Set the search start time
                        DateTime search_time = DateTime.Now;
                        // The 10-second limit is checked only between rounds, so a slow
                        // FindAllPeersAsync can run past it.
                        while ((DateTime.Now - search_time).TotalSeconds < 10)
                        {
                            //Stop peerFinder if before
                            PeerFinder.Stop();
                            PeerFinder.Start();
                            //find peer and at line
                            IReadOnlyList<PeerInformation> peerList = await PeerFinder.FindAllPeersAsync();
                            //Save in single instance
                            WiFiDirectPeerList.GetWifiDirectListInstance().SetPeerInfoList(peerList);

                            //Check find peerlist exist
                            if (peerList != null && peerList.Count() > 0)
                            {
                                foreach (PeerInformation peer in peerList)
                                {
                                    //Add in UI list
                                    SelnotraPeerInformation PhonePeer = new SelnotraPeerInformation();
                                    PhonePeer.Type = SelnotraPeerType.WiFiDirect;
                                    // The display name is split at character 128: the first 128
                                    // characters become the UID and the rest the host name. A
                                    // 140-character name gives a 12-character host name. A name
                                    // shorter than 128 characters makes Substring throw, which the
                                    // catch below handles, ending the search.
                                    PhonePeer.PlatformInformation = new PlatformInformation(peer.DisplayName.Substring(0, 128), peer.DisplayName.Substring(128));

                                    // Names already in peerList are skipped without regard to
                                    // case. When no handler is subscribed, nothing is added to
                                    // peerList either.
                                    if (!IsExistPeerList(PhonePeer.Name) && SearchDeviceEventReceived != null)
                                    {
                                        SearchDeviceEventReceived.Invoke(this, new DeviceReceivedEventArgs(PhonePeer));
                                        Logger.Log("Add WifiDirect device to UI, Name=" + PhonePeer.Name);
                                        this.peerList.Add(PhonePeer);
                                    }
                                }
                                // The first non-empty round ends the search, so only that round's
                                // peers are reported. Empty rounds retry after 100 ms.
                                break;
                            }
                            else
                            {
                                //Delay searching 0.1sec
                                await Task.Delay(100);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    Logger.Log("Wifi Direct SearchDevice exception:" + exp.Message);
                }
            }).AsAsyncAction();
        }

        /// <summary>
        /// Dispose the instance
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Get current found wifidirect peer.
        /// </summary>
        public IAsyncOperation<IEnumerable<SelnotraPeerInformation>> GetPeerListAsync()
        {
            // Returns the live list rather than a snapshot; the next init or search clears this
            // same instance.
            return Task.Run<IEnumerable<SelnotraPeerInformation>>(() =>
            {
                return peerList;
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Init peer list
        /// </summary>
        private void InitPeerList()
        {
            // Called at the start of every init and search. Peers from earlier searches are
            // forgotten and will raise the event again.
            peerList.Clear();
        }

        /// <summary>
        /// Check the peerName is exist or not
        /// </summary>
        /// <param name="peerName">check peer name</param>
        /// <returns>true means exist,false means not</returns>
        private bool IsExistPeerList(string peerName)
        {
            foreach (SelnotraPeerInformation Peer in peerList)
            {
                if (string.Compare(peerName, Peer.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check current device is support wifidirect peer finding
        /// </summary>
        /// <returns>true means support,false means not</returns>
        private bool IsSupportedWiFiDirect()
        {
            //mechanism on the current device include one or more discovery mechanisms that support the definition of the current application.
            bool bSupported = false;
            try
            {
                // Only the Browse capability is tested. Any exception counts as unsupported.
                bSupported = (PeerFinder.SupportedDiscoveryTypes & PeerDiscoveryTypes.Browse) == PeerDiscoveryTypes.Browse;
            }
            catch (Exception exp)
            {
                bSupported = false;
                Logger.Log("IsSupportedWiFiDirect exception:" + exp.Message);
            }
            return bSupported;
        }
    }
}
