using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 5 (status effects) in the arena as host, and StatusManager's refresh and recursion rules.</summary>
public class StatusTests : SceneTest
{
    public StatusTests() => Random.InitState(1); // the AI brawler picks its moves at random

    [Fact]
    public void EffectsExpireAsTimePassesAndAKnockedOutBrawlerIsCarriedUntilItComesTo()
    {
        Start("--tags", "Host");
        Run("frames 2");
        GameObject brawler = Find("Brawler");
        brawler.GetComponent<AiBrainBrawler>().enabled = false; // knocked out without NoCasting, it would still punch
        var carryable = brawler.GetComponent<Carryable>();
        Assert.False(carryable.IsCarryable());
        brawler.GetComponent<StatusManager>().AddStatus("KnockedOut", new[] { StatusType.NoMovement, StatusType.NoRotation }, 4f);
        Assert.True(carryable.IsCarryable());

        Run("type NameInput Ann\nclick JoinButton\nframes 50");
        GameObject player = GameObject.FindWithTag("LocalPlayer");
        var status = player.GetComponent<StatusManager>();
        int expired = 0;
        status.AddStatus("Glue", StatusType.NoJumping, 0.2f, () => expired++);
        status.AddStatus("Ice", new[] { StatusType.SlidingWithoutControl, StatusType.NoRotation });
        status.AddStatus("Stun", StatusType.NoCasting);
        Run("frames 9");
        Assert.True(status.HasStatus(StatusType.NoJumping));
        Assert.Equal(0, expired);
        Run("frames 2");
        Assert.False(status.HasStatus("Glue"));
        Assert.Equal(1, expired);
        status.RemoveStatus(StatusType.NoRotation);
        status.RemoveStatus("Stun");
        Assert.Empty(status.GetActiveEffects());

        // Walk up to the knocked-out brawler, which lies where it stood, facing it, and pick it up.
        Assert.True(Vector3.Distance(new Vector3(3, 0, 3), brawler.transform.position) < 0.01f);
        Run("move 1 0\nframes 30\nmove 0 1\nframes 23\nmove 0 0\nframes 5\npress Interact\nframes 20");
        Assert.True(carryable.isBeingCarried);
        Run("frames 1");
        Assert.Equal(player.transform.position, brawler.transform.position);

        Run("frames 100"); // it comes to and is dropped
        Assert.False(brawler.GetComponent<StatusManager>().HasStatus("KnockedOut"));
        Assert.False(carryable.isBeingCarried);
        Assert.False(carryable.IsCarryable());
        Assert.False(player.GetComponent<ObjectGrabber>().isCarryingObject);
        Assert.True(Vector3.Distance(player.transform.position, brawler.transform.position) < 1); // put down, not thrown
    }

    [Fact]
    public void RefreshKeepsTheLongerTimeAndTheNewestCallbackAndNestedRemovalsStopAtTwoLevels()
    {
        Start("--tags", "Host");
        Run("frames 2");
        var status = Find("Brawler").GetComponent<StatusManager>();
        string called = "";
        status.AddStatus("Slow", StatusType.NoJumping, 0.4f, () => called += "first");
        status.AddStatus("Slow", StatusType.NoJumping, 0.1f, () => called += "second"); // shorter: time kept, callback replaced
        status.AddStatus("Held", StatusType.NoMovement, 0.1f);
        status.AddStatus("Held", StatusType.NoMovement, -1f); // now permanent
        status.AddStatus("Held", StatusType.NoMovement, 0.1f); // and stays so when refreshed with a time
        Run("frames 15");
        Assert.True(status.HasStatus("Slow"));
        Run("frames 6");
        Assert.Equal(("second", false), (called, status.HasStatus("Slow")));
        Run("frames 50");
        Assert.True(status.HasStatus("Held"));

        // A removes B from its callback, B removes C from its: C is two levels down and stays, with a warning.
        status.AddStatus("C", StatusType.NoCasting, -1f, () => called += "C");
        status.AddStatus("B", StatusType.NoCasting, -1f, () => status.RemoveStatus("C"));
        status.AddStatus("A", StatusType.NoCasting, -1f, () => { status.RemoveStatus("B"); status.RemoveStatus("A"); });
        status.RemoveStatus("A");
        Assert.True(Logged("[Warning] Possible recusion while removing C"));
        Assert.Equal((false, false, true), (status.HasStatus("A"), status.HasStatus("B"), status.HasStatus("C")));
        status.RemoveStatus("C"); // the guard is reset afterwards
        Assert.Equal("secondC", called);
        Assert.False(status.HasStatus(StatusType.NoCasting));

        // An expiring status whose callback removes two below it.
        status.AddStatus("D", StatusType.NoCasting);
        status.AddStatus("E", StatusType.NoCasting);
        status.AddStatus("F", StatusType.NoCasting, 0.1f, () => { status.RemoveStatus("D"); status.RemoveStatus("E"); });
        Run("frames 6");
        Assert.DoesNotContain(Log, l => l.StartsWith("[Exception]"));
        Assert.Equal(new[] { "Held" }, status.GetActiveEffects().Select(e => e.name));
    }
}
