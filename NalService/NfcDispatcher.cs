/*
 * Runs as a background process, one per session, that listens for NFC proximity messages of one
 * MIME type and turns each into a command-line launch of an external application. Main refuses to
 * start a second copy in the same session, builds an NfcDispatcher, then blocks. The dispatcher
 * subscribes through the default proximity device, and it re-subscribes or releases that device as
 * arrival and removal notifications come in. Each message is parsed as an NDEF record, and its
 * payload is wrapped in an NfcData and handed to a new thread. That thread finds the application's
 * path in the registry and starts it with the payload as an argument, or shows a message box if it
 * is missing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using Microsoft.Win32;
using System.Windows;
using NFPdriverInterface;


namespace NalService
{
    public class NfcDispatcher
    {
        /// <summary>
        /// Current default proximity device, or null while none is present; the constructor and the
        /// device notification handler replace it.
        /// </summary>
        private ProximityDevice _proximitydev;
        /// <summary>
        /// NDEF MIME message types; Subscribe registers only the share type, so only
        /// TapAndShareMsgReceivedHandler is wired to a device.
        /// </summary>
        private string strTapAndDisplaytypeField = "NDEF:MIME.application/vnd.evritra.quickdisplay";
        private string strTapAndControltypeField = "NDEF:MIME.application/vnd.evritra.quickcontrol";
        private string strTapAndSharetypeField = "NDEF:MIME.application/vnd.evritra.quickcast";
        private string strConnectSDKtypeField = "NDEF:MIME.application/vnd.evritra.connectsdk";
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE whose default value is read as the full path of the
        /// executable to launch.
        /// </summary>
        private string strQuickCastAppPathRegKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\QuickCast.exe";
        private string strQuickCastNotFound = "QuickCast application is not found in this machine. \nPlease install and try again.";
        public  NfcDispatcher()
        {
            // If no device is present yet, nothing is subscribed here; a later arrival
            // notification subscribes instead.
            _proximitydev = ProximityDevice.GetDefault();
            if (null == _proximitydev)
            {
                Trace.WriteLine("NAL : NFC device not found");
            }
            else
            {
                Trace.WriteLine("NAL : NFC device found " + _proximitydev.DeviceId);
                Subscribe();
            }
            // The handler delegate is kept in a field, so it stays referenced for as long as the
            // dispatcher does.
            m_nfcDevNotifyHandler = new NfcDeviceEventHandler(NfcDeviceNotificationHandler);
            m_DeviceNotify.RegisterNfcDeviceNotification(m_nfcDevNotifyHandler);

        }
        NfcDeviceNotify m_DeviceNotify = new NfcDeviceNotify();
        NfcDeviceEventHandler m_nfcDevNotifyHandler = null;

        /// <summary>
        /// bAdded true means a device arrived: the default device is fetched again and subscribed.
        /// False releases the old device and clears the field, so the next arrival starts from a
        /// fresh device.
        /// </summary>
        private void NfcDeviceNotificationHandler(bool bAdded)
        {
            Trace.WriteLine("NAL: NfcLib Nfc device notitification handler " + bAdded.ToString());
            if (bAdded)
            {
                _proximitydev = ProximityDevice.GetDefault();
                if (null == _proximitydev)
                {
                    Trace.WriteLine("NAL: NfcLib Nfc device notitification handler ERROR_NFC_DEVICE_NOT_FOUND");
                }
                else
                {
                    Subscribe();
                }
            }
            else
            {
                if (_proximitydev != null)
                {
                    _proximitydev.Dispose();
                }
                _proximitydev = null;
            }
        }

        /// <summary>
        /// ref byte passes the address of a single byte, so a caller passes the first element of
        /// its array and gives the byte count separately.
        /// </summary>
        [DllImport("NalClient.dll")]
        public static extern void SubmitData(AppID appid, ref byte DataByteArray, uint DataByteArrayLength);

        public void DoWork()
        {
            Trace.WriteLine("NAL: NFCserivce NFCDISPATCH DOWORK called");
        }

        public void UnSubscribeForReceiveDataCallbackHandler()
        {
            Trace.WriteLine("NAL: NFC UnSubscribeForReceiveDataCallbackHandler entry");
        }

        long m_quickcastSubscribeID = -1;
       

        /// <summary>
        /// Assumes _proximitydev is non-null; both callers check this first. The returned
        /// subscription ID is not kept.
        /// </summary>
        private void Subscribe()
        {
            _proximitydev.SubscribeForMessage(strTapAndSharetypeField, new MessageReceivedHandler(TapAndShareMsgReceivedHandler));
        }

     

        private void TapAndDisplayMsgReceivedHandler(ProximityMessage proxMsg)
        {
            byte[] sourceByteArray = new byte[proxMsg.Data.Length];
            Buffer.BlockCopy(proxMsg.Data, 0, sourceByteArray, 0, proxMsg.Data.Length);

            // BitArray numbers bits from the least significant bit of byte 0, so index 4 is mask
            // 0x10 of the NDEF header, the short-record (SR) flag.
            BitArray ba = new BitArray(sourceByteArray);

            bool shortform = ba.Get(4);
            // Byte 1 of an NDEF record is the type length.
            int typelength = Convert.ToInt32(sourceByteArray[1]);

            int payloadlength = -1;
            int currentNDEFDataOffset = -1;

            if (shortform)
            {
                // Short record: one length byte, so the type starts at offset 3. Example: header
                // 0xD2, type length 5, payload length 3 puts the type at bytes 3..7 and the
                // payload at 8..10.
                payloadlength = Convert.ToInt32(sourceByteArray[2]);
                currentNDEFDataOffset = 3;
            }
            else
            {
                // Long record: bytes 2..5 hold a big-endian 32-bit length; they are reversed for
                // BitConverter. Example: 00 00 01 00 gives 256, and the type starts at offset 6.
                byte[] length = new byte[4];

                length[0] = sourceByteArray[5];
                length[1] = sourceByteArray[4];
                length[2] = sourceByteArray[3];
                length[3] = sourceByteArray[2];

                payloadlength = BitConverter.ToInt32(length, 0);
                currentNDEFDataOffset = 6;
            }

            // Uses the type-length byte, so dataID receives the type field; the decoded string is
            // not used further.
            int IDlength = Convert.ToInt32(sourceByteArray[1]);
            Byte[] dataID = new Byte[IDlength];
            Buffer.BlockCopy(sourceByteArray, currentNDEFDataOffset, dataID, 0, IDlength);
            String stringIDResult = System.Text.Encoding.UTF8.GetString(dataID, 0, IDlength);

            Byte[] data = new Byte[payloadlength];
            // The payload is taken directly after the type field; no ID length byte is read in
            // this handler.
            Buffer.BlockCopy(sourceByteArray, currentNDEFDataOffset + typelength, data, 0, payloadlength);
            String stringDataResult = System.Text.Encoding.UTF8.GetString(data, 0, payloadlength);
            Trace.WriteLine("NAL : Application type is TapToDisplay");
            Trace.WriteLine("NAL : data in string format = " + stringDataResult);
            NfcData nfcData = new NfcData(AppID.TapToDisplay, data, (uint)payloadlength);
            // The record goes to a new thread so the message callback returns without waiting on
            // the launch or on a message box.
            Thread DataReceivedThreadInstance = new Thread(DataReceivedThread);
            DataReceivedThreadInstance.Start(nfcData);
        }

        private void TapAndControlMsgReceivedHandler(ProximityMessage proxMsg)
        {
            byte[] sourceByteArray = new byte[proxMsg.Data.Length];
            Buffer.BlockCopy(proxMsg.Data, 0, sourceByteArray, 0, proxMsg.Data.Length);

            BitArray ba = new BitArray(sourceByteArray);

            bool shortform = ba.Get(4);
            int typelength = Convert.ToInt32(sourceByteArray[1]);

            int payloadlength = -1;
            int currentNDEFDataOffset = -1;

            if (shortform)
            {
                payloadlength = Convert.ToInt32(sourceByteArray[2]);
                currentNDEFDataOffset = 3;
            }
            else
            {
                byte[] length = new byte[4];

                length[0] = sourceByteArray[5];
                length[1] = sourceByteArray[4];
                length[2] = sourceByteArray[3];
                length[3] = sourceByteArray[2];

                payloadlength = BitConverter.ToInt32(length, 0);
                currentNDEFDataOffset = 6;
            }

            int IDlength = Convert.ToInt32(sourceByteArray[1]);
            Byte[] dataID = new Byte[IDlength];
            Buffer.BlockCopy(sourceByteArray, currentNDEFDataOffset, dataID, 0, IDlength);
            String stringIDResult = System.Text.Encoding.UTF8.GetString(dataID, 0, IDlength);

            Byte[] data = new Byte[payloadlength];
            Buffer.BlockCopy(sourceByteArray, currentNDEFDataOffset + typelength, data, 0, payloadlength);
            String stringDataResult = System.Text.Encoding.UTF8.GetString(data, 0, payloadlength);

            Trace.WriteLine("NAL : Application type is TapToControl");
            Trace.WriteLine("NAL : data in string format = " + stringDataResult);
            NfcData nfcData = new NfcData(AppID.TapToControl, data, (uint)payloadlength);
            Thread DataReceivedThreadInstance = new Thread(DataReceivedThread);
            DataReceivedThreadInstance.Start(nfcData);

        }

        private void TapAndShareMsgReceivedHandler(ProximityMessage proxMsg)
        {
            // Any exception from a short or malformed record, such as an out-of-range index or a
            // negative long-form length, is logged and the message is dropped.
            try
            {
                byte[] sourceByteArray = new byte[proxMsg.Data.Length];
                Buffer.BlockCopy(proxMsg.Data, 0, sourceByteArray, 0, proxMsg.Data.Length);

                BitArray ba = new BitArray(sourceByteArray);

                bool shortform = ba.Get(4);
                int typelength = Convert.ToInt32(sourceByteArray[1]);

                int payloadlength = -1;
                int currentNDEFDataOffset = -1;

                if (shortform)
                {
                    payloadlength = Convert.ToInt32(sourceByteArray[2]);
                    currentNDEFDataOffset = 3;
                }
                else
                {
                    byte[] length = new byte[4];

                    length[0] = sourceByteArray[5];
                    length[1] = sourceByteArray[4];
                    length[2] = sourceByteArray[3];
                    length[3] = sourceByteArray[2];

                    payloadlength = BitConverter.ToInt32(length, 0);
                    currentNDEFDataOffset = 6;
                }
                // IL flag: an ID length byte follows the lengths, and the ID the type
                int recordIDlength = ((sourceByteArray[0] & 0x08) != 0) ? sourceByteArray[currentNDEFDataOffset++] : 0;

                int IDlength = Convert.ToInt32(sourceByteArray[1]);
                Byte[] dataID = new Byte[IDlength];
                Buffer.BlockCopy(sourceByteArray, currentNDEFDataOffset, dataID, 0, IDlength);
                String stringIDResult = System.Text.Encoding.UTF8.GetString(dataID, 0, IDlength);

                Byte[] data = new Byte[payloadlength];
                // Payload follows the type and the optional ID. Example: offset 3 with IL set
                // reads the ID length from byte 3 and moves the offset to 4; with type length 5
                // and ID length 2, the payload starts at byte 11.
                Buffer.BlockCopy(sourceByteArray, currentNDEFDataOffset + typelength + recordIDlength, data, 0, payloadlength);
                String stringDataResult = System.Text.Encoding.UTF8.GetString(data, 0, payloadlength);
                Trace.WriteLine("NAL : Application type is TapToShare");
                NfcData nfcData = new NfcData(AppID.TapToShare, data, (uint)payloadlength);
                Thread DataReceivedThreadInstance = new Thread(DataReceivedThread);
                DataReceivedThreadInstance.Start(nfcData);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("NAL: NfcLib quickcast warning " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on its own thread per message and takes an NfcData boxed as object. Only TapToShare
        /// leads to any action; the other IDs fall through. Exceptions, including a failed process
        /// start, are logged here.
        /// </summary>
        private void DataReceivedThread(object obj)
        {
            try
            {
                NfcData nfcData = (NfcData)obj;
                switch (nfcData.m_appId)
                {
                    case AppID.TapToDisplay:
                        break;

                    case AppID.TapToControl:
                        break;

                    case AppID.TapToShare:
                        // All double quotes are stripped before the payload is wrapped in quotes,
                        // so it stays one argument. Example: payload ab"cd becomes nfc "abcd".
                        string strPayload = System.Text.Encoding.UTF8.GetString(nfcData.m_dataArray, 0, (int)nfcData.m_len).Replace("\"", string.Empty);
                        string strArgs = "nfc \"" + strPayload + "\"";
                        QuickCastlaunch(strArgs);
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("NAL: NfcLib DataReceivedThread warning " + ex.Message);
            }
        }

        /// <summary>
        /// True while the not-found message box is open; other message threads skip showing a
        /// second box until it closes.
        /// </summary>
        bool m_bMsgBoxShown = false;

        private void QuickCastlaunch(string strArgs)
        {
            // A missing key, a missing default value, or a path to a file that does not exist all
            // leave bMessageBoxShow true and lead to the message box.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(strQuickCastAppPathRegKey);
            bool bMessageBoxShow = true;
            if (key != null)
            {
                object obj = key.GetValue(null); //returns default
                string strQuickCastAppPath = null;
                if (obj != null)
                {
                    if (File.Exists(obj.ToString()))
                    {
                        bMessageBoxShow = false;
                        strQuickCastAppPath = obj.ToString();
                        // Process.Start throws on failure; the exception rises to
                        // DataReceivedThread's catch.
                        Process.Start(strQuickCastAppPath, strArgs);
                    }
                }
                key.Close();
            }
            if (bMessageBoxShow && !m_bMsgBoxShown)
            {
                // The flag is set before the box is shown and cleared after it closes; the box
                // blocks this thread until the user dismisses it.
                m_bMsgBoxShown = true;
                ShowQuickCastNotFound();
                m_bMsgBoxShown = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowQuickCastNotFound()
        {
            MessageBox.Show(strQuickCastNotFound);
        }
    }

    /// <summary>
    /// Carrier passed as the single object argument of Thread.Start; m_len is the number of payload
    /// bytes to decode from m_dataArray.
    /// </summary>
    internal class NfcData
    {
        public AppID m_appId;
        public Byte[] m_dataArray;
        public uint m_len;
        public NfcData(AppID appId, Byte[] dataArray, uint len)
        {
            m_appId = appId;
            m_dataArray = dataArray;
            m_len = len;
        }
    }

    internal class Program
    {
        /// <summary>
        /// Main waits on this event after creating the dispatcher; the dispatcher's callbacks do
        /// the work while the main thread waits.
        /// </summary>
        static AutoResetEvent event_WaitForAppExit = new AutoResetEvent(false);
        static void Main(string[] args)
        {
            Trace.WriteLine("Nal : Service entry");
            int count = 0;
            // Lists every process with this executable's name, the current one included, so one
            // entry means no other copy is running.
            Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if(processes.Length > 1)
            {
                Process currentProcess = Process.GetCurrentProcess();
                // Counts copies in this session only, itself included. Example: two copies in
                // session 1 and one in session 2 give the session 1 copy a count of 2, so it
                // exits, and the session 2 copy a count of 1, so it runs.
                for(int index = 0; index < processes.Length; index++)
                {
                    if(processes[index].SessionId == currentProcess.SessionId)
                    {
                        count++;
                    }
                }
            }
            if(count > 1)
            {
            Trace.WriteLine("Nal : Service already Nal service is running");
                return;
            }

            // The dispatcher subscribes to the device and registers for device notifications in
            // its constructor, so no further call is needed before waiting.
            NfcDispatcher dispatcher = new NfcDispatcher();
            Trace.WriteLine("Nal : Service waiting for app to exit");
            event_WaitForAppExit.WaitOne();
            Trace.WriteLine("Nal : Service exit");
        }
    }

    /// <summary>
    /// Int-backed values that tag each NfcData and are passed by value in the SubmitData interop
    /// signature.
    /// </summary>
    public enum AppID : int
    {
        TapToDisplay = 0,
        TapToControl = 1,
        TapToShare = 2,
    }
}
