/// <summary>
/// SpellType has four values; None is numbered 0, so default-initialized fields hold None.
/// </summary>
public enum SpellType
{
    None,
    Punch,
    Block,
    Whirlwind
}
