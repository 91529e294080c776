/*
 * BrainState has four values, Grab through Attack, numbered 0 to 3.
 */
using UnityEngine;

public enum BrainState
{
    Grab,
    Flee,
    Patrol,
    Attack
}
