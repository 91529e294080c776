/*
 * Turns player input into movement commands for the entity's movement component. Each physics step
 * reads the Move action, turns the stick value into a direction on the camera's horizontal plane,
 * may snap it onto one of four world axes, and then passes it on or clears it. Jump presses and
 * releases are forwarded as start and stop events.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(PlayerInput))]
public class MovePlayer : MonoBehaviour
{
  //input action
  private InputAction moveAction;
  private InputAction jumpAction;
  private IMovement movement;
  private BaseEntity baseEntity;
  private Transform cameraTransform; // Store the camera transform
  [SerializeField]
  private float snapToMovementGridDegrees = 30f; // Inspector field

  [SerializeField][TextArea(2,5)]
  private string debug = "";
  protected void Start()
  {
    movement = GetComponent<BaseMovement>();
    baseEntity = GetComponent<BaseEntity>();
    // Get the main camera's transform
    this.cameraTransform = Camera.main.transform;
    PlayerInput playerInput = GetComponent<PlayerInput>();
    this.moveAction = playerInput.actions["Move"];
    this.jumpAction = playerInput.actions["Jump"];
    // Press starts the jump and release ends it, so how long the button is held sets the jump
    // length, within the movement component's own maximum.
    this.jumpAction.started += OnJumpStarted;
    this.jumpAction.canceled += OnJumpCanceled;
    if (this.moveAction == null)
    {
      Debug.LogError("Move action not found.");
    }
    if (this.jumpAction == null)
    {
      Debug.LogError("Jump action not found.");
    }

    if (this.cameraTransform == null)
    {
      Debug.LogError("Camera transform not found.");
    }
    if (this.baseEntity == null)
    {
      Debug.LogWarning("BaseEntity component not found.");
    }
    if (movement == null)
    {
      Debug.LogWarning("Movement component not found.");
    }
  }
  protected void FixedUpdate()
  {
    ProcessMovementInput();
  }

  private void OnJumpStarted(InputAction.CallbackContext context)
  {
    movement.StartJump();   
  }
  private void OnJumpCanceled(InputAction.CallbackContext context)
  {
    movement.StopJump();
  }
  // Handle movement input in FixedUpdate
  private void ProcessMovementInput()
  {
    if (this.cameraTransform == null)
    {
      return;
    }
    if (this.moveAction == null)
    {
      return;
    }
    // Get player input
    Vector2 moveInput = this.moveAction.ReadValue<Vector2>();

    // Calculate camera-relative movement direction
    Vector3 cameraForward = this.cameraTransform.forward;
    // Flattening before normalizing keeps a tilted camera from shortening or tilting the move
    // vector.
    cameraForward.y = 0f; // Ensure movement is horizontal
    cameraForward.Normalize();

    Vector3 cameraRight = this.cameraTransform.right;
    cameraRight.y = 0f; // Ensure movement is horizontal
    cameraRight.Normalize();

    // Combine camera directions based on input
    Vector3 moveDirection = (cameraForward * moveInput.y) + (cameraRight * moveInput.x);
    // This matches the 0.1 dead zone in BaseMovement.IsMoving. Below it, the direction is cleared
    // so the last step's direction is not kept.
    if (moveDirection.magnitude > 0.1f)
    {
      moveDirection = this.SnapToGridIfNeeded(moveDirection);
      if (movement != null)
      {
        movement.SetMovementDirection(moveDirection);
      }
      debug = "movement: " + moveDirection;
    }
    else
    {
      if (movement != null)
      {
        movement.NoMovement();
      }
    }

    
  }

  private Vector3 SnapToGridIfNeeded(Vector3 moveDirection)
  {
    // The axes are tested in this order and the first one within the angle wins. With 30 degrees,
    // input (0.9, 0, 0.3) is 71.6 degrees from forward but 18.4 from right, so it becomes right
    // scaled to its length of about 0.95. Input at 45 degrees between two axes stays as it is.
    Vector3[] gridDirections = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };
    Vector3 snappedDirection = moveDirection.normalized;
    
    foreach (Vector3 gridDirection in gridDirections)
    {
      if (Vector3.Angle(snappedDirection, gridDirection) < snapToMovementGridDegrees)
      {
        // Keeping the original length means a partial stick tilt still moves slower after
        // snapping.
        return gridDirection * moveDirection.magnitude;
      }
    }
    return moveDirection;
  }

}
