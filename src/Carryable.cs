/*
 * A carryable interactable that follows a carrier. StartCarry records the carrier, raises the
 * sprite, freezes the rigidbody, disables the enabled colliders and adds a status. While carrier
 * is set, Update snaps the object to the carrier's position each frame. EndCarry reverses these
 * steps, places the object above and in front of the carrier, optionally throws it, and briefly
 * ignores collision with the carrier. A Rigidbody or BaseMovement is needed for placing and
 * throwing.
 */
using System;
using System.Collections;
using UnityEngine;

public class Carryable : InteractableObject
{
  [SerializeField] public bool allowCarrying = true;
  /// <summary>
  /// Impulse for rigidbody throws; NonSerialized, so inspector data cannot override it.
  /// </summary>
  [NonSerialized] private float throwForceRb = 13f;
  /// <summary>
  /// Velocity set on BaseMovement when there is no rigidbody.
  /// </summary>
  [NonSerialized] private float throwForceBaseMovement = 10f;
  /// <summary>
  /// Non-null exactly while carried; isBeingCarried and all carry logic derive from it.
  /// </summary>
  private Transform carrier;
  private Rigidbody rb;
  private BaseMovement baseMovement;
  private StatusManager statusManager;
  /// <summary>
  /// Filled in StartCarry and re-enabled by EndCarry.
  /// </summary>
  private Collider[] colliders;
  private SpriteRenderer spriteRenderer;
  private Collider myCollider;
  [SerializeField, TextArea(2,5)] private string debug = "";
  public bool isBeingCarried => carrier != null;

  void Start()
  {
    rb = GetComponent<Rigidbody>();
    baseMovement = GetComponent<BaseMovement>();
    spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    statusManager = GetComponent<StatusManager>();
    myCollider = GetComponent<Collider>();

    // Only logged; the component keeps running without either.
    if (rb == null && baseMovement == null)
    {
      Debug.LogError("No rigidbody or basemovement found. One is required for Carryable objects.");
    }

    if (spriteRenderer == null)
    {
      Debug.LogWarning("No sprite renderer found. When carrying this object, it will appear at the character's feet.");
    }
  }
  void Update()
  {
    if (isBeingCarried && carrier != null)
    {
      // Height comes from the sprite offset set in StartCarry, not from this position.
      transform.position = carrier.position;
    }
    debug = $"isBeingCarried: {isBeingCarried}, carrier: {carrier?.name}, allowCarrying: {allowCarrying}, statusManager: {statusManager?.HasStatus("KnockedOut")}";
  }
  public bool IsCarryable()
  {
    if (isBeingCarried)
    {
      return false;
    }

    return allowCarrying;
  }

  void SetSpriteYPosition(float y)
  {
    if (spriteRenderer != null)
    {
      Vector3 localPosition = spriteRenderer.transform.localPosition;
      localPosition.y = y;
      spriteRenderer.transform.localPosition = localPosition;
    }
  }

  public void StartCarry(Transform newCarrier)
  {
    if (newCarrier == null)
    {
      return;
    }

    carrier = newCarrier;

    // Set the sprite to player height
    CharacterController cc = carrier.GetComponent<CharacterController>();
    // Drawn at the carrier controller's height, or 2 units without one.
    SetSpriteYPosition(cc != null ? cc.height : 2.0f);

    // Set kinematic
    if (rb != null)
    {
      // Kinematic and gravity-free so physics does not fight the per-frame position override.
      rb.isKinematic = true;
      rb.useGravity = false;
    }

    // Includes inactive children but only enabled colliders; the same array is used by EndCarry
    // to re-enable them, so a collider disabled before the pickup stays disabled.
    colliders = Array.FindAll(GetComponentsInChildren<Collider>(true), col => col.enabled);
    foreach (Collider col in colliders)
    {
      col.enabled = false;
    }

    if (statusManager)
      statusManager.AddStatus("BeingCarried", StatusType.NoPhysics, -1);
  }

  void OnDestroy()
  {
    if (isBeingCarried)
    {
      // Released without a throw.
      EndCarry(false);
    }
  }

  public void EndCarry(bool throwing)
  {
    // Makes repeat calls harmless.
    if (!isBeingCarried)
      return;

    // Removed before the carrier check, so the status clears even on the early return below.
    if (statusManager)
      statusManager.RemoveStatus("BeingCarried");

    if (carrier == null)
    {
      Debug.LogWarning("No carrier found. Cannot end carry.");
      return;
    }

    if (rb != null)
    {
      rb.isKinematic = false;
      rb.useGravity = true;
    }

    SetSpriteYPosition(0f);
    foreach (Collider col in colliders)
    {
      col.enabled = true;
    }

    CharacterController cc = carrier.GetComponent<CharacterController>();
    // Example: a carrier at (0,0,0) facing +z with controller height 2 gives (0,3,0.5); without a
    // controller, y rises by 2, giving (0,2,0.5).
    Vector3 newPosition = carrier ? carrier.position : transform.position;
    newPosition.y += cc ? cc.height + 1 : 2;
    newPosition += carrier ? carrier.forward * 0.5f : Vector3.zero;

    if (rb != null)
    {
      rb.MovePosition(newPosition);
    }
    else if (baseMovement != null)
    {
      baseMovement.SetPosition(newPosition);
    }
    else
    {
      transform.position = newPosition;
    }

    // Throws only when throwing is true and the carrier has a CharacterController; a rigidbody
    // gets a 13-unit impulse and BaseMovement a 10-unit velocity along the carrier's forward.
    if (cc != null && throwing)
    {
      if (rb)
        rb.AddForce(carrier.forward * throwForceRb, ForceMode.Impulse);
      else if (baseMovement != null)
        baseMovement.SetVelocity(carrier.forward * throwForceBaseMovement);
      else
        Debug.LogWarning($"No rigidbody or base movement found on {gameObject.name}. Cannot throw object.");
    }
    else
    {
      Debug.LogWarning($"No character controller found on {carrier.name}. Cannot throw object.");
    }

    // Keeps the carrier's collider from hitting the object spawned beside it for the default 0.5
    // seconds.
    if (this.myCollider != null && carrier != null)
      IgnoreCollisionWith(carrier.gameObject);

    // Cleared last because the earlier steps read carrier.
    carrier = null;
  }

  public void IgnoreCollisionWith(GameObject otherCharacter, float duration = 0.5f)
  {
    Collider otherCollider = otherCharacter.GetComponent<Collider>();

    if (this.myCollider != null && otherCollider != null)
    {
      Physics.IgnoreCollision(this.myCollider, otherCollider, true);
      // The coroutine runs on this object and reverses the ignore after duration.
      StartCoroutine(RestoreCollisionAfterDelay(otherCollider, duration));
    }
    else
    {
      Debug.LogWarning($"Cannot ignore collision with {otherCharacter.name} because one of the colliders is null.");
    }
  }

  private IEnumerator RestoreCollisionAfterDelay(Collider otherCollider, float delay)
  {
    // WaitForSeconds counts scaled game time.
    yield return new WaitForSeconds(delay);

    // Re-enable collision checking after the delay
    if (this.myCollider != null && otherCollider != null)
    {
      Physics.IgnoreCollision(this.myCollider, otherCollider, false);
    }
    else
    {
      Debug.LogWarning($"Cannot restore collision with {(otherCollider != null ? otherCollider.name : "null")} because one of the colliders is null.");
    }
  }
}
