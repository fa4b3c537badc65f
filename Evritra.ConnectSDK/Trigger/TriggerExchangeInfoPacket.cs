using System;
using System.Text;

namespace Evritra.ConnectSDK.Trigger
{
    /// <summary>
    /// Layout after the header: four Int32 byte counts, each followed by its UTF-16 string (host,
    /// IP, mask, gateway), then an Int32 of peer types.
    /// </summary>
    internal class TriggerExchangeInfoPacket : Packet
    {
        #region Methods
        public static TriggerExchangeInfoPacket Parse(byte[] arrByte)
        {
            return __Decode(arrByte);
        }

        private static TriggerExchangeInfoPacket __Decode(byte[] arrByte)
        {
            // Only buffers of exactly BufferSize bytes are accepted, matching what __Encode
            // produces.
            if (Packet.BufferSize != arrByte.Length)
            {
                throw new ArgumentException();
            }

            PacketHeader.Parse(arrByte);

            int offset = PacketHeader.ByteCount;

            int hostLengthByteCount = __ReadFieldLength(arrByte, offset);
            offset += 4;

            string strHostName = Encoding.Unicode.GetString(arrByte, offset, hostLengthByteCount);
            offset += hostLengthByteCount;

            int ipLengthByteCount = __ReadFieldLength(arrByte, offset);
            offset += 4;

            string strIp = Encoding.Unicode.GetString(arrByte, offset, ipLengthByteCount);
            offset += ipLengthByteCount;

            int maskLengthByteCount = __ReadFieldLength(arrByte, offset);
            offset += 4;

            string strMask = Encoding.Unicode.GetString(arrByte, offset, maskLengthByteCount);
            offset += maskLengthByteCount;

            int gatewayLengthByteCount = __ReadFieldLength(arrByte, offset);
            offset += 4;

            string strGateway = Encoding.Unicode.GetString(arrByte, offset, gatewayLengthByteCount);
            offset += gatewayLengthByteCount;

            // The final peer-type Int32 must still fit in the buffer after the four strings.
            if (offset < 0 || offset > arrByte.Length - sizeof(Int32))
            {
                throw new ArgumentException();
            }

            SelnotraPeerType oSupportedPeerType = (SelnotraPeerType)BitConverter.ToInt32(arrByte, offset);

            return new TriggerExchangeInfoPacket(new TriggerExchangeInfo
            {
                HostName = strHostName,
                IP = strIp,
                Mask = strMask,
                Gateway = strGateway,
                SupportedPeerTypes = oSupportedPeerType
            });
        }

        /// <summary>
        /// Both the 4-byte prefix and the length it declares must fit in the rest of the buffer.
        /// For example, in a 64-byte buffer at offset 10 the length may be at most 50.
        /// </summary>
        private static int __ReadFieldLength(byte[] arrByte, int offset)
        {
            if (offset < 0 || offset > arrByte.Length - sizeof(Int32))
            {
                throw new ArgumentException();
            }

            int nLength = BitConverter.ToInt32(arrByte, offset);
            if (nLength < 0 || nLength > arrByte.Length - offset - sizeof(Int32))
            {
                throw new ArgumentException();
            }

            return nLength;
        }

        public TriggerExchangeInfoPacket(TriggerExchangeInfo oExchangeInfo)
        {
            __Init(oExchangeInfo);
        }

        #endregion

        #region Properties
        public TriggerExchangeInfo ExchangeInfo
        {
            get;
            private set;
        }

        private Int32 _HostNameByteCount
        {
            get;
            set;
        }

        private Int32 _IPStringByteCount
        {
            get;
            set;
        }

        private Int32 _MaskStringByteCount
        {
            get;
            set;
        }

        private Int32 _GatewayStringByteCount
        {
            get;
            set;
        }
        #endregion

        #region Override Functions
        public override byte[] GetBytes()
        {
            return __Encode();
        }

        #endregion

        #region Private Static Functions
        #endregion

        #region Private Functions

        private void __Init(TriggerExchangeInfo oExchangeInfo)
        {
            ExchangeInfo = oExchangeInfo;

            // Each UTF-16 char is two bytes, so "PC-1" gives 8. This matches
            // Encoding.Unicode.GetBytes below. All four strings must be non-null.
            _HostNameByteCount = oExchangeInfo.HostName.Length * 2;
            _IPStringByteCount = oExchangeInfo.IP.Length * 2;
            _MaskStringByteCount = oExchangeInfo.Mask.Length * 2;
            _GatewayStringByteCount = oExchangeInfo.Gateway.Length * 2;

            int nLengthWithoutHeaderBytes = _HostNameByteCount + _IPStringByteCount + _MaskStringByteCount + _GatewayStringByteCount + sizeof(Int32) + sizeof(Int32) + sizeof(Int32) + sizeof(Int32) + sizeof(SelnotraPeerType);

            Header = Packet.CreateHeader(nLengthWithoutHeaderBytes, ProtocolType.CommandControl, PacketType.Trigger, 0);
        }

        private byte[] __Encode()
        {
            // A new array is zero-filled, so any space after the last field stays zero.
            var arrByte = new byte[Packet.BufferSize];

            int nOffset = 0;

            Packet.AppendBytes(Header.GetBytes(), arrByte, ref nOffset);

            Packet.AppendBytes(BitConverter.GetBytes(_HostNameByteCount), arrByte, ref nOffset);
            var arrHostNameBytes = Encoding.Unicode.GetBytes(ExchangeInfo.HostName);
            Packet.AppendBytes(arrHostNameBytes, arrByte, ref nOffset);

            Packet.AppendBytes(BitConverter.GetBytes(_IPStringByteCount), arrByte, ref nOffset);
            var arrIPBytes = Encoding.Unicode.GetBytes(ExchangeInfo.IP);
            Packet.AppendBytes(arrIPBytes, arrByte, ref nOffset);

            Packet.AppendBytes(BitConverter.GetBytes(_MaskStringByteCount), arrByte, ref nOffset);
            var arrMaskByte = Encoding.Unicode.GetBytes(ExchangeInfo.Mask);
            Packet.AppendBytes(arrMaskByte, arrByte, ref nOffset);

            Packet.AppendBytes(BitConverter.GetBytes(_GatewayStringByteCount), arrByte, ref nOffset);
            var arrGatewayBytes = Encoding.Unicode.GetBytes(ExchangeInfo.Gateway);
            Packet.AppendBytes(arrGatewayBytes, arrByte, ref nOffset);

            // Written as Int32 to match the BitConverter.ToInt32 read in __Decode.
            Packet.AppendBytes(BitConverter.GetBytes((Int32)ExchangeInfo.SupportedPeerTypes), arrByte, ref nOffset);

            return arrByte;
        }
        #endregion
    }
}
