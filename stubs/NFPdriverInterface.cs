// Stand-in for NFPdriverInterface, the NFC driver interface of the NFC dispatcher service (006): one simulated
// radio. Its inputs: ProximityDevice.Tap, a peer device touching it with an NDEF message, and
// NfcDeviceNotify.Notify, the driver reporting the radio removed or attached again.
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
        static event NfcDeviceEventHandler Handlers;

        public void RegisterNfcDeviceNotification(NfcDeviceEventHandler handler)
        {
            Handlers += handler;
        }

        /// <summary>The radio is removed (false) or attached again (true): every registered handler hears it.</summary>
        public static void Notify(bool bAdded)
        {
            Handlers?.Invoke(bAdded);
        }
    }
}
