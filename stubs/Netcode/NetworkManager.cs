// Stand-in for Netcode for GameObjects' NetworkManager (Unity engine not available here): one process holds the whole session.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public class ConnectionApprovalRequest { }

        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public Vector3? Position;
            public Quaternion? Rotation;
        }

        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        [NonSerialized] public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;
        [field: NonSerialized] public event Action<ulong> OnClientConnectedCallback;
        [field: NonSerialized] public event Action<ulong> OnClientDisconnectCallback;

        [field: NonSerialized] public bool IsServer { get; private set; }
        [field: NonSerialized] public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening => IsServer || IsClient;
        [field: NonSerialized] public bool IsConnectedClient { get; private set; }
        [field: NonSerialized] public ulong LocalClientId { get; private set; }

        [NonSerialized] private Dictionary<ulong, NetworkClient> clients = new Dictionary<ulong, NetworkClient>();
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => clients;
        [field: NonSerialized] public NetworkSceneManager SceneManager { get; private set; } = new NetworkSceneManager();
        [field: NonSerialized] public NetworkSpawnManager SpawnManager { get; private set; } = new NetworkSpawnManager();

        [NonSerialized] private ulong nextClientId = 1;
        [NonSerialized] private ulong? actingClientId;

        // The client a ServerRpc made now comes from: the local one unless the start acts as a remote client.
        internal ulong CurrentSender => actingClientId ?? LocalClientId;

        private void Awake() => Singleton = this;

        private void OnDestroy()
        {
            if (Singleton == this) Singleton = null;
        }

        public bool StartHost() => Begin(true, true, 0);
        public bool StartServer() => Begin(true, false, 0);
        // The stand-in is the client's server: the connection is accepted and nothing goes anywhere.
        public bool StartClient() => Begin(false, true, 1);

        private bool Begin(bool server, bool client, ulong localClientId)
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] Cannot start: the NetworkManager is already running.");
                return false;
            }
            IsServer = server;
            IsClient = client;
            LocalClientId = localClientId;
            foreach (var networkObject in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
                if (!networkObject.IsSpawned) networkObject.Spawn();
            if (client) Connect(localClientId);
            return true;
        }

        private void Connect(ulong clientId)
        {
            var response = new ConnectionApprovalResponse { Approved = true, CreatePlayerObject = true };
            if (IsServer && NetworkConfig.ConnectionApproval && ConnectionApprovalCallback != null)
            {
                response = new ConnectionApprovalResponse();
                ConnectionApprovalCallback(new ConnectionApprovalRequest(), response);
            }
            if (!response.Approved) return;

            clients[clientId] = new NetworkClient();
            if (clientId == LocalClientId && IsClient) IsConnectedClient = true;
            if (IsServer && response.CreatePlayerObject && NetworkConfig.PlayerPrefab != null)
                Instantiate(NetworkConfig.PlayerPrefab, response.Position ?? Vector3.zero, response.Rotation ?? Quaternion.identity)
                    .GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
            OnClientConnectedCallback?.Invoke(clientId);
        }

        public void DisconnectClient(ulong clientId)
        {
            // Only the client entry is removed and the callback fires. Unlike Netcode, nothing is
            // despawned, the client's player object stays, and a call made on a client does not
            // throw.
            if (clients.Remove(clientId)) OnClientDisconnectCallback?.Invoke(clientId);
        }

        // For the start, which plays the network's part: a further remote client connects (approval and callbacks as above).
        public ulong ConnectRemoteClient()
        {
            if (!IsServer) throw new InvalidOperationException("Only a running server or host accepts remote clients.");
            ulong clientId = nextClientId++;
            Connect(clientId);
            return clientId;
        }

        // For the start: runs an action as the given client, so a ServerRpc made inside sees it as the sender.
        public void RunAsClient(ulong clientId, Action action)
        {
            ulong? previous = actingClientId;
            actingClientId = clientId;
            try { action(); }
            finally { actingClientId = previous; }
        }
    }

    [Serializable]
    public class NetworkConfig
    {
        public bool ConnectionApproval;
        public GameObject PlayerPrefab;
    }

    public class NetworkClient { }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
        // Ids start at 1: the game's code takes 0 for "no object".
        internal ulong NextObjectId = 1;
    }

    public enum SceneEventProgressStatus { Started }

    public class NetworkSceneManager
    {
        /// <summary>
        /// Always loads in this process and reports Started, with no check that this side is the
        /// server or that scene management is on, unlike Netcode.
        /// </summary>
        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            return SceneEventProgressStatus.Started;
        }
    }
}
