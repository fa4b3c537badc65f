using Evritra.SDKCommon;
using NfcLib;
using System;
using System.Threading.Tasks;
#if WPF
using System.Management;
#elif UAP
#endif
using Evritra.ConnectSDK.EventArgs;
using System.Text;

namespace Evritra.ConnectSDK.Trigger
{
    #region NFCTrigger Class
    internal class NFCTrigger : IDisposable
    {
        #region Methods

        public NFCTrigger()
        {
            __Initialize();
        }

        public void Dispose()
        {
            __Destroy();
        }

        public Task PublishData(bool isback = false)
        {
            return Task.Run(() =>
            {
                if(IsSupportNFC)
                {
                    try
                    {
                        this.CancelPubilsh();

                        var oExchangeInfo = new TriggerExchangeInfo();

                        if(!NetworkInterfaceHelper.IsIPEnabled())
                        {
                            Logger.Log("IP Disabled");
                            return;
                        }

                        oExchangeInfo.SupportedPeerTypes = SelnotraPeerType.IPSubnet;
                        oExchangeInfo.IP = NetworkInterfaceHelper.GetNetworkInfoBy("ip");
                        oExchangeInfo.Mask = NetworkInterfaceHelper.GetNetworkInfoBy("mask");
                        oExchangeInfo.Gateway = NetworkInterfaceHelper.GetNetworkInfoBy("gateway");
                        oExchangeInfo.IsBack = isback;
                        oExchangeInfo.HostName = PlatformInfo == null ? string.Empty : PlatformInfo.HostName;

                        string strInfo = DeserializerHelper.Serialize(oExchangeInfo);

                        Logger.Log("my connection info is :" + strInfo);

                        var strByte = Encoding.Unicode.GetBytes(strInfo);

                        var nPublishResult = _oNFCDevice.PublishData(NFC.AppID.DISCOVERY, NFC.PublishTo.ANY_NFC_DEVICE, strByte, (uint)strByte.Length, out _lPublishID, 60);

                        if(nPublishResult == 0)
                        {
                            Logger.Log("Publish data successful");
                            OnNFCExchangeInfoPublished(this, null);
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.Log("Search Device exception: " + ex.Message, LOGSEVERITY.ERROR);
                    }
                }
                else
                {
                    Logger.Log("DO NOT support NFC", LOGSEVERITY.ERROR);
                }
            });
        }
        #endregion

       
        #region Events
        public event EventHandler<NFCExchangeInfoReadyEventArgs> NFCExchangeInfoReady;
        protected void OnNFCExchangeInfoReady(object sender, NFCExchangeInfoReadyEventArgs args)
        {
            EventHandler<NFCExchangeInfoReadyEventArgs> oEvent = NFCExchangeInfoReady;
            if(oEvent != null)
            {
                oEvent(sender, args);
            }
        }

        public event EventHandler<object> NFCExchangeInfoPublished;
        protected void OnNFCExchangeInfoPublished(object sender, object args)
        {
            EventHandler<object> oEvent = NFCExchangeInfoPublished;
            if(oEvent != null)
            {
                oEvent(sender, args);
            }
        }
        #endregion Events

        #region Properties
        public bool IsSupportNFC { get; private set; }

        #endregion Properties

        #region Private Methods

        #region Initialize NFC library

        private void __Initialize()
        {
            try
            {
                _oNFCDevice = new NFC();
                _oPublishDatacallback = new NFC.PublishDataCallbackHandler(__MessageTransmittedCallback);
                _oDataReceivedCallback = new NFC.DataReceivedCallbackHandler(__DataReceivedCallback);

                _oNFCDevice.RegisterPublishDataCallback(_oPublishDatacallback);
                int nNFCEnableResult = _oNFCDevice.SubscribeForData(NFC.AppID.DISCOVERY, _oDataReceivedCallback);
                switch(nNFCEnableResult)
                {
                case 0:
                    IsSupportNFC = true;
                    Logger.Log("Successfully subscribed");
                    break;
                case 1:
                    Logger.Log("NFC device not found in this machine");
                    break;
                default:
                    Logger.Log("Failed with error code " + nNFCEnableResult.ToString());
                    throw new Exception("Failed with error code " + nNFCEnableResult.ToString());
                }
            }
            catch(Exception ex)
            {
                IsSupportNFC = false;
                Logger.Log("Initialize NFC lib error, ex=" + ex.Message, LOGSEVERITY.ERROR);
            }
        }

        #endregion Initialize NFC library

        #region Destroy NFC trigger

        private void __Destroy()
        {
            if(_oNFCDevice != null)
            {
                _oNFCDevice.UnSubscribeForData(NFC.AppID.DISCOVERY);
            }
        }

        #endregion Destroy NFC trigger

        #region NFC Callback

        private async void __MessageTransmittedCallback(long lpublishID, int iCallbackType)
        {
            if(iCallbackType == 0)
            {
                _lPublishID = -1;
            }
            Logger.Log("__MessageTransmittedCallback, iCallbackType= " + iCallbackType.ToString());

        }


        private async void __DataReceivedCallback(NFC.AppID appId, byte[] dataArray, uint len)
        {
            await Task.Run(() =>
            {
                Logger.Log("__DataReceivedCallback entry");
                if(NFC.AppID.DISCOVERY == appId)
                {
                    var strInfo = Encoding.Unicode.GetString(dataArray, 0, dataArray.Length);
                    TriggerExchangeInfo oNFCExchangeInfo = DeserializerHelper.Deserialize<TriggerExchangeInfo>(strInfo);

                    if(oNFCExchangeInfo != null)
                    {
                        Logger.Log("peer connection info is :" + strInfo);

                        if (String.Compare(oNFCExchangeInfo.HostName, ConnectCommonHelper.GetPlatformInformation == null ? String.Empty : ConnectCommonHelper.GetPlatformInformation.HostName) > 0)
                        {
                            OnNFCExchangeInfoReady(this, new NFCExchangeInfoReadyEventArgs(oNFCExchangeInfo));
                        }
                        else
                        {
                            if (!oNFCExchangeInfo.IsBack)
                                this.PublishData(true);
                        }
                    }
                    else
                    {
                        Logger.Log("oNFCExchangeInfo is null");
                    }
                }
                Logger.Log("__DataReceivedCallback exit");
            });
        }

        #endregion NFC Callback

        #region Device Host information

        #region private const

        private PlatformInformation PlatformInfo
        {
            get
            {
                return ConnectCommonHelper.GetPlatformInformation;
            }
        }
        #endregion private const
        #endregion Device Host Information

        #endregion Private Methods

        #region Public Methods

        internal void UnpublishData()
        {
            CancelPubilsh();
        }

        private void CancelPubilsh()
        {
            while (_lPublishID > 0)
            {
                if (_oNFCDevice != null)
                {
                    _oNFCDevice.CancelPublishData(_lPublishID);
                    _lPublishID--;
                }
                else
                    break;
            }
        }

        #endregion

        #region Private Class Member
        #region Constant or Read-only data
        #endregion

        #region Variable

        private PlatformInformation _PlatformInfo;

        private NFC _oNFCDevice = null;
        private NFC.PublishDataCallbackHandler _oPublishDatacallback = null;
        private NFC.DataReceivedCallbackHandler _oDataReceivedCallback = null;

        private long _lPublishID = -1;
        #endregion
        #endregion Private Class Member
    }
    #endregion NFCTrigger Class
}
