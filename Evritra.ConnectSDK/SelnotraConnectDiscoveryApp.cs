/*
 * Flags for discovery applications. The three app values are single bits and combine freely;
 * DiscHostSvc fills bits 12 to 15 (0xF000), apart from them.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Evritra.ConnectSDK
{
    [FlagsAttribute]
    public enum SelnotraConnectDiscoveryApp
    {
        SelnotraDiscoveryApp_None = 0x00000000,
        SelnotraDiscoveryApp_QuickControl = 0x00000001,
        SelnotraDiscoveryApp_QuickDisplay = 0x00000002,
        SelnotraDiscoveryApp_QuickCast = 0x00000004,
        SelnotraDiscoveryApp_DiscHostSvc = 0x0000F000

    }
}
