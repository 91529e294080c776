using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The server side of SpellCasterNetworked: prepares and casts go on to every peer, where copies
/// that are not the owner replay them; hits reach the server's scoring.
/// </summary>
public partial class SpellCasterNetworked
{
  [ServerRpc]
  void NotifyServerOfSpellPrepareServerRpc(SpellType spellType, ulong targetNetworkId)
  {
    SpellPrepareClientRpc(spellType, targetNetworkId);
  }

  [ServerRpc]
  void NotifyServerOfSpellCastServerRpc(SpellType spellType, float strength)
  {
    SpellCastClientRpc(spellType, strength);
  }

  /// <summary>
  /// Only the owner reports hits, so each landed spell scores once, on a host too; the event is
  /// raised here rather than through OnSpellHit, which would report the hit again.
  /// </summary>
  [ServerRpc]
  void NotifyServerOfSpellHitServerRpc(SpellType spellType, ulong targetNetworkId)
  {
    GameObject target = FindNetworkObject(targetNetworkId);
    SpellCaster.OnGlobalSpellLanded?.Invoke(spellCaster, spellCaster.currentSpell, target ? target.GetComponent<BaseEntity>() : null);
  }

  [ClientRpc]
  void SpellPrepareClientRpc(SpellType spellType, ulong targetNetworkId)
  {
    if (IsOwner)
    {
      return; // already prepared by the owner
    }
    spellCaster.PrepareSpell(spellType, FindNetworkObject(targetNetworkId));
  }

  [ClientRpc]
  void SpellCastClientRpc(SpellType spellType, float strength)
  {
    if (IsOwner)
    {
      return; // already cast by the owner
    }
    spellCaster.CastSpell(spellType, strength);
  }

  /// <summary>
  /// Zero means no target.
  /// </summary>
  private GameObject FindNetworkObject(ulong networkId)
  {
    if (networkId != 0 && NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(networkId, out NetworkObject netObject))
    {
      return netObject.gameObject;
    }
    return null;
  }
}
