using System.Collections.Generic;

namespace Evritra.ConnectSDK.Transfer
{
    /// <summary>
    /// manage the message queue
    /// </summary>
    internal class PacketQueueManager
    {
        /// <summary>
        /// data packet queue max count
        /// </summary>
        private const int DATAPACKETQUEUEMAXCOUNT = 1000;
        /// <summary>
        /// package send queue
        /// </summary>
        private Queue<Packet> DataPacketSendQueue;
        /// <summary>
        /// control packet send queue
        /// </summary>
        private Queue<Packet> ControlPacketSendQueue;
        /// <summary>
        /// message packet send queue
        /// </summary>
        private Queue<Packet> MessagePacketSendQueue;
        /// <summary>
        /// package receive queue
        /// </summary>
        private Queue<Packet> DataPacketReceiveQueue;
        /// <summary>
        /// control packet receive queue
        /// </summary>
        private Queue<Packet> ControlPacketReceiveQueue;
        /// <summary>
        /// message packet receive queue
        /// </summary>
        private Queue<Packet> MessagePacketReceiveQueue;

        /// <summary>
        /// constructor the queue
        /// </summary>
        internal PacketQueueManager()
        {
            // The capacity only presizes the buffer. The queue grows past 1000, so the limit holds
            // only when callers check IsDataPacketSendQueueFill before they enqueue.
            DataPacketSendQueue = new Queue<Packet>(DATAPACKETQUEUEMAXCOUNT);
            // Control and message queues have no cap and start at the default capacity.
            ControlPacketSendQueue = new Queue<Packet>();
            MessagePacketSendQueue = new Queue<Packet>();
            DataPacketReceiveQueue = new Queue<Packet>(DATAPACKETQUEUEMAXCOUNT);
            ControlPacketReceiveQueue = new Queue<Packet>();
            MessagePacketReceiveQueue = new Queue<Packet>();
        }
        /// <summary>
        /// Judge whether the package send queue available
        /// </summary>
        internal bool IsDataPacketSendQueueFill
        {
            get
            {
                // Becomes true once Count reaches 1000; at 999 one more packet still fits. A null
                // queue also reads as full, so nothing gets added to it.
                bool ret = null == DataPacketSendQueue || !(DataPacketSendQueue.Count < DATAPACKETQUEUEMAXCOUNT);
                return ret;
            }
        }

        /// <summary>
        /// Judge whether the package receive queue available
        /// </summary>
        internal bool IsDataPacketReceiveQueueFill
        {
            get
            {
                // The same rule as the send side, applied to the receive queue: full at 1000 or
                // when the queue is null.
                bool ret = null == DataPacketReceiveQueue || !(DataPacketReceiveQueue.Count < DATAPACKETQUEUEMAXCOUNT);
                return ret;
            }
        }

        /// <summary>
        /// Judge whether the package send queue available
        /// </summary>
        internal bool IsDataPacketSendQueueAvailable
        {
            get
            {
                // Count is read here without taking the lock. A true result can be stale by the
                // time a following Dequeue takes the lock.
                return null != DataPacketSendQueue && DataPacketSendQueue.Count > 0;
            }
        }

        /// <summary>
        /// Judge whether the control send queue available
        /// </summary>
        internal bool IsControlPacketSendQueueAvailable
        {
            get
            {
                return null != ControlPacketSendQueue && ControlPacketSendQueue.Count > 0;
            }
        }

        /// <summary>
        /// Judge whether the message send queue available
        /// </summary>
        internal bool IsMessagePacketSendQueueAvailable
        {
            get
            {
                return null != MessagePacketSendQueue && MessagePacketSendQueue.Count > 0;
            }
        }

        /// <summary>
        /// Judge whether the package receive queue available
        /// </summary>
        internal bool IsDataPacketReceiveQueueAvailable
        {
            get
            {
                return null != DataPacketReceiveQueue && DataPacketReceiveQueue.Count > 0;
            }
        }

        /// <summary>
        /// Judge whether the control receive queue available
        /// </summary>
        internal bool IsControlPacketReceiveQueueAvailable
        {
            get
            {
                return null != ControlPacketReceiveQueue && ControlPacketReceiveQueue.Count > 0;
            }
        }

        /// <summary>
        /// Judge whether the message receive queue available
        /// </summary>
        internal bool IsMessagePacketReceiveQueueAvailable
        {
            get
            {
                return null != MessagePacketReceiveQueue && MessagePacketReceiveQueue.Count > 0;
            }
        }

        /// <summary>
        /// Add package to the send queue
        /// </summary>
        internal void EnqueueDataPacketSendQueue(Packet packet)
        {
            // All six queues share the one lock on this instance, so an operation on any queue
            // waits for an operation on any other.
            lock (this)
            {
                // There is no size check here. The queue keeps growing even when
                // IsDataPacketSendQueueFill is true.
                DataPacketSendQueue.Enqueue(packet);
            }
        }

