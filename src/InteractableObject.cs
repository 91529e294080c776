using UnityEngine;

/// <summary>
/// Base for anything BaseInteraction can use; by default every interactor is accepted and nothing
/// happens.
/// </summary>
public class InteractableObject : MonoBehaviour
{
  // Called when an interaction begins (e.g. a character is going to interact with this object)
  public virtual void Interact(GameObject interactor)
  {
  }

  // Called to determine if this object can be interacted with (e.g. is it in line of sight and within range?)
  public virtual bool CanInteract(GameObject interactor)
  {
    return true;
  }
}
