/*
 * Blocks for as long as the key is held: the "Blocking" status added on prepare is removed on end
 * or cancel, and PunchSpell pushes blockers instead of knocking them out.
 */
using UnityEngine;

public class BlockSpell : BaseSpell
{
    public BlockSpell()
    {
        PrepareAnimation = Pose.Block;
        CastAnimation = Pose.Block;
        // With prepare time 0, each release casts at once through OnRelease, which ends the block
        // 0.05 s later.
        prepareTime = 0f; // Can block immediately after starting
        maxHoldTime = float.MaxValue; // Indefinite block
        castTime = 0.05f; // Almost no cast delay
        idealHoldTime = 1f;
        baseStrength = 0; // No damage
        percentIncreasePerLevel = 0;
        percentIncreasePerSecondHoldTime = 0;
        maxStrength = 0;
        minStrength = 0;
        idealSpellDistance = 0.5f; // Implies close proximity
    }

    public override void OnPrepare()
    {
        if (statusManager)
        {
            statusManager.AddStatus("Blocking", new StatusType[1], -1, null);
        }
    }

    public override void OnEnd()
    {
        if (statusManager)
        {
            statusManager.RemoveStatus("Blocking");
        }
    }
}
