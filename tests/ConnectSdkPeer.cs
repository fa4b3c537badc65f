using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Evritra.ConnectSDK;
using Evritra.ConnectSDK.Trigger;
using Evritra.SDKCommon;
using GalaSoft.MvvmLight.Ioc;
using static Evritra.Tests.TestEnvironment;

namespace Evritra.Tests
{
    /// <summary>The host's part (its PlatformInformation in SimpleIoc) and a hand-made peer that speaks the SDK's packets.</summary>
    static class ConnectSdkPeer
    {
        public const int QuickCast = (int)SelnotraConnectPort.SelnotraDiscoveryApp_QuickCast;
        public const int QuickControl = (int)SelnotraConnectPort.SelnotraDiscoveryApp_QuickControl;
        public const int QuickDisplay = (int)SelnotraConnectPort.SelnotraDiscoveryApp_QuickDisplay;
        /// <summary>
        /// Packet type codes, found at byte 10 of every packet.
        /// </summary>
        public const ushort Discovery = 301, DiscoveryACK = 302, CheckConnection = 501;
        public static readonly IPAddress PeerAddress = IPAddress.Parse("127.0.0.2");

        static ConnectSdkPeer()
        {
            // A static constructor, so the registration happens once and before the first use of
            // Me or Finder.
            SimpleIoc.Default.Register(() => new PlatformInformation("sdk-test-uid", "sdk-test-host"));
        }

        public static PlatformInformation Me => SimpleIoc.Default.GetInstance<PlatformInformation>();

        public static ISelnotraPeerFinder Finder => SelnotraPeerFinderFactory.GetSelnotraPeerFinderInstance();

        /// <summary>A host disposes the SDK once, at its exit: the factory then hands out a new finder to the next test.</summary>
        public static void ForgetFinder() => typeof(SelnotraPeerFinderFactory).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>Ends the host's finder as a host does, so that the next one is started by this test alone.</summary>
        public static void NewFinder()
        {
            Finder.StopSelnotraPeerDiscovery();
            Finder.Dispose();
            ForgetFinder();
        }

        /// <summary>
        /// Layout: 4-byte marker at 0, length (16-byte header plus body) at 4, type at 10, app port
        /// at 12, body from 16; bytes 8 and 9 stay zero. With no info the length is 16, and the
        /// packet is always 4096 bytes.
        /// </summary>
        public static byte[] Packet(ushort type, uint appPort, PlatformInformation info = null)
        {
            var body = info == null ? new byte[0] : PlatformInformationPacketHelper.GetBytes(info);
            var packet = new byte[4096];
            BitConverter.GetBytes(0xfdfefdfe).CopyTo(packet, 0);
            BitConverter.GetBytes(16 + body.Length).CopyTo(packet, 4);
            BitConverter.GetBytes(type).CopyTo(packet, 10);
            BitConverter.GetBytes(appPort).CopyTo(packet, 12);
            body.CopyTo(packet, 16);
            return packet;
        }

        public static ushort TypeOf(byte[] packet) => BitConverter.ToUInt16(packet, 10);

        public static uint AppPortOf(byte[] packet) => BitConverter.ToUInt32(packet, 12);

        /// <summary>
        /// Reads the body at offset 16 of a 4096-byte packet, the same layout Packet writes.
        /// </summary>
        public static PlatformInformation PlatformInformationOf(byte[] packet) => PlatformInformationPacketHelper.Parse(packet, 4096, 16);

        public static UdpClient Udp(int port)
        {
            var udp = new UdpClient();
            // ReuseAddress lets the peer bind the port the SDK's own discovery socket already
            // holds.
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(PeerAddress, port));
            // A missing packet fails the test with a SocketException after 10 seconds, rather than
            // hanging.
            udp.Client.ReceiveTimeout = 10000;
            return udp;
        }

