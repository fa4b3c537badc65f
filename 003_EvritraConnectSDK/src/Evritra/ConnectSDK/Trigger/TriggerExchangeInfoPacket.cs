using System;

namespace Evritra.ConnectSDK.Trigger
{
    class TriggerExchangeInfoPacket : Packet
    {
        public static TriggerExchangeInfoPacket Parse(Byte[] arrByte)
        {
            return __Decode(arrByte);
        }
        private static TriggerExchangeInfoPacket __Decode(Byte[] arrByte)
        {
            if (BufferSize != arrByte.Length)
            {
                throw new ArgumentException();
            }

            PacketHeader.Parse(arrByte);
            int iByteIndex = PacketHeader.ByteCount;
            int iHostNameByteCount = BitConverter.ToInt32(arrByte, iByteIndex);
            iByteIndex += 4;
            String strHstName = System.Text.Encoding.Unicode.GetString(arrByte, iByteIndex, iHostNameByteCount);
            iByteIndex += iHostNameByteCount;


            int iIPStringByteCount = BitConverter.ToInt32(arrByte, iByteIndex);
            iByteIndex += 4;
            String strIP = System.Text.Encoding.Unicode.GetString(arrByte, iByteIndex, iIPStringByteCount);
            iByteIndex += iIPStringByteCount;


            int iMaskStringByteCount = BitConverter.ToInt32(arrByte, iByteIndex);
            iByteIndex += 4;
            String strMask = System.Text.Encoding.Unicode.GetString(arrByte, iByteIndex, iMaskStringByteCount);
            iByteIndex += iMaskStringByteCount;


            int iGatewayStringByteCount = BitConverter.ToInt32(arrByte, iByteIndex);
            iByteIndex += 4;
            String strGateway = System.Text.Encoding.Unicode.GetString(arrByte, iByteIndex, iGatewayStringByteCount);
            iByteIndex += iGatewayStringByteCount;
            PeerTypes oSupportedPeerTypes = (PeerTypes)BitConverter.ToInt32(arrByte, iByteIndex);

            ExchangeInfo oNFCExchangeInfo = new ExchangeInfo();
            oNFCExchangeInfo.HostName = strHstName;
            oNFCExchangeInfo.IP = strIP;
            oNFCExchangeInfo.Mask = strMask;
            oNFCExchangeInfo.Gateway = strGateway;
            oNFCExchangeInfo.SupportedPeerTypes = oSupportedPeerTypes;

            return new TriggerExchangeInfoPacket(oNFCExchangeInfo);
        }
        public TriggerExchangeInfoPacket(ExchangeInfo oExchangeInfo)
        {
            __Init(oExchangeInfo);
        }

        public ExchangeInfo ExchangeInfo
        {
            get;
            private set;
        }

        private int _HostNameByteCount { get; set; }
        private int _IPStringByteCount { get; set; }
        private int _MaskStringByteCount { get; set; }
        private int _GatewayStringByteCount { get; set; }

        public override byte[] GetBytes()
        {
            return __Encode();
        }

        private void __Init(ExchangeInfo oExchangeInfo)
        {
            ExchangeInfo = oExchangeInfo;
            _HostNameByteCount = oExchangeInfo.HostName.Length * 2;
            _IPStringByteCount = oExchangeInfo.IP.Length * 2;
            _MaskStringByteCount = oExchangeInfo.Mask.Length * 2;
            _GatewayStringByteCount = oExchangeInfo.Gateway.Length * 2;

            int iDataLength = _HostNameByteCount
                  + _IPStringByteCount
                  + _MaskStringByteCount
                  + _GatewayStringByteCount
                  + 4 * 4 + 4;
            this.Header = CreateHeader(iDataLength, ProtocolType.CommandControl, PacketType.Trigger, 0);
        }
        private byte[] __Encode()
        {
            Byte[] bBuffer = new Byte[BufferSize];

            int index = 0;
            AppendBytes(this.Header.GetBytes(), bBuffer, ref index);


            AppendBytes(BitConverter.GetBytes(_HostNameByteCount), bBuffer, ref index);
            byte[] arrHostNameBuffer = System.Text.Encoding.Unicode.GetBytes(ExchangeInfo.HostName);
            AppendBytes(arrHostNameBuffer, bBuffer, ref index);

            AppendBytes(BitConverter.GetBytes(_IPStringByteCount), bBuffer, ref index);
            byte[] arrIPBuffer = System.Text.Encoding.Unicode.GetBytes(ExchangeInfo.IP);
            AppendBytes(arrIPBuffer, bBuffer, ref index);


            AppendBytes(BitConverter.GetBytes(_MaskStringByteCount), bBuffer, ref index);
            byte[] arrMaskBuffer = System.Text.Encoding.Unicode.GetBytes(ExchangeInfo.Mask);
            AppendBytes(arrMaskBuffer, bBuffer, ref index);


            AppendBytes(BitConverter.GetBytes(_GatewayStringByteCount), bBuffer, ref index);
            byte[] arrGatewayBuffer = System.Text.Encoding.Unicode.GetBytes(ExchangeInfo.Gateway);
            AppendBytes(arrGatewayBuffer, bBuffer, ref index);

            AppendBytes(BitConverter.GetBytes((int)ExchangeInfo.SupportedPeerTypes), bBuffer, ref index);
            return bBuffer;
        }
    }
}
