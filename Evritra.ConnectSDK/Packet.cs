/*
 * Base for fixed-size packets. It supplies the 4 KB buffer length, the flag value stamped into
 * each header, a header factory, and a helper that copies byte arrays into a buffer one after
 * another.
 */
using System;

namespace Evritra.ConnectSDK
{
    abstract internal class Packet
    {
        static public uint Flag { get { return 0xfdfefdfe; } }
        static public int BufferSize { get { return 4 * 1024; } }
        static public int DataBeginIndex { get { return PacketHeader.ByteCount; } }

        static public void AppendBytes(byte[] arrSource, byte[] arrDestination, ref int iIndexInDestination)
        {
            // Array.Copy throws if the source does not fit between the index and the end of the
            // destination.
            Array.Copy(arrSource, 0, arrDestination, iIndexInDestination, arrSource.Length);

            // Advancing the index lets successive calls lay arrays end to end.
            iIndexInDestination += arrSource.Length;
        }

        static public PacketHeader CreateHeader(int iDataByteCount, ProtocolType eProtocolType, PacketType ePacketType, uint iReserved)
        {
            // Size counts the header plus the payload, so a 60-byte payload gives ByteCount + 60.
            return new PacketHeader()
            {
                Flag = Flag,
                Size = (PacketHeader.ByteCount + iDataByteCount),
                Protocol = eProtocolType,
                Type = ePacketType,
                Reserved = iReserved,
            };
        }

        abstract public byte[] GetBytes();

        public PacketHeader Header { get; set; }
    }
}
