/*
 * Error codes reported for connection failures.
 */
using System;

namespace Evritra.ConnectSDK
{
    /// <summary>
    /// connect error
    /// </summary>
    [FlagsAttribute]
    public enum SelnotraConnectError
    {

       Success         = 0x00000000,
       UDPError        = 0x00000001,
       UPNPError       = 0x00000002,
       /// <summary>
       /// The values are sequential codes, not bits: 3 equals UDPError | UPNPError, so test with
       /// equality. HasFlag(UDPError) is also true for 3 and 5.
       /// </summary>
       MDNSError       = 0x00000003,
       WiFiDirectError = 0x00000004,
       SoftAPError     = 0x00000005,
       UnKnownError     = 0x000000FF,
    };
}
