/*
 * Describes a found peer: its transport type, IP address, TCP port, an optional socket, and
 * platform and device details. Name and UID are both cut from PlatformInformation.HostName, read
 * as 128 UID characters followed by the name.
 */
using System.Net.Sockets;
using System;
using Evritra.SDKCommon;

namespace Evritra.ConnectSDK
{
    public sealed class SelnotraPeerInformation
    {
        #region Public Properties
        public SelnotraPeerType Type
        {
            get;
            set;
        }
        public string Name
        {
            get
            {
               // Everything after the first 128 characters, upper-cased; a 135-character host name
               // yields a 7-character name. Fewer than 128 characters makes Substring throw
               // ArgumentOutOfRangeException.
               return (PlatformInformation == null? null: PlatformInformation.HostName.Substring(128).ToUpper());
            }
        }
        public string UID
        {
            get
            {
                // Also needs at least 128 characters; returns null only when PlatformInformation
                // is null.
                return PlatformInformation == null? null: PlatformInformation.HostName.Substring(0, 128);
            }
        }
        public int TCPPort
        {
            get
            {
                return _nTcpPort;
            }

            set
            {
                _nTcpPort = value;
            }
        }
        /// <summary>
        /// 13636, the QuickCast port, until set.
        /// </summary>
        int _nTcpPort = (int)SelnotraConnectPort.SelnotraDiscoveryApp_QuickCast;
        public string IPAddress
        {
            get;
            set;
        }

        public Socket Socket
        {
            get;
            set;
        }

        public PlatformInformation PlatformInformation
        {
            get;
            set;
        }

        public SelnotraDeviceInformation SelnotraDevInfo
        {
            get;
            set;
        }
        #endregion
    }
}
