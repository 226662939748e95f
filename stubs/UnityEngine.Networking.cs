// Stand-in for Unity's UNet networking: messages travel over TCP on this machine, each framed as
// its id, its length and what the message's own Serialize wrote. What arrives is handed to the
// handler registered for its id once a frame, on the game's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer)
        {
        }

        public virtual void Deserialize(NetworkReader reader)
        {
        }
    }

    public sealed class NetworkWriter
    {
        internal readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public NetworkWriter() => writer = new BinaryWriter(stream);

        public void Write(uint value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);

        /// <summary>
        /// A null string survives the round trip here as null, behind a leading flag; UNet writes a
        /// length-prefixed string and reads a null back as an empty string.
        /// </summary>
        public void Write(string value)
        {
            writer.Write(value != null);
            if (value != null)
                writer.Write(value);
        }
    }

    public sealed class NetworkReader
    {
        private readonly BinaryReader reader;

        internal NetworkReader(byte[] data) => reader = new BinaryReader(new MemoryStream(data));

        public uint ReadUInt32() => reader.ReadUInt32();
        public bool ReadBoolean() => reader.ReadBoolean();
        public string ReadString() => reader.ReadBoolean() ? reader.ReadString() : null;
    }

    public sealed class NetworkMessage
    {
        public NetworkConnection conn;
        internal NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var message = new TMsg();
            message.Deserialize(reader);
            return message;
        }
    }

    public class NetworkConnection
    {
        private static readonly List<NetworkConnection> open = new List<NetworkConnection>();
        private readonly TcpClient tcp;
        private readonly Dictionary<short, NetworkMessageDelegate> handlers;
        private readonly ConcurrentQueue<(short id, byte[] data)> arrivals = new ConcurrentQueue<(short, byte[])>();
        private volatile bool connected = true;

        internal NetworkConnection(TcpClient tcp, Dictionary<short, NetworkMessageDelegate> handlers)
        {
            this.tcp = tcp;
            this.handlers = handlers;
            tcp.NoDelay = true;
            open.Add(this);
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public bool isConnected => connected;

        private void Receive()
        {
            try
            {
                var reader = new BinaryReader(tcp.GetStream());
                while (true)
                {
                    short id = reader.ReadInt16();
                    arrivals.Enqueue((id, reader.ReadBytes(reader.ReadInt32())));
                }
            }
            catch (Exception)
            {
                // The other side left, or this side closed the connection.
            }
            connected = false;
        }

        public bool Send(short msgType, MessageBase msg)
        {
            var body = new NetworkWriter();
            msg.Serialize(body);
            var frame = new MemoryStream();
            var writer = new BinaryWriter(frame);
            writer.Write(msgType);
            writer.Write((int)body.stream.Length);
            writer.Write(body.stream.ToArray());
            try
            {
                tcp.GetStream().Write(frame.GetBuffer(), 0, (int)frame.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Disconnect() => tcp.Close();

        internal static void HandleArrivals()
        {
            NetworkServer.Accept();
            foreach (var connection in open.ToList())
                while (connection.arrivals.TryDequeue(out var arrival))
                    if (connection.handlers.TryGetValue(arrival.id, out var handler))
                        handler(new NetworkMessage { conn = connection, reader = new NetworkReader(arrival.data) });
        }
    }

    public static class NetworkServer
    {
        private static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static TcpListener listener;

        public static readonly List<NetworkConnection> connections = new List<NetworkConnection>();

        public static bool active { get; private set; }

        /// <summary>Makes this game the host; a port of 0 listens on no port, as in a solo run.</summary>
        public static void Listen(int port)
        {
            active = true;
            if (port == 0)
                return;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        public static void UnregisterHandler(short msgType) => handlers.Remove(msgType);

        internal static void Accept()
        {
            while (listener != null && listener.Pending())
                connections.Add(new NetworkConnection(listener.AcceptTcpClient(), handlers));
        }
    }

    public class NetworkClient
    {
        private readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private NetworkConnection connection;

        public bool isConnected => connection != null && connection.isConnected;

        /// <summary>
        /// The TcpClient constructor connects before returning and throws if nothing listens, so
        /// isConnected is true at once; UNet's Connect returns at once and the connection comes up
        /// later.
        /// </summary>
        public void Connect(string serverIp, int serverPort) => connection = new NetworkConnection(new TcpClient(serverIp, serverPort), handlers);
        public void Disconnect() => connection?.Disconnect();
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        public void UnregisterHandler(short msgType) => handlers.Remove(msgType);
        public bool Send(short msgType, MessageBase msg) => isConnected && connection.Send(msgType, msg);
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public NetworkClient client;
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value) => Value = value;

        public uint Value { get; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// These are plain writable fields here, so tests can set them; in UNet they are read-only
        /// properties that the networking system fills in.
        /// </summary>
        public NetworkInstanceId netId;
        public bool isLocalPlayer;
        public NetworkConnection connectionToClient;
    }
}
