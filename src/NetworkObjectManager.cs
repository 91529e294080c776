using UnityEngine;
using System.Linq;
using TMPro;
using Unity.Jobs;
using Unity.Netcode;

/// <summary>
/// Server-side spawner for player objects; also installs its own connection approval.
/// </summary>
public class NetworkObjectManager : NetworkBehaviour, IObjectManager, IGameService
{
    [SerializeField] private GameObject playerPrefab; // Assign this in Inspector
    [SerializeField] private GameObject spawnPoint; // Assign this in Inspector
    

    private void Awake()
    {
        // Overwrites any approval callback set earlier; NetworkService.Initialize sets its own
        // later, and whichever runs last wins.
        NetworkManager.Singleton.ConnectionApprovalCallback = ApprovalCheck;

        if (playerPrefab == null)
        {
            Debug.LogError("Player prefab is not assigned in NetworkObjectManager.");
        }
    }

    private void ApprovalCheck(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
    {
        response.Approved = true;
        // No automatic player object, so a client has no avatar until it asks through SpawnPlayer.
        response.CreatePlayerObject = false; // We'll handle player spawn manually
        response.Position = Vector3.zero;
        response.Rotation = Quaternion.identity;
    }

    // Called by client UI (e.g., from PlayerJoinUI)
    public void SpawnPlayer(string playerName, string spriteSheetName)
    {
        // Only a running client or host can send the server RPC; on a dedicated server this does
        // nothing.
        if (IsClient || IsHost)
        {
            Debug.Log("Requesting player spawn for " + playerName + " with sprite " + spriteSheetName);
            RequestPlayerSpawnServerRpc(playerName, spriteSheetName);
        }
    }

    public void DespawnPlayer(ulong clientId)
    {
        // Find and destroy all NetworkObjects owned by the departed client
        foreach (var networkObject in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
        {
            // Every object owned by the client goes, not just its player, including any other
            // objects it owned.
            if (networkObject.OwnerClientId == clientId)
            {
                Debug.Log($"Destroying network object '{networkObject.name}' owned by client {clientId}");
                networkObject.Despawn(true); // true = destroy the GameObject
            }
        }
    }
    
    // Server receives request and spawns player
    [ServerRpc(RequireOwnership = false)]
    private void RequestPlayerSpawnServerRpc(string playerName, string spriteSheetName, ServerRpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
        
        // Runs only on the server, which is the only place allowed to spawn networked objects.
        if (!IsServer) return; // Only the server can spawn players

        Debug.Log("Spawning player " + playerName + " with sprite " + spriteSheetName);

        // Get the client who sent the RPC
        ulong clientId = rpcParams.Receive.SenderClientId;

        // Spawn and assign player object
        GameObject playerInstance = Instantiate(playerPrefab, GetSpawnPosition(), Quaternion.identity);
        // Spawned before the sprite is set, so the sprite is applied to an object already live on
        // the network.
        playerInstance.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
        
        IAnimated animComponent = playerInstance.GetComponent<IAnimated>();
        if (animComponent != null)
        {
            animComponent.SetSprite(spriteSheetName);
        }
        else
        {
            Debug.LogWarning("No animator set on player " + playerName);

        }
    }

    private Vector3 GetSpawnPosition()
    {
        // Every player starts at the same spot; spawnPoint must be assigned.
        return spawnPoint.transform.position;
    }
}
