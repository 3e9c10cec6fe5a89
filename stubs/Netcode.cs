// Stand-in for Unity Netcode for GameObjects (Unity.Netcode) and its Unity Transport adapter
// (Unity.Netcode.Transports.UTP): plain, one process, no network.
// Only what src/ calls. A host is listening server, host and client with one client, id 0, that
// owns every spawned NetworkObject; a client is listening but no server ever answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    /// <summary>The session: host, client or neither. Singleton is the first one awake while it lives.</summary>
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        public static NetworkManager Singleton { get; private set; }

        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        private readonly List<NetworkClient> connectedClients = new List<NetworkClient>();
        public IReadOnlyList<NetworkClient> ConnectedClientsList => connectedClients;

        public NetworkSceneManager SceneManager { get; }

        /// <summary>NetworkObjects spawned in this session, all owned by the server's client (id 0).</summary>
        internal readonly List<NetworkObject> spawnedObjects = new List<NetworkObject>();

        public NetworkManager()
        {
            SceneManager = new NetworkSceneManager(this);
        }

        private void Awake()
        {
            if (Singleton == null) { Singleton = this; }
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(Singleton, this)) { Singleton = null; }
        }

        /// <summary>Listening server, host and client; client 0 connects and owns the scene's NetworkObjects.</summary>
        public bool StartHost()
        {
            if (IsListening) { return false; }
            IsListening = IsServer = IsHost = IsClient = true;
            connectedClients.Add(new NetworkClient(this, ServerClientId));
            SpawnSceneObjects();
            OnClientConnectedCallback?.Invoke(ServerClientId);
            return true;
        }

        /// <summary>A listening client; there is no server to answer it, so nothing connects.</summary>
        public bool StartClient()
        {
            if (IsListening) { return false; }
            IsListening = IsClient = true;
            return true;
        }

        public void Shutdown()
        {
            IsListening = IsServer = IsHost = IsClient = false;
            connectedClients.Clear();
            foreach (NetworkObject spawned in spawnedObjects.Where(o => o != null)) { spawned.IsSpawned = false; }
            spawnedObjects.Clear();
        }

        /// <summary>On the server, drops a connected client and raises OnClientDisconnectCallback.</summary>
        public void DisconnectClient(ulong clientId)
        {
            NetworkClient client = connectedClients.FirstOrDefault(c => c.ClientId == clientId);
            if (!IsServer || client == null) { return; }
            connectedClients.Remove(client);
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        internal void SpawnSceneObjects()
        {
            foreach (NetworkObject found in FindObjectsByType<NetworkObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) { found.SpawnIn(this); }
        }
    }

    /// <summary>A connected client: its id and the NetworkObjects it owns.</summary>
    public class NetworkClient
    {
        private readonly NetworkManager manager;

        internal NetworkClient(NetworkManager manager, ulong clientId)
        {
            this.manager = manager;
            ClientId = clientId;
        }

        public ulong ClientId { get; }

        /// <summary>The server's client owns every live spawned object; any other client owns none.</summary>
        public List<NetworkObject> OwnedObjects =>
            ClientId == NetworkManager.ServerClientId
                ? manager.spawnedObjects.Where(o => o != null && o.IsSpawned).ToList()
                : new List<NetworkObject>();
    }

    public enum SceneEventProgressStatus
    {
        Started,
        /// <summary>The answer anywhere but on a listening server.</summary>
        ServerOnlyAction,
    }

    /// <summary>NetworkManager.SceneManager: scene loads that a listening server makes for everyone.</summary>
    public class NetworkSceneManager
    {
        public delegate void OnEventCompletedDelegateHandler(string sceneName, LoadSceneMode loadSceneMode,
            List<ulong> clientsCompleted, List<ulong> clientsTimedOut);

        public event OnEventCompletedDelegateHandler OnLoadEventCompleted;

        private readonly NetworkManager manager;

        internal NetworkSceneManager(NetworkManager manager)
        {
            this.manager = manager;
        }

        private bool OnListeningServer => manager != null && manager.IsListening && manager.IsServer;

        /// <summary>
        /// On a listening server: loads through the engine; once the engine reports the scene
        /// loaded, spawns its NetworkObjects and raises OnLoadEventCompleted. Elsewhere refuses.
        /// </summary>
        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!OnListeningServer) { return SceneEventProgressStatus.ServerOnlyAction; }
            UnityAction<Scene, LoadSceneMode> loaded = null;
            loaded = (scene, mode) =>
            {
                if (scene.name != sceneName) { return; }
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= loaded;
                if (!OnListeningServer) { return; }
                manager.SpawnSceneObjects();
                List<ulong> completed = manager.ConnectedClientsList.Select(c => c.ClientId).ToList();
                OnLoadEventCompleted?.Invoke(sceneName, loadSceneMode, completed, new List<ulong>());
            };
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += loaded;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            return SceneEventProgressStatus.Started;
        }

        /// <summary>On a listening server, unloads through the engine; elsewhere refuses.</summary>
        public SceneEventProgressStatus UnloadScene(Scene scene)
        {
            if (!OnListeningServer) { return SceneEventProgressStatus.ServerOnlyAction; }
            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);
            return SceneEventProgressStatus.Started;
        }
    }

    /// <summary>Marks an object as shared over the session once spawned.</summary>
    public class NetworkObject : MonoBehaviour
    {
        internal bool IsSpawned { get; set; }

        /// <summary>Marks it spawned (owned by the server's client) and calls OnNetworkSpawn on its NetworkBehaviours.</summary>
        public void Spawn(bool destroyWithScene = false) => SpawnIn(NetworkManager.Singleton);

        internal void SpawnIn(NetworkManager manager)
        {
            if (IsSpawned) { return; }
            IsSpawned = true;
            if (manager != null) { manager.spawnedObjects.Add(this); }
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>()) { behaviour.OnNetworkSpawn(); }
        }
    }

    /// <summary>A script on a networked object.</summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>NetworkManager.Singleton (Unity null when there is none).</summary>
        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public virtual void OnNetworkSpawn() { }

        public virtual void OnDestroy() { }
    }

    /// <summary>A value that raises OnValueChanged(old, new) when it changes.</summary>
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;

        private T value;

        public NetworkVariable(T value = default) { this.value = value; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) { return; }
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    /// <summary>Marks a method the host sends to clients; here it runs where it is called.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    /// <summary>Marks a method a client sends to the server; here it runs where it is called.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    /// <summary>Who sent a server RPC: always the default, client 0, here.</summary>
    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }
}

namespace Unity.Netcode.Transports.UTP
{
    /// <summary>The transport component: stores the relay data it is given and sends nothing.</summary>
    public class UnityTransport : MonoBehaviour
    {
        private string relayAddress;
        private ushort relayPort;
        private byte[] allocationIdBytes;
        private byte[] key;
        private byte[] connectionData;
        private byte[] hostConnectionData;

        public void SetHostRelayData(string ipv4Address, ushort port, byte[] allocationIdBytes, byte[] key, byte[] connectionData)
        {
            SetClientRelayData(ipv4Address, port, allocationIdBytes, key, connectionData, null);
        }

        public void SetClientRelayData(string ipv4Address, ushort port, byte[] allocationIdBytes, byte[] key,
            byte[] connectionData, byte[] hostConnectionData)
        {
            relayAddress = ipv4Address;
            relayPort = port;
            this.allocationIdBytes = allocationIdBytes;
            this.key = key;
            this.connectionData = connectionData;
            this.hostConnectionData = hostConnectionData;
        }
    }
}
