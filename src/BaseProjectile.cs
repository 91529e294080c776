/*
 * Moves a projectile each frame along its velocity, optionally steering it toward a target. It is
 * removed when its lifespan runs out or when its trigger touches anything other than its creator.
 * Initialize must run before the first Update: it arms the timer and, for shots that don't home,
 * sets the velocity. The callback passed to Initialize is the only way a hit is reported back.
 */
using System;
using UnityEngine;

public class BaseProjectile : MonoBehaviour
{
    [SerializeField] protected float speed = 5f;         // Base movement speed
    [SerializeField] protected float lifespan = 3f;      // Destroy after X seconds
    [SerializeField] protected float homingStrength = 1f;
    [SerializeField] protected float collisionRadius = 0.5f;

    protected GameObject creator;      // Who fired the projectile
    protected GameObject target;        // Homing target
    protected float strength;      // Damage value
    [SerializeField] protected bool isHoming = false;       // Whether it tracks target
    protected float timer;              // Countdown timer
    protected Vector3 velocity;         // Current movement vector

    // Callback to invoke on hit
    protected Action<BaseProjectile, GameObject> onHitCallback;

    // Initialize projectile parameters
    public virtual void Initialize(GameObject creator, GameObject target, float strength, Action<BaseProjectile, GameObject> onHitCallback)
    {
        this.creator = creator;
        this.target = target;
        this.strength = strength;
        this.onHitCallback = onHitCallback;

        // If Initialize has not run by the first Update, timer is still zero, so the projectile is
        // destroyed on that frame.
        timer = lifespan;

        // A homing shot with a target keeps a zero velocity here. The first UpdateMovement lerps
        // from the zero vector, so with strength 1, dt 0.016 and speed 5 it starts at about 0.08
        // units per second, then reaches full speed on the next frame.
        if (target == null || !isHoming)
            velocity = transform.forward * speed;
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            Destroy(gameObject);
            return;
        }

        UpdateMovement();
    }

    // Movement handling
    protected virtual void UpdateMovement()
    {
        if (isHoming && target != null)
        {
            Vector3 desiredDirection = (target.transform.position - transform.position).normalized;
            // Lerp clamps t to 0..1, so with strength 1 and dt 0.02 the heading moves 2% toward
            // the target per frame. Lerping two unit vectors gives a length below 1 when they
            // differ, so speed dips slightly while turning.
            velocity = Vector3.Lerp(velocity.normalized, desiredDirection, homingStrength * Time.deltaTime) * speed;

            // The 0.1 squared threshold, about 0.32 units per second, leaves the facing unchanged
            // when velocity is near zero, as on the first homing frame.
            if (velocity.sqrMagnitude > 0.1f)
                transform.forward = velocity.normalized;
        }

        // Move forward
        transform.position += velocity * Time.deltaTime;
    }

    // Collision
    protected virtual void OnTriggerEnter(Collider other)
    {
        // Ignore creator
        if (other.gameObject == creator) return;

        // Invoke callback if set
        onHitCallback?.Invoke(this, other.gameObject);

        // This resolves to UnityEngine.Object.Destroy, not the parameterless Destroy below, so
        // this path does not touch the creator's spell.
        Destroy(gameObject);
    }

    /// <summary>
    /// Before removing the projectile, this clears the projectile field of whatever spell the
    /// creator's SpellCaster holds as currentSpell. It needs creator to be set by Initialize.
    /// </summary>
    public void Destroy()
    {
        SpellCaster spellCaster = creator.GetComponent<SpellCaster>();
        BaseSpell spell = spellCaster != null ? spellCaster.currentSpell : null;
        if (spell != null)
        {
            spell.projectile = null;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Start only checks for a Collider and logs. Without one, no trigger hit can occur and the
    /// projectile ends through its lifespan alone.
    /// </summary>
    protected virtual void Start()
    {
        // require Collider
        if (GetComponent<Collider>() == null)
        {
            Debug.LogError($"[BaseProjectile] Missing collider on '{gameObject.name}'. Projectiles require a Collider (e.g., SphereCollider) to detect hits.");
            return;
        }
    }

    protected virtual void OnDrawGizmos()
    {
        // Collider
        Gizmos.color = Color.red;
        // Within this class, collisionRadius is used only to draw this sphere.
        Gizmos.DrawWireSphere(transform.position, collisionRadius);

        // Show projectile direction
        if (Application.isPlaying && velocity.magnitude > 0.1f)
        {
            Gizmos.color = Color.blue;
            // The ray is always one unit long, so it shows direction, not speed.
            Gizmos.DrawRay(transform.position, velocity.normalized);
        }
    }
}
