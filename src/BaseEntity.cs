/*
 * Tracks an entity's lifecycle state and whether it is a player. Awake sets isPlayer when a
 * MovePlayer component is present, Start raises the static OnJoin event, and 0.1 seconds later
 * SetAlive runs, overwriting any state set in the meantime.
 */
using System;
using UnityEngine;
using Unity.Netcode;

[DisallowMultipleComponent]
public class BaseEntity : MonoBehaviour
{
    public static event Action<BaseEntity> OnJoin;

    public EntityState state { get; private set; }
    public bool isPlayer { get; private set; }
    public bool isAlive { get { return state == EntityState.Alive; } }
    public bool isBeingRemoved { get { return state == EntityState.BeingRemoved; } }

    void Awake()
    {
        MovePlayer movePlayer = GetComponent<MovePlayer>();
        BaseMovement baseMovement = GetComponent<BaseMovement>();

        // Entities with a MovePlayer are players
        if (movePlayer != null) isPlayer = true;
    }

    protected virtual void Start()
    {
        OnJoin?.Invoke(this);

        // Gotta give it some time to settle at the stating location
        Invoke("SetAlive", 0.1f);
    }

    public void SetState(EntityState newState)
    {
        state = newState;
    }

    /// <summary>
    /// Invoke in Start calls this by name, so renaming it stops the delayed switch to Alive.
    /// </summary>
    public void SetAlive()
    {
        state = EntityState.Alive;
    }
}
