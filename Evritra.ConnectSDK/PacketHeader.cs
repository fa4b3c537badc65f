/*
 * Converts the header struct to and from raw bytes by marshaling it through unmanaged memory, so
 * its byte layout follows the declaration order of the properties' backing fields. ByteCount
 * caches the marshaled size, and the packet classes use it as the offset where the payload starts.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.ConnectSDK
{
    internal struct PacketHeader
    {
        static private int _iByteCount = 0;

        /// <summary>
        /// Reads the first ByteCount bytes of arrByte, and a shorter array makes Marshal.Copy
        /// throw. The unmanaged buffer is freed in finally even when copying fails.
        /// </summary>
        static public PacketHeader Parse(byte[] arrByte)
        {
            Type type = typeof(PacketHeader);
            int size = Marshal.SizeOf(type);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(arrByte, 0, buffer, size);

                return (PacketHeader)Marshal.PtrToStructure(buffer, type);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }


        static public int ByteCount
        {
            get
            {
                // A value of 0 means the size has not been measured yet; it is computed on first
                // access and reused afterwards.
                if (_iByteCount == 0)
                {
                    Type type = typeof(PacketHeader);
                    _iByteCount = Marshal.SizeOf(type);
                }

                return _iByteCount;
            }
        }

        public uint Flag { get; set; }
        public int Size { get; set; }
        public ProtocolType Protocol { get; set; }
        public PacketType Type { get; set; }
        public uint Reserved { get; set; }

        public byte[] GetBytes()
        {
            int size = Marshal.SizeOf(this);

            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // false, because the newly allocated buffer holds no earlier structure whose
                // contents would need releasing.
                Marshal.StructureToPtr(this, buffer, false);

                byte[] arrBytes = new byte[size];
                Marshal.Copy(buffer, arrBytes, 0, size);
                
                return arrBytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
