/*
 * Holds what a host advertises so a client can judge compatibility: four four-part versions,
 * brand, device type, language, and a host name with its UTF-16 byte count. One constructor takes
 * every field, as the packet decoders use it; a short one fixes the versions and enums and builds
 * the host name from a padded UID plus a machine name; a copy constructor duplicates another
 * instance. Version here is this namespace's own four-integer type, parsed from dotted strings
 * right to left and compared field by field.
 */
using System;

namespace Evritra.SDKCommon
{
    /// <summary>
    /// UDP hdsp advertise patter, which helps client to evaluate service api compatibility.
    /// </summary>
    public sealed class PlatformInformation
    {
        public PlatformInformation(Version oDiscoveryProtocolVersion, Version oTransferProtocolVersion, Version oSoftwareVersion, Version oOSVersion,
            BrandType eBrand, DeviceType eDeviceType, LanguageType eLanguage, string sHostName)
        {
            DiscoveryProtocol = oDiscoveryProtocolVersion;
            TransferProtocol = oTransferProtocolVersion;
            SoftwareVersion = oSoftwareVersion;
            OSVersion = oOSVersion;
            Brand = eBrand;
            DeviceType = eDeviceType;
            Language = eLanguage;
            HostName = sHostName;
            // Two bytes per char, matching the UTF-16 bytes GetBytes writes; "PC-1" gives 8, and
            // null or empty gives 0.
            iHostNameByteCount = string.IsNullOrEmpty(HostName) ? 0 : HostName.Length * 2;
        }

        /// <summary>
        /// Initiate the brief version of PlatFormInformation, set the discoveryprotocol, softwareversion and osversion .
        /// </summary>
        public PlatformInformation(string UID, string hostName = null)
        {
            // Versions, brand, device type and language are fixed in this constructor; only the
            // host name depends on the arguments.
            DiscoveryProtocol = new Version(1, 1, 1, 1);
            TransferProtocol = new Version(1, 1, 1, 1); ;
            SoftwareVersion = new Version(1, 1, 1, 2);
            OSVersion = new Version(1, 1, 1, 3);
            Brand = BrandType.Think;
            DeviceType = DeviceType.Notebook;
            Language = LanguageType.En;
            // A shorter UID is padded with spaces to exactly 128 chars so the host name starts
            // with a fixed-width UID field; a longer one is kept whole.
            if (UID.Length < UIDLENGTH)
            {
                UID = UID.PadRight(UIDLENGTH, ' ');
            }
            // A null hostName falls back to the machine name; UID "abc" with machine "PC1" gives
            // "abc", 125 spaces, then "PC1".
            HostName = UID + (hostName??System.Environment.MachineName);
            // The cap is 178 chars, 356 bytes; with a 128-char UID that leaves 50 chars of machine
            // name.
            if (HostName.Length>178)
            {
                HostName = HostName.Substring(0,178);
            }
            // Computed after the cut, so the count matches the stored name.
            iHostNameByteCount = string.IsNullOrEmpty(HostName) ? 0 : HostName.Length * 2;

        }

        /// <summary>
        /// Only references are copied, so the copy shares the same Version objects; changing a
        /// field of one changes both.
        /// </summary>
        public PlatformInformation(PlatformInformation oPlatformInfo)
        {
            DiscoveryProtocol = oPlatformInfo.DiscoveryProtocol;
            TransferProtocol = oPlatformInfo.TransferProtocol;
            SoftwareVersion = oPlatformInfo.SoftwareVersion;
            OSVersion = oPlatformInfo.OSVersion;
            Brand = oPlatformInfo.Brand;
            DeviceType = oPlatformInfo.DeviceType;
            Language = oPlatformInfo.Language;
            HostName = oPlatformInfo.HostName;
            iHostNameByteCount = oPlatformInfo.iHostNameByteCount;
        }


        public Version DiscoveryProtocol { get; set; }
        public Version TransferProtocol { get; set; }
        public Version SoftwareVersion { get; set; }
        public Version OSVersion { get; set; }
        public BrandType Brand { get; set; }
        public DeviceType DeviceType { get; set; }
        public LanguageType Language { get; set; }
        /// <summary>
        /// Setting HostName does not update this count, and GetBytes sizes its buffer from the
        /// count while writing the whole name, so both must be kept in step.
        /// </summary>
        public int iHostNameByteCount { set; get; }
        public string HostName { set; get; }

        /// <summary>
        /// Width in chars that the short constructor pads a UID to.
        /// </summary>
        private static int UIDLENGTH = 128;   //Device UID length

    }

    /// <summary>
    /// Inside this namespace this name takes precedence over System.Version.
    /// </summary>
    public sealed class Version
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }

        public Version(int iMajor, int iMinor, int iBuild, int iRevision)
        {
            Major = iMajor;
            Minor = iMinor;
            Build = iBuild;
            Revision = iRevision;
        }
        
        public Version(string sVersion)
        {
            try
            {
                string[] arrVersion = sVersion.Split('.');
                if (arrVersion.Length > 0)
                {
                    int index = arrVersion.Length;
                    Revision = int.Parse(arrVersion[index - 1]);
                    if ((index-1) > 0)
                    {
                        --index;
                        Build = int.Parse(arrVersion[index - 1]);
                        if ((index - 1) > 0)
                        {
                            --index;
                            Minor = int.Parse(arrVersion[index - 1]);
                            if ((index - 1) > 0)
                            {
                                --index;
                                Major = int.Parse(arrVersion[index - 1]);
                            }
                            else
                            {
                                Major = 0;
                            }
                        }
                        else
                        {
                            Major = 0;
                            Minor = 0;
                        }
                    }
                    else
                    {
                        Major = 0;
                        Minor = 0;
                        Build = 0;
                    }
                }
                else
                {
                    Major = 0;
                    Minor = 0;
                    Build = 0;
                    Revision = 0;
                }
            }
            catch
            {
                Major = 0;
                Minor = 0;
                Build = 0;
                Revision = 0;
            }
        }

        public static int Compare(Version oDes, Version oSrc)
        {
            try
            {
                if (oDes.Major > oSrc.Major)
                    return 1;
                else if (oDes.Major < oSrc.Major)
                    return -1;
                
                if (oDes.Minor > oSrc.Minor)
                    return 1;
                else if (oDes.Minor < oSrc.Minor)
                    return -1;

                if (oDes.Build > oSrc.Build)
                    return 1;
                else if (oDes.Build < oSrc.Build)
                    return -1;

                if (oDes.Revision > oSrc.Revision)
                    return 1;
                else if (oDes.Revision < oSrc.Revision)
                    return -1;

                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }
}
