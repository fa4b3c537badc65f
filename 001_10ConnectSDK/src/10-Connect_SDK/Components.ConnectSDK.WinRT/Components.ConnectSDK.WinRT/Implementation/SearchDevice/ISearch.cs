using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evritra.ConnectSDK
{
    public interface ISearch : IDisposable
    {
        Task InitSearchTask(bool bEnableDiscoveryHost, SelnotraConnectPort eAppPrimaryPort);

        Task SearchDevice();

		Task<IEnumerable<SelnotraPeerInformation>> GetPeerListAsync();

        event EventHandler<DeviceReceivedEventArgs> SearchDeviceEventReceived;
    }
}
