/*
 * Flags for peer transports, one bit each, so they combine; for example IPSubnet | NFC is 5.
 */
using System;

namespace Evritra.ConnectSDK
{
    [FlagsAttribute]
    public enum SelnotraPeerType
    {
        Unkonwn = 0x00000000,

        IPSubnet = 0x00000001,

        WiFiDirect = 0x00000002,

        NFC = 0x00000004,

        SoftAP = 0x00000008,

        Reserved = 0x80
    };
}