        public static TcpListener Listen(int port, int backlog = int.MaxValue)
        {
            var listener = new TcpListener(PeerAddress, port);
            // ReuseAddress lets a test listen again on a port that an earlier test's listener has
            // just closed.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start(backlog);
            return listener;
        }

        /// <summary>Reads one whole SDK packet, or null when the other side has closed the link.</summary>
        public static byte[] ReadPacket(Socket socket)
        {
            var packet = new byte[4096];
            // TCP may deliver a packet in pieces, so reading goes on until all 4096 bytes are in;
            // a close partway through also gives null.
            for (int read = 0, n; read < packet.Length; read += n)
                if ((n = socket.Receive(packet, read, packet.Length - read, SocketFlags.None)) == 0)
                    return null;
            return packet;
        }

        /// <summary>Whether something listens on the TCP port (or, for UDP, is bound to it) here, read off /proc/net.</summary>
        public static bool IsBound(int port, bool udp = false) =>
            Sockets(udp ? "/proc/net/udp" : "/proc/net/tcp").Any(f => Port(f[1]) == port && (udp || f[3] == "0A"));

        /// <summary>Whether a TCP connect to the port here is still waiting for its answer (SYN_SENT), read off /proc/net.</summary>
        public static bool IsConnecting(int port) => Sockets("/proc/net/tcp").Any(f => Port(f[2]) == port && f[3] == "02");

        static IEnumerable<string[]> Sockets(string table) =>
            File.ReadAllLines(table).Skip(1).Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>
        /// The port is the hex part after the colon: "0100007F:1F90" gives 8080.
        /// </summary>
        static int Port(string address) => Convert.ToInt32(address.Split(':')[1], 16);

        /// <summary>(Re)starts discovery on the port: a host starts it on one port, so it is stopped first.</summary>
        public static void StartAndWait(int port)
        {
            Finder.StopSelnotraPeerDiscovery();
            Finder.StartSelnotraPeerDiscovery((SelnotraConnectPort)port);
            // Start binds in the background: a TCP listener on the port, a TCP listener on the
            // port below it, and UDP on the port.
            if (!WaitFor(() => IsBound(port) && IsBound(port - 1) && IsBound(port, true)))
                throw new TimeoutException("discovery did not start on " + port);
        }

        /// <summary>Makes the port the SDK's app port, with the SDK's own listeners closed, so that a peer here can listen on it.</summary>
        public static void UseAppPort(int port)
        {
            StartAndWait(port);
            // Only the two TCP listeners are awaited here; the UDP socket is not checked.
            Finder.StopSelnotraPeerDiscovery();
            if (!WaitFor(() => !IsBound(port) && !IsBound(port - 1)))
                throw new TimeoutException("discovery did not stop on " + port);
        }

        public static string Serialize(TriggerExchangeInfo info)
        {
            // A StringWriter writes UTF-16, so the XML declaration names UTF-16, which matches the
            // Encoding.Unicode payload of a trigger record.
            var writer = new StringWriter();
            using (var xml = System.Xml.XmlWriter.Create(writer))
                new DataContractSerializer(typeof(TriggerExchangeInfo)).WriteObject(xml, info);
            return writer.ToString();
        }

        public static TriggerExchangeInfo Deserialize(byte[] ndefRecord)
        {
            // NDEF header: with the short-record flag (0x10) the payload length takes 1 byte and
            // the type starts at 3; otherwise it takes 4 bytes and the type starts at 6. Byte 1 is
            // the type length, and the payload follows the type. A record that carries an ID field
            // is not handled. Example: a short record with a 36-character type has its XML from
            // byte 39.
            int offset = (ndefRecord[0] & 0x10) != 0 ? 3 : 6;
            var xml = Encoding.Unicode.GetString(ndefRecord, offset + ndefRecord[1], ndefRecord.Length - offset - ndefRecord[1]);
            return (TriggerExchangeInfo)new DataContractSerializer(typeof(TriggerExchangeInfo)).ReadObject(System.Xml.XmlReader.Create(new StringReader(xml)));
        }
    }
}
