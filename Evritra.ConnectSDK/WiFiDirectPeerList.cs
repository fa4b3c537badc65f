/*
 * Keeps one shared Wi-Fi Direct peer list that a search fills in and connection code later looks
 * up by display name. GetWifiDirectListInstance creates the single instance on first call and
 * returns it afterwards. SetPeerInfoList replaces the stored list and logs its names.
 * GetPeerInformationByName first tries to fill an absent or empty list by restarting PeerFinder
 * and searching again, then returns the first peer whose name matches without regard to case, or
 * null.
 */
using Evritra.SDKCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Networking.Proximity;

namespace Evritra.ConnectSDK
{
    sealed class WiFiDirectPeerList
    {
        private static WiFiDirectPeerList _instance;
        private IEnumerable<PeerInformation> _Peerlist;


        /// <summary>
        /// Get WifiPeer List Instance
        /// </summary>
        /// <returns>Target WifiPeer List</returns>
        public static WiFiDirectPeerList GetWifiDirectListInstance()
        {
            if (_instance == null)
            {
                //Create the new instance   
                _instance = new WiFiDirectPeerList();
                return _instance;
            }
            return _instance;
        }

        /// <summary>
        /// Save peer list
        /// </summary>
        public void SetPeerInfoList(IReadOnlyList<PeerInformation> oPeerList)
        {
            _Peerlist = oPeerList;

            // Each name is followed by ", ", so the logged text ends with a trailing separator,
            // and an empty list logs nothing after the colon.
            string S = "";
            foreach (PeerInformation peer in _Peerlist)
            {
                S += peer.DisplayName;
                S += ", ";
            }
            Logger.Log("Search: Wifi Direct search peer list is:" + S);
        }

        /// <summary>
        /// Get peer list
        /// </summary>
        public IReadOnlyList<PeerInformation> GetPeerInfoList()
        {
            // The cast gives null while nothing has been stored yet.
            return _Peerlist as IReadOnlyList<PeerInformation>;
        }

        /// <summary>
        /// Get peer information by name
        /// </summary>
        /// <param name="sName">target peer's name</param>
        /// <returns></returns>
        public async Task<PeerInformation> GetPeerInformationByName(string sName)
        {
            #region Retry find peer list for fixed times
            if (_Peerlist == null || _Peerlist.Count() == 0)
            {
                //research peer list
                int RetryNum = 0;
                // The loop ends as soon as a search returns peers. Otherwise it runs searches at
                // RetryNum 0, 1, 2, 3 and 4, which is five in all, with 100 ms between them, and
                // the check after the fifth stops it.
                while (_Peerlist == null || _Peerlist.Count() == 0)
                {
                    // Stopping and then starting PeerFinder restarts discovery before each search.
                    PeerFinder.Stop();
                    PeerFinder.Start();
                    Logger.Log("_Peerlist is null, or counts=0, re-search, circle times=" + RetryNum);
                    _Peerlist = await PeerFinder.FindAllPeersAsync();
                    Logger.Log("Peer list re-search finish");

                    if (RetryNum > 3)
                    {
                        break;
                    }
                    await Task.Delay(100);
                    RetryNum++;
                }
            }
            #endregion


            if (_Peerlist != null)
            {
                foreach (PeerInformation peer in _Peerlist)
                {
                    // A case-insensitive ordinal compare, so "Printer" matches "PRINTER".
                    if (string.Compare(peer.DisplayName, sName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        Logger.Log("Connect: find peer is:" + peer.DisplayName);
                        return peer;
                    }
                    else
                    {
                        Logger.Log("Connect: can not find peer, current peer is:" + peer.DisplayName);
                    }
                }

                #region Record WSD search peer list if peer not found.
                // No peer matched, so all the names searched are logged for diagnosis.
                string S = "";
                //Write log
                foreach (PeerInformation peer in _Peerlist)
                {
                    S += peer.DisplayName;
                    S += ", ";
                }
                Logger.Log("Connect failure: Wifi Direct search peer list is:" + S);
                #endregion
                return null;
            }
            else
            {
                Logger.Log("Cannot get Proximity.PeerInformation from list, list is null, peer name=" + sName);
                return null;
            }
        }

        //Get HostName by ProximityDisplayName
        private string GetHostNameByProximityName(string peerDisplayName)
        {
            // Returns the text after the first 128 characters. A name of exactly 128 characters
            // gives "", and a shorter one throws ArgumentOutOfRangeException.
            return peerDisplayName.Substring(128);
        }

    }             
}
