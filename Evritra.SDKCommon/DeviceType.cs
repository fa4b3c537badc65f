/*
 * Numeric device-kind codes, also packed as unsigned 32-bit values into platform packets.
 */
namespace Evritra.SDKCommon
{
    public enum DeviceType:uint
    {
        Unknown = 0,
        Tablet = 1,
        Notebook = 2,
        Desktop = 3,
        Allinone = 4,
        WorkStation=5,
        Reserved = 6
    }
}
