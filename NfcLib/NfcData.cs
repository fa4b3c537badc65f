/*
 * Bundles an application identifier with a data buffer and a separately stored length, keeping the
 * references passed in.
 */
using System;

namespace NfcLib
{
    class NfcData
    {
        public NFC.AppID m_appId;  //应用
        public byte[] m_dataArray;  //数据
        public UInt32 m_len;   //数据长度
        public NfcData(NFC.AppID appId, byte[] dataArray, UInt32 len)
        {
            m_appId = appId;
            this.m_dataArray = dataArray;
            this.m_len = len;
        }
    }
}
