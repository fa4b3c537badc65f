/*
 * Keeps a connection alive and detects when it has gone silent. StartHeartBeat launches two
 * background loops that share one CancellationTokenSource. The first loop raises SendHeartBeat
 * with a new check-connection packet every 5 seconds. The second loop checks every 5 seconds how
 * long ago LastHeartBeatComing was last written. Once that gap exceeds 30 seconds, it raises
 * HeartBeatExceptionHappened and cancels the shared source, which ends both loops. After Dispose,
 * StartHeartBeat, StopHeartBeat and LastHeartBeatComing throw ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evritra.ConnectSDK.Transfer
{
    /// <summary>
    /// Used to do the heart beat
    /// </summary>
    internal class HeartBeatManager : IDisposable
    {
        /// <summary>
        /// Interval in milliseconds for both the send loop and the check loop.
        /// </summary>
        private const int HEARTBEATDELAY = 5000;
        /// <summary>
        /// The timeout is this count multiplied by HEARTBEATDELAY: 6 * 5000 / 1000 = 30 seconds in
        /// integer arithmetic.
        /// </summary>
        private const int HEARTBEATMISSTIMES = 6;

        /// <summary>
        /// The source that both loops from the latest StartHeartBeat call capture and poll; it is
        /// replaced on each start.
        /// </summary>
        private CancellationTokenSource HeartBeatToken;

        private bool Disposed = false;

        /// <summary>
        /// The latest heart beat
        /// </summary>
        private DateTime _LastHeartBeatComing;
        internal DateTime LastHeartBeatComing
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("HeartBeatManager", "HeartBeatManager is disposed");
                }
                return _LastHeartBeatComing;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("HeartBeatManager", "HeartBeatManager is disposed");
                }
                _LastHeartBeatComing = value;
            }
        }

        /// <summary>
        /// Notify the heart beat exception
        /// </summary>
        internal event EventHandler<SelnotraPeerSocketExceptionEventArgs> HeartBeatExceptionHappened;
        /// <summary>
        /// notify process packet to send heart beat
        /// </summary>
        internal event EventHandler<Packet> SendHeartBeat;

        /// <summary>
        /// The default DateTime acts as a marker meaning that no timestamp has been taken yet.
        /// </summary>
        internal HeartBeatManager()
        {
            _LastHeartBeatComing = default(DateTime);
        }

        /// <summary>
        /// notify process manager heart beat exception happened
        /// </summary>
        /// <param name="args"></param>
        private void OnHeartBeatExceptionHappened(object sender, SelnotraPeerSocketExceptionEventArgs args)
        {
            // Copying the event to a local means that a concurrent Dispose, which nulls the event,
            // cannot make the invocation hit null between the check and the call.
            EventHandler<SelnotraPeerSocketExceptionEventArgs> handler = this.HeartBeatExceptionHappened;
            if (handler != null)
                handler(sender, args);
        }

        /// <summary>
        /// notify Process Sende Queue send the heart beat packet
        /// </summary>
        /// <param name="args"></param>
        private void OnSendHeartBeat(object sender, Packet args)
        {
            EventHandler<Packet> handler = this.SendHeartBeat;
            if (handler != null)
                handler(sender, args);
        }

        /// <summary>
        /// Start heart beat
        /// </summary>
        internal void StartHeartBeat()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("HeartBeatManager", "HeartBeatManager is disposed");
            }
            // Hands the previous source to the helper before the field is overwritten by the new
            // one.
            CancellationTokenSourceDisposeHelper.TokenDispose(HeartBeatToken);
            // Resetting to the marker makes the new check loop stamp the current time on its first
            // pass instead of comparing against a stale time.
            LastHeartBeatComing = default(DateTime);
            HeartBeatToken = new CancellationTokenSource();
            // Start send the heart beat packet
            CreateSendHeartBeatTask(HeartBeatToken);
            // Start process the heart beat packet
            CreateHandleHeartBeatTask(HeartBeatToken);
        }
        /// <summary>
        /// Stop heart beat
        /// </summary>
        internal void StopHeartBeat()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("HeartBeatManager", "HeartBeatManager is disposed");
            }
            CancellationTokenSourceDisposeHelper.TokenDispose(HeartBeatToken);
        }

        #region Interface Methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Disposed)
            {
                return;
            }

            if (disposing)
            {
                CancellationTokenSourceDisposeHelper.TokenDispose(HeartBeatToken);
            }
            // Dropping the subscribers releases their references and stops any further
            // notifications from this instance.
            HeartBeatExceptionHappened = null;
            SendHeartBeat = null;

            // The flag is set last; a repeated Dispose call returns early at the check above.
            Disposed = true;
        }
        #endregion Interface Methods

        #region Private Methods

        /// <summary>
        /// create the task to send heart beat
        /// </summary>
        private Task CreateSendHeartBeatTask(CancellationTokenSource token)
        {
            return Task.Run(async () =>
            {
                // The loop condition is tested only between 5-second waits.
                while (null != token && !token.IsCancellationRequested)
                {
                    Packet packet = new CommonCommandPacket(PacketType.CheckConnection, ProtocolType.CommandControl);
                    OnSendHeartBeat(this, packet);
                    // The delay takes no token, so after cancellation this loop can run for up to
                    // 5 more seconds before it exits.
                    await Task.Delay(HEARTBEATDELAY);
                }
            }, token.Token);
        }

        /// <summary>
        /// create the task to handle heart beat
        /// </summary>
        private Task CreateHandleHeartBeatTask(CancellationTokenSource token)
        {
            return Task.Run(async () =>
            {
                while (null != token && !token.IsCancellationRequested)
                {
                    // On the first pass the marker is replaced with the current time, so the
                    // 30-second window starts from here rather than from DateTime.MinValue, which
                    // would trip the timeout at once.
                    if (LastHeartBeatComing.CompareTo(default(DateTime)) == 0)
                    {
                        LastHeartBeatComing = DateTime.Now;
                    }
                    else
                    {
                        TimeSpan span = DateTime.Now - LastHeartBeatComing;
                        // Because checks are 5 seconds apart, a silence is reported somewhere
                        // between 30 and 35 seconds after the last write.
                        if (span.TotalSeconds > HEARTBEATMISSTIMES * HEARTBEATDELAY / 1000)
                        {
                            OnHeartBeatExceptionHappened(this, new SelnotraPeerSocketExceptionEventArgs(SocketExceptionType.NetworkException)
                            { Message = "heart beat" });
                            if (null != token && !token.IsCancellationRequested)
                            {
                                // Cancelling the shared source stops the send loop as well, so the
                                // exception event fires at most once per start.
                                token.Cancel();
                            }
                        }
                    }
                    await Task.Delay(HEARTBEATDELAY);
                }
            }, token.Token);
        }
        #endregion Private Methods
    }
}
