/*
 * EntityState defaults to Undefined, since Undefined is numbered 0.
 */
using Unity.Netcode;

public enum EntityState
{
    Undefined,
    Alive,
    BeingRemoved,
}
