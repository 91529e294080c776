/*
 * Animation contracts: PoseDirection's four directions, the IAnimated interface for setting a
 * sprite sheet, a pose and whether animation runs, and the Pose values it takes.
 */
using UnityEngine;

public enum PoseDirection
{
    North,
    East,
    South,
    West,
}

public interface IAnimated
{
    public bool SetSprite(string spriteSheetName);
    /// <summary>
    /// Callers that omit priority pass 50.
    /// </summary>
    public void SetAnimation(Pose animation, float priority = 50);
    public void SetAnimationEnabled(bool enabled);
    public void ResetPriority();
}

/// <summary>
/// Pose defaults to Undefined, which is numbered 0.
/// </summary>
public enum Pose
{
    Undefined,
    Walk,
    Stand,
    Fall,
    Dead,
    HandsUp,
    Block,
    Punch,
    Stand2,
    CarryWalk,
    CarryStand,
    Kneel,
    LookUpHandsUp,
    HandUp,
    Throw2Handed,
    Throw1Handed,
    Dancing,
    Cheering,
    BlockLeft,
    BlockRight
}
