using UnityEngine;

/// <summary>
/// A pose request is applied only if its priority is at least the current one; ResetPriority lets
/// any pose through again.
/// </summary>
public interface IAnimated
{
    void SetAnimation(Pose pose, float priority);
    void ResetPriority();
    void SetAnimationEnabled(bool enabled);
}
