namespace Evritra.ConnectSDK
{
    enum ProtocolType : ushort
    {
        CommandControl = 0,
        DataTransfer = 1
    }

    enum PacketType : ushort
    {
        /// <summary>
        /// Each response is its request value plus one, for example 0x012D to 0x012E.
        /// </summary>
        Discovery = 0x012D, //<Q-Discovery Request
        DiscoveryACK = 0x012E,  //<Q-Discovery Response
        Trigger = 0x0191,    //<T-trigger packet version 1.0
        CheckConnection = 0x01F5,  //<H-Check Connection packet version 1.0
        Unknown = 0xFFFF
    }
}
