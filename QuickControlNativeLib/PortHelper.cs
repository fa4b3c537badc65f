/*
 * Tests a TCP port by briefly listening on it on all IPv4 addresses; if Start throws a
 * SocketException, the port is taken.
 */
using System.Net;
using System.Net.Sockets;

namespace QuickControlNativeLib
{
    public static class PortHelper
    {
        /// <summary>
        /// Whether the TCP port is free on this machine.
        /// </summary>
        public static bool CheckAvailability(int port)
        {
            var listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                // This runs on both paths, so the port is released again before the caller binds
                // it.
                listener.Stop();
            }
        }
    }
}
