/*
 * Checks the scene helpers by starting scenes through SceneTest's command runner, then reading
 * state back from components, the recorded gizmo calls and the captured log. The first test runs
 * two scenes one after the other: an appearance scene whose buttons set poses and sprites, then a
 * networked scene started as host. The other tests check teleporting, hiding, removing and gizmo
 * drawing in one scene, the tag and collider utilities, and the service locator's error for a
 * missing service. Poses come from ChibAnimated's private currentPose field through reflection.
 */
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class SceneHelperTests : SceneTest
{
    [Fact]
    public void TestScenesPoseButtonsFallBackAndRandomSpriteAndTheHostsPlayerIsNamed()
    {
        Random.InitState(1); // Random Sprite may draw the sheet already shown: this seed does not
        Start("--scene", "TestAppearance");
        var character = Find("Character").GetComponent<ChibAnimated>();
        // A local function rather than a stored value, so each call reads the pose after the
        // commands run so far.
        Pose CurrentPose() => (Pose)typeof(ChibAnimated).GetField("currentPose", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(character);
        // Two frames let the scene start up before the click.
        Run("frames 2\nclick PunchButton\nframes 20");
        Assert.Equal(Pose.Punch, CurrentPose());
        Run("frames 10");
        // 20 and 10 frames at 0.02 s each (250 frames make 5 s in SpellTests) is 0.6 s since the
        // click, past Punch's 0.5 s.
        Assert.Equal(Pose.Stand, CurrentPose()); // after 0.5 s
        // Cheer comes 5 frames (0.1 s) after Punch, so Punch's reset would fall 0.4 s into Cheer's
        // 1 s. Forty frames is 0.8 s, still inside it.
        Run("click PunchButton\nframes 5\nclick CheerButton\nframes 40");
        Assert.Equal(Pose.Cheering, CurrentPose()); // Punch's pending reset does not cut Cheer's 1 s short
        Assert.Equal("default", character.GetComponentInChildren<SpriteRenderer>().sprite.texture.name);
        Run("click Random SpriteButton\nframes 1");
        Assert.NotEqual("default", character.GetComponentInChildren<SpriteRenderer>().sprite.texture.name);

        // A second scene in the same test, started with the Host tag so its player belongs to the
        // host.
        Start("--scene", "TestNetworkBasic", "--tags", "Host");
        Run("frames 2");
        // The host's own client has id 0.
        Assert.Equal(0ul, Find("HostPlayer").GetComponent<NetworkObject>().OwnerClientId);
        Object.Destroy(Object.FindAnyObjectByType<TestNetworkBasic>().gameObject); // the network outlives it
        Run("frames 1\nconnect\nframes 1");
        // Client 1 still connects, but the destroyed component must not log its connection message
        // any more.
        Assert.False(Logged("[OnClientConnect] clientId: 1"));
    }

    [Fact]
    public void SceneHelpersTeleportOnceHideRemoveDrawGizmosAndFindOrFitColliders()
    {
        Start("--scene", "TestBrains"); // the helpers as the scene places them
        GameObject brawler = Find("Brawler"), player = Find("Player"), hidden = Find("HiddenMarker"), note = Find("EditorNote");
        var teleport = brawler.GetComponent<OverrideCharacterLocation>();
        Run("frames 2");
        // The marker was found while still active and is inactive after two frames.
        Assert.False(hidden.activeSelf);
        // Uses == because Unity objects that have been destroyed compare equal to null.
        Assert.True(note == null);
        // The arrow starts one unit above the brawler and runs one unit along its facing.
        Vector3 start = brawler.transform.position + Vector3.up;
        Assert.Contains($"Sphere {Find("OriginMarker").transform.position} 0.1 {Color.red}", Gizmos.Recorded);
        Assert.Contains($"Line {start} {start + brawler.transform.forward} {Color.cyan}", Gizmos.Recorded);
        Assert.Equal(4, Gizmos.Recorded.Count); // the dot, the arrow's line and its two head lines

        (teleport.x, teleport.y, teleport.z, teleport.overridePosition) = (-2, 0, -4, true);
        Run("frames 1");
        Assert.Equal(new Vector3(-2, 0, -4), brawler.GetComponent<MoveNonPlayer>().destination);
        // One frame moves the brawler within 0.1 of the point and clears the flag, so the override
        // happens only once.
        Assert.True(Vector3.Distance(new Vector3(-2, 0, -4), brawler.transform.position) < 0.1f && !teleport.overridePosition);
        Run("frames 10");
        // Ten more frames still leave exactly one log line, so the move did not repeat.
        Assert.Single(Log, l => l.Contains("Overridden position to"));

        // The null and empty tags add nothing, and the result keeps the order of the tags asked
        // for.
        Assert.Equal(new[] { Find("Camera"), player }, Utils.GetObjectsByTags("MainCamera", null, "", "Player"));
        var controller = player.GetComponent<CharacterController>();
        BoxCollider box = Utils.CreateMatchingBoxCollider(controller);
        // The box copies the controller's bounds, a height of 2 centred one unit up.
        Assert.Equal((new Vector3(0, 1, 0), new Vector3(1, 2, 1)), (box.center, box.size));
        Assert.Same(box, Utils.CreateMatchingBoxCollider(controller, true)); // resized, not added again
        // Passing true reshapes the same box into a slab 0.1 high at the feet.
        Assert.Equal((new Vector3(0, 0.05f, 0), new Vector3(1, 0.1f, 1)), (box.center, box.size));
    }

    [Fact]
    public void AMissingServiceLogsAnErrorAndGivesDefault()
    {
        ServiceLocator.Initialize();
        ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
        // Nothing registered an IScoreTracker, so Get logs an error and returns null.
        Assert.Null(ServiceLocator.Get<IScoreTracker>());
        Assert.True(Logged("[Error] [ServiceLocator] Missing service: IScoreTracker"));
        Assert.True(Logged("Registered: ISpriteLoader"));
    }
}
