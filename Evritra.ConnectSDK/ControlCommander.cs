/*
 * Runs one peer connection. A connection comes in either through a listening socket or from a
 * dial-out, and it takes effect when a socket is assigned to LiveSocket. That assignment starts
 * the heartbeat and two background loops that share a cancellation token: one reads fixed-size
 * blocks from the socket, and one writes queued packets to it. Received command-control packets
 * pass through HandleDataFromSocket into a receive queue. A third loop, started in the
 * constructor, drains that queue and raises ControlCommandReceived. Socket errors in the loops or
 * the heartbeat are reported through SocketException.
 */
using System;
using System.Threading.Tasks;
using Evritra.ConnectSDK.Transfer;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Evritra.SDKCommon;
using Evritra.ConnectSDK.Control;
using System.Threading;
   
   namespace Evritra.ConnectSDK
{

    internal partial class ControlCommander: IDisposable
    {     
        #region Field&&Propety
        /// <summary>
        /// Assigning this property replaces the connection. The old loops are cancelled, the old
        /// socket is disposed, and then the heartbeat and fresh read and write loops are started
        /// for the new socket. Both accessors throw ObjectDisposedException once Dispose has run.
        /// </summary>
        public StreamSocket LiveSocket
        {
            get
            {
                if (Disposed)
                {
                    Logger.Log("Throw a disposed exception when get.", LOGSEVERITY.ERROR);
                    throw new ObjectDisposedException("ControlCommander", "ControlCommander is disposed");
                }

                return _LiveSocket;
            }
            set
            {
                if (Disposed)
                {
                    Logger.Log("Throw a disposed exception when set.", LOGSEVERITY.ERROR);
                    throw new ObjectDisposedException("ControlCommander", "ControlCommander is disposed");
                }

                // Cancelling before disposing matters: when the old socket closes under the old
                // loops, their catch blocks see the cancelled token and return quietly instead of
                // raising SocketException.
                SocketToken?.Cancel();
                LiveSocketDispose();
                if (value != null)
                {
                    _LiveSocket = value;
                    // Heartbeat packets reach the wire through the control send queue, which the
                    // write loop drains.
                    HeartBeatManager.StartHeartBeat();
                   
                    //read thread
                    SocketToken = new CancellationTokenSource();
                    CreateReadPacketFromSocketTask(SocketToken);
                    //write thread
                    CreateWritePacketToSocketTask(SocketToken);

                }
                else
                {
                    // A null value only tears down the previous socket; no loops or heartbeat are
                    // started.
                    Logger.Log("null of socket setting.");
                }
            }
        }
        /// <summary>
        /// Poll interval in milliseconds, used when a queue is empty.
        /// </summary>
        private const int DELAY = 10;
		#endregion
        #region Events
        public event EventHandler<ControlCommandEventArgs> ControlCommandReceived;
        public event EventHandler<SelnotraPeerSocketExceptionEventArgs> SocketException;
        #endregion 
        StreamSocketListener _connectListener { get; set; }
        private StreamSocket _LiveSocket { get; set; }
        private HeartBeatManager HeartBeatManager { get; set; }
        /// <summary>
        /// Recreated for every assigned socket, while CommandHandleToken lasts for the lifetime of
        /// the object.
        /// </summary>
        CancellationTokenSource SocketToken;
        CancellationTokenSource CommandHandleToken;
        private PacketQueueManager PacketQueueManager;
        private bool Disposed;
        #region Public&&Internal Methods
        /// <summary>
        /// Any exception here is logged and not rethrown, so a failure leaves the fields that come
        /// after the failing step null.
        /// </summary>
        public ControlCommander()
        {
            #region Init Socket

            try
            {
                Logger.Log("PacketQueueManager Init");
                //queue
                PacketQueueManager = new PacketQueueManager();
                //handle control packet listen
                Logger.Log("CommandHandleToken Init");
                CommandHandleToken = new CancellationTokenSource();
                Logger.Log("CreateHandleCommandPacketTask Init");
                CreateHandleCommandPacketTask(CommandHandleToken);
                Logger.Log("CreateHandleMessagePacketTask Init");
                #endregion
                Logger.Log("HeartBeatManager Init");
                //heart beat init;
                HeartBeatManager = new HeartBeatManager();
                // Heartbeat failures go through the same teardown path as read and write failures.
                HeartBeatManager.HeartBeatExceptionHappened += new EventHandler<SelnotraPeerSocketExceptionEventArgs>(OnSocketException);
                HeartBeatManager.SendHeartBeat += HeartBeatManager_SendHeartBeat;
                Logger.Log("ControlCommander exit");
            }
            catch (Exception ex)
            {
                Logger.Log("ControlCommander Exception : " + ex.Message);
            }
        }

     
        #region Tasks
        private Task CreateReadPacketFromSocketTask(CancellationTokenSource token) {

            return Task.Run(async () =>
            {
                try
                {
                    int nSize = Packet.BufferSize;
                    byte[] buffer = new byte[nSize];
                    while (!token.IsCancellationRequested)
                    {
                        // A zero-length read means the peer closed the stream. It is turned into
                        // an exception so that it takes the same reporting path as socket errors.
                        if ((await LiveSocket.InputStream.ReadAsync(buffer.AsBuffer(), (uint)nSize, InputStreamOptions.None)).Length == 0) throw new System.IO.EndOfStreamException();
                        await HandleDataFromSocket(buffer);
                    }
                }
                catch (Exception ex)
                {
                    // A cancelled token means the teardown was intended (a socket replacement or
                    // an error in the sibling loop), so nothing is reported.
                    if (token.IsCancellationRequested) return;
                    // An HResult that maps to no socket status (Unknown) is reported as
                    // LocalIOException. Any recognised socket status is reported as
                    // NetworkException, which also stops the heartbeat and drops the socket in
                    // OnSocketException.
                    SocketErrorStatus status = SocketError.GetStatus(ex.HResult);
                    Logger.Log("CreateReadPacketFromSocketTask, ex = " + ex.Message + ", status = " + status, LOGSEVERITY.ERROR);
                    OnSocketException(this, new SelnotraPeerSocketExceptionEventArgs(status == SocketErrorStatus.Unknown ? SocketExceptionType.LocalIOException : SocketExceptionType.NetworkException));
                    // Cancels the shared token so the write loop stops too, and the write loop's
                    // own catch then returns without a second report.
                    token.Cancel();
                }              
            }, token.Token);
        }
      
