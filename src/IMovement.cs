/*
 * IMovement covers steering, jumping, stopping and speed queries, plus two read-only flags that
 * implementers report.
 */
using UnityEngine;

public interface IMovement
{
    public void SetMovementDirection(Vector3 direction);
    public void StartJump();
    public void StopJump();
    public void NoMovement();
    public bool IsMoving();
    public float GetCurrentSpeed();

    bool isGrounded { get; }
    bool jumpButtonHeld { get; }
}
