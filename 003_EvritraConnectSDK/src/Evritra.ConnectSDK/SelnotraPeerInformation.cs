namespace Evritra.ConnectSDK
{
    /// <summary>
    /// To provide peer information.
    /// </summary>
    public sealed class SelnotraPeerInformation
    {
    }
}
