using System.Timers;

namespace NfcLib
{
    class MyTimer : Timer
    {
        public MyTimer(int interval):base(interval)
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
