// Stand-in for Windows.Networking.Proximity. The NFC radio: GetDefault() gives one simulated radio that keeps the
// subscriptions and publications made on it; ProximityDevice.Tap and TapWriteableTag are its only input, a peer
// device or a writeable tag touching the radio. WiFi Direct (PeerFinder): this machine has no such radio, so no
// discovery type is supported and a search finds nobody.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace Windows.Networking.Proximity
{
    public delegate void MessageReceivedHandler(ProximityDevice sender, ProximityMessage message);

    public delegate void MessageTransmittedHandler(ProximityDevice sender, long messageId);

    public delegate void DeviceArrivedEventHandler(ProximityDevice sender);

    public delegate void DeviceDepartedEventHandler(ProximityDevice sender);

    public sealed class ProximityMessage
    {
        internal ProximityMessage(byte[] data)
        {
            Data = data.AsBuffer();
        }

        public IBuffer Data { get; }
    }

    public sealed class ProximityDevice
    {
        static readonly ProximityDevice Radio = new ProximityDevice();

        readonly Dictionary<long, KeyValuePair<string, MessageReceivedHandler>> _subscriptions = new Dictionary<long, KeyValuePair<string, MessageReceivedHandler>>();
        readonly Dictionary<long, Tuple<string, byte[], MessageTransmittedHandler>> _publications = new Dictionary<long, Tuple<string, byte[], MessageTransmittedHandler>>();
        long _lastId;

#pragma warning disable CS0067 // the simulated radio is always there
        public event DeviceArrivedEventHandler DeviceArrived;
        public event DeviceDepartedEventHandler DeviceDeparted;
#pragma warning restore CS0067

        public static ProximityDevice GetDefault() => Radio;

        public static string GetDeviceSelector() => "System.Devices.InterfaceClassGuid:=\"{FB3842CD-9E2A-4F83-8FCC-4B0761139AE9}\"";

        public string DeviceId => "SimulatedNfcRadio";

        public uint MaxMessageBytes => 10240;

        public long SubscribeForMessage(string messageType, MessageReceivedHandler messageReceivedHandler)
        {
            lock (this)
            {
                _subscriptions.Add(++_lastId, new KeyValuePair<string, MessageReceivedHandler>(messageType, messageReceivedHandler));
                return _lastId;
            }
        }

        public void StopSubscribingForMessage(long subscriptionId)
        {
            lock (this) _subscriptions.Remove(subscriptionId);
        }

        public long PublishBinaryMessage(string messageType, IBuffer message, MessageTransmittedHandler messageTransmittedHandler)
        {
            lock (this)
            {
                _publications.Add(++_lastId, Tuple.Create(messageType, ((ArrayBuffer)message).ToArray(), messageTransmittedHandler));
                return _lastId;
            }
        }

        public void StopPublishingMessage(long messageId)
        {
            lock (this) _publications.Remove(messageId);
        }

        /// <summary>A peer device touches the radio: its NDEF message (none when null) goes to the subscriptions
        /// for its type, and every publication for a device ("NDEF") is transmitted to it.</summary>
        /// <returns>The bytes of the publications transmitted.</returns>
        public static IList<byte[]> Tap(byte[] ndefMessage) => Radio.Touch(ndefMessage == null ? null : NdefType(ndefMessage), ndefMessage, "NDEF");

        /// <summary>A writeable tag of the given size touches the radio: "WriteableTag" subscriptions learn its size,
        /// and every publication for a tag ("NDEF:WriteTag") is written to it.</summary>
        public static IList<byte[]> TapWriteableTag(int writeableSize) => Radio.Touch("WriteableTag", BitConverter.GetBytes(writeableSize), "NDEF:WriteTag");

        /// <summary>The subscription type that an NDEF message answers to: "NDEF:MIME.type" for a MIME record.</summary>
        internal static string NdefType(byte[] record)
        {
            int typeOffset = 2 + ((record[0] & 0x10) != 0 ? 1 : 4) + ((record[0] & 0x08) != 0 ? 1 : 0);
            return (record[0] & 0x07) == 2 ? "NDEF:MIME." + Encoding.ASCII.GetString(record, typeOffset, record[1]) : "NDEF";
        }

        IList<byte[]> Touch(string messageType, byte[] message, string publicationType)
        {
            List<MessageReceivedHandler> receivers;
            List<KeyValuePair<long, Tuple<string, byte[], MessageTransmittedHandler>>> transmitted;
            lock (this)
            {
                receivers = _subscriptions.Values.Where(s => messageType != null && (s.Key == messageType || (s.Key == "NDEF" && messageType.StartsWith("NDEF"))))
                    .Select(s => s.Value).ToList();
                transmitted = _publications.Where(p => p.Value.Item1 == publicationType).ToList();
            }
            foreach (var receiver in receivers)
                receiver(this, new ProximityMessage(message));
            foreach (var publication in transmitted)
                publication.Value.Item3?.Invoke(this, publication.Key);
            return transmitted.Select(p => p.Value.Item2).ToList();
        }
    }

    [Flags]
    public enum PeerDiscoveryTypes : uint
    {
        None = 0,
        Browse = 1
    }

    public enum TriggeredConnectState
    {
        PeerFound = 0,
        Listening = 1,
        Connecting = 2,
        Completed = 3,
        Canceled = 4,
        Failed = 5
    }

    public sealed class PeerInformation
    {
        public string DisplayName { get; }
    }

    public sealed class ConnectionRequestedEventArgs
    {
        public PeerInformation PeerInformation { get; }
    }

    public static class PeerFinder
    {
        public static bool AllowBluetooth { get; set; }

        public static bool AllowWiFiDirect { get; set; }

        public static string DisplayName { get; set; }

        public static PeerDiscoveryTypes SupportedDiscoveryTypes => PeerDiscoveryTypes.None;

#pragma warning disable CS0067 // no peer can ask without a radio
        public static event TypedEventHandler<object, ConnectionRequestedEventArgs> ConnectionRequested;
#pragma warning restore CS0067

        public static void Start()
        {
        }

        public static void Stop()
        {
        }

        public static IAsyncOperation<IReadOnlyList<PeerInformation>> FindAllPeersAsync() =>
            Task.FromResult<IReadOnlyList<PeerInformation>>(new PeerInformation[0]).AsAsyncOperation();

        public static IAsyncOperation<StreamSocket> ConnectAsync(PeerInformation peerInformation) =>
            Task.FromException<StreamSocket>(new InvalidOperationException("There is no WiFi Direct radio.")).AsAsyncOperation();
    }
}