        /// <summary>
        /// Remove package to the send queue
        /// </summary>
        internal Packet DequeueDataPacketSendQueue()
        {
            Packet ret;
            lock (this)
            {
                // Queue.Dequeue throws InvalidOperationException when the queue is empty, so check
                // IsDataPacketSendQueueAvailable first. Packets come out in the order they were
                // enqueued.
                ret = DataPacketSendQueue.Dequeue();
            }

            return ret;
        }

        /// <summary>
        /// Clear the package send queue
        /// </summary>
        internal void DataPacketSendQueueClear()
        {
            lock (this)
            {
                // Discards every queued packet and reports nothing about what was dropped.
                DataPacketSendQueue.Clear();
            }
        }

        /// <summary>
        /// Add control packet to the send queue
        /// </summary>
        internal void EnqueueControlPacketSendQueue(Packet packet)
        {
            lock (this)
            {
                ControlPacketSendQueue.Enqueue(packet);
            }
        }

        /// <summary>
        /// Remove control packet to the send queue
        /// </summary>
        internal Packet DequeueControlPacketSendQueue()
        {
            Packet ret;
            lock (this)
            {
                // Throws when the queue is empty, so check IsControlPacketSendQueueAvailable
                // first.
                ret = ControlPacketSendQueue.Dequeue();
            }

            return ret;
        }

        /// <summary>
        /// Add package to the receive queue
        /// </summary>
        internal void EnqueueDataPacketReceiveQueue(Packet packet)
        {
            lock (this)
            {
                // There is no size check here. The limit relies on callers checking
                // IsDataPacketReceiveQueueFill.
                DataPacketReceiveQueue.Enqueue(packet);
            }
        }

        /// <summary>
        /// Remove package to the receive queue
        /// </summary>
        internal Packet DequeueDataPacketReceiveQueue()
        {
            Packet ret;
            lock (this)
            {
                // Throws when the queue is empty, so check IsDataPacketReceiveQueueAvailable
                // first.
                ret = DataPacketReceiveQueue.Dequeue();
            }

            return ret;
        }

        /// <summary>
        /// Clear the package receive queue
        /// </summary>
        internal void DataPacketReceiveQueueClear()
        {
            lock (this)
            {
                DataPacketReceiveQueue.Clear();
            }
        }

        /// <summary>
        /// Add control packet to the receive queue
        /// </summary>
        internal void EnqueueControlPacketReceiveQueue(Packet packet)
        {
            lock (this)
            {
                ControlPacketReceiveQueue.Enqueue(packet);
            }
        }

        /// <summary>
        /// Remove control packet to the receive queue
        /// </summary>
        internal Packet DequeueControlPacketReceiveQueue()
        {
            Packet ret;
            lock (this)
            {
                // Throws when the queue is empty, so check IsControlPacketReceiveQueueAvailable
                // first.
                ret = ControlPacketReceiveQueue.Dequeue();
            }

            return ret;
        }

        /// <summary>
        /// Add message packet to the send queue
        /// </summary>
        internal void EnqueueMessagePacketSendQueue(Packet packet)
        {
            lock (this)
            {
                MessagePacketSendQueue.Enqueue(packet);
            }
        }

        /// <summary>
        /// Remove message packet to the send queue
        /// </summary>
        internal Packet DequeueMessagePacketSendQueue()
        {
            Packet ret;
            lock (this)
            {
                // Throws when the queue is empty, so check IsMessagePacketSendQueueAvailable
                // first.
                ret = MessagePacketSendQueue.Dequeue();
            }

            return ret;
        }

        /// <summary>
        /// Clear the message packet send queue
        /// </summary>
        internal void MessagePacketSendQueueClear()
        {
            lock (this)
            {
                MessagePacketSendQueue.Clear();
            }
        }

        /// <summary>
        /// Add message packet to the receive queue
        /// </summary>
        internal void EnqueueMessagePacketReceiveQueue(Packet packet)
        {
            lock (this)
            {
                MessagePacketReceiveQueue.Enqueue(packet);
            }
        }

        /// <summary>
        /// Remove message packet to the receive queue
        /// </summary>
        internal Packet DequeueMessagePacketReceiveQueue()
        {
            Packet ret;
            lock (this)
            {
                // Throws when the queue is empty, so check IsMessagePacketReceiveQueueAvailable
                // first.
                ret = MessagePacketReceiveQueue.Dequeue();
            }

            return ret;
        }

        /// <summary>
        /// Clear the message packet receive queue
        /// </summary>
        internal void MessagePacketReceiveQueueClear()
        {
            lock (this)
            {
                MessagePacketReceiveQueue.Clear();
            }
        }
    }
}
