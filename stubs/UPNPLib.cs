// Stand-in for UPNPLib, the COM wrapper of the Windows UPnP device finder: this machine has no UPnP devices, so an
// asynchronous find reports no device and completes at once.
namespace UPNPLib
{
    public interface IUPnPDeviceFinderCallback
    {
        void DeviceAdded(int lFindData, UPnPDevice pDevice);
        void DeviceRemoved(int lFindData, string bstrUDN);
        void SearchComplete(int lFindData);
    }

    public class UPnPDevice
    {
    }

    public class UPnPDeviceFinderClass
    {
        IUPnPDeviceFinderCallback _callback;

        public int CreateAsyncFind(string bstrTypeURI, int dwFlags, object punkDeviceFinderCallback)
        {
            _callback = (IUPnPDeviceFinderCallback)punkDeviceFinderCallback;
            return 1;
        }

        /// <summary>
        /// Calls SearchComplete before returning, where the Windows finder reports through its
        /// callback later.
        /// </summary>
        public void StartAsyncFind(int lFindData) => _callback.SearchComplete(lFindData);

        public void CancelAsyncFind(int lFindData)
        {
        }
    }
}
