using System;
using System.Linq;
using System.Text;

namespace Evritra.SDKCommon
{
    public sealed class PlatformInformation
    {
        internal PlatformInformation()
        {
        }

        public PlatformInformation(PlatformInformation oPlatformInfo)
        {
            //copy ctor.
            if (oPlatformInfo != null)
            {
                // Each version is rebuilt into a new Version object, so the copy shares no version
                // instance with the source.
                m_oDiscoveryProtocolVersion = CopyVersion(oPlatformInfo.DiscoveryProtocolVersion);
                m_oTransferProtocolVersion = CopyVersion(oPlatformInfo.TransferProtocolVersion);
                m_oSoftwareVersion = CopyVersion(oPlatformInfo.SoftwareVersion);
                m_oOSVersion = CopyVersion(oPlatformInfo.OSVersion);
                Brand = oPlatformInfo.Brand;
                DeviceType = oPlatformInfo.DeviceType;
                Language = oPlatformInfo.Language;
                // The UID is copied here, but the eight-argument constructor and Parse leave it
                // null.
                m_UID = oPlatformInfo.m_UID;
                HostName = oPlatformInfo.HostName;
            }
        }

        public PlatformInformation(Version oDiscoveryProtocolVersion, Version oTransferProtocolVersion, Version oSoftwareVersion, Version oOSVersion, BrandType eBrand, DeviceType eDeviceType, LanguageType eLanguage, string sHostName)
        {
            m_oDiscoveryProtocolVersion = CopyVersion(oDiscoveryProtocolVersion);
            m_oTransferProtocolVersion = CopyVersion(oTransferProtocolVersion);
            m_oSoftwareVersion = CopyVersion(oSoftwareVersion);
            m_oOSVersion = CopyVersion(oOSVersion);
            Brand = eBrand;
            DeviceType = eDeviceType;
            Language = eLanguage;
            HostName = sHostName;
        }

        public PlatformInformation(string UID, string hostName)
        {
            this.m_UID = UID;
            this.HostName = hostName;
        }

        private static Version CopyVersion(Version oVersion)
        {
            // Null stays null; otherwise a new instance is built from the version's string form.
            return oVersion == null ? null : new Version(oVersion.VersionString);
        }

        
        #region Properties

        public string HostName
        {
            get;
            set;
        }

        /// <summary>
        /// Protocol version.
        /// </summary>
        public Version DiscoveryProtocolVersion
        {
            get { return m_oDiscoveryProtocolVersion; }
        }

        /// <summary>
        /// Protocol version.
        /// </summary>
        public Version TransferProtocolVersion
        {
            get { return m_oTransferProtocolVersion; }
        }

        /// <summary>
        /// OS version.
        /// </summary>
        public Version OSVersion
        {
            get { return m_oOSVersion; }
        }

        /// <summary>
        /// Software version.
        /// </summary>
        public Version SoftwareVersion
        {
            get { return m_oSoftwareVersion; }
        }

        public BrandType Brand { get; set; }

        public DeviceType DeviceType { get; set; }

        public LanguageType Language { get; set; }
        #endregion // Properties
		
        private readonly string m_UID;
        internal Version m_oDiscoveryProtocolVersion;
        internal Version m_oTransferProtocolVersion;
        private Version m_oSoftwareVersion;
        internal Version m_oOSVersion;
    }

        /// <summary>
        /// Collection of static methods to provide PlatformInformation transformations.
        /// </summary>
    public sealed class PlatformInformationPacketHelper
    {
                /// <summary>
                /// 15 bytes: three 4-byte versions (discovery, transfer, OS) plus one byte each for
                /// brand, device type and language. The software version is not part of the packet.
                /// </summary>
                private const int PlatformInformationFixedInfoByteCount = 15;

        /// <summary>
        /// PlatformInformation fixed byte count, without host name.
        /// </summary>
        public static int PlatformInformationFixedPartByteCount
        {
            get { return PlatformInformationFixedInfoByteCount; }
        }

