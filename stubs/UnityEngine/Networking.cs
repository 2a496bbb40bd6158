// Stand-in for the engine's UNET module (UnityEngine.Networking): the types and members the
// scripts call, working in this one process, host-authoritative, with no weaver (a [Command] or
// [ClientRpc] call runs its body where it is called). No socket is opened: addresses are strings,
// this phone's own is Host.WifiAddress. This phone hosts (StartHost: server plus local client on
// connection 0) or joins (StartClient to an address). The other phone is OtherPhone at the end of
// this file, the stand-in's own addition that the host part (tests, runs) drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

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
        // Hands a sent message to the far end; null once the connection is closed.
        internal Action<short, NetworkWriter> deliver;
        // The player object of the phone at the far end.
        internal GameObject player;

        public virtual bool Send(short msgType, MessageBase msg)
        {
            if (deliver == null) return false;
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            deliver(msgType, writer);
            return true;
        }

        internal static void Dispatch(Dictionary<short, NetworkMessageDelegate> handlers, NetworkConnection conn, short msgType, NetworkWriter data)
        {
            if (handlers.TryGetValue(msgType, out NetworkMessageDelegate handler))
                handler(new NetworkMessage { msgType = msgType, conn = conn, reader = new NetworkReader(data) });
            else Debug.LogError("Unknown message ID " + msgType + " connId:" + conn.connectionId);
        }
    }

    public class NetworkClient
    {
        public NetworkConnection connection;
        public bool isConnected;
        internal readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        // A host's local client has no round trip; a remote one has the other phone's.
        public int GetRTT() => isConnected && connection.connectionId != 0 ? OtherPhone.Rtt : 0;
    }

    public static class NetworkServer
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
        // Objects made by spawning (players, Spawn), not the scene's own: a stopped session destroys them.
        internal static readonly List<GameObject> spawned = new List<GameObject>();
        static NetworkServer() { Host.OnReset += () => { active = false; handlers.Clear(); connections.Clear(); spawned.Clear(); }; }

        public static bool active { get; internal set; }
        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            NetworkConnection conn = connections.Find(c => c.connectionId == connectionId);
            return conn != null && conn.Send(msgType, msg);
        }
        public static void Spawn(GameObject obj)
        {
            if (!active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            spawned.Add(obj);
            Setup(obj, null, false);
        }

        // Tells each NetworkBehaviour of the object what it is on this phone, then starts it: owner
        // is the connection whose player it is (null: the server's), mine when it is this phone's player.
        internal static void Setup(GameObject obj, NetworkConnection owner, bool mine)
        {
            NetworkClient client = NetworkManager.session?.client;
            NetworkBehaviour[] parts = obj.GetComponents<NetworkBehaviour>();
            foreach (NetworkBehaviour b in parts)
            {
                b.spawned = true;
                b.isServer = active;
                b.isClient = client != null;
                b.isLocalPlayer = mine;
                b.hasAuthority = mine || active && owner == null;
                b.connectionToClient = active ? owner : null;
                b.connectionToServer = mine ? client.connection : null;
            }
            foreach (NetworkBehaviour b in parts)
            {
                if (b.isServer) b.OnStartServer();
                if (b.isClient) b.OnStartClient();
                if (b.hasAuthority) b.OnStartAuthority();
                if (b.isLocalPlayer) b.OnStartLocalPlayer();
            }
        }

        // stopNow: they stop at once (deactivated) and go at the end of the frame.
        internal static void DestroySpawned(Func<GameObject, bool> which, bool stopNow = false)
        {
            foreach (GameObject go in spawned.Where(which).ToArray()) { if (stopNow && go != null) go.SetActive(false); Object.Destroy(go); spawned.Remove(go); }
        }
    }

    public static class NetworkTransport
    {
        public static bool IsBroadcastDiscoveryRunning() => NetworkDiscovery.all.Any(d => d.isServer);
    }

    public class NetworkIdentity : MonoBehaviour { }

    public class NetworkBehaviour : MonoBehaviour
    {
        internal bool spawned;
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
        // The server takes it at once: this phone's when it hosts, else the other phone hosting it.
        public void SendReadyToBeginMessage()
        {
            readyToBegin = true;
            if (isServer) (NetworkManager.session as NetworkLobbyManager)?.CheckReadyToBegin();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public NetworkClient client;
        public bool isNetworkActive;
        // The manager running this phone's session.
        internal static NetworkManager session;
        static NetworkManager() { Host.OnReset += () => session = null; }
        bool connecting;
        string changingTo;

        void Awake() => DontDestroyOnLoad(gameObject);

        public NetworkClient StartHost()
        {
            session = this;
            NetworkServer.handlers.Clear();
            NetworkServer.connections.Clear();
            NetworkServer.active = isNetworkActive = true;
            OnStartHost();
            OnStartServer();
            var toClient = new NetworkConnection { connectionId = 0, address = "localClient" };
            var local = new NetworkClient { connection = new NetworkConnection { connectionId = 0, address = "localServer" }, isConnected = true };
            toClient.deliver = (type, data) => NetworkConnection.Dispatch(local.handlers, local.connection, type, data);
            local.connection.deliver = (type, data) => NetworkConnection.Dispatch(NetworkServer.handlers, toClient, type, data);
            NetworkServer.connections.Add(toClient);
            OnServerConnect(toClient);
            client = local;
            OnStartClient(client);
            OnClientConnect(client.connection);
            AddLobbyPlayer(toClient, true);
            return client;
        }

        // Connects on the next frame, as a remote connection completes later.
        public NetworkClient StartClient()
        {
            session = this;
            isNetworkActive = connecting = true;
            client = new NetworkClient();
            OnStartClient(client);
            return client;
        }

        void Update()
        {
            if (!connecting) return;
            connecting = false;
            // A remote client's connection to its server has a transport id; 0 is the host's local one.
            NetworkConnection conn = client.connection = new NetworkConnection { connectionId = 1, address = networkAddress };
            if (!OtherPhone.Hosting || OtherPhone.Address != networkAddress) { OnClientDisconnect(conn); return; }
            conn.deliver = OtherPhone.Receive;
            client.isConnected = true;
            OtherPhone.link = conn;
            OnClientConnect(conn);
            AddLobbyPlayer(conn, false);
            AddLobbyPlayer(null, true);
        }

        public void StopHost()
        {
            OnStopHost();
            StopServer();
            StopClient();
        }

        public void StopClient()
        {
            if (client == null) return;
            if (OtherPhone.link == client.connection) OtherPhone.Drop();
            if (client.connection != null) client.connection.deliver = null;
            client.isConnected = connecting = false;
            client = null;
            isNetworkActive = NetworkServer.active;
            // A stopped client takes its objects with it: nothing of the match runs without its connection.
            NetworkServer.DestroySpawned(go => true, true);
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            if (NetworkServer.connections.Contains(OtherPhone.link)) OtherPhone.Drop();
            foreach (NetworkConnection conn in NetworkServer.connections) conn.deliver = null;
            NetworkServer.connections.Clear();
            NetworkServer.handlers.Clear();
            NetworkServer.active = false;
            isNetworkActive = client != null;
            NetworkServer.DestroySpawned(go => true);
        }

        // Ends this phone's session as the transport goes down: no callbacks run.
        public static void Shutdown()
        {
            if (ReferenceEquals(session, null)) return;
            session.StopServer();
            session.StopClient();
        }

        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrEmpty(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
            ChangeScene(newSceneName);
        }

        // The server's change, or on a client the change its server tells it of.
        internal void ChangeScene(string sceneName)
        {
            changingTo = sceneName;
            SceneManager.LoadScene(sceneName);
        }

        // After a scene loads while the server runs or the client is connected, its NetworkBehaviours
        // are spawned; after a change to the play scene each connection gets its game player (on a
        // client: the server's spawns, the other phone's player and its own).
        void OnLevelWasLoaded(int level)
        {
            if (session != this || !NetworkServer.active && (client == null || !client.isConnected)) return;
            foreach (GameObject go in FindObjectsOfType<NetworkBehaviour>().Where(b => !b.spawned).Select(b => b.gameObject).Distinct().ToArray())
                NetworkServer.Setup(go, null, false);
            string scene = SceneManager.GetActiveScene().name;
            if (scene != changingTo) return;
            changingTo = null;
            if (!(this is NetworkLobbyManager lobby) || scene != lobby.playScene) return;
            if (NetworkServer.active)
                foreach (NetworkConnection conn in NetworkServer.connections.ToArray()) AddPlayer(conn, lobby.gamePlayerPrefab, conn.connectionId == 0);
            else { AddPlayer(client.connection, lobby.gamePlayerPrefab, false); AddPlayer(null, lobby.gamePlayerPrefab, true); }
        }

        internal GameObject AddPlayer(NetworkConnection conn, GameObject prefab, bool mine)
        {
            GameObject go = Instantiate(prefab);
            if (conn != null) conn.player = go;
            NetworkServer.spawned.Add(go);
            NetworkServer.Setup(go, conn, mine);
            return go;
        }

        // Lobby players last across scene loads, as the lobby manager's do.
        internal void AddLobbyPlayer(NetworkConnection conn, bool mine)
        {
            if (!(this is NetworkLobbyManager lobby) || lobby.lobbyPlayerPrefab == null) return;
            DontDestroyOnLoad(AddPlayer(conn, lobby.lobbyPlayerPrefab.gameObject, mine));
        }

        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        // The connection's objects go with it.
        public virtual void OnServerDisconnect(NetworkConnection conn)
            => NetworkServer.DestroySpawned(go => go == null || go.GetComponent<NetworkBehaviour>()?.connectionToClient == conn);
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();
    }

    public class NetworkLobbyManager : NetworkManager
    {
        public string lobbyScene = "", playScene = "";
        public NetworkLobbyPlayer lobbyPlayerPrefab;
        public GameObject gamePlayerPrefab;
        public int minPlayers = 1, maxPlayers = 4;

        public override void OnClientConnect(NetworkConnection conn) => OnLobbyClientConnect(conn);
        public override void OnClientDisconnect(NetworkConnection conn)
        {
            OnLobbyClientDisconnect(conn);
            base.OnClientDisconnect(conn);
        }
        public virtual void OnLobbyServerPlayersReady() => ServerChangeScene(playScene);
        public virtual void OnLobbyClientConnect(NetworkConnection conn) { }
        public virtual void OnLobbyClientDisconnect(NetworkConnection conn) { }

        // Every connection's lobby player is ready, and there are at least minPlayers.
        internal void CheckReadyToBegin()
        {
            var players = NetworkServer.connections.Select(c => c.player != null ? c.player.GetComponent<NetworkLobbyPlayer>() : null).ToArray();
            if (players.Length >= minPlayers && players.All(p => p != null && p.readyToBegin)) OnLobbyServerPlayersReady();
        }
    }

    public class NetworkDiscovery : MonoBehaviour
    {
        // Every discovery running in this process.
        internal static readonly List<NetworkDiscovery> all = new List<NetworkDiscovery>();
        static NetworkDiscovery() { Host.OnReset += all.Clear; }
        const float interval = 1;

        public int broadcastPort = 47777, broadcastKey = 2222, broadcastVersion = 1;
        public string broadcastData = "HELLO";
        public bool showGUI = true;
        public bool running { get; private set; }
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }
        bool initialized;
        float nextBroadcast;

        // The transport host stays in use until StopBroadcast.
        public bool Initialize() => !running && (initialized = true);
        public bool StartAsServer() => Begin(true);
        public bool StartAsClient() => Begin(false);

        bool Begin(bool server)
        {
            if (!initialized || running) return false;
            running = true;
            isServer = server;
            isClient = !server;
            nextBroadcast = Time.unscaledTime;
            all.Add(this);
            return true;
        }

        public void StopBroadcast()
        {
            running = isServer = isClient = initialized = false;
            all.Remove(this);
        }

        // A server sends broadcastData every second from this phone's address; this phone's own
        // listeners hear it too, as on a LAN.
        void Update()
        {
            if (!isServer || Time.unscaledTime < nextBroadcast) return;
            nextBroadcast += interval;
            Deliver(Host.WifiAddress, broadcastData);
        }

        void OnDestroy() => StopBroadcast();

        internal static void Deliver(string fromAddress, string data)
        {
            foreach (NetworkDiscovery d in all.ToArray()) if (d.isClient && d.isActiveAndEnabled) d.OnReceivedBroadcast(fromAddress, data);
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
    }

    /// <summary>
    /// The other phone on the LAN: the stand-in's own addition, not part of UNET. The host part
    /// (tests, runs) drives it. It broadcasts discovery data from its address; it hosts (then this
    /// phone's StartClient to its address connects, as connection 1) or joins this phone's host
    /// (as connection 1, its lobby player spawned); it sends messages and keeps those it receives,
    /// readies its lobby player, and leaves. Link is this phone's connection to it, Player its
    /// player object here. Joined, it sends [Command]s for its player object to this phone's server;
    /// hosting, it changes this phone to the play scene, calls [ClientRpc]s and updates [SyncVar]s
    /// on this phone's objects. With no weaver, each runs here as a plain call.
    /// </summary>
    public static class OtherPhone
    {
        /// <summary>Its Wi-Fi address, a setting: only ever a string.</summary>
        public static string Address = "192.168.0.17";
        /// <summary>The round trip (ms) this phone's client reports while joined to it.</summary>
        public static int Rtt = 60;
        public static bool Hosting { get; private set; }
        public static bool Connected => link != null;
        /// <summary>Its player object on this phone: its lobby player, later its game player.</summary>
        public static GameObject Player => link?.player;
        internal static NetworkConnection link;
        static readonly List<(short type, NetworkWriter data)> inbox = new List<(short, NetworkWriter)>();
        static OtherPhone() { UnityEngine.Host.OnReset += () => { Hosting = false; link = null; inbox.Clear(); }; }

        /// <summary>One discovery broadcast from its address, heard by every listening discovery here.</summary>
        public static void Broadcast(string data) => NetworkDiscovery.Deliver(Address, data);

        /// <summary>Starts hosting: a StartClient to Address connects to it.</summary>
        public static void Host() => Hosting = true;

        /// <summary>Joins this phone's host as connection 1; false when this phone does not host.</summary>
        public static bool Join()
        {
            NetworkManager m = NetworkManager.session;
            if (!NetworkServer.active || Connected) return false;
            link = new NetworkConnection { connectionId = 1, address = Address, deliver = Receive };
            NetworkServer.connections.Add(link);
            m.OnServerConnect(link);
            m.AddLobbyPlayer(link, false);
            return true;
        }

        /// <summary>Sends a message to this phone, to its server or its client as the link is.</summary>
        public static bool Send(short msgType, MessageBase msg)
        {
            if (!Connected) return false;
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            NetworkConnection.Dispatch(NetworkServer.active ? NetworkServer.handlers : NetworkManager.session.client.handlers, link, msgType, writer);
            return true;
        }

        /// <summary>The messages of this type it has received from this phone, in order.</summary>
        public static List<T> Received<T>(short msgType) where T : MessageBase, new()
            => inbox.Where(m => m.type == msgType).Select(m => { var msg = new T(); msg.Deserialize(new NetworkReader(m.data)); return msg; }).ToList();

        internal static void Receive(short msgType, NetworkWriter data) => inbox.Add((msgType, data));

        /// <summary>Readies its lobby player.</summary>
        public static void Ready()
        {
            NetworkLobbyPlayer lobbyPlayer = Player != null ? Player.GetComponent<NetworkLobbyPlayer>() : null;
            if (lobbyPlayer == null) return;
            lobbyPlayer.readyToBegin = true;
            if (NetworkServer.active) (NetworkManager.session as NetworkLobbyManager)?.CheckReadyToBegin();
            // Hosting, it changes to the play scene once this phone's lobby player is ready too.
            else if (Hosting && NetworkManager.session is NetworkLobbyManager lobby && Object.FindObjectsOfType<NetworkLobbyPlayer>().All(p => p.readyToBegin))
                lobby.ChangeScene(lobby.playScene);
        }

        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static bool Call<TAttribute>(NetworkBehaviour on, string method, object[] args) where TAttribute : Attribute
        {
            MethodInfo m = on.GetType().GetMethod(method, Members);
            if (m?.GetCustomAttribute<TAttribute>() == null) return false;
            m.Invoke(on, args);
            return true;
        }

        /// <summary>Joined, it sends a [Command] for its player object: this phone's server runs it.</summary>
        public static bool Command(string method, params object[] args)
            => NetworkServer.active && Player != null && Player.GetComponents<NetworkBehaviour>().Any(b => Call<CommandAttribute>(b, method, args));

        /// <summary>Hosting, it calls a [ClientRpc] on an object: this phone's client runs it.</summary>
        public static bool Rpc(NetworkBehaviour on, string method, params object[] args) => Hosting && Connected && Call<ClientRpcAttribute>(on, method, args);

        /// <summary>Hosting, its update of an object's [SyncVar]: the hook gets the new value when there is one, else the field.</summary>
        public static bool Sync(NetworkBehaviour on, string field, object value)
        {
            FieldInfo f = on.GetType().GetField(field, Members);
            SyncVarAttribute sync = f?.GetCustomAttribute<SyncVarAttribute>();
            if (!Hosting || !Connected || sync == null) return false;
            if (sync.hook != null) on.GetType().GetMethod(sync.hook, Members).Invoke(on, new[] { value });
            else f.SetValue(on, value);
            return true;
        }

        /// <summary>Stops hosting and disconnects: this phone's server or client sees it go.</summary>
        public static void Leave()
        {
            Hosting = false;
            NetworkConnection conn = link;
            if (conn == null) return;
            Drop();
            if (NetworkServer.connections.Remove(conn)) NetworkManager.session.OnServerDisconnect(conn);
            else NetworkManager.session.OnClientDisconnect(conn);
        }

        internal static void Drop()
        {
            link.deliver = null;
            link = null;
        }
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
