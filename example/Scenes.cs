// The game's scenes, built in code as Unity would load them from scene files: every root object is built inactive with
// its inspector fields filled, then all are activated in order, so they wake together (network manager and bootstrap
// first). Characters, crates and UI rows are the prefabs of Resources/.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static class Scenes
{
    private static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>Builds the scene named: "Arena" (the game, started by Main), a Test* bootstrap's scene, or "TileMap".</summary>
    public static void Build(string sceneName)
    {
        roots.Clear();
        switch (sceneName)
        {
            case "TileMap": TileMapScene.Build(); return;
            case "Arena": Session<Main>(); break;
            case "TestNetworkService": Session<TestNetworkService>(); break;
            case "TestLeaderboard": Session<TestLeaderboard>(); break;
            case "TestSpellCastingNetworked": Session<TestSpellCastingNetworked>(); break;
            case "TestObjectGrabberNetwork": Session<TestObjectGrabberNetwork>(); break;
            case "TestNetworkLoginUi":
                Set(Session<TestNetworkLoginUi>(), "testBarFighter", roots.First(r => r.name == "Brawler").GetComponent<BaseEntity>());
                break;
            case "TestNetworkBasic":
                NetworkManagerObject();
                Set(Bootstrap<TestNetworkBasic>(), "prefab", Resources.Load<GameObject>("NetworkBasicPlayer"));
                World(null);
                break;
            case "TestSpellCasting": Offline<TestSpellCasting>("Offline/Brawler"); break;
            case "TestObjectGrabber": Offline<TestObjectGrabber>("Offline/Crate"); break;
            case "TestMovement": Offline<TestMovement>(); break;
            case "TestBrains":
                Offline<TestBrains>("Offline/Brawler", "Offline/Crate");
                // The level designer's helpers: a note only the editor shows, a hidden marker, the origin marked.
                Root("EditorNote", new Vector3(-3, 0, -3)).AddComponent<RemoveOnStart>();
                Root("HiddenMarker", new Vector3(3, 0, -3)).AddComponent<InvisibleOnStart>();
                Root("OriginMarker").AddComponent<OriginVisualizer>();
                var brawler = roots.First(r => r.name == "Brawler");
                brawler.AddComponent<PointingDirectionGizmo>();
                brawler.AddComponent<OverrideCharacterLocation>();
                break;
            case "TestCamera":
                Bootstrap<TestCamera>();
                World(Instance("Offline/Walker", Vector3.zero).transform);
                Root("SimpleCamera", new Vector3(0, 6, -8)).AddComponent<Camera>().gameObject.AddComponent<SimpleCameraController>();
                Root("ProportionalCamera", new Vector3(0, 6, -8)).AddComponent<Camera>().gameObject.AddComponent<ProportionalTrackingCamera>();
                break;
            case "TestAppearance":
                var appearance = Bootstrap<TestAppearance>();
                var canvas = Root("Canvas").AddComponent<Canvas>();
                Set(appearance, "chibAnimated", Instance("Offline/Character", Vector3.zero).GetComponent<ChibAnimated>());
                Set(appearance, "canvas", canvas);
                World(null);
                break;
            default: throw new System.ArgumentException("No scene named " + sceneName);
        }
        // Cameras first, so the objects that wake after them find Camera.main (BillboardEffect takes it in OnEnable).
        foreach (var root in roots.OrderBy(r => r.GetComponent<Camera>() == null)) root.SetActive(true);
    }

    // The networked arena: network manager, the bootstrap with its object manager (and score tracker and leaderboard
    // where the bootstrap takes one), the join panel, spawn and respawn points, an AI brawler and a crate.
    private static T Session<T>() where T : Component
    {
        NetworkManagerObject();
        T boot = Bootstrap<T>();
        var manager = boot.gameObject.AddComponent<NetworkObjectManager>();
        Set(boot, "networkObjectManager", manager);
        Set(manager, "playerPrefab", Resources.Load<GameObject>("Player"));
        Set(manager, "spawnPoint", Root("SpawnPoint", new Vector3(0, 1, 0)));
        if (boot is Main) boot.gameObject.AddComponent<HeadlessStart>(); // after Main, which starts the session by tag
        Root("RespawnPoint", new Vector3(0, 3, 0), "Respawn");

        var canvas = Root("Canvas");
        canvas.AddComponent<Canvas>();
        Root("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
        var panel = Child(canvas, "JoinPanel");
        var join = panel.AddComponent<PlayerJoinUi>();
        Set(join, "nameInputField", Child(panel, "NameInput").AddComponent<TMP_InputField>());
        Set(join, "spriteGridContainer", Child(panel, "SpriteGrid").transform);
        Set(join, "spriteChoicePrefab", Resources.Load<GameObject>("SpriteChoiceButton"));
        var button = Child(panel, "JoinButton");
        Set(join, "submitButton", button.AddComponent<Button>());
        Child(button, "Text").AddComponent<TextMeshProUGUI>().text = "Join";

        var trackerField = typeof(T).GetFields().FirstOrDefault(f => f.FieldType == typeof(NetworkScoreTracker));
        if (trackerField != null)
        {
            trackerField.SetValue(boot, boot.gameObject.AddComponent<NetworkScoreTracker>());
            var board = Child(canvas, "Leaderboard").AddComponent<UiLeaderboard>();
            Set(board, "leaderboardParent", Child(board.gameObject, "Entries").transform);
            Set(board, "leaderboardEntryPrefab", Resources.Load<GameObject>("LeaderboardEntry"));
        }
        Instance("Brawler", new Vector3(3, 0, 3));
        Instance("Crate", new Vector3(-3, 0.5f, 2));
        World(null);
        return boot;
    }

    // An offline test scene: the bootstrap, a player tagged Player (its camera set on it) and the objects given.
    private static void Offline<T>(params string[] prefabs) where T : Component
    {
        T boot = Bootstrap<T>();
        var player = Instance("Offline/Player", Vector3.zero);
        if (typeof(T).GetField("playerObject", BindingFlags.Instance | BindingFlags.NonPublic) != null) Set(boot, "playerObject", player);
        for (int i = 0; i < prefabs.Length; i++) Instance(prefabs[i], new Vector3(3 - 6 * i, 0.5f, 3));
        World(player.transform);
    }

    private static void NetworkManagerObject()
    {
        var go = Root("NetworkManager");
        go.AddComponent<NetworkManager>();
        go.AddComponent<UnityTransport>();
        go.AddComponent<ProductionDetails>();
    }

    // The bootstrap's object, named after it; a network bootstrap is a NetworkBehaviour, so it has a NetworkObject.
    private static T Bootstrap<T>() where T : Component
    {
        var go = Root(typeof(T).Name);
        if (typeof(NetworkBehaviour).IsAssignableFrom(typeof(T))) go.AddComponent<NetworkObject>();
        return go.AddComponent<T>();
    }

    // Camera (following target, or the LocalPlayer when null), a volume with depth of field kept on it, a floor with
    // edges to fall off and a ledge to jump on.
    private static void World(Transform target)
    {
        var camera = Root("Camera", new Vector3(0, 4, -6), "MainCamera");
        camera.transform.eulerAngles = new Vector3(25, 0, 0);
        camera.AddComponent<Camera>();
        Set(camera.AddComponent<PanningFollowCameraController>(), "target", target);
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        profile.Add<DepthOfField>();
        var volume = Root("Volume");
        volume.AddComponent<Volume>().profile = profile;
        volume.AddComponent<DynamicFocus>().player = target;
        Root("Floor", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(50, 1, 20);
        Root("Ledge", new Vector3(6, 0.4f, -5)).AddComponent<BoxCollider>().size = new Vector3(4, 0.8f, 4);
    }

    private static GameObject Root(string name, Vector3 position = default, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.SetActive(false);
        go.transform.position = position;
        roots.Add(go);
        return go;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A prefab instance placed in the scene, waking with the rest of it.
    private static GameObject Instance(string path, Vector3 position)
    {
        var prefab = Resources.Load<GameObject>(path);
        prefab.SetActive(false);
        var go = Object.Instantiate(prefab, position, Quaternion.identity);
        prefab.SetActive(true);
        go.name = prefab.name;
        roots.Add(go);
        return go;
    }

    // An inspector field, private ones included.
    private static void Set(object target, string field, object value) => Program.FieldOf(target, field).SetValue(target, value);
}
