// Replacement for Windows.Networking.Sockets over System.Net.Sockets. StreamSocket is itself a TCP
// System.Net.Sockets.Socket, so a caller can use it as one; StreamSocketListener accepts into StreamSockets;
// DatagramSocket sends and receives UDP with broadcast and address reuse on.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using NetSocketError = System.Net.Sockets.SocketError;

namespace Windows.Networking.Sockets
{
    public sealed class StreamSocket : Socket
    {
        StreamAdapter _stream;

        public StreamSocket() : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
        {
        }

        public IInputStream InputStream => Stream;

        public IOutputStream OutputStream => Stream;

        StreamAdapter Stream => _stream ?? (_stream = new StreamAdapter(new NetworkStream(this, false)));

        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            // In this stub, remoteServiceName must be a numeric port: int.Parse throws
            // FormatException on a name such as "http", unlike Windows, which also accepts service
            // names. The socket here is IPv4 only.
            return Task.Factory.FromAsync((callback, state) => BeginConnect(remoteHostName.CanonicalName, int.Parse(remoteServiceName), callback, state), EndConnect, null).AsAsyncAction();
        }

        /// <summary>Runs a bind at once, and hands its outcome on as a finished action.</summary>
        internal static IAsyncAction Done(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask.AsAsyncAction();
            }
            catch (Exception ex)
            {
                return Task.FromException(ex).AsAsyncAction();
            }
        }
    }

    public sealed class StreamSocketListenerConnectionReceivedEventArgs
    {
        internal StreamSocketListenerConnectionReceivedEventArgs(StreamSocket socket)
        {
            Socket = socket;
        }

        public StreamSocket Socket { get; }
    }

    public sealed class StreamSocketListener : IDisposable
    {
        readonly Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        public event TypedEventHandler<StreamSocketListener, StreamSocketListenerConnectionReceivedEventArgs> ConnectionReceived;

        /// <summary>
        /// In this stub the listener binds only to IPv4 and takes only a numeric port. Windows also
        /// binds IPv6, accepts a service name, and picks a free port when the name is empty, which
        /// int.Parse rejects here.
        /// </summary>
        public IAsyncAction BindServiceNameAsync(string localServiceName)
        {
            return StreamSocket.Done(() =>
            {
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _socket.Bind(new IPEndPoint(IPAddress.Any, int.Parse(localServiceName)));
                _socket.Listen(100);
                Accept();
            });
        }

        void Accept()
        {
            var args = new SocketAsyncEventArgs { AcceptSocket = new StreamSocket() };
            args.Completed += (sender, e) => Accepted(e);
            try
            {
                if (!_socket.AcceptAsync(args))
                    Accepted(args);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        void Accepted(SocketAsyncEventArgs args)
        {
            if (args.SocketError != NetSocketError.Success)
                return; // the listener is closed
            Accept();
            ConnectionReceived?.Invoke(this, new StreamSocketListenerConnectionReceivedEventArgs((StreamSocket)args.AcceptSocket));
        }

        public void Dispose() => _socket.Close();
    }

    public sealed class DatagramSocketMessageReceivedEventArgs
    {
        readonly byte[] _data;

        internal DatagramSocketMessageReceivedEventArgs(IPEndPoint remote, byte[] data)
        {
            RemoteAddress = new HostName(remote.Address.ToString());
            RemotePort = remote.Port.ToString();
            _data = data;
        }

        public HostName RemoteAddress { get; }

        public string RemotePort { get; }

        public DataReader GetDataReader() => new DataReader(_data);
    }

    public sealed class DatagramSocket : IDisposable
    {
        readonly Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        bool _bound;
        bool _disposed;

        public DatagramSocket()
        {
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _socket.EnableBroadcast = true;
        }

        public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

        public IAsyncAction BindServiceNameAsync(string localServiceName) => StreamSocket.Done(() => Bind(int.Parse(localServiceName)));

        public IAsyncOperation<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName)
        {
            lock (_socket)
            {
                if (!_bound)
                    Bind(0);
            }
            // IPAddress.Parse takes only a literal address, so a host name throws FormatException
            // here, while Windows resolves host names; the port must also be numeric.
            var remote = new IPEndPoint(IPAddress.Parse(remoteHostName.CanonicalName), int.Parse(remoteServiceName));
            return Task.FromResult<IOutputStream>(new DatagramOutputStream(_socket, remote)).AsAsyncOperation();
        }

        void Bind(int port)
        {
            _socket.Bind(new IPEndPoint(IPAddress.Any, port));
            _bound = true;
            new Thread(Receive) { IsBackground = true }.Start();
        }

        void Receive()
        {
            var buffer = new byte[65536];
            while (!_disposed)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = _socket.ReceiveFrom(buffer, ref remote);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    continue;
                }
                var data = new byte[length];
                Array.Copy(buffer, data, length);
                MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs((IPEndPoint)remote, data));
            }
        }

        public void Dispose()
        {
            _disposed = true;
            _socket.Close();
        }

        sealed class DatagramOutputStream : IOutputStream
        {
            readonly Socket _socket;
            readonly EndPoint _remote;

            internal DatagramOutputStream(Socket socket, EndPoint remote)
            {
                _socket = socket;
                _remote = remote;
            }

            public IAsyncOperation<uint> WriteAsync(IBuffer buffer)
            {
                var data = ((ArrayBuffer)buffer).ToArray();
                return Task.Run(() => (uint)_socket.SendTo(data, _remote)).AsAsyncOperation();
            }

            public IAsyncOperation<bool> FlushAsync() => Task.FromResult(true).AsAsyncOperation();

            public void Dispose()
            {
            }
        }
    }

    public enum SocketErrorStatus
    {
        Unknown = 0,
        OperationAborted = 1,
        ConnectionTimedOut = 3,
        AddressAlreadyInUse = 10,
        ConnectionRefused = 12,
        NetworkIsUnreachable = 13,
        UnreachableHost = 14,
        NetworkIsDown = 15,
        NetworkDroppedConnectionOnReset = 16,
        SoftwareCausedConnectionAbort = 17,
        ConnectionResetByPeer = 18,
        HostIsDown = 19
    }

    public static class SocketError
    {
        /// <summary>The socket status of an HRESULT that wraps a Win32 socket error; Unknown for any other.</summary>
        public static SocketErrorStatus GetStatus(int hresult)
        {
            if ((hresult & 0xFFFF0000) != 0x80070000)
                return SocketErrorStatus.Unknown;
            // The low 16 bits are read as a Winsock code: for example, 0x8007274D gives 10061,
            // ConnectionRefused. In this stub only the codes below are mapped, while Windows gives
            // further statuses, such as HostNotFound, their own values.
            switch ((NetSocketError)(hresult & 0xFFFF))
            {
                case NetSocketError.OperationAborted: return SocketErrorStatus.OperationAborted;
                case NetSocketError.TimedOut: return SocketErrorStatus.ConnectionTimedOut;
                case NetSocketError.AddressAlreadyInUse: return SocketErrorStatus.AddressAlreadyInUse;
                case NetSocketError.ConnectionRefused: return SocketErrorStatus.ConnectionRefused;
                case NetSocketError.NetworkUnreachable: return SocketErrorStatus.NetworkIsUnreachable;
                case NetSocketError.HostUnreachable: return SocketErrorStatus.UnreachableHost;
                case NetSocketError.NetworkDown: return SocketErrorStatus.NetworkIsDown;
                case NetSocketError.NetworkReset: return SocketErrorStatus.NetworkDroppedConnectionOnReset;
                case NetSocketError.ConnectionAborted: return SocketErrorStatus.SoftwareCausedConnectionAbort;
                case NetSocketError.ConnectionReset: return SocketErrorStatus.ConnectionResetByPeer;
                case NetSocketError.HostDown: return SocketErrorStatus.HostIsDown;
                default: return SocketErrorStatus.Unknown;
            }
        }
    }
}
