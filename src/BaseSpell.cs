using System.Collections;
using UnityEngine;

// Are you adding a new spell ?
// 1. Register the spell scriptable object with the file ScriptableObjectRegistry.cs
// 2. Register the spell script with the file SpellFactory.cs
// 3. Register the spell animation with the file Animator.cs
// 4. Add the new spell field to the unit scriptable object asset


// What is a BaseSpell used for?
// It handles the following important parts for spells
// - CreatesProjectile
// - Handling non-standard casts, ex blocking / whirlwind
// - Preparing the spell
// - Handling strength and their respective scaling.  
// - Animation handling
// Open the other scripts in Magic/Spells for examples on how to create a new spell
public abstract class BaseSpell
{
  public GameObject creator;
  public GameObject target;

  public float strength;
  public float level;
  public SpellType spellType { get; private set; }
  protected string spellName => spellType.ToString();
  /// <summary>
  /// Set true in PrepareSpell and false only in EndSpell; every public entry point checks it so
  /// late coroutines do nothing.
  /// </summary>
  public bool active { get; private set; } // Active when cast / charging / preparing, not active after end

  // Base strength of the spell, used to calculate the actual strength of the spell
  // ex: level * percentIncreasePerLevel + heldTime * percentIncreasePerSecondHoldTime
  public float baseStrength = -1;
  // How much strength increases per level
  public float percentIncreasePerLevel = -1;
  // How much strength increases per second the spell is held
  public float percentIncreasePerSecondHoldTime = -1;
  // The maximum strength of the spell
  public float maxStrength = -1;
  // The minimum strength of the spell
  public float minStrength = -1;

