using UnityEngine;
using System.Collections;



public class WhirlWindSpell : BaseSpell
{
  /// <summary>
  /// One left-right block pose cycle lasts 0.5 s, so with castTime 0.5 that is one cycle per spin.
  /// </summary>
  float timePerPose = 0.5f;
  public WhirlWindSpell()
  {
    PrepareAnimation = Pose.Block;
    CastAnimation = Pose.Block;
    maxHoldTime = 1.0f;
    prepareTime = 0.14f;
    castTime = 0.5f;
    idealHoldTime = 0.2f;
    // Strength of the whirlwind, formula is 
    // baseStrength * (1 + level * percentIncreasePerLevel) * (1 + heldTime * percentIncreasePerSecondHoldTime)
    baseStrength = 5.0f;
    percentIncreasePerLevel = 0.15f;
    percentIncreasePerSecondHoldTime = 0.2f;
    maxStrength = 15.0f;
    minStrength = 5.0f;
    idealSpellDistance = 0.6f;
  }

  public override void OnCast()
  {
    // Start the whirlwind animation
    creator.GetComponent<MonoBehaviour>().StartCoroutine(SpinAnimation());

    // Create the larger - slow moving projectile
    Vector3 projectileSpawnPosition = creator.transform.position + creator.transform.up * 0.5f;
    CreateProjectile("WhirlWind", projectileSpawnPosition);
  }

  private IEnumerator SpinAnimation()
  {
    // This isnt optimal but serves the purpose of allowing animation changes without touching this code
    IAnimated animator = creator.GetComponent<IAnimated>();
    if (animator == null)
    {
      yield break;
    }

    // This isnt great and could probably be refactored to work with rpcs
    // Currently, this is a bit of a hack to make the spin animation work while keeping the lub character controller enabled
    CharacterController characterController = creator.GetComponent<CharacterController>();
    bool hasCharacterController = characterController != null;

    float startTime = Time.time;
    float startRotation = creator.transform.eulerAngles.y;
    float elapsedTime = 0f;
    // Elapsed time is updated inside the loop, so the last frame drives rotation to a full 360
    // degrees.
    while (elapsedTime < castTime)
    {
      elapsedTime = Time.time - startTime;
      // The spin turns a full 360 degrees from the caster's facing at the cast.
      float newRotation = startRotation + Mathf.Clamp01(elapsedTime / castTime) * 360;
      Pose nextAnimation = elapsedTime % timePerPose < timePerPose / 2 ? Pose.BlockLeft : Pose.BlockRight;
      if (hasCharacterController)
      {
        // The controller is turned off only while the rotation is set, then turned back on in the
        // same frame.
        characterController.enabled = false;
      }
      BaseMovement baseMovement = creator.GetComponent<BaseMovement>();
      if (baseMovement)
      {
        baseMovement.SetRotation(newRotation);
      }
      animator.SetAnimation(nextAnimation, 51f);
      if (hasCharacterController)
      {
        characterController.enabled = true;
      }
      yield return null;
    }
    // The last step may come after EndSpell has reset the priority, so the spin leaves none behind.
    animator.ResetPriority();
  }

  Vector2 RotateVector2(Vector2 v, float angle)
  {
    float sin = Mathf.Sin(angle);
    float cos = Mathf.Cos(angle);
    float x = v.x;
    float y = v.y;
    return new Vector2(cos * x - sin * y, sin * x + cos * y);
  }

  // This gets called when the projectile hits a target
  public override void OnProjectileHit(BaseProjectile projectile, GameObject hitTarget)
  {
    base.OnProjectileHit(projectile, hitTarget);
    if (hitTarget == null)
    {
      return;
    }
    BaseMovement movement = hitTarget.GetComponent<BaseMovement>();
    if (!movement)
    {
      return; // Dont need to throw an error since we are being general here
    }
    // Apply velocity to target
    Vector3 direction = (hitTarget.transform.position - creator.transform.position).normalized;

    // Makes it pop up a little bit 
    direction.y = 0.5f;
    direction.Normalize();
    // Strength, between 5 and 15, is used directly as launch speed.
    movement.SetVelocity(direction * strength);
  }
}
