/// <summary>
/// StatusType has seven values, NoMovement through NoInteracting, numbered 0 to 6.
/// </summary>
public enum StatusType
{
    NoMovement,
    NoJumping,
    NoPhysics,
    NoRotation,
    SlidingWithoutControl,
    NoCasting,
    NoInteracting
}