  protected StatusManager statusManager;
  // Animation state
  public Pose PrepareAnimation { get; protected set; }
  public Pose CastAnimation { get; protected set; }
  // Timing state
  protected float creationTime = -1; // Wall-clock time when the caster first pressed the key
  /// <summary>
  /// Stays negative until release; IsBeingPrepared and WaitThenCast rely on that sign.
  /// </summary>
  protected float heldTime = -1; // How long the spell has been held
  protected float maxHoldTime = -1; // The maximum time the caster can hold the spell, max holding time means release effectively
  protected float prepareTime = -1; // How long the spell takes to prepare
  protected float castTime = -1; // How long the spell takes to cast
  // Fine-grain timing within cast windows
  public float idealHoldTime = -1; // How much hold before the spell is the strongest
  // Requirement state
  protected float idealSpellDistance = -1; // Distance the target should be at for the ideal spell strength, this is how close the creator should be to the target, greater than 1 means target does not need to be near the creator
  private IAnimated animator;
  public BaseProjectile projectile;
  public void PrepareSpell(SpellType spellType, GameObject creator, GameObject target, float level)
  {
    this.level = level;
    this.spellType = spellType;
    this.creator = creator;
    this.target = target;
    this.active = true;
    this.creationTime = Time.time;
    // Components are read before the null check below, so a null creator throws here first.
    this.animator = creator.GetComponent<IAnimated>();
    this.statusManager = creator.GetComponent<StatusManager>();
    // Set various errors that must be set in the child class
    if (creator == null)
    {
      Debug.LogError($"[BaseSpell] {spellType} does not have a creator set");
    }
    if (maxHoldTime < 0)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have a maxHoldTime set");
    }
    if (prepareTime < 0)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have a prepareTime set");
    }

    if (castTime < 0)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have a castTime set");
    }
    if (baseStrength < 0)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have a baseStrength set");
    }
    if (percentIncreasePerLevel < 0)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have a percentIncreasePerLevel set");
    }
    if (percentIncreasePerSecondHoldTime < 0)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have a percentIncreasePerSecondHoldTime set");
    }
    if (maxStrength < 0)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have a maxStrength set");
    }
    if (minStrength < 0)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have a minStrength set");
    }
    if (idealSpellDistance < 0)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have an idealSpellDistance set");
    }
    if (animator == null)
    {
      Debug.LogError($"[BaseSpell] {spellType} on {creator.name} does not have an IAnimated component");
    }
    if (statusManager == null)
    {
      Debug.LogWarning($"[BaseSpell] {spellType} on {creator.name} does not have a StatusManager component.  Status manager allows to place status effects on caster and other targets, an important purpose of casting");
    }
    // Start either the max hold time or coroutine
    creator.GetComponent<MonoBehaviour>().StartCoroutine(CheckMaxHoldTime());
    // Rotate to face the target and play the caster animation
    RotateAndPlayAnimation(PrepareAnimation);
    // Start the spellcast cycle based on the prepare time      
    creator.GetComponent<MonoBehaviour>().StartCoroutine(WaitThenCast());
    // Mark the caster as casting while the spell is active
    if (statusManager)
    {
      // The casting status is indefinite (-1) and its expiry callback ends the spell; EndSpell
      // removes it by the same name.
      statusManager.AddStatus("Casting " + spellName, new StatusType[1], -1, EndSpell);
    }
    // Fire the event so the status can be replicated
    creator.GetComponent<SpellCaster>()?.OnSpellPrepare?.Invoke(this);
    OnPrepare();
  }
  public bool IsBeingPrepared()
  {
    // If the spell is not active, return false
    if (!active)
    {
      return false;
    }
    // Held time of less than 0 will indicate it has not been released, if it has not been released
    return heldTime < 0;
  }
  public void CancelSpell()
  {
    // If the spell is not active, return
    if (!active)
    {
      return;
    }
    OnCancel();
    EndSpell();
  }

  public void CastSpell(float strength = 0)
  {
    // If the spell is not active, return
    if (!active)
    {
      return;
    }
    // A non-zero value is the remote caster's final strength and skips local scaling.
    if (strength != 0)
    {
      this.strength = strength;
    }
    else
    {
      // Punch at level 20 held 0.5 s: 1 * (1 + 20*0.1) * (1 + 0.5*0.1) = 3.15, within the 1 to 10
      // clamp.
      float powerOfLevel = 1 + level * percentIncreasePerLevel;
      float powerOfHoldTime = 1 + heldTime * percentIncreasePerSecondHoldTime;
      this.strength = Mathf.Clamp(baseStrength * (powerOfLevel) * (powerOfHoldTime), minStrength, maxStrength);
    }

    RotateAndPlayAnimation(CastAnimation);
    // Start the end of the spell cycle based on the cast time
    creator.GetComponent<MonoBehaviour>().StartCoroutine(WaitThenEnd());
    // Fire the event so the status can be replicated
    creator.GetComponent<SpellCaster>()?.OnSpellCast?.Invoke(this);
    OnCast();
  }

  public void EndSpell()
  {
    if (!active)
    {
      return;
    }
    // Set false first so the end callback of the status removed below cannot end the spell twice.
    active = false;
    animator.ResetPriority();
    if (statusManager)
    {
      statusManager.RemoveStatus("Casting " + spellName);
    }

    OnEnd();
  }

  IEnumerator CheckMaxHoldTime()
  {
    float startTime = Time.time;
    // The spell is being prepared until it is released
    while (IsBeingPrepared() && Time.time - startTime < maxHoldTime)
    {
      yield return null;
    }
    if (IsBeingPrepared())
    {
      OnRelease();
    }
  }

  IEnumerator WaitThenCast()
  {
    yield return new WaitForSeconds(prepareTime);
    // If the spell was released before the prepare time passed then cast it the automatic way;
    // a later release has cast it already
    if (active && heldTime >= 0 && heldTime < prepareTime)
    {
      CastSpell(0);
    }
  }

  // This gets called by multiple functions - adding an extra layer for each instance can be useful
  public virtual void OnRelease()
  {
    // If the spell is not active, return
    if (!active)
    {
      return;
    }
    // WARNING: This will sometimes break due to yield race conditions causing heldtime to be neagive
    heldTime = Time.time - creationTime;
    // Cast it normally once the prepare time has passed, otherwise the prepare coroutine casts it
    if (Time.time - creationTime >= prepareTime)
    {
      CastSpell();
    }
  }
  // This gets called by multiple functions - adding an extra layer for each instance can be useful
  public virtual void OnPrepare() { }
  public virtual void OnCancel() { }
  public virtual void OnCast() { }
  public virtual void OnEnd() { }


  IEnumerator WaitThenEnd()
  {
    yield return new WaitForSeconds(castTime);
    if (active)
    {
      EndSpell();
    }
  }

  private void RotateAndPlayAnimation(Pose animation)
  {
    // Direction uses world x and z toward the target, as the fallback uses forward x and z.
    Vector2 targetDirection = target != null
        ? new Vector2(target.transform.position.x - creator.transform.position.x, target.transform.position.z - creator.transform.position.z).normalized
        : new Vector2(creator.transform.forward.x, creator.transform.forward.z).normalized;

    // Atan2(x, y) measures the angle from +y, so (0,1) is 0 degrees and (1,0) is 90.
    float rotation = Mathf.Atan2(targetDirection.x, targetDirection.y) * Mathf.Rad2Deg;
    creator.GetComponent<BaseMovement>().SetRotation(rotation);
    // Priority 51 has to stay the same as the spin animation's so the two can replace each other.
    animator.SetAnimation(animation, 51f);
  }

  protected virtual void CreateProjectile(string prefabName, Vector3 spawnPosition)
  {
    GameObject projectilePrefab = Resources.Load<GameObject>($"Projectiles/" + prefabName);
    if (projectilePrefab == null)
    {
      Debug.LogError("PunchSpell: Could not find PunchProjectile prefab");
    }
    GameObject projectileObject = MonoBehaviour.Instantiate(projectilePrefab, spawnPosition, creator.transform.rotation);

    projectile = projectileObject.GetComponent<BaseProjectile>();
    if (projectile == null)
    {
      Debug.LogError("PunchSpell: Projectile prefab does not have a ProjectileBase component");
    }
    // The projectile reports hits back through OnProjectileHit on this instance.
    projectile.Initialize(creator, target, strength, OnProjectileHit);

  }

  // project type can be used with a default, is an instance 
  public virtual void OnProjectileHit(BaseProjectile projectile, GameObject hitTarget)
  {
    // Check if the hitTarget is a BaseEntity
    BaseEntity baseEntity = hitTarget.GetComponent<BaseEntity>();
    // Find the spellCaster on the creator and check if it is not null
    SpellCaster spellCaster = creator.GetComponent<SpellCaster>();
    if (spellCaster != null && baseEntity != null)
    {
      spellCaster.OnSpellHit(this, baseEntity);
    }
    // If its not you need to decide when to show the warning so it is informative
    else
    {
      Debug.LogWarning($"[BaseSpell] {spellName} on {creator.name} hit a target that is not a BaseEntity or the creator does not have a SpellCaster component");
    }
  }
}
