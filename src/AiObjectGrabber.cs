/*
 * An AI role that presses the interaction on a timer and steers the brain around carryables. Each
 * press goes through BaseInteraction, whose success and failure events ObjectGrabber uses to pick
 * up or throw an object. While carrying, the role wanders to a random nearby point at most once a
 * second. While empty-handed, it asks the brain to follow the nearest carryable within grabRadius,
 * or stops.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BaseEntity))]
[RequireComponent(typeof(BaseInteraction))]
[RequireComponent(typeof(AiBaseBrain))]
[RequireComponent(typeof(ObjectGrabber))]
public class AiObjectGrabber : AiBaseRole
{
  /// <summary>
  /// Seconds between presses; it is read only in OnEnable, so a change applies at the next enable.
  /// </summary>
  [SerializeField] private float interactInterval = 1f;
  /// <summary>
  /// Also the starting best distance in FindClosestCarryable, so only objects strictly closer than
  /// this can be chosen.
  /// </summary>
  [SerializeField] private float grabRadius = 10f;
  private AiBaseBrain brain;
  private BaseInteraction baseInteraction;
  /// <summary>
  /// Set only when a wander step is taken; after a drop, the search waits until 2 seconds past that
  /// time.
  /// </summary>
  private float lastTurned;

  /// <summary>
  /// Rebuilt every frame so the inspector shows the current decision.
  /// </summary>
  [SerializeField, TextArea(2,5)] private string debug = "";

  void Start()
  {
    brain = GetComponent<AiBaseBrain>();
    baseInteraction = GetComponent<BaseInteraction>();

    brain.SetFollowDistance(FollowDistance.ArmsReach);
  }
  void OnEnable()
  {
    // The first press comes after 1 second. While carrying, a press leads to DropObject through
    // either event unless status blocks interaction, so this interval roughly bounds how long a
    // load is held.
    InvokeRepeating(nameof(PressInteraction), 1f, interactInterval);
  }
  void OnDisable()
  {
    CancelInvoke(nameof(PressInteraction));
  }
  void OnDestroy()
  {
    // Cancels every repeating call on this component, not only PressInteraction.
    CancelInvoke();
    var objectGrabber = GetComponent<ObjectGrabber>();
    if (objectGrabber != null && objectGrabber.isCarryingObject)
      objectGrabber.DropObject();
  }
  void Update()
  {
    debug = $"{Math.Round(Time.time)}. ";

    if (GetComponent<ObjectGrabber>().isCarryingObject)
    {
      if (GetComponent<ObjectGrabber>().isCarryingObject && lastTurned + 1f < Time.time)
      {
        lastTurned = Time.time;
        // The offset is up to 2 units and y is flattened; for example, (5,0,5) + (1.2,-0.8,0.3)
        // becomes (6.2,0,5.3).
        Vector3 destination = transform.position + UnityEngine.Random.insideUnitSphere * 2f;
        destination.y = transform.position.y;
        brain.GoToward(destination);
      }
      debug += "Carrying object: " + GetComponent<ObjectGrabber>().GetCarriedObject().name + ". ";
    }
    else
    {
      if (lastTurned + 2f < Time.time)
      {

        GameObject closestCarryable = FindClosestCarryable();
        if (closestCarryable != null)
        {
          // The brain approaches the target, and a later press in front of it starts the pickup.
          brain.SetFollowTarget(closestCarryable);
        }
        else
        {
          brain.StopMovement();
        }
        debug += "Not carrying object. Found target: " + closestCarryable?.name + ". ";

      }
      else
      {
        debug += "Waiting.  ";
      }
    }
  }

  GameObject FindClosestCarryable()
  {
    // Scans every Carryable in the scene unsorted, so the cost grows with their count.
    Carryable[] carryables = FindObjectsByType<Carryable>(FindObjectsSortMode.None);
    GameObject closest = null;
    float closestDistance = grabRadius;

    foreach (var carryable in carryables)
    {
      float distance = Vector3.Distance(transform.position, carryable.transform.position);
      // The strict less-than keeps the first of equally distant objects, and IsCarryable rejects
      // objects already carried or with carrying disallowed.
      if (distance < closestDistance && carryable.IsCarryable())
      {
        closest = carryable.gameObject;
        closestDistance = distance;
      }
    }

    if (closest == null)
    {
      debug += "No carryable found.";
    }
    else
    {
      debug += $"Found carryable: {closest.name} at distance {closestDistance}. ";
    }

    return closest;
  }

  /// <summary>
  /// Public and called by name through InvokeRepeating.
  /// </summary>
  public void PressInteraction()
  {
    baseInteraction.AttemptInteraction();
  }
}
