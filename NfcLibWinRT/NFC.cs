/*
 * Wraps the Windows Runtime proximity API so callers can send and receive single-record NDEF
 * messages that carry one of three application MIME types, and can read the size of a writable tag
 * or the device's message limit. The constructor takes the default proximity device and listens
 * for writable tags. SubscribeForData then registers a per-app message subscription whose handler
 * parses the raw NDEF record and passes the payload to the caller's delegate. PublishData builds a
 * record, publishes it to a tag or a peer device, and starts a one-shot timer stored under the
 * publication ID. Whichever comes first, the transmitted event or the timer, cancels the
 * publication and reports SUCCESS or TIME_OUT through the single publish callback registered with
 * RegisterPublishDataCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;
using Windows.Networking.Proximity;
using Windows.Foundation;
using Windows.System.Threading;
using Windows.Storage;
using Windows.ApplicationModel;

namespace NfcLibWinRT
{
    /// <summary>
    /// Public methods never throw on purpose: each returns one of the ERROR_ integers below, and
    /// asynchronous outcomes arrive later through the registered delegates.
    /// </summary>
    public class NFC
    {
        // Return Values Definition Error Codes
        public const int ERROR_UNKNOWN = -1;
        /// <summary>
        /// Zero means success; QueryNfcTagInfo and the Query/Subscribe methods rely on this when
        /// they return an initialised 0.
        /// </summary>
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_NFC_DEVICE_NOT_FOUND = 1;
        public const int ERROR_ARRAY_LENGTH_MISMATCH = 2;
        public const int ERROR_INVALID_APP_ID = 3;
        public const int ERROR_INPUT_ARRAY_LENGTH_MORETHAN_DEVICE_CAPACITY = 4;
        public const int ERROR_INVALID_PUBLISH_CALLABACK_HANDLER = 5;
        public const int ERROR_NFC_TAG_NOT_FOUND_TO_QUERY = 6;
        public const int ERROR_PUBLISH_TO_INVALID = 7;
        public const int ERROR_INVALID_DATA_RECEIVED_CALLABACK_HANDLER = 8;
        public const int ERROR_CALLER_NOT_SIGNED_BY_EVRITRA = 9;

        //Publish callback code
        public const int CALLBACK_PUBLISH_SUCCESS = 0;
        /// <summary>
        /// Sent as the second argument of PublishDataCallbackHandler; within this class only
        /// CALLBACK_PUBLISH_SUCCESS (from the transmitted handlers) and CALLBACK_PUBLISH_TIME_OUT
        /// (from the timer paths) are passed.
        /// </summary>
        public const int CALLBACK_PUBLISH_FAIL = 1;
        public const int CALLBACK_TAG_CAPACITY_LESS_THAN_PUBLISHDATA = 2;
        public const int CALLBACK_DEVICE_CAPACITY_LESS_THAN_PUBLISHDATA = 3;
        public const int CALLBACK_PUBLISH_TIME_OUT = 4;

        /// <summary>
        /// PublishData encodes these as UTF-8 into the NDEF type field; the subscription strings
        /// further down must name the same types after the "NDEF:MIME." prefix, or a receiver will
        /// not match what a publisher sends.
        /// </summary>
        private string strQuickDisplaytypeField = "application/vnd.evritra.quickdisplay";
        private string strQuickControltypeField = "application/vnd.evritra.quickcontrol";
        private string strQuickCasttypeField = "application/vnd.evritra.quickcast";

        //NAL SignatureCheck Definition 
        //Evritra
        private string EvritraSignature_1 = "EVRITRA(JAPAN)LTD.";
        private string EvritraSignature_2 = "EVRITRA (JAPAN) LTD.";
        /// <summary>
        /// The constructor sets this to true, and every public method checks it first, returning
        /// ERROR_CALLER_NOT_SIGNED_BY_EVRITRA when it is false.
        /// </summary>
        private Boolean m_bIsSignedByEvritra;

        // Msg ID returned for publish
        private long m_msgId;

        // Used to launch the app for the width
        private long m_launchAppPubId = -1;
        // nShortRecord = 3 : 1byte for Record Header + 1byte for Type length + 1 byte for Payload length 
        private int nShortRecord = 3;
        // nLongRecord  = 6 : 1byte for Record Header + 1byte for Type length + 4 bytes for Payload length
        private int nLongRecord = 6;
        // Watcher Object
        private DeviceWatcher deviceWatcher;

        // ProximityDevice object
        private ProximityDevice _proximitydev;
        private Dictionary<long, PublishDataCallbackHandler> dictCallbackHandlers = new Dictionary<long, PublishDataCallbackHandler>();
        // Call back variables
        private PublishDataCallbackHandler m_publishDataCallbackHandler;
        private QueryTagInfoCallbackHandler m_queryTagInfoCallbackHandler;
        /// <summary>
        /// One handler slot per app; a non-null value marks the app as subscribed,
        /// UnSubscribeForData resets it to null, and both the receive handler and
        /// DataReceivedThread check it before dispatching.
        /// </summary>
        private DataReceivedCallbackHandler m_quickdisplayDataReceivedCallBackHandler;
        private DataReceivedCallbackHandler m_quickcontrolDataReceivedCallBackHandler;
        private DataReceivedCallbackHandler m_quickcastDataReceivedCallBackHandler;

        /// <summary>
        /// Id to unsubscribe and register
        /// </summary>
        private long m_quickdisplaySubscribeID = -1;
        /// <summary>
        /// IDs returned by SubscribeForMessage, needed by StopSubscribingForMessage; -1 means no
        /// live subscription for that app.
        /// </summary>
        private long m_quickcontrolSubscribeID = -1;
        private long m_quickcastSubscribeID = -1;

        // Subscribe Message Strings
        private string strSubscribeTapAndDisplaytypeField = "NDEF:MIME.application/vnd.evritra.quickdisplay";
        /// <summary>
        /// The "NDEF:MIME." prefix asks the proximity API for NDEF messages whose record is a MIME
        /// type equal to the rest of the string.
        /// </summary>
        private string strSubscribeTapAndControltypeField = "NDEF:MIME.application/vnd.evritra.quickcontrol";
        private string strSubscribeTapAndSharetypeField = "NDEF:MIME.application/vnd.evritra.quickcast";

        // Variable to hold the tag size
        private int m_TagSize = -1;

        // Variables to handle timer events
        private Dictionary<long, PublishTimer> dictTimers = new Dictionary<long, PublishTimer>();

        // Enum class to hold the AppIDs
        public enum AppID
        {
            /// <summary>
            /// Each switch in this class maps these values to a MIME type, a subscription ID and a
            /// handler slot; any other integer cast to AppID yields ERROR_INVALID_APP_ID.
            /// </summary>
            QuickDisplay = 0,
            QuickControl = 1,
            QuickCast = 2
        }

        // Enum to hold the Publish To
        public enum PublishTo
        {
            /// <summary>
            /// StaticTag publishes under "NDEF:WriteTag" (writes the message to a tag), NfcDevice
            /// under "NDEF" (sends it to a peer device).
            /// </summary>
            StaticTag = 0,
            NfcDevice = 1
        }

        // Struct to hold the NFC Tag Info
        public struct NfcTagInfo
        {
            /// <summary>
            /// Filled by QueryNfcTagInfo from m_TagSize, the value last reported by the
            /// "WriteableTag" subscription.
            /// </summary>
            public int MaxWriteableSize;
        }

        // Lines to verify if signed by  Evritra
        private string NalRegkeyPath32 = "SOFTWARE\\Evritra\\NAL";
        private string NalKeyNameNoSignatureCheck = "NoSignatureCheck";

        #region Callack Handlers
        // Subscribe call back handler
        public delegate void DataReceivedCallbackHandler(AppID appId, byte[] dataArray, uint len);

        // Publish Data call back handler
        public delegate void PublishDataCallbackHandler(long publishID, int CallbackCode);

        // Query Tag info Callback handler 
        private delegate void QueryTagInfoCallbackHandler(NfcTagInfo nfcTagInfo);
        #endregion Callack Handlers

        // Default Constructor 
        public NFC()
        {
            // Any exception in setup is swallowed, so construction always succeeds; if no device
            // was found, _proximitydev stays null and the public methods return
            // ERROR_NFC_DEVICE_NOT_FOUND.
            try
            {
                m_bIsSignedByEvritra = true;

                // The watcher matches proximity devices; its Added handler re-reads the default
                // device so one that appears after construction can be used by later Subscribe and
                // Publish calls.
                deviceWatcher = DeviceInformation.CreateWatcher(ProximityDevice.GetDeviceSelector());

                // Add event handler
                deviceWatcher.Added += new TypedEventHandler<DeviceWatcher, DeviceInformation>(deviceWatcher_Added);
                deviceWatcher.Removed += new TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(deviceWatcher_Removed);
                deviceWatcher.Updated += new TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(deviceWatcher_Updated);

                deviceWatcher.Start();


                ProximityDevice.GetDeviceSelector();

                // GetDefault returns null when the machine has no proximity device, in which case
                // the event handlers and the WriteableTag subscription below are not attached.
                _proximitydev = ProximityDevice.GetDefault();

                if (_proximitydev != null)
                {
                    // The arrival and departure handlers and the WriteableTag subscription are
                    // attached only here, to the device found at construction time.
                    _proximitydev.DeviceArrived += new DeviceArrivedEventHandler(_proximitydev_DeviceArrived);
                    _proximitydev.DeviceDeparted += new DeviceDepartedEventHandler(_proximitydev_DeviceDeparted);

                    // Subscribe for Writeable Tags
                    _proximitydev.SubscribeForMessage("WriteableTag", new MessageReceivedHandler(WriteableTagReceivedHandler));

                }
            }
            catch (Exception exception)
            {
            }
        }

        private void deviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {

        }

        private void deviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {

        }

        private void deviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            // Replaces the device reference only; handlers attached in the constructor are not
            // moved to the new object.
            _proximitydev = ProximityDevice.GetDefault();
        }

        /// <summary>
        /// The proximity API delivers a "WriteableTag" message when a writable tag comes into
        /// range; its data starts with a little-endian 32-bit maximum writable size, hence the byte
        /// order set before ReadInt32.
        /// </summary>
        private void WriteableTagReceivedHandler(ProximityDevice proxDev, ProximityMessage proxMsg)
        {
            IBuffer buffer = proxMsg.Data;
            DataReader dataReader = DataReader.FromBuffer(buffer);
            dataReader.ByteOrder = ByteOrder.LittleEndian;
            int size = (int)buffer.Length;
            int tagSize = dataReader.ReadInt32();
            // Read later by QueryNfcTagInfo; stays valid until the departure handler resets it.
            m_TagSize = tagSize;
        }

        /// <summary>
        /// Resetting to -1 makes QueryNfcTagInfo return ERROR_NFC_TAG_NOT_FOUND_TO_QUERY until
        /// another writable tag is reported.
        /// </summary>
        void _proximitydev_DeviceDeparted(ProximityDevice sender)
        {
            // If tag removed
            m_TagSize = -1;
        }

        private void _proximitydev_DeviceArrived(ProximityDevice sender)
        {

        }


        // Function to register publish data call back handler 
        public int RegisterPublishDataCallback(PublishDataCallbackHandler publishDataCallbackHandler)
        {
            // Is Software Signed By
            if (m_bIsSignedByEvritra == false)
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            if (publishDataCallbackHandler == null)
            {
                return ERROR_INVALID_PUBLISH_CALLABACK_HANDLER;
            }

            // Only one publish callback is held; a new registration replaces the old one, and it
            // receives completions and timeouts for every publication ID.
            this.m_publishDataCallbackHandler = publishDataCallbackHandler;

            return ERROR_SUCCESS;
        }

        // Function to subscribe for incoming NFC Messages
        // Subscribe for NFC events
        public int SubscribeForData(AppID appId, DataReceivedCallbackHandler dataRcvdCallbackHandler)
        {
            // Exceptions from SubscribeForMessage are caught and reported as ERROR_UNKNOWN;
            // because the handler slot is assigned before the subscribe call, a failed subscribe
            // leaves the new handler stored.
            try { 
            // Check if signed by Evritra
            if (m_bIsSignedByEvritra == false)
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            // Check Call back handler
            if (dataRcvdCallbackHandler == null)
            {
                return ERROR_INVALID_DATA_RECEIVED_CALLABACK_HANDLER;
            }

            // if proximity device is null return
            if (_proximitydev == null)
            {
                return ERROR_NFC_DEVICE_NOT_FOUND;
            }

            // switch case for each of the apps
            switch (appId)
            {
                case AppID.QuickDisplay:
                    {
                        // See if device is already subscribed for Quick Display
                        if (m_quickdisplayDataReceivedCallBackHandler != null)
                        {
                                // Dropping the old subscription first keeps at most one
                                // subscription ID per app, so replacing a handler does not leave
                                // two message handlers delivering the same type; the return code
                                // is not checked.
                                UnSubscribeForData(AppID.QuickDisplay);
                        }
                        
                        m_quickdisplayDataReceivedCallBackHandler = dataRcvdCallbackHandler;
                        // The returned ID is kept so UnSubscribeForData can stop exactly this
                        // subscription.
                        m_quickdisplaySubscribeID = _proximitydev.SubscribeForMessage(strSubscribeTapAndDisplaytypeField, new MessageReceivedHandler(TapAndDisplayMsgReceivedHandler));

                        break;
                    }

                case AppID.QuickControl:
                    {
                        // See if device is already subscribed for Quick Control
                        if (m_quickcontrolDataReceivedCallBackHandler != null)
                        {
                                UnSubscribeForData(AppID.QuickControl);
                        }

                        m_quickcontrolDataReceivedCallBackHandler = dataRcvdCallbackHandler;

                        m_quickcontrolSubscribeID = _proximitydev.SubscribeForMessage(strSubscribeTapAndControltypeField, new MessageReceivedHandler(TapAndControlMsgReceivedHandler));

                        break;
                    }

                case AppID.QuickCast:
                    {
                        // See if device is already subscribed for Quick Cast
                        if (m_quickcastDataReceivedCallBackHandler != null)
                        {
                                UnSubscribeForData(AppID.QuickCast);
                        }

                        m_quickcastDataReceivedCallBackHandler = dataRcvdCallbackHandler;
                        m_quickcastSubscribeID = _proximitydev.SubscribeForMessage(strSubscribeTapAndSharetypeField, new MessageReceivedHandler(TapAndShareMsgReceivedHandler));

                        break;
                    }

                default:
                    // Reached for integers outside the three AppID values; nothing has been
                    // subscribed at this point.
                    return ERROR_INVALID_APP_ID;
            }
            }
            catch (Exception exception)
            {
                return ERROR_UNKNOWN;
            }

            return ERROR_SUCCESS;
        }

        // Function to unsubscribe for incoming NFC Messages
        public int UnSubscribeForData(AppID appId)
        {
            // Any exception from StopSubscribingForMessage, including one for a stored ID of -1
            // when the app was never subscribed, becomes ERROR_UNKNOWN.
            try { 
            // Check if signed by Evritra
            if (m_bIsSignedByEvritra == false)
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            // if proximity device is null return
            if (_proximitydev == null)
            {
                return ERROR_NFC_DEVICE_NOT_FOUND;
            }

            // switch case for each of the apps
            switch (appId)
            {
                case AppID.QuickDisplay:
                    {
                        // See if device was subscribed for Quick Display
                        m_quickdisplayDataReceivedCallBackHandler = null;
                        // The handler slot is cleared before stopping, so a message arriving in
                        // between is dropped by the null checks in the receive path.
                        _proximitydev.StopSubscribingForMessage(m_quickdisplaySubscribeID);
                        m_quickdisplaySubscribeID = -1;
                        break;
                    }

                case AppID.QuickControl:
                    {
                        // See if device  was subscribed for Quick Control
                        m_quickcontrolDataReceivedCallBackHandler = null;
                        _proximitydev.StopSubscribingForMessage(m_quickcontrolSubscribeID);
                        m_quickcontrolSubscribeID = -1;
                        break;
                    }

                case AppID.QuickCast:
                    {
                        // See if device was subscribed for Quick Cast
                        m_quickcastDataReceivedCallBackHandler = null;
                        _proximitydev.StopSubscribingForMessage(m_quickcastSubscribeID);
                        m_quickcastSubscribeID = -1;
                        break;
                    }

                default:
                    return ERROR_INVALID_APP_ID;
            }
           }
            catch (Exception exception)
            {
                return ERROR_UNKNOWN;
            }
            return ERROR_SUCCESS;
        }

        //TapAndDisplay received handler 
        private void TapAndDisplayMsgReceivedHandler(ProximityDevice proxDev, ProximityMessage proxMsg)
        {
            // Parses the first NDEF record of the message: byte 0 is the header, byte 1 the type
            // length, then a 1-byte (short) or 4-byte (long) payload length, then the type and the
            // payload. ID fields are not read.
            try { 
            IBuffer buffer = proxMsg.Data;
            DataReader dataReader = DataReader.FromBuffer(buffer);
            Byte[] toread = new Byte[buffer.Length];
            dataReader.ReadBytes(toread);


            int size = (int)buffer.Length;

            // BitArray numbers bits from the least significant bit of each byte, so index 4 is the
            // 0x10 bit of byte 0, the NDEF short-record flag. For a header of 0xD2 (1101 0010) bit
            // 4 is set, so the record is short; for 0xC2 (1100 0010) it is clear.
            BitArray ba = new BitArray(toread);


            bool shortRecord = ba.Get(4);
            int bufferOffset = 0;

            int nAppMimeTypeByteLength = Convert.ToInt32(toread[1]);
            int payloadLength = -1;
            int startPayload = -1;

            if (shortRecord)
            {
                // Short record: payload length is the single byte at index 2, and the type starts
                // at index 3.
                payloadLength = Convert.ToInt32(toread[2]);
                startPayload = 3;

            }
            else
            {
                // Long record: bytes 2 to 5 hold the length most significant byte first. They are
                // reversed so that BitConverter, on a little-endian machine, reads the right
                // value; for example 00 00 01 2C becomes 2C 01 00 00, which reads as 300. The type
                // then starts at index 6.
                Byte[] payLoadByteLength = new Byte[4];
                //MSB first
                payLoadByteLength[0] = toread[5];
                payLoadByteLength[1] = toread[4];
                payLoadByteLength[2] = toread[3];
                payLoadByteLength[3] = toread[2];

                payloadLength = BitConverter.ToInt32(payLoadByteLength, bufferOffset);
                startPayload = 6;
            }

            int mimetypeLength = Convert.ToInt32(toread[1]);

            Byte[] mimeTypeArray = new Byte[mimetypeLength];
            // The type bytes sit right after the header; dispatch does not depend on them, because
            // each app has its own subscription and handler.
            Buffer.BlockCopy(toread, startPayload, mimeTypeArray, 0, mimetypeLength);
            string strMimeTypeType = Encoding.UTF8.GetString(mimeTypeArray, 0, mimetypeLength);

            Byte[] Payload = new Byte[payloadLength];
            // The payload follows the type; for a short record with a 36-byte type the copy starts
            // at 3 + 36 = 39. A length that runs past the buffer makes BlockCopy throw, and the
            // catch below drops the message.
            Buffer.BlockCopy(toread, startPayload + nAppMimeTypeByteLength, Payload, 0, payloadLength);
            string PayloadString = Encoding.UTF8.GetString(Payload, 0, payloadLength);

            if (m_quickdisplayDataReceivedCallBackHandler != null)
            {
                // Only the payload bytes are passed on; the header and MIME type are stripped.
                NfcData nfcRdData = new NfcData(AppID.QuickDisplay, Payload, (uint)payloadLength);
                DataReceivedThread(nfcRdData);
            }
           }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Called directly by the receive handlers, so the caller's delegate runs on the thread
        /// that raised the proximity event. Each handler slot is checked again because
        /// UnSubscribeForData may clear it in the meantime, and exceptions thrown by the delegate
        /// are swallowed here.
        /// </summary>
        private void DataReceivedThread(object obj)
        {
            try { 
            NfcData nfcData = (NfcData)obj;

            switch (nfcData.m_appId)
            {
                case AppID.QuickDisplay:
                    {
                        if (m_quickdisplayDataReceivedCallBackHandler != null)
                        {
                            m_quickdisplayDataReceivedCallBackHandler(nfcData.m_appId, nfcData.m_dataArray, nfcData.m_len);
                        }

                        break;
                    }

                case AppID.QuickControl:
                    {
                        if (m_quickcontrolDataReceivedCallBackHandler != null)
                        {
                            m_quickcontrolDataReceivedCallBackHandler(nfcData.m_appId, nfcData.m_dataArray, nfcData.m_len);
                        }

                        break;
                    }

                case AppID.QuickCast:
                    {
                        if (m_quickcastDataReceivedCallBackHandler != null)
                        {
                            m_quickcastDataReceivedCallBackHandler(nfcData.m_appId, nfcData.m_dataArray, nfcData.m_len);
                        }

                        break;
                    }
            }
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Same record parsing as TapAndDisplayMsgReceivedHandler; only the handler slot checked
        /// and the AppID passed on differ.
        /// </summary>
        private void TapAndControlMsgReceivedHandler(ProximityDevice proxDev, ProximityMessage proxMsg)
        {
            try { 
            IBuffer buffer = proxMsg.Data;
            DataReader dataReader = DataReader.FromBuffer(buffer);
            Byte[] toread = new Byte[buffer.Length];
            dataReader.ReadBytes(toread);

            int size = (int)buffer.Length;

            BitArray ba = new BitArray(toread);

 
            bool shortRecord = ba.Get(4);
            int bufferOffset = 0;

            int nAppMimeTypeByteLength = Convert.ToInt32(toread[1]);
            int payloadLength = -1;
        
            int startPayload = -1;

            if (shortRecord)
            {
                payloadLength = Convert.ToInt32(toread[2]);
                startPayload = 3;

            }
            else
            {
                Byte[] payLoadByteLength = new Byte[4];
                //MSB first
                payLoadByteLength[0] = toread[5];
                payLoadByteLength[1] = toread[4];
                payLoadByteLength[2] = toread[3];
                payLoadByteLength[3] = toread[2];

                payloadLength = BitConverter.ToInt32(payLoadByteLength, bufferOffset);
                startPayload = 6;
            }
            int mimetypeLength = Convert.ToInt32(toread[1]);

            Byte[] mimeTypeArray = new Byte[mimetypeLength];
            Buffer.BlockCopy(toread, startPayload, mimeTypeArray, 0, mimetypeLength);
            string strMimeTypeType = Encoding.UTF8.GetString(mimeTypeArray, 0, mimetypeLength);

            Byte[] Payload = new Byte[payloadLength];
            Buffer.BlockCopy(toread, startPayload + nAppMimeTypeByteLength, Payload, 0, payloadLength);
            string PayloadString = Encoding.UTF8.GetString(Payload, 0, payloadLength);

            if (m_quickcontrolDataReceivedCallBackHandler != null)
            {
                NfcData nfcRdData = new NfcData(AppID.QuickControl, Payload, (uint)payloadLength);
                DataReceivedThread(nfcRdData);
            }
           }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Same record parsing as TapAndDisplayMsgReceivedHandler, routed to the QuickCast handler
        /// slot and AppID.
        /// </summary>
        private void TapAndShareMsgReceivedHandler(ProximityDevice proxDev, ProximityMessage proxMsg)
        {
            try { 
            IBuffer buffer = proxMsg.Data;
            DataReader dataReader = DataReader.FromBuffer(buffer);
            Byte[] toread = new Byte[buffer.Length];
            dataReader.ReadBytes(toread);

            int size = (int)buffer.Length;

            BitArray ba = new BitArray(toread);

 
            bool shortRecord = ba.Get(4);
            int bufferOffset = 0;

            int nAppMimeTypeByteLength = Convert.ToInt32(toread[1]);
            int payloadLength = -1;
        
            int startPayload = -1;

            if (shortRecord)
            {
                payloadLength = Convert.ToInt32(toread[2]);
                startPayload = 3;

            }
            else
            {
                Byte[] payLoadByteLength = new Byte[4];
                //MSB first
                payLoadByteLength[0] = toread[5];
                payLoadByteLength[1] = toread[4];
                payLoadByteLength[2] = toread[3];
                payLoadByteLength[3] = toread[2];

                payloadLength = BitConverter.ToInt32(payLoadByteLength, bufferOffset);
                startPayload = 6;
            }
            int mimetypeLength = Convert.ToInt32(toread[1]);

            Byte[] mimeTypeArray = new Byte[mimetypeLength];
            Buffer.BlockCopy(toread, startPayload, mimeTypeArray, 0, mimetypeLength);
            string strMimeTypeType = Encoding.UTF8.GetString(mimeTypeArray, 0, mimetypeLength);

            Byte[] Payload = new Byte[payloadLength];
            Buffer.BlockCopy(toread, startPayload + nAppMimeTypeByteLength, Payload, 0, payloadLength);
            string PayloadString = Encoding.UTF8.GetString(Payload, 0, payloadLength);

            if (m_quickcastDataReceivedCallBackHandler != null)
            {
                NfcData nfcRdData = new NfcData(AppID.QuickCast, Payload, (uint)payloadLength);
                DataReceivedThread(nfcRdData);
            }
          }
            catch (Exception exception)
            {
            }
        }

        //********************************************************************************************//
        // Function to Register for quer yTag info call back
        private int RegisterTagInfoCallback(QueryTagInfoCallbackHandler qeuryTagInfoCallbackHandler)
        {
            // A null handler returns ERROR_UNKNOWN rather than a dedicated code, and the stored
            // handler is left unchanged.
            if (qeuryTagInfoCallbackHandler == null)
            {
                return ERROR_UNKNOWN;
            }

            this.m_queryTagInfoCallbackHandler = qeuryTagInfoCallbackHandler;

            return ERROR_SUCCESS;
        }


        //********************************************************************************************//

        // Publish function
        public int PublishData(AppID appID, PublishTo publishTo, byte[] dataArray, uint len, out long publishID,int timeOutInSeconds = 60)
        {
            // publishID is set to -1 first so every early return and the catch leave the out value
            // at -1; only a complete run overwrites it with the real ID.
            try { 
            // Pulish id
            publishID = -1;

            // Check if signed by Evritra
            if (m_bIsSignedByEvritra == false)
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            // Check Data Length and array length
            if (dataArray.Length != len)
            {
                // Reached when len disagrees with the array length; a null dataArray instead
                // throws at the check above and is reported as ERROR_UNKNOWN by the catch.
                return ERROR_ARRAY_LENGTH_MISMATCH;
            }

            // if proximity device is null return
            if (_proximitydev == null)
            {
                return ERROR_NFC_DEVICE_NOT_FOUND;
            }

            // Intialize the strings
            Byte[] appTypeBytes;

            // switch case for each of the apps
            switch (appID)
            {
                case AppID.QuickDisplay:
                    {
                        appTypeBytes = Encoding.UTF8.GetBytes(strQuickDisplaytypeField);

                        break;
                    }

                case AppID.QuickControl:
                    {
                        appTypeBytes = Encoding.UTF8.GetBytes(strQuickControltypeField);

                        break;
                    }

                case AppID.QuickCast:
                    {
                        appTypeBytes = Encoding.UTF8.GetBytes(strQuickCasttypeField);

                        break;
                    }

                default:
                    return ERROR_INVALID_APP_ID;
            }

            // Construct the NDEF TNF record to publish
            // create a byte array with size of MAX MTU
            int nTotalBytesToPublish = 0;
            bool typeShort = true;
            // Counts the type and payload bytes; the header size is added below depending on
            // record form.
            int nAppMimeTypeByteLength = appTypeBytes.Length + dataArray.Length;

            // Data of at most 255 bytes fits the one-byte length of a short record. Example: a
            // 36-byte type with 100 data bytes gives 3 + 136 = 139 bytes in total, while 300 data
            // bytes switch to a long record of 6 + 336 = 342 bytes.
            if (dataArray.Length <= Byte.MaxValue)
            {

                nTotalBytesToPublish = this.nShortRecord + nAppMimeTypeByteLength;
                typeShort = true;
            }
            else
            {
                nTotalBytesToPublish = this.nLongRecord + nAppMimeTypeByteLength;
                typeShort = false;
            }


            // Max message bytes val[Bytes]
            if (nTotalBytesToPublish > _proximitydev.MaxMessageBytes)
            {
                // The whole encoded record must fit the device's MaxMessageBytes, or nothing is
                // published and no timer is created.
                return ERROR_INPUT_ARRAY_LENGTH_MORETHAN_DEVICE_CAPACITY;
            }

            //**************************************************************************************//
            // Construct message to publish
            Byte[] bytesToPublish = new Byte[nTotalBytesToPublish];

            // Construct the message based on Short of long record
            if (typeShort)
            {
                // In NDEF terms 0xD2 sets Message Begin, Message End and Short Record with TNF 2
                // (media type), so the message holds exactly this one record.
                bytesToPublish[0] = 0xD2; // Term all Type Name Format
                // Convert.ToByte throws OverflowException above 255; the three type strings used
                // here are shorter than that.
                bytesToPublish[1] = Convert.ToByte(appTypeBytes.Length); // Lenght of Mime Type
                bytesToPublish[2] = Convert.ToByte(dataArray.Length); // Length of Payload

                //Add the Byte array for type
                Buffer.BlockCopy(appTypeBytes, 0, bytesToPublish, nShortRecord, appTypeBytes.Length);

                // Add the byte arry for the data
                Buffer.BlockCopy(dataArray, 0, bytesToPublish, nShortRecord + appTypeBytes.Length, dataArray.Length);
            }
            else
            {
                // 0xC2 is the same header without the Short Record flag, so a 4-byte length
                // follows.
                bytesToPublish[0] = 0xC2; // Terminate TNF
                bytesToPublish[1] = Convert.ToByte(appTypeBytes.Length); ; // Length of Mime Type

                // CheckingLength of data bytes
                Byte[] lenByteArray = BitConverter.GetBytes(dataArray.Length);

                // BitConverter.GetBytes follows the machine's byte order; both branches write the
                // length most significant byte first, so 300 becomes 00 00 01 2C at indexes 2 to
                // 5.
                if (BitConverter.IsLittleEndian == true)
                {
                    bytesToPublish[2] = lenByteArray[3];
                    bytesToPublish[3] = lenByteArray[2];
                    bytesToPublish[4] = lenByteArray[1];
                    bytesToPublish[5] = lenByteArray[0];
                }
                else
                {
                    bytesToPublish[2] = lenByteArray[0];
                    bytesToPublish[3] = lenByteArray[1];
                    bytesToPublish[4] = lenByteArray[2];
                    bytesToPublish[5] = lenByteArray[3];
                }


                // Add the Byte array for type
                Buffer.BlockCopy(appTypeBytes, 0, bytesToPublish, nLongRecord, appTypeBytes.Length);

                // Add the byte arry for the data
                Buffer.BlockCopy(dataArray, 0, bytesToPublish, nLongRecord + appTypeBytes.Length, dataArray.Length);
            }

            // Create a message and publish
            var writer = new DataWriter();
            writer.WriteBytes(bytesToPublish);
            // DetachBuffer hands the written bytes over as the IBuffer that PublishBinaryMessage
            // expects.
            IBuffer buffer = writer.DetachBuffer();

            // Message ID for unlisted message
            long pubID = -1;

            switch (publishTo)
            {
                case PublishTo.StaticTag:
                    {
                        // The proximity API keeps a publication active until StopPublishingMessage
                        // is called; MsgTransmittedToTagHandler does that after the first write,
                        // and the timer does it on timeout.
                        pubID = _proximitydev.PublishBinaryMessage("NDEF:WriteTag", buffer, new MessageTransmittedHandler(MsgTransmittedToTagHandler));
                        break;
                    }

                case PublishTo.NfcDevice:
                    {
                        // Peer publications are stopped the same way by
                        // MsgTransmittedToDeviceHandler after the first transmission.
                        pubID = _proximitydev.PublishBinaryMessage("NDEF", buffer, new MessageTransmittedHandler(MsgTransmittedToDeviceHandler));
                        // Toast notification
                        ShowOStoastForQuickCast(dataArray);
                        break;
                    }

                default:
                    // Reached for integers outside the two PublishTo values, before anything has
                    // been published.
                    return ERROR_PUBLISH_TO_INVALID;

            }

            // Create timer
            PublishTimer publishTimer= new PublishTimer(new TimeSpan(0, 0, timeOutInSeconds));

            // The timer object is stored under the publication ID so that CancelPublishData can
            // find and cancel it, and the elapsed handler can report the matching ID.
            publishTimer.msgID = pubID;
            // CreateTimer fires once after the delay, on a thread-pool thread.
            publishTimer.m_timer = ThreadPoolTimer.CreateTimer(new TimerElapsedHandler(publishTimeElapsedHandler), new TimeSpan(0, 0, timeOutInSeconds));
            // Dictionary.Add throws if the ID is already a key; the catch then returns
            // ERROR_UNKNOWN with publishID -1 even though the message was already published.
            dictTimers.Add(pubID, publishTimer);

            m_msgId = pubID;
            // The caller uses this ID to match later callbacks and to call CancelPublishData.
            publishID = m_msgId;
          
            }
            catch (Exception exception)
            {
                // Any exception, including from PublishBinaryMessage or the timer setup, leaves
                // publishID at -1.
                publishID = -1;
                return ERROR_UNKNOWN;
            }

            return ERROR_SUCCESS;
        }

        /// <summary>
        /// Builds and publishes a second NDEF record of type "windows.com/LaunchApp" whose payload
        /// names this package's "App" entry point and carries dataArray as the launch argument. Any
        /// exception, for example from Package.Current when the code is not running in a packaged
        /// app, is swallowed and no record is sent.
        /// </summary>
        private void ShowOStoastForQuickCast(byte[] dataArray)
        {
            try
            {
                // 13 fixed payload bytes: 3 leading bytes, 7 for the platform name, 1 for the
                // app-ID length and 2 for the data length.
                int launchAppFixedByteCount = 13;
                int messageLength = 0;
                bool typeShort = true;

                string appNameShareFile = "App";

                string PackageFamilyName = Package.Current.Id.FamilyName;

                    // The application ID takes the form package family name, "!", then the entry
                    // point name.
                    string ApplicationLaunchID = PackageFamilyName + "!" + appNameShareFile;
                    string LaunchAppType = "windows.com/LaunchApp";

                    byte[] launchAppTypeBytes = Encoding.UTF8.GetBytes(LaunchAppType);
                    byte[] applicationLaunchIDBytes = Encoding.UTF8.GetBytes(ApplicationLaunchID);

                    // Example: a 40-byte application ID and 20 data bytes give 13 + 40 + 20 = 73
                    // payload bytes.
                    int totalMessageLength = launchAppFixedByteCount + applicationLaunchIDBytes.Length + dataArray.Length;

                    Byte[] shareFileNotification = new Byte[totalMessageLength];

                    shareFileNotification[0] = 0x00; // AndroidApp
                    shareFileNotification[1] = 0x01; // Byte variable . 8 bytes
                    // The seven bytes that follow hold the platform name, so this count matches
                    // them.
                    shareFileNotification[2] = 0x07; // Value of Byte variable . windows.com/LaunchApp

                    // Write Winodows String
                    shareFileNotification[3] = 0x57; // W
                    shareFileNotification[4] = 0x69; // i
                    shareFileNotification[5] = 0x6E; // n
                    shareFileNotification[6] = 0x64; // d
                    shareFileNotification[7] = 0x6F; // o
                    shareFileNotification[8] = 0x77; // w
                    shareFileNotification[9] = 0x73; // s

                    // Length of appID
                    shareFileNotification[10] = Convert.ToByte(applicationLaunchIDBytes.Length);

                    // Write the app id
                    Buffer.BlockCopy(applicationLaunchIDBytes, 0, shareFileNotification, 11, applicationLaunchIDBytes.Length);

                    // data length
                    Byte[] lenByteArray = BitConverter.GetBytes(dataArray.Length);

                    // Only the low 16 bits of the data length are written, most significant first,
                    // at indexes 11 + L and 12 + L (L = application ID length); 20 data bytes
                    // become 00 14. The data itself starts at 13 + L.
                    if (BitConverter.IsLittleEndian == true)
                    {
                        shareFileNotification[10 + applicationLaunchIDBytes.Length + 1] = lenByteArray[1];
                        shareFileNotification[10 + applicationLaunchIDBytes.Length + 2] = lenByteArray[0];
                    }
                    else
                    {
                        shareFileNotification[10 + applicationLaunchIDBytes.Length + 1] = lenByteArray[0];
                        shareFileNotification[10 + applicationLaunchIDBytes.Length + 2] = lenByteArray[1];
                    }

                    // Copy the data array
                    Buffer.BlockCopy(dataArray, 0, shareFileNotification, 10 + applicationLaunchIDBytes.Length + 3, dataArray.Length);

                    //****************************************//

                    if (totalMessageLength <= Byte.MaxValue)
                    {
                        // Here the short-record decision uses the whole launch payload, not just
                        // dataArray; with the 73-byte example and the 21-byte type the record is 3
                        // + 21 + 73 = 97 bytes.
                        messageLength = nShortRecord + launchAppTypeBytes.Length + totalMessageLength;
                        typeShort = true;
                    }
                    else
                    {
                        messageLength = nLongRecord + launchAppTypeBytes.Length + totalMessageLength;
                        typeShort = false;
                    }

                    Byte[] bytesToPublish = new Byte[messageLength];

                    if (typeShort == true)
                    {
                        // Same flags as the short media record in PublishData, but TNF 3 (absolute
                        // URI), which carries the launch type string.
                        bytesToPublish[0] = 0xD3; // Term all Type Name Format windows.com/LaunchApp
                        bytesToPublish[1] = Convert.ToByte(launchAppTypeBytes.Length); // Lenght of Mime Type
                        bytesToPublish[2] = Convert.ToByte(totalMessageLength); // Length of Payload

                        //Add the Byte array for type
                        Buffer.BlockCopy(launchAppTypeBytes, 0, bytesToPublish, nShortRecord, launchAppTypeBytes.Length);

                        // Add the byte arry for the data
                        Buffer.BlockCopy(shareFileNotification, 0, bytesToPublish, nShortRecord + launchAppTypeBytes.Length, shareFileNotification.Length);
                    }
                    else
                    {
                        // Long form of the same header; the 4-byte length is written most
                        // significant byte first, as in PublishData.
                        bytesToPublish[0] = 0xC3; // Terminate TNF  
                        bytesToPublish[1] = Convert.ToByte(launchAppTypeBytes.Length);

                        // CheckingLength of data bytes
                        Byte[] totalLenByteArray = BitConverter.GetBytes(totalMessageLength);

                        if (BitConverter.IsLittleEndian == true)
                        {
                            bytesToPublish[2] = totalLenByteArray[3];
                            bytesToPublish[3] = totalLenByteArray[2];
                            bytesToPublish[4] = totalLenByteArray[1];
                            bytesToPublish[5] = totalLenByteArray[0];
                        }
                        else
                        {
                            bytesToPublish[2] = totalLenByteArray[0];
                            bytesToPublish[3] = totalLenByteArray[1];
                            bytesToPublish[4] = totalLenByteArray[2];
                            bytesToPublish[5] = totalLenByteArray[3];
                        }


                        //Add the Byte array for type
                        Buffer.BlockCopy(launchAppTypeBytes, 0, bytesToPublish, nLongRecord, launchAppTypeBytes.Length);

                        // Add the byte arry for the data
                        Buffer.BlockCopy(shareFileNotification, 0, bytesToPublish, nLongRecord + launchAppTypeBytes.Length, shareFileNotification.Length);
                    }

                    var writer = new DataWriter();
                    writer.UnicodeEncoding = Windows.Storage.Streams.UnicodeEncoding.Utf16LE;
                    writer.WriteBytes(bytesToPublish);
                    IBuffer buf = writer.DetachBuffer();

                    // This publication has no timer entry and no caller callback;
                    // MsgTransmittedToOSHandler only stops it after the first transmission.
                    m_launchAppPubId = _proximitydev.PublishBinaryMessage("NDEF", buf, new MessageTransmittedHandler(MsgTransmittedToOSHandler));
                }
                catch (Exception exception)
            {

            }
        }

        private void MsgTransmittedToOSHandler(ProximityDevice proxDev, Int64 msgId)
        {
            try { 
            // Stops the repeating launch-record publication once it has been sent; exceptions are
            // ignored.
            _proximitydev.StopPublishingMessage(msgId);
            }
            catch (Exception exception)
            {
            }
        }

        // Event handler for timeout for Publish data
        private void publishTimeElapsedHandler(ThreadPoolTimer timer)
        {
            // The timer is matched by reference because the handler receives only the
            // ThreadPoolTimer, not the publication ID.
            foreach (KeyValuePair<long, NfcLibWinRT.PublishTimer> entry in dictTimers)
            {
                if (entry.Value.m_timer == timer)
                {
                    // Stop publishing
                    CancelPublishData(entry.Value.msgID);

                    // inform caller
                    if (m_publishDataCallbackHandler != null)
                    {
                        // Reports the publication ID saved with the timer, the same value
                        // PublishData returned to the caller.
                        m_publishDataCallbackHandler(entry.Value.msgID, CALLBACK_PUBLISH_TIME_OUT);
                    }

                    // The entry was removed from the dictionary, stop enumerating
                    break;
                }
            }
        }

        /// <summary>
        /// Same cancel-then-report flow as publishTimeElapsedHandler, for a sender that is itself a
        /// PublishTimer and carries the ID directly.
        /// </summary>
        private void publishTimer_Tick(object sender, object e)
        {
            PublishTimer timer = (PublishTimer)sender;

            CancelPublishData(timer.msgID);

            // inform caller
            if (m_publishDataCallbackHandler != null)
            {
                m_publishDataCallbackHandler(timer.msgID, CALLBACK_PUBLISH_TIME_OUT);
            }
        }

        // Fumction to cancel Publish Data
        public int CancelPublishData(long publishID)
        {
            // Also called internally from the transmitted and timeout handlers, so these checks
            // apply there too; a failure code is ignored by those callers.
            if (m_bIsSignedByEvritra == false)
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            if (_proximitydev == null)
            {
                return ERROR_NFC_DEVICE_NOT_FOUND;
            }

            // Stops the device publication first, then drops its timer so the timeout cannot fire
            // for an ID that is already finished.
            _proximitydev.StopPublishingMessage(publishID);

            StopTimer(publishID);

            return ERROR_SUCCESS;
        }

        /// <summary>
        /// Cancels the pending one-shot timer and removes its entry; an ID with no entry, such as a
        /// second cancel, only runs PrintDictTimersKeys.
        /// </summary>
        private void StopTimer(long publishID)
        {
            try
            {
                PublishTimer timerVal;
                if (dictTimers.TryGetValue(publishID, out timerVal))
                {
                    timerVal.m_timer.Cancel();
                    dictTimers.Remove(publishID);
                }
                else
                {
                    PrintDictTimersKeys();
                }
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Walks the current timer keys without acting on them; exceptions are ignored.
        /// </summary>
        private void PrintDictTimersKeys()
        {
            try
            {
                Dictionary<long, NfcLibWinRT.PublishTimer>.KeyCollection KeyCollection = dictTimers.Keys;
                foreach (long key in KeyCollection)
                {
                }
            }
            catch (Exception exception)
            {
            }
        }

        // Fumction to Query Nfc Tag Info
        public int QueryNfcTagInfo(out NfcTagInfo NfcTagInfo)
        {
            // Stays 0 (ERROR_SUCCESS) only when a writable tag has been reported since the last
            // departure.
            int retVal = 0;
            // Set before any return because an out parameter must be assigned on every path;
            // callers see 0 on every failure.
            NfcTagInfo.MaxWriteableSize = 0;

            // Check if signed by Evritra
            if (m_bIsSignedByEvritra == false)
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            // if proximity device is null return
            if (_proximitydev == null)
            {
                retVal = ERROR_NFC_DEVICE_NOT_FOUND;
            }
            else if (m_TagSize == -1)
            {
                // -1 means no "WriteableTag" message since construction or since the last
                // departure event.
                retVal = ERROR_NFC_TAG_NOT_FOUND_TO_QUERY;
            }
            else
            {
                NfcTagInfo.MaxWriteableSize = m_TagSize;
            }

            return retVal; ;
        }

        // Function to Query NFC Device Info
        public int QueryNfcDeviceInfo(out uint MaxMessageBytes)
        {
            // Assigned first so the out value is 0 on every failure path.
            MaxMessageBytes = 0;

            // Check if signed by Evritra
            if (m_bIsSignedByEvritra == false)
            {
                return ERROR_CALLER_NOT_SIGNED_BY_EVRITRA;
            }

            // if proximity device is null return
            if (_proximitydev == null)
            {
                return ERROR_NFC_DEVICE_NOT_FOUND;
            }
            else
            {
                // The device's per-message limit; PublishData rejects records larger than this.
                MaxMessageBytes = _proximitydev.MaxMessageBytes;
            }

            return ERROR_SUCCESS;
        }

        private byte[] Encrypt(Byte[] dataToEncrypt, string key)
        {
            return null;
        }

        private byte[] Decrypt(Byte[] dataToDecrypt, string key)
        {
            return null;
        }

        /// <summary>
        /// Ends the peer publication after its first transmission and removes its timer, then
        /// reports success with the same ID PublishData returned.
        /// </summary>
        private void MsgTransmittedToDeviceHandler(ProximityDevice proxDev, Int64 msgId)
        {
            CancelPublishData(msgId);

            // inform caller
            if (m_publishDataCallbackHandler != null)
            {
                m_publishDataCallbackHandler(msgId, CALLBACK_PUBLISH_SUCCESS);
            }
        }

        /// <summary>
        /// Same as the device handler, for a publication written to a static tag: stops it, drops
        /// its timer and reports success.
        /// </summary>
        private void MsgTransmittedToTagHandler(ProximityDevice proxDev, Int64 msgId)
        {
            CancelPublishData(msgId);

            // inform caller
            if (m_publishDataCallbackHandler != null)
            {
                m_publishDataCallbackHandler(msgId, CALLBACK_PUBLISH_SUCCESS);
            }
        }

        private void SubscribeCallbackHandler()
        {

        }
    }
}
