/*
 * Encodes and decodes packets whose payload is a PlatformInformation serialized by
 * PlatformInformationPacketHelper. One decode path takes a header that was already parsed plus the
 * payload bytes after it. The other takes the whole fixed-size buffer and parses the header
 * itself. Both work out from the header's Size how many customized data bytes follow the platform
 * information, and encoding writes the header and then the information into a zero-filled buffer.
 */
using System;
using System.Text;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Evritra.ConnectSDK
{
    using PlatformInformation = Evritra.SDKCommon.PlatformInformation;
    using PlatformInformationPacketHelper = Evritra.SDKCommon.PlatformInformationPacketHelper;

    internal class PlatformInformationExchangeCommandPacket : Packet
    {
        static public PlatformInformationExchangeCommandPacket Parse(PacketHeader header, byte[] arrByte)
        {
            return __Decode(header, arrByte);
        }

        static private PlatformInformationExchangeCommandPacket __Decode(PacketHeader header, byte[] arrByte)
        {
            // Only the bytes after the header are expected, so arrByte.Length plus ByteCount must
            // equal BufferSize.
            if (Packet.BufferSize != (arrByte.Length + PacketHeader.ByteCount))
                throw new ArgumentException();
            
            PlatformInformation oPlatformInformation = PlatformInformationPacketHelper.Parse(arrByte);

            // The customized byte count is what Size leaves after the header and the information.
            // For example, Size 120 with a 20-byte header and 60 information bytes leaves 40.
            return new PlatformInformationExchangeCommandPacket(oPlatformInformation, header.Type, header.Reserved, header.Size - PacketHeader.ByteCount - PlatformInformationPacketHelper.PlatformInformationByteCount(oPlatformInformation));
        }

        static public PlatformInformationExchangeCommandPacket Parse(byte[] arrByte)
        {
            return __Decode(arrByte);
        }

        static private PlatformInformationExchangeCommandPacket __Decode(byte[] arrByte)
        {
            // This overload needs the whole buffer, header included.
            if (Packet.BufferSize != arrByte.Length)
                throw new ArgumentException();

            PacketHeader header = PacketHeader.Parse(arrByte);
            // The information is read starting at DataBeginIndex, directly after the header.
            PlatformInformation oPlatformInformation = PlatformInformationPacketHelper.Parse(arrByte, BufferSize, DataBeginIndex);

            return new PlatformInformationExchangeCommandPacket(oPlatformInformation, header.Type, header.Reserved, header.Size - PacketHeader.ByteCount - PlatformInformationPacketHelper.PlatformInformationByteCount(oPlatformInformation));
        }

        public PlatformInformationExchangeCommandPacket(PlatformInformation oPlatformInformation, PacketType ePacketType, uint iReserved, int iCustomizedDataByteCount = 0)
        {
            __Init(oPlatformInformation, ePacketType, iCustomizedDataByteCount, iReserved);
        }

        public PlatformInformation PlatformInformation { get; private set; }

        public override byte[] GetBytes()
        {
            return __Encode();
        }

        private void __Init(PlatformInformation oPlatformInformation, PacketType ePacketType, int iCustomizedDataByteCount, uint iReserved)
		{
            PlatformInformation = oPlatformInformation;
            // Header Size covers the information plus iCustomizedDataByteCount, while __Encode
            // writes only the header and the information.
            Header = Packet.CreateHeader(PlatformInformationPacketHelper.PlatformInformationByteCount(oPlatformInformation) + iCustomizedDataByteCount, ProtocolType.CommandControl, ePacketType, iReserved);
		}

		private byte[] __Encode()
		{
			byte[] arrByte = new byte[Packet.BufferSize];
			int iIndexInDestination = 0;

			AppendBytes(Header.GetBytes(), arrByte, ref iIndexInDestination);
            // Every byte after the information stays zero.
            AppendBytes(PlatformInformationPacketHelper.GetBytes(PlatformInformation), arrByte, ref iIndexInDestination);

            return arrByte;
		}
    }
}
