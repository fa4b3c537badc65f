/*
 * Port numbers per discovery app; plain integers, not bits. QuickCast's 13636 is
 * SelnotraPeerInformation's default TCPPort.
 */
using System;

namespace Evritra.ConnectSDK
{
    [FlagsAttribute]
    public enum SelnotraConnectPort
    {
        SelnotraDiscoveryApp_Reserved = 13635,

        SelnotraDiscoveryApp_QuickCast = 13636,

        SelnotraDiscoveryApp_QuickControl = 13656,

        SelnotraDiscoveryApp_QuickDisplay = 13676
    }
}
