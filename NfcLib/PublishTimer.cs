/*
 * A System.Timers timer built with an interval in milliseconds that also carries a settable
 * message ID.
 */
using System.Timers;

namespace NfcLib
{
    class PublishTimer : Timer
    {
        public PublishTimer(int interval):base(interval)
        {
        }
        /// <summary>
        /// 消息ID
        /// </summary>
        public long msgID
        {
            get;
            set;
        }
    }
}