        private static byte[] LowByte(int iValue)
        {
            // Keeps the low 8 bits, so 300 becomes 44 and -1 becomes 255.
            return new byte[1] { (byte)(iValue & 255) };
        }

        /// <summary>
        /// Parse a byte array to get the PlatformInformation object.
        /// </summary>
        /// <param name="arrByte">Partial or whole byte array of a PlatformInformation.</param>
        /// <param name="iLength">The received data length.</param>
        /// <param name="iStartIndex">The StartIndex of the PlatformInformation in the array.</param>
        /// <returns>A PlatformInformation object according to the byte array. Return null if invalid par.</returns>
        public static PlatformInformation Parse(System.Collections.Generic.IList<byte> arrByte, int iLength, int iStartIndex)
        {

            // Rejects null input, anything shorter than the 15 fixed bytes, and a window that runs
            // past the end of the array.
            if (arrByte == null || iLength < PlatformInformationFixedPartByteCount || (iStartIndex + iLength) > arrByte.Count)
            {
                return null;
            }
            PlatformInformation oPlatformInfo = new PlatformInformation();
            // Layout: bytes 0-3 discovery version, 4-7 transfer version, 8-11 OS version, 12
            // brand, 13 device type, 14 language, 15 onward UTF-8 host name.
            oPlatformInfo.m_oDiscoveryProtocolVersion = new Version(arrByte[iStartIndex], arrByte[iStartIndex + 1], arrByte[iStartIndex + 2], arrByte[iStartIndex + 3]);
            oPlatformInfo.m_oTransferProtocolVersion = new Version(arrByte[iStartIndex + 4], arrByte[iStartIndex + 5], arrByte[iStartIndex + 6], arrByte[iStartIndex + 7]);
            oPlatformInfo.m_oOSVersion = new Version(arrByte[iStartIndex + 8], arrByte[iStartIndex + 9], arrByte[iStartIndex + 10], arrByte[iStartIndex + 11]);
            // The enum casts are not range-checked, so an unknown byte produces a value outside
            // the named members.
            oPlatformInfo.Brand = (BrandType)arrByte[iStartIndex + 12];
            oPlatformInfo.DeviceType = (DeviceType)arrByte[iStartIndex + 13];
            oPlatformInfo.Language = (LanguageType)arrByte[iStartIndex + 14];

            // The host name is the remaining iLength - 15 bytes. For example, iLength 20 gives 5
            // bytes, and exactly 15 gives an empty name. The software version and UID stay null.
            oPlatformInfo.HostName = Encoding.UTF8.GetString(arrByte.Skip(iStartIndex + 15).Take((iLength - 15)).ToArray(), 0, iLength - 15);
            return oPlatformInfo;
        }

        /// <summary>
        /// Parse a byte array to get the PlatformInformation object.
        /// </summary>
        /// <param name="arrByte">Whole byte array of a PlatformInformation.</param>
        /// <returns>A PlatformInformation object according to the byte array. Return null if invalid par.</returns>
        public static PlatformInformation Parse(System.Collections.Generic.IList<byte> arrByte)
        {
            if (arrByte == null)
            {
                return null;
            }
            // Treats the whole array as one record starting at index 0.
            return Parse(arrByte, arrByte.Count, 0);
        }


