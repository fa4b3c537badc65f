// The halves of the generated WinRT classes (Generated/) that hold their properties.
namespace Evritra.SDKCommon
{
    internal sealed partial class PlatformInformation2
    {
        /// <summary>
        /// Plain auto-properties with no checks; any value, including null, is accepted.
        /// </summary>
        public VersionNumber DiscoveryProtocol { get; set; }
        public VersionNumber TransferProtocol { get; set; }
        public VersionNumber SoftwareVersion { get; set; }
        public VersionNumber OSVersion { get; set; }
        public ManufacturerBrand Brand { get; set; }
        public DeviceKind DeviceType { get; set; }
        public LanguageCode Language { get; set; }
        /// <summary>
        /// Set independently of HostName. Nothing in this type recomputes it when HostName changes.
        /// </summary>
        public int iHostNameByteCount { set; get; }
        public string HostName { set; get; }
    }

    internal sealed partial class VersionNumber
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
    }

    // The factory and static interfaces that the WinRT metadata of the generated classes names (Generated/).
    internal interface IPlatformInformationFactory
    {
    }

    internal interface IPlatformInformationPacketHelperStatic
    {
    }

    internal interface IVersionFactory
    {
    }

    internal interface IVersionStatic
    {
    }
}
