/// <summary>
/// MovementState has five values; Follow is numbered 0, so it is the default.
/// </summary>
public enum MovementState
{
    Follow,
    Flee,
    Go,
    HoldStill,
    FaceTarget
}
