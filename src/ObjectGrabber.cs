/*
 * The carrier's side of carrying, driven by BaseInteraction's success and failure events. Pickup
 * is timed through StatusManager and finishes in CompletePickUpObject, which calls
 * Carryable.StartCarry; DropObject throws the load. carriedObject is set at the start of the
 * pickup, so isCarryingObject is already true during the kneel. Outside that window, Update clears
 * it once the Carryable no longer reports being carried. Event subscriptions added in Awake are
 * removed in OnDestroy.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BaseEntity))]
public class ObjectGrabber : MonoBehaviour
{

  private GameObject carriedObject;
  private IAnimated playerAnimationController;
  private BaseInteraction baseInteraction;
  private StatusManager statusManager;
  /// <summary>
  /// Seconds that movement and rotation stay blocked before the pickup completes.
  /// </summary>
  [NonSerialized] private float timeToPickUp = 0.3f;
  [SerializeField, TextArea(2,5)] private string debug = "";
  public bool isCarryingObject => carriedObject != null;
  public GameObject GetCarriedObject() => carriedObject;

  /// <summary>
  /// Static, so subscribers hear completed pickups from every grabber.
  /// </summary>
  public static event Action<ObjectGrabber, GameObject> OnCarried;

  protected void Awake()
  {
    playerAnimationController = GetComponent<IAnimated>();
    statusManager = GetComponent<StatusManager>();
    this.baseInteraction = GetComponent<BaseInteraction>();

    if (this.baseInteraction != null)
    {
      // Success either picks up or drops; failure only drops.
      this.baseInteraction.interactionSucceeded += InteractWithObject;
      this.baseInteraction.interactionFailed += AttemptInteract;
    }
    else
    {
      Debug.LogWarning("[ObjectGrabber] No BaseInteraction or PlayerInteraction found on this GameObject.");
    }
    if (statusManager == null)
    {
      Debug.LogWarning("[ObjectGrabber] No StatusManager found on this GameObject. Cannot set NoMovement during pick ups.");
    }
  }
  void OnDestroy()
  {
    if (this.baseInteraction != null)
    {
      this.baseInteraction.interactionSucceeded -= InteractWithObject;
      this.baseInteraction.interactionFailed -= AttemptInteract;
    }
  }
  private void InteractWithObject(InteractableObject obj)
  {
    Carryable carryable = obj.GetComponent<Carryable>();
    // Any other case drops, including interacting while already holding something, so pressing
    // again throws the load.
    if (carryable != null && !isCarryingObject && carryable.IsCarryable())
    {
      {
        BeginPickUpObject(carryable);
      }
    }
    else
    {
      DropObject();
      return;
    }
  }

  public void AttemptInteract()
  {
    // No interactable accepted the press, so a held object is thrown.
    if (carriedObject != null)
    {
      DropObject();
      return;
    }
  }

  void Update()
  {
    debug = $"isCarryingObject: {isCarryingObject}, carriedObject: {carriedObject?.name}";

    // Drop objects if NoInteracting
    if (isCarryingObject && statusManager != null && statusManager.HasStatus(StatusType.NoInteracting))
    {
      // A NoInteracting status forces a throw.
      DropObject();
    }
   
    // for some reason if the object is stolen, the isCarryingObject property may not get set. 
    // So check if carriedObject is valid
    if (isCarryingObject && carriedObject != null && (statusManager == null || !statusManager.HasStatus("Picking Up Object")))
    {
      Carryable carryable = carriedObject.GetComponent<Carryable>();
      if (carryable == null || !carryable.isBeingCarried)
      {
        // Cleared without EndCarry because the Carryable is no longer carried by this grabber.
        carriedObject = null;
        Debug.LogWarning("[ObjectGrabber] Carried object is no longer valid. Dropping it.");
      }
    }
  }

  public void BeginPickUpObject(Carryable carryable)
  {
    if (carryable == carriedObject)
    {
      return;
    }

    // A pickup already in progress wins, and the new request is ignored.
    if (statusManager && statusManager.HasStatus("Picking Up Object"))
    {
      return;
    }

    if (this.carriedObject != null)
    {
      DropObject();
    }

    // Set before completion, so isCarryingObject covers the kneel; Update skips its validity check
    // while the pickup status exists.
    this.carriedObject = (carryable).gameObject;

    // Apply animation
    playerAnimationController.SetAnimation(Pose.Kneel, 55f);

    if (statusManager == null)
    {
      // Without a StatusManager, the pickup completes at once with no delay or movement lock.
      CompletePickUpObject();
      return;
    }

    // Blocks movement and rotation for timeToPickUp, with CompletePickUpObject handed over as the
    // completion callback.
    statusManager.AddStatus("Picking Up Object", new[] 
      { StatusType.NoMovement, StatusType.NoRotation }, timeToPickUp, CompletePickUpObject);
  }

  public void CompletePickUpObject()
  {
    // Runs before the early returns, so the kneel priority resets even when the pickup fails.
    playerAnimationController.ResetPriority();

    if (carriedObject == null)
    {
      Debug.LogWarning("[ObjectGrabber] No carried object found. Cannot complete pick up.");
      return;
    }

    // Get the carryable component of the carried object
    Carryable carryable = carriedObject.GetComponent<Carryable>();
    // The object may have been taken by another carrier during the kneel; if so, the reference is
    // dropped.
    if (carryable == null || !carryable.IsCarryable())
    {
      Debug.LogWarning("[ObjectGrabber] Unable to carry this object. It is either null or not carryable.");
      carriedObject = null;
      return;
    }

    // Start carrying the object
    carryable.StartCarry(this.transform);
    OnCarried?.Invoke(this, carryable.gameObject);
  }

  public void DropObject()
  {
    if (carriedObject == null)
    {
      return;
    }

    Carryable carryable = carriedObject.GetComponent<Carryable>();

    // A stale reference is cleared without a throw.
    if (carryable == null || !carryable.isBeingCarried)
    {
      carriedObject = null;
      return;
    }
    
    // Always requested as a throw; Carryable applies the force only when this carrier has a
    // CharacterController.
    carryable.EndCarry(true);
    carriedObject = null;
  }

}
