/*
 * Converts PlatformInformation to and from its packet layout. Each field uses the machine byte
 * order BitConverter gives. The layout is four versions of four Int32 values, then brand, device
 * type and language as UInt32, the host-name byte count as Int32, and finally the host name in
 * UTF-16. GetBytes fills an exactly sized array by appending each field at a running index; the
 * Parse overloads copy the input to an array and read the same fields back at fixed offsets,
 * checking that the declared name length fits. Validate only checks that the object and its four
 * versions are non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evritra.SDKCommon
{
    /// <summary>
    /// UDP hdsp advertise patter, which helps client to evaluate service api compatibility.  
    /// </summary>

    public static class PlatformInformationPacketHelper
    {
        public static PlatformInformation Parse(IList<byte> arrByte)
        {
            // Decodes from offset 0; bytes after the host name are ignored.
            return __Decode(arrByte.ToArray());
        }

        public static PlatformInformation Parse(IList<byte> arrByte, int iLength, int iStartIndex)
        {
            // The array is copied before decoding, so the caller's list is only read.
            return __Decode(arrByte.ToArray(), iLength, iStartIndex);
        }

        /// <summary>
        /// PlatformInformation's bytes : DiscoveryProtocol+ TransferProtocol + SoftwareVersion + OSVersion + Brand   + DeviceType+ Language  + iHostNameByteCount+ HostName
        ///                                       |------------16---------|---------16-------------|---------16---------|-------16----------|---4-----|------4-----|----4------|----4---------|---iHostNameByteCount---|
        ///                                       |---------------------------------------------PlatformInformationFixedPartByteCount------------------------------------------------|
        /// </summary>
        /// <returns></returns>
        public static byte[] GetBytes(this PlatformInformation oPlatformInfo)
        {
            // Eighty fixed bytes plus the stored name count; a 10-char name with count 20 needs
            // 100 bytes.
            byte[] arrResult = new byte[PlatformInformationByteCount(oPlatformInfo)];
            int iIndexInDestination = 0;

            // The order of these appends is the order both decoders read back, so the two sides
            // must change together.
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.DiscoveryProtocol.Major), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.DiscoveryProtocol.Minor), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.DiscoveryProtocol.Build), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.DiscoveryProtocol.Revision), arrResult, ref iIndexInDestination);

            AppendBytes(BitConverter.GetBytes(oPlatformInfo.TransferProtocol.Major), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.TransferProtocol.Minor), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.TransferProtocol.Build), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.TransferProtocol.Revision), arrResult, ref iIndexInDestination);

            AppendBytes(BitConverter.GetBytes(oPlatformInfo.SoftwareVersion.Major), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.SoftwareVersion.Minor), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.SoftwareVersion.Build), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.SoftwareVersion.Revision), arrResult, ref iIndexInDestination);
            
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.OSVersion.Major), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.OSVersion.Minor), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.OSVersion.Build), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.OSVersion.Revision), arrResult, ref iIndexInDestination);
            
            // Enums go out as their uint values, four bytes each.
            AppendBytes(BitConverter.GetBytes((uint)oPlatformInfo.Brand), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes((uint)oPlatformInfo.DeviceType), arrResult, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes((uint)oPlatformInfo.Language), arrResult, ref iIndexInDestination);
            // Written from the property, not recomputed from HostName.
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.iHostNameByteCount), arrResult, ref iIndexInDestination);


            // This check runs after the fixed part is filled, so an empty name throws and no array
            // is returned.
            if (string.IsNullOrEmpty(oPlatformInfo.HostName))
                throw new System.Exception("HostName is empty");

            // UTF-16 little-endian with no byte order mark, two bytes per char.
            byte[] arrHostNameUnicode = Encoding.Unicode.GetBytes(oPlatformInfo.HostName);  
            AppendBytes(arrHostNameUnicode, arrResult, ref iIndexInDestination);

            return arrResult;
        }


        private static void AppendBytes(byte[] arrSource, byte[] arrDestination, ref int iIndexInDestination)
        {
            // Array.Copy throws when the source does not fit, so GetBytes throws here when
            // iHostNameByteCount is smaller than the name's real size.
            Array.Copy(arrSource, 0, arrDestination, iIndexInDestination, arrSource.Length);
            iIndexInDestination += arrSource.Length;
        }


        public static int PlatformInformationFixedPartByteCount
        {
            get
            {
                // Four versions times four Int32 times four bytes is 64, plus four 4-byte fields,
                // gives 80.
                return 16 + 16+ 16+ 16+ 4 + 4 + 4 + 4;
            }
        }

        public static int PlatformInformationByteCount(PlatformInformation oPlatformInformation)
        {
            // Relies on iHostNameByteCount alone, not on the current HostName.
            return PlatformInformationFixedPartByteCount + oPlatformInformation.iHostNameByteCount;
        }


        public static bool Validate(this PlatformInformation platformInformation)
        {
            // Brand, device type, language and host name are not checked.
            if (platformInformation != null && platformInformation.DiscoveryProtocol != null && platformInformation.TransferProtocol != null
                && platformInformation.SoftwareVersion != null && platformInformation.OSVersion != null)
                return true;
            return false;
        }
      
        private static PlatformInformation __Decode(byte[] arrByte)
        {
            int iStartIndex = 0;

            // No length check precedes the fixed part here, so an array shorter than 80 bytes
            // makes BitConverter throw an ArgumentException or one of its subclasses.
            Version oDiscoveryProtocolVersion = new Version(BitConverter.ToInt32(arrByte, iStartIndex), BitConverter.ToInt32(arrByte, iStartIndex + 4), BitConverter.ToInt32(arrByte, iStartIndex + 8), BitConverter.ToInt32(arrByte, iStartIndex + 12));
            iStartIndex += 16;
            Version oTransferProtocolVersion = new Version(BitConverter.ToInt32(arrByte, iStartIndex), BitConverter.ToInt32(arrByte, iStartIndex + 4), BitConverter.ToInt32(arrByte, iStartIndex + 8), BitConverter.ToInt32(arrByte, iStartIndex + 12));
            iStartIndex += 16;
            Version oSoftwareVersion = new Version(BitConverter.ToInt32(arrByte, iStartIndex), BitConverter.ToInt32(arrByte, iStartIndex + 4), BitConverter.ToInt32(arrByte, iStartIndex + 8), BitConverter.ToInt32(arrByte, iStartIndex + 12));
            iStartIndex += 16;
            Version oOsVersion = new Version(BitConverter.ToInt32(arrByte, iStartIndex), BitConverter.ToInt32(arrByte, iStartIndex + 4), BitConverter.ToInt32(arrByte, iStartIndex + 8), BitConverter.ToInt32(arrByte, iStartIndex + 12));
            iStartIndex += 16;

            BrandType eBrand = (BrandType)BitConverter.ToUInt32(arrByte, iStartIndex);
            iStartIndex += 4;
            DeviceType eDeviceType = (DeviceType)BitConverter.ToUInt32(arrByte, iStartIndex);
            iStartIndex += 4;
            // An enum cast accepts any number, so unknown codes pass through as plain values.
            LanguageType eLanguage = (LanguageType)(BitConverter.ToUInt32(arrByte, iStartIndex));
            iStartIndex += 4;
            int iHostNameByteCount = BitConverter.ToInt32(arrByte, iStartIndex);
            iStartIndex += 4;
            // Rejects a negative count or one larger than the bytes left; a 100-byte array with
            // count 30 fails, since 20 bytes follow the 80-byte fixed part.
            if (iHostNameByteCount < 0 || iHostNameByteCount > arrByte.Length - iStartIndex)
            {
                throw new System.ArgumentException();
            }
            string sHostName = Encoding.Unicode.GetString(arrByte, iStartIndex, iHostNameByteCount);
            
            // The constructor recomputes the byte count from the decoded name; the packet's count
            // is used only to slice the bytes.
            return new PlatformInformation(oDiscoveryProtocolVersion, oTransferProtocolVersion, oSoftwareVersion, oOsVersion, eBrand, eDeviceType, eLanguage, sHostName);
        
         }


        private static PlatformInformation __Decode(byte[] arrByte, int iLength, int iStartIndex)
        {
            // The one-char string adds 2 bytes to the required minimum.
            string sUID = "1";
            // iLength minus iStartIndex must be at least 82; with iStartIndex 10, iLength 91 gives
            // 79 and throws, while 92 passes.
            if (PlatformInformationFixedPartByteCount > (iLength - iStartIndex- sUID.Length*2))
            {
                throw new System.ArgumentException();
            }

            // Same layout as the other overload, with every offset shifted by iStartIndex.
            int iIndex = iStartIndex;
            Version oDiscoveryProtocolVersion = new Version(BitConverter.ToInt32(arrByte, iIndex), BitConverter.ToInt32(arrByte, iIndex + 4), BitConverter.ToInt32(arrByte, iIndex + 8), BitConverter.ToInt32(arrByte, iIndex + 12));
            iIndex += 16;
            Version oTransferProtocolVersion = new Version(BitConverter.ToInt32(arrByte, iIndex), BitConverter.ToInt32(arrByte, iIndex + 4), BitConverter.ToInt32(arrByte, iIndex + 8), BitConverter.ToInt32(arrByte, iIndex + 12));
            iIndex += 16;
            Version oSoftwareVersion = new Version(BitConverter.ToInt32(arrByte, iIndex), BitConverter.ToInt32(arrByte, iIndex + 4), BitConverter.ToInt32(arrByte, iIndex + 8), BitConverter.ToInt32(arrByte, iIndex + 12));
            iIndex += 16;
            Version oOsVersion = new Version(BitConverter.ToInt32(arrByte, iIndex), BitConverter.ToInt32(arrByte, iIndex + 4), BitConverter.ToInt32(arrByte, iIndex + 8), BitConverter.ToInt32(arrByte, iIndex + 12));
            iIndex += 16; 

            BrandType eBrand = (BrandType)BitConverter.ToUInt32(arrByte, iIndex);
            iIndex += 4;
            DeviceType eDeviceType = (DeviceType)BitConverter.ToUInt32(arrByte, iIndex);
            iIndex += 4;
            LanguageType eLanguage = (LanguageType)(BitConverter.ToUInt32(arrByte, iIndex));
            iIndex += 4;
            int iHostNameByteCount = BitConverter.ToInt32(arrByte, iIndex);
            iIndex += 4;
            // The bound uses the whole array length, not iLength.
            if (iHostNameByteCount < 0 || iHostNameByteCount > arrByte.Length - iIndex)
            {
                throw new System.ArgumentException();
            }
            // Decodes only the declared count, so any trailing bytes stay unread.
            string sHostName = Encoding.Unicode.GetString(arrByte, iIndex, iHostNameByteCount);

            return new PlatformInformation(oDiscoveryProtocolVersion, oTransferProtocolVersion, oSoftwareVersion, oOsVersion, eBrand, eDeviceType, eLanguage, sHostName);
        }
    }
}
