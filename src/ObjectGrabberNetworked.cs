/*
 * Keeps an ObjectGrabber in step across the network through a server-written NetworkVariable
 * holding the carried object's NetworkObjectId, where 0 means nothing is carried. On the owner,
 * Update compares the local grabber with that id and sends a pickup or drop request to the server
 * by ServerRpc, limited by a shared cooldown. Before writing the id and grabbing on its own copy,
 * the server checks two things: no other grabber holds the object, and the object is within reach.
 * Non-owner copies react to the id changing by repeating the pickup or drop on their own
 * ObjectGrabber.
 */
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(ObjectGrabber))]
public class ObjectGrabberNetworked : NetworkBehaviour
{
    /// <summary>
    /// With default permissions everyone reads and only the server writes, which is why the owner
    /// asks for changes through the ServerRpcs.
    /// </summary>
    NetworkVariable<ulong> carriedObjectId = new NetworkVariable<ulong>();
    ObjectGrabber objectGrabber;
    float maxPickupDistance = 4f;
    float lastNetworkActionTime;
    /// <summary>
    /// One timestamp covers both pickup and drop. A request skipped by the cooldown is resent by
    /// Update on a later frame, because the mismatch persists.
    /// </summary>
    const float NETWORK_ACTION_COOLDOWN = 0.1f;

    private void Awake()
    {
        objectGrabber = GetComponent<ObjectGrabber>();
        if (objectGrabber == null)
        {
            Debug.LogError("ObjectGrabberNetworked requires an ObjectGrabber component");
        }
    }

    private void Start()
    { 
        carriedObjectId.OnValueChanged += OnCarriedObjectChanged;
        // OnValueChanged fires only on later changes, so an object already carried when this
        // copy starts, as on a late joiner, is picked up here.
        if (carriedObjectId.Value != 0) OnCarriedObjectChanged(0, carriedObjectId.Value);
    }

    public override void OnDestroy()
    {
        carriedObjectId.OnValueChanged -= OnCarriedObjectChanged;
        base.OnDestroy();
    }

    /// <summary>
    /// Runs when the id changes, but only non-owner copies act on it. On the owner, the local
    /// grabber's own state is what Update reports to the server.
    /// </summary>
    void OnCarriedObjectChanged(ulong previousId, ulong newId)
    {
        // Only update visuals for non-owner players
        if (!IsOwner)
        {
            if (newId == 0)
            {
                Debug.Log($"Client: Player {OwnerClientId} dropped their carried object");
                // Object was dropped
                objectGrabber.DropObject();
            }
            else
            {
                // Object was picked up
                if (NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(newId, out NetworkObject netObject))
                {
                    Debug.Log($"Client: Object {newId} was picked up by player {OwnerClientId}");
                    Carryable carryable = netObject.GetComponent<Carryable>();
                    if (carryable != null)
                    {
                        objectGrabber.BeginPickUpObject(carryable);
                    }
                }
            }
        }
    }

    private void Update()
    {
        // Only the owner sends requests.
        if (!IsOwner) return;

        // Example: the local grabber holds an object while the id is 0, so a pickup is requested
        // for that object. The local grabber is empty while the id is nonzero, so a drop is
        // requested. While the two disagree this repeats every cooldown period until the server's
        // write arrives.
        bool wasPickingUp = objectGrabber.GetCarriedObject() != null;
        bool shouldBePickingUp = carriedObjectId.Value != 0;

        if (wasPickingUp != shouldBePickingUp)
        {
            if (wasPickingUp)
            {
                TryPickup(objectGrabber.GetCarriedObject().GetComponent<Carryable>());
            }
            else
            {
                TryDrop();
            }
        }
    }

    public void TryPickup(Carryable carryable)
    {
        if (IsOwner)
        {
            // Check cooldown
            if (Time.time - lastNetworkActionTime < NETWORK_ACTION_COOLDOWN)
            {
                return;
            }

            // The timestamp is set before sending, so the cooldown applies whether or not the
            // server accepts.
            lastNetworkActionTime = Time.time;
            // The carryable needs a NetworkObject component, since only its id crosses the
            // network.
            ulong networkObjectId = carryable.GetComponent<NetworkObject>().NetworkObjectId;
            NotifyServerOfPickupServerRpc(networkObjectId);
        }
    }

    public void TryDrop()
    {
        if (IsOwner)
        {
            // Check cooldown
            if (Time.time - lastNetworkActionTime < NETWORK_ACTION_COOLDOWN)
            {
                return;
            }

            lastNetworkActionTime = Time.time;
            NotifyServerOfDropServerRpc();
        }
    }

    private void HandlePickupServer(Carryable carryable)
    {
        if (carryable == null) return;

        // Get the network object of the carryable
        NetworkObject networkObject = carryable.GetComponent<NetworkObject>();

        // Check if object is already carried by someone else
        foreach (var grabber in FindObjectsByType<ObjectGrabberNetworked>(FindObjectsSortMode.None))
        {
            // Scans every grabber in the scene on each request and skips itself, so asking again
            // for an object it already holds passes this check.
            if (grabber != this && grabber.carriedObjectId.Value == networkObject.NetworkObjectId)
            {
                Debug.Log($"Server: Object {networkObject.NetworkObjectId} already carried by {grabber.OwnerClientId}");
                return; // Object already carried by someone else
            }
        }

        // Check distance
        float distance = Vector3.Distance(transform.position, carryable.transform.position);
        if (distance > maxPickupDistance)
        {
            Debug.Log($"Server: Player {OwnerClientId} too far from object {networkObject.NetworkObjectId} ({distance} > {maxPickupDistance})");
            return; // Too far away
        }

        // Valid pickup request
        ulong objectNetworkId = carryable.GetComponent<NetworkObject>().NetworkObjectId;
        // Writing the id replicates it to clients, whose OnCarriedObjectChanged repeats the pickup
        // on non-owner copies.
        carriedObjectId.Value = objectNetworkId;
        // Pick up the carryable
        objectGrabber.BeginPickUpObject(carryable);
    }

    private void HandleDropServer()
    {
        // Server clears the carried object ID
        carriedObjectId.Value = 0;
        // Call drop on the carryable
        objectGrabber.DropObject();
    }

    /// <summary>
    /// By default a ServerRpc requires the caller to own this object, so only the owning client's
    /// requests reach the server. The id is resolved back to an object on the server.
    /// </summary>
    [ServerRpc]
    void NotifyServerOfPickupServerRpc(ulong objectNetId)
    {
        // Server receives RPC
        if (NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(objectNetId, out NetworkObject netObject))
        {
            Carryable carryable = netObject.GetComponent<Carryable>();
            if (carryable != null)
            {
                HandlePickupServer(carryable);
            }
        }
    }

    [ServerRpc]
    void NotifyServerOfDropServerRpc()
    {
        // A drop is not checked: the server clears the id and drops on its own copy whatever was
        // carried.
        HandleDropServer();
    }
}
