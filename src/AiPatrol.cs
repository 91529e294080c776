using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;

public class AiPatrol : AiBaseRole
{
    [SerializeField] private float patrolRadius = 5f;
    [SerializeField] private float xMultiplier = 4f;
    [SerializeField] private float locationChangeFrequencyRating = 50f;
    [SerializeField] private Vector3 patrolCenter;
    private MoveNonPlayer moveNonPlayer;
    private AiBaseBrain brain;

    private void Awake()
    {
        moveNonPlayer = GetComponent<MoveNonPlayer>();
        brain = GetComponent<AiBaseBrain>();

        if (moveNonPlayer == null)
        {
            Debug.LogError("MoveNonPlayer component not found.");
        }

        // The patrol centers on wherever the component is added, not on a fixed spot.
        patrolCenter = transform.position; // Set the center of the patrol area
    }

    private void Update()
    {
        // Set a new destination periodically, or once the last one is reached (horizontally, as MoveNonPlayer stops)
        Vector3 toDestination = moveNonPlayer.destination - transform.position;
        toDestination.y = 0;
        if (UnityEngine.Random.value < (locationChangeFrequencyRating / 10) * 0.0001f // mostly from rate of this being called 
        || toDestination.magnitude < moveNonPlayer.distanceToStop)
        {
            ChooseNewDestination();
        }
    }

    public void ChooseNewDestination()
    {
        // Pick a random point within the patrol radius
        Vector2 randomPoint = UnityEngine.Random.insideUnitCircle * patrolRadius;
        // X is stretched by the multiplier, so the patrol area is an ellipse: 20 wide and 5 deep
        // by default.
        Vector3 newDestination = patrolCenter + new Vector3(randomPoint.x*xMultiplier, 0, randomPoint.y);
        moveNonPlayer.SetDestination(newDestination);
        brain.GoToward(newDestination); // the brain re-checks its state each second, so Go keeps the walk going
    }
}
