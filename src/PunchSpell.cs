using UnityEngine;

public class PunchSpell : BaseSpell
{
  float pushForce = 5;
  public PunchSpell()
  {
    PrepareAnimation = Pose.Block;
    CastAnimation = Pose.Punch;
    maxHoldTime = 1.0f;
    prepareTime = 0.14f;
    castTime = 0.12f;
    idealHoldTime = 0.2f;
    // Strength of the punch, formula is 
    // baseStrength * (1 + level * percentIncreasePerLevel) * (1 + heldTime * percentIncreasePerSecondHoldTime)
    baseStrength = 1.0f;
    percentIncreasePerLevel = 0.1f;
    percentIncreasePerSecondHoldTime = 0.1f;
    maxStrength = 10.0f;
    minStrength = 1.0f;
    idealSpellDistance = 0.2f;
  }

  public override void OnCast()
  {
    // spawn the spell
    Vector3 projectileSpawnPosition = creator.transform.position + creator.transform.forward * 1f + creator.transform.up * .5f;
    CreateProjectile("Punch", projectileSpawnPosition);
  }

  // This gets called when the projectile hits a target
  public override void OnProjectileHit(BaseProjectile projectile, GameObject hitTarget)
  {
    base.OnProjectileHit(projectile, hitTarget);
    if (hitTarget == null)
    {
      return;
    }
    StatusManager statusManager = hitTarget.GetComponent<StatusManager>();
    // A blocking target is pushed back at a fixed force instead of knocked out.
    if (statusManager && statusManager.HasStatus("Blocking"))
    {
      // Apply push to hitTarget
      BaseMovement movement = hitTarget.GetComponent<BaseMovement>();
      if (movement != null)
      {
        Vector3 pushDirection = (hitTarget.transform.position - creator.transform.position).normalized;
        movement.SetVelocity(pushDirection * (pushForce));
        // The slide lasts 0.5 s, the same length of time as the push.
        hitTarget.GetComponent<StatusManager>()?.AddStatus("Sliding", new StatusType[] { StatusType.SlidingWithoutControl }, 0.5f, null);
      }
    }
    else
    {
      // Apply the knocked out status to the enemy
      StatusManager hitStatusManager = hitTarget.GetComponent<StatusManager>();
      if (hitStatusManager)
      {
        // Strength is used as the knockout duration, between 1 and 10.
        hitStatusManager.AddStatus("KnockedOut", new StatusType[] { StatusType.NoMovement, StatusType.NoRotation, StatusType.NoCasting, StatusType.NoInteracting }, strength, null);
      }
    }
    // The punch gets destroyed when it hits the target
    if (projectile != null)
    {
      // The punch ends on its first hit, so it can hit only one target.
      MonoBehaviour.Destroy(projectile.gameObject);
    }

  }
}
