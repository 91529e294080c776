/*
 * Play tests in the arena. Join starts the host, silences the AI brawler and joins a player named
 * Ann through the menu. Remote then connects client 1 and asks the server to spawn Bob's player.
 * Run scripts move, press buttons, orbit the camera, write networked positions and call server
 * RPCs as a given client, then the tests check poses, carrying and positions. PoseOf reads the
 * animator's private pose by reflection. The fall tests hook FallOffRespawner's static event or
 * search the log.
 */
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using Xunit;

/// <summary>Jobs 4, 7 and 8 (move and jump, grab and throw, fall off) played in the arena as host, and the server's pickup rules.</summary>
public class PlayerTests : SceneTest
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from seed 1.
    /// </summary>
    public PlayerTests() => Random.InitState(1); // the AI brawler beside the player picks its moves at random

    private GameObject Join()
    {
        Start("--tags", "Host");
        // Disabled before any frame runs, so the brawler never acts in these tests.
        Find("Brawler").GetComponent<AiBrainBrawler>().enabled = false; // its punches aim true and would knock the player out
        Run("frames 2\ntype NameInput Ann\nclick JoinButton\nframes 50");
        return GameObject.FindWithTag("LocalPlayer");
    }

    /// <summary>
    /// Needs a running host, so it is called only after Join.
    /// </summary>
    private static GameObject Remote()
    {
        Run("connect\nas 1 Main NetworkObjectManager RequestPlayerSpawnServerRpc Bob chib2\nframes 2");
        return GameObject.FindWithTag("RemotePlayer");
    }

    /// <summary>
    /// If the field is renamed, GetField returns null and this throws a NullReferenceException.
    /// </summary>
    private static Pose PoseOf(GameObject go) =>
        (Pose)typeof(ChibAnimated).GetField("currentPose", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(go.GetComponent<ChibAnimated>());

    [Fact]
    public void WalksCameraRelativeStopsAndJumpsHigherTheLongerJumpIsHeld()
    {
        GameObject player = Join();
        var movement = player.GetComponent<BaseMovement>();
        Assert.True(movement.isGrounded);
        Assert.Equal(Pose.Stand, PoseOf(player));

        // 30 px at 3 degrees each, as the camera test measures, is 90 degrees.
        Run("mouse down 1\nmouse move 30 0\nframes 1\nmouse up 1\nframes 40"); // orbit the camera a quarter turn right
        Vector3 start = player.transform.position;
        Run("move 0 1\nframes 20");
        Assert.Equal(Pose.Walk, PoseOf(player));
        Vector3 walked = player.transform.position - start;
        Assert.InRange(walked.x, 1.5f, 2f); // forward is the camera's forward, snapped to the grid: +x
        Assert.Equal(0, walked.z, 3);

        Run("move 0 0\nframes 2");
        Vector3 stopped = player.transform.position;
        Run("frames 10");
        Assert.True(Vector3.Distance(stopped, player.transform.position) < 0.01f);
        Assert.Equal(Pose.Stand, PoseOf(player));

        // Presses Jump and releases it after holdFrames frames, keeping the highest y over 60
        // frames. Five frames after the release the pose must be Fall. It then checks the landing
        // is back on the ground at the start height and returns the peak height.
        float Jump(int holdFrames)
        {
            float ground = player.transform.position.y, peak = ground;
            Run("press Jump");
            for (int f = 0; f < 60; f++)
            {
                if (f == holdFrames) Run("release Jump");
                Run("frames 1");
                peak = Mathf.Max(peak, player.transform.position.y);
                if (f == holdFrames + 5) Assert.Equal(Pose.Fall, PoseOf(player));
            }
            Assert.True(movement.isGrounded);
            Assert.Equal(ground, player.transform.position.y, 3);
            return peak - ground;
        }
        // Held for 2, 12 and 25 frames, in turn from the same spot.
        float tap = Jump(2), full = Jump(12), longer = Jump(25);
        Assert.True(full > tap + 0.3f, $"{tap} {full}");
        Assert.Equal(full, longer, 2); // held past 0.2 s it goes no higher

        var status = player.GetComponent<StatusManager>();
        // NoMovement for 0.3 s: ten frames of walking must leave the player where it stopped
        // before the jumps.
        status.AddStatus("Stuck", StatusType.NoMovement, 0.3f);
        Run("move 0 1\nframes 10");
        Assert.True(Vector3.Distance(stopped, player.transform.position) < 0.01f);
        Run("frames 20");
        Assert.True(player.transform.position.x > stopped.x + 0.5f); // walks on once it expires
    }

    [Fact]
    public void InteractPicksUpTheCrateCarriesItOverheadAndThrowsIt()
    {
        GameObject player = Join(), crate = Find("Crate");
        var carryable = crate.GetComponent<Carryable>();
        // Round to the crate's left side, then walk up against it (it is solid), facing it (+x).
        Run("move -1 0\nframes 50\nmove 0 1\nframes 20\nmove 1 0\nframes 20\nmove 0 0\nframes 20");
        // Kneel shows first, and the crate is only taken once the kneel has played, by 20 frames.
        Run("press Interact\nframes 5");
        Assert.Equal(Pose.Kneel, PoseOf(player));
        Assert.False(carryable.isBeingCarried);
        Run("frames 15");
        Assert.True(carryable.isBeingCarried);
        Run("frames 1");
        // A carried crate sits at the player's position, with its sprite raised by the
        // controller's height, overhead.
        Assert.Equal(player.transform.position, crate.transform.position);
        Assert.Equal(player.GetComponent<CharacterController>().height, crate.GetComponentInChildren<SpriteRenderer>().transform.localPosition.y);

        Vector3 from = player.transform.position;
        // Interact is released, then pressed again; a press while carrying throws the crate.
        Run("release Interact\nframes 1\npress Interact\nframes 2");
        Assert.False(carryable.isBeingCarried);
        Assert.True(crate.transform.position.y > 2);
        Run("frames 60");
        Assert.Equal(0.5f, crate.transform.position.y, 3); // on the floor
        // The throw goes along the facing, +x, by more than 5, with z within 0.1 of the start, and
        // the crate comes to rest.
        Assert.InRange(crate.transform.position.z - from.z, -0.1f, 0.1f);
        Assert.True(crate.transform.position.x > from.x + 5, crate.transform.position.ToString());
        Assert.Equal(Vector3.zero, crate.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void AKnockoutMidKneelShowsDeadAndInteractPicksUpOnlyTheNearestOfTwo()
    {
        GameObject player = Join(), crate = Find("Crate"), remote = Remote();
        Run("move 0 1\nframes 20\nmove -1 0\nframes 19\nmove 0 0\nframes 5\npress Interact\nframes 5\nrelease Interact"); // facing the crate
        var knockedOut = new[] { StatusType.NoMovement, StatusType.NoRotation, StatusType.NoCasting, StatusType.NoInteracting };
        // 0.6 s of knockout during the kneel: 20 frames later the pose must be Dead.
        player.GetComponent<StatusManager>().AddStatus("KnockedOut", knockedOut, 0.6f);
        Run("frames 20");
        Assert.Equal(Pose.Dead, PoseOf(player));
        // After the status runs out, walking shows Walk again.
        Run("frames 20\nmove -1 0\nframes 3\nmove 0 0");
        Assert.Equal(Pose.Walk, PoseOf(player));

        // Knocked out for 4 s, so the remote player can be carried, as in the AI tests.
        remote.GetComponent<StatusManager>().AddStatus("KnockedOut", knockedOut, 4f);
        // Puts the remote nearer than the crate, so the one press must pick up the remote alone.
        Run($"write 1 {remote.name} EntityNetworked Position -2.3 0 2.6\nframes 10\npress Interact\nframes 20"); // beside the crate, nearer
        Assert.Equal(remote, player.GetComponent<ObjectGrabber>().GetCarriedObject());
        Assert.True(remote.GetComponent<Carryable>().isBeingCarried && !crate.GetComponent<Carryable>().isBeingCarried);
    }

    [Fact]
    public void ServerRefusesAPickupTooFarOrOfACarriedObject()
    {
        GameObject player = Join(), crate = Find("Crate");
        // Taken before Remote, since the id is needed in the RPC scripts below.
        ulong crateId = crate.GetComponent<NetworkObject>().NetworkObjectId;
        GameObject remote = Remote();

        // From (9, 0, 9) the remote is too far, and the server must log the refusal and leave the
        // crate alone.
        Run($"write 1 {remote.name} EntityNetworked Position 9 0 9\nframes 1\nas 1 {remote.name} ObjectGrabberNetworked NotifyServerOfPickupServerRpc {crateId}\nframes 20");
        Assert.True(Logged("Server: Player 1 too far from object"));
        Assert.False(crate.GetComponent<Carryable>().isBeingCarried);

        // As client 0, the host's player picks the crate up first.
        Run($"as 0 Ann ObjectGrabberNetworked NotifyServerOfPickupServerRpc {crateId}\nframes 20"); // the host's player, 3.6 away
        // Now near enough, the remote is refused because the crate is already carried.
        Run($"write 1 {remote.name} EntityNetworked Position -3 0 1\nframes 1\nas 1 {remote.name} ObjectGrabberNetworked NotifyServerOfPickupServerRpc {crateId}\nframes 20");
        Assert.True(Logged("already carried by 0"));
        Assert.False(remote.GetComponent<ObjectGrabber>().isCarryingObject);
        Assert.Equal(crate, player.GetComponent<ObjectGrabber>().GetCarriedObject());
        Assert.Equal(player.transform.position, crate.transform.position);
    }

    [Fact]
    public void FallingOffTheFloorRespawnsAtTheRespawnPoint()
    {
        GameObject player = Join(), fell = null;
        float fellAtY = 0, belowSince = -1;
        // Records the object and its height when the event fires.
        void OnFell(GameObject go) => (fell, fellAtY) = (go, go.transform.position.y);
        FallOffRespawner.OnFellOffScreen += OnFell;
        try
        {
            Run("move -1 0");
            for (int f = 0; f < 400 && fell == null; f++)
            {
                Run("frames 1");
                // The first time the player drops below -10 starts the clock.
                if (belowSince < 0 && player.transform.position.y < -10) belowSince = Time.time;
            }
        }
        finally { FallOffRespawner.OnFellOffScreen -= OnFell; }
        Assert.Equal(player, fell);
        Assert.True(fellAtY < -10); // raised before the move
        // Rounded to one decimal, the event comes 0.5 s after the player crossed -10.
        Assert.Equal(0.5f, Time.time - belowSince, 1);
        Assert.Equal(Find("RespawnPoint").transform.position, player.transform.position);
    }

    [Fact]
    public void ShortDipsBelowTheLineDoNotAddUpToARespawn()
    {
        Join();
        GameObject remote = Remote();
        // A script line that writes the remote player's networked position to (5, y, -5).
        string at(float y) => $"write 1 {remote.name} EntityNetworked Position 5 {y} -5\n";
        // Two 15-frame dips below -11 with 5 frames at 0 between; the time below must start over
        // after each return.
        Run(at(-11) + "frames 15\n" + at(0) + "frames 5\n" + at(-11) + "frames 15");
        Assert.False(Logged("fell off"));
        // 15 more frames make the second dip 30 frames long, enough for the respawn.
        Run("frames 15");
        Assert.True(Logged($"Object {remote.name} fell off"));
        Assert.False(Logged("No EntityNetworked")); // it has one, owned by its client
    }
}
