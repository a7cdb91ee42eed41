// Stand-in for the Telepathy TCP library: only the members the Social server calls. Each message
// on the wire is a 4-byte big-endian length followed by that many bytes, as in the real library.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Telepathy
{
    public enum EventType
    {
        Connected,
        Data,
        Disconnected
    }

    public class Message
    {
        public int connectionId;
        public EventType eventType;
        public byte[] data;

        public Message(int connectionId, EventType eventType, byte[] data)
        {
            this.connectionId = connectionId;
            this.eventType = eventType;
            this.data = data;
        }
    }

    public class Server
    {
        private TcpListener listener;
        private Thread listenerThread;
        private int lastConnectionId;
        private readonly ConcurrentDictionary<int, TcpClient> clients = new ConcurrentDictionary<int, TcpClient>();
        private readonly ConcurrentQueue<Message> messages = new ConcurrentQueue<Message>();

        public bool Active => listenerThread != null && listenerThread.IsAlive;

        /// <summary>
        /// Always returns true and never checks Active first, whereas Telepathy returns false when
        /// the server is already running.
        /// </summary>
        public bool Start(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            listenerThread = new Thread(Listen) { IsBackground = true };
            listenerThread.Start();
            return true;
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                int connectionId = Interlocked.Increment(ref lastConnectionId);
                clients[connectionId] = client;
                new Thread(() => Receive(connectionId, client)) { IsBackground = true }.Start();
            }
        }

        private void Receive(int connectionId, TcpClient client)
        {
            messages.Enqueue(new Message(connectionId, EventType.Connected, null));
            try
            {
                var stream = client.GetStream();
                var header = new byte[4];
                while (true)
                {
                    stream.ReadExactly(header);
                    // The length header is used as given, with no maximum message size, whereas
                    // Telepathy rejects frames above its MaxMessageSize and drops the connection.
                    var data = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
                    stream.ReadExactly(data);
                    messages.Enqueue(new Message(connectionId, EventType.Data, data));
                }
            }
            catch (Exception)
            {
                // The connection closed or sent a broken frame.
            }
            clients.TryRemove(connectionId, out _);
            client.Close();
            messages.Enqueue(new Message(connectionId, EventType.Disconnected, null));
        }

        public bool GetNextMessage(out Message message)
        {
            return messages.TryDequeue(out message);
        }

        public bool Send(int connectionId, byte[] data)
        {
            if (!clients.TryGetValue(connectionId, out TcpClient client))
                return false;
            var frame = new byte[4 + data.Length];
            BinaryPrimitives.WriteInt32BigEndian(frame, data.Length);
            data.CopyTo(frame, 4);
            try
            {
                lock (client)
                    client.GetStream().Write(frame);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
