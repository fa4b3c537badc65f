/*
 * Discovers peer devices by enumerating Windows PnP device interfaces that match one fixed service
 * id, then resolves each match to an IP address and a display name and raises
 * SearchDeviceEventReceived once per peer name. SearchDevice clears the peer list and starts a
 * PnpObjectWatcher. The watcher's Added handler builds peer records, Removed drops them, and
 * EnumerationCompleted stops and discards the watcher, so a search covers only the initial
 * enumeration pass. The watcher handlers, EnumerateSelnotraConnectDevices and GetPeerListAsync all
 * share _lnvpeerList, and Dispose stops a watcher that is still running.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Enumeration.Pnp;
using Evritra.SDKCommon;

namespace Evritra.ConnectSDK
{
    /// <summary>
    /// Holds at most one watcher at a time and keeps the peers it has reported so that a peer name
    /// is raised only once per search.
    /// </summary>
    internal class SelnotraUPnPSearchMetro : ISearch, IDisposable
    {
        /// <summary>
        /// Null while no search runs; SelnotraConnectDeviceWatcherStart sets it and
        /// SelnotraConnectDeviceWatcherStop resets it.
        /// </summary>
        private PnpObjectWatcher _pnpSelnotraConnectDeviceObj = null;
        /// <summary>
        /// Written only by EnumerateSelnotraConnectDevices, which indexes into it while it awaits
        /// further lookups.
        /// </summary>
        private PnpObjectCollection _pnpSelnotraConnectDeviceCollectionObj = null;
        /// <summary>
        /// AQS filter used by both the watcher and FindAllAsync; the handlers test the serviceId
        /// again against the same literal.
        /// </summary>
        private String _selnotraConnectDeviceFilter = "System.Devices.ServiceId:=\"urn:microsoft-com:serviceId:SelnotraConnectService1.0\"";
        /// <summary>
        /// The handlers cast ServiceAddress to a string array and read ServiceId, DeviceInstanceId
        /// and ContainerId, so all of them must stay requested here.
        /// </summary>
        private String[] _selnotraConnectDeviceProperties = { "System.Devices.ServiceAddress", "System.Devices.ServiceId", "System.Devices.DeviceInstanceId", "System.Devices.ContainerId", "System.Devices.InterfaceClassGuid", "System.Devices.Connected" };
        /// <summary>
        /// Peers reported so far; it serves the duplicate check by name and is what
        /// GetPeerListAsync returns.
        /// </summary>
        private List<SelnotraPeerInformation> _lnvpeerList = new List<SelnotraPeerInformation>();

        public event EventHandler<DeviceReceivedEventArgs> SearchDeviceEventReceived;

        private void InitPeerList()
        {
            _lnvpeerList.Clear();
        }

        /// <summary>
        /// Linear, case-insensitive match on Name, so "Room" and "ROOM" count as the same peer.
        /// </summary>
        private bool IsExistPeerList(string peerName)
        {
            foreach (var item in _lnvpeerList)
            {
                if (String.Compare(peerName, item.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Per interface it checks for a non-empty service address and the service id, looks up the
        /// device node for its IP, then the container for its name and Connected flag; async void,
        /// so everything runs inside the try.
        /// </summary>
        private async void SelnotraConnectDeviceObjectAdded(PnpObjectWatcher pnpSelnotraConnectDeviceWatcher, PnpObject pnpSelnotraConnectDeviceObj)
        {
            try
            {
                String[] strServiceArray = (String[])pnpSelnotraConnectDeviceObj.Properties["System.Devices.ServiceAddress"];
                // An interface with an empty service address is skipped without being logged.
                if (strServiceArray.Length > 0)
                {
                    Object serviceId = pnpSelnotraConnectDeviceObj.Properties["System.Devices.ServiceId"];
                    if ("urn:microsoft-com:serviceId:SelnotraConnectService1.0" == serviceId.ToString())
                    {
                        String[] strIpAddressProperty = { "System.Devices.IpAddress" };
                        String strInstanceID = (String)pnpSelnotraConnectDeviceObj.Properties["System.Devices.DeviceInstanceId"];
                        // The IP address is a property of the device node found through
                        // DeviceInstanceId, not of the interface itself.
                        PnpObject pnpSelnotraConnectDeviceInstanceObj = await PnpObject.CreateFromIdAsync(PnpObjectType.Device, strInstanceID, strIpAddressProperty);
                        String[] strIpAddressArray = (String[])pnpSelnotraConnectDeviceInstanceObj.Properties["System.Devices.IpAddress"];
                        if (strIpAddressArray.Length > 0)
                        {
                            // Only the first address is used when the node reports several.
                            String strIpAddress = strIpAddressArray[0];

                            String[] strPnPProperty = { "System.ItemNameDisplay", "System.Devices.ContainerId", "System.Devices.ModelName", "System.Devices.Connected" };
                            String strContainerID = (String)pnpSelnotraConnectDeviceObj.Properties["System.Devices.ContainerId"].ToString();
                            // The container supplies the friendly name and the Connected flag that
                            // the filter below relies on.
                            PnpObject pnpDeviceObj = await PnpObject.CreateFromIdAsync(PnpObjectType.DeviceContainer, strContainerID, strPnPProperty);
                            string strDeviceName = (string)pnpDeviceObj.Properties["System.ItemNameDisplay"];
                            bool bConnectState = (bool)pnpDeviceObj.Properties["System.Devices.Connected"];
                            // Loopback addresses are rejected, and so are containers not currently
                            // connected.
                            if (!String.IsNullOrEmpty(strIpAddress) && strIpAddress != "127.0.0.1" && strIpAddress != "::1" && bConnectState)
                            {
                                SelnotraPeerInformation peerInfo = new SelnotraPeerInformation();
                                peerInfo.IPAddress = strIpAddress;
                                peerInfo.Type = SelnotraPeerType.IPSubnet;

                                // The UID is the interface Id right-padded with '#' to 128
                                // characters; a 40-character Id gets 88 '#'. An Id that already
                                // has 128 or more characters stays unchanged.
                                string strUid = pnpSelnotraConnectDeviceObj.Id.PadRight(128, '#');
                                peerInfo.PlatformInformation = new PlatformInformation(strUid, strDeviceName);

                                // The event is raised before the peer is stored, and the peer is
                                // stored only while a subscriber exists, so with no subscribers
                                // the list stays empty.
                                if (!IsExistPeerList(peerInfo.Name) && SearchDeviceEventReceived != null)
                                {
                                    SearchDeviceEventReceived(this, new DeviceReceivedEventArgs(peerInfo));
                                    _lnvpeerList.Add(peerInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a failed cast, a missing property or a failed lookup, drops
                // only this device after it is logged.
                Logger.Log("SearchCompleted exception: " + ex.Message, LOGSEVERITY.DEBUG);
            }

        }

        /// <summary>
        /// Property updates are ignored, so a peer's stored data stays as it was when it was added.
        /// </summary>
        private void SelnotraConnectDeviceObjectUpdated(PnpObjectWatcher pnpSelnotraConnectDeviceWatcher, PnpObjectUpdate pnpSelnotraConnectDeviceObj)
        {
        }

        private void SelnotraConnectDeviceObjectRemoved(PnpObjectWatcher pnpSelnotraConnectDeviceWatcher, PnpObjectUpdate pnpSelnotraConnectDeviceObj)
        {
            try
            {
                // Removes the first peer whose UID equals the removed Id; the break leaves the
                // foreach before its enumerator sees the changed list.
                foreach (var item in _lnvpeerList)
                {
                    if (item.UID == pnpSelnotraConnectDeviceObj.Id)
                    {
                        _lnvpeerList.Remove(item);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("DeviceRemoved exception: " + ex.Message, LOGSEVERITY.DEBUG);
            }


        }

        /// <summary>
        /// Completion of the initial enumeration ends the search: the watcher is stopped and
        /// discarded, and no further Added or Removed events arrive until SearchDevice runs again.
        /// </summary>
        private void SelnotraConnectDeviceSearchCompleted(PnpObjectWatcher pnpSelnotraConnectDeviceWatcher, Object Sender)
        {
            try
            {
                SelnotraConnectDeviceWatcherStop();
            }
            catch (Exception ex)
            {
                Logger.Log("SearchCompleted exception: " + ex.Message, LOGSEVERITY.DEBUG);
            }
        }

        /// <summary>
        /// Creates and wires a watcher only when none exists; Start is called in either case.
        /// </summary>
        private void SelnotraConnectDeviceWatcherStart()
        {
            if (_pnpSelnotraConnectDeviceObj == null)
            {
                _pnpSelnotraConnectDeviceObj = PnpObject.CreateWatcher(PnpObjectType.DeviceInterface, _selnotraConnectDeviceProperties, _selnotraConnectDeviceFilter);
                _pnpSelnotraConnectDeviceObj.Added += SelnotraConnectDeviceObjectAdded;
                _pnpSelnotraConnectDeviceObj.Updated += SelnotraConnectDeviceObjectUpdated;
                _pnpSelnotraConnectDeviceObj.Removed += SelnotraConnectDeviceObjectRemoved;
                _pnpSelnotraConnectDeviceObj.EnumerationCompleted += SelnotraConnectDeviceSearchCompleted;
            }
            _pnpSelnotraConnectDeviceObj.Start();
        }

        /// <summary>
        /// Handlers are detached before Stop, and the field is cleared so the next start builds a
        /// fresh watcher.
        /// </summary>
        private void SelnotraConnectDeviceWatcherStop()
        {
            if (_pnpSelnotraConnectDeviceObj != null)
            {
                _pnpSelnotraConnectDeviceObj.Added -= SelnotraConnectDeviceObjectAdded;
                _pnpSelnotraConnectDeviceObj.Updated -= SelnotraConnectDeviceObjectUpdated;
                _pnpSelnotraConnectDeviceObj.Removed -= SelnotraConnectDeviceObjectRemoved;
                _pnpSelnotraConnectDeviceObj.EnumerationCompleted -= SelnotraConnectDeviceSearchCompleted;
                _pnpSelnotraConnectDeviceObj.Stop();
                _pnpSelnotraConnectDeviceObj = null;
            }
        }

        /// <summary>
        /// Enumerate devices
        /// </summary>
        private async void EnumerateSelnotraConnectDevices()
        {
            try
            {
                _pnpSelnotraConnectDeviceCollectionObj = await PnpObject.FindAllAsync(PnpObjectType.DeviceInterface, _selnotraConnectDeviceProperties, _selnotraConnectDeviceFilter);
                for (int i = 0; i < _pnpSelnotraConnectDeviceCollectionObj.Count; ++i)
                {
                    String[] strServiceArray = (String[])_pnpSelnotraConnectDeviceCollectionObj[i].Properties["System.Devices.ServiceAddress"];
                    if (strServiceArray.Length > 0)
                    {
                        Object serviceId = _pnpSelnotraConnectDeviceCollectionObj[i].Properties["System.Devices.ServiceId"];
                        if ("urn:microsoft-com:serviceId:SelnotraConnectService1.0" == serviceId.ToString())
                        {
                            String[] strIpAddressProperty = { "System.Devices.IpAddress" };
                            String strInstanceID = (String)_pnpSelnotraConnectDeviceCollectionObj[i].Properties["System.Devices.DeviceInstanceId"];
                            PnpObject pnpSelnotraConnectDeviceInstanceObj = await PnpObject.CreateFromIdAsync(PnpObjectType.Device, strInstanceID, strIpAddressProperty);

                            String[] strIpAddressArray = (String[])pnpSelnotraConnectDeviceInstanceObj.Properties["System.Devices.IpAddress"];
                            // A device node reporting no IP address is skipped.
                            if (strIpAddressArray.Length > 0)
                            {
                                String strIpAddress = strIpAddressArray[0];

                                String[] strPnPProperty = { "System.ItemNameDisplay", "System.Devices.ContainerId", "System.Devices.ModelName", "System.Devices.Connected" };

                                String strContainerID = (String)_pnpSelnotraConnectDeviceCollectionObj[i].Properties["System.Devices.ContainerId"].ToString();
                                PnpObject pnpDeviceObj = await PnpObject.CreateFromIdAsync(PnpObjectType.DeviceContainer, strContainerID, strPnPProperty);
                                string strDeviceName = (string)pnpDeviceObj.Properties["System.ItemNameDisplay"];
                                if (!String.IsNullOrEmpty(strIpAddress) && strIpAddress != "127.0.0.1" && strIpAddress != "::1")
                                {
                                    SelnotraPeerInformation peerInfo = new SelnotraPeerInformation();
                                    peerInfo.IPAddress = strIpAddress;
                                    peerInfo.Type = SelnotraPeerType.IPSubnet;

                                    // The UID is the first 8 characters of the instance id; a
                                    // shorter id makes Substring throw
                                    // ArgumentOutOfRangeException, which the catch below takes,
                                    // ending the whole loop.
                                    peerInfo.PlatformInformation = new PlatformInformation(strInstanceID.Substring(0, 8), strDeviceName);

                                    // Same rule as in the Added handler: the peer is stored only
                                    // after a subscriber has received the event.
                                    if (!IsExistPeerList(peerInfo.Name) && SearchDeviceEventReceived != null)
                                    {
                                        SearchDeviceEventReceived(this, new DeviceReceivedEventArgs(peerInfo));
                                        _lnvpeerList.Add(peerInfo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentException)
            {

            }
        }

        /// <summary>
        /// Both parameters are unused, and the task only clears the peer list; errors are logged
        /// and rethrown, so the returned action faults.
        /// </summary>
        public Windows.Foundation.IAsyncAction InitSearchTask(bool bEnableDiscoveryHost, SelnotraConnectPort eAppPrimaryPort)
        {
            return Task.Run(async () =>
            {
                try
                {
                    InitPeerList();
                }
                catch (Exception ex)
                {
                    Logger.Log("InitSearchTask exception: " + ex.Message, LOGSEVERITY.DEBUG);
                    throw;
                }
            }).AsAsyncAction();
        }

        /// <summary>
        /// Clearing first means peers found in an earlier search are reported again; errors are
        /// logged and swallowed, so the returned action completes normally.
        /// </summary>
        public Windows.Foundation.IAsyncAction SearchDevice()
        {
                return Task.Run(async () =>
                {
                    try
                    {
                        InitPeerList();
                        SelnotraConnectDeviceWatcherStart();

                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Search Device exception: " + ex.Message, LOGSEVERITY.DEBUG);
                    }
                }).AsAsyncAction();
        }

        /// <summary>
        /// Returns the live list instance, so later additions and removals by the handlers show
        /// through to the caller.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<IEnumerable<SelnotraPeerInformation>> GetPeerListAsync()
        {
            return Task.Run<IEnumerable<SelnotraPeerInformation>>(() =>
            {
                return _lnvpeerList;
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Stops and detaches a running watcher; it does nothing when no search is active.
        /// </summary>
        public void Dispose()
        {
            SelnotraConnectDeviceWatcherStop();
        }
    }
}
