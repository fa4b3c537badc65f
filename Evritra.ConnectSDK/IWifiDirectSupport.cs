/*
 * Declares a disposable contract for an asynchronous Wi-Fi Direct support check and a settable
 * download address.
 */
namespace Evritra.ConnectSDK
{
    using System;
    using Windows.Foundation;

    public interface IWifiDirectSupport : IDisposable
    {
        IAsyncOperation<bool> IsSupportWifiDirect(string sVerTarget);

        string WFDDownloadAddress { get; set; }
    }
}
