/*
 * Coordinates finding and connecting to peers over UDP subnet search, UPnP search, Wi-Fi Direct
 * and NFC-triggered connections. StartSelnotraPeerDiscovery fixes the protocol selection once. It
 * then initializes each enabled search on a background task, routes their found-device events into
 * SearchDeviceEventReceived, and opens local sockets on the app port and the port one below it.
 * FindSelnotraPeersAsync starts the searches and opens a 45-second window. While
 * IsBackgroundUpdatePeerListEnabled is true, found devices are de-duplicated by IP against
 * cachedPeerList and reported through SelnotraFindPeersEvent. Connecting tries IPSubnet before
 * Wi-Fi Direct. Inbound, NFC-triggered and control-socket events are re-raised with this object as
 * sender, so Start must run before those events arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Proximity;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Networking.Sockets;
using Evritra.ConnectSDK.EventArgs;
using Evritra.ConnectSDK.Trigger;
using Evritra.SDKCommon;

namespace Evritra.ConnectSDK
{
    /// <summary>
    /// SELNOTRA discovery PeerFinder
    /// </summary>
    class SelnotraPeerFinder : ISelnotraPeerFinder, IDisposable
    {
        /// <summary>
        /// Token source for the current search window. Each FindSelnotraPeersAsync call replaces
        /// it, and a newer search, CancelFindSelnotraPeersAsync or Dispose cancels it. It is set to
        /// null when a window runs to its end, and the TaskCanceledException handler compares
        /// against it to tell whether the cancelled search is still the current one.
        /// </summary>
        private System.Threading.CancellationTokenSource StartSearchTokenSource;

        //设备搜索等待时间(毫秒)
        private const int WAIT_MILLIS_PEERFINDER_SEARCH_DEVICE = 45000;

        //是否已执行过协议选择
        private bool bProtocolSelectionDone = false;

        /// <summary>
        /// 启动设备发现
        /// </summary>
        /// <returns>成功返回true</returns>
        public bool StartSelnotraPeerDiscovery(SelnotraConnectPort PrimaryPort)
        {
            // bProtocolSelectionDone guards the selection, so a second Start keeps the first
            // choice. It runs before Task.Run so the Allow flags are settled before the background
            // task reads them.
            InitDiscoveryProtocol();

            // Set synchronously so the background task and later connect calls see the chosen
            // port. The control channel always uses this value minus one.
            eAppPort = PrimaryPort;

            // The method returns true as soon as this task is queued. Initialization finishes
            // later, and exceptions inside the task are not reported to the caller.
            Task.Run(async () =>
                {
                    Logger.Log("StartSelnotraPeerDiscovery: Entry");

                    if (AllowSelnotraDiscoveryUDP)
                    {
                        // The handler is attached after the awaited initialization completes.
                        // Found devices then flow to SearchDeviceEventReceived, which forwards
                        // them only while a search window is open.
                        await IPSubnetSearch.InitSearchTask(IsDiscoveryHostRequired, eAppPort);
                        IPSubnetSearch.SearchDeviceEventReceived += SearchDeviceEventReceived;
                    }

                    if (AllowSelnotraDiscoveryUPNP)
                    {
                        await _selnotraUPNPDevSearch.InitSearchTask(IsDiscoveryHostRequired, eAppPort);
                        _selnotraUPNPDevSearch.SearchDeviceEventReceived += SearchDeviceEventReceived;
                    }

                    // NFC handlers are attached whatever the protocol flags are. Published info is
                    // re-raised with this object as sender, and ready info triggers a connection
                    // attempt in _oNFCTrigger_NFCExchangeInfoReady.
                    _oNFCTrigger.NFCExchangeInfoPublished += (sender, args) => NFCExchangeInfoPublished?.Invoke(this, args);
                    _oNFCTrigger.NFCExchangeInfoReady += _oNFCTrigger_NFCExchangeInfoReady;

                    if (AllowSelnotraDeviceWiFiDirect)
                    {
                        await WifiDirectSearch.InitSearchTask(IsDiscoveryHostRequired, eAppPort);
                        WifiDirectSearch.SearchDeviceEventReceived += SearchDeviceEventReceived;
                    }

                    // The factory learns whether Wi-Fi Direct is permitted before its listening
                    // socket is opened.
                    _connectInstance.IsSupportWifiDirect = AllowSelnotraDeviceWiFiDirect;
                    _connectInstance.PeerConnectionRequestReceived += _connectInstance_PeerConnectionRequestReceived;
                    // Listens on the app port for inbound peers, whose requests surface through
                    // SelnotraPeerConnectionRequested.
                    _connectInstance.InitLocalSocket((int)eAppPort);
                    controlCommander.SocketException += PeerFinder_SocketException;
                    // The control socket sits one port below the app port.
                    // ConnectSelnotraPeerAsync opens the matching remote control channel at the
                    // same offset.
                    controlCommander.InitLocalSocket((int)eAppPort-1);
                }
            );

            return true;
        }

        public bool StopSelnotraPeerDiscovery()
        {
            // Closes both listening sockets only. A running search window and the event
            // subscriptions made in Start are left as they are.
            _connectInstance.UnInitLocalSocket();
            controlCommander.UnInitLocalSocket();

            return true;
        }

        /// <summary>
        /// 通知外部程序发现结果(异步执行，当发现结果用事件 SelnotraFindPeersEvent 返回)
        /// </summary>
        public void FindSelnotraPeersAsync()
        {
            Task.Run(async () =>
            {
                DateTime beginTime, endTime;
                // Cancelling the previous window makes its Task.Delay throw. Its handler compares
                // the field with its own source, so once the field holds the new source it leaves
                // the background flag set for this search.
                if (this.StartSearchTokenSource != null && !this.StartSearchTokenSource.IsCancellationRequested)
                    this.StartSearchTokenSource.Cancel();

                this.StartSearchTokenSource=new System.Threading.CancellationTokenSource();
                // The using block disposes the source when the window ends, fails or is cancelled.
                // Before the try, the IP cache is cleared so every device can be reported again in
                // this window.
                using (var CancelToken = StartSearchTokenSource)
                {
                    //发包前先清空IP CACHE一次(WINPHONE)
                    //清空保留的ip列表
                    cachedPeerList.Clear();

                    try
                    {
                        //新发起搜索后，后台侦听也同步更新
                        IsBackgroundUpdatePeerListEnabled = true;

                        //IPSubnet类型的设备发现
                        Logger.Log("Start Search Device.");
                        // The begin and end times are used only for the finish log.
                        beginTime = DateTime.Now;

                        if (this.AllowSelnotraDiscoveryUDP)
                        {
                            // The three SearchDevice calls are awaited one after another: UDP,
                            // then UPnP, then Wi-Fi Direct. Devices arrive asynchronously through
                            // SearchDeviceEventReceived, not as return values.
                            await this.IPSubnetSearch.SearchDevice();
                        }

                        //UPNP类型的设备发现

                        if (this.AllowSelnotraDiscoveryUPNP)
                        {
                            await _selnotraUPNPDevSearch.SearchDevice();
                        }
                        
                        //Wifidirect类型的设备发现
                        
                        if (this.AllowSelnotraDeviceWiFiDirect)
                        {
                            await this.WifiDirectSearch.SearchDevice();
                        }

                        // The 45000 ms (45 s) window starts only after all enabled SearchDevice
                        // calls have returned. Cancelling the token ends it early with
                        // TaskCanceledException.
                        await Task.Delay(WAIT_MILLIS_PEERFINDER_SEARCH_DEVICE, CancelToken.Token);

                        endTime = DateTime.Now;

                        //停止发包
                        CancelToken.Cancel();
                        // Nulling the field lets CancelFindSelnotraPeersAsync and the next search
                        // see that no window is active. CancelToken still refers to the source
                        // until the using block disposes it.
                        this.StartSearchTokenSource = null;

                        //新发起搜索后，后台收听锁定
                        IsBackgroundUpdatePeerListEnabled = false;
                        Logger.Log("Search finish, Begin:" + beginTime.ToString() + ", End=" + endTime.ToString() + ", timeout=" + WAIT_MILLIS_PEERFINDER_SEARCH_DEVICE);
                    }
                    catch (TaskCanceledException)
                    {
                        // The flag is cleared only when the cancelled search is still current, as
                        // with CancelFindSelnotraPeersAsync, which leaves the field pointing at
                        // it. A search superseded by a new one leaves the flag to the new window.
                        if (this.StartSearchTokenSource == CancelToken)
                            IsBackgroundUpdatePeerListEnabled = false;
                        Logger.Log("cancel last search.");
                    }
                    catch (Exception ex)
                    {
                        // Any other failure closes the window, so later device events are logged
                        // and dropped.
                        IsBackgroundUpdatePeerListEnabled = false;
                        Logger.Log("Search exception: " + ex.Message, LOGSEVERITY.ERROR);
                    }
                }
            });
        }

        /// <summary>
        /// 获取已发现的LNV设备列表
        /// </summary>
        /// <returns>设备列表</returns>
        public IAsyncOperation<IEnumerable<SelnotraPeerInformation>> GetSelnotraPeersListAsync()
        {
            // Wraps the Task as an IAsyncOperation for WinRT callers. Lists are fetched from the
            // search objects, not from cachedPeerList.
            return Task.Run<IEnumerable<SelnotraPeerInformation>>(async () =>
            {
                IList<SelnotraPeerInformation> peerList = new List<SelnotraPeerInformation>();
                IList<SelnotraPeerInformation> upnpPeerList = new List<SelnotraPeerInformation>();

                try
                {
                    if (this.AllowSelnotraDiscoveryUDP)
                    {
                        // If a later step throws, the list gathered so far is still returned. For
                        // example, a UPnP failure returns the UDP list unmerged.
                        peerList = (await this.IPSubnetSearch.GetPeerListAsync()).ToList();
                    }


                    //UPNP类型的设备发现

                    if (this.AllowSelnotraDiscoveryUPNP)
                    {
                        upnpPeerList = (await _selnotraUPNPDevSearch.GetPeerListAsync()).ToList();
                    }
                    //将搜索到的设备列表进行merge操作
                    peerList = MergePeerLists(peerList, upnpPeerList);

                    //Wifidirect类型的设备发现

                    if (this.AllowSelnotraDeviceWiFiDirect)
                    {
                        var wifiDirectPeerList = (await this.WifiDirectSearch.GetPeerListAsync()).ToList();
                        // Wi-Fi Direct peers are appended without the IP check, so one device
                        // found by several transports can appear more than once.
                        peerList = peerList.Concat(wifiDirectPeerList).ToList();
                    }
                }
                catch (TaskCanceledException)
                {
                    // This method holds no token, yet cancellation here also closes the background
                    // update window.
                    IsBackgroundUpdatePeerListEnabled = false;
                    Logger.Log("cancel last search.");
                }
                catch (Exception ex)
                {
                    Logger.Log("Get peer list exception: " + ex.Message, LOGSEVERITY.ERROR);
                }

                return peerList;
            }).AsAsyncOperation();
        }

        /// <summary>
        /// 设备发现主动取消
        /// </summary>
        public void CancelFindSelnotraPeersAsync()
        {
            // The running search's Task.Delay throws, and its handler clears
            // IsBackgroundUpdatePeerListEnabled. The field is not nulled here, so the
            // IsCancellationRequested check skips repeated calls.
            if (StartSearchTokenSource != null && !StartSearchTokenSource.IsCancellationRequested)
                StartSearchTokenSource.Cancel();
        }

        /// <summary>
        /// 连接设备
        /// </summary>
        /// <param name="oPeerInfo">连接的设备信息</param>
        /// <returns>IAsyncOperation&lt;StreamSocket&gt;</returns>
        public IAsyncOperation<StreamSocket> ConnectSelnotraPeerAsync(SelnotraPeerInformation oPeerInfo)
        {
            // The caller's object is modified: its TCPPort becomes the app port before either
            // transport is tried.
            oPeerInfo.TCPPort = (int)eAppPort; 
            return Task.Run(async () =>
                {
                    StreamSocket _socket = null;
                    Logger.Log("ConnectSelnotraPeerAsync Entry.");

                    // HasFlag lets a peer flagged for several transports try IPSubnet first.
                    if (oPeerInfo.Type.HasFlag(SelnotraPeerType.IPSubnet))
                    {
                        try
                        {
                            _socket = await ConnectFactory.GetConnectionInstance().CreateConnection(SelnotraPeerType.IPSubnet).Connect(oPeerInfo);
                            // On success, Type is narrowed to the transport actually used, so
                            // later CancelConnect and Disconnect calls target only that transport.
                            oPeerInfo.Type = SelnotraPeerType.IPSubnet;
                            oPeerInfo.Socket = _socket;
                            // Opens the control channel to the peer's IP one port below the app
                            // port, matching the local control socket opened in Start.
                            this.controlCommander.CreateConnection(oPeerInfo.IPAddress, (int)this.eAppPort - 1);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("Connect by IPSubnet failure, peerName=" + oPeerInfo.Name + "ex=" + ex.Message, LOGSEVERITY.ERROR);
                        }
                    }
                    // Tried only if Wi-Fi Direct is allowed, no socket exists yet, and the peer
                    // carries the flag. A failed IPSubnet attempt leaves Type unchanged, so its
                    // original flags are still checked here.
                    if (AllowSelnotraDeviceWiFiDirect && _socket ==null && oPeerInfo.Type.HasFlag(SelnotraPeerType.WiFiDirect))
                    {
                        try
                        {
                            _socket = await ConnectFactory.GetConnectionInstance().CreateConnection(SelnotraPeerType.WiFiDirect).Connect(oPeerInfo);
                            oPeerInfo.Type = SelnotraPeerType.WiFiDirect;
                            oPeerInfo.Socket = _socket;
                        }
                        catch(Exception ex)
                        {
                            Logger.Log("Connect by WifiDirect failure, peerName=" + oPeerInfo.Name + "ex=" + ex.Message);
                        }
                    }
                    Logger.Log("ConnectSelnotraPeerAsync Exit.");
                    // Returns null when every attempted transport failed or none applied. Failures
                    // are logged, not thrown.
                    return _socket;
                }
            ).AsAsyncOperation();
        }

        /// <summary>
        /// 取消连接设备
        /// </summary>
        /// <param name="oPeerInfo">连接的设备信息</param>
        public void CancelConnectSelnotraPeer(SelnotraPeerInformation oPeerInfo)
        {
            // Dispatches on the current Type value, which ConnectSelnotraPeerAsync narrows to a
            // single transport after a successful connect.
            ConnectFactory.GetConnectionInstance().CreateConnection(oPeerInfo.Type).CancelConnect(oPeerInfo);

        }

        /// <summary>
        /// 停止连接设备
        /// </summary>
        /// <param name="oPeerInfo">连接的设备信息</param>
        public void DisconnectSelnotraPeer(SelnotraPeerInformation oPeerInfo)
        {
            // Each transport is handled in its own try block, so a failed IPSubnet disconnect
            // still lets the Wi-Fi Direct disconnect run.
            if (oPeerInfo.Type.HasFlag(SelnotraPeerType.IPSubnet))
            {
                try
                {
                    Logger.Log("try to disconnect by IPSubnet, peerName=" + oPeerInfo.Name, LOGSEVERITY.WARNING);
                    ConnectFactory.GetConnectionInstance().CreateConnection(SelnotraPeerType.IPSubnet).DisConnect(oPeerInfo);
                    // The control channel opened alongside the IPSubnet connection is closed with
                    // it.
                    controlCommander.DisConnect();
                }
                catch (Exception ex)
                {
                    Logger.Log("disconnect by IPSubnet failure, peerName=" + oPeerInfo.Name + ", ex=" + ex.Message, LOGSEVERITY.WARNING);
                }
            }
            if (oPeerInfo.Type.HasFlag(SelnotraPeerType.WiFiDirect) && AllowSelnotraDeviceWiFiDirect)
            {
                try
                {
                    Logger.Log("try to disconnect by wifi direct, peerName=" + oPeerInfo.Name, LOGSEVERITY.WARNING);
                    ConnectFactory.GetConnectionInstance().CreateConnection(SelnotraPeerType.WiFiDirect).DisConnect(oPeerInfo);
                }
                catch (Exception ex)
                {
                    Logger.Log("disconnect by WifiDirect failure, peerName=" + oPeerInfo.Name + ", ex=" + ex.Message, LOGSEVERITY.WARNING);
                }
            }
        }

        /// <summary>
        /// 启动NFC设备协商交互监听
        /// </summary>
        public void PublishConnectionInfoByNFC()
        {
            Logger.Log("PublishConnectionInfoByNFC entry");
            // Results come back through the NFC events subscribed in Start, so Start must have run
            // for them to reach this class.
            _oNFCTrigger.PublishData(false);
            Logger.Log("PublishConnectionInfoByNFC exit");
        }

        /// <summary>
        /// 停止NFC设备协商交互监听
        /// </summary>
        public void UnpublishConnectionInfoByNFC()
        {
            Logger.Log("PublishConnectionInfoByNFC entry");
            _oNFCTrigger.UnpublishData();
            Logger.Log("PublishConnectionInfoByNFC exit");
        }

        /// <summary>
        /// 是否支持后台监听服务
        /// </summary>
        public bool IsBackgroundUpdatePeerListEnabled { get; set; }


        /// <summary>
        /// Created with the finder and disposed in Dispose. SupportedPeerTypes reads its
        /// IsSupportNFC.
        /// </summary>
        public NFCTrigger _oNFCTrigger = new NFCTrigger();

        /// <summary>
        /// Because AllowSelnotraDiscoveryAuto is set to true just before the test, a first call
        /// leaves both UPnP and UDP enabled. Wi-Fi Direct is not touched here and stays as the
        /// caller set it.
        /// </summary>
        protected void InitDiscoveryProtocol()
        {
            if (bProtocolSelectionDone)
            {
                return;
            }

            //保证带默认值
            AllowSelnotraDiscoveryAuto = true;

            if (AllowSelnotraDiscoveryAuto)
            {
                AllowSelnotraDiscoveryUPNP = true;
                AllowSelnotraDiscoveryUDP = true;
            }
            else
            {
                if (!AllowSelnotraDiscoveryUPNP && !AllowSelnotraDiscoveryUDP)
                {
                    /* 3.1	Should explicit two trunking types be allowed to be selected and UPNP be choose once or more but not all being off */
                    AllowSelnotraDiscoveryUPNP = true;
                }
                else
                {
                    if (AllowSelnotraDiscoveryUPNP)
                    {
                        AllowSelnotraDiscoveryUDP = false; // if general-approach is available, evritra approach to be off
                    }
                    else
                    {
                        AllowSelnotraDiscoveryUDP = true; //if evritra approach is available, genric-approach to be off
                    }
                }
            }

            // Later changes to the Allow flags are not revisited here, but every other method
            // reads the flags directly each time.
            bProtocolSelectionDone = true;
        }


        #region public props

        private bool _IsDiscoveryHostRequired;
        public bool IsDiscoveryHostRequired
        {
            get { return _IsDiscoveryHostRequired; }
            set { _IsDiscoveryHostRequired = value; }
        }

        private bool _AllowSelnotraDiscoveryUDP;
        public bool AllowSelnotraDiscoveryUDP
        {
            get { return _AllowSelnotraDiscoveryUDP; }
            set { _AllowSelnotraDiscoveryUDP = value; }
        }

        private bool _AllowSelnotraDiscoveryUPNP;
        public bool AllowSelnotraDiscoveryUPNP
        {
            get { return _AllowSelnotraDiscoveryUPNP; }
            set { _AllowSelnotraDiscoveryUPNP = value; }
        }

        private bool _AllowSelnotraDiscoveryAuto;
        public bool AllowSelnotraDiscoveryAuto
        {
            get { return _AllowSelnotraDiscoveryAuto; }
            set { _AllowSelnotraDiscoveryAuto = value; }
        }

        private bool _AllowSelnotraDeviceWiFiDirect;
        public bool AllowSelnotraDeviceWiFiDirect
        {
            get { return _AllowSelnotraDeviceWiFiDirect; }
            set { _AllowSelnotraDeviceWiFiDirect = value; }
        }
    
        /// <summary>
        /// Computed on each read and independent of the Allow flags. IPSubnet is always included.
        /// For example, a device with NFC support but no Browse discovery yields NFC | IPSubnet.
        /// </summary>
        public SelnotraPeerType SupportedPeerTypes
        {
            get
            {
                SelnotraPeerType peerTypes = SelnotraPeerType.Unkonwn;
                if (_oNFCTrigger.IsSupportNFC)
                    peerTypes |= SelnotraPeerType.NFC;
                if (PeerFinder.SupportedDiscoveryTypes.HasFlag(PeerDiscoveryTypes.Browse))
                    peerTypes |= SelnotraPeerType.WiFiDirect;

                peerTypes |= SelnotraPeerType.IPSubnet;
                return peerTypes;
            }
        }
        #endregion

        #region public events

        /// <summary>
        /// 处理设备发现过程中的事件
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="args">事件参数</param>
        public event EventHandler<SelnotraFindPeersEventArgs> SelnotraFindPeersEvent;

        /// <summary>
        /// 处理设备连接请求的事件
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="args">事件参数</param>
        public event EventHandler<SelnotraPeerConnectionRequestedEventArgs> SelnotraPeerConnectionRequested;

        /// <summary>
        /// 处理设备连接权限无效的事件
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="args">事件参数</param>
        public event EventHandler<SelnotraPeerSocketExceptionEventArgs> SelnotraPeerSocketException;

        /// <summary>
        /// NFC协商交互发生时处理.
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="args">事件参数</param>
        public event EventHandler<NFCConnectionRequestReceivedEventArgs> NFCConnectionRequestReceived;

        /// <summary>
        /// 被扫描到后NFC协商交互发生时处理.
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="args">事件参数</param>
        public event EventHandler<object> NFCExchangeInfoPublished;

        #endregion

        #region Merge PeerFinderResult Lists#

        /// <summary>
        /// 方法：PeerInfo 对象列表结果Merge
        /// </summary>
        protected IList<SelnotraPeerInformation> MergePeerLists(IList<SelnotraPeerInformation> list1, IList<SelnotraPeerInformation> list2)
        {
            // The assignment makes the result the same object as list1, so UPnP peers are appended
            // to list1 in place and list1 is returned.
            IList<SelnotraPeerInformation> mergedList = new List<SelnotraPeerInformation>();
            mergedList = list1;
            foreach (var peer in list2)
            {
                // Each candidate is compared against the growing result, so duplicates inside
                // list2 are filtered as well.
                if (!IsPeerAlreadyAdded(peer, mergedList))
                {
                    mergedList.Add(peer);
                }
            }
            return mergedList;
        }

        /// <summary>
        /// IsPeerAlreadyAdded
        /// </summary>
        /// <param name="peerInfo"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        protected bool IsPeerAlreadyAdded(SelnotraPeerInformation peerInfo, IList<SelnotraPeerInformation> list)
        {
            bool bFound = false;
            foreach (var p in list)
            {
                // Peer identity is the IP address string compared case-insensitively. Name and
                // type play no part.
                if (string.Compare(peerInfo.IPAddress.ToString(), p.IPAddress.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }


        #endregion
        #region private methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">连接请求者信息</param>
        private void _connectInstance_PeerConnectionRequestReceived(object sender, SelnotraPeerConnectionRequestedEventArgs e)
        {
            Logger.Log("_connectInstance_PeerConnectionRequestReceived entry");
            // The delegate is copied to a local so the null check and the call use the same
            // handler list. The NFC path also raises inbound requests through this method.
            var OPeerConnectionRequestReceived = this.SelnotraPeerConnectionRequested;
            if (OPeerConnectionRequestReceived != null)
            {
                Logger.Log("_connectInstance_PeerConnectionRequestReceived oPeerConnectionRequestReceived is not null");
                OPeerConnectionRequestReceived(this, e);
            }

            Logger.Log("_connectInstance_PeerConnectionRequestReceived exit");
        }

        /// <summary>
        /// Shared by all three searches. The original sender, the search object, is passed on
        /// rather than this finder.
        /// </summary>
        private void SearchDeviceEventReceived(object sender, DeviceReceivedEventArgs e)
        {
            try
            {
                //如果允许后台更新 且事件接口不为空
                if (IsBackgroundUpdatePeerListEnabled && this.SelnotraFindPeersEvent != null)
                {
                    List<SelnotraPeerInformation> list = new List<SelnotraPeerInformation>();
                    list.Add(e.peerInfo);
                    Logger.Log("Call UI callback to Add LAN device, Name=" + e.peerInfo.Name + ", IP=" + e.peerInfo.IPAddress);

                    // De-duplicates by IP against a cache cleared at each search start, so each
                    // address is reported once per search. The event is raised on the thread that
                    // raised the search event.
                    if (!IsPeerAlreadyAdded(e.peerInfo, cachedPeerList))
                    {
                        //缓存搜索到的结果
                        cachedPeerList.Add(e.peerInfo);
                        //判断UI回调不为空
                        //暂定先在GUI线程进行直接回调UI接口, 后续如果阻塞SearchDevice流程，再开启线程进行回调
                        this.SelnotraFindPeersEvent(sender, new SelnotraFindPeersEventArgs(list, null));
                    }
                }
                else
                    Logger.Log("IsBackgroundUpdatePeerListEnabled = " + IsBackgroundUpdatePeerListEnabled + ", Time out!!!, Name=" + e.peerInfo.Name);
            }
            catch (Exception ex)
            {
                Logger.Log("Search DeviceEvent Received exception: " + ex.Message, LOGSEVERITY.ERROR);
            }
        }


        /// <summary>
        /// Tries a TCP connection to the announced IP on the app port first. Only if that fails,
        /// and Wi-Fi Direct is allowed, does it connect by host name.
        /// </summary>
        private void _oNFCTrigger_NFCExchangeInfoReady(object sender, NFCExchangeInfoReadyEventArgs e)
        {
            Task.Run(async () =>
            {
                Logger.Log("NFC trigger ready to Connect. name=" + e.Info.HostName, LOGSEVERITY.WARNING);

                bool isNFCTriggerConnected = false;
                Windows.Networking.Sockets.StreamSocket _NFCTriggerSocket = null;

                try
                {
                    var remoteHostName = new Windows.Networking.HostName(e.Info.IP);

                    _NFCTriggerSocket = new Windows.Networking.Sockets.StreamSocket();

                    // The port number is passed as the service name string that ConnectAsync
                    // expects.
                    await _NFCTriggerSocket.ConnectAsync(remoteHostName, ((int)eAppPort).ToString());
                    isNFCTriggerConnected = true;

                    Logger.Log("NFC trigger IPSubnet Connect successful. name=" + e.Info.HostName, LOGSEVERITY.WARNING);
                    // The connected socket is handed over as a credible IPSubnet request, the same
                    // path as an inbound connection.
                    _connectInstance_PeerConnectionRequestReceived(this, new SelnotraPeerConnectionRequestedEventArgs(_NFCTriggerSocket) { IsCredible = true, PeerType = SelnotraPeerType.IPSubnet });
                }
                catch (Exception ex)
                {
                    // When the exception came from the request handler after the connect
                    // succeeded, the socket has already been handed over, so it is not disposed.
                    if (!isNFCTriggerConnected) _NFCTriggerSocket?.Dispose();
                    Logger.Log("IPSubnet connect faild, ex=" + ex.Message, LOGSEVERITY.WARNING);
                }

                /** 此处应该判断设备类型, 目前基于设备类型 PeerDeviceType参数没有写进map不能判断是否是Lenovo设备
                 * IPsubnet方式触发不成功的话就走WifiDirect，这样比较麻烦，但是可以同时支持两种使用方式
                 * 
                 * 目前的实现：先走IPSubnet触发,再走WifiDirect
                 */

                if (!AllowSelnotraDeviceWiFiDirect || isNFCTriggerConnected)
                {
                    // Stops when TCP already succeeded or Wi-Fi Direct is not permitted.
                    return;
                }

                try
                {
                    // Any non-null socket counts as a successful Wi-Fi Direct connection and is
                    // raised as a WiFiDirect request.
                    StreamSocket NFCTriggerSocket = await new WiFiDirectConnect().ConnectByPeerName(e.Info.HostName);
                    //这里只要Connect成功了就认为NFC通过WifiDirect成功了
                    if (NFCTriggerSocket != null)
                    {
                        Logger.Log("NFC trigger to Wifi Connect successful. name=" + e.Info.HostName, LOGSEVERITY.WARNING);
                        _connectInstance_PeerConnectionRequestReceived(this, new SelnotraPeerConnectionRequestedEventArgs(NFCTriggerSocket) { IsCredible = true, PeerType = SelnotraPeerType.WiFiDirect });
                    }
                    else
                    {
                        Logger.Log("NFC trigger to Wifi Connect to " + e.Info.HostName + " failed.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("NFC trigger to Wifi Direct connect exception, ex=" + ex.Message);
                }
                return;
            });
        }

        /// <summary>
        /// Re-raises control-socket failures from controlCommander with this finder as sender. The
        /// local copy keeps the null check and the call consistent.
        /// </summary>
        private void PeerFinder_SocketException(object sender, SelnotraPeerSocketExceptionEventArgs e)
        {
            Logger.Log("PeerFinder_SocketException entry");
            var OPeerSocketExceptionReceived = this.SelnotraPeerSocketException;
            if (OPeerSocketExceptionReceived != null)
            {
                Logger.Log("oPeerFinder_SocketException oPeerFinder_SocketException is not null");
                OPeerSocketExceptionReceived(this, e);
            }

            Logger.Log("PeerFinder_SocketException exit");
        }

        /// <summary>
        /// Public search objects are created when the finder is constructed. Start initializes them
        /// and Dispose releases them.
        /// </summary>
        public ISearch IPSubnetSearch = new IPSubnetSearch();

        /// <summary>
        /// IPs already reported in the current search window, cleared at each
        /// FindSelnotraPeersAsync.
        /// </summary>
        private IList<SelnotraPeerInformation> cachedPeerList = new List<SelnotraPeerInformation>();
        
        public ISearch _selnotraUPNPDevSearch = new SelnotraUPnPSearchMetro();

        /// <summary>
        /// Obtained through GetInstance. Dispose releases it only when Wi-Fi Direct is allowed.
        /// </summary>
        public ISearch WifiDirectSearch = Evritra.ConnectSDK.WifiDirectSearch.GetInstance();

        /// <summary>
        /// The same factory call is used by the connect and disconnect methods.
        /// </summary>
        private ConnectFactory _connectInstance = ConnectFactory.GetConnectionInstance();
        
        /// <summary>
        /// Default port, replaced by the port passed to StartSelnotraPeerDiscovery.
        /// </summary>
        public SelnotraConnectPort eAppPort = SelnotraConnectPort.SelnotraDiscoveryApp_QuickCast;
        
        /// <summary>
        /// Owned by this finder: its socket opens in Start, it connects in
        /// ConnectSelnotraPeerAsync, and it is disposed in Dispose.
        /// </summary>
        private ControlCommander controlCommander = new ControlCommander();
        #endregion 
        #region IDisposable
        /// <summary>
        /// Releases everything and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The virtual dispose method that allows
        /// classes inherithed from this one to dispose their resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Searches, the NFC trigger and both sockets are released whatever the value of
            // disposing. The search token source is cancelled and disposed only when disposing is
            // true.
            IPSubnetSearch.Dispose();
            _selnotraUPNPDevSearch.Dispose();
            if (AllowSelnotraDeviceWiFiDirect)
                WifiDirectSearch.Dispose();
            _oNFCTrigger.Dispose();
            _connectInstance.UnInitLocalSocket();
            controlCommander.UnInitLocalSocket();
            controlCommander.Dispose();


            if (disposing)
            {
                if (this.StartSearchTokenSource != null)
                {
                    if (!this.StartSearchTokenSource.IsCancellationRequested)
                        this.StartSearchTokenSource.Cancel();

                    this.StartSearchTokenSource.Dispose();
                }
            }
        #endregion
        }
    }
}
