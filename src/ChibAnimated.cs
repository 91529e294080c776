/*
 * Animates a ChibSprite by mapping each Pose to a list of sprite indices and passing them to
 * SetSprite. SetAnimation switches pose under a priority rule and shows the pose's first frame at
 * once. UpdateAnimation then steps through multi-frame poses each Update, before the base class
 * updates. Single-frame poses stay on the frame set when the pose was chosen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChibAnimated : ChibSprite, IAnimated
{
    [SerializeField] private Pose currentPose = Pose.Stand;
    private float currentPriority;

    /// <summary>
    /// These are indices passed to SetSprite; a pose with one index is static, and Fall's empty
    /// list makes SetAnimation log a warning instead of changing the sprite.
    /// </summary>
    private readonly Dictionary<Pose, int[]> animations = new()
    {
            { Pose.Walk, new int[] { 0, 3, 2, 3 } },
            { Pose.Stand, new int[] { 1 } },
            { Pose.Fall, Array.Empty<int>() },
            { Pose.Dead, new int[] { 4 } },
            { Pose.HandsUp, new int[] { 5 } },
            { Pose.Block, new int[] { 6 } },
            { Pose.Punch, new int[] { 7 } },
            { Pose.Stand2, new int[] { 8 } },

            { Pose.CarryWalk, new int[] { 9, 12, 11, 12 } },
            { Pose.CarryStand, new int[] { 10 } },
            { Pose.Kneel, new int[] { 13 } },

            { Pose.LookUpHandsUp, new int[] { 14 } },

            { Pose.Throw2Handed, new int[] { 15 } }, 
            { Pose.Throw1Handed, new int[] { 16 } },

            { Pose.Dancing, new int[] { 0, 1, 16, 15, 0, 2, 9, 11, 1 } },
            { Pose.Cheering, new int[] { 0, 1, 8, 15 } },
            { Pose.BlockLeft, new int[] { 6 } },
            { Pose.BlockRight, new int[] { 6 } }
    };

    [SerializeField] private float frameRate = 6;
    private float frameTimer;
    private int currentFrame = 0;

    [SerializeField] private bool animationEnabled = true;

    protected override void Awake()
    {
        base.Awake();
        SetAnimation(Pose.Stand, 50);
    }

    protected override void Update()
    {
        if (animationEnabled)
        {
            UpdateAnimation();
        }

        base.Update();
    }

    private void UpdateAnimation()
    {
        // Example: Walk cycles 0, 3, 2, 3, taking about 0.67 s per loop at 6 frames per second.
        if (animations.TryGetValue(currentPose, out int[] currentAnimation) && currentAnimation.Length > 1)
        {
            frameTimer += Time.deltaTime;
            // At 6 frames per second a frame lasts about 0.167 s; subtracting it carries any
            // overshoot into the next frame.
            if (frameTimer >= 1f / frameRate)
            {
                frameTimer -= 1f / frameRate;
                // Increment the frame and wrap around using modulus
                currentFrame = (currentFrame + 1) % currentAnimation.Length;

                SetSprite(currentAnimation[currentFrame]);
            }
        }
    }

    public virtual void SetAnimation(Pose pose, float priority = 50)
    {
        // Priority only rises until ResetPriority: a request at or above the current priority
        // wins, and a lower one keeps the current pose. Example: after Punch at 80,
        // SetAnimation(Walk, 50) leaves Punch showing.
        if (currentPriority <= priority)
        {
            currentPriority = priority;
        }
        else
        {
            pose = currentPose;
        }

        // Asking again for the active pose does not restart it, so a walk cycle keeps running.
        if (currentPose != pose)
        {
            currentPose = pose;
            currentFrame = 0;
            frameTimer = 0;

            if (animations.TryGetValue(pose, out int[] animationFrames) && animationFrames.Length > 0)
            {
                bool success = SetSprite(animationFrames[0]);
                if (!success)
                {
                    Debug.LogWarning($"Failed to set sprite for pose {pose} (index: {animationFrames[0]})");
                }
            }
            else
            {
                Debug.LogWarning($"Animation for pose {pose} not found.");
            }
        }
    }

    public void SetAnimationEnabled(bool enabled)
    {
        animationEnabled = enabled;
    }

    public void ResetPriority()
    {
        // Zeroing first lets the Stand request at 50 pass the priority check, whatever priority
        // was set before.
        currentPriority = 0;
        SetAnimation(Pose.Stand, 50);
    }
}
