/*
 * Connects a peer-discovery SDK to a caller through static functions that work on integer worker
 * ids. Initialize gets the peer finder, subscribes to its connection requests and starts
 * discovery. Each accepted connection becomes a ConnectSdkWorker, stored in a shared concurrent
 * dictionary under a new non-zero id, and the registered callback receives that id. Send, Read and
 * Close look a worker up by id and hand back socket error codes as plain ints. DisconnectAll and
 * CloseAll tear the workers down, and CloseAll also stops discovery.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Evritra.ConnectSDK;

namespace ConnectSDKInterface
{
	/// <summary>
	/// Receives the id of a worker that has just been added, so the caller can pass it to Send,
	/// Read and Close.
	/// </summary>
	public delegate void ConnectCallback(int workerId);

	public class ConnectSdkInterface
	{
		// Evritra Connect specific objects
		private static ISelnotraPeerFinder mPeerFinder = null;
		/// <summary>
		/// Set by RegisterCallback and cleared by CloseAll; ConnectionRequestedCallback reads it
		/// after releasing mLock.
		/// </summary>
		private static ConnectCallback mCallback = null;
		/// <summary>
		/// Guards the duplicate-socket check and id allocation in ConnectionRequestedCallback;
		/// Send, Read and Close do not take it.
		/// </summary>
		private static object mLock = new object();
		/// <summary>
		/// Next candidate id; zero is skipped because ConnectSdkWorker treats 0 as INVALID_ID.
		/// </summary>
		private static int mWorkerIdCounter = 0;

		private static ConcurrentDictionary<int, ConnectSdkWorker> mWorkerList = new ConcurrentDictionary<int, ConnectSdkWorker>();

		public ConnectSdkInterface()
		{
		}

		#region C interface exports

		/// <summary>
		/// Initializes the connect SDK.
		/// </summary>
		/// <returns>A status code.</returns>
		/// <param name="port">Port.</param>
		public static int Initialize(int port)
		{
			mPeerFinder = SelnotraPeerFinderFactory.GetSelnotraPeerFinderInstance();
			if (mPeerFinder == null)
			{
				Trace.TraceWarning("Connect SDK not initialized.");
				return Constants.ERROR_CONNECTSDK_UNINITIALIZED;
			}

			mPeerFinder.AllowSelnotraDiscoveryUDP = false;
			// Removing before adding keeps a second Initialize call from subscribing the handler
			// twice.
			mPeerFinder.SelnotraPeerConnectionRequested -= ConnectionRequestedCallback;
			mPeerFinder.SelnotraPeerConnectionRequested += ConnectionRequestedCallback;

			// The int port is cast straight to the SDK's port type without a range check here.
			bool success = mPeerFinder.StartSelnotraPeerDiscovery((SelnotraConnectPort)port);
			if (!success)
			{
				Trace.TraceWarning("Cannot start peer discovery.");
				return Constants.ERROR_CONNECTSDK_START;
			}

			Trace.TraceInformation("Connect SDK Interface initialized at port: " + port);
			return Constants.SUCCESS;
		}

		/// <summary>
		/// Registers the connect SDK with the interface for callbacks.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void RegisterCallback(ConnectCallback callback)
		{
			mCallback = callback;
		}

		/// <summary>
		/// Sends data.
		/// </summary>
		/// <returns>The socket error code.</returns>
		/// <param name="data">Data.</param>
		/// <param name="workerId">Worker identifier.</param>
		/// <param name="socketError">Socket error.</param>
		public static int Send(byte[] data, int workerId, out int socketError)
		{
			socketError = 0;
			ConnectSdkWorker worker;
			// An unknown id returns 10001 and leaves socketError at 0.
			if (!mWorkerList.TryGetValue(workerId, out worker) || worker == null)
			{
				Trace.TraceWarning("Worker does not exist: " + workerId);
				return Constants.ERROR_WORKER_DOES_NOT_EXIST;
			}

			int sentBytes = 0;
			var sendResult = worker.Send(data, out sentBytes);
			// The return value is the SocketError as an int, so 0 means the send succeeded.
			socketError = (int)sendResult;
			if (sendResult != SocketError.Success)
			{
				Trace.TraceWarning("Socket error: " + socketError + " (" + socketError + ")");
			}

			return socketError;
		}

		/// <summary>
		/// Read the specified data, workerId and socketError.
		/// </summary>
		/// <param name="data">Data.</param>
		/// <param name="workerId">Worker identifier.</param>
		/// <param name="socketError">Socket error.</param>
		public static int Read(out byte[] data, int workerId, out int socketError)
		{
			socketError = 0;
			// This 480-byte buffer is returned only when the worker is missing; otherwise the
			// worker's Read replaces it.
			data = new byte[Constants.SIZE_ZENDETRA_PACKET];
			ConnectSdkWorker worker;
			if (!mWorkerList.TryGetValue(workerId, out worker) || worker == null)
			{
				Trace.TraceWarning("Worker does not exist: " + workerId);
				return Constants.ERROR_WORKER_DOES_NOT_EXIST;
			}

			int readBytes = 0;
			var readResult = worker.Read(out data, out readBytes);
			// Trims the buffer to the bytes received: 120 bytes read gives a 120-byte array, and a
			// failed read (readBytes 0) gives an empty one.
			Array.Resize(ref data, readBytes);
			socketError = (int)readResult;
			if (readResult != SocketError.Success)
			{
				Trace.TraceWarning("Socket error: " + socketError.ToString() + " (" + socketError + ")");
			}

			return socketError;
		}

		/// <summary>
		/// Closes the worker (not the entire SDK).
		/// </summary>
		/// <param name="workerId">Worker identifier.</param>
		public static void Close(int workerId)
		{
			ConnectSdkWorker worker;
			if(!mWorkerList.TryGetValue(workerId, out worker) || worker == null)
			{
				return;
			}

			// Close errors are only logged, so the worker is still removed from the dictionary.
			try
			{
				Trace.TraceInformation("Closing worker id: " + workerId);
                worker.Close();
			}
			catch (Exception e)
			{
				Trace.TraceWarning(e.ToString());
			}

			ConnectSdkWorker result = null;
			int tryCount = 0;
			// TryRemove fails when the id is already gone, so a concurrent removal leads to 20
			// tries with a 100 ms pause each, about two seconds, before the warning below.
			while (!mWorkerList.TryRemove(workerId, out result) && tryCount < 20)
			{
			    Trace.TraceWarning("Failed to remove worker[" + workerId + "] attempts = " + tryCount);
			    tryCount++;
			    Thread.Sleep(100);
			}

		    if (tryCount >= 20)
		    {
                Trace.TraceWarning("Limit reached, Failed to remove worker + " + workerId);
            }

		}

		/// <summary>
		/// Closes the connect SDK.
		/// </summary>
		public static void CloseAll()
		{
			//disconnect all sessions
			DisconnectAll();

			// Cleared before the handler is removed, so a request arriving in between adds a
			// worker but notifies nobody.
			mCallback = null;

			if (mPeerFinder != null)
			{
				mPeerFinder.SelnotraPeerConnectionRequested -= ConnectionRequestedCallback;
				mPeerFinder.StopSelnotraPeerDiscovery();
			}
		    mCallback = null;
		}

		/// <summary>
		/// Disconnects current session.
		/// </summary>
		public static void DisconnectAll()
		{
			// A ConcurrentDictionary can be enumerated while it changes; a worker added during
			// this loop may be missed by Close but is still dropped by Clear.
			foreach (KeyValuePair<int, ConnectSdkWorker> pair in mWorkerList)
			{
				if (pair.Value != null)
				{
					try
					{
						Trace.TraceInformation("Disconnecting worker worker: " + pair.Key);
						pair.Value.Close();
					}
					catch (Exception e)
					{
						Trace.TraceWarning(e.ToString());
					}
				}
			}
			// mWorkerIdCounter is not reset, so ids issued after this keep counting up.
			mWorkerList.Clear();
		}        

        #endregion // C interface exports

		/// <summary>
		/// Connection request callback.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		private static void ConnectionRequestedCallback(object sender, SelnotraPeerConnectionRequestedEventArgs args)
		{
			int workerId = 0;
			ConnectSdkWorker worker;
			lock (mLock)
			{
				// Sockets are compared by reference; a request for a socket that is already held
				// is ignored and the callback is not invoked.
				foreach(KeyValuePair<int, ConnectSdkWorker> pair in mWorkerList)
				{
					if(pair.Value.Socket == args.Socket)
					{
						Trace.TraceWarning("Socket already exists");
						return;
					}
				}

				Trace.TraceInformation("Received connection request: ");
				Trace.TraceInformation("PeerType: " + args.PeerType);
				Trace.TraceInformation("Local endpoint: " + args.Socket.LocalEndPoint);
				Trace.TraceInformation("Remote endpoint: " + args.Socket.RemoteEndPoint);

				// With counter 0 the loop moves to 1; if 1 is taken it moves to 2, which is
				// assigned, and the counter becomes 3.
				while(mWorkerIdCounter == 0 || mWorkerList.ContainsKey(mWorkerIdCounter))
				{
					mWorkerIdCounter++; //increment until a valid worker Id is found
				}
				workerId = mWorkerIdCounter;
				mWorkerIdCounter++;
				worker = new ConnectSdkWorker(args, workerId);
				mWorkerList.TryAdd(workerId, worker);

				Trace.TraceInformation("Adding worker: " + workerId);
			}

			// Runs after the lock is released, so the callback does not hold mLock while it
			// executes.
			if (mCallback != null)
			{
				mCallback(workerId);
			}
		}
	}

	#region Helper structs and classes 

    /// <summary>
    /// Holds the three unsigned values passed to IOControl with IOControlCode.KeepAliveValues:
    /// on/off flag, idle time and probe interval, defaulting to on, 2000 and 500.
    /// </summary>
    public class KeepAliveValues 
    {
        public const UInt32 KEEPALIVE_ON = 1;
        public const UInt32 KEEPALIVE_OFF = 0;
        public const UInt32 DEFAULT_TIME = 2000;
        public const UInt32 DEFAULT_INTERVAL = 500;

        public UInt32 OnOff;
        public UInt32 KeepAliveTime;
        public UInt32 KeepAliveInterval;

        public KeepAliveValues()
        {
            OnOff = KEEPALIVE_ON;
            KeepAliveTime = DEFAULT_TIME;
            KeepAliveInterval = DEFAULT_INTERVAL;
        }

        public KeepAliveValues(bool isOn, UInt32 time, UInt32 interval)
        {
            if(isOn)
            {
                OnOff = KEEPALIVE_ON;
            }
            else
            {
                OnOff = KEEPALIVE_OFF;
            }
            KeepAliveTime = time;
            KeepAliveInterval = interval;
        }

        /// <summary>
        /// Returns 12 bytes in the order OnOff, time, interval, in machine byte order; the defaults
        /// on a little-endian machine give 01 00 00 00 D0 07 00 00 F4 01 00 00.
        /// </summary>
        public List<byte> GetBytes()
        {
            List<byte> returnList = new List<byte>();
            var bytes = BitConverter.GetBytes(OnOff);
            returnList.AddRange(bytes);
            bytes = BitConverter.GetBytes(KeepAliveTime);
            returnList.AddRange(bytes);
            bytes = BitConverter.GetBytes(KeepAliveInterval); 
            returnList.AddRange(bytes);
            
            return returnList;
        }
    }

	/// <summary>
	/// Wraps one accepted connection; the socket and peer type are read from the stored event
	/// arguments, and the worker counts as invalid when its id is 0 or the socket is null.
	/// </summary>
	public class ConnectSdkWorker
	{
		private SelnotraPeerConnectionRequestedEventArgs mConnectionArgs;
		private object mLockObj = new object();

		private SelnotraPeerConnectionRequestedEventArgs ConnectionArguments { get { return mConnectionArgs; } }
		public Socket Socket { get { return (ConnectionArguments == null ? null : ConnectionArguments.Socket); } }
		public SelnotraPeerType PeerType { get { return (ConnectionArguments == null ? SelnotraPeerType.Unkonwn : ConnectionArguments.PeerType); } }

		/// <summary>
		/// Read and Send return NotInitialized for a worker with this id, and Close sets the id to
		/// it after closing the socket.
		/// </summary>
		public const int INVALID_ID = 0;
		private int mId;
		public int ID { get { return mId; } private set { mId = value; } }

		public ConnectSdkWorker(SelnotraPeerConnectionRequestedEventArgs connectionArgs, int id)
		{
			mConnectionArgs = connectionArgs;
			mId = id;
		}

		/// <summary>
		/// Receives data from the Connect SDK
		/// </summary>
		/// <returns>The socket error code.</returns>
		/// <param name="data">Data.</param>
		public SocketError Read(out byte[] data, out int readBytes)
		{
			// Read and Send share this lock, so a send on the same worker waits while a receive is
			// blocked.
			lock (mLockObj)
			{
				readBytes = 0;
				data = new byte[Constants.SIZE_ZENDETRA_PACKET];
				if (ID == INVALID_ID || Socket == null)
				{
					return SocketError.NotInitialized;
				}

				try
				{
					// At most 480 bytes are taken per call; larger messages need further Read
					// calls.
					readBytes = Socket.Receive (data);

		            // Keep-alive settings are applied after every receive, and any failure is
		            // ignored, so the read still reports Success.
		            try
		            {
		                var keepAliveInfo = new KeepAliveValues();
		                // A 4-byte output buffer for IOControl.
		                var output = BitConverter.GetBytes(0);

		                Socket.IOControl(IOControlCode.KeepAliveValues, keepAliveInfo.GetBytes().ToArray(), output);
		            }
		            catch(Exception)
		            {

		            }
				}
                catch (SocketException  e)
				{
					return e.SocketErrorCode;
				}
				catch (Exception)
				{
					return SocketError.SocketError;
				}
		        return SocketError.Success;
			}
		}

		/// <summary>
		/// Send the specified data.
		/// </summary>
		/// <returns>The socket error code.</returns>
		/// <param name="data">Data.</param>
		public SocketError Send(byte[] data, out int sentBytes)
		{
			lock (mLockObj)
			{
				sentBytes = 0;
				if (ID == INVALID_ID || Socket == null)
				{
					return SocketError.NotInitialized;
				}

				try
				{
					sentBytes = Socket.Send (data);
				}
                catch (SocketException e)
				{
					return e.SocketErrorCode;
				}
				catch (Exception)
				{
					return SocketError.SocketError;
				}
				return SocketError.Success;
			}
		}

		/// <summary>
		/// Closes this worker.
		/// </summary>
		public void Close ()
		{
			// Close does not take mLockObj; after the socket closes the id becomes 0, so later
			// Read, Send or Close calls return early.
			if (ID == INVALID_ID || Socket == null)
			{
				return;
			}

			try
			{
                if (Socket != null)
                {
                    Socket.Close();					
                    ID = INVALID_ID;
                }

			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Status codes returned by the interface functions, kept apart from the SocketError values
	/// that Send and Read also return.
	/// </summary>
	sealed class Constants
	{
		//Codes returned by Read()
		public const int    SUCCESS                        = 0;
		public const int ERROR_CONNECTSDK_UNINITIALIZED	   = 9001;
		public const int ERROR_CONNECTSDK_START			   = 9002;
		public const int ERROR_CONNECTSDK_CALLBACK		   = 9003;
		public const int ERROR_WORKER_DOES_NOT_EXIST	   = 10001;

		/// <summary>
		/// Receive buffer size, and so the largest number of bytes one Read returns.
		/// </summary>
		public const int SIZE_ZENDETRA_PACKET = 480;

		public Constants ()
		{
		}
	}
	#endregion
}
