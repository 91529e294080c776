using JetBrains.Annotations;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpellCaster))]
[RequireComponent(typeof(AiBaseBrain))]
public class AiSpellCaster : AiBaseRole
{
    /// <summary>
    /// Only entities within this radius (world units) count as targets.
    /// </summary>
    [SerializeField] private float targetingRadius = 20f;
    [SerializeField, TextArea(2, 5)] private string debug = "";
    private float waitTime = 3f;
    /// <summary>
    /// Seconds MoveToIdealDistance waits before casting anyway at whatever distance it reached.
    /// </summary>
    private float timeoutCastSpellAtNonIdealDistance = 6f;
    private SpellCaster spellCaster;
    private AiBaseBrain aiBaseBrain;
    private bool isChoosingSpell = false;
    private GameObject currentTarget;
    private SpellType currentSpellType;

    private void Start()
    {
        spellCaster = GetComponent<SpellCaster>();
        aiBaseBrain = GetComponent<AiBaseBrain>();
        if (spellCaster == null)
        {
            Debug.LogError("SpellCaster component not found on AiSpellCaster.");
        }

        if (aiBaseBrain == null)
        {
            Debug.LogError("AiBaseBrain component not found on AiSpellCaster.");
        }

        // Start the spell casting behavior
        StartCoroutine(SpellCastingBehavior());
    }

    // Wait while the component is disabled
    private IEnumerator WaitWhileDisabled()
    {
        while (!enabled)
        {
            yield return null;
        }
    }

    // Main behavior coroutine
    private IEnumerator SpellCastingBehavior()
    {
        while (true)
        {
            // The debug string is rebuilt each frame for viewing in the inspector.
            debug = Time.time.ToString() + ". ";
            if (!isChoosingSpell)
            {
                // The flag keeps one decide-move-cast cycle running at a time.
                isChoosingSpell = true;

                // 1. Select a target and spell
                yield return StartCoroutine(ChooseSpellAndTarget());

                if (currentSpellType == SpellType.None)
                {
                    // If no spell or target found, wait and try again
                    debug += $"Holding still for {waitTime} seconds.";
                    aiBaseBrain.SetState(MovementState.HoldStill);
                    yield return new WaitForSeconds(waitTime);
                }
                else if (currentTarget != null)
                {
                    // 2. Move to ideal distance
                    debug += $"Moving to ideal distance for {currentSpellType}.";
                    yield return StartCoroutine(MoveToIdealDistance());

                    // 3. Cast the spell
                    if (currentTarget != null) debug += $"Casting {currentSpellType} on {currentTarget.name}.";
                    CastSpell();

                    // 4. Wait before next cast
                    debug += "Cycle complete.";
                    yield return new WaitForSeconds(0.5f);
                }

                isChoosingSpell = false;
            }

            yield return null;
        }
    }

    // Choose spell and target based on situation
    private IEnumerator ChooseSpellAndTarget()
    {
        // Find available targets (closest prioritized)
        List<GameObject> availableTargets = FindTargetsByClosest();

        if (availableTargets.Count == 0)
        {
            currentSpellType = SpellType.None;
            currentTarget = null;
            yield break;
        }

        // Take the closest target
        currentTarget = availableTargets[0];

        // Get available spells (excluding None)
        SpellType[] availableSpells = spellCaster.GetAvailableSpells();
        List<SpellType> validSpells = new List<SpellType>();

        foreach (SpellType spell in availableSpells)
        {
            if (spell != SpellType.None)
            {
                validSpells.Add(spell);
            }
        }

        if (validSpells.Count == 0)
        {
            currentSpellType = SpellType.None;
            yield break;
        }

        // Random spell selection
        currentSpellType = validSpells[Random.Range(0, validSpells.Count)];
    }

