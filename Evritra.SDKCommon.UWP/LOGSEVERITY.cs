/*
 * Severity levels that Logger uses to decide whether a message is written.
 */
namespace Evritra.SDKCommon
{
    public enum LOGSEVERITY
    {
        Unknown = 0,
        Error = 1,
        Information = 2,
        Reserved = 3,
    }
}
