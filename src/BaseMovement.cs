using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Movement runs in FixedUpdate using Time.fixedDeltaTime, so all speeds and drags are per physics
/// step; effects can suspend movement, rotation, jumping or all physics.
/// </summary>
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(IAnimated))]
public class BaseMovement : BaseEntity, IMovement // a moving entity in the world, such as a character or a ball..
{
  [SerializeField][TextArea(2,5)]
  private string debug = "";    
    
  [Header("Movement Settings")]
  [NonSerialized]
  private float MOVE_SPEED = 5f;
  [NonSerialized]
  private float ROTATION_SPEED = 10f;
  [NonSerialized]
  protected float JUMP_FORCE = 4;
  [NonSerialized]
  private float GRAVITY = -19.62f;
  [NonSerialized]
  private float MAX_JUMP_TIME = 0.2f;
  [NonSerialized]
  private float AIR_DRAG = 0.99f;
  [NonSerialized]
  private float SLIDING_DRAG = 0.98f; // about the same grip as ice

  // Per-frame member variables
  private float jumpCounter = 0f;
  private Vector3 moveDirection = Vector3.zero;
  private Vector3 velocity = Vector3.zero;
  private CharacterController controller;
  private IAnimated animated;
  private Vector2 lastMovementDirection = Vector2.down;
  private float targetFacingAngle = 90f;
  private StatusManager statusManager;
  public bool isGrounded
  {
    get;
    private set;
  } = false;
  public bool jumpButtonHeld
  {
    get;
    private set;
  } = false;
  
  /// <summary>
  /// Start is called on the frame when a script is enabled just before
  /// any of the Update methods are called the first time.
  /// </summary>
  protected override void Start()
  {
    base.Start();

    this.controller = GetComponent<CharacterController>();
    this.animated = GetComponent<IAnimated>();
    statusManager = GetComponent<StatusManager>();
    if (this.controller == null)
    {
      Debug.LogError("CharacterController component required for CharacterMovement");
    }
    if (this.animated == null)
    {
      Debug.LogError("IAnimated component required for CharacterMovement");
    }
    if (statusManager == null)
    {
      Debug.LogWarning("StatusManager component not found for CharacterMovement");
    }
  }

  /// <summary>
  /// Horizontal velocity decays geometrically by the coefficient each step; 0.98 keeps about 67%
  /// after 20 steps, while 0 stops horizontal motion after one step.
  /// </summary>
  protected void MoveCharacterUncontrolled(float frictionCoefficient)
  {
    // Calculate the new position based on the current velocity and time delta
    Vector3 moveDistance = velocity * Time.fixedDeltaTime;

    if (controller.enabled)
    {
      // Move the character using the CharacterController component
      controller.Move(moveDistance);
    }

    // Slide the character a bit, but reduce the velocity over time
    velocity.x *= frictionCoefficient;
    velocity.z *= frictionCoefficient;
  }
  protected void MoveCharacterControlled()
  {
    // Calculate the new position based on the current velocity and time delta
   
    Vector3 moveDistance = moveDirection * MOVE_SPEED * Time.fixedDeltaTime;

    // Construct a new velocity vector based on the move direction
    // Take the y component from the current velocity, as gravity acts independently of the controlled movement
    Vector3 newVelocity = new Vector3(moveDistance.x, velocity.y * Time.fixedDeltaTime, moveDistance.z);

    if (controller.enabled)
    {
      // Move the character using the CharacterController component
      controller.Move(newVelocity);
    }
  }
  protected void RotateCharacterControlled()
  {
    if (IsMoving())
    {  
      Vector3 moveDirectionXZ = new Vector3(moveDirection.x, 0f, moveDirection.z).normalized;
      targetFacingAngle = Mathf.Atan2(moveDirectionXZ.x, moveDirectionXZ.z) * Mathf.Rad2Deg;
    }
    
    // Calculate the new particle rotation based on the move direction
    // Rotate to face along the angle
    float newAngle = Mathf.LerpAngle(transform.eulerAngles.y, targetFacingAngle, ROTATION_SPEED * Time.fixedDeltaTime);
    transform.rotation = Quaternion.Euler(0f, newAngle, 0f);
  }

  protected void HandleGravity()
  {
    if (isGrounded)
    {
      // A small constant downward pull while grounded keeps the controller pressed onto the floor
      // so isGrounded stays true on the next step.
      velocity.y = -2f;
    }
    else
    {
      // With GRAVITY at -19.62 and a 0.02 s step, vertical speed drops by about 0.39 per step.
      velocity.y += GRAVITY * Time.fixedDeltaTime;
    }
  }

  public void SetTargetFacingAngle(float angle)
  {
    targetFacingAngle = angle;
  }

  public void SetRotation(float angle)
  {
    targetFacingAngle = angle;
    transform.rotation = Quaternion.Euler(0f, targetFacingAngle, 0f);
    animated.SetAnimation(Pose.Walk);
  }