        /// <summary>
        /// Get a byte array from a PlatformInformation object.
        /// </summary>
        /// <param name="oPlatformInfo">A PlatformInformation reference.</param>
        /// <returns>A byte array from the PlatformInformation object. Return null if invalid PlatformInformation object.</returns>
        public static byte[] GetBytes(PlatformInformation oPlatformInfo)
        {
            byte[] arrBytes = null;
            // Beyond the null check, the three versions and HostName must be non-null, because
            // they are read without checks.
            if(oPlatformInfo != null)
            {
                Version oVersion = oPlatformInfo.DiscoveryProtocolVersion;
                // Only the low byte of each part is written, so a Major of 256 is sent as 0 and
                // comes back from Parse as 0.
                var protocolVersion = new byte[4] { LowByte(oVersion.Major)[0],
                        LowByte(oVersion.Minor)[0],
                        LowByte(oVersion.Build)[0],
                        LowByte(oVersion.Revision)[0] };
                Version oTransferVersion = oPlatformInfo.TransferProtocolVersion;
                var transferProtocolVersion = new byte[4] { LowByte(oTransferVersion.Major)[0],
                        LowByte(oTransferVersion.Minor)[0],
                        LowByte(oTransferVersion.Build)[0],
                        LowByte(oTransferVersion.Revision)[0] };
                Version oOSVersion = oPlatformInfo.OSVersion;
                var osVersion = new byte[4] { LowByte(oOSVersion.Major)[0],
                        LowByte(oOSVersion.Minor)[0],
                        LowByte(oOSVersion.Build)[0],
                        LowByte(oOSVersion.Revision)[0] };
                BrandType eBrand = oPlatformInfo.Brand;
                var brand = new byte[1] { (byte)(eBrand) };
                DeviceType eDeviceType = oPlatformInfo.DeviceType;
                var deviceType = new byte[1] { (byte)(eDeviceType) };
                LanguageType eLanguage = oPlatformInfo.Language;
                var language = new byte[1] { (byte)(eLanguage) };
                var hostNameBytes = Encoding.UTF8.GetBytes(oPlatformInfo.HostName);
                // 15 fixed bytes plus the UTF-8 length of the host name; "abc" gives 18.
                arrBytes = new byte[hostNameBytes.Length + PlatformInformationFixedPartByteCount];
                Buffer.BlockCopy(protocolVersion, 0, arrBytes, 0, 4);
                Buffer.BlockCopy(transferProtocolVersion, 0, arrBytes, 4, 4);
                Buffer.BlockCopy(osVersion, 0, arrBytes, 8, 4);
                Buffer.BlockCopy(brand, 0, arrBytes, 12, 1);
                Buffer.BlockCopy(deviceType, 0, arrBytes, 13, 1);
                Buffer.BlockCopy(language, 0, arrBytes, 14, 1);
                Buffer.BlockCopy(hostNameBytes, 0, arrBytes, PlatformInformationFixedPartByteCount, hostNameBytes.Length);
            }
            return arrBytes;
        }

        /// <summary>
        /// Get a byte array size from a PlatformInformation object.
        /// </summary>
        /// <param name="oPlatformInformation">A PlatformInformation reference.</param>
        /// <returns>A byte array length from the PlatformInformation object. Return 0 if invalid PlatformInformation object.</returns>
        public static int PlatformInformationByteCount(PlatformInformation oPlatformInformation)
        {
            if(oPlatformInformation != null)
            {
                // Counts UTF-8 bytes, not characters, so it equals the GetBytes length. For
                // example, "aé" is 3 bytes and gives 18.
                return Encoding.UTF8.GetBytes(oPlatformInformation.HostName).Length+PlatformInformationFixedInfoByteCount;
            }
            return 0;
            
        }

        /// <summary>
        /// Validate the protocol version of a PlatformInformation object.
        /// </summary>
        /// <param name="platformInformation">A source PlatformInformation reference.</param>
        /// <returns>Supported: the same major known version as this defined. Return false if invalid PlatformInformation object.</returns>
        public static bool Validate(PlatformInformation platformInformation)
        {
            if(platformInformation == null)
            {
                return false;
            }
            Version discoveryVersion = platformInformation.DiscoveryProtocolVersion;
            Version transferVersion = platformInformation.TransferProtocolVersion;

            bool isDiscoverySameMajor = new Version("1.0.0.0").Major == discoveryVersion.Major;
            bool isTransferSameMajor = new Version("1.0.0.0").Major == transferVersion.Major;

            return isDiscoverySameMajor && isTransferSameMajor;

        }

       }
}
