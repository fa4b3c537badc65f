/*
 * Disposable peer search that is set up for an app port and then run, with results arriving
 * through an event or an async peer list.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;

namespace Evritra.ConnectSDK
{
    public interface ISearch : IDisposable
    {
        IAsyncAction InitSearchTask(bool bEnableDiscoveryHost, SelnotraConnectPort eAppPrimaryPort);

        IAsyncAction SearchDevice();

		IAsyncOperation<IEnumerable<SelnotraPeerInformation>> GetPeerListAsync();

        event EventHandler<DeviceReceivedEventArgs> SearchDeviceEventReceived;
    }
}