        private Task CreateWritePacketToSocketTask(CancellationTokenSource token)
        {

            // Sends at most one packet per iteration, in the priority order chosen by
            // TryGetPacket.
            return Task.Run(async () =>
            {
                try
                {
                    using (DataWriter writer = new DataWriter(LiveSocket.OutputStream))
                    {
                        while (!token.IsCancellationRequested)
                        {                       
                            Packet packet = null;                      
                            if (TryGetPacket(out packet) == false){
                                // When all three send queues are empty, the loop waits DELAY ms
                                // and then checks again.
                                await Task.Delay(DELAY);
                                continue;
                            }
                            writer.WriteBytes(packet.GetBytes());
                            // WriteBytes only buffers inside the writer; StoreAsync is what pushes
                            // the bytes to the socket.
                            await writer.StoreAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (token.IsCancellationRequested) return;
                    SocketErrorStatus status = SocketError.GetStatus(ex.HResult);
                    Logger.Log("CreateWritePacketToSocketTask, ex = " + ex.Message + ", status = " + status, LOGSEVERITY.ERROR);
                    OnSocketException(this, new SelnotraPeerSocketExceptionEventArgs(status == SocketErrorStatus.Unknown ? SocketExceptionType.LocalIOException : SocketExceptionType.NetworkException));
                    token.Cancel();
                }
              
            }, token.Token);
        }

        /// <summary>
        /// Keeps running while CommandHandleToken is not cancelled, whichever socket is live, so
        /// packets already queued are handled across reconnects.
        /// </summary>
        private Task CreateHandleCommandPacketTask(CancellationTokenSource token)
        {

            return Task.Run(async () =>
            {
                while (token.IsCancellationRequested == false)
                {
                    if (PacketQueueManager.IsControlPacketReceiveQueueAvailable)
                    {
                        Packet packet = PacketQueueManager.DequeueControlPacketReceiveQueue();
                        // HandleControlPacket catches its own exceptions, which matters because
                        // this loop has no try/catch and would otherwise end on the first bad
                        // packet.
                        HandleControlPacket(packet);
                    }
                    else
                    {
                        await Task.Delay(DELAY);
                    }
                 
                }
         }, token.Token);

        }
        #endregion
        #region Init Socket
        /// <summary>
        /// init listen socket
        /// </summary>
        /// <param name="nPortNumber">port</param>
        public void InitLocalSocket(int nPortNumber)
        {
            try
            {
                // The listener is reused if one already exists, and a new one is created after
                // UnInitLocalSocket.
                if (_connectListener == null)
                {
                    _connectListener = new StreamSocketListener();
                }
                _connectListener.ConnectionReceived += StreamSocketListener_ConnectionReceived;
                // Blocks until the bind finishes. The port goes in as a service-name string (8080
                // becomes "8080"), and a bind failure is logged and rethrown to the caller.
                _connectListener.BindServiceNameAsync(nPortNumber.ToString()).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Log("Init Local Socket exception: " + ex.Message, LOGSEVERITY.ERROR);
                throw;
            }
        }

        /// <summary>
        /// Stops accepting new connections only; a socket that is already live is left running.
        /// </summary>
        public void UnInitLocalSocket()
        {
            if (_connectListener != null)
            {
                _connectListener.Dispose();
                _connectListener = null;
            }
        }

        private void StreamSocketListener_ConnectionReceived(StreamSocketListener sender, StreamSocketListenerConnectionReceivedEventArgs args)
        {
            try
            {
                // Each accepted connection goes through the LiveSocket setter, so a second
                // incoming connection replaces and closes the first. After Dispose, the setter
                // throws and that exception is logged here.
                LiveSocket = args.Socket;

            }
            catch (Exception ex)
            {
                Logger.Log("Listen connecting exception:" + ex.Message, LOGSEVERITY.ERROR);
            }
        }
      
        #endregion

        #region Connet
        /// <summary>
        /// create a connection to peer 
        /// </summary>
        /// <param name="ipAddress">target ip address </param>
        /// <param name="nPort">port </param>
        /// <returns></returns>
        public IAsyncOperation<StreamSocket> CreateConnection(string ipAddress, int nPort)
        {
            // Resolves to the connected socket, which is also the new LiveSocket. On any failure
            // the socket is disposed and the task resolves to null rather than faulting.
            return Task.Run(async () =>
            {
                HostName targetHostName = null;
                StreamSocket targetSocket = null;
                try
                {
                    targetHostName = new HostName(ipAddress);
                    targetSocket = new StreamSocket();
                    await targetSocket.ConnectAsync(targetHostName, nPort.ToString());
                    // Starts the heartbeat and the read and write loops; if this throws (for
                    // example after Dispose), the catch below disposes the freshly connected
                    // socket.
                    LiveSocket = targetSocket;
                    Logger.Log("Connect to heartbeat peer ,IP=" + ipAddress);
                }
                catch (Exception ex)
                {
                    if (targetSocket != null)
                    {
                        targetSocket.Dispose();
                        targetSocket = null;
                    }
                    Logger.Log("Connect to heatbeat peerinfoexception with msg: " + ex.Message, LOGSEVERITY.ERROR);
                }

                return targetSocket;
            }).AsAsyncOperation();
        }
        #endregion 

        #region DisConnect
        /// <summary>
        /// disconnect to peer
        /// </summary>
        /// <returns></returns>
        public bool DisConnect()
        {
            try
            {
                if (_LiveSocket != null)
                {
                    _LiveSocket.Dispose();
                    _LiveSocket = null;
                }

                Logger.Log("Disconnect to peer");
            }
            catch (Exception ex)
            {
                Logger.Log("ControlCommander DisConnect exception:" + ex.Message, LOGSEVERITY.ERROR);
            }
            return true;
        }
        #endregion
        #endregion

        #region Private Methods
        #region On Event
        private void OnSocketException(object sender, SelnotraPeerSocketExceptionEventArgs args)
        {
            // Copying the delegate to a local keeps an unsubscribe on another thread from nulling
            // it between the check and the call.
            var temp = SocketException;
            // With no subscribers, nothing happens, including the teardown below.
            if (temp != null)
            {
                Logger.Log("Got transfer exception, type=" + args.ExceptionType + ", name=" + args.FileName + ", message=" + args.Message);
                temp(sender, args);

                // Only network errors stop the heartbeat and drop the socket. LocalIOException is
                // passed to subscribers, and the heartbeat and socket are left in place.
                if (args.ExceptionType == SocketExceptionType.NetworkException)
                {
                    // Each teardown step swallows its own exception so that the other step still
                    // runs.
                    try
                    {
                        HeartBeatManager.StopHeartBeat();
                    }
                    catch { }

                    try
                    {
                        if (_LiveSocket != null)
                        {
                            _LiveSocket.Dispose();
                            _LiveSocket = null;
                        }
                    }
                    catch { }
                }
            }
        }
        #endregion
        #region HandleControlPacket
        private void HandleControlPacket(Packet packet)
        {
            try
            {
                Logger.Log("HandleControlPacket, packet type=" + packet.Header.Type);

                IControlCommand ctrlCommand = null;

                var type = packet.Header.Type;
                // Only the header type is used to build the command; the packet body is not read
                // here.
                ctrlCommand = new ControlCommand(type.ParseControlCommandType());
                OnControlCommandReceived(this, new ControlCommandEventArgs(ctrlCommand));              
               
            }
            catch (Exception ex)
            {
                Logger.Log("HandleControlPacket, Exception=" + ex.Message);
            }
        }

        private void HeartBeatManager_SendHeartBeat(object sender, Packet e)
        {
            // Heartbeats go into the control queue, which TryGetPacket checks first, so they go
            // ahead of queued message and data packets.
            PacketQueueManager.EnqueueControlPacketSendQueue(e);
        }

        #endregion
        #region HandleFromSocket
        internal async Task HandleDataFromSocket(byte[] buffer)
        {
            // The first PacketHeader.ByteCount bytes are parsed as the header, and everything
            // after them is copied out as content. For example, with a BufferSize of 1024 and a
            // ByteCount of 16, content gets 1008 bytes starting at offset 16.
            var header = PacketHeader.Parse(buffer);
            var content = new byte[Packet.BufferSize - PacketHeader.ByteCount];
            Array.Copy(buffer, PacketHeader.ByteCount, content, 0, Packet.BufferSize - PacketHeader.ByteCount);//从content的长度来看，这里把从socket中读取的数据进行了截取。
            await HandleDataFromSocket(header, content);
        }
    
        internal async Task HandleDataFromSocket(PacketHeader header, byte[] buffer)
        {
            Packet packet;
            // Packets of any other protocol are dropped without notice.
            if (header.Protocol == ProtocolType.CommandControl)
            {
                packet = null;
                try
                {
                    // A parse failure is swallowed and leaves packet null, so a malformed block is
                    // dropped instead of ending the read loop.
                    packet = CommonCommandPacket.Parse(header, buffer);

                }
                catch
                {
                }

                if (packet != null)
                {
                    // The header flag must equal Packet.Flag; packets that fail this check are
                    // discarded.
                    if (packet.Header.Flag == Packet.Flag)
                    {
                        PacketQueueManager.EnqueueControlPacketReceiveQueue(packet);

                    }
                }

            }
        }
        #endregion

        #region TryGetPacket
        /// <summary>
        /// Dequeues one packet by priority: control, then message, then data. For example, if both
        /// a control packet and a data packet are waiting, the control packet goes first, and data
        /// goes out only when the control and message queues are both empty. Returns false, with
        /// packet set to null, when nothing is queued.
        /// </summary>
        internal bool TryGetPacket(out Packet packet)
        {
            bool res;
            if (PacketQueueManager.IsControlPacketSendQueueAvailable)
            {
                packet = PacketQueueManager.DequeueControlPacketSendQueue();
                res = true;
            }
            else if (PacketQueueManager.IsMessagePacketSendQueueAvailable)
            {
                packet = PacketQueueManager.DequeueMessagePacketSendQueue();
                res = true;
            }
            else if (PacketQueueManager.IsDataPacketSendQueueAvailable)
            {
                packet = PacketQueueManager.DequeueDataPacketSendQueue();
                res = true;
            }
            else
            {
                packet = null;
                res = false;
            }

            return res;
        }
        #endregion

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so disposal runs once.
            if (Disposed)
            {
                return;
            }

            if (disposing)
            {
                // Releases the per-socket token and the lifetime token of the command handling
                // loop.
                CancellationTokenSourceDisposeHelper.TokenDispose(SocketToken);
                CancellationTokenSourceDisposeHelper.TokenDispose(CommandHandleToken);
                //stop heart beat
                HeartBeatManager.Dispose();

                LiveSocketDispose();
            }

            // Clearing the events drops references to subscribers, and it happens in both the
            // disposing and the non-disposing path.
            ControlCommandReceived = null;
            SocketException = null;

            // From this point on, both accessors of LiveSocket throw ObjectDisposedException.
            Disposed = true;
        }

        /// <summary>
        /// Disposes the socket but leaves the field pointing at it. The setter overwrites the field
        /// when it receives a new value, and Dispose stops further access through the Disposed
        /// check.
        /// </summary>
        private void LiveSocketDispose()
        {
            if (_LiveSocket != null)
            {
                _LiveSocket.Dispose();
            }
        }
        #endregion
    }
}
