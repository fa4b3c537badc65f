/*
 * Holds two small data types: a wrapper with a thread-pool timer and message ID, and a record
 * pairing an AppID with a byte buffer and its length.
 */
using static NfcLibWinRT.NFC;
using System;
using Windows.System.Threading;

namespace NfcLibWinRT
{
    class PublishTimer
    {
        public ThreadPoolTimer m_timer;
        public PublishTimer(TimeSpan interval)
        {
        }
        public long msgID
        {
            get;
            set;
        }
    }

    class NfcData
    {
        public AppID m_appId;
        public byte[] m_dataArray;
        public uint m_len;

        /// <summary>
        /// Keeps the caller's array reference, not a copy, so later changes to it show here; len is
        /// stored as passed, apart from the array's own length.
        /// </summary>
        public NfcData(AppID appId, byte[] dataArray, uint len)
        {
            m_appId = appId;
            m_dataArray = dataArray;
            m_len = len;
        }
    }
}
