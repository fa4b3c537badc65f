/*
 * Exchanges connection details with a nearby device over NFC and raises events when details are
 * published or received. The constructor subscribes to incoming messages and registers a publish
 * callback. PublishData builds a TriggerExchangeInfo from the local IP, Wi-Fi Direct support and
 * host name, serializes it and publishes it. Incoming messages are decoded and deserialized, then
 * either raised through NFCExchangeInfoReady or answered with a reply publish, depending on a
 * host-name comparison. _lPublishID links publishing, the transmit callback and cancellation, and
 * Dispose ends the subscription.
 */
using Evritra.ConnectSDK.EventArgs;
using Evritra.SDKCommon;
using NfcLibWinRT;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.Proximity;
using static NfcLibWinRT.NFC;

namespace Evritra.ConnectSDK.Trigger
{
    internal class NFCTrigger:IDisposable
    {   
        /// <summary>
        /// Create a new NFCTrigger for computer
        /// </summary>     
        public NFCTrigger()
        {
            // Never throws: any failure is logged inside __Initialize and leaves IsSupportNFC
            // false, so callers must check it rather than catch.
            __Initialize();
        }

        #region Dispose
        /// <summary>
        /// Dispose the NFCTrigger object
        /// </summary>
        public void Dispose()
        {
            __Destroy();
        }

        #endregion

        #region Public Function

