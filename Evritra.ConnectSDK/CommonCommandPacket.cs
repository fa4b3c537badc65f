/*
 * Builds and decodes command packets that carry only a header. Encoding places the header at the
 * start of a zero-filled buffer of Packet.BufferSize bytes, and decoding rebuilds the packet from
 * a header that was already parsed.
 */
using System;
using System.Text;

namespace Evritra.ConnectSDK
{
    internal class CommonCommandPacket : Packet
    {
        public static CommonCommandPacket Parse(PacketHeader header, byte[] arrByte)
        {
			return __Decode(header, arrByte);
        }

        static private CommonCommandPacket __Decode(PacketHeader header, byte[] arrByte)
		{
            // arrByte is the part of the buffer that follows the header, so it must hold
            // BufferSize minus PacketHeader.ByteCount bytes; its content is not read.
            if (Packet.BufferSize != (arrByte.Length + PacketHeader.ByteCount))
                throw new ArgumentException();
            
            return new CommonCommandPacket(header.Type, header.Protocol);
        }
        
        public CommonCommandPacket(PacketType eType, ProtocolType eProtocolType = ProtocolType.CommandControl)
        {
            __Init(eType, eProtocolType);
        }

        public override byte[] GetBytes()
        {
            return __Encode();
        }

        private void __Init(PacketType eType, ProtocolType eProtocolType = ProtocolType.CommandControl)
		{
			// A data byte count of 0 makes Size equal to the header length, and Reserved is 0 for
			// packets built here.
			Header = Packet.CreateHeader(0, eProtocolType, eType, 0);
		}

		private byte[] __Encode()
		{
			byte[] arrByte = new byte[Packet.BufferSize];
			int iIndexInDestination = 0;

			// Only the header is written, so every byte after it stays zero.
			AppendBytes(Header.GetBytes(), arrByte, ref iIndexInDestination);

            return arrByte;
		}
    }
}
