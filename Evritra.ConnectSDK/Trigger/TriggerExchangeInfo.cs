/*
 * Data contract with an empty namespace, holding the host name, IP settings and supported peer
 * types that two devices exchange to connect. Every property is a DataMember, so renaming one
 * changes the serialized form.
 */
using System.Runtime.Serialization;

namespace Evritra.ConnectSDK.Trigger
{
    [DataContract(Namespace = "")]
    public sealed class TriggerExchangeInfo
    {
        [DataMember]
        public SelnotraPeerType SupportedPeerTypes
        {
            get;
            set;
        }

        [DataMember]
        public string HostName
        {
            get;
            set;
        }

        [DataMember]
        public string IP
        {
            get;
            set;
        }

        [DataMember]
        public string Mask
        {
            get;
            set;
        }

        [DataMember]
        public string Gateway
        {
            get;
            set;
        }

        /// <summary>
        /// True for the reply sent back after receiving the other side's info; receiving false
        /// triggers that reply.
        /// </summary>
        [DataMember]
        public bool IsBack
        {
            get;
            set;
        }
    }
}