  protected void FixedUpdate()
  {
    debug = Mathf.Round(Time.time).ToString() + ". State: " + state.ToString() + ". ";
    if (state != EntityState.Alive)
    {
      debug += "Not alive. ";
      return;
    }
    if (statusManager != null)
    {
      if (statusManager.HasStatus(StatusType.NoPhysics))
      {
        debug += "NoPhysics enabled. ";
        return;
      }
    }
    
    // Grounding is read before the jump and gravity logic so a landing resets the jump counter in
    // the same step.
    isGrounded = controller.isGrounded;
    if (isGrounded)
    {
      ResetJump();
    }
    debug += "isGrounded: " + isGrounded + ". ";
    // While the jump is held, velocity is overwritten with the jump velocity, so gravity is
    // skipped until the jump ends.
    if (jumpButtonHeld)
    {
      ContinueJump(); // will stop jumping after maximum time
    }
    else
    {
      HandleGravity(); // apply gravity to "velocity"
    }

    debug += "velocity.y: " + velocity.y + ". ";
    
    
    // I want to rotate all the time, not just when my desired direction is nonzero

    if (!statusManager || !statusManager.HasStatus(StatusType.NoRotation))
    {
      RotateCharacterControlled();
    }

    // Any of sliding, airborne or NoMovement hands motion to the current velocity instead of
    // input, so steering in the air has no effect.
    if (statusManager != null
      && statusManager.HasStatus(StatusType.SlidingWithoutControl)
      || (!isGrounded 
      || statusManager != null && statusManager.HasStatus(StatusType.NoMovement)))
    {
      if (isGrounded)
      {
        // The status manager is known non-null here only when sliding is set; otherwise the branch
        // was entered through NoMovement, which also required it.
        if (statusManager.HasStatus(StatusType.SlidingWithoutControl))
        {
          MoveCharacterUncontrolled(SLIDING_DRAG);
          debug += "uncontrolled: " + velocity + ". ";
        }
        else
        {
          // A coefficient of zero clears horizontal velocity after this move, so a grounded
          // character under NoMovement stops.
          MoveCharacterUncontrolled(0f); // no friction, adjustable speed -- just keep sliding straight
          debug += "uncontrolled: " + velocity + ". "; 
        }
      }
      else
      {
        MoveCharacterUncontrolled(AIR_DRAG); // friction, to emulate air resistance, but no control
        debug += "uncontrolled: " + velocity + ". "; 
      }      
    }
    else
    {
      MoveCharacterControlled();
      debug += "controlled: " + moveDirection + ". ";

    }
    

    ObjectGrabber grabber = GetComponent<ObjectGrabber>();
    // Update animation state
    if (IsMoving() && isGrounded)
    {
      // Only refreshed while walking on the ground, so it keeps the last walking heading while
      // idle or airborne.
      lastMovementDirection = new Vector2
      (
        Mathf.Sin(transform.eulerAngles.y * Mathf.Deg2Rad),
        Mathf.Cos(transform.eulerAngles.y * Mathf.Deg2Rad)
      );
      // If moving, Walk or CarryWalk
      animated.SetAnimation(grabber && grabber.isCarryingObject ? Pose.CarryWalk : Pose.Walk);
    }
    else if (isGrounded)
    {
      // If not moving and on the ground, Stand or CarryStand
      animated.SetAnimation(grabber && grabber.isCarryingObject ? Pose.CarryStand : Pose.Stand);
    }
    else 
    {
      // If not moving and in the air
      animated.SetAnimation(Pose.Fall);
    }
  }

  public virtual void SetMovementDirection(Vector3 direction)
  {
    moveDirection = direction;
    // Only longer vectors are normalised, so analogue input below full tilt still gives a slower
    // walk.
    if (moveDirection.magnitude > 1f)
    {
      moveDirection.Normalize();
    }
  }

  public virtual void StartJump()
  {
    // Jumps start only from the ground; the held flag then drives ContinueJump each physics step.
    if (!isGrounded || statusManager && statusManager.HasStatus(StatusType.NoJumping))
    {
      return;
    }
    jumpButtonHeld = true;
    ContinueJump();
  }
  public void ContinueJump()
  {
    // With MAX_JUMP_TIME 0.2 and a 0.02 s step, upward force is held for about 10 steps, then the
    // jump ends and gravity takes over.
    if (jumpCounter < MAX_JUMP_TIME)
    {
      jumpCounter += Time.fixedDeltaTime;
      Vector3 jumpVelocity = new Vector3(
        moveDirection.x * MOVE_SPEED,
        JUMP_FORCE,
        moveDirection.z * MOVE_SPEED
      );
      SetVelocity(jumpVelocity);
    }
    else
    {
      StopJump();
    }
  }

  public void SetPosition(Vector3 newPosition)
  {
    if (controller != null)
    {
      // The controller is disabled around the teleport because an enabled CharacterController can
      // override a direct transform change.
      controller.enabled = false;
    }
    transform.position = newPosition;
    if (controller != null)
    {
      controller.enabled = true;
    }
    ResetCharacterController();

  }

  public void SetVelocity(Vector3 newVelocity)
  {
    velocity = newVelocity;
    ResetCharacterController();
  }
  public void ResetCharacterController()
  {
    controller.Move(Vector3.zero);
  }

  public virtual void StopJump()
  {
    jumpButtonHeld = false;
  }

  public void ResetJump()
  {
    jumpCounter = 0f;
  }

  public virtual void NoMovement()
  {
    moveDirection = Vector3.zero;
  }
  public bool IsMoving()
  {
    // The 0.1 dead zone matches the threshold in MovePlayer, so tiny inputs neither turn nor
    // animate the character.
    return moveDirection.magnitude > 0.1f;
  }
  public float GetCurrentSpeed()
  {
    return moveDirection.magnitude * MOVE_SPEED;
  }

  public void SetMovementSpeed(float speed)
  {
    MOVE_SPEED = speed;
  }
}
