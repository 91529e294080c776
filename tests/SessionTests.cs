/*
 * Starts the default arena with network tags or batch mode and checks the NetworkManager's role,
 * the join panel, remote clients and connection approval. Clients are simulated with the runner's
 * commands: connect and disconnect add and drop a client id, "as" calls a server RPC on that
 * client's behalf, and "write" sets a networked value as that client. The first test goes through
 * a table of start arguments and resets the engine and log before each case. It then reads
 * UnityTransport's private fields through reflection to see where the transport points.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 1-3 (session, join, networked entity) in the arena, and the rules of joining and connecting.</summary>
public class SessionTests : SceneTest
{
    /// <summary>
    /// A property, so every use reads the singleton again after each reset and start.
    /// </summary>
    private static NetworkManager Net => NetworkManager.Singleton;

    [Fact]
    public void TagsStartHostClientOrServerAndHeadlessStartsAServer()
    {
        (string[] args, bool server, bool client, string log)[] cases =
        {
            (new[] { "--tags", "Host" }, true, true, "Client connected: 0"),
            (new[] { "--tags", "Client" }, false, true, "Client connected: 1"),
            (new[] { "--tags", "Server" }, true, false, "[Main] Services Initialized"),
            (new string[0], false, false, "No valid tag found for starting network mode"),
            (new[] { "-batchmode" }, true, false, "[HeadlessStart] Starting as Server"), // no tag: the error, then HeadlessStart
            (new[] { "-batchmode", "--tags", "Server" }, true, false, "Cannot start: the NetworkManager is already running"),
        };
        // Each case resets the engine and clears the log, so its state and messages come only from
        // its own start.
        foreach (var (args, server, client, log) in cases)
        {
            Engine.Reset();
            Log.Clear();
            Start(args);
            Run("frames 1");
            // The joined arguments become the failure message, so a failing case names itself.
            Assert.True(Logged(log), string.Join(" ", args));
            // A client should also be a connected client, and neither holds without the Client or
            // Host role.
            Assert.Equal((server, client, client), (Net.IsServer, Net.IsClient, Net.IsConnectedClient));
            Assert.NotNull(ServiceLocator.Get<IObjectManager>());
            Assert.Equal(client, ServiceLocator.Get<INetworkService>().IsConnected());
        }

        // ProductionDetails points the transport at the production host only when inProduction is set.
        string Stored(string field) => (string)typeof(UnityTransport).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(Object.FindAnyObjectByType<UnityTransport>());
        // Before the production flag is set, the transport has no address stored.
        Assert.Null(Stored("address"));
        Engine.Reset();
        Start("--tags", "Host");
        // Set before any frame runs, so the flag is already in place when ProductionDetails acts
        // during the next frame.
        Object.FindAnyObjectByType<ProductionDetails>().inProduction = true;
        Run("frames 1");
        Assert.Equal("www.gameserver.example", Stored("address"));
        var transport = Object.FindAnyObjectByType<UnityTransport>();
        Assert.True(transport.UseWebSockets && transport.UseEncryption); // a secure WebSocket, no listen address
        Assert.Null(Stored("listenAddress"));
    }

    [Fact]
    public void JoinPanelSpawnsThePlayerWithTheChosenNameAndSprite()
    {
        PlayerPrefs.SetString("PlayerName", "Ann");
        Start("--tags", "Host");
        Run("frames 2");
        // The name stored in PlayerPrefs fills the input field.
        Assert.Equal("Ann", Find("NameInput").GetComponent<TMP_InputField>().text);
        // The first sprite starts out selected, shown by its outline.
        Assert.True(Find("chib1").GetComponent<Outline>().enabled);
        Run("click chib2\ntype NameInput Bob\nframes 1");
        // Clicking another sprite moves the outline to it, so only one is selected.
        Assert.Equal(new[] { false, true }, new[] { "chib1", "chib2" }.Select(n => Find(n).GetComponent<Outline>().enabled));
        Run("click JoinButton\nframes 2");

        GameObject player = GameObject.FindWithTag("LocalPlayer");
        Assert.Equal("Bob", player.name);
        Assert.Equal(new Vector3(0, 1, 0), Find("SpawnPoint").transform.position);
        // Spawned at the spawn point one unit up, the player falls and settles within 0.2 of it.
        Assert.True(Vector3.Distance(new Vector3(0, 1, 0), player.transform.position) < 0.2f); // dropping onto the floor
        Assert.Equal("chib2", player.GetComponentInChildren<SpriteRenderer>().sprite.texture.name);
        Assert.False(Find("Canvas").transform.Find("JoinPanel").gameObject.activeSelf);
        // The choices are saved to PlayerPrefs, which SceneTest keeps in a temporary folder.
        Assert.Equal(("Bob", "chib2"), (PlayerPrefs.GetString("PlayerName"), PlayerPrefs.GetString("Sprite")));
    }

    [Fact]
    public void JoinRefusesAnEmptyOrBlankName()
    {
        Start("--tags", "Host");
        // Both the empty name and a name of spaces only must be refused.
        foreach (string name in new[] { "", "   " })
        {
            Log.Clear();
            Run("frames 2");
            Find("NameInput").GetComponent<TMP_InputField>().text = name; // as `type` does; its line drops spaces
            Run("click JoinButton\nframes 2");
            Assert.True(Logged("[Warning] Player name is empty. Please enter a name."));
            Assert.Null(GameObject.FindWithTag("LocalPlayer"));
            // The panel stays open so that another name can be entered.
            Assert.True(Find("JoinPanel").activeInHierarchy);
        }
    }

    [Fact]
    public void RemoteClientsPlayerIsARemoteCopyThatFollowsItsPositionAndLeavesWithItsShadow()
    {
        Start("--tags", "Host");
        // Client 1 connects, then asks the server, as client 1, to spawn its player with a name
        // and a sprite.
        Run("frames 2\nconnect\nas 1 Main NetworkObjectManager RequestPlayerSpawnServerRpc Bob chib2\nframes 2");
        GameObject remote = GameObject.FindWithTag("RemotePlayer");
        Assert.Equal(1ul, remote.GetComponent<NetworkObject>().OwnerClientId);
        // The host's copy of a remote player has none of the components that read local input.
        Assert.Null(remote.GetComponent<MovePlayer>());
        Assert.Null(remote.GetComponent<PlayerInput>());
        Assert.Null(remote.GetComponent<PlayerInteraction>());

        // A position written by client 1 is applied to the host's copy.
        Run($"write 1 {remote.name} EntityNetworked Position 2 0 -1\nframes 2");
        Assert.Equal(new Vector3(2, 0, -1), remote.transform.position);

        Run("disconnect 1\nframes 1");
        // Unity's bool conversion of a destroyed object is false.
        Assert.False(remote);
        Assert.Null(Find("Player(Clone)'s Shadow")); // its shadow goes with it
        Assert.False(Net.ConnectedClients.ContainsKey(1));
    }

    [Fact]
    public void ApprovalRefusesTheEleventhClient()
    {
        Start("--tags", "Host");
        Run("frames 2");
        // Nine connects plus the host's own client make ten, all accepted.
        Run(string.Concat(Enumerable.Repeat("connect\n", 9))); // the host's own client counts as the first
        Assert.False(Logged("too many clients"));
        Assert.Equal(10, Net.ConnectedClients.Count);
        // The eleventh is refused, so the count stays at ten.
        Run("connect");
        Assert.True(Logged("[Warning] Connection rejected: too many clients"));
        Assert.Equal(10, Net.ConnectedClients.Count);
    }
}
