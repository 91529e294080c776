using System.Collections.Generic;
using Unity.Netcode;
using System;

public class NetworkScoreTracker : NetworkBehaviour, IScoreTracker, IGameService
{
  public event Action<BaseEntity, int> OnScoreUpdated;

  private Dictionary<BaseEntity, int> scores = new Dictionary<BaseEntity, int>();
  private Dictionary<UnityEngine.GameObject, ObjectGrabber> lastCarrier = new Dictionary<UnityEngine.GameObject, ObjectGrabber>();

  /// <summary>
  /// Scores are only kept on the server; handlers are attached only there.
  /// </summary>
  public override void OnNetworkSpawn()
  {
    if (IsServer)
    {
      SpellCaster.OnGlobalSpellLanded += HandleSpellLanded;
      ObjectGrabber.OnCarried += HandleCarry;
      FallOffRespawner.OnFellOffScreen += HandleFall;
    }
  }
  /// <summary>
  /// Unsubscribes even when the network has already shut down and IsServer is false; removing a
  /// handler that was never attached does nothing.
  /// </summary>
  public override void OnDestroy()
  {
    SpellCaster.OnGlobalSpellLanded -= HandleSpellLanded;
    ObjectGrabber.OnCarried -= HandleCarry;
    FallOffRespawner.OnFellOffScreen -= HandleFall;
  }

  private void HandleSpellLanded(SpellCaster attacker, BaseSpell spell, BaseEntity target)
  {
    if (attacker == null)
    {
      return;
    }

    AddPoints(attacker.GetComponent<BaseEntity>(), 1);
  }

  private void HandleCarry(ObjectGrabber carrier, UnityEngine.GameObject carried)
  {
    // Track who carried this object last
    if (carried != null && carrier != null)
    {
      // Only the latest carrier is remembered; the entry is removed when the object falls.
      lastCarrier[carried] = carrier;
    }
  }

  private void HandleFall(UnityEngine.GameObject fallenObject)
  {
    ObjectGrabber carrier;
    BaseEntity netFighter;
    if (lastCarrier.TryGetValue(fallenObject, out carrier))
    {
      // The entry goes with its fall, also when the carrier is gone, e.g. its player left.
      lastCarrier.Remove(fallenObject);
      netFighter = carrier != null ? carrier.GetComponent<BaseEntity>() : null;
      if (netFighter != null)
      {
        // Knocking off an object last carried by this fighter is worth 10, against 1 for a spell
        // hit.
        AddPoints(netFighter, 10); // Full points for carry kill
      }
    }
  }

  private void AddPoints(BaseEntity fighter, int amount)
  {
    if (!scores.ContainsKey(fighter))
    {
      scores[fighter] = 0;
    }
    scores[fighter] += amount;
    OnScoreUpdated?.Invoke(fighter, scores[fighter]);
  }

  public int GetScore(BaseEntity fighter)
  {
    return scores.TryGetValue(fighter, out var score) ? score : 0;
  }
}
