/*
 * Opens, cancels and closes TCP connections to peers on the local subnet. Connect and ReConnect
 * run on the thread pool and expose the work as a WinRT async operation. CancelConnect and
 * DisConnect mark the peer in a weak table and dispose its socket. Connect checks that mark after
 * its await, so a socket that finishes connecting after a cancel is thrown away.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Sockets;
using Evritra.SDKCommon;

namespace Evritra.ConnectSDK
{
    class IPSubnetConnect : IConnect
    {
        // the peers whose connect was cancelled or disconnected since it began
        private readonly ConditionalWeakTable<SelnotraPeerInformation, object> Cancelled = new ConditionalWeakTable<SelnotraPeerInformation, object>();

        /// <summary>
        /// Returns the connected socket, which is also stored on peerInfo.Socket. It returns null
        /// when the connection fails, or when it is cancelled or disconnected before it completes;
        /// errors are logged, not thrown.
        /// </summary>
        public IAsyncOperation<StreamSocket> Connect(SelnotraPeerInformation peerInfo)
        {
            return Task.Run<StreamSocket>(new Func<Task<StreamSocket>>(async () =>
            {
                // Clears any earlier cancel mark, so a new attempt is not discarded because of a
                // previous cancel.
                Cancelled.Remove(peerInfo);
                StreamSocket socket = null;
                try
                {
                    HostName hostName = new HostName(peerInfo.IPAddress);
                    socket = new StreamSocket();
                    await socket.ConnectAsync(hostName, peerInfo.TCPPort.ToString());
                    peerInfo.Socket = socket;
                }
                catch (Exception ex)
                {
                    if (socket != null)
                    {
                        socket.Dispose();
                        socket = null;
                    }
                    Logger.Log("Connect to peerinfo( " + peerInfo.Name + " ) exception with msg: " + ex.Message, LOGSEVERITY.ERROR);
                }
                finally
                {
                    // The table is keyed by object reference, so only a cancel on this same
                    // peerInfo object counts. The stored value is null, so only the entry's
                    // presence is tested.
                    if (Cancelled.TryGetValue(peerInfo, out _) && socket != null)
                    {

                        socket.Dispose();
                        socket = null;
                        peerInfo.Socket = null;
                    }
                }

                return socket;
            })).AsAsyncOperation<StreamSocket>();
        }

        public void CancelConnect(SelnotraPeerInformation peerInfo)
        {
            try
            {
                // Adds a marker entry with a null value if none exists. An in-flight Connect sees
                // it after its await and disposes the late socket.
                Cancelled.GetValue(peerInfo, p => null);
                if (peerInfo.Socket != null)
                {
                    peerInfo.Socket.Dispose();
                    peerInfo.Socket = null;
                }

                SDKCommon.Logger.Log("Cancel Connect to peer=" + peerInfo.Name + " ,IP=" + peerInfo.IPAddress);
            }
            catch (Exception ex)
            {
                SDKCommon.Logger.Log("IPSubnet CancelConnect exception:" + ex.Message, SDKCommon.LOGSEVERITY.ERROR);
            }

        }

        public bool DisConnect(SelnotraPeerInformation peerInfo)
        {
            try
            {
                Cancelled.GetValue(peerInfo, p => null);
                if (peerInfo.Socket != null)
                {
                    peerInfo.Socket.Dispose();
                    peerInfo.Socket = null;
                }

                SDKCommon.Logger.Log("Disconnect to peer=" + peerInfo.Name + " ,IP=" + peerInfo.IPAddress);
            }
            catch (Exception ex)
            {
                SDKCommon.Logger.Log("IPSubnet DisConnect exception:" + ex.Message, SDKCommon.LOGSEVERITY.ERROR);
            }

            // Returns true even when disposing the socket threw.
            return true;
        }

        public IAsyncOperation<StreamSocket> ReConnect(SelnotraPeerInformation peerInfo)
        {
            return Task.Run<StreamSocket>(new Func<Task<StreamSocket>>(async () =>
            {
                SDKCommon.Logger.Log("Reconnect to peer=" + peerInfo.Name + " ,IP=" + peerInfo.IPAddress);
                // Reconnecting is a fresh Connect, which first clears the cancel mark.
                return await this.Connect(peerInfo);
            })).AsAsyncOperation<StreamSocket>();
        }
    }
}
