/*
 * Switches a brawling character between patrol, grab, flee and attack roles at random intervals of
 * 0.5 to 3 seconds, on top of AiBaseBrain's once-per-second movement loop. Each switch destroys
 * whichever role components are present and adds the one the new state needs. While an
 * ObjectGrabber is carrying, no switch happens.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public class AiBrainBrawler: AiBaseBrain {

    private BrainState? currentState; // none until the first state is chosen, so that one takes effect
    
    /// <summary>
    /// Text of the last state change, shown in the inspector for debugging.
    /// </summary>
    [SerializeField, TextArea(2,5)] private string debug = "";

    private float timer=0;
    private float switchDelay;

    protected void Start() {
        // The base Start is hidden by this method, so it is called explicitly to fetch the mover
        // and start the UpdateState loop.
        base.Start();
        if(GetComponent<AiPatrol>()!=null) {
            Debug.LogWarning("AiBrainBrawler does not need other Ai components at start, please remove AiPatrol");
        }
        if (GetComponent<AiSpellCaster>()!=null) {
            Debug.LogWarning("AiBrainBrawler does not need other Ai components at start, please remove AiSpellCaster");
        }
        if (GetComponent<AiObjectGrabber>()!=null) {
            Debug.LogWarning("AiBrainBrawler does not need other Ai components at start, please remove AiObjectGrabber");
        }
        SetDelay();
    }

    private void Update()
    {
        base.Update();
        timer += Time.deltaTime;

        // The delay is redrawn at each switch, and any time past switchDelay is dropped when the
        // timer resets.
        if (timer >= switchDelay)
        {
            timer = 0;  // Reset timer after switching animation
            SetDelay(); // Set a new random delay for the next switch
            PickState();
        }

        
    }

    private void SetDelay()
    {
        // Random delay for casting or punching (0.5 to 3 seconds)
        switchDelay = UnityEngine.Random.Range(0.5f, 3f);  // Random time between 0.5s and 3s
    }

    private void PickState () {
        // If currently carrying, don't do anything else   
        ObjectGrabber grabber = GetComponent<ObjectGrabber>();
        if (grabber!=null && grabber.isCarryingObject == true) {
            return;
        } else {
            // pick the closest target
            if(target==null) {
                // Once found, a target is kept; only a missing target triggers a search for the
                // nearest BaseMovement within 10 units.
                target = FindClosest<BaseMovement>(10f)?.gameObject;
            }
            float randomBehavior = UnityEngine.Random.value;

            if (target==null || randomBehavior<.2f){ // don't have a target OR randomly based on certain probability; hang out
                SetState(BrainState.Patrol);
            } else {
                // A carryable target is grabbed, and any other target ends up attacked.
                if (target.GetComponent<Carryable>()!=null && target.GetComponent<Carryable>().IsCarryable()) { // go for carry
                    SetState(BrainState.Grab);
                } else {
                    if(randomBehavior<.3f) SetState(BrainState.Flee);
                    SetState(BrainState.Attack);
                }

            }
            
        }
        
    }

    private void SetState(BrainState state) {
        // Re-picking the current state does nothing, so the role component is not destroyed and
        // re-added on every pick.
        if (state==currentState) return; 
        debug = Time.time.ToString()+ ". State change from " + currentState.ToString() + " to " + state.ToString() +". ";
        currentState=state;

        // Remove components
        AiPatrol aiPatrol = GetComponent<AiPatrol>();
        if (aiPatrol!=null) {
            Destroy(aiPatrol);
        }
        AiSpellCaster spellCaster = GetComponent<AiSpellCaster>();
        if (spellCaster!= null) {
            Destroy(spellCaster);
        }
        AiObjectGrabber objectGrabber = GetComponent<AiObjectGrabber>();
        if (objectGrabber!=null) {
            Destroy(objectGrabber);
        }

        // Add components
        if (state == BrainState.Flee && target!=null) { // fleeing
            // Flee adds no role component; the base brain's Flee movement state does the work.
            base.SetState(MovementState.Flee);
            debug += "Fleeing from " + target.name + ". ";
            return;
        } else if (state == BrainState.Grab) {
            var _ = gameObject.AddComponent<AiObjectGrabber>();
            debug += "Grabbing object. ";
            return;
        } else if (state == BrainState.Patrol) {
            // AddComponent runs the new patrol's Awake at once, so ChooseNewDestination can use
            // its mover and brain right away; that call also switches the brain to Go.
            AiPatrol patrol = gameObject.AddComponent<AiPatrol>();
            patrol.ChooseNewDestination();
            debug += "Patrolling. ";
            return;
        } else if (state == BrainState.Attack) {
            var _ = gameObject.AddComponent<AiSpellCaster>();
            debug += "Attacking. ";
            return;
        }
                   
        // Reached when Flee has no target or when the state matches no branch.
        Debug.LogWarning($"{name} state of {state} is not valid.  Are you missing a component or target?");
        
    }

    
}
