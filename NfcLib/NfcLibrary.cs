/*
 * Wraps the platform proximity (NFC) device so callers can send and receive single-record NDEF
 * messages carrying one of four fixed MIME types, and reports results as integer codes and
 * callbacks instead of exceptions. The constructor decides once whether the hosting executable
 * passes a signature check or a registry override, and each public method except Encrypt and
 * Decrypt returns the not-signed code while that flag is false. SubscribeForData opens one
 * platform subscription per app; its handler parses the record and hands the payload to that app's
 * callback on a new thread. PublishData builds the record bytes, publishes them to a tag or a peer
 * device, and starts a one-shot timer stored under the message ID. Whichever comes first, the
 * transmitted handler or the timer's expiry, cancels the publication, removes the timer and
 * reports to the single publish callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Windows.Networking.Proximity;
using Windows.Storage.Streams;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Windows.Devices.Enumeration;


namespace NfcLib
{
    /// <summary>
    /// Each instance runs its own signature check, device lookup and WriteableTag subscription in
    /// the constructor, and keeps its own subscriptions, callbacks, tag size and publish timers, so
    /// nothing is shared between instances.
    /// </summary>
    public class NFC
    {
        /// <summary>
        /// Error constants
        /// </summary>
        public const int ERROR_UNKNOWN                              = -1;
        /// <summary>
        /// ERROR_SUCCESS (0) is also the code the two transmitted handlers pass to the publish
        /// callback, where it has the same value as CALLBACK_PUBLISH_SUCCESS.
        /// </summary>
        public const int ERROR_SUCCESS                              = 0;
        public const int ERROR_NFC_DEVICE_NOT_FOUND                 = 1;
        public const int ERROR_ARRAY_LENGTH_MISMATCH                = 2;
        public const int ERROR_INVALID_APP_ID                       = 3;
        public const int ERROR_INPUT_ARRAY_LENGTH_MORETHAN_DEVICE_CAPACITY = 4;
        public const int ERROR_INVALID_PUBLISH_CALLABACK_HANDLER    = 5;
        public const int ERROR_NFC_TAG_NOT_FOUND_TO_QUERY           = 6;
        public const int ERROR_PUBLISH_TO_INVALID                   = 7;
        public const int ERROR_INVALID_DATA_RECEIVED_CALLABACK_HANDLER = 8;
        public const int ERROR_CALLER_NOT_SIGNED_BY_EVRITRA          = 9;

        /// <summary>
        /// Callback Constants
        /// </summary>
        public const int CALLBACK_PUBLISH_SUCCESS                    = 0;
        public const int CALLBACK_PUBLISH_FAIL                       = 1;
        public const int CALLBACK_TAG_CAPACITY_LESS_THAN_PUBLISHDATA = 2;
        public const int CALLBACK_DEVICE_CAPACITY_LESS_THAN_PUBLISHDATA = 3;
        /// <summary>
        /// Raised only by publishTimer_Elapsed, after the publication has already been stopped, so
        /// a client receiving it does not need to cancel anything itself.
        /// </summary>
        public const int CALLBACK_PUBLISH_TIME_OUT                   = 4;

        /// <summary>
        /// using for application type
        /// </summary>
        private string strQuickDisplaytypeField = "application/vnd.evritra.quickdisplay";
        /// <summary>
        /// PublishData writes these MIME strings as ASCII into the record's type field; the
        /// NDEF:MIME. subscription strings further down wrap the same four types, so a record
        /// published for one app matches only that app's subscription on the receiving side.
        /// </summary>
        private string strQuickControltypeField = "application/vnd.evritra.quickcontrol";
        private string strQuickCasttypeField = "application/vnd.evritra.quickcast";
        private string strConnectSDKtypeField = "application/vnd.evritra.connectsdk";

        /// <summary>
        /// The executable is checked against this first name and, only if that fails, against the
        /// second; passing either one sets the flag.
        /// </summary>
        string EvritraSignature_1 = "EVRITRA(JAPAN)LTD.";
        string EvritraSignature_2 = "EVRITRA";
        /// <summary>
        /// Gate for every public NFC call; written only in the constructor, so it cannot change
        /// during the object's life.
        /// </summary>
        private bool m_bIsSignedByEvritra;   // evritra signature flag

        /// <summary>
        /// Using for publish to tag / pc native id
        /// </summary>
        private long m_msgId;

        /// <summary>
        /// NDEF awareness
        /// 1 | 1 | 0 | 1 | 0 | 0 | 1 | 0         210
        /// MB|ME|CF|SR|IL|   TNF   |             2 //shortrecord
        /// 
        /// 1 | 1 | 0 | 0 | 0 | 0 | 1 | 0         194
        /// MB|ME|CF|SR|IL|   TNF   |             2 //longrecord
        /// </summary>
        private int nShortRecord = 3, nLongRecord = 6;

        /// <summary>
        /// Watches for proximity devices being added, removed or updated; only the Added event
        /// changes state, by re-reading the default device into _proximitydev.
        /// </summary>
        private DeviceWatcher deviceWatcher;

        /// <summary>
        /// Proximity device
        /// </summary>
        private ProximityDevice _proximitydev;

        // Callback dictionaries
        private Dictionary<long, NFC.PublishDataCallbackHandler> dictCallbackHandlers = new Dictionary<long, NFC.PublishDataCallbackHandler>();
        /// <summary>
        /// One publish-status callback shared by every publication; the publishID argument tells
        /// calls apart, and registering again replaces the earlier handler.
        /// </summary>
        private NFC.PublishDataCallbackHandler m_publishDataCallbackHandler;
        private NFC.QueryTagInfoCallbackHandler m_queryTagInfoCallbackHandler;

        // call back handler to handle the received data
        private NFC.DataReceivedCallbackHandler m_quickdisplayDataReceivedCallBackHandler;
        /// <summary>
        /// One receive callback per app; null means the app is not subscribed, and
        /// DataReceivedThread checks it again before calling, because UnSubscribeForData may clear
        /// it after a receive handler has already started a thread.
        /// </summary>
        private NFC.DataReceivedCallbackHandler m_quickcontrolDataReceivedCallBackHandler;
        private NFC.DataReceivedCallbackHandler m_quickcastDataReceivedCallBackHandler;
        private NFC.DataReceivedCallbackHandler m_connectsdkDataReceivedCallBackHandler;

        // Subscribe Id for each reader
        long m_quickdisplaySubscribeID=-1;
        /// <summary>
        /// Platform subscription IDs, -1 while not subscribed; UnSubscribeForData passes the stored
        /// value to StopSubscribingForMessage and then resets it to -1.
        /// </summary>
        long m_quickcontrolSubscribeID=-1;
        long m_quickcastSubscribeID=-1;
        long m_connectsdkSubscribeID=-1;

        //Format taken should be <NDEF:MIME>.<type>
        private string strSubscribeTapAndDisplaytypeField = "NDEF:MIME.application/vnd.evritra.quickdisplay";
        /// <summary>
        /// The "NDEF:MIME." prefix plus a MIME type asks the platform for NDEF messages whose
        /// record carries exactly that type.
        /// </summary>
        private string strSubscribeTapAndControltypeField = "NDEF:MIME.application/vnd.evritra.quickcontrol";
        private string strSubscribeTapAndSharetypeField = "NDEF:MIME.application/vnd.evritra.quickcast";
        private string strSubscribeConnectSDKtypeField = "NDEF:MIME.application/vnd.evritra.connectsdk";

        /// <summary>
        /// Enum values identifying our application for management.
        /// </summary>
        public enum AppID
        {
            /// <summary>
            /// Each switch over AppID handles these four values; any other integer cast to AppID
            /// ends in ERROR_INVALID_APP_ID.
            /// </summary>
            QuickDisplay,
            QuickControl,
            QuickCast,
            ConnectSDK
        }

        /// <summary>
        /// Enum values identifying the data destination for publishing.
        /// </summary>
        public enum PublishTo
        {
            /// <summary>
            /// StaticTag publishes with the "NDEF:WriteTag" protocol and NfcDevice with "NDEF"; any
            /// other value gives ERROR_PUBLISH_TO_INVALID after the record has been built.
            /// </summary>
            StaticTag,
            NfcDevice
        }

        /// <summary>
        /// Status of a publish call to Tag, or a third party device
        /// </summary>
        public delegate void PublishDataCallbackHandler(long publishID, int CallbackCode);

        /// <summary>
        /// Receive data from Tag, or third party device for each application
        /// </summary>
        public delegate void DataReceivedCallbackHandler(AppID appId, byte[] dataArray, uint len);

        /// <summary>
        /// Handler type stored by RegisterTagInfoCallback; receives the tag info struct defined
        /// below.
        /// </summary>
        private delegate void QueryTagInfoCallbackHandler(NfcTagInfo nfcTagInfo);
        private void SubscribeCallbackHandler()
        {
        }

        /// <summary>
        /// Pass info about the attached NFC tag
        /// </summary>
        public struct NfcTagInfo
        {

            /// <summary>
            /// Filled by QueryNfcTagInfo from m_TagSize, and left at 0 whenever no size is known or
            /// a check fails.
            /// </summary>
            public int MaxWriteableSize;
        }

        /// <summary>
        /// Last writable-tag size from the WriteableTag subscription; -1 means no tag, both at
        /// start and after DeviceDeparted resets it.
        /// </summary>
        private int m_TagSize = -1;

        /// <summary>
        /// One-shot timers of pending publications keyed by message ID; PublishData adds them and
        /// StopTimer removes them, so an entry exists only while a publication is neither
        /// delivered, timed out nor cancelled.
        /// </summary>
        private Dictionary<long, PublishTimer> dictTimers = new Dictionary<long, PublishTimer>();

        /// <summary>
        /// Prepares a NFC object, if an NFC device exists on the machine.
        /// </summary>
        public NFC()
        {
            // The whole constructor sits in one try with an empty catch, so a failure at any step
            // skips every later step; for example if device lookup throws, _proximitydev stays
            // null and the public methods return ERROR_NFC_DEVICE_NOT_FOUND.
            try
            {
                // verify digital signature, process not specified, works for all process end users are running
                VerifySignature vs = new VerifySignature();
                Process p = Process.GetCurrentProcess();
                // The check uses the main module of the hosting process, so it judges the
                // application that loaded this library, not the library itself.
                string path = p.MainModule.FileName;
                m_bIsSignedByEvritra = vs.IsDigitallySigned(path, EvritraSignature_1);

                Trace.WriteLine("NAL: NfcLib EvritraSignature_1" + path + " signed = " + m_bIsSignedByEvritra.ToString());

                if (!m_bIsSignedByEvritra)
                {
                    // Reached only when the first name fails; the second result overwrites the
                    // flag.
                    m_bIsSignedByEvritra = vs.IsDigitallySigned(path, EvritraSignature_2);
                    Trace.WriteLine("NAL: NfcLib EvritraSignature_2" + path + " signed = " + m_bIsSignedByEvritra.ToString());
                }

                //for internal debugging only, this can be toggled from registry
                if (!m_bIsSignedByEvritra)
                {
                    // Opens the key named by NalRegkeyPath32 under HKEY_LOCAL_MACHINE; a missing
                    // key or value leaves the flag false and construction goes on.
                    Microsoft.Win32.RegistryKey tmpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(NalRegkeyPath32);
                    if (tmpKey != null)
                    {
                        object value = tmpKey.GetValue(NalKeyNameNoSignatureCheck);
                        if (value != null)
                        {
                            // The value must be stored as a 32-bit integer, since the unboxing
                            // cast throws for any other type and the outer catch then also skips
                            // the device setup below; only the value 1 sets the flag.
                            int iValue = (int)value;
                            m_bIsSignedByEvritra = (iValue == 1) ? true : false;
                        }
                    }
                }
                // create device watcher
                deviceWatcher = DeviceInformation.CreateWatcher(Windows.Networking.Proximity.ProximityDevice.GetDeviceSelector());
                // Handlers are attached before Start so the first Added events raised after Start
                // are not missed.
                deviceWatcher.Added += deviceWatcher_Added;
                deviceWatcher.Removed += deviceWatcher_Removed;
                deviceWatcher.Updated += deviceWatcher_Updated;
                deviceWatcher.Start();

                string deviceSelector = Windows.Networking.Proximity.ProximityDevice.GetDeviceSelector();
                Trace.WriteLine("NAL: NfcLib  Devselector " + deviceSelector);

                // GetDefault returns null when no proximity device exists; the event hookups and
                // the WriteableTag subscription below happen only for the device found here.
                _proximitydev = ProximityDevice.GetDefault();
                // check for device arrival
                if (_proximitydev != null)
                {
                    Trace.WriteLine("NAL: NfcLib _proximitydev_DeviceDeparted dev id = " + _proximitydev.DeviceId.ToString());
                    _proximitydev.DeviceArrived += new DeviceArrivedEventHandler(_proximitydev_DeviceArrived);
                    _proximitydev.DeviceDeparted += new DeviceDepartedEventHandler(_proximitydev_DeviceDeparted);
                    // The "WriteableTag" subscription delivers the writable size of a tag that
                    // comes in range; WriteableTagReceivedHandler stores it in m_TagSize for
                    // QueryNfcTagInfo.
                    _proximitydev.SubscribeForMessage("WriteableTag", WriteableTagReceivedHandler);
                }
            }
            catch (Exception)
            {
            }
        }

        private void deviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            Trace.WriteLine("NAL: NfcLib  deviceWatcher_Updated  " + args.Id);
        }

        private void deviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            Trace.WriteLine("NAL: NfcLib  deviceWatcher_Removed  " + args.Id);
        }

        private void deviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            // Refreshes the reference so a device that appears after construction is used by later
            // calls; the arrival and departure events and the WriteableTag subscription are
            // attached only in the constructor, not here.
            _proximitydev = ProximityDevice.GetDefault();
            Trace.WriteLine("NAL: NfcLib  deviceWatcher_Added  " + args.Id);
        }
        private void WriteableTagReceivedHandler(ProximityDevice proxDev, ProximityMessage proxMsg)
        {
            IBuffer buffer = proxMsg.Data;
            DataReader dataReader = DataReader.FromBuffer(buffer);
            // The size arrives as a 32-bit little-endian integer, so the first four bytes 00 02 00
            // 00 read as 512.
            dataReader.ByteOrder = ByteOrder.LittleEndian;

            uint len = buffer.Length;
            int size = dataReader.ReadInt32();
            m_TagSize = size;
            Trace.WriteLine("NAL: NfcLib WriteableTagReceivedHandler SIZE = " + size.ToString());
        }

        private void _proximitydev_DeviceDeparted(ProximityDevice sender)
        {
            // Clearing the size on departure makes QueryNfcTagInfo report
            // ERROR_NFC_TAG_NOT_FOUND_TO_QUERY until another writable tag is seen.
            m_TagSize = -1;
            Trace.WriteLine("NAL: NfcLib _proximitydev_DeviceDeparted dev id = " + sender.DeviceId.ToString());
        }

        private void _proximitydev_DeviceArrived(ProximityDevice sender)
        {
            Trace.WriteLine("NAL: NfcLib _proximitydev_DeviceArrived dev id = " + sender.DeviceId.ToString());
        }

        /// <summary>
        ///  Register your callback function with us, to be called when we have status for you regarding 
        ///  a previous publish call. The callback might be called multiple times for one publish call, eg. in case of a timeout.
        /// </summary>
        public int RegisterPublishDataCallback(PublishDataCallbackHandler publishDataCallbackHandler)
        {
            // Checks run in order: signature flag first, then the null handler; nothing is stored
            // unless both pass.
            int iRetValue = 0;

            if (!m_bIsSignedByEvritra) // only signed by Evritra process caller allowed
            {
                iRetValue = ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }
            else if (publishDataCallbackHandler == null)
            {
                iRetValue = ERROR_INVALID_PUBLISH_CALLABACK_HANDLER;
            }
            else
            {
                // Replaces any earlier handler; one handler serves every publication and every
                // later status, including timeouts.
                m_publishDataCallbackHandler = publishDataCallbackHandler;
                iRetValue = ERROR_SUCCESS;
            }
            return iRetValue;
        }

        /// <summary>
        /// Subscribe for data from a tag from your app
        /// </summary>
        public int SubscribeForData(AppID appId, DataReceivedCallbackHandler dataRcvdCallbackHandler)
        {
            // The catch turns any exception into ERROR_UNKNOWN; fields assigned before the throw
            // keep their new values.
            try
            {
                if (!m_bIsSignedByEvritra) // only signed by Evritra process caller allowed
                {
                    return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
                }
                Trace.WriteLine("NAL: NfcLib SubscribeForData entry");

                if (dataRcvdCallbackHandler == null)
                {
                    Trace.WriteLine("NAL: NfcLib SubscribeForData exit ERROR_INVALID_DATA_RECEIVED_CALLABACK_HANDLER");
                    return ERROR_INVALID_DATA_RECEIVED_CALLABACK_HANDLER;  // callback is null
                }

                if (_proximitydev == null)  // no nfc device
                {
                    Trace.WriteLine("NAL: NfcLib SubscribeForData exit ERROR_NFC_DEVICE_NOT_FOUND");
                    return ERROR_NFC_DEVICE_NOT_FOUND;
                }

                switch (appId)
                {
                    case AppID.QuickDisplay:
                        Trace.WriteLine("NAL: NfcLib SubscribeForData quickdisplay");
                        // Took care, if the client has not unsubsribed and subscribed again with new callback, in that case need to unsubscribe client the 
                        // existing subscription
                        if (m_quickdisplayDataReceivedCallBackHandler != null)
                            UnSubscribeForData(AppID.QuickDisplay);

                        // The handler is stored before subscribing so a message arriving right
                        // after SubscribeForMessage already finds it.
                        m_quickdisplayDataReceivedCallBackHandler = dataRcvdCallbackHandler;
                        // The returned ID is kept so UnSubscribeForData can stop exactly this
                        // subscription.
                        m_quickdisplaySubscribeID = _proximitydev.SubscribeForMessage(strSubscribeTapAndDisplaytypeField, TapAndDisplayMsgReceivedHandler);
                        break;
                    case AppID.QuickControl:
                        Trace.WriteLine("NAL: NfcLib SubscribeForData quickcontrol");
                        // Same rule as for QuickDisplay: an existing subscription is stopped
                        // first, so each app has at most one active platform subscription and one
                        // callback.
                        if (m_quickcontrolDataReceivedCallBackHandler != null)
                            UnSubscribeForData(AppID.QuickControl);

                        m_quickcontrolDataReceivedCallBackHandler = dataRcvdCallbackHandler;
                        m_quickcontrolSubscribeID = _proximitydev.SubscribeForMessage(strSubscribeTapAndControltypeField, TapAndControlMsgReceivedHandler);
                        break;
                    case AppID.QuickCast:
                        Trace.WriteLine("NAL: NfcLib SubscribeForData TapToShare");
                        if (m_quickcastDataReceivedCallBackHandler != null)
                            UnSubscribeForData(AppID.QuickCast);

                        m_quickcastDataReceivedCallBackHandler = dataRcvdCallbackHandler;
                        m_quickcastSubscribeID = _proximitydev.SubscribeForMessage(strSubscribeTapAndSharetypeField, TapAndShareMsgReceivedHandler);
                        break;
                    case AppID.ConnectSDK:
                        Trace.WriteLine("NAL: NfcLib SubscribeForData ConnectSDK");
                        if (m_connectsdkDataReceivedCallBackHandler != null)
                            UnSubscribeForData(AppID.ConnectSDK);

                        m_connectsdkDataReceivedCallBackHandler = dataRcvdCallbackHandler;
                        m_connectsdkSubscribeID = _proximitydev.SubscribeForMessage(strSubscribeConnectSDKtypeField, ConnectSdkMsgReceivedHandler);
                        break;
                    // Reached only for integer values outside the enum, after the signature,
                    // null-callback and device checks have passed.
                    default:
                        Trace.WriteLine("NAL: NfcLib SubscribeForData exit ERROR_INVALID_APP_ID");
                        return ERROR_INVALID_APP_ID;
                }
                Trace.WriteLine("NAL: NfcLib SubscribeForData exit");
            }
            catch (Exception e)
            {
                Trace.WriteLine("NAL: NfcLib SubscribeForData warning " + e.Message);
                return ERROR_UNKNOWN;
            }
            return ERROR_SUCCESS;
        }

        /// <summary>
        /// UnSubscribe for data from an app
        /// </summary>
        public int UnSubscribeForData(AppID appId)
        {
            // Unlike SubscribeForData, no callback is needed here; only the signature flag and the
            // device are checked.
            try
            {
                if (!m_bIsSignedByEvritra) // only signed by Evritra process caller allowed
                {
                    return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
                }
                Trace.WriteLine("NAL: NfcLib UnSubscribeForData entry");

                // no nfc device
                if (_proximitydev == null)
                {
                    Trace.WriteLine("NAL: NfcLib UnSubscribeForData exit ERROR_NFC_DEVICE_NOT_FOUND");
                    return ERROR_NFC_DEVICE_NOT_FOUND;
                }

                // The stored ID, -1 when the app was never subscribed, is passed to
                // StopSubscribingForMessage as it is; if that call throws, the catch returns
                // ERROR_UNKNOWN with the handler already cleared.
                switch (appId)
                {
                    case AppID.QuickDisplay:
                        Trace.WriteLine("NAL: NfcLib UnSubscribeForData quickdisplay");
                        // The handler is cleared first, so a DataReceivedThread that checks it
                        // after this point skips the call.
                        m_quickdisplayDataReceivedCallBackHandler = null;
                        _proximitydev.StopSubscribingForMessage(m_quickdisplaySubscribeID);
                        m_quickdisplaySubscribeID = -1;
                        break;
                    case AppID.QuickControl:
                        Trace.WriteLine("NAL: NfcLib UnSubscribeForData TapToControl");
                        m_quickcontrolDataReceivedCallBackHandler = null;
                        _proximitydev.StopSubscribingForMessage(m_quickcontrolSubscribeID);
                        m_quickcontrolSubscribeID = -1;
                        break;
                    case AppID.QuickCast:
                        Trace.WriteLine("NAL: NfcLib UnSubscribeForData quickcast");
                        m_quickcastDataReceivedCallBackHandler = null;
                        _proximitydev.StopSubscribingForMessage(m_quickcastSubscribeID);
                        m_quickcastSubscribeID = -1;
                        break;
                    case AppID.ConnectSDK:
                        Trace.WriteLine("NAL: NfcLib UnSubscribeForData ConnectSDK");
                        m_connectsdkDataReceivedCallBackHandler = null;
                        _proximitydev.StopSubscribingForMessage(m_connectsdkSubscribeID);
                        m_connectsdkSubscribeID = -1;
                        break;
                    default:
                        Trace.WriteLine("NAL: NfcLib UnSubscribeForData exit ERROR_INVALID_APP_ID");
                        return ERROR_INVALID_APP_ID;
                }
                Trace.WriteLine("NAL: NfcLib UnSubscribeForData exit");
            }
            catch (Exception e)
            {
                Trace.WriteLine("NAL: NfcLib UnsubscribeForData warning " + e.Message);
                return ERROR_UNKNOWN;
            }
            return ERROR_SUCCESS;
        }

        /// <summary>
        /// Parses one NDEF record from the message: byte 0 flags, byte 1 type length, then a
        /// one-byte (SR) or four-byte payload length, the type and the payload; only the payload
        /// reaches the client. The layout read has no ID-length byte, matching the records
        /// PublishData builds with IL = 0.
        /// </summary>
        private void TapAndDisplayMsgReceivedHandler(ProximityDevice proxDev, ProximityMessage proxMsg)
        {
            try
            {
                IBuffer buffer = proxMsg.Data;
                DataReader dataReader = DataReader.FromBuffer(buffer);
                byte[] bufArr = new byte[buffer.Length];
                dataReader.ReadBytes(bufArr);

                BitArray recordBits = new BitArray(bufArr);
                // BitArray numbers bits from the least significant bit of byte 0, so index 4 is
                // mask 0x10, the SR flag; flag byte 210 (11010010) has it set and 194 (11000010)
                // has it clear.
                bool SR = recordBits.Get(4);

                int typelen = Convert.ToInt32(bufArr[1]);
                int paylen = -1;
                int offset = -1;
                if (SR)
                {
                    // Short record: the payload length is the single byte 2 and the type starts at
                    // offset 3.
                    paylen = Convert.ToInt32(bufArr[2]);
                    offset = 3;
                }
                else
                {
                    // Long record: bytes 2..5 hold the length most significant first and are put
                    // in reverse order before BitConverter, so on a little-endian host 00 00 01 2C
                    // reads as 300; the type then starts at offset 6.
                    byte[] payloadLengthBytes = new byte[4];
                    payloadLengthBytes[0] = bufArr[5];
                    payloadLengthBytes[1] = bufArr[4];
                    payloadLengthBytes[2] = bufArr[3];
                    payloadLengthBytes[3] = bufArr[2];
                    paylen = BitConverter.ToInt32(payloadLengthBytes, 0);
                    offset = 6;
                }

                // len is the type length from byte 1; the type sits right after the header, and
                // the payload begins at offset + len.
                int len = Convert.ToInt32(bufArr[1]);
                byte[] inputArr = new byte[len];
                System.Buffer.BlockCopy(bufArr, offset, inputArr, 0, len);
                String strData = Encoding.UTF8.GetString(inputArr, 0, len);

                // For a buffer starting 210, 36, 100, followed by 36 type bytes and 100 payload
                // bytes, the payload is copied from index 39 for 100 bytes; a buffer shorter than
                // the lengths claim makes BlockCopy throw, the catch logs it, and no callback
                // happens.
                byte[] data = new byte[paylen];
                System.Buffer.BlockCopy(bufArr, offset + len, data, 0, paylen);
                string strdata = Encoding.UTF8.GetString(data, 0, paylen);

                Trace.WriteLine("NAL : NfcLib Application type is quickdisplay");
                Trace.WriteLine("NAL : NfcLib data in string format = " + strdata);
                // data received, call sample app call back with the dataArray
                if (m_quickdisplayDataReceivedCallBackHandler != null)
                {
                    Trace.WriteLine("NAL : NfcLib notify client");
                    // The callback runs on a new thread, so the platform's message handler returns
                    // without waiting for client code; NfcData carries the app ID, the payload and
                    // its length.
                    NfcData obj = new NfcData(AppID.QuickDisplay, data, (uint)paylen);
                    Thread th = new Thread(new ParameterizedThreadStart(DataReceivedThread));
                    th.Start(obj);
                }
                else
                    Trace.WriteLine("NAL : NfcLib Client not registered");

            }
            catch (Exception E)
            {
                Trace.WriteLine("NAL: NfcLib Tap to Display data received warning " + E.Message);
            }
        }

        /// <summary>
        /// Thread entry for all four receive handlers: picks the callback by the app ID in NfcData
        /// and rechecks it for null, since UnSubscribeForData may have cleared it meanwhile; an
        /// exception thrown by client code is logged here instead of ending the process, as an
        /// unhandled exception on a thread would.
        /// </summary>
        private void DataReceivedThread(object obj)
        {
            try
            {
                NfcData data = (NfcData)obj;
                switch (data.m_appId)
                {
                    case AppID.QuickDisplay:
                        if (m_quickdisplayDataReceivedCallBackHandler != null)
                            m_quickdisplayDataReceivedCallBackHandler(data.m_appId, data.m_dataArray, data.m_len);
                        break;
                    case AppID.QuickControl:
                        if (m_quickcontrolDataReceivedCallBackHandler != null)
                            m_quickcontrolDataReceivedCallBackHandler(data.m_appId, data.m_dataArray, data.m_len);
                        break;
                    case AppID.QuickCast:
                        if (m_quickcastDataReceivedCallBackHandler != null)
                            m_quickcastDataReceivedCallBackHandler(data.m_appId, data.m_dataArray, data.m_len);
                        break;
                    case AppID.ConnectSDK:
                        if (m_connectsdkDataReceivedCallBackHandler != null)
                            m_connectsdkDataReceivedCallBackHandler(data.m_appId, data.m_dataArray, data.m_len);
                        break;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("NAL: NfcLib DataReceivedThread warning " + e.Message);
            }
        }

        /// <summary>
        /// Same record parsing as TapAndDisplayMsgReceivedHandler; only the callback checked and
        /// the app ID given to NfcData differ.
        /// </summary>
        private void TapAndControlMsgReceivedHandler(ProximityDevice proxDev, ProximityMessage proxMsg)
        {
            try
            {
                IBuffer buffer = proxMsg.Data;
                DataReader dataReader = DataReader.FromBuffer(buffer);
                byte[] bufArr = new byte[buffer.Length];
                dataReader.ReadBytes(bufArr);

                BitArray recordBits = new BitArray(bufArr);
                bool SR = recordBits.Get(4);

                int typelen = Convert.ToInt32(bufArr[1]);
                int paylen = -1;
                int offset = -1;
                if (SR)
                {
                    paylen = Convert.ToInt32(bufArr[2]);
                    offset = 3;
                }
                else
                {
                    byte[] payloadLengthBytes = new byte[4];
                    payloadLengthBytes[0] = bufArr[5];
                    payloadLengthBytes[1] = bufArr[4];
                    payloadLengthBytes[2] = bufArr[3];
                    payloadLengthBytes[3] = bufArr[2];
                    paylen = BitConverter.ToInt32(payloadLengthBytes, 0);
                    offset = 6;
                }

                int len = Convert.ToInt32(bufArr[1]);
                byte[] inputArr = new byte[len];
                System.Buffer.BlockCopy(bufArr, offset, inputArr, 0, len);
                String strData = Encoding.UTF8.GetString(inputArr, 0, len);

                byte[] data = new byte[paylen];
                System.Buffer.BlockCopy(bufArr, offset + len, data, 0, paylen);
                string strdata = Encoding.UTF8.GetString(data, 0, paylen);

                Trace.WriteLine("NAL : NfcLib Application type is quickcontrol");
                Trace.WriteLine("NAL : NfcLib data in string format = " + strdata);
                // Call back the app
                if (m_quickcontrolDataReceivedCallBackHandler != null)
                {
                    Trace.WriteLine("NAL : NfcLib notify client");
                    // The app ID chosen here decides which callback DataReceivedThread invokes.
                    NfcData obj = new NfcData(AppID.QuickControl, data, (uint)paylen);
                    Thread th = new Thread(new ParameterizedThreadStart(DataReceivedThread));
                    th.Start(obj);
                }
                else
                    Trace.WriteLine("NAL : NfcLib Client not registered");
            }
            catch (Exception E)
            {
                Trace.WriteLine("NAL: NfcLib Tap to Control data received warning " + E.Message);
            }
        }

        /// <summary>
        /// Same record parsing as TapAndDisplayMsgReceivedHandler, serving the ConnectSDK
        /// subscription and its callback.
        /// </summary>
        private void ConnectSdkMsgReceivedHandler(ProximityDevice proxDev, ProximityMessage proxMsg)
        {
            try
            {
                IBuffer buffer = proxMsg.Data;
                DataReader dataReader = DataReader.FromBuffer(buffer);
                byte[] bufArr = new byte[buffer.Length];
                dataReader.ReadBytes(bufArr);

                BitArray recordBits = new BitArray(bufArr);
                bool SR = recordBits.Get(4);

                int typelen = Convert.ToInt32(bufArr[1]);
                int paylen = -1;
                int offset = -1;
                if (SR)
                {
                    paylen = Convert.ToInt32(bufArr[2]);
                    offset = 3;
                }
                else
                {
                    byte[] payloadLengthBytes = new byte[4];
                    payloadLengthBytes[0] = bufArr[5];
                    payloadLengthBytes[1] = bufArr[4];
                    payloadLengthBytes[2] = bufArr[3];
                    payloadLengthBytes[3] = bufArr[2];
                    paylen = BitConverter.ToInt32(payloadLengthBytes, 0);
                    offset = 6;
                }

                int len = Convert.ToInt32(bufArr[1]);
                byte[] inputArr = new byte[len];
                System.Buffer.BlockCopy(bufArr, offset, inputArr, 0, len);
                String strData = Encoding.UTF8.GetString(inputArr, 0, len);

                byte[] data = new byte[paylen];
                System.Buffer.BlockCopy(bufArr, offset + len, data, 0, paylen);
                string strdata = Encoding.UTF8.GetString(data, 0, paylen);

                Trace.WriteLine("NAL : NfcLib Application type is quickcast");
                Trace.WriteLine("NAL : NfcLib data in string format = " + strdata);
                // Call back the app
                if (m_connectsdkDataReceivedCallBackHandler != null)
                {
                    Trace.WriteLine("NAL : NfcLib notify client");
                    // ConnectSDK here routes the payload to
                    // m_connectsdkDataReceivedCallBackHandler in DataReceivedThread.
                    NfcData obj = new NfcData(AppID.ConnectSDK, data, (uint)paylen);
                    Thread th = new Thread(new ParameterizedThreadStart(DataReceivedThread));
                    th.Start(obj);
                }
                else
                    Trace.WriteLine("NAL : NfcLib Client not registered");
            }
            catch (Exception E)
            {
                Trace.WriteLine("NAL: NfcLib Tap to Share data received warning " + E.Message);
            }
        }

        /// <summary>
        /// Same record parsing as TapAndDisplayMsgReceivedHandler, serving the QuickCast
        /// subscription and its callback.
        /// </summary>
        private void TapAndShareMsgReceivedHandler(ProximityDevice proxDev, ProximityMessage proxMsg)
        {
            try
            {
                IBuffer buffer = proxMsg.Data;
                DataReader dataReader = DataReader.FromBuffer(buffer);
                byte[] bufArr = new byte[buffer.Length];
                dataReader.ReadBytes(bufArr);

                BitArray recordBits = new BitArray(bufArr);
                bool SR = recordBits.Get(4);

                int typelen = Convert.ToInt32(bufArr[1]);
                int paylen = -1;
                int offset = -1;
                if (SR)
                {
                    paylen = Convert.ToInt32(bufArr[2]);
                    offset = 3;
                }
                else
                {
                    byte[] payloadLengthBytes = new byte[4];
                    payloadLengthBytes[0] = bufArr[5];
                    payloadLengthBytes[1] = bufArr[4];
                    payloadLengthBytes[2] = bufArr[3];
                    payloadLengthBytes[3] = bufArr[2];
                    paylen = BitConverter.ToInt32(payloadLengthBytes, 0);
                    offset = 6;
                }

                int len = Convert.ToInt32(bufArr[1]);
                byte[] inputArr = new byte[len];
                System.Buffer.BlockCopy(bufArr, offset, inputArr, 0, len);
                String strData = Encoding.UTF8.GetString(inputArr, 0, len);

                byte[] data = new byte[paylen];
                System.Buffer.BlockCopy(bufArr, offset + len, data, 0, paylen);
                string strdata = Encoding.UTF8.GetString(data, 0, paylen);

                Trace.WriteLine("NAL : NfcLib Application type is quickcast");
                Trace.WriteLine("NAL : NfcLib data in string format = " + strdata);
                // Call back the app
                if (m_quickcastDataReceivedCallBackHandler != null)
                {
                    Trace.WriteLine("NAL : NfcLib notify client");
                    // QuickCast here routes the payload to m_quickcastDataReceivedCallBackHandler
                    // in DataReceivedThread.
                    NfcData obj = new NfcData(AppID.QuickCast, data, (uint)paylen);
                    Thread th = new Thread(new ParameterizedThreadStart(DataReceivedThread));
                    th.Start(obj);
                }
                else
                    Trace.WriteLine("NAL : NfcLib Client not registered");
            }
            catch (Exception E)
            {
                Trace.WriteLine("NAL: NfcLib Tap to Share data received warning " + E.Message);
            }
        }

        /// <summary>
        /// This API is called by us, to give the tag information which we host, in condition that, there was a failed publish attempt.
        /// </summary>
        private int RegisterTagInfoCallback(QueryTagInfoCallbackHandler qeuryTagInfoCallbackHandler)
        {
            // A null handler returns ERROR_UNKNOWN and keeps whatever handler was stored before.
            if (qeuryTagInfoCallbackHandler == null)
            {
                return ERROR_UNKNOWN;
            }
            m_queryTagInfoCallbackHandler = qeuryTagInfoCallbackHandler;
            return ERROR_SUCCESS;
        }

        /// <summary>
        /// Publish data to a neighboring device or tag side
        /// </summary>
        public int PublishData(AppID appID, PublishTo publishTo, byte[] dataArray, uint len, out long publishID, int timeOutInSeconds = 60)
        {
            // The try covers everything, so a null dataArray, which throws at the length check, or
            // a failing platform call returns ERROR_UNKNOWN with publishID set to -1.
            try
            {
                // Set first so every early return leaves the out value at -1.
                publishID = -1;
                if (!m_bIsSignedByEvritra) // only signed by Evritra process caller allowed
                {
                    return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
                }

                byte[] type = null;
                // len must equal the array length exactly; a 10-byte array with len 9 returns
                // ERROR_ARRAY_LENGTH_MISMATCH before the device is even checked.
                if (dataArray.Length != len)
                {
                    return ERROR_ARRAY_LENGTH_MISMATCH;
                }

                // no nfc device present
                if (_proximitydev == null)
                {
                    return ERROR_NFC_DEVICE_NOT_FOUND;
                }

                // set type, 
                switch (appID)
                {
                    case AppID.QuickDisplay:
                        // ASCII bytes of the MIME type; for QuickDisplay that is 36 bytes, the
                        // value used in the size examples below.
                        type = Encoding.ASCII.GetBytes(strQuickDisplaytypeField);
                        break;
                    case AppID.QuickControl:
                        type = Encoding.ASCII.GetBytes(strQuickControltypeField);
                        break;
                    case AppID.QuickCast:
                        type = Encoding.ASCII.GetBytes(strQuickCasttypeField);
                        break;
                    case AppID.ConnectSDK:
                        type = Encoding.ASCII.GetBytes(strConnectSDKtypeField);
                        break;
                    default:
                        return ERROR_INVALID_APP_ID;
                }

                int iTotalArrLen = 0;
                bool shortrecord = true;
                int iRecordWithType = type.Length + dataArray.Length;

                // Decide on short/long record
                if (dataArray.Length <= 255)
                {
                    // Payloads up to 255 bytes fit the one-byte SR length field, so the header is
                    // 3 bytes; QuickDisplay with 100 data bytes gives 3 + 36 + 100 = 139.
                    iTotalArrLen = nShortRecord + iRecordWithType;
                    shortrecord = true;
                }
                else
                {
                    // Longer payloads need the four-byte length field and a 6-byte header;
                    // QuickDisplay with 300 data bytes gives 6 + 36 + 300 = 342.
                    iTotalArrLen = nLongRecord + iRecordWithType;
                    shortrecord = false;
                }

                // check data size is greater than device capacity
                if (iTotalArrLen > _proximitydev.MaxMessageBytes)
                {
                    // Returned before anything is published or any timer is started;
                    // QueryNfcDeviceInfo reports the same MaxMessageBytes limit so callers can
                    // check in advance.
                    return ERROR_INPUT_ARRAY_LENGTH_MORETHAN_DEVICE_CAPACITY;
                }

                // might involve padding, as we need few bytes info, about the message len.
                byte[] SendArr = new byte[iTotalArrLen];

                // The record is laid out as flags, type length, payload length, type, payload;
                // there is no ID field because IL is 0 in both flag values.
                if (shortrecord)
                {
                    // single bit: 1 | 1 | 0 | 1 | 0 | 0 | 1 | 0 , hence 210
                    //MB = 1, ME = 1, CF = 0 SR = 1 IL = 0 TNF = 2
                    SendArr[0] = 210;
                    SendArr[1] = Convert.ToByte(type.Length); // type length
                    // Fits in a byte because this branch is taken only for at most 255 data bytes.
                    SendArr[2] = Convert.ToByte(dataArray.Length);	 // data length
                    // copy type
                    System.Buffer.BlockCopy(type, 0, SendArr, nShortRecord, type.Length);
                    // copy data
                    System.Buffer.BlockCopy(dataArray, 0, SendArr, nShortRecord + type.Length, dataArray.Length);
                }
                else
                {
                    // single bit: 1 | 1 | 0 | 0 | 0 | 0 | 1 | 0 , hence 194
                    //MB = 1, ME = 1, CF = 0 SR = 0 IL = 0 TNF = 2
                    SendArr[0] = 194;
                    SendArr[1] = Convert.ToByte(type.Length); // type length
                    byte[] bLen = BitConverter.GetBytes(dataArray.Length);
                    // copy data length
                    if (BitConverter.IsLittleEndian)
                    {
                        // NDEF stores the length most significant byte first; GetBytes on a
                        // little-endian host gives the low byte first, so the bytes are reversed
                        // and 300 becomes 00 00 01 2C.
                        SendArr[2] = bLen[3];
                        SendArr[3] = bLen[2];
                        SendArr[4] = bLen[1];
                        SendArr[5] = bLen[0];
                    }
                    else
                    {
                        // On a big-endian host GetBytes already yields the most significant byte
                        // first, so the bytes are copied in order.
                        SendArr[2] = bLen[0];
                        SendArr[3] = bLen[1];
                        SendArr[4] = bLen[2];
                        SendArr[5] = bLen[3];
                    }
                    // copy type
                    System.Buffer.BlockCopy(type, 0, SendArr, nLongRecord, type.Length);
                    // copy data
                    System.Buffer.BlockCopy(dataArray, 0, SendArr, nLongRecord + type.Length, dataArray.Length);
                }

                // DataWriter turns the byte array into the IBuffer that PublishBinaryMessage
                // takes.
                DataWriter writer = new DataWriter();
                writer.WriteBytes(SendArr);
                IBuffer buff = writer.DetachBuffer();

                long msgId = -1;
                switch (publishTo)
                {
                    case PublishTo.StaticTag:
                        // "NDEF:WriteTag" writes the message to a tag brought in range;
                        // MsgTransmittedToTagHandler fires once it has been written.
                        msgId = _proximitydev.PublishBinaryMessage("NDEF:WriteTag", buff, MsgTransmittedToTagHandler);
                        break;
                    case PublishTo.NfcDevice:
                        // "NDEF" offers the message to a peer device; for QuickCast a second
                        // launch message is also published, with its own ID that is neither timed
                        // nor returned to the caller.
                        msgId = _proximitydev.PublishBinaryMessage("NDEF", buff, MsgTransmittedToDeviceHandler);
                        if (appID == AppID.QuickCast)
                            ShowOStoastForQuickCast(SendArr);
                        break;
                    default:
                        return ERROR_PUBLISH_TO_INVALID;
                }

                // start timer (configurable for each publish call, and defaulted to 60 secs)
                PublishTimer tm = new PublishTimer(timeOutInSeconds * 1000);
                // With AutoReset false, as on System.Timers.Timer, Elapsed fires once, after
                // timeOutInSeconds seconds; the default 60 gives 60000 ms.
                tm.AutoReset = false;
                // The ID travels with the timer so publishTimer_Elapsed knows which publication
                // timed out.
                tm.msgID = msgId;
                tm.Elapsed += new ElapsedEventHandler(publishTimer_Elapsed);
                tm.Enabled = true;
                // Keyed by the same ID as the publication, so CancelPublishData, the transmitted
                // handlers and the timer itself all find and stop the same entry.
                dictTimers.Add(msgId, tm);

                // m_msgId holds only the most recent ID; callers receive theirs through publishID.
                m_msgId = msgId;
                publishID = m_msgId;

                Trace.WriteLine("NAL: NfcLib publishdata id = " + (m_msgId.ToString()));
            }
            catch (Exception e)
            {
                publishID = -1;
                Trace.WriteLine("NAL: NfcLib Publish data warning " + e.Message);
                return ERROR_UNKNOWN;

            }

            return ERROR_SUCCESS;
        }

        /// <summary>
        /// This function will show a toast message if the app is installed 
        /// </summary>
        void ShowOStoastForQuickCast(byte[] dataArray)
        {
            // Wraps the record PublishData built inside a second NDEF record of absolute-URI type
            // "windows.com/LaunchApp" and publishes it to peer devices; any exception is only
            // traced, so PublishData's result never depends on it.
            try
            {
                int shortrecord = 3;
                int longrecord = 6;
                // The 13 fixed bytes are the 11 bytes before the app-name string (indices 0..10)
                // plus the two-byte data length after it.
                int launchAppFixedByteCount = 13;
                int len = 0;
                bool shortrecorddata = true;
                string appName = "App";
                string pfn = "E046963F.EvritraQuickCast_k1h2ywk1493x8";
                string fullAppName = pfn + "!" + appName;

                string TypeData = "windows.com/LaunchApp";
                byte[] type = Encoding.UTF8.GetBytes(TypeData);
                // path
                byte[] bpath = Encoding.UTF8.GetBytes(fullAppName);

                //total reord length
                int totalarrlen = launchAppFixedByteCount + bpath.Length + dataArray.Length;
                // Payload layout: indices 0 and 1 fixed, index 2 holds 7 and indices 3..9 seven
                // fixed bytes, index 10 the app-name length, then the name, two length bytes and
                // the data; with P name bytes and D data bytes the size is 13 + P + D.
                byte[] launchAppPayload = new byte[totalarrlen];
                launchAppPayload[0] = 0; //i.e. 0000 TNF---> Empty
                launchAppPayload[1] = 1;
                launchAppPayload[2] = 7; // length of windows
                launchAppPayload[3] = 87;
                launchAppPayload[4] = 105;
                launchAppPayload[5] = 110;
                launchAppPayload[6] = 100;
                launchAppPayload[7] = 111;
                launchAppPayload[8] = 119;
                launchAppPayload[9] = 115;
                launchAppPayload[10] = Convert.ToByte(bpath.Length);

                System.Buffer.BlockCopy(bpath, 0, launchAppPayload, (10 + 1), bpath.Length);

                // Only the low 16 bits of the data length are written, most significant first, so
                // 300 (0x012C) becomes 01 2C; on a little-endian host bLen[1] is the higher of
                // those two bytes.
                byte[] bLen = BitConverter.GetBytes(dataArray.Length);
                if (BitConverter.IsLittleEndian)
                {
                    launchAppPayload[10 + bpath.Length + 1] = bLen[1];
                    launchAppPayload[10 + bpath.Length + 2] = bLen[0];
                }
                else
                {
                    launchAppPayload[10 + bpath.Length + 1] = bLen[0];
                    launchAppPayload[10 + bpath.Length + 2] = bLen[1];
                }
                // The data starts after index 10, the P name bytes and the two length bytes, that
                // is at 13 + P.
                System.Buffer.BlockCopy(dataArray, 0, launchAppPayload, 10 + bpath.Length + 3, dataArray.Length);

                // Same short/long choice as in PublishData, but on the size of the whole launch
                // payload; the type is 21 bytes, so a short record is 3 + 21 + payload bytes.
                if (totalarrlen <= 255)
                {
                    len = shortrecord + type.Length + totalarrlen;
                    shortrecorddata = true;
                }
                else
                {
                    len = longrecord + type.Length + totalarrlen;
                    shortrecorddata = false;
                }
                byte[] start = new byte[len];
                if (shortrecorddata)
                {
                    // 211 differs from 210 only in TNF 3, absolute URI, so the type field holds
                    // the URI string instead of a MIME type.
                    start[0] = 211; //0xD3=11010011 MB 1 ME 1 CF 0 SR 1 IL 0 TNF=011
                    start[1] = Convert.ToByte(type.Length); // type len
                    start[2] = Convert.ToByte(totalarrlen);
                    System.Buffer.BlockCopy(type, 0, start, shortrecord, type.Length);
                    System.Buffer.BlockCopy(launchAppPayload, 0, start, shortrecord + type.Length, launchAppPayload.Length);
                }
                else
                {
                    // 195 is 211 without the SR bit, so bytes 2..5 carry a four-byte length,
                    // reversed on little-endian hosts as in PublishData.
                    start[0] = 195;
                    start[1] = Convert.ToByte(type.Length); // type len
                    byte[] bLen1 = BitConverter.GetBytes(totalarrlen);
                    if (BitConverter.IsLittleEndian)
                    {
                        start[2] = bLen1[3];
                        start[3] = bLen1[2];
                        start[4] = bLen1[1];
                        start[5] = bLen1[0];
                    }
                    else
                    {
                        start[2] = bLen1[0];
                        start[3] = bLen1[1];
                        start[4] = bLen1[2];
                        start[5] = bLen1[3];
                    }
                    System.Buffer.BlockCopy(type, 0, start, longrecord, type.Length);
                    System.Buffer.BlockCopy(launchAppPayload, 0, start, longrecord + type.Length, launchAppPayload.Length);
                }

                DataWriter writer = new DataWriter();
                writer.UnicodeEncoding = Windows.Storage.Streams.UnicodeEncoding.Utf16LE;
                writer.WriteBytes(start);
                IBuffer buff = writer.DetachBuffer();
                // The returned ID is not kept or timed; MsgTransmittedToOSHandler stops this
                // publication once it has been sent.
                _proximitydev.PublishBinaryMessage("NDEF", buff, MsgTransmittedToOSHandler);

            }
            catch (Exception e)
            {
                Trace.WriteLine("NAL: NfcLib publishdata toast warning = " + e.Message);
            }
        }

        /// <summary>
        /// Stops the launch message after its first transmission, since a publication stays active
        /// until StopPublishingMessage; no callback or timer is involved, and any exception is
        /// ignored.
        /// </summary>
        private void MsgTransmittedToOSHandler(ProximityDevice proxDev, Int64 msgId)
         {
            try
            {
                _proximitydev.StopPublishingMessage(msgId);
            }
            catch (Exception ex)
            {
            }            
        }

        /// <summary>
        /// Runs when a publication's timer expires: CancelPublishData stops the publication and
        /// drops the timer, then the publish callback gets CALLBACK_PUBLISH_TIME_OUT with the same
        /// ID.
        /// </summary>
        private void publishTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PublishTimer tm = (PublishTimer)sender;
           Trace.WriteLine("NAL: NfcLib publishTimer_Elapsed with id = " + tm.msgID.ToString());
            // Cancelling first means the message stops being offered before the client hears of
            // the timeout.
            CancelPublishData(tm.msgID);
            if (m_publishDataCallbackHandler != null)
                m_publishDataCallbackHandler(tm.msgID, CALLBACK_PUBLISH_TIME_OUT);
        }

        /// <summary>
        /// Cancel a pending publish call
        /// </summary>
        public int CancelPublishData(long publishID)
        {
            // The signature and device checks come before both steps, so when either fails the
            // publication keeps running and its timer stays in dictTimers.
            if (!m_bIsSignedByEvritra) // only signed by Evritra process caller allowed
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            if (_proximitydev == null)
            {
                return ERROR_NFC_DEVICE_NOT_FOUND;
            }

            // pass it to the native API
            _proximitydev.StopPublishingMessage(publishID);

            // stop the timer 
            StopTimer(publishID);

            // Returns success whether or not the ID had a timer; StopTimer only traces an unknown
            // ID.
            return ERROR_SUCCESS;
        }

        /// <summary>
        /// Disables and removes the timer for the ID if there is one; a second call for the same ID
        /// finds nothing, for example when a caller cancels after the transmitted handler already
        /// did.
        /// </summary>
        private void StopTimer(long publishID)
        {
            try
            {
                PublishTimer tm;
                if (dictTimers.TryGetValue(publishID, out tm))
                {
                    Trace.WriteLine("NAL: CancelPublishData id = " + publishID.ToString() + " Found in dict");
                    // Disabling stops the countdown, so Elapsed does not report a timeout for a
                    // message that was already delivered or cancelled.
                    tm.Enabled = false;
                    dictTimers.Remove(publishID);
                }
                else
                {
                    Trace.WriteLine("NAL: CancelPublishData id = " + publishID.ToString() + " Not found in dict");
                }
                PrintDictTimersKeys();
            }
            catch (Exception e)
            {
                Trace.WriteLine("NAL: StopTimer exit exception " + e.Message);
            }
        }

        /// <summary>
        /// Trace-only listing of the still-pending timer IDs, written after each StopTimer.
        /// </summary>
        private void PrintDictTimersKeys()
        {
            try
            {
                Trace.WriteLine("NAL: PrintDictTimersKeys entry");
                Dictionary<long, PublishTimer>.KeyCollection keyColl =
           dictTimers.Keys;

                foreach (long s in keyColl)
                {
                    Trace.WriteLine("NAL: Keys Collection id = " + s.ToString());
                }
                Trace.WriteLine("NAL: PrintDictTimersKeys exit");
            }
            catch (Exception e)
            {
                Trace.WriteLine("NAL: PrintDictTimersKeys exit exception " + e.Message);
            }
        }

        /// <summary>
        /// Query info about the attached tag
        /// </summary>
        public int QueryNfcTagInfo(out NfcTagInfo NfcTagInfo)
        {
            int ret = ERROR_SUCCESS;
            // The out field is set first so it is 0 on every error return, including the
            // not-signed one.
            NfcTagInfo.MaxWriteableSize = 0;

            if (!m_bIsSignedByEvritra) // only signed by Evritra process caller allowed
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            // The device check comes before the tag check, so with no device the result is
            // ERROR_NFC_DEVICE_NOT_FOUND even if a size was stored earlier.
            if (_proximitydev == null)
            {
                ret = ERROR_NFC_DEVICE_NOT_FOUND;
            }
            else if (m_TagSize == -1)
            {
                // m_TagSize stays -1 until a WriteableTag message arrives and returns to -1 after
                // DeviceDeparted.
                ret = ERROR_NFC_TAG_NOT_FOUND_TO_QUERY;
            }
            else
            {
                NfcTagInfo.MaxWriteableSize = m_TagSize;
            }
            return ret;
        }

        /// <summary>
        /// Query info about the attached NFC device
        /// </summary>
        public int QueryNfcDeviceInfo(out uint MaxMessageBytes)
        {
            // Zeroed first so both error returns leave 0.
            MaxMessageBytes = 0;
            if (!m_bIsSignedByEvritra) // only signed by Evritra process caller allowed
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            if (_proximitydev == null)
            {
                return ERROR_NFC_DEVICE_NOT_FOUND;
            }

            // The same limit PublishData compares the whole record size, header included, against.
            MaxMessageBytes = _proximitydev.MaxMessageBytes;
            return ERROR_SUCCESS;
        }

        /// <summary>
        /// Utility functions
        /// </summary>
        public byte[] Encrypt(byte[] dataToEncrypt, string key)
        {
            // The key string is UTF-8 encoded and hashed with MD5 into 16 bytes, used as a two-key
            // TripleDES key in ECB mode with PKCS7 padding, so 5 bytes in give 8 out and 8 bytes
            // in give 16 out; any exception, such as a null argument, returns null.
            byte[] keyHash;
            try
            {
                System.Security.Cryptography.MD5CryptoServiceProvider MD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                keyHash = MD5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                MD5.Clear();
                System.Security.Cryptography.TripleDESCryptoServiceProvider TDESAlgorithm = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                TDESAlgorithm.Key = keyHash;
                TDESAlgorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
                TDESAlgorithm.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                System.Security.Cryptography.ICryptoTransform TDESEncrypt = TDESAlgorithm.CreateEncryptor();
                byte[] encnBuffer = TDESEncrypt.TransformFinalBlock(dataToEncrypt, 0, dataToEncrypt.Length);
                TDESAlgorithm.Clear();
                return encnBuffer;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Utility functions
        /// </summary>
        public byte[] Decrypt(byte[] dataToDecrypt, string key)
        {
            try
            {
                // Mirrors Encrypt: the same key string yields the same MD5 key, and the input must
                // be a whole number of 8-byte blocks with valid PKCS7 padding; otherwise the
                // exception is caught and null is returned.
                byte[] keyHash;
                System.Security.Cryptography.MD5CryptoServiceProvider MD5CryptoServiceProvider = new System.Security.Cryptography.MD5CryptoServiceProvider();
                keyHash = MD5CryptoServiceProvider.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                MD5CryptoServiceProvider.Clear();
                System.Security.Cryptography.TripleDESCryptoServiceProvider TDESAlgorithm = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                TDESAlgorithm.Key = keyHash;
                TDESAlgorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
                TDESAlgorithm.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                System.Security.Cryptography.ICryptoTransform ICryptoTransformInterface = TDESAlgorithm.CreateDecryptor();
                byte[] encnBuffer = ICryptoTransformInterface.TransformFinalBlock(dataToDecrypt, 0, dataToDecrypt.Length);
                TDESAlgorithm.Clear();
                return encnBuffer;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Fires once the platform has sent the message to a peer; CancelPublishData stops further
        /// sending and drops the timer so no timeout follows, then the callback gets code 0.
        /// </summary>
        private void MsgTransmittedToDeviceHandler(ProximityDevice proxDev, Int64 msgId)
        {
            Trace.WriteLine("NAL: NfcLib msg transmitted to device with id = " + msgId.ToString());
            CancelPublishData(msgId);
            if (m_publishDataCallbackHandler != null)
                m_publishDataCallbackHandler(msgId, ERROR_SUCCESS);
        }

        /// <summary>
        /// Same as the device case, for a completed tag write started with "NDEF:WriteTag".
        /// </summary>
        private void MsgTransmittedToTagHandler(ProximityDevice proxDev, Int64 msgId)
        {
            Trace.WriteLine("NAL: NfcLib msg transmitted to tag with id = " + msgId.ToString());
            CancelPublishData(msgId);
            if (m_publishDataCallbackHandler != null)
                m_publishDataCallbackHandler(msgId, ERROR_SUCCESS);
        }

        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE read by the constructor; a 32-bit value of 1
        /// under the name in NalKeyNameNoSignatureCheck sets the signature flag when both name
        /// checks fail.
        /// </summary>
        private const string NalRegkeyPath32 = @"SOFTWARE\Evritra\NAL";
        private const string NalKeyNameNoSignatureCheck = "NoSignatureCheck";
    }
}
