/// <summary>
/// FollowDistance has six values, numbered 0 (Overlapping) to 5 (Offscreen) in declaration order.
/// </summary>
public enum FollowDistance
{
    Overlapping,
    ArmsReach,
    StandingClose,
    TalkingDistance,
    StalkingDistance,
    Offscreen
 };
