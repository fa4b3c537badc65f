/*
 * Opens a StreamSocket to a peer over Wi-Fi Direct through PeerFinder. Connect looks the peer up
 * by host name in WiFiDirectPeerList. It then makes up to three PeerFinder.ConnectAsync attempts,
 * polling each one for up to 60 seconds. A shared Cancel flag ties the calls together: Connect
 * clears it, while CancelConnect and DisConnect set it, dispose the peer's socket and restart
 * PeerFinder. Setting the flag ends the polling loop early. ReConnect simply runs Connect again.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.Proximity;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Evritra.SDKCommon;

namespace Evritra.ConnectSDK
{
    internal sealed class WiFiDirectConnect : IConnect
    {
        /// <summary>
        /// Checked every 100 ms while an attempt is polled. It is reset only at the start of
        /// Connect, not between attempts.
        /// </summary>
        bool Cancel = false;

        public IAsyncOperation<StreamSocket> Connect(SelnotraPeerInformation peerInfo)
        {
            return Task.Run(async () =>
            {
                // Cleared before connecting so that a cancel from an earlier session does not end
                // this one at once.
                this.Cancel = false;
                return await ConnectByPeerName(peerInfo.PlatformInformation.HostName);
            }).AsAsyncOperation();
        }

        internal async Task<StreamSocket> ConnectByPeerName(string sName)
        {
            PeerInformation peerInfo = await WiFiDirectPeerList.GetWifiDirectListInstance().GetPeerInformationByName(sName);

            int tryCount = 1;
            StreamSocket socket = null;
            if (peerInfo == null)
            {
                // An unknown peer name yields null without making any attempt.
                return null;
            }

            while (tryCount <= 3)
            {
                bool run = true;

                IAsyncOperation<StreamSocket> Operation = PeerFinder.ConnectAsync(peerInfo);
                // This handler runs when the operation finishes and is the only place a socket is
                // obtained. The loop below polls the captured run and socket locals instead of
                // awaiting the operation.
                Operation.Completed = (o, e) =>
                {
                    if (o.ErrorCode == null)
                    {
                        socket = o.GetResults();
                        Logger.Log("Get socket successful from Wifi-direct connect", LOGSEVERITY.Info);
                    }
                    else
                    {
                        Logger.Log("GetResult from Wifi-direct connect, error code=" + o.ErrorCode, LOGSEVERITY.Info);
                    }
                    run = false;
                };

                DateTime begintime = System.DateTime.Now;
                // The loop exits on completion, on Cancel, or after 60 seconds. With the 100 ms
                // delay, that is at most about 600 polls per attempt.
                while ((System.DateTime.Now - begintime).TotalSeconds <= 60 && run)  //to create group need 56 second at least.
                {
                    if (Cancel) break;
                    await Task.Delay(100);
                }

                if (socket != null)
                {
                    Logger.Log("WifiDirectConnect successed!", LOGSEVERITY.Info);
                    break;
                }
                else
                {
                    // If run is still true, no completion arrived because the attempt timed out or
                    // was cancelled. A still-running operation is then cancelled and closed before
                    // the next try.
                    if (run)
                    {
                        if (Operation.Status == AsyncStatus.Started)
                        {
                            Operation.Cancel();
                            Operation.Close();
                        }
                        Logger.Log("GetResult from Wifi-direct connect time out.", LOGSEVERITY.Info);
                    }
                    if (Cancel)
                    {
                        Logger.Log("Wifi Direct Connect is cancel.", LOGSEVERITY.Info);
                        if (socket != null)
                        {
                            Logger.Log("Wifi Direct Connect canceled, Socket Dispose.", LOGSEVERITY.Info);
                            socket.Dispose();
                            socket = null;
                        }
                        break;
                    }
                }
                // Three failed attempts of up to 60 seconds each can keep Connect busy for about
                // three minutes before it returns null.
                tryCount++;
            }
            return socket;
        }

        public void CancelConnect(SelnotraPeerInformation peerInfo)
        {
            try
            {
                Logger.Log("Wifi Direct is cancel to connect " + peerInfo.Name);
                // Setting the flag makes a Connect loop in progress stop polling within about 100
                // ms and give up its remaining attempts.
                Cancel = true;
                if (peerInfo.Socket != null)
                {
                    peerInfo.Socket.Dispose();
                    peerInfo.Socket = null;
                }

                // Stop followed by Start leaves PeerFinder running once the socket has been
                // released.
                PeerFinder.Stop();
                PeerFinder.Start();
            }
            catch (Exception e)
            {
                Logger.Log("WifiDirect CancelConnect exception:" + e.Message);
            }
        }

        public bool DisConnect(SelnotraPeerInformation peerInfo)
        {
            try
            {
                Logger.Log("ready to Disconnect to PeerInfo, Name=" + peerInfo.Name);
                Cancel = true;
                if (peerInfo.Socket != null)
                {
                    Logger.Log("Disconnect to PeerInfo successful, Name=" + peerInfo.Name);
                    peerInfo.Socket.Dispose();
                    peerInfo.Socket = null;
                }

                PeerFinder.Stop();
                PeerFinder.Start();
            }
            catch (Exception e)
            {
                Logger.Log("WifiDirect DisConnect exception:" + e.Message);
            }

            // Returns true even when disposing the socket or restarting PeerFinder threw and was
            // logged.
            return true;
        }


        public IAsyncOperation<StreamSocket> ReConnect(SelnotraPeerInformation peerInfo)
        {
            return Task.Run(async () =>
            {
                // Nothing is disconnected first. Connect clears Cancel and starts a fresh lookup
                // and a new set of attempts.
                return await Connect(peerInfo);
            }).AsAsyncOperation();
        }
    }
}
