/*
 * Drives a non-player character with a movement state that is re-evaluated once per second and
 * turned into destinations for the required MoveNonPlayer component. Callers set a target object
 * or a position and a state. UpdateState, started by InvokeRepeating in Start, measures the
 * distance to the target and in Follow picks flee, approach or hold. It then fires the reach
 * callback when the target is within distanceToReach. The flee and approach thresholds leave a
 * band in which Follow holds still, and SetFollowDistance swaps them between presets. Start must
 * run before any movement call, since it fetches the mover.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(MoveNonPlayer))]
public class AiBaseBrain : MonoBehaviour
{
    [SerializeField] private MovementState movementState = MovementState.HoldStill;
    [SerializeField] protected GameObject target;

    /// <summary>
    /// Only the Go state reads this position, which GoToward stores.
    /// </summary>
    private Vector3 targetPosition;
    public float distanceToReach = 1f;
    /// <summary>
    /// Follow flees when closer than this and approaches when further than moveTowardIfFurtherThan;
    /// between the two it holds still.
    /// </summary>
    public float fleeFromIfCloserThan = 1.2f;
    public float moveTowardIfFurtherThan = 2.5f;
    /// <summary>
    /// Seconds between UpdateState calls, read only once in Start, so later changes to it have no
    /// effect.
    /// </summary>
    private float updateStateTimer = 1;

    private MoveNonPlayer moveNonPlayer;
    
    /// <summary>
    /// Fired from UpdateState when the target is within distanceToReach, and kept after firing only
    /// if repeatOnReachCallback is set.
    /// </summary>
    Action onReachTarget;
    public bool repeatOnReachCallback = false;

    
    protected void Start()
    {
        moveNonPlayer = GetComponent<MoveNonPlayer>();

        if (moveNonPlayer == null) {
            Debug.LogError("MoveNonPlayer component not found."); 
        }

        // Runs UpdateState at once and then every updateStateTimer seconds, so all state logic
        // runs at this rate rather than per frame.
        InvokeRepeating("UpdateState", 0, updateStateTimer);

    }

    public void SetState(MovementState newState)
    {
        movementState = newState;
        
    }
    
    public MovementState GetMovementState()
    {
        return movementState;
    }

    public void SetFollowDistance(FollowDistance distance)
    {
        // Example: StandingClose makes Follow flee below 1.2 units, approach beyond 2.5 and hold
        // in between; an unmatched value leaves both thresholds as they were.
        switch (distance)
        {
            case FollowDistance.Overlapping:
                fleeFromIfCloserThan = 0.0001f;
                moveTowardIfFurtherThan = 0.001f;
                break;
            case FollowDistance.ArmsReach:
                fleeFromIfCloserThan = 0.7f;
                moveTowardIfFurtherThan = 0.9f;
                break;
            case FollowDistance.StandingClose:
                fleeFromIfCloserThan = 1.2f;
                moveTowardIfFurtherThan = 2.5f;
                break;
            case FollowDistance.TalkingDistance:
                fleeFromIfCloserThan = 3f;
                moveTowardIfFurtherThan = 4f;
                break;
            case FollowDistance.StalkingDistance:
                fleeFromIfCloserThan = 8f;
                moveTowardIfFurtherThan = 12f;
                break;
            case FollowDistance.Offscreen:
                fleeFromIfCloserThan = 20f;
                moveTowardIfFurtherThan = 30f;
                break;
        }
    }

    public void Update()
{
}

    public void UpdateState() {
        // With no target the distance stays 0, and Follow holds still.
        float distance = 0;
        if (target!=null){
            distance = Vector3.Distance(transform.position, target.transform.position);
        } 
        switch (movementState)
        {
            case MovementState.Follow:
                if (target!=null && distance < fleeFromIfCloserThan)
                {
                    FleeFromState(target);
                }
                else if (distance > moveTowardIfFurtherThan)
                {
                    MoveTowardsState(target);
                }
                else
                {
                    HoldStillState();
                }
                break;
            case MovementState.Flee:
                FleeFromState(target);
                break;
            case MovementState.Go:
                // Go ignores the target and re-sends the position stored by GoToward on each tick.
                moveNonPlayer.SetDestination(targetPosition);
                break;
            case MovementState.HoldStill:
                HoldStillState();
                break;
            case MovementState.FaceTarget:
                // Without a target the character turns toward the world origin.
                FaceTargetState(target==null?Vector3.zero:target.transform.position);
                break;

        }
        
        //  check if reached target
        if (target!=null && distance < distanceToReach) {
            // Perform the callback if it is set
            onReachTarget?.Invoke();
            // clear onReachTarget if we don't want to continue firing it each update
            if (!repeatOnReachCallback) {
                onReachTarget = null; // Reset after invoking
            }
            
        // Log a warning if the callback won't be triggered and onReachTarget is set
        } else if (moveTowardIfFurtherThan > distanceToReach && onReachTarget!=null) {
            Debug.LogWarning($"moveTowardIfFurtherThan ({moveTowardIfFurtherThan}) is greater than distanceToReach ({distanceToReach}). Will never reach.");
        }

    } 
    
    private void FaceTargetState(Vector3 position) {
        // The destination is removed first so the character turns in place.
        HoldStillState();
        var directionToFace = position - this.transform.position;
        directionToFace.y = 0;
        // Height is dropped so only the horizontal offset counts, and within 0.1 units the facing
        // is left unchanged.
        if (directionToFace.magnitude > .1f) {
            BaseMovement baseMovement = GetComponent<BaseMovement>();
            if (baseMovement!=null) baseMovement.NoMovement();
            // Yaw is measured from +z toward +x: an offset of (1,0,0) gives Atan2(1,0) = 90
            // degrees.
            float angle = Mathf.Atan2(directionToFace.x, directionToFace.z) * Mathf.Rad2Deg;
            if (baseMovement!=null) baseMovement.SetTargetFacingAngle(angle);
        }
        
        
    }

    /// <summary>
    /// Scans every loaded object of type T and returns the nearest one strictly inside
    /// searchRadius, skipping this GameObject; searchDist shrinks with each hit, so only closer
    /// objects replace it, and null is returned if none qualifies.
    /// </summary>
    public T FindClosest<T>(float searchRadius) where T : Component
    {
        T[] objects = FindObjectsByType<T>(FindObjectsSortMode.None);
        T closestObject=null;
        float searchDist = searchRadius;
        foreach (var obj in objects) {
            float dist = Vector3.Distance(transform.position, obj.transform.position);
            if (dist < searchDist && obj.gameObject!=gameObject) { // don't return self
                
                closestObject = obj;
                searchDist = dist;
            }
        }
        return closestObject;
    }    

    // Go towards a specific position
    public void GoToward(Vector3 position)
    {
        this.targetPosition = position;
        SetState(MovementState.Go);
    }
    
    // Set the target to follow or flee from
    public void SetFollowTarget(GameObject target) {
        SetTarget(target);
        // A null target still clears the stored target but leaves the current state as it was.
        if (target != null) {
            SetState(MovementState.Follow);
        }
    }
    
    public void SetTarget(GameObject target) {
        this.target = target;
    }

    /// <summary>
    /// Returns the brain to idle: clearing the target, the callback and its repeat flag stops the
    /// next tick from resuming a move or firing a callback.
    /// </summary>
    public void StopMovement()
    {
        target = null;
        SetState(MovementState.HoldStill);
        moveNonPlayer.RemoveDestination();
        onReachTarget = null;
        repeatOnReachCallback = false;
    }

    /// <summary>
    /// Only GameObject.Find is used, so this matches by name.
    /// </summary>
    public void SetFollowTarget(string objectName) {
        GameObject target = GameObject.Find(objectName);
        // If no object has that name, the target and state stay unchanged.
        if(target!=null) SetFollowTarget(target);
    }
    
    public void SetOnReachTarget(Action callback) {
        this.onReachTarget = callback;
    }

    private void MoveTowardsState(GameObject obj) {
        
        Vector3 targetPosition = obj.transform.position;
        Vector3 directionToTarget = targetPosition - transform.position;
        // Stops short of the target by the flee distance, so the approach ends outside the flee
        // radius. Example: self at (0,0,0), target at (10,0,0) and flee 1.2 give a destination of
        // (8.8,0,0).
        moveNonPlayer.SetDestination(targetPosition - directionToTarget.normalized*fleeFromIfCloserThan);
    }

    private void FleeFromState(GameObject obj) {
        Vector3 selfPosition = this.transform.position;
        Vector3 targetPosition = obj.transform.position;
        Vector3 directionToTarget = selfPosition - targetPosition;
        // Aims ten flee distances straight away from the target. Example: self at (1,0,0), target
        // at the origin and flee 1.2 give (13,0,0).
        Vector3 spaceInFront = selfPosition + directionToTarget.normalized*(fleeFromIfCloserThan*10);
        
        moveNonPlayer.SetDestination(spaceInFront);
    }

    private void HoldStillState() {
        moveNonPlayer.RemoveDestination();
    }

}