    // Move to ideal casting distance for current spell
    private IEnumerator MoveToIdealDistance()
    {
        float idealDistance = GetIdealDistanceForSpell(currentSpellType);

        // Use existing AiBaseBrain methods
        aiBaseBrain.SetFollowTarget(currentTarget);
        // A 2% band around the ideal distance; for Punch at 1.5 the brain flees under 1.485 and
        // follows past 1.515.
        aiBaseBrain.fleeFromIfCloserThan = idealDistance * 0.99f;
        aiBaseBrain.moveTowardIfFurtherThan = idealDistance * 1.01f;
        aiBaseBrain.SetState(MovementState.Follow);

        // Wait until we're at ideal distance or close enough
        float currentDistance = Vector3.Distance(transform.position, currentTarget.transform.position);
        float startTime = Time.time;
        float timeout = timeoutCastSpellAtNonIdealDistance;

        // Stops within 0.5 units of ideal or after the timeout, e.g. 1.0 to 2.0 counts as in range
        // for Punch.
        while (Mathf.Abs(currentDistance - idealDistance) > 0.5f && Time.time - startTime < timeout)
        {
            // A target destroyed during the wait gives up this cast, and the brain holds still.
            if (currentTarget == null) { aiBaseBrain.SetState(MovementState.HoldStill); yield break; }
            currentDistance = Vector3.Distance(transform.position, currentTarget.transform.position);
            yield return null;
        }

        // Face the target
        aiBaseBrain.SetState(MovementState.FaceTarget);

        // Small delay to ensure facing is complete
        yield return new WaitForSeconds(0.2f);
    }

    // Cast the selected spell on the current target
    private void CastSpell()
    {
        if (currentTarget != null && currentSpellType != SpellType.None)
        {
            // Prepare the spell
            BaseSpell spell = spellCaster.PrepareSpell(currentSpellType, currentTarget);

            // Release after a short delay to simulate charging
            StartCoroutine(ReleaseAfterIdealTime(spell));
        }
    }

    // Release spell after its ideal prep time
    private IEnumerator ReleaseAfterIdealTime(BaseSpell spell)
    {
        if (spell != null)
        {
            yield return new WaitForSeconds(spell.idealHoldTime);

            // Release the spell
            spell.OnRelease();
        }
    }

    // Find targets prioritized by proximity
    private List<GameObject> FindTargetsByClosest()
    {
        List<GameObject> targets = new List<GameObject>();
        List<KeyValuePair<float, GameObject>> distanceSortedTargets = new List<KeyValuePair<float, GameObject>>();

        // Find all potential targets
        BaseMovement[] allEntities = FindObjectsByType<BaseMovement>(FindObjectsSortMode.None);
        Vector3 actorPos = transform.position;

        foreach (BaseMovement entity in allEntities)
        {
            if (entity.gameObject == gameObject) continue; // Skip self

            // Distances are full 3D, so height differences count toward the radius.
            float distance = Vector3.Distance(actorPos, entity.transform.position);

            // Only add targets within targeting radius
            if (distance <= targetingRadius)
            {
                distanceSortedTargets.Add(new KeyValuePair<float, GameObject>(distance, entity.gameObject));
            }
        }

        // Sort by distance (closest first)
        distanceSortedTargets.Sort((a, b) => a.Key.CompareTo(b.Key));

        // Extract just the GameObjects in sorted order
        foreach (var pair in distanceSortedTargets)
        {
            targets.Add(pair.Value);
        }

        return targets;
    }

    // Get ideal casting distance for a spell type
    private float GetIdealDistanceForSpell(SpellType spellType)
    {
        switch (spellType)
        {
            case SpellType.Punch:
                return 1.5f; // Close range for punching

            case SpellType.Block:
                return 2.0f;

            case SpellType.Whirlwind:
                return 3.0f;

            default:
                return 2.0f; // Default medium range
        }
    }

    // Cleanup when destroyed
    private void OnDestroy()
    {
        // Stops pending releases so no spell is released after this caster is gone.
        StopAllCoroutines();

        // Cancel any ongoing spell preparation
        if (spellCaster.IsPreparingSpell())
        {
            spellCaster.ForceEndCurrentSpell();
        }
    }
}
