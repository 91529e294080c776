using System;

[Serializable]
public class StatusEffect
{
  /// <summary>
  /// Effects are keyed by this name in StatusManager, so two sources sharing a name merge into one
  /// entry.
  /// </summary>
  public string name; // Name of the status effect - or the item that's applying it, since multiple items can apply the same status effect (for example, a skate shoe and a banana peel)
  public StatusType[] effectTypes; // Types of status effects - maybe "slowdown" or "no jumping" or "immobile"
  /// <summary>
  /// A negative value means the effect never expires on its own.
  /// </summary>
  public float remainingTime; // Duration of the status effect in seconds
  public Action onExpireCallback; // Action to be called when the status effect is removed --> used for converting warped characters back to player characters, automatically removing controllable character status, etc.
  
  public StatusEffect(string name, StatusType[] effectTypes, float duration, Action onExpireCallback = null)
  {
    this.name = name;
    this.effectTypes = effectTypes;
    this.remainingTime = duration;
    this.onExpireCallback = onExpireCallback;
  }
}
