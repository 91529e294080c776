using UnityEngine;

/// <summary>
/// Unity adds a StatusManager when this component is added in the editor; the Awake check only logs
/// if one is still missing.
/// </summary>
[RequireComponent(typeof(StatusManager))]
public class ChibStatusAnimated : ChibAnimated
{
    private StatusManager statusManager;
    
    /// <summary>
    /// statusManager is assigned before base.Awake so any SetAnimation reached from the base
    /// already has it, since SetAnimation uses it directly.
    /// </summary>
    protected override void Awake()
    {
        // Get required components
        statusManager = GetComponent<StatusManager>();
        
        if (statusManager == null)
        {
            Debug.LogError("ChibStatusAnimated requires a StatusManager component");
        }
        
        // Call base Awake after we have components
        base.Awake();
    }
    
    // Override the SetAnimation method to handle status-specific animations
    public override void SetAnimation(Pose pose, float priority = 50)
    {
        // Check for status conditions first, as they take priority
        if (statusManager.HasStatus("KnockedOut"))
        {
            // KnockedOut and Sliding override every requested pose, and KnockedOut wins when both
            // are set.
            base.SetAnimation(Pose.Dead, priority);
            return;
        }
        
        if (statusManager.HasStatus("Sliding"))
        {
            base.SetAnimation(Pose.Kneel, priority);
            return;
        }
        
        // If not status-overridden, check for special animation states
        if (pose == Pose.Stand)
        {
            // These statuses only replace Stand, checked in this order, so Walk or Punch still
            // play while Dancing.
            if (statusManager.HasStatus("Dancing"))
            {
                base.SetAnimation(Pose.Dancing, priority);
                return;
            }
            
            if (statusManager.HasStatus("Cheering"))
            {
                base.SetAnimation(Pose.Cheering, priority);
                return;
            }
            
            if (statusManager.HasStatus("Kneeling"))
            {
                base.SetAnimation(Pose.Kneel, priority);
                return;
            }
        }
        
        // Default case - use the requested pose
        base.SetAnimation(pose, priority);
    }
} 
