/*
 * Wraps the platform-information exchange packet as a discovery message. It decodes a full buffer
 * through the base parser and rebuilds the packet with either the Discovery or the DiscoveryACK
 * type.
 */
using System;
using Evritra.SDKCommon;

namespace Evritra.ConnectSDK
{
    internal class BroadcastCommandPacket : PlatformInformationExchangeCommandPacket
    {
        public static BroadcastCommandPacket Parse(byte[] arrByte)
        {
            PlatformInformationExchangeCommandPacket packet = PlatformInformationExchangeCommandPacket.Parse(arrByte);
            // Any header type other than DiscoveryACK becomes a plain Discovery, and the
            // customized data byte count falls back to its default of 0.
            bool bIsACK = (PacketType.DiscoveryACK == packet.Header.Type);
            return new BroadcastCommandPacket(packet.PlatformInformation, bIsACK, packet.Header.Reserved);
        }

		public BroadcastCommandPacket(PlatformInformation oPlatformInformation, bool bIsACK, uint iReserved)
            : base(oPlatformInformation, bIsACK ? PacketType.DiscoveryACK : PacketType.Discovery, iReserved)
        {
        }
    }
}
