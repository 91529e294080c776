/*
 * Forwards the owning client's SpellCaster prepare, cast and hit events to the server through
 * server RPCs, sending targets as network object ids. Subscriptions are made in OnNetworkSpawn and
 * removed in OnDestroy, both only when this instance is the owner, so non-owner copies forward
 * nothing.
 */
using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(SpellCaster))]
public partial class SpellCasterNetworked : NetworkBehaviour
{
  private SpellCaster spellCaster;

  public override void OnNetworkSpawn()
  {
    spellCaster = GetComponent<SpellCaster>();

    if (IsOwner && spellCaster != null)
    {
      // Subscribe to local spell events
      spellCaster.OnSpellPrepare += NotifyServerOfSpellPrepare;
      spellCaster.OnSpellCast += NotifyServerOfSpellCast;
      spellCaster.OnSpellLanded += NotifyServerOfSpellHit;
    }
  }

  void OnDestroy()
  {
    // Unsubscribe to avoid memory leaks
    if (IsOwner && spellCaster != null)
    {
      spellCaster.OnSpellPrepare -= NotifyServerOfSpellPrepare;
      spellCaster.OnSpellCast -= NotifyServerOfSpellCast;
      spellCaster.OnSpellLanded -= NotifyServerOfSpellHit;
    }
    base.OnDestroy();
  }

  private void NotifyServerOfSpellPrepare(BaseSpell spell)
  {
    // Stays 0 when the spell has no target or the target has no NetworkObject component.
    ulong targetNetworkId = 0;
    NetworkObject networkTarget;
    if (spell.target != null && spell.target.TryGetComponent(out networkTarget))
    {
      targetNetworkId = networkTarget.NetworkObjectId;
    }

    NotifyServerOfSpellPrepareServerRpc(spell.spellType, targetNetworkId);
  }

  private void NotifyServerOfSpellCast(BaseSpell spell)
  {
    // IsOwner is read again at call time rather than relying on the check made when subscribing.
    if (!IsOwner) return;
    NotifyServerOfSpellCastServerRpc(spell.spellType, spell.strength);
  }

  private void NotifyServerOfSpellHit(SpellCaster caster, BaseSpell spell, BaseEntity hitTarget)
  {
    if (!IsOwner) return;
    // hitTarget is not null here, because SpellCaster.OnSpellHit returns before invoking the event
    // for a null target.
    NetworkObject targetNetworkObject = hitTarget.GetComponent<NetworkObject>();
    ulong targetNetworkId = targetNetworkObject != null ? targetNetworkObject.NetworkObjectId : 0;
    NotifyServerOfSpellHitServerRpc(spell.spellType, targetNetworkId);
  }

}
