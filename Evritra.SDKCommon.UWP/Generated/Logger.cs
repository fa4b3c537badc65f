/*
 * Declares, with Windows Runtime metadata, the contract for static logging calls (plain and
 * severity-taking Log overloads, an information switch and a tag property) and the severity levels
 * the file logger prints.
 */
namespace Evritra.SDKCommon
{
    // Evritra.SDKCommon.ILoggerStatic
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::Evritra.SDKCommon.Logger))]
    [global::Windows.Foundation.Metadata.GuidAttribute(1805149004U, 49605, 22890, 74, 143, 202, 168, 135, 236, 70, 4)]
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    internal interface ILoggerStatic
    {
        [global::Windows.Foundation.Metadata.OverloadAttribute("Log1")]
        void Log(global::System.String message);
        [global::Windows.Foundation.Metadata.OverloadAttribute("Log2")]
        void Log(global::System.String message, global::Evritra.SDKCommon.LOGSEVERITY eSeverity);
        void SetRecordInformationTag(bool bRecordInfoTag);
        string LogSwitchTag { get; }
    }

    // Evritra.SDKCommon.LogSeverity
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    internal enum LogSeverity : int
    {
        /// <summary>
        /// Members print by name in each log line, so renaming one changes the log text.
        /// </summary>
        Unknown = 0,
        Error = 1,
        Information = 2,
        Reserved = 3

    }
}
