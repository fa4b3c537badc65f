using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.ConnectSDK.Transfer
{
    class PacketQueueManager
    {
        private const int DATAPACKETQUEUEMAXCOUNT = 1000;

        private Queue<Packet> DataPacketSendQueue;
        private Queue<Packet> ControlPacketSendQueue;
        private Queue<Packet> MessagePacketSendQueue;
        private Queue<Packet> DataPacketReceiveQueue;
        private Queue<Packet> ControlPacketReceiveQueue;
        private Queue<Packet> MessagePacketReceiveQueue;

        internal PacketQueueManager()
        {
            DataPacketSendQueue = new Queue<Packet>(DATAPACKETQUEUEMAXCOUNT);
            ControlPacketSendQueue = new Queue<Packet>();
            MessagePacketSendQueue = new Queue<Packet>();
            DataPacketReceiveQueue = new Queue<Packet>(DATAPACKETQUEUEMAXCOUNT);
            ControlPacketReceiveQueue = new Queue<Packet>();
            MessagePacketReceiveQueue = new Queue<Packet>();
        }

        internal bool IsDataPacketSendQueueFill
        {
            get
            {
                return DataPacketSendQueue == null || DataPacketSendQueue.Count >= DATAPACKETQUEUEMAXCOUNT;
            }
        }

        internal bool IsDataPacketReceiveQueueFill
        {
            get
            {
                return DataPacketReceiveQueue == null || DataPacketReceiveQueue.Count >= DATAPACKETQUEUEMAXCOUNT;
            }
        }

        internal bool IsDataPacketSendQueueAvailable
        {
            get
            {
                return DataPacketSendQueue == null || DataPacketSendQueue.Count <= 0 ? false : true;
            }
        }

        internal bool IsControlPacketSendQueueAvailable
        {
            get
            {
                return ControlPacketSendQueue == null || ControlPacketSendQueue.Count <= 0 ? false : true;
            }
        }

        internal bool IsMessagePacketSendQueueAvailable
        {
            get
            {
                return MessagePacketSendQueue == null || MessagePacketSendQueue.Count <= 0 ? false : true;
            }
        }

        internal bool IsDataPacketReceiveQueueAvailable
        {
            get
            {
                return DataPacketReceiveQueue == null || DataPacketReceiveQueue.Count <= 0 ? false : true;
            }
        }

        internal bool IsControlPacketReceiveQueueAvailable
        {
            get
            {
                return ControlPacketReceiveQueue == null || ControlPacketReceiveQueue.Count <= 0 ? false : true;
            }
        }

        internal bool IsMessagePacketReceiveQueueAvailable
        {
            get
            {
                return MessagePacketReceiveQueue == null || MessagePacketReceiveQueue.Count <= 0 ? false : true;
            }
        }

        internal void EnqueueDataPacketSendQueue(Packet packet)
        {
            lock (this)
            {
                DataPacketSendQueue.Enqueue(packet);
            }
        }

        internal Packet DequeueDataPacketSendQueue()
        {
            Packet packet;
            lock (this)
            {
                packet = DataPacketSendQueue.Dequeue();
            }

            return packet;
        }

        internal void DataPacketSendQueueClear()
        {
            lock (this)
            {
                DataPacketSendQueue.Clear();
            }
        }

        internal void EnqueueControlPacketSendQueue(Packet packet)
        {
            lock (this)
            {
                ControlPacketSendQueue.Enqueue(packet);
            }
        }

        internal Packet DequeueControlPacketSendQueue()
        {
            Packet packet;
            lock (this)
            {
                packet = ControlPacketSendQueue.Dequeue();
            }

            return packet;
        }

        internal void EnqueueDataPacketReceiveQueue(Packet packet)
        {
            lock (this)
            {
                DataPacketReceiveQueue.Enqueue(packet);
            }
        }

        internal Packet DequeueDataPacketReceiveQueue()
        {
            Packet packet;
            lock (this)
            {
                packet = DataPacketReceiveQueue.Dequeue();
            }

            return packet;
        }

        internal void DataPacketReceiveQueueClear()
        {
            lock (this)
            {
                DataPacketReceiveQueue.Clear();
            }
        }

        internal void EnqueueControlPacketReceiveQueue(Packet packet)
        {
            lock (this)
            {
                ControlPacketReceiveQueue.Enqueue(packet);
            }
        }

        internal Packet DequeueControlPacketReceiveQueue()
        {
            Packet packet;
            lock (this)
            {
                packet = ControlPacketReceiveQueue.Dequeue();
            }

            return packet;
        }

        internal void EnqueueMessagePacketSendQueue(Packet packet)
        {
            lock (this)
            {
                MessagePacketSendQueue.Enqueue(packet);
            }
        }

        internal Packet DequeueMessagePacketSendQueue()
        {
            Packet packet;
            lock (this)
            {
                packet = MessagePacketSendQueue.Dequeue();
            }

            return packet;
        }

        internal void MessagePacketSendQueueClear()
        {
            lock (this)
            {
                MessagePacketSendQueue.Clear();
            }
        }

        internal void EnqueueMessagePacketReceiveQueue(Packet packet)
        {
            lock (this)
            {
                MessagePacketReceiveQueue.Enqueue(packet);
            }
        }

        internal Packet DequeueMessagePacketReceiveQueue()
        {
            Packet packet;
            lock (this)
            {
                packet = MessagePacketReceiveQueue.Dequeue();
            }

            return packet;
        }

        internal void MessagePacketReceiveQueueClear()
        {
            lock (this)
            {
                MessagePacketReceiveQueue.Clear();
            }
        }
    }
}
