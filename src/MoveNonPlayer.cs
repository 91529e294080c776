using UnityEngine;

public class MoveNonPlayer : MonoBehaviour
{
  private BaseMovement movement;
  public Vector3 destination;
  public float distanceToStop = 0.1f;
  public float heightThreshold = 0.5f;

  /// <summary>
  /// Start is called on the frame when a script is enabled just before
  /// any of the Update methods are called the first time.
  /// </summary>
  void Start()
  {
    this.movement = GetComponent<BaseMovement>();
    if (this.movement == null)
    {
      Debug.LogError("Movement component not found.");
    }
    // Starting at its own position makes the character stand still until a destination is set.
    destination = transform.position;
  }

  /// <summary>
  /// Update is called every frame, if the MonoBehaviour is enabled.
  /// </summary>
  void Update()
  {
    Vector3 toDestination = destination - transform.position;
    // A destination more than heightThreshold above triggers a jump; the height is then dropped so
    // only horizontal distance decides arrival.
    if (toDestination.y > this.heightThreshold)
    {
      movement.StartJump();
    }
    else
    {
      movement.StopJump();
    }

    toDestination.y = 0;
    if (toDestination.magnitude < this.distanceToStop)
    {
      movement.NoMovement();
      return;
    }
    movement.SetMovementDirection(toDestination.normalized);
  }

  public void SetDestination(Vector3 newDestination)
  {
    this.destination = newDestination;
  }

  public void RemoveDestination()
  {
    SetDestination(transform.position);
  }

}
