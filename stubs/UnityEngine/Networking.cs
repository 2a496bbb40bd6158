// Stand-in for the engine's UNET module (UnityEngine.Networking): the types and members the
// scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkWriter
    {
        internal readonly List<object> values = new List<object>();
        public void Write(string value) => values.Add(value);
    }

    public class NetworkReader
    {
        readonly Queue<object> values;
        public NetworkReader(NetworkWriter writer) { values = new Queue<object>(writer.values); }
        public string ReadString() => (string)values.Dequeue();
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public class NetworkConnection
    {
        public int connectionId;
        public string address;
        public bool isReady;
        public virtual bool Send(short msgType, MessageBase msg) => false;
    }

    public class NetworkClient
    {
        public NetworkConnection connection;
        public bool isConnected;
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { }
        public int GetRTT() => 0;
    }

    public static class NetworkServer
    {
        public static bool active;
        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { }
        public static bool SendToClient(int connectionId, short msgType, MessageBase msg) => false;
        public static void Spawn(GameObject obj) { }
    }

    public static class NetworkTransport
    {
        public static bool IsBroadcastDiscoveryRunning() => false;
    }

    public class NetworkIdentity : MonoBehaviour { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public NetworkConnection connectionToServer { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnNetworkDestroy() { }
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    public class NetworkTransform : NetworkBehaviour { }

    public class NetworkLobbyPlayer : NetworkBehaviour
    {
        public bool ShowLobbyGUI = true;
        public bool readyToBegin { get; internal set; }
        public void SendReadyToBeginMessage() { }
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public NetworkClient client;
        public bool isNetworkActive;

        public NetworkClient StartHost() => null;
        public NetworkClient StartClient() => null;
        public void StopHost() { }
        public void StopClient() { }
        public void StopServer() { }
        public static void Shutdown() { }
        public virtual void ServerChangeScene(string newSceneName) { }

        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
    }

    public class NetworkLobbyManager : NetworkManager
    {
        public string lobbyScene = "", playScene = "";
        public NetworkLobbyPlayer lobbyPlayerPrefab;
        public GameObject gamePlayerPrefab;
        public int minPlayers = 1, maxPlayers = 4;
        public virtual void OnLobbyServerPlayersReady() { }
        public virtual void OnLobbyClientConnect(NetworkConnection conn) { }
        public virtual void OnLobbyClientDisconnect(NetworkConnection conn) { }
    }

    public class NetworkDiscovery : MonoBehaviour
    {
        public int broadcastPort = 47777, broadcastKey = 2222, broadcastVersion = 1;
        public string broadcastData = "HELLO";
        public bool showGUI = true;
        public bool running { get; private set; }
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }
        public bool Initialize() => false;
        public bool StartAsServer() => false;
        public bool StartAsClient() => false;
        public void StopBroadcast() { }
        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
    }
}

namespace UnityEngine.Networking
{
    // The scripts name it NetworkSystem.StringMessage through `using UnityEngine.Networking`.
    public static class NetworkSystem
    {
        public class StringMessage : MessageBase
        {
            public string value;
            public StringMessage() { }
            public StringMessage(string v) { value = v; }
            public override void Serialize(NetworkWriter writer) => writer.Write(value);
            public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
        }
    }
}

namespace UnityEngine.Networking.Match { public class MatchInfo { } }

namespace UnityEngine.Networking.Types { public enum NetworkID : ulong { Invalid = ulong.MaxValue } }
