/*
 * Wraps one static NFC library instance for the QuickControl app ID: it subscribes to incoming
 * data, registers a publish-completion callback, and publishes or re-publishes a payload. The
 * first GetNfcLib access with no instance creates it and runs Initialize, but the constructor and
 * InitNfcInstance only create it, so after either one Initialize must be called directly. Received
 * data reaches mReceiveHandler on a background task with a three-second hold that drops repeated
 * notifications. Publish results go to mPublishHandler and remove their id from the pending list.
 * Close removes the data subscription.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NfcLib;
using System.Threading;


namespace QuickControlCs
{
	public class NfcInterface
	{
        private static NFC mNfcLib = null;
        
        private static NFC GetNfcLib
        {
            get
            {
                if (mNfcLib == null)
                {
                    mNfcLib = new NFC();
                    // The field is set before Initialize runs, so Initialize's own GetNfcLib calls
                    // find an instance and do not recurse.
                    NfcInterface.Initialize();
                }
                return NfcInterface.mNfcLib;
            }
            set { NfcInterface.mNfcLib = value; }
        }

        private const int ERROR_SUCCESS = 0;
        private const int ERROR = -1;

        public static ReceiveHandler mReceiveHandler = null;
        public static PublishHandler mPublishHandler = null;


        /// <summary>
        /// Guards mIsReceiving and serializes the receive handler calls.
        /// </summary>
        private static object lockobj= new object();
        private static bool mIsReceiving = false;
        /// <summary>
        /// Ids of publications that PublishCallback has not yet reported; each Publish cancels all
        /// of them before adding its own.
        /// </summary>
        private static List<long>  mPublishList= new List<long>();
        private static NfcLib.NFC.DataReceivedCallbackHandler mNfclibReceive = null;
        private static NfcLib.NFC.PublishDataCallbackHandler mNfclibPublish = null;
        /// <summary>
        /// The last payload is kept so Publish() without arguments can send it again; data stays
        /// null until Publish(data, len) has run.
        /// </summary>
        private static  PublishData mDataToPublish = new PublishData();
        private class PublishData
        {
            public byte[] data;
            public uint len;
        }

        public delegate void PublishHandler(int publishId, int callbackcode);
        public delegate void ReceiveHandler(byte[] data, uint len);


        public static void InitNfcInstance()
        {
            if(mNfcLib == null)
            {
                mNfcLib = new NFC();
            }
        }

        public NfcInterface()
        {
            if (mNfcLib == null)
            {
                mNfcLib = new NFC();
            }

        }

        public static int Initialize()
        {
            mNfclibReceive = new NFC.DataReceivedCallbackHandler(ReceiveCallback);
            GetNfcLib.SubscribeForData(NFC.AppID.QuickControl, mNfclibReceive);

            mNfclibPublish = new NFC.PublishDataCallbackHandler(PublishCallback);
            GetNfcLib.RegisterPublishDataCallback(mNfclibPublish);

            return (ERROR_SUCCESS);
        }

        public static int Initialize(byte[] data, uint len)
        {
            Initialize();
            Publish(data, len);
            return (ERROR_SUCCESS);
        }

        /// <summary>
        /// The ref parameter is only read; the handler replaces any previous one, and passing null
        /// clears it.
        /// </summary>
        public static void SetReceiveCallback(ref ReceiveHandler handler)
        {
            mReceiveHandler = handler;
        }
        public static void SetPublishCallback(ref PublishHandler handler)
        {
            mPublishHandler = handler;
        }

        public static void Publish(byte[] data, uint len)
        {
            mDataToPublish.data = data;
            mDataToPublish.len = len;
            // Earlier publications are cancelled so only the newest payload is offered; their ids
            // leave the list only in PublishCallback.
            foreach (long id in mPublishList)
            {
                GetNfcLib.CancelPublishData(id);
            }
            long publishId = 0;
            GetNfcLib.PublishData(NFC.AppID.QuickControl, NFC.PublishTo.NfcDevice, data, len, out publishId, 60);
            mPublishList.Add(publishId);           
        }

        public static void Publish()
        {
            foreach (long id in mPublishList)
            {
                GetNfcLib.CancelPublishData(id);
            }
            long publishId = 0;
            GetNfcLib.PublishData(NFC.AppID.QuickControl, NFC.PublishTo.NfcDevice, mDataToPublish.data, mDataToPublish.len, out publishId, 60);
            mPublishList.Add(publishId);

        }

		public static void ReceiveCallback( NFC.AppID appId, byte[] dataArray, uint len )
        {
            lock (lockobj)
            {
                // once a notifier is received, ignore the following notifiers.
                if (mIsReceiving)
                { return; }
                mIsReceiving = true;
            }
            if (appId != NFC.AppID.QuickControl)
            { return; }

            // The task holds lockobj through the handler call and the three-second sleep, so
            // mIsReceiving is cleared only afterwards and any notification arriving in that window
            // returns at the check above.
            Action action = () =>
            {
                lock (lockobj)
                {
                    if (mReceiveHandler != null)
                    {
                        mReceiveHandler(dataArray, len);
                    }
                    // wait(sleep) 3 sec to ignore following notifier , then can receive notifier again
                    Thread.Sleep(3000);
                    mIsReceiving = false;
                }
            };
            // run on a task so the received notifier does not block other processes.
            System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(action);            
            task.Start();
        }

        public static void PublishCallback(long publishId, int CallbackCode)
        {
            if (mPublishHandler != null)
            {
                // The long id is narrowed to int in the default unchecked context, so ids beyond
                // the int range are truncated.
                mPublishHandler((int)publishId, CallbackCode);
            }
            mPublishList.Remove(publishId);
        }

        public static void Close()
        {
            if (mNfcLib != null)
            {
                // Only the data subscription is removed here; the publish callback registration is
                // left as it is.
                mNfcLib.UnSubscribeForData(NFC.AppID.QuickControl);
            }
        }
	}
}