        #region Publish
        /// <summary>
        /// Runs on a worker thread. The returned action completes after the work has been logged,
        /// even when it fails, because exceptions are caught inside and never reach the caller.
        /// isback marks the message as a reply so the receiver does not answer it again.
        /// </summary>
        public IAsyncAction PublishData(bool isback = false)
        {

            return Task.Run(() =>
            {
                if (IsSupportNFC)
                {
                    try
                    {
                        // Cancels any pending publish first, so a new publish does not run
                        // alongside an earlier one.
                        CancelPubilsh();
                        TriggerExchangeInfo oExchangeInfo = new TriggerExchangeInfo();
                        oExchangeInfo.IP = NetworkInterfaceHelper.CurrentIPAddress();
                        // Aborts only when both paths are unavailable: there is no IP address and
                        // Wi-Fi Direct browsing is not supported. Either path alone is enough to
                        // continue.
                        if (String.IsNullOrEmpty(oExchangeInfo.IP)
                            && ((PeerFinder.SupportedDiscoveryTypes & PeerDiscoveryTypes.Browse) != PeerDiscoveryTypes.Browse))
                        {
                            Logger.Log("IP and WIFI Direct Disabled", LOGSEVERITY.ERROR);
                            return;
                        }
                        if ((PeerFinder.SupportedDiscoveryTypes & PeerDiscoveryTypes.Browse) == PeerDiscoveryTypes.Browse)
                        {
                            // Both peer types are advertised only when browsing is supported; with
                            // an IP only, SupportedPeerTypes keeps whatever value a new
                            // TriggerExchangeInfo has.
                            oExchangeInfo.SupportedPeerTypes = SelnotraPeerType.IPSubnet | SelnotraPeerType.WiFiDirect;
                        }
                        oExchangeInfo.IsBack = isback;
                        oExchangeInfo.HostName = PlatformInfo == null ? String.Empty : PlatformInfo.HostName;
                        String strMessage = DeserializerHelper.Serialize<TriggerExchangeInfo>(oExchangeInfo);

                        Logger.Log("my connection info is :" + strMessage);

                        // UTF-16 encoding must match the Encoding.Unicode decoding in
                        // __DataReceivedCallback, or the peer's deserialization fails.
                        byte[] aMessage = Encoding.Unicode.GetBytes(strMessage);

                        // The library writes the new publish id into _lPublishID, which
                        // CancelPubilsh and the transmit callback later use. A non-zero error code
                        // gets no log and no event.
                        int iError = _oNFCDevice.PublishData(AppID.QuickControl, PublishTo.NfcDevice, aMessage, (uint)aMessage.Length, out _lPublishID, 60);
                        if (iError == 0)
                        {
                            Logger.Log("Publish data successful");
                            // Passes null as the event data; subscribers only learn that a publish
                            // succeeded.
                            OnNFCExchangeInfoPublished(this, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Search Device exception: " + ex.Message, LOGSEVERITY.ERROR);
                    }
                }
                else
                {
                    Logger.Log("DO NOT support NFC", LOGSEVERITY.ERROR);
                }
            }).AsAsyncAction();
        }
        #endregion

        #region EnterSuccessfulEvent

        /// <summary>
        /// Backing token table for a Windows Runtime–style event. It is created lazily by
        /// GetOrCreateEventRegistrationTokenTable on the first add, remove or raise.
        /// </summary>
        EventRegistrationTokenTable<EventHandler<NFCExchangeInfoReadyEventArgs>> _NFCExchangeInfoReadyEventHandler;
        public event EventHandler<NFCExchangeInfoReadyEventArgs> NFCExchangeInfoReady
        {
            add
            {
                EventRegistrationTokenTable<EventHandler<NFCExchangeInfoReadyEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _NFCExchangeInfoReadyEventHandler).AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<EventHandler<NFCExchangeInfoReadyEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _NFCExchangeInfoReadyEventHandler).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// The method that trigger the event
        /// </summary>
        protected void OnNFCExchangeInfoReady(object sender, NFCExchangeInfoReadyEventArgs args)
        {
            // InvocationList is null when no handler is registered, hence the check before
            // invoking.
            var handler = EventRegistrationTokenTable<EventHandler<NFCExchangeInfoReadyEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _NFCExchangeInfoReadyEventHandler).InvocationList;
            if (handler != null)
            {
                handler(sender, args);
            }
        }
        #endregion

        #region ExitSuccessfuEvent
        EventRegistrationTokenTable<EventHandler<Object>> _NFCExchangeInfoPublishedEventHandler;
        public event EventHandler<Object> NFCExchangeInfoPublished
        {
            add
            {
                EventRegistrationTokenTable<EventHandler<Object>>.GetOrCreateEventRegistrationTokenTable(ref _NFCExchangeInfoPublishedEventHandler).AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<EventHandler<Object>>.GetOrCreateEventRegistrationTokenTable(ref _NFCExchangeInfoPublishedEventHandler).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// The method that trigger the event
        /// </summary>
        protected void OnNFCExchangeInfoPublished(object sender, Object args)
        {
            // Same pattern as OnNFCExchangeInfoReady: with no subscribers the list is null and
            // nothing is raised.
            var handler = EventRegistrationTokenTable<EventHandler<Object>>.GetOrCreateEventRegistrationTokenTable(ref _NFCExchangeInfoPublishedEventHandler).InvocationList;
            if (handler != null)
            {
                handler(sender, args);
            }
        }
        #endregion

        #endregion
        #region Private Members
        /// <summary>
        /// Check NFC support
        /// </summary>
        public bool IsSupportNFC { get; private set; }

        /// <summary>
        /// Initialize NFCTrigger object
        /// 1.Create a NFC lib object
        /// 2.Register callback function to subscribe NFC message
        /// </summary>
        private void __Initialize()
        {
            try
            {
                // Any exception here, including one from constructing NFC, leaves _oNFCDevice
                // possibly null, which __Destroy and CancelPubilsh guard against.
                _oNFCDevice = new NFC();
                // Holding the delegates in fields keeps them referenced for the lifetime of this
                // object while the library holds them.
                _oPublishDatacallback = __MessageTransmittedCallback;
                _oDataReceivedCallback = __DataReceivedCallback;

                _oNFCDevice.RegisterPublishDataCallback(_oPublishDatacallback);
                int lError = _oNFCDevice.SubscribeForData(AppID.QuickControl, _oDataReceivedCallback);

                switch (lError)
                {
                    case 0: // ERROR_STATUS.NO_ERROR == 0
                        // Only a zero result marks NFC as supported. Code 1 logs and leaves it
                        // false without an exception.
                        IsSupportNFC = true;
                        Logger.Log("Successfully subscribed");
                        break;
                    case 1: // ERROR_STATUS.DEVICE_NOT_FOUND == 1
                        Logger.Log("NFC device not found in this machine");
                        break;
                    default:
                        Logger.Log("Failed with error code " + lError.ToString());
                        // Caught by the catch below, which logs the error a second time at error
                        // severity and keeps IsSupportNFC false.
                        throw new Exception("Failed with error code " + lError.ToString());
                }
            }
            catch (Exception ex)
            {
                IsSupportNFC = false;
                Logger.Log("Initialize NFC lib error, ex=" + ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Registering the app to unsubscribe NFC message
        /// <see cref="Dispose()"/>
        /// </summary>
        private void __Destroy()
        {
            if (_oNFCDevice != null)
            {
                // Stops incoming QuickControl messages. Pending publishes are not cancelled here;
                // UnpublishData does that.
                _oNFCDevice.UnSubscribeForData(AppID.QuickControl);
            }
        }

        /// <summary>
        /// callback function after NFC data published
        /// <see cref="__Initialize()"/>
        /// </summary>
        async void __MessageTransmittedCallback(long lpublishID, int iCallbackType)
        {
            // Publish CBT_MessageSent
            if (iCallbackType == CALLBACK_PUBLISH_SUCCESS)
            {
                // On success the publish is finished, so the id is reset to -1 and CancelPubilsh
                // has nothing left to cancel.
                _lPublishID = -1;
            }

            Logger.Log("__MessageTransmittedCallback, iCallbackType= " + iCallbackType);
        }

        /// <summary>
        /// callback function after NFC subscribed<see cref="__Initialize()"/>
        /// 1.decode the NFC message
        /// 2.deserializer the NFC message
        /// 3.trigger the event with NFC message, or publish back when the peer has not answered yet
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="dataArray"></param>
        /// <param name="len"></param>
        async void __DataReceivedCallback(AppID appId, Byte[] dataArray, UInt32 len)
        {
            // Moves the work off the library's callback thread.
            await Task.Run(() => 
            {
                Logger.Log("__DataReceivedCallback entry");
                // Messages for other app ids are ignored apart from the entry and exit log lines.
                if (AppID.QuickControl == appId)
                {
                    // Decodes the whole array as UTF-16; a null result from Deserialize is logged
                    // below.
                    String strMessage = Encoding.Unicode.GetString(dataArray, 0, dataArray.Length);
                    TriggerExchangeInfo oNFCExchangeInfo = DeserializerHelper.Deserialize<TriggerExchangeInfo>(strMessage);
                    if (oNFCExchangeInfo != null)
                    {
                        Logger.Log("peer connection info is :" + strMessage);

                        // Ordinal-free String.Compare decides which side reports the exchange.
                        // Example: peer "B", local "A" gives a positive result, so the ready event
                        // fires here. Peer "A", local "B" gives a negative result, and equal names
                        // give 0; both fall to the else branch. A null local platform is compared
                        // as an empty string.
                        if (String.Compare(oNFCExchangeInfo.HostName, ConnectCommonHelper.GetPlatformInformation == null ? String.Empty : ConnectCommonHelper.GetPlatformInformation.HostName) > 0)
                        {
                            OnNFCExchangeInfoReady(this, new NFCExchangeInfoReadyEventArgs(oNFCExchangeInfo));
                        }
                        else
                        {
                            // Replies only to a first message, never to a reply, so one exchange
                            // produces at most one reply from this side.
                            if (!oNFCExchangeInfo.IsBack)
                            {
                                // Sends the local details back with IsBack set, letting the peer
                                // run the same comparison on this host's information.
                                PublishData(true);
                            }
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

        /// <summary>
        /// Can be null; PublishData substitutes an empty host name in that case.
        /// </summary>
        private PlatformInformation PlatformInfo
        {
            get
            {
                return ConnectCommonHelper.GetPlatformInformation;
            }
        }

        #endregion
        #region publish and subscribe
        /// <summary>
        /// Registering the NFC data publish method with callback function.
        /// <see cref="__Initialize()"/>
        /// </summary>
        NFC.PublishDataCallbackHandler _oPublishDatacallback;

        /// <summary>
        /// Registering the NFC data subscribe method with callback function.
        /// <see cref="__Initialize()"/>
        /// </summary>
        NFC.DataReceivedCallbackHandler _oDataReceivedCallback;

        /// <summary>
        /// For NTC-SDK, Publish ID is the key of TX message.
        /// [Publish ID != Message ID]
        /// </summary>
        long _lPublishID = -1;
        #endregion

        #region NFC Library Resources
        /// <summary>
        /// NFC share variable
        /// </summary>
        NFC _oNFCDevice;
        #endregion

        /// <summary>
        /// Public entry point for cancelling the current publish, for example before disposal.
        /// </summary>
        internal void UnpublishData()
        {
            CancelPubilsh();
        }

        private void CancelPubilsh()
        {
            // Runs only while a positive id is held (-1 means nothing pending). It cancels the
            // held id and each lower positive id, and ends with _lPublishID at 0.
            while (_lPublishID > 0 && _oNFCDevice != null)
            {
                _oNFCDevice.CancelPublishData(_lPublishID);
                _lPublishID--;
            }
        }
    }
}
