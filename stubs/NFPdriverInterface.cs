// Stand-in for NFPdriverInterface, the NFC driver interface of the NFC dispatcher service (006): one simulated
// radio, always present. ProximityDevice.Tap is its only input: a peer device touching it with an NDEF message.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NFPdriverInterface
{
    public delegate void MessageReceivedHandler(ProximityMessage message);

    public delegate void NfcDeviceEventHandler(bool bAdded);

    public sealed class ProximityMessage
    {
        internal ProximityMessage(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public sealed class ProximityDevice : IDisposable
    {
        static readonly ProximityDevice Radio = new ProximityDevice();

        readonly Dictionary<long, KeyValuePair<string, MessageReceivedHandler>> _subscriptions = new Dictionary<long, KeyValuePair<string, MessageReceivedHandler>>();
        long _lastId;

        public static ProximityDevice GetDefault() => Radio;

        public string DeviceId => "SimulatedNfpRadio";

        public long SubscribeForMessage(string messageType, MessageReceivedHandler messageReceivedHandler)
        {
            lock (this)
            {
                _subscriptions.Add(++_lastId, new KeyValuePair<string, MessageReceivedHandler>(messageType, messageReceivedHandler));
                return _lastId;
            }
        }

        public void Dispose()
        {
            lock (this) _subscriptions.Clear();
        }

        /// <summary>A peer device touches the radio: its NDEF message goes to the subscriptions for its type.</summary>
        public static void Tap(byte[] ndefMessage)
        {
            var type = Windows.Networking.Proximity.ProximityDevice.NdefType(ndefMessage);
            List<MessageReceivedHandler> receivers;
            lock (Radio)
                receivers = Radio._subscriptions.Values.Where(s => s.Key == type).Select(s => s.Value).ToList();
            foreach (var receiver in receivers)
                receiver(new ProximityMessage(ndefMessage));
        }
    }

    public sealed class NfcDeviceNotify
    {
        /// <summary>The simulated radio never comes or goes, so the handler is never called.</summary>
        public void RegisterNfcDeviceNotification(NfcDeviceEventHandler handler)
        {
        }
    }
}
