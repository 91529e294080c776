/*
 * Starts Unity Netcode in the mode named by the current player's tags and wires up the connection
 * callbacks that drive player setup. The server refuses new connections once ten clients are
 * connected. When this peer's own client connects, a name and sprite come from the join UI, or are
 * made up if no UI exists, and go to the registered IObjectManager's SpawnPlayer. On disconnect,
 * the server has the object manager despawn what that client owned; this is skipped if no
 * IObjectManager was registered when Initialize ran.
 */
using Unity.Jobs;
using Unity.Netcode;
using Unity.Multiplayer.Playmode;
using System.Linq;        // for the Contains(string) call
using UnityEngine;

public class NetworkService : INetworkService, IGameService 
{
    public void constructor() { }

    private IObjectManager objectManager;
    private NetworkManager networkManager;



    /// <summary>
    /// Callbacks and approval are set before the Start call below, so they are already in place for
    /// this peer's own connection.
    /// </summary>
    public void Initialize()
    {
        networkManager = NetworkManager.Singleton;
        if (networkManager.IsServer || networkManager.IsHost)
        {
            networkManager.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, UnityEngine.SceneManagement.LoadSceneMode.Single);
        }

        networkManager.OnClientConnectedCallback += OnClientConnected;
        networkManager.OnClientDisconnectCallback += OnClientDisconnected;

        networkManager.NetworkConfig.ConnectionApproval = true;
        // Assignment replaces whatever approval callback was set before rather than adding to it.
        networkManager.ConnectionApprovalCallback = ApprovalCheck;



        // Start based on scene-assigned tag
        string[] tags = CurrentPlayer.ReadOnlyTags();
        // Tags are checked in the order Host, Client, Server, so a player tagged both Host and
        // Client starts as host.
        if (tags.Contains("Host"))      networkManager.StartHost();
        else if (tags.Contains("Client")) networkManager.StartClient();
        else if (tags.Contains("Server")) networkManager.StartServer();
        else Debug.LogError("No valid tag found for starting network mode. Use Host, Client, or Server.");
        
        objectManager = ServiceLocator.Get<IObjectManager>();
        if (objectManager == null)
        {
            Debug.LogError("NetworkService requires an IObjectManager to be registered in the ServiceLocator.");
        }
    }

    private void ApprovalCheck(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
    {
        // Reject if too many clients
        if (NetworkManager.Singleton.ConnectedClients.Count >= 10)
        {
            Debug.LogWarning("Connection rejected: too many clients");
            response.Approved = false;
            return;
        }
        
        // Allow connection
        response.Approved = true;
        response.CreatePlayerObject = true;
        
    }

    private void OnClientConnected(ulong clientId)
    {
        Debug.Log("Client connected: " + clientId);

        // On the server this callback fires for every client, so only the event for this peer's
        // own id opens the join UI or spawns a player.
        if (clientId == NetworkManager.Singleton.LocalClientId)
        {
            PlayerJoinUi ui = PlayerJoinUi.instance;
            if (ui != null)
            {
                ui.Show((playerName, spriteSheetName) =>
                {
                    ServiceLocator.Get<IObjectManager>().SpawnPlayer(playerName, spriteSheetName);
                });
            }
            else
            {
                Debug.LogWarning("PlayerJoinUI not found in scene. Make sure it's added to a GameObject.  Spawning with a random player name and sprite.");
                
                // just make up a player name and sprite.
                var allSpriteNames = ServiceLocator.Get<ISpriteSheetService>().GetAllSpriteNames();
                string playerName = "Player" + clientId;
                // Random.Range with int arguments excludes the upper bound, so with four names the
                // index is 0 to 3.
                string spriteSheetName = allSpriteNames[Random.Range(0, allSpriteNames.Length)];

                PlayerPrefs.SetString("PlayerName", playerName);
                PlayerPrefs.SetString("Sprite", spriteSheetName);
                ServiceLocator.Get<IObjectManager>().SpawnPlayer(playerName, spriteSheetName);
            }

        }
    }
    
    private void OnClientDisconnected(ulong clientId)
    {
        Debug.Log("Client disconnected: " + clientId);
        // Only the server despawns, and only when an IObjectManager was registered.
        if (objectManager != null && networkManager.IsServer)
        {
            objectManager.DespawnPlayer(clientId);
        }
    }

    public bool IsConnected()
    {
        return NetworkManager.Singleton != null && NetworkManager.Singleton.IsConnectedClient;
    }
}
