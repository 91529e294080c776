using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AiTests : SceneTest
{
    [Fact]
    public void ABrawlerLeftAlonePatrolsThenAttacksTheNearestFighterAndGrabsWhatItKnockedOut()
    {
        Random.InitState(9); // the brain picks its states at random: this seed patrols first
        Start("--scene", "TestBrains");
        GameObject brawler = Find("Brawler"), player = Find("Player");
        var seen = new List<string>();
        Vector3 patrolFrom = brawler.transform.position;
        for (int i = 0; i < 400; i++)
        {
            Engine.Frame();
            void See(bool now, string what) { if (now && !seen.Contains(what)) seen.Add(what); }
            if (!brawler.GetComponent<AiPatrol>()) patrolFrom = brawler.transform.position;
            See(brawler.GetComponent<AiPatrol>() && Vector3.Distance(brawler.transform.position, patrolFrom) > 0.5f, "patrols");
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
        float DestinationAt(float distance)
        {
            target.transform.position = brain.transform.position + Vector3.right * distance;
            brain.UpdateState();
            return brain.GetComponent<MoveNonPlayer>().destination.x - brain.transform.position.x;
        }
        brain.SetFollowDistance(FollowDistance.StandingClose); // flee under 1.2, approach past 2.5
        Assert.Equal(-12f, DestinationAt(1f), 3); // runs ten flee distances away
        Assert.Equal(0f, DestinationAt(2f), 3);
        Assert.Equal(1.8f, DestinationAt(3f), 3); // stops just outside the flee distance
        brain.SetFollowDistance(FollowDistance.ArmsReach); // flee under 0.7, approach past 0.9
        Assert.Equal(1.3f, DestinationAt(2f), 3);
        Assert.Equal(0f, DestinationAt(0.8f), 3);
    }
}
