/*
 * Tests spells as the player, the AI and a remote client cast them, together with their strength
 * and the leaderboard that scores landed spells and falls. Three helpers read the private pose
 * field and step the engine one frame at a time, sampling a value or waiting on a condition. A
 * frame is 0.02 s: Until's limit of 250 frames is 5 s, and 25 frames is a 0.5 s hold. Most tests
 * turn off the brawler's AI so that the target stays still, then place the player with move
 * commands before pressing the action buttons. The leaderboard tests simulate a second client
 * through connect, "as" and "write" commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SpellTests : SceneTest
{
    /// <summary>
    /// Reads ChibAnimated's private currentPose through reflection.
    /// </summary>
    static Pose PoseOf(GameObject go) => (Pose)typeof(ChibAnimated).GetField("currentPose", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(go.GetComponent<ChibAnimated>());

    // Runs frames and returns the largest value seen.
    static float Most(int frames, Func<float> value)
    {
        // Starting at float.MinValue lets the first sample win.
        float most = float.MinValue;
        // Each sample is taken before the frame in the loop's step, so the first one sees the
        // state before any frame runs.
        for (int i = 0; i < frames; i++, Engine.Frame()) most = Mathf.Max(most, value());
        return most;
    }

    // Runs frames until the condition holds (at most 5 s) and returns the time.
    static float Until(Func<bool> condition)
    {
        // The condition is checked before each frame. After 250 frames the time is returned even
        // if the condition never held, so callers must check for that.
        for (int i = 0; i < 250 && !condition(); i++) Engine.Frame();
        return Time.time;
    }

    [Fact]
    public void PlayerInputPunchesBlocksAndWhirlsAndNoCastingCancelsACharge()
    {
        Start("--scene", "TestSpellCasting");
        GameObject player = Find("Player"), brawler = Find("Brawler");
        var caster = player.GetComponent<SpellCaster>();
        StatusManager own = player.GetComponent<StatusManager>(), its = brawler.GetComponent<StatusManager>();
        brawler.GetComponent<AiBrainBrawler>().enabled = false; // a target that stays put
        Run("frames 2\nmove 1 0\nframes 30\nmove 0 1\nframes 8\nmove 0 0\nframes 10"); // 2.2 in front of the brawler, facing it

        // A three-frame charge, then a 0.1 s NoCasting status is added while the button is still
        // held.
        Run("press Action0\nframes 3");
        own.AddStatus("Stunned", StatusType.NoCasting, 0.1f);
        Run("frames 1\nrelease Action0\nframes 20");
        Assert.Null(caster.currentSpell); // the charge was cancelled: nothing cast
        Assert.False(its.HasStatus("KnockedOut"));

        // The brawler holds a Block when the punch arrives.
        brawler.GetComponent<SpellCaster>().PrepareSpell(SpellType.Block, null);
        Run("press Action0\nframes 3\nrelease Action0");
        // Sliding marks the moment the blocked punch pushes it.
        Until(() => its.HasStatus("Sliding"));
        Assert.True(Most(10, () => brawler.transform.position.z) > 3.3f && !its.HasStatus("KnockedOut"), "a blocker is pushed, not knocked out");
        // Ends the block so that the next punch can knock the brawler out.
        brawler.GetComponent<SpellCaster>().ForceEndCurrentSpell();
        Run("frames 40"); // it walks back to its place

        Run("press Action0\nframes 3\nrelease Action0");
        // Records when the knockout began and the strength of the punch that caused it, for the
        // check on its length below.
        float knockedOut = Until(() => its.HasStatus("KnockedOut")), strength = caster.currentSpell.strength;

        Run("frames 10\npress Action2\nframes 3\nrelease Action2");
        var poses = new HashSet<Pose>();
        // Collects the player's poses while the whirlwind plays and measures how far the brawler
        // is thrown.
        float farthest = Most(40, () => { poses.Add(PoseOf(player)); return brawler.transform.position.z; });
        // The poses seen include both BlockLeft and BlockRight.
        Assert.Superset(new HashSet<Pose> { Pose.BlockLeft, Pose.BlockRight }, poses);
        Assert.True(farthest > 4, "whirlwind launches whom it hits");
        // The knockout lasts as many seconds as the punch's strength, compared to one decimal
        // place.
        Assert.Equal(strength, Until(() => !its.HasStatus("KnockedOut")) - knockedOut, 1);
    }

    [Fact]
    public void AWhirlwindFliesTheCastersWayAndAReleaseEndsOnlyItsOwnSpell()
    {
        Start("--scene", "TestSpellCasting");
        Find("Brawler").GetComponent<AiBrainBrawler>().enabled = false; // it would punch the caster
        GameObject player = Find("Player");
        var caster = player.GetComponent<SpellCaster>();
        // Forty frames moving east leave the player facing east before the whirlwind is cast.
        Run("frames 2\nmove 1 0\nframes 40\nmove 0 0\nframes 5\npress Action2\nframes 3\nrelease Action2\nframes 12"); // facing east
        Vector3 whirl = Find("WhirlWind(Clone)").transform.position - player.transform.position;
        // The whirlwind is ahead along x, with no drift in z.
        Assert.True(whirl.x > 0.3f && Mathf.Abs(whirl.z) < 0.01f, whirl.ToString());
        Run("frames 20");
        // A yaw of 90 degrees faces +x, east.
        Assert.Equal(90, player.transform.eulerAngles.y, 0);

        Run("press Action0\nframes 65\npress Action1\nframes 5\nrelease Action0\nframes 5"); // the punch went off at its longest hold
        // Releasing the punch's button does not end the block started with the other button.
        Assert.True(player.GetComponent<StatusManager>().HasStatus("Blocking"));
        Run("release Action1\nframes 5");
        // Forcing the end clears the current spell.
        caster.ForceEndCurrentSpell();
        Assert.Null(caster.currentSpell);
    }

    [Fact]
    public void AfterAWhirlwindWalkingShowsWalkAndStandingStand()
    {
        Start("--scene", "TestSpellCasting");
        Find("Brawler").GetComponent<AiBrainBrawler>().enabled = false; // it would punch the caster
        GameObject player = Find("Player");
        // Casts a whirlwind, waits 60 frames for it to finish, then walks south.
        Run("frames 2\nmove -1 0\nframes 30\nmove 0 0\nframes 5\npress Action2\nframes 8\nrelease Action2\nframes 60\nmove 0 -1\nframes 10");
        Assert.Equal(Pose.Walk, PoseOf(player));
        Run("move 0 0\nframes 10");
        Assert.Equal(Pose.Stand, PoseOf(player));
    }

    [Fact]
    public void AsHostARemoteClientsCopyReplaysItsCast()
    {
        Start("--scene", "TestSpellCastingNetworked", "--tags", "Host");
        Run("frames 5\ntype NameInput Ann\nclick JoinButton\nframes 10\nconnect\n" +
            "as 1 TestSpellCastingNetworked NetworkObjectManager RequestPlayerSpawnServerRpc Bob chib2\nframes 10");
        GameObject remote = GameObject.FindWithTag("RemotePlayer");
        var caster = remote.GetComponent<SpellCaster>();
        // Ann's network id is passed to the RPC as the punch's target.
        ulong ann = GameObject.FindWithTag("LocalPlayer").GetComponent<Unity.Netcode.NetworkObject>().NetworkObjectId;
        // The remote copy is placed at z 3, then client 1 tells the server it is preparing a punch
        // at Ann.
        Run($"write 1 {remote.name} EntityNetworked Position 0 0 3\nframes 1\nas 1 {remote.name} SpellCasterNetworked NotifyServerOfSpellPrepareServerRpc Punch {ann}\nframes 1");
        Assert.True(caster.IsPreparingSpell() && caster.currentSpell.spellType == SpellType.Punch);
        Assert.Equal(180, remote.transform.eulerAngles.y, 1); // turned to its target, due south
        // A punch being prepared shows the Block pose.
        Assert.Equal(Pose.Block, PoseOf(remote));
        // The strength arrives with the cast RPC and is used as given.
        Run($"as 1 {remote.name} SpellCasterNetworked NotifyServerOfSpellCastServerRpc Punch 4.5\nframes 1");
        Assert.Equal(4.5f, caster.currentSpell.strength);
        Assert.Equal(Pose.Punch, PoseOf(remote));
        Assert.NotNull(caster.currentSpell.projectile);
    }

    [Fact]
    public void StrengthGrowsWithLevelAndHoldTimeWithinItsClamp()
    {
        Start("--scene", "TestSpellCasting");
        Find("Brawler").GetComponent<AiBrainBrawler>().enabled = false; // it would punch the caster
        Run("frames 2");
        var caster = Find("Player").GetComponent<SpellCaster>();
        float Cast(SpellType type, int level)
        {
            // Sets the private level through reflection before each cast.
            typeof(SpellCaster).GetField("level", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(caster, level);
            BaseSpell spell = caster.PrepareSpell(type, null);
            Engine.Frames(25); // held 0.5 s, released as AiSpellCaster does
            // Released directly, and 30 frames then let the spell run its course before its
            // strength is read.
            spell.OnRelease();
            Engine.Frames(30);
            return spell.strength;
        }
        Assert.Equal(3.15f, Cast(SpellType.Punch, 20), 3); // 1 * (1 + 20 * 0.1) * (1 + 0.5 * 0.1)
        Assert.Equal(5.5f, Cast(SpellType.Whirlwind, 0), 3); // 5 * 1 * (1 + 0.5 * 0.2)
        Assert.Equal(15f, Cast(SpellType.Whirlwind, 20), 3); // 22, clamped to the maximum
        Assert.Equal(1f, Cast(SpellType.Punch, -5), 3); // 0.525, clamped to the minimum
    }

    [Fact]
    public void SpellFactoryRefusesNone() => Assert.Throws<ArgumentException>(() => SpellFactory.Create(SpellType.None));

    [Fact]
    public void LandedSpellsAndFallsScoreOnTheLeaderboardWhichASceneLoadRebuilds()
    {
        Start("--scene", "TestLeaderboard", "--tags", "Host");
        Find("Brawler").GetComponent<AiBrainBrawler>().enabled = false; // a target that stays put
        Run("frames 5\ntype NameInput Ann\nclick JoinButton\nframes 30");
        // Reads each leaderboard row as its name and score text, in the order shown.
        string[] Rows() => Find("Entries").GetComponentsInChildren<UiLeaderboardEntry>().Select(e => e.tmpName.text + " " + e.tmpScore.text).ToArray();
        Assert.Equal(new[] { "Brawler 0", "Ann 0" }, Rows());
        // Bob's player is named from the written data, so the next RPC can address it as Bob. His
        // punch hit then scores one before he disconnects.
        Run("connect\nas 1 TestLeaderboard NetworkObjectManager RequestPlayerSpawnServerRpc Bob chib2\nframes 3\nwrite 1 Player(Clone) EntityNetworked Data PlayerName=Bob\n" +
            "frames 1\nas 1 Bob SpellCasterNetworked NotifyServerOfSpellHitServerRpc Punch 0\nframes 1\ndisconnect 1\nframes 1");
        Assert.Equal(new[] { "Bob 1", "Brawler 0", "Ann 0" }, Rows()); // named after its spawn; Bob left, so the next score drops his row

        // The same moves as in the first test place Ann in front of the brawler, facing it, before
        // the punch.
        Run("move 1 0\nframes 30\nmove 0 1\nframes 8\nmove 0 0\nframes 10\npress Action0\nframes 3\nrelease Action0\nframes 20");
        Assert.Equal(new[] { "Ann 1", "Brawler 0" }, Rows()); // the punch landed and scored once

        // Walks to the crate and picks it up.
        Run("move -1 0\nframes 55\nmove 0 1\nframes 4\nmove 0 0\nframes 10\npress Interact\nframes 1\nrelease Interact\nframes 30");
        Run("move 0 -1\nframes 58\nmove 0 0\npress Interact\nframes 1\nrelease Interact\nframes 150"); // the crate is thrown off the edge
        // The fall of the crate Ann carried adds 10, taking her from 1 to 11.
        Assert.Equal(new[] { "Ann 11", "Brawler 0" }, Rows());
        Find("Crate").transform.position = new Vector3(0, -20, 0); // a later fall that nobody carried
        Run("frames 40");
        // A fall with no carrier leaves the scores unchanged.
        Assert.Equal(new[] { "Ann 11", "Brawler 0" }, Rows());

        // Loading a scene additively adds a row for its Player with no score, and keeps the
        // existing rows.
        SceneManager.LoadScene("TestMovement", LoadSceneMode.Additive);
        Run("frames 1");
        Assert.Equal(new[] { "Ann 11", "Brawler 0", "Player 0" }, Rows());
    }

    [Fact]
    public void AFallAfterItsCarrierLeftForgetsItAndADestroyedTrackerNoLongerListens()
    {
        Start("--scene", "TestLeaderboard", "--tags", "Host");
        Run("frames 5\nconnect\nas 1 TestLeaderboard NetworkObjectManager RequestPlayerSpawnServerRpc Bob chib2\nframes 3");
        GameObject crate = Find("Crate");
        ulong crateId = crate.GetComponent<Unity.Netcode.NetworkObject>().NetworkObjectId;
        // Bob moves beside the crate, picks it up through the grabber's RPC, drops it after 30
        // frames, then disconnects.
        Run($"write 1 Player(Clone) EntityNetworked Position -3 0 1\nframes 1\nas 1 Player(Clone) ObjectGrabberNetworked NotifyServerOfPickupServerRpc {crateId}\nframes 30\n" +
            "as 1 Player(Clone) ObjectGrabberNetworked NotifyServerOfDropServerRpc\nframes 10\ndisconnect 1\nframes 2");
        crate.transform.position = new Vector3(0, -20, 0);
        Run("frames 40");
        var tracker = UnityEngine.Object.FindAnyObjectByType<NetworkScoreTracker>();
        // Once the crate falls, the tracker's record of who last carried it is empty.
        Assert.Empty((System.Collections.IDictionary)typeof(NetworkScoreTracker).GetField("lastCarrier", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tracker));

        Engine.Reset(); // the network goes first, so IsServer is false when the tracker is destroyed
        // A null static event shows that no handler is left on it after teardown.
        Assert.Null(SpellCaster.OnGlobalSpellLanded);
    }

    [Fact]
    public void ARemoteFightersNameShowsOnTheLeaderboardBeforeItScores()
    {
        Start("--scene", "TestLeaderboard", "--tags", "Host");
        Run("frames 5\ntype NameInput Ann\nclick JoinButton\nframes 30\nconnect\nas 1 TestLeaderboard NetworkObjectManager RequestPlayerSpawnServerRpc Bob chib1\nframes 3\n" +
            "write 1 Player(Clone) EntityNetworked Data PlayerName=Bob SpriteSheetId=chib2\nframes 10");
        // The name written in the data shows on the leaderboard before the remote player has any
        // score.
        Assert.Contains("Bob", Find("Entries").GetComponentsInChildren<UiLeaderboardEntry>().Select(e => e.tmpName.text));
    }
}
