namespace Evritra.ConnectSDK
{
    using System.Runtime.InteropServices.WindowsRuntime;

    internal enum PacketType : ushort
    {
        Discovery = 301,
        DiscoveryACK = 302,
        Trigger = 401,
        CheckConnection = 501,

        Unknown = ushort.MaxValue,
    }

    internal enum ProtocolType : ushort
    {
        CommandControl,
        DataTransfer
    }
}
