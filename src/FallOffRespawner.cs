using System;
using Unity.Netcode;
using UnityEngine;

public class FallOffRespawner : NetworkBehaviour
{
  [SerializeField] private float fallThreshold = -10f; // Y-coordinate threshold
  [SerializeField] private float respawnDelay = 0.5f; // Respawn delay in seconds
  public static event Action<GameObject> OnFellOffScreen;
  private float respawnTimer = 0f;

  private void Update()
  {
    // Only the server detects falls and respawns; clients follow through the ClientRpc.
    if (!this.IsServer)
    {
      return; // Server handles respawning
    }
    if (this.transform.position.y < this.fallThreshold)
    {
      // The object must stay below fallThreshold for respawnDelay seconds in a row; the timer
      // is reset when the object rises again.
      respawnTimer += Time.deltaTime;
      if (respawnTimer >= this.respawnDelay)
      {
        respawnTimer = 0f; // Reset the timer
        this.HandleFall();
      }
    }
    else
    {
      respawnTimer = 0f;
    }
  }

  private void HandleFall()
  {
    if (!this.IsServer)
    {
      return;
    }
    Debug.Log("Object " + this.gameObject.name + " fell off the screen.");
    // Raised before moving the object, so listeners such as the score tracker see the fall before
    // the respawn.
    OnFellOffScreen?.Invoke(this.gameObject);
    // Respawn the object to a predefined location with the tag "Respawn"
    GameObject respawnPoint = GameObject.FindWithTag("Respawn");
    if (respawnPoint != null)
    {
      Vector3 destination = respawnPoint.transform.position;
      this.MoveToRespawnClientRpc(destination);
      // The server moves its own copy directly because the ClientRpc returns early on the server.
      this.SetAllPosition(destination);
    }
    else
    {
      Debug.LogWarning("No object with tag 'Respawn' found.");
    }
  }

  private void SetAllPosition(Vector3 position)
  {
    this.transform.position = position;
    var move = this.GetComponent<BaseMovement>();
    if (move != null)
    {
      move.SetPosition(position);
      move.SetVelocity(Vector3.zero);
    }
    else
    {
      Debug.LogWarning("No BaseMovement component found on this GameObject.");
    }
    var networkEntity = this.GetComponent<EntityNetworked>();
    // The networked position is only set by the owner of the entity.
    if (networkEntity != null && networkEntity.IsOwner)
    {
      networkEntity.SetPosition(position);
    }
    else
    {
      if (networkEntity == null)
      {
        Debug.LogWarning("No EntityNetworked component found on this GameObject.");
      }
    }
  }
  
  [ClientRpc]
  private void MoveToRespawnClientRpc(Vector3 position)
  {
    if (this.IsServer)
    {
      // already executed on this object
      return;
    }
    this.SetAllPosition(position);
  }
}
