/*
 * Wraps the Windows UPnP device finder to search asynchronously for devices of one fixed UPnP
 * device type, and re-raises the finder's callbacks as three .NET events. The class registers
 * itself as the finder's callback, so added devices, removed UDNs and search completion pass from
 * the finder straight to subscribers. One search handle is kept at a time, and zero means no
 * search is active.
 */
using UPNPLib; // UPnP.dll is necessary. being-attached in COM reference.

namespace Evritra.ConnectSDK
{
    class SelnotraUPNPDevicesCollection : IUPnPDeviceFinderCallback
    {
        public delegate void DeviceAddedEventHandler(UPnPDevice addeddevice);
        public delegate void DeviceRemovedEventHandler(string sUDN);
        public delegate void SearchCompletedEventHandler();

        /// <summary>
        /// Type URI passed to CreateAsyncFind; only devices of this type are reported.
        /// </summary>
        private const string _selnotraDeviceType = "urn:microsoft-com:device:SelnotraConnectDevice:1";

        private UPnPDeviceFinderClass _finder = null;
        /// <summary>
        /// Handle returned by CreateAsyncFind; zero marks no active search.
        /// </summary>
        private int _SearchId = 0;

        public event DeviceAddedEventHandler SelnotraDeviceAdded;
        public event DeviceRemovedEventHandler SelnotraDeviceRemoved;
        public event SearchCompletedEventHandler SelnotraSearchCompleted;

        public SelnotraUPNPDevicesCollection()
        {
            this._finder = new UPnPDeviceFinderClass();
        }

        ~SelnotraUPNPDevicesCollection()
        {
            // A search left running when the object is finalized is cancelled here.
            if (this._finder != null && _SearchId != 0) {
                this._finder.CancelAsyncFind(_SearchId);
            }
        }

        public void FindPeersAsync()
        {
            // Restarting cancels any earlier search first, which resets the handle to zero so the
            // block below creates a new one.
            if (_SearchId != 0) {
                CancelFindPeerAsync();
            }

            if (_SearchId == 0) {
                _SearchId = this._finder.CreateAsyncFind(_selnotraDeviceType, 0, this);
                if (this._finder != null) {
                    _finder.StartAsyncFind(_SearchId);
                }
            }
        }

        public void CancelFindPeerAsync()
        {
            if (this._finder != null && _SearchId != 0) {
                _finder.CancelAsyncFind(_SearchId);
                _SearchId = 0;
            }
        }

        #region IUPnPDeviceFinderCallback Members

        /// <summary>
        /// The lFindData handle is dropped, so subscribers cannot tell which search produced a
        /// result.
        /// </summary>
        void IUPnPDeviceFinderCallback.DeviceAdded(int lFindData, UPnPDevice pDevice)
        {
            SelnotraDeviceAdded?.Invoke(pDevice);
        }

        void IUPnPDeviceFinderCallback.DeviceRemoved(int lFindData, string bstrUDN)
        {
            SelnotraDeviceRemoved?.Invoke(bstrUDN);
        }

        void IUPnPDeviceFinderCallback.SearchComplete(int lFindData)
        {
            SelnotraSearchCompleted?.Invoke();
        }

        #endregion
    }
}
