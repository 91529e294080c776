/*
 * Keeps named status effects, each tagging the object with StatusType flags that other components
 * query through HasStatus. Effects are added with an optional duration, counted down in Update,
 * and removed by name or by type. Removal runs the effect's expiry callback once. The service
 * fetched in Awake is told when a name is first added and whenever one is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StatusManager : MonoBehaviour
{
  [SerializeField]
  private List<StatusEffect> activeEffects = new List<StatusEffect>();
  private IStatusComponentService statusComponentService;

  // Debug
  [SerializeField][TextArea(2,5)]
  private string debug = "";
  private int iterationDepth = 0;

  public void Awake()
  {
    this.statusComponentService = ServiceLocator.Get<IStatusComponentService>();
    if (this.statusComponentService == null)
    {
      Debug.LogWarning("StatusComponentService is not registered in ServiceLocator, components will not be added for relavent status.");
    }
  }
  public void AddStatus(string name, float duration = -1f)
  {    
    AddStatus(name, new StatusType[] {}, duration);
  }
  public void AddStatus(string name, StatusType type, float duration = -1f, Action onExpireCallback = null)
  {
    AddStatus(name, new StatusType[]{type}, duration, onExpireCallback);
  }
  /// <summary>
  /// Names are unique. A repeat add only merges the duration and replaces the callback, even with
  /// null. It keeps the first effect types and does not notify the service again. A negative
  /// duration is permanent and wins; otherwise the longer one remains, so 2 and then 5 seconds
  /// gives 5.
  /// </summary>
  public void AddStatus(string name, StatusType[] effectTypes, float duration = -1f, Action onExpireCallback = null)
  {
    StatusEffect existingEffect = activeEffects.Find(effect => effect.name == name);
    if (existingEffect != null)
    {
      // Update the duration of the existing effect
      existingEffect.remainingTime = 
        duration < 0 || existingEffect.remainingTime < 0 ? -1f : 
        Mathf.Max(existingEffect.remainingTime, duration); // if either duration is -1, set to -1, otherwise set to the larger of the two
      existingEffect.onExpireCallback = onExpireCallback;
    }
    else
    {
      activeEffects.Add(new StatusEffect(name, effectTypes, duration, onExpireCallback));
      if (statusComponentService != null)
      {
        statusComponentService.OnStatusAdded(this.gameObject, name);
      }
    }
  }

  public void RemoveStatus(string effectName)
  {
    // An outer call goes from depth 0 to 1, and a callback's removal goes to 2. A removal made
    // from that callback sees 2 and returns with a warning. The final step sets depth back to 0.
    if (iterationDepth >= 2)
    {
      Debug.LogWarning($"Possible recusion while removing {effectName} (iteration depth: {iterationDepth})");
      return;
    }
    iterationDepth++;
    
    StatusEffect effect = activeEffects.Find(effect => effect.name == effectName);
    if (effect != null && effect.onExpireCallback != null)
    {
      // Clearing the callback first means a callback that removes its own name again does not run
      // twice.
      var callback = effect.onExpireCallback; // here's the critical part that prevents recursion
      effect.onExpireCallback = null;
      callback();
    }
    activeEffects.RemoveAll(effect => effect.name == effectName);
    if (statusComponentService != null)
    {
      statusComponentService.OnStatusRemoved(this.gameObject, effectName);
    }
    iterationDepth = 0;
  }

  public void RemoveStatus(StatusType type)
  {
    // Iterates backwards because removal, including from callbacks, shrinks the list; a callback
    // may remove several, so the index is kept within the list.
    for (int i = activeEffects.Count - 1; i >= 0; i = Math.Min(i, activeEffects.Count) - 1)
    {
      if (activeEffects[i].effectTypes.Contains(type))
      {
        RemoveStatus(activeEffects[i].name);
      }
    }
  }
  
  public bool HasStatus(StatusType type)
  {
    return activeEffects.Exists(effect => effect.effectTypes.Contains(type));
  }

  public bool HasStatus(string name)
  {
    return activeEffects.Exists(effect => effect.name == name);
  }

  void Update()
  {
    // An expiry callback may remove several effects, so the index is kept within the list.
    for (int i = activeEffects.Count - 1; i >= 0; i = Math.Min(i, activeEffects.Count) - 1)
    {
      // Effects at zero or below are skipped, so permanent and zero-duration effects never expire
      // here and need RemoveStatus.
      if (activeEffects[i].remainingTime <= 0)
      {
        continue;
      }
      activeEffects[i].remainingTime -= Time.deltaTime;
      if (activeEffects[i].remainingTime <= 0)
      {
        // If Count is 5 and removing index 4 runs a callback that removes two more, leaving 2, the
        // next index is min(4, 2) - 1 = 1.
        RemoveStatus(activeEffects[i].name);
      }
    }
    debug = GetDebugString();
  }

  public string GetDebugString()
  {
    debug = "active effects: ";
    foreach (StatusEffect effect in activeEffects)
    {
      debug += effect.name + 
        " (" + string.Join(", ", effect.effectTypes) + "), ";
    }
    return debug;
  }

  public List<StatusEffect> GetActiveEffects()
  {
    // The list is new but holds the same effect objects, so callers can change an effect's fields
    // but not the membership.
    return new List<StatusEffect>(activeEffects);
  }
}
