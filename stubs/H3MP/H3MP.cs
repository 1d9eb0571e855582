// Stand-in for the H3MP multiplayer plug-in: custom packet registration and delivery in memory, no
// sockets. Sends queue packets for the other side; Pump delivers them to the handlers of the side
// this process plays now (ThreadManager.host), so one process can play host, then client.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace H3MP
{
    public static class Mod
    {
        public delegate void CustomPacketHandler(int clientID, H3MP.Networking.Packet packet);
        public delegate void CustomPacketHandlerReceivedDelegate(string handlerID, int index);

        /// <summary>Not null while a session runs.</summary>
        public static GameObject managerObject;
        public static Dictionary<string, int> registeredCustomPacketIDs = new Dictionary<string, int>();
        public static Dictionary<int, CustomPacketHandler> customPacketHandlers = new Dictionary<int, CustomPacketHandler>();
        public static event CustomPacketHandlerReceivedDelegate CustomPacketHandlerReceived;

        internal static void RaiseHandlerReceived(string handlerID, int index)
        {
            if (CustomPacketHandlerReceived != null) CustomPacketHandlerReceived(handlerID, index);
        }
    }
}

namespace H3MP.Networking
{
    public class Packet
    {
        public readonly int id;
        private readonly List<byte> buffer = new List<byte>();
        private int readPos;

        public Packet(int id) { this.id = id; }

        internal Packet(int id, byte[] data) : this(id) { buffer.AddRange(data); }

        internal byte[] ToArray() { return buffer.ToArray(); }

        public void Write(int value) { buffer.AddRange(System.BitConverter.GetBytes(value)); }
        public void Write(float value) { buffer.AddRange(System.BitConverter.GetBytes(value)); }
        public void Write(bool value) { buffer.AddRange(System.BitConverter.GetBytes(value)); }

        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            buffer.AddRange(bytes);
        }

        private byte[] Take(int count)
        {
            byte[] bytes = buffer.GetRange(readPos, count).ToArray();
            readPos += count;
            return bytes;
        }

        public int ReadInt() { return System.BitConverter.ToInt32(Take(4), 0); }
        public float ReadFloat() { return System.BitConverter.ToSingle(Take(4), 0); }
        public bool ReadBool() { return System.BitConverter.ToBoolean(Take(1), 0); }
        public string ReadString() { return Encoding.UTF8.GetString(Take(ReadInt())); }
    }

    public static class ThreadManager
    {
        /// <summary>True while this process plays the host.</summary>
        public static bool host;

        internal static readonly Queue<Packet> toClients = new Queue<Packet>();
        internal static readonly Queue<Packet> toServer = new Queue<Packet>();
        internal static readonly Queue<string> registrations = new Queue<string>();

        /// <summary>Delivers what the other side queued to this side's handlers, as the network would.</summary>
        public static void Pump()
        {
            Queue<Packet> incoming = host ? toServer : toClients;
            while (!host && registrations.Count > 0)
            {
                string name = registrations.Dequeue();
                Mod.RaiseHandlerReceived(name, Server.RegisterCustomPacketType(name, 0));
            }
            while (incoming.Count > 0)
            {
                Packet packet = incoming.Dequeue();
                Mod.CustomPacketHandler handler;
                if (Mod.customPacketHandlers.TryGetValue(packet.id, out handler) && handler != null)
                    handler(host ? 1 : 0, new Packet(packet.id, packet.ToArray()));
            }
        }
    }

    public static class Client
    {
        public static bool isFullyConnected;
    }

    public static class Server
    {
        /// <summary>The id already known for the name, else the next free one.</summary>
        public static int RegisterCustomPacketType(string handlerID, int clientID)
        {
            int id;
            if (!Mod.registeredCustomPacketIDs.TryGetValue(handlerID, out id))
            {
                id = Mod.registeredCustomPacketIDs.Count == 0 ? 0 : Mod.registeredCustomPacketIDs.Values.Max() + 1;
                Mod.registeredCustomPacketIDs[handlerID] = id;
            }
            return id;
        }
    }

    public static class ServerSend
    {
        public static void SendTCPDataToAll(Packet packet, bool custom) { ThreadManager.toClients.Enqueue(packet); }
    }

    public static class ClientSend
    {
        /// <summary>Answered on the next pump, as the server would.</summary>
        public static void RegisterCustomPacketType(string handlerID) { ThreadManager.registrations.Enqueue(handlerID); }

        public static void SendTCPData(Packet packet, bool custom) { ThreadManager.toServer.Enqueue(packet); }
    }
}
