/*
 * Routes SDK log calls to the shared file logger and defines a platform description record with
 * its binary packet form. Logger2 writes Error messages always and other severities only after
 * SetRecordInformationTag(true). PlatformInformation2 holds four VersionNumber values, three enum
 * codes and a host name; GetBytes lays these out as an 80-byte fixed part followed by the host
 * name in UTF-16, and Parse reads that layout back through the all-fields constructor.
 * VersionNumber parses dotted strings from the right and compares part by part.
 */
using System;
using System.Linq;
using System.Text;

namespace Evritra.SDKCommon
{
    // Evritra.SDKCommon.Logger2
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.StaticAttribute(typeof(global::Evritra.SDKCommon.ILoggerStatic), 16777216U)]
    internal static class Logger2
    {
        /// <summary>
        /// Returns a fixed tag string; the information gate in this class is the
        /// IsRecordInformation flag, not this value.
        /// </summary>
        public static global::System.String LogSwitchTag
        {
            get
            {
                return "sdkdetaillog";
            }
        }

        /// <summary>
        /// Writes at Information severity only when recording is switched on; with the default
        /// false flag the call just fetches the logger.
        /// </summary>
        public static void Log(global::System.String message)
        {
            InstanceAsync();
            if (LogSwitchFile())
                _instance.LogAsync(message, global::Evritra.SDKCommon.LogSeverity.Information);
        }

        /// <summary>
        /// Error is written regardless of the switch; Unknown, Information and Reserved need
        /// SetRecordInformationTag(true) first.
        /// </summary>
        public static void Log(global::System.String message, global::Evritra.SDKCommon.LogSeverity eSeverity)
        {
            InstanceAsync();
            if (eSeverity == LogSeverity.Error)
            {
                _instance.LogAsync(message, eSeverity);
                return;
            }
            if (LogSwitchFile())
                _instance.LogAsync(message, eSeverity);
        }

        private static global::Evritra.SDKCommon.FileLogger _instance;

        /// <summary>
        /// Refreshes _instance from the singleton on every call; a failure is rethrown wrapped,
        /// with the original kept as the inner exception.
        /// </summary>
        private static void InstanceAsync()
        {
            try
            {
                _instance = global::Evritra.SDKCommon.FileLogger.GetInstanceAsync();
            }
            catch (global::System.Exception e)
            {
                throw new global::System.Exception("No FileLogger implementation found/registered", e);
            }
        }

        /// <summary>
        /// Defaults to false, so until the switch is set only Error messages reach the file.
        /// </summary>
        private static bool IsRecordInformation;

        public static void SetRecordInformationTag(bool bRecordInfoTag)
        {
            IsRecordInformation = bRecordInfoTag;
        }

        private static bool LogSwitchFile()
        {
            return IsRecordInformation;
        }
    }

    // Evritra.SDKCommon.PlatformInformation2
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(typeof(global::Evritra.SDKCommon.IPlatformInformationFactory), 16777216U)]
    internal sealed partial class PlatformInformation2
    {
        /// <summary>
        /// All-fields constructor used by the decoders. The byte count is the UTF-16 size, two
        /// bytes per char: a 10-character host name gives 20, and null or empty gives 0.
        /// </summary>
        public PlatformInformation2(global::Evritra.SDKCommon.VersionNumber oDiscoveryProtocolVersion, global::Evritra.SDKCommon.VersionNumber oTransferProtocolVersion, global::Evritra.SDKCommon.VersionNumber oSoftwareVersion, global::Evritra.SDKCommon.VersionNumber oOSVersion, global::Evritra.SDKCommon.ManufacturerBrand eBrand, global::Evritra.SDKCommon.DeviceKind eDeviceType, global::Evritra.SDKCommon.LanguageCode eLanguage, global::System.String sHostName)
        {
            DiscoveryProtocol = oDiscoveryProtocolVersion;
            TransferProtocol = oTransferProtocolVersion;
            SoftwareVersion = oSoftwareVersion;
            OSVersion = oOSVersion;
            Brand = eBrand;
            this.DeviceType = eDeviceType;
            Language = eLanguage;
            HostName = sHostName;
            iHostNameByteCount = string.IsNullOrEmpty(HostName) ? 0 : HostName.Length * 2;
        }

        /// <summary>
        /// Builds a local record with fixed version numbers, brand, device kind and language, and a
        /// HostName made of the UID padded to 128 characters followed by a host name. UID must not
        /// be null, since its Length is read first.
        /// </summary>
        public PlatformInformation2(global::System.String UID, global::System.String hostName)
        {
            DiscoveryProtocol = new VersionNumber(1, 1, 1, 1);
            TransferProtocol = new VersionNumber(1, 1, 1, 1);
            SoftwareVersion = new VersionNumber(1, 1, 1, 2);
            OSVersion = new VersionNumber(1, 1, 1, 3);
            Brand = ManufacturerBrand.Think;
            DeviceType = global::Evritra.SDKCommon.DeviceKind.Notebook;
            Language = LanguageCode.En;
            // Shorter UIDs are right-padded with spaces to exactly 128 characters; longer ones are
            // kept whole and can use up the 178-character cap below.
            if (UID.Length < UIDLENGTH)
            {
                UID = UID.PadRight(UIDLENGTH, ' ');
            }
            string strHostName = null;
            // Takes the DisplayName of the first DomainName entry; it is used only when the
            // hostName argument is null, and stays null if no such entry exists.
            var listNames = global::Windows.Networking.Connectivity.NetworkInformation.GetHostNames();
            foreach (var name in listNames)
            {
                if (name.Type == global::Windows.Networking.HostNameType.DomainName)
                {
                    strHostName = name.DisplayName;
                    break;
                }
            }
            // Concatenation treats a null host name as empty, so with none found HostName is just
            // the padded UID. UID "abc" with hostName "PC1" gives "abc", 125 spaces and "PC1": 131
            // characters.
            HostName = UID + (hostName ?? strHostName);
            // Caps HostName at 178 characters, 356 bytes in the packet; after a 128-character UID
            // that leaves 50 characters of host name.
            if (HostName.Length > 178)
            {
                HostName = HostName.Substring(0, 178);
            }
            // Recomputed after padding and truncation so it matches the final string: the
            // 131-character example gives 262.
            iHostNameByteCount = string.IsNullOrEmpty(HostName) ? 0 : HostName.Length * 2;
        }

        /// <summary>
        /// Copies every field including the cached byte count; VersionNumber is a class, so both
        /// records share the same version objects.
        /// </summary>
        public PlatformInformation2(global::Evritra.SDKCommon.PlatformInformation2 oPlatformInfo)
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

        /// <summary>
        /// Static and not readonly, so a change affects every later construction.
        /// </summary>
        private static int UIDLENGTH = 128;
    }

    // Evritra.SDKCommon.PlatformInformationPacketHelper2
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.StaticAttribute(typeof(global::Evritra.SDKCommon.IPlatformInformationPacketHelperStatic), 16777216U)]
    internal static class PlatformInformationPacketHelper2
    {
        //
        // Summary:
        //     Parse the byte array to generate a PlatformInformation
        //
        // Parameters:
        //   arrByte:
        //     byte array
        public static global::Evritra.SDKCommon.PlatformInformation2 Parse(global::System.Collections.Generic.IList<global::System.Byte> arrByte)
        {
            // ToArray copies the list into a new array; decoding starts at index 0, and bytes
            // after the host name are ignored.
            return __Decode(arrByte.ToArray());
        }
        //
        // Summary:
        //     Parse the byte array to generate a PlatformInformation
        //
        // Parameters:
        //   arrByte:
        //     byte array
        public static global::Evritra.SDKCommon.PlatformInformation2 Parse(global::System.Collections.Generic.IList<global::System.Byte> arrByte, int iLength, int iStartIndex)
        {
            // The list is copied, then decoded from iStartIndex with the range check in the second
            // decoder.
            return __Decode(arrByte.ToArray(), iLength, iStartIndex);
        }

        //
        // Summary:
        //     Fetches the raw byte data from the PlatformInformation object
        //
        // Parameters:
        //   oPlatformInfo:
        //     Pass this object to get raw byte data
        public static byte[] GetBytes(this global::Evritra.SDKCommon.PlatformInformation2 oPlatformInfo)
        {
            // Sized from the byte count cached at construction, so the host name's UTF-16 encoding
            // must be exactly that long for the last append to fit.
            var arrByte = new byte[PlatformInformationByteCount(oPlatformInfo)];

            int iIndexInDestination = 0;

            // BitConverter writes each int as 4 bytes in the machine's byte order, so the four
            // versions fill bytes 0 to 63 in the order discovery, transfer, software, OS, each as
            // Major, Minor, Build, Revision.
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.DiscoveryProtocol.Major), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.DiscoveryProtocol.Minor), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.DiscoveryProtocol.Build), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.DiscoveryProtocol.Revision), arrByte, ref iIndexInDestination);

            AppendBytes(BitConverter.GetBytes(oPlatformInfo.TransferProtocol.Major), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.TransferProtocol.Minor), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.TransferProtocol.Build), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.TransferProtocol.Revision), arrByte, ref iIndexInDestination);

            AppendBytes(BitConverter.GetBytes(oPlatformInfo.SoftwareVersion.Major), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.SoftwareVersion.Minor), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.SoftwareVersion.Build), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.SoftwareVersion.Revision), arrByte, ref iIndexInDestination);

            AppendBytes(BitConverter.GetBytes(oPlatformInfo.OSVersion.Major), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.OSVersion.Minor), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.OSVersion.Build), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.OSVersion.Revision), arrByte, ref iIndexInDestination);

            // The three codes take bytes 64 to 75 as uint values and the host-name byte count
            // takes 76 to 79, closing the 80-byte fixed part.
            AppendBytes(BitConverter.GetBytes((uint)oPlatformInfo.Brand), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes((uint)oPlatformInfo.DeviceType), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes((uint)oPlatformInfo.Language), arrByte, ref iIndexInDestination);
            AppendBytes(BitConverter.GetBytes(oPlatformInfo.iHostNameByteCount), arrByte, ref iIndexInDestination);
            // Checked only after the fixed part is filled; an empty host name throws rather than
            // yielding an 80-byte packet.
            if (string.IsNullOrEmpty(oPlatformInfo.HostName))
                throw new Exception("HostName is empty");
            // Encoding.Unicode is UTF-16 little-endian, two bytes per char, matching the Length *
            // 2 count; these bytes go from offset 80 on.
            var bHostName = Encoding.Unicode.GetBytes(oPlatformInfo.HostName);

            AppendBytes(bHostName, arrByte, ref iIndexInDestination);

            return arrByte;
        }

        //
        // Summary:
        //     Get the byte count of a PlatformInformation with fixed part
        //
        public static int PlatformInformationFixedPartByteCount { get { return 80; } }

        //
        // Summary:
        //     Fetches the required Byte count to store PlatformInformation object contents
        //
        // Parameters:
        //   oPlatformInformation:
        //     Pass this object to get the count
        public static int PlatformInformationByteCount(global::Evritra.SDKCommon.PlatformInformation2 oPlatformInformation)
        {
            // Fixed part plus the cached host-name byte count, e.g. 80 + 262 = 342 for the
            // 131-character example.
            return PlatformInformationFixedPartByteCount + oPlatformInformation.iHostNameByteCount;
        }

        //
        // Summary:
        //     Validates the PlatformInformation object
        //
        // Parameters:
        //   platformInformation:
        //     Specifies PlatformInformation object
        public static bool Validate(this global::Evritra.SDKCommon.PlatformInformation2 platformInformation)
        {
            // Checks only the record and its four version references; HostName and the codes are
            // not examined, so GetBytes can still throw on a record that passes.
            if (platformInformation != null &&
                platformInformation.DiscoveryProtocol != null &&
                platformInformation.TransferProtocol != null &&
                platformInformation.SoftwareVersion != null &&
                platformInformation.OSVersion != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the whole source at the running offset and advances it by the source length, so
        /// consecutive calls lay fields end to end.
        /// </summary>
        private static void AppendBytes(byte[] arrSource, byte[] arrDestination, ref int iIndexInDestination)
        {
            Array.Copy(arrSource, 0, arrDestination, iIndexInDestination, arrSource.Length);
            iIndexInDestination += arrSource.Length;
        }

        /// <summary>
        /// Reverses GetBytes from offset 0: 16 bytes per version, then three 4-byte codes and the
        /// 4-byte host-name count. An array shorter than 80 bytes makes BitConverter throw before
        /// the host-name check.
        /// </summary>
        private static global::Evritra.SDKCommon.PlatformInformation2 __Decode(byte[] arrByte)
        {
            int iIndex = 0;

            var oDiscoveryProtocol = new VersionNumber(
                BitConverter.ToInt32(arrByte, iIndex + 0),
                BitConverter.ToInt32(arrByte, iIndex + 4),
                BitConverter.ToInt32(arrByte, iIndex + 8),
                BitConverter.ToInt32(arrByte, iIndex + 12));

            iIndex += 16;

            var oTransferProtocol = new VersionNumber(
                BitConverter.ToInt32(arrByte, iIndex + 0),
                BitConverter.ToInt32(arrByte, iIndex + 4),
                BitConverter.ToInt32(arrByte, iIndex + 8),
                BitConverter.ToInt32(arrByte, iIndex + 12));

            iIndex += 16;

            var oSoftwareVersion = new VersionNumber(
                BitConverter.ToInt32(arrByte, iIndex + 0),
                BitConverter.ToInt32(arrByte, iIndex + 4),
                BitConverter.ToInt32(arrByte, iIndex + 8),
                BitConverter.ToInt32(arrByte, iIndex + 12));

            iIndex += 16;

            var oOSVersion = new VersionNumber(
                BitConverter.ToInt32(arrByte, iIndex + 0),
                BitConverter.ToInt32(arrByte, iIndex + 4),
                BitConverter.ToInt32(arrByte, iIndex + 8),
                BitConverter.ToInt32(arrByte, iIndex + 12));

            iIndex += 16;

            // Codes are cast without a range check, so an unlisted number becomes an enum value
            // with no named member.
            var eBrand = (global::Evritra.SDKCommon.ManufacturerBrand)BitConverter.ToUInt32(arrByte, iIndex);
            iIndex += 4;
            var eDeviceType = (global::Evritra.SDKCommon.DeviceKind)BitConverter.ToUInt32(arrByte, iIndex);
            iIndex += 4;
            var eLanguage = (global::Evritra.SDKCommon.LanguageCode)BitConverter.ToUInt32(arrByte, iIndex);
            iIndex += 4;
            var iHostNameByteCount = BitConverter.ToInt32(arrByte, iIndex);
            iIndex += 4;
            // The count must be non-negative and fit in the bytes after offset 80: a 100-byte
            // array allows at most 20, a 10-character name. Bytes past the count are ignored.
            if (iHostNameByteCount < 0 || iHostNameByteCount > arrByte.Length - iIndex)
                throw new ArgumentException();
            var sHostName = Encoding.Unicode.GetString(arrByte, iIndex, iHostNameByteCount);

            // The constructor derives the byte count again from the decoded string's length
            // instead of keeping the stored count.
            return new global::Evritra.SDKCommon.PlatformInformation2(
                oDiscoveryProtocol,
                oTransferProtocol,
                oSoftwareVersion,
                oOSVersion,
                eBrand,
                eDeviceType,
                eLanguage,
                sHostName);
        }

        /// <summary>
        /// Same layout as the decoder above, but reading starts at iStartIndex.
        /// </summary>
        private static global::Evritra.SDKCommon.PlatformInformation2 __Decode(byte[] arrByte, int iLength, int iStartIndex)
        {
            var UIDLength = "1";
            // Requires iLength - iStartIndex to be at least 82: with iStartIndex 0, iLength 82
            // passes because 80 > 80 is false, and 81 throws. A read past the array end still
            // makes BitConverter throw.
            if (PlatformInformationFixedPartByteCount > iLength - iStartIndex - UIDLength.Length * 2)
                throw new ArgumentException();

            int iIndex = iStartIndex;

            var oDiscoveryProtocol = new VersionNumber(
                BitConverter.ToInt32(arrByte, iIndex + 0),
                BitConverter.ToInt32(arrByte, iIndex + 4),
                BitConverter.ToInt32(arrByte, iIndex + 8),
                BitConverter.ToInt32(arrByte, iIndex + 12));

            iIndex += 16;

            var oTransferProtocol = new VersionNumber(
                BitConverter.ToInt32(arrByte, iIndex + 0),
                BitConverter.ToInt32(arrByte, iIndex + 4),
                BitConverter.ToInt32(arrByte, iIndex + 8),
                BitConverter.ToInt32(arrByte, iIndex + 12));

            iIndex += 16;

            var oSoftwareVersion = new VersionNumber(
                BitConverter.ToInt32(arrByte, iIndex + 0),
                BitConverter.ToInt32(arrByte, iIndex + 4),
                BitConverter.ToInt32(arrByte, iIndex + 8),
                BitConverter.ToInt32(arrByte, iIndex + 12));

            iIndex += 16;

            var oOSVersion = new VersionNumber(
                BitConverter.ToInt32(arrByte, iIndex + 0),
                BitConverter.ToInt32(arrByte, iIndex + 4),
                BitConverter.ToInt32(arrByte, iIndex + 8),
                BitConverter.ToInt32(arrByte, iIndex + 12));

            iIndex += 16;

            var eBrand = (global::Evritra.SDKCommon.ManufacturerBrand)BitConverter.ToUInt32(arrByte, iIndex);
            iIndex += 4;
            var eDeviceType = (global::Evritra.SDKCommon.DeviceKind)BitConverter.ToUInt32(arrByte, iIndex);
            iIndex += 4;
            var eLanguage = (global::Evritra.SDKCommon.LanguageCode)BitConverter.ToUInt32(arrByte, iIndex);
            iIndex += 4;
            var iHostNameByteCount = BitConverter.ToInt32(arrByte, iIndex);
            iIndex += 4;
            // Bounded by the bytes left in the whole array after the count field, not by iLength.
            if (iHostNameByteCount < 0 || iHostNameByteCount > arrByte.Length - iIndex)
                throw new ArgumentException();
            var sHostName = Encoding.Unicode.GetString(arrByte, iIndex, iHostNameByteCount);

            return new global::Evritra.SDKCommon.PlatformInformation2(
                oDiscoveryProtocol,
                oTransferProtocol,
                oSoftwareVersion,
                oOSVersion,
                eBrand,
                eDeviceType,
                eLanguage,
                sHostName);
        }
    }

    // Evritra.SDKCommon.VersionNumber
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(typeof(global::Evritra.SDKCommon.IVersionFactory), 16777216U)]
    [global::Windows.Foundation.Metadata.StaticAttribute(typeof(global::Evritra.SDKCommon.IVersionStatic), 16777216U)]
    internal sealed partial class VersionNumber
    {
        /// <summary>
        /// Stores the four parts as given, with no range check, so negative parts are kept.
        /// </summary>
        public VersionNumber(int iMajor, int iMinor, int iBuild, int iRevision)
        {
            Major = iMajor;
            Minor = iMinor;
            Build = iBuild;
            Revision = iRevision;
        }

        public VersionNumber(global::System.String sVersion)
        {
            // A null string, an empty part or a non-integer part throws in here, and the catch
            // sets all four parts to 0; "1.x.3" has Revision 3 parsed before "x" fails, and still
            // ends as 0.0.0.0.
            try
            {
                var Items = sVersion.Split('.');
                if (Items.Length > 0)
                {
                    var k = Items.Length;
                    Revision = int.Parse(Items[k-1]);
                    if (k-1 > 0)
                    {
                        k--;
                        Build = int.Parse(Items[k - 1]);
                        if (k - 1 > 0)
                        {
                            k--;
                            Minor = int.Parse(Items[k - 1]);
                            if (k - 1 > 0)
                            {
                                k--;
                                Major = int.Parse(Items[k - 1]);
                            }
                            else
                                Major = 0;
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

        public static int Compare(global::Evritra.SDKCommon.VersionNumber oDes, global::Evritra.SDKCommon.VersionNumber oSrc)
        {
            try
            {
                if (oDes.Major > oSrc.Major)
                    return 1;
                else if (oDes.Major < oSrc.Major)
                    return -1;
                else
                {
                    if (oDes.Minor > oSrc.Minor)
                        return 1;
                    else if (oDes.Minor < oSrc.Minor)
                        return -1;
                    else
                    {
                        if (oDes.Build > oSrc.Build)
                            return 1;
                        else if (oDes.Build < oSrc.Build)
                            return -1;
                        else
                        {
                            if (oDes.Revision > oSrc.Revision)
                                return 1;
                            else if (oDes.Revision < oSrc.Revision)
                                return -1;
                        }
                    }
                }
                return 0;
            }
            catch
            {
                // A null argument throws on the first part read and lands here, so it yields -1
                // instead of an exception.
                return -1;
            }
        }
    }

    // Evritra.SDKCommon.ManufacturerBrand
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    internal enum ManufacturerBrand : uint
    {
        /// <summary>
        /// These numbers go into the packet as 4-byte uint values and come back by cast, so
        /// renumbering a member changes the binary format.
        /// </summary>
        Unknown = 0,
        Evritra = 1,
        Think = 2,
        Idea = 3,
        Nec = 4,
        Medion = 5,
        Reserved = 6

    }

    // Evritra.SDKCommon.DeviceKind
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    internal enum DeviceKind : uint
    {
        /// <summary>
        /// Also carried as a 4-byte uint in the packet; the numbers must stay stable for GetBytes
        /// and Parse to agree.
        /// </summary>
        Unknown = 0,
        Tablet = 1,
        Notebook = 2,
        Desktop = 3,
        Allinone = 4,
        WorkStation = 5,
        Reserved = 6

    }
    // Evritra.SDKCommon.LanguageCode
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    internal enum LanguageCode : uint
    {
        /// <summary>
        /// Carried as a 4-byte uint in the packet like the other codes; renumbering breaks decoding
        /// of existing packets.
        /// </summary>
        Unknown = 0,
        Hans = 1,
        Hant = 2,
        En = 3,
        Da = 4,
        De = 5,
        Es = 6,
        Fi = 7,
        Fr = 8,
        It = 9,
        Ja = 10,
        Ko = 11,
        Nb = 12,
        NL = 13,
        Pt = 14,
        Br = 15,
        Sv = 16,
        Reserved = 17

    }

    // Evritra.SDKCommon.BrandType
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    public enum BrandType : int
    {
        /// <summary>
        /// Same names and numbers as ManufacturerBrand but based on int, so a cast between the two
        /// keeps the matching member.
        /// </summary>
        Unknown = 0,
        Evritra = 1,
        Think = 2,
        Idea = 3,
        Nec = 4,
        Medion = 5,
        Reserved = 6
    }

    // Evritra.SDKCommon.DeviceType
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    public enum DeviceType : int
    {
        /// <summary>
        /// Same names and numbers as DeviceKind but based on int, so a cast between the two keeps
        /// the matching member.
        /// </summary>
        Unknown = 0,
        Tablet = 1,
        Notebook = 2,
        Desktop = 3,
        Allinone = 4,
        WorkStation = 5,
        Reserved = 6
    }
}
