using System.Linq;
using UnityEngine;

/// <summary>
/// Finds interactables just in front of the character and tries them nearest first until one accepts,
/// raising a single failure event only if none accepted.
/// </summary>
[RequireComponent(typeof(BaseEntity))]
public class BaseInteraction : MonoBehaviour
{
  public event System.Action<InteractableObject> interactionSucceeded;
  public event System.Action interactionFailed;

  protected BaseEntity baseEntity;

  // Constant settings
  protected float interactDistance = 0.8f;

  protected virtual void Awake()
  {
    baseEntity = GetComponent<BaseEntity>();
    if (baseEntity == null)
    {
      Debug.LogError("BaseEntity component not found. Make sure to add it to the GameObject for object " + gameObject.name);
    }
  }
  protected void RaiseInteractionSucceeded(InteractableObject obj)
  {
    interactionSucceeded?.Invoke(obj);
  }

  protected void RaiseInteractionFailed()
  {
    interactionFailed?.Invoke();
  }

  protected InteractableObject[] FindInteractableObjects()
  {
    // Sorted nearest first, so closer objects are tried first in AttemptInteraction.
    return GetObjectsInFront()
      .Select(obj => obj.GetComponent<InteractableObject>())
      .Where(interactable => interactable != null)
      .OrderBy(interactable => Vector3.Distance(transform.position, interactable.transform.position))
      .ToArray();
  }
  /// <summary>
  /// With interactDistance 0.8 the sphere has radius 0.4, centered 0.4 forward and 0.5 up, so it
  /// reaches about 0.8 ahead of the character.
  /// </summary>
  protected GameObject[] GetObjectsInFront()
  {
    // Define position in front of the character
    Vector3 pointInFront = transform.position + transform.forward * interactDistance * 0.5f + Vector3.up * 0.5f;

    // Draw the raycast for debugging
    Debug.DrawLine(transform.position, pointInFront, Color.yellow, 0.1f);

    // Perform the overlap sphere check
    return Physics.OverlapSphere(pointInFront, interactDistance * 0.5f).Select(c => c.gameObject).ToArray();
  }
  public virtual void AttemptInteraction()
  {
    StatusManager sm = GetComponent<StatusManager>();
    // A NoInteracting status blocks interaction entirely, so neither event is raised.
    if (sm && sm.HasStatus(StatusType.NoInteracting))
      return;

    InteractableObject[] interactableObjects = FindInteractableObjects();
    bool successful = false;

    // Only the first accepting object, the nearest, is interacted with and raises a success event.
    foreach (var obj in interactableObjects)
    {
      if (obj.gameObject == gameObject)
        continue; // Skip self-interaction

      if (obj != null && obj.GetComponent<InteractableObject>() != null && obj.CanInteract(gameObject))
      {
        obj.Interact(gameObject);
        RaiseInteractionSucceeded(obj);
        successful = true;
        break;
      }
    }

    if (!successful)
    {
      RaiseInteractionFailed();
    }
  }

}
