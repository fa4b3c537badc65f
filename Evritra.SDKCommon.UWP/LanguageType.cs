/*
 * Language codes that PlatformInformationPacketHelper stores as one byte in the platform packet.
 */
namespace Evritra.SDKCommon
{
    public enum LanguageType
    {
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
        Reserved = 17,
    }
}
