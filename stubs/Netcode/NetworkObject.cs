// Stand-in for Netcode for GameObjects' NetworkObject and NetworkBehaviour (Unity engine not available here): spawning, ids and ownership in one process.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        [field: NonSerialized] public ulong NetworkObjectId { get; private set; }
        [field: NonSerialized] public ulong OwnerClientId { get; private set; }
        [field: NonSerialized] public bool IsSpawned { get; private set; }
        [field: NonSerialized] internal bool IsPlayerObject { get; private set; }

        public void Spawn() => Begin(0, false);

        /// <summary>
        /// destroyWithScene is ignored here; in Netcode it decides whether the object is destroyed
        /// when its scene unloads.
        /// </summary>
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => Begin(clientId, true);

        private void Begin(ulong ownerClientId, bool isPlayerObject)
        {
            NetworkManager manager = NetworkManager.Singleton;
            if (manager == null || !manager.IsListening)
                throw new InvalidOperationException("NetworkManager is not listening: start a server, host or client before spawning.");
            NetworkObjectId = manager.SpawnManager.NextObjectId++;
            OwnerClientId = ownerClientId;
            IsPlayerObject = isPlayerObject;
            IsSpawned = true;
            manager.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
            foreach (var behaviour in GetComponents<NetworkBehaviour>())
                behaviour.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            if (IsSpawned && NetworkManager.Singleton != null)
                NetworkManager.Singleton.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;
        public bool IsOwner => IsSpawned && NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;
        public bool IsLocalPlayer => IsOwner && NetworkObject.IsPlayerObject;

        public virtual void OnNetworkSpawn() { }

        public virtual void OnDestroy() { }
    }
}
