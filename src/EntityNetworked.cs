/*
 * Syncs an entity's position, lifecycle state and player data (name, sprite, color) over Netcode,
 * and sets up the GameObject for its role. Start tags the object as LocalPlayer, NPC, RemotePlayer
 * or RemoteNPC and removes the components that role must not run. OnNetworkSpawn has the owner
 * fill Data, then applies it locally and again on every later change. Each FixedUpdate the owner
 * publishes its transform position and BaseEntity state, while other instances apply the received
 * values. All three network variables are owner-writable, so non-owners only read them.
 */
using System;
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;
using UnityEngine.InputSystem;

public class EntityNetworked : NetworkBehaviour
{
    /// <summary>
    /// forceName and forceSprite are used only by owned instances that are not the local player; an
    /// empty string falls back to a random pick.
    /// </summary>
    [SerializeField] string forceName = "";
    [SerializeField] string forceSprite = "";
    /// <summary>
    /// The owner writes this from UpdatePosition or SetPosition; non-owners feed it to
    /// MoveNonPlayer or straight into the transform.
    /// </summary>
    [NonSerialized] public NetworkVariable<Vector3> Position = new NetworkVariable<Vector3>(default(Vector3), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    /// <summary>
    /// Starts as Undefined; UpdateState copies between this and BaseEntity.state, in the direction
    /// set by ownership.
    /// </summary>
    [NonSerialized] public NetworkVariable<EntityState> State = new NetworkVariable<EntityState>(EntityState.Undefined, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    /// <summary>
    /// The owner fills this once in OnNetworkSpawn; every instance that subscribed there runs
    /// OnPlayerDataChanged on each change.
    /// </summary>
    [NonSerialized] public NetworkVariable<PlayerData> Data = new NetworkVariable<PlayerData>(default(PlayerData), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    /// <summary>
    /// Inspector-only summary, rewritten every FixedUpdate.
    /// </summary>
    [SerializeField, TextArea(2, 5)] string debug = "";

    MoveNonPlayer moveNonPlayer;
    BaseEntity baseEntity;

    /// <summary>
    /// Both checks read tags assigned in Start, so before Start runs they see whatever tag the
    /// prefab carries.
    /// </summary>
    public bool IsRemotePlayer() => gameObject.CompareTag("RemotePlayer");
    public bool IsNPC() => gameObject.CompareTag("NPC") || gameObject.CompareTag("RemoteNPC");

    private void Start()
    {
        moveNonPlayer = GetComponent<MoveNonPlayer>();
        baseEntity = GetComponent<BaseEntity>();

        // These warnings apply only to instances that neither own the object nor run as server.
        if (!IsOwner && !IsServer && !moveNonPlayer)
        {
            Debug.LogWarning("MoveNonPlayer recommended to prevent stuttering");
        }
        if (!IsOwner && !IsServer && !baseEntity) {
            Debug.LogWarning("BaseEntity is recommended to manage State");
        }

        // A local player is also the owner, so IsLocalPlayer must be tested before IsOwner; the
        // final else covers every instance owned elsewhere.
        if (IsLocalPlayer)
        {
            gameObject.tag = "LocalPlayer";
            Debug.Log($"[EntityNetworked Start] Starting LocalPlayer: {gameObject.name}");

            // local player: we don't want move to and controller
            RemoveComponent<MoveNonPlayer>();
        }

        else if (IsOwner)
        {
            // Owned objects that are not the local player keep their AI and movement components.
            gameObject.tag = "NPC";
            Debug.Log($"[EntityNetworked Start] Starting NPC: {gameObject.name}");
        }
        else
        {
            // isPlayer was set in BaseEntity.Awake from the presence of MovePlayer, before
            // MovePlayer is removed below; without a BaseEntity, MovePlayer is looked for here.
            if (baseEntity != null ? baseEntity.isPlayer : GetComponent<MovePlayer>() != null)
            {
                gameObject.tag = "RemotePlayer";
                Debug.Log($"[EntityNetworked Start] Starting RemotePlayer: {gameObject.name}");
                // Remote players are driven by the Position variable, so local input and
                // interaction components are removed.
                RemoveComponent<MovePlayer>();
                RemoveComponent<PlayerInput>(); // Unity.inputsystem
                RemoveComponent<PlayerInteraction>();
            }
            else
            {
                gameObject.tag = "RemoteNPC";
                Debug.Log($"[EntityNetworked Start] Starting RemoteNPC: {gameObject.name}");

                // AI/NPC remote clients: no AI
                // => always remove it
                foreach (var role in GetComponents<AiBaseRole>())
                    Destroy(role);
                // Every AiBaseRole is destroyed through the loop, while RemoveComponent removes
                // only the first AiBaseBrain it finds.
                RemoveComponent<AiBaseBrain>();
            }
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        // Only the owner writes Data; other instances get the replicated value.
        if (IsOwner)
        {
            if (IsLocalPlayer)
            {
                // choose my data on my own client
                Debug.Log($"[EntityNetworked OnNetworkSpawn] Choosing LocalPlayer data because IsOwner of: {gameObject.name}");
                // Arguments are evaluated eagerly, so both random fallbacks are generated even
                // when PlayerPrefs holds saved values. Random.Range with ints excludes the upper
                // bound, so each color channel falls in 64–255 and fits the byte cast.
                Data.Value = new PlayerData
                {
                    // use playerprefs prefs first.
                    // otherwise use random name
                    PlayerName = PlayerPrefs.GetString("PlayerName", GenerateRandomName().ToString()),
                    SpriteSheetId = PlayerPrefs.GetString("Sprite", GenerateRandomSprite().ToString()),
                    PlayerColor = new Color32(
                        (byte)UnityEngine.Random.Range(64, 256),
                        (byte)UnityEngine.Random.Range(64, 256),
                        (byte)UnityEngine.Random.Range(64, 256),
                        255
                    )
                };
            }
            else
            {
                // Same color rule as the local player; only the name and sprite come from the
                // serialized overrides.
                Data.Value = new PlayerData
                {
                    // bots have forced name or sprite
                    PlayerName = forceName != "" ? forceName : GenerateRandomName(),
                    SpriteSheetId = forceSprite != "" ? forceSprite : GenerateRandomSprite(),
                    PlayerColor = new Color32(
                        (byte)UnityEngine.Random.Range(64, 256),
                        (byte)UnityEngine.Random.Range(64, 256),
                        (byte)UnityEngine.Random.Range(64, 256),
                        255
                    )
                };
            }
        }

        // on spawn: start listening for updates and apply once in any case
        Data.OnValueChanged += OnPlayerDataChanged;
        // Subscribing only covers later changes, so the current value is applied once by hand,
        // with default as the old value.
        OnPlayerDataChanged(default, Data.Value);

    }

    // update local values for local players
    // both for local instantiations, as well as when new network data arrives
    void OnPlayerDataChanged(PlayerData oldData, PlayerData newData)
    {
        // we need GetComponent so ChibStatusAnimated works too!
        IAnimated chibAnimated = GetComponent<IAnimated>();

        // change graphics whenever network data arrives.
        string spriteSheetId = newData.SpriteSheetId.ToString();
        // An empty id only logs a warning; SetSprite is still called with it below.
        if (string.IsNullOrEmpty(spriteSheetId))
        {
            Debug.LogWarning($"[PlayerData] sprite changed to {spriteSheetId}, but sprite sheet not found on {gameObject.name}");
        }

        if (chibAnimated != null)
        {
            chibAnimated.SetSprite(spriteSheetId);
        }
        else
        {
            Debug.LogWarning($"[PlayerData] sprite changed to {spriteSheetId}, but animator not found on {gameObject.name}");
        }

        // GameObject names should be identical to players,
        // so we can find a player object by name
        if (!string.IsNullOrEmpty(newData.PlayerName.ToString()))
        {
            // An empty name leaves the GameObject name unchanged.
            gameObject.name = newData.PlayerName.ToString();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribes only when spawned, matching OnNetworkSpawn, where the handler was added.
        if (IsSpawned)
        {
            Data.OnValueChanged -= OnPlayerDataChanged;
        }
    }

    FixedString64Bytes GenerateRandomSprite()
    {
        string[] spriteNames = ServiceLocator.Get<ISpriteSheetService>().GetAllSpriteNames();
        // The exclusive upper bound keeps the index within 0 to Length-1; an empty array makes
        // Range return 0, and indexing then throws.
        return spriteNames[UnityEngine.Random.Range(0, spriteNames.Length)];
    }

    FixedString64Bytes GenerateRandomName()
    {
        // Some names appear twice, for example FastSalad, so they are twice as likely to be
        // picked. Nothing checks uniqueness against other players.
        string[] names = new string[]{
	        "ThePotato", "AlphaWitch", "SilentLegend", "RogueDuck", "ChronicBurger", "ChronicTaco", "NoobPixel", "WittyKnight", "DankQueen", "MegaDog",
	        "FluffyTroll", "LilGhost", "CyberCat", "TheLlama", "OGBeast", "PixelDonut", "MagicHunter", "CrazyGoblin", "BigBear", "SneakyDragon",
	        "BetaFart", "MrDuck", "ToxicPenguin", "LazyKnight", "DarkTrash", "NeonWizard", "DrGoose", "FuzzySloth", "FastSalad", "LilMilk",
	        "xXHammer", "ShadowBurger", "EpicTroll", "NoobHunter", "WittyToaster", "AlphaPenguin", "CheesyKing", "MagicPotato", "SilentDragon", "DeadPixel",
	        "ProWizard", "NeonSloth", "FuzzyTaco", "LilNinja", "TheDonut", "OGDuck", "FluffyGoblin", "DarkKnight", "CrazyBeast", "BigKeyboard",
	        "FastPickle", "TheToaster", "DankLlama", "EpicFart", "ToxicGhost", "CheesyPenguin", "SneakyPotato", "PixelHunter", "MrCat", "ProBeast",
	        "LazyBurger", "CyberPickle", "QueenTroll", "MagicGoose", "NoobDog", "OGWizard", "NeonDonut", "BigMilk", "CrazyKnight", "FuzzyHammer",
	        "SilentBear", "ToxicDuck", "WittyGhost", "FastSalad", "MrTrash", "AlphaDog", "xXCat", "TheFart", "RoguePenguin", "LilLlama",
	        "DankClown", "EpicQueen", "DrDragon", "MagicToaster", "SneakyTroll", "OGPotato", "DarkNinja", "FastPixel", "LazyGoose", "CyberSloth",
	        "NeonMilk", "KingKnight", "TheGoblin", "FluffyBear", "DankSalad", "ProGhost", "ToxicBurger", "NoobPenguin", "MagicNinja", "OGSloth",
	        "FuzzyTroll", "CrazyClown", "SilentPickle", "AlphaHunter", "BigPotato", "TheTaco", "DrMilk", "ShadowDog", "RogueGhost", "CheesyCat",
	        "PixelDonut", "FastDuck", "LilBear", "DeadWizard", "OGKeyboard", "NeonToaster", "LazyDragon", "WittyFart", "MagicKnight", "DarkPenguin",
	        "BetaGoblin", "TheHammer", "LilTrash", "AlphaClown", "SneakyTaco", "OGNinja", "CrazySalad", "MrBear", "CyberBurger", "FluffyPickle",
	        "DankMilk", "FastWizard", "EpicToaster", "NoobDonut", "PixelLlama", "SilentGoose", "TheSloth", "DrGhost", "QueenPotato", "ToxicPenguin",
	        "CheesyKnight", "MagicPickle", "NeonFart", "LazyClown", "OGBear", "xXToaster", "BigWizard", "FuzzyGhost", "DeadKnight", "AlphaTrash",
	        "CrazyPenguin", "RogueToaster", "FluffyDonut", "MrNinja", "DankDragon", "FastGoblin", "CyberMilk", "WittyBear", "SneakyLlama", "OGCat",
	        "NoobFart", "ShadowKnight", "MagicBurger", "ProToaster", "CheesyTroll", "EpicSalad", "ToxicBear", "NeonGhost", "xXGoblin", "LilHammer",
	        "TheDog", "WittyPenguin", "CrazyPickle", "FastKeyboard", "DrTrash", "DeadDuck", "DankGoblin", "SilentDog", "DarkSloth", "NeonHunter",
	        "AlphaPenguin", "EpicBurger", "RogueKnight", "ToxicLlama", "MagicFart", "CyberPotato", "LazyCat", "OGHammer", "FluffyGhost", "TheDonut",
	        "LilKnight", "FastGoose", "BigNinja", "NoobDragon", "ProTrash", "DeadToaster", "CheesyFart", "ShadowPickle", "DankCat"
	    };
        return names[UnityEngine.Random.Range(0, names.Length)];
    }

    /// <summary>
    /// Only the first component of type T is removed. Destroy takes effect after the current update
    /// loop, so the component still exists for the rest of this frame.
    /// </summary>
    void RemoveComponent<T>() where T : Component
    {
        T comp = GetComponent<T>();
        if (comp != null) Destroy(comp);
    }

    void FixedUpdate()
    {
        // Both run on every instance; ownership inside each method decides whether it publishes or
        // applies.
        UpdatePosition();
        UpdateState();
        debug = $"PlayerData: {Data.Value.PlayerName}.  Sprite: {Data.Value.SpriteSheetId}.  Network Position: {Position.Value}.  NonPlayer Dest: {(moveNonPlayer != null ? moveNonPlayer.destination.ToString() : "null")}.  State: {State.Value}";
    }

    public void SetPosition(Vector3 newPosition)
    {
        // Non-owners return silently, because the variable is owner-writable only.
        if (!IsOwner) return; // only owner can change position via Entity
        Position.Value = newPosition;
    }

    void UpdatePosition()
    {
        // owner: publish position when it moved enough
        if (IsOwner && Vector3.Distance(transform.position, Position.Value) > 0.01f)
        {
            // Small steps accumulate until they pass 0.01 units: moving 0.004 per tick writes on
            // the third tick, at 0.012.
            Position.Value = transform.position;
        }
        // MoveNonPlayer gets the target every tick and moves toward it; without it the transform
        // snaps to the received position.
        if (!IsOwner)
        {
            // just set destination in any case
            if (moveNonPlayer != null) moveNonPlayer.SetDestination(Position.Value);
            // set transform if no movement scripts are there.
            else transform.position = Position.Value;
        }
    }

    void UpdateState()
    {
        // owner: publish state changes
        if (IsOwner && baseEntity != null && baseEntity.state != State.Value)
        {
            // The owner's BaseEntity is the source of truth, including the Alive switch made by
            // its delayed SetAlive.
            State.Value = baseEntity.state;
        }
        // remote: apply received state
        if (!IsOwner && baseEntity != null && State.Value != baseEntity.state)
        {
            // A remote BaseEntity still runs its own SetAlive after 0.1 seconds, but the next
            // FixedUpdate restores the received value whenever they differ.
            baseEntity.SetState(State.Value);
        }
    }
}
