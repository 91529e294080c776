/*
 * Tests of the AI brawler, run in the TestBrains scene or in the arena as host. Where the brain's
 * random choices matter, each test seeds Random first. Each test then advances the game with
 * Engine.Frame or with Run scripts. The brain's current role shows as a component on the brawler
 * (AiPatrol, AiSpellCaster, AiObjectGrabber, all found as AiBaseRole), so the tests poll for those
 * components frame by frame. The follow test skips the frame loop: it moves the target, calls
 * UpdateState directly, and reads MoveNonPlayer.destination relative to the brawler.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AiTests : SceneTest
{
    [Fact]
    public void ABrawlerLeftAlonePatrolsThenAttacksTheNearestFighterAndGrabsWhatItKnockedOut()
    {
        Random.InitState(22); // the brain picks its states at random: this seed patrols first
        Start("--scene", "TestBrains");
        GameObject brawler = Find("Brawler"), player = Find("Player");
        // Each event goes into seen once, in the order it was first observed, so the final Assert
        // checks both that all four happened and the order they happened in.
        var seen = new List<string>();
        Vector3 patrolFrom = brawler.transform.position;
        for (int i = 0; i < 400; i++)
        {
            Engine.Frame();
            void See(bool now, string what) { if (now && !seen.Contains(what)) seen.Add(what); }
            // patrolFrom follows the brawler on every frame it has no AiPatrol, so the distance is
            // measured from where the current patrol began.
            if (!brawler.GetComponent<AiPatrol>()) patrolFrom = brawler.transform.position;
            See(brawler.GetComponent<AiPatrol>() && Vector3.Distance(brawler.transform.position, patrolFrom) > 0.5f, "patrols");
            // This counts only while the role is AiSpellCaster and the current spell targets the
            // player; with no spell, the target reads as null and this fails.
            See(brawler.GetComponent<AiSpellCaster>() && brawler.GetComponent<SpellCaster>().currentSpell?.target == player, "attacks the player");
            See(player.GetComponent<StatusManager>().HasStatus("KnockedOut"), "knocks it out");
            See(brawler.GetComponent<ObjectGrabber>().GetCarriedObject() == player, "carries it");
        }
        Assert.Equal(new[] { "patrols", "attacks the player", "knocks it out", "carries it" }, seen);
    }

    [Fact]
    public void FollowFleesTooCloseApproachesTooFarAndHoldsStillInBetween()
    {
        Start("--scene", "TestBrains");
        Run("frames 2");
        var brain = Find("Brawler").GetComponent<AiBaseBrain>();
        GameObject target = Find("Player");
        brain.SetFollowTarget(target);
        // Puts the target the given distance along +x and forces one UpdateState. It returns the
        // destination's x offset from the brawler: negative moves away, zero holds still, positive
        // approaches.
        float DestinationAt(float distance)
        {
            target.transform.position = brain.transform.position + Vector3.right * distance;
            brain.UpdateState();
            return brain.GetComponent<MoveNonPlayer>().destination.x - brain.transform.position.x;
        }
        brain.SetFollowDistance(FollowDistance.StandingClose); // flee under 1.2, approach past 2.5
        Assert.Equal(-12f, DestinationAt(1f), 3); // runs ten flee distances away
        // 2 lies between the 1.2 flee and 2.5 approach distances, so the destination stays on the
        // brawler.
        Assert.Equal(0f, DestinationAt(2f), 3);
        Assert.Equal(1.8f, DestinationAt(3f), 3); // stops just outside the flee distance
        brain.SetFollowDistance(FollowDistance.ArmsReach); // flee under 0.7, approach past 0.9
        // Approaching stops the flee distance short of the target: 2 - 0.7 = 1.3, just as 3 - 1.2
        // gave 1.8 above.
        Assert.Equal(1.3f, DestinationAt(2f), 3);
        // 0.8 lies between 0.7 and 0.9, so the brawler holds still.
        Assert.Equal(0f, DestinationAt(0.8f), 3);
        brain.SetTarget(null); // a target gone: holds still
        brain.UpdateState();
        Assert.Equal(brain.transform.position, brain.GetComponent<MoveNonPlayer>().destination);
    }

    [Fact]
    public void ALoneBrawlerWalksFromPatrolPointToPatrolPointOnTheFloor()
    {
        Start("--tags", "Host"); // the arena with nobody joined
        Transform brawler = Find("Brawler").transform;
        float walked = 0;
        for (int i = 0; i < 30; i++)
        {
            // Each pass adds only the straight-line distance covered over 50 frames, so turns
            // within a pass go uncounted and the total is a lower bound.
            Vector3 from = brawler.position;
            Run("frames 50");
            walked += Vector3.Distance(from, brawler.position);
        }
        Assert.True(walked > 30, $"walked {walked} m in 30 s"); // more than one patrol walk, each cut off within 1 s before
        Assert.True(brawler.position.y > -1); // still on the floor
    }

    [Fact]
    public void AFirstChoiceOfGrabTakesEffectAndGoesForTheCrate()
    {
        Random.InitState(0); // this seed's first choice is Grab
        Start("--scene", "TestBrains");
        GameObject brawler = Find("Brawler"), player = Find("Player"), crate = Find("Crate");
        player.GetComponent<Carryable>().allowCarrying = true; // as if knocked out, so the brawler's target is carryable
        player.transform.position = new Vector3(3, 0, -5); // farther from the brawler than the crate
        // Waits up to 150 frames for the brain's first role to appear as an AiBaseRole component.
        for (int i = 0; i < 150 && !brawler.GetComponent<AiBaseRole>(); i++) Engine.Frame();
        Assert.IsType<AiObjectGrabber>(brawler.GetComponent<AiBaseRole>());
        bool carried = false;
        // The frame advances after each check, and a single frame with the crate carried is
        // enough.
        for (int i = 0; i < 150; i++, Engine.Frame()) carried |= brawler.GetComponent<ObjectGrabber>().GetCarriedObject() == crate;
        Assert.True(carried);
    }

    [Fact]
    public void ATargetThatLeavesMidAttackEndsTheCastAndTheBrawlerGoesOnToPatrol()
    {
        Random.InitState(0);
        Start("--tags", "Host");
        Run("frames 2\nconnect\nas 1 Main NetworkObjectManager RequestPlayerSpawnServerRpc Bob chib2\nframes 2\nwrite 1 Player(Clone) EntityNetworked Position 12 0 3");
        var brain = Find("Brawler").GetComponent<AiBaseBrain>();
        // Stops mid-attack, while the brawler is casting and walking in Follow state, so the
        // disconnect lands before the cast ends.
        for (int i = 0; i < 500 && !(brain.GetComponent<AiSpellCaster>() && brain.GetMovementState() == MovementState.Follow); i++) Engine.Frame();
        Run("disconnect 1\nframes 2"); // while it walks to the ideal distance
        Assert.Equal(MovementState.HoldStill, brain.GetMovementState());
        Run("frames 250");
        Assert.NotNull(brain.GetComponent<AiPatrol>());
        // No logged line may contain Exception, so losing the target mid-cast must not make the
        // brain throw.
        Assert.False(Logged("Exception"));
    }
}
