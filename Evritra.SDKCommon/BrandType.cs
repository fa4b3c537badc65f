/*
 * Numeric brand codes, written as unsigned 32-bit values into platform information packets.
 */
namespace Evritra.SDKCommon
{
    public enum BrandType : uint
    {
        Unknown = 0,
        Evritra = 1,
        Think = 2,
        Idea = 3,
        Nec = 4,
        Medion = 5,
        Reserved = 6  
    }
}
