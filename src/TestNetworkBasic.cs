/*
 * A minimal spawn test. It clears PlayerPrefs, registers the sprite services, starts Netcode in
 * the mode named by the player's tags and, when this peer's own client connects, asks the server
 * to spawn the prefab as that client's player object. The server instantiates the prefab at
 * spawnPos, names it by whether the sender is the host, and spawns it owned by the sender.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Multiplayer.Playmode;
using System.Linq;        // for the Contains(string) call


public class TestNetworkBasic : NetworkBehaviour
{
    [SerializeField] private GameObject prefab;
    [SerializeField] private Vector3 spawnPos = new Vector3(0, 10, 0);


    private void Awake()
    {
        PlayerPrefs.DeleteAll();

        ServiceLocator.Initialize();
        ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
        ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService()); // → needs ISpriteLoader        // ← Register first

    }

    private void Start()
    {
        // The handler is subscribed before the network starts, so this peer's own connection event
        // reaches OnClientConnect.
        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnect;

        string[] tags = CurrentPlayer.ReadOnlyTags();
        var net = NetworkManager.Singleton;
        
        Debug.Log("Starting network mode with tags: " + string.Join(", ", tags));
        
        if (tags.Contains("Host"))      net.StartHost();
        else if (tags.Contains("Client")) net.StartClient();
        else if (tags.Contains("Server")) net.StartServer();
        else Debug.LogError("No valid tag found for starting network mode. Use Host, Client, or Server.");

        if (prefab == null)
        {
            Debug.LogError("Prefab is not assigned in TestNetworkBasic.");
        }
    }

    public override void OnDestroy()
    {
        // The network singleton may outlive this object, e.g. across a scene change.
        if (NetworkManager.Singleton != null)
        {
            NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnect;
        }
        base.OnDestroy();
    }

    private void OnClientConnect(ulong clientId)
    {
        Debug.Log($"[OnClientConnect] clientId: {clientId} | LocalClientId: {NetworkManager.Singleton.LocalClientId}");

        // On the server this runs for every client, so only the local id triggers a request; each
        // peer asks for its own player.
        if (clientId == NetworkManager.Singleton.LocalClientId)
        {
            Debug.Log("Connected. Spawning player.");
            SpawnPlayer();
        }
    }

    public void SpawnPlayer()
    {
        Debug.Log("SpawnPlayer called");
        if (IsClient || IsHost)
        {
            Debug.Log("Requesting player spawn on server for this client");
            RequestPlayerSpawnServerRpc();
        }
    }

    /// <summary>
    /// RequireOwnership = false lets a client call this on an object it does not own, and Netcode
    /// fills rpcParams with the sender's id.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void RequestPlayerSpawnServerRpc(ServerRpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
            
        Debug.Log("RequestPlayerSpawnServerRpc called by client ID: " + rpcParams.Receive.SenderClientId);
        
        if (!IsServer) return; // Only the server can spawn players

        GameObject playerInstance = Instantiate(prefab, spawnPos, Quaternion.identity);

        // Sender id 0 is the server's own client, so on a host its local player is named
        // HostPlayer and every remote one ClientPlayer.
        playerInstance.name = rpcParams.Receive.SenderClientId == 0 ? "HostPlayer" : "ClientPlayer";

        Debug.Log("Instantiated player object: " + playerInstance.name);

        // Spawning as a player object gives ownership to the requesting client, not to the server.
        playerInstance.GetComponent<NetworkObject>().SpawnAsPlayerObject(rpcParams.Receive.SenderClientId);    
        
        Debug.Log($"Spawned player object as player object for client ID: {rpcParams.Receive.SenderClientId}");
    }
}
