using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

[RequireComponent(typeof(BaseEntity))]
public class SpellCaster : MonoBehaviour
{
  private PlayerInput playerInput;
  private BaseEntity baseEntity;
  private StatusManager statusManager;
  private GameObject target;

  [SerializeField]
  private int level = 20; // Level of the spellcaster, used for scaling spell strength

  private SpellType[] availableSpells = new SpellType[] {
    SpellType.Punch,
    SpellType.Block,
    SpellType.Whirlwind,
    SpellType.None,
    SpellType.None
  };

  private readonly Action<InputAction.CallbackContext>[] actionDelegates = new Action<InputAction.CallbackContext>[5];

  public BaseSpell currentSpell { get; private set; }

  public Action<BaseSpell> OnSpellPrepare;
  public Action<BaseSpell> OnSpellCast;

  public Action<SpellCaster, BaseSpell, BaseEntity> OnSpellLanded;
  public static Action<SpellCaster, BaseSpell, BaseEntity> OnGlobalSpellLanded;

  void Start()
  {
    baseEntity = GetComponent<BaseEntity>();
    playerInput = GetComponent<PlayerInput>();
    statusManager = GetComponent<StatusManager>();

    if (playerInput != null)
    {
      for (int i = 0; i < availableSpells.Length; i++)
      {
        // Copy the loop variable so each lambda captures its own slot number rather than the final
        // value of i.
        int index = i;
        // Keep the delegate so OnDestroy can unsubscribe the exact same instance; a new lambda
        // would not match.
        actionDelegates[i] = _ => OnActionPressed(index);
        // Requires actions named Action0 to Action4 in the input asset, one per slot in
        // availableSpells.
        playerInput.actions[$"Action{index}"].performed += actionDelegates[i];
      }
    }
    else if (!GetComponent<AiSpellCaster>() && !GetComponent<AiBaseBrain>())
    {
      Debug.LogWarning($"[SpellCaster] {baseEntity.name} is a SpellCaster but does not have a PlayerInput, AiSpellcaster or Brain component");
    }

    if (statusManager == null)
    {
      Debug.LogWarning($"[SpellCaster] {baseEntity.name} is a SpellCaster but does not have a StatusManager component");
    }
  }

  public SpellType[] GetAvailableSpells()
  {
    return availableSpells;
  }

  void OnDestroy()
  {
    // Clean up the currentspell if it exists
    ForceEndCurrentSpell();
    if (playerInput == null)
    {
      return;
    }
    for (int i = 0; i < availableSpells.Length; i++)
    {
      if (actionDelegates[i] != null)
      {
        playerInput.actions[$"Action{i}"].performed -= actionDelegates[i];
      }
    }
  }

  private void OnActionPressed(int index)
  {
    // The slot is read before the range check below, so an out-of-range index throws here rather
    // than returning.
    SpellType spellType = availableSpells[index];

    if (!baseEntity.isPlayer)
    {
      return;
    }
    // this checks if the tag is remotePlayer that means it is a client player the server should not do anything with it
    // by checking for the tag i do not need to attach an additional script keeping the components lean and simple
    if (this.gameObject.CompareTag("RemotePlayer"))
    {
      return;
    }
    // Only one spell at a time; presses are ignored until the current spell ends or is released.
    if ((currentSpell != null) && (currentSpell.active))
    {
      return;
    }
    if (index < 0 || index >= availableSpells.Length)
    {
      return;
    }
    if (statusManager && statusManager.HasStatus(StatusType.NoMovement))
    {
      return;
    }
    // No spell is assigned to the action pressed
    if (spellType == SpellType.None)
    {
      return;
    }

    PrepareSpell(spellType, target);
  }

  // WARNING: Only use for locallt predicted spells
  public BaseSpell PrepareSpell(SpellType spellType, GameObject target)
  {
    if (statusManager && statusManager.HasStatus(StatusType.NoCasting))
    {
      return null;
    }
    // Only spells present in availableSpells can be prepared, and the slot index also selects
    // which input action's release ends the hold.
    int index = Array.IndexOf(availableSpells, spellType);
    if (index == -1)
    {
      return null;
    }
    // Replaces any previous spell reference; the old one is not ended here.
    currentSpell = SpellFactory.Create(spellType);
    currentSpell.target = target;
    // Strength starts at the raw level and is overwritten by CastSpell with the scaled value.
    currentSpell.strength = level;
    currentSpell.PrepareSpell(spellType, this.gameObject, target, level);
    if (playerInput)
    {
      InputAction releaseAction = playerInput.actions[$"Action{index}"];
      BaseSpell spell = currentSpell;
      Action<InputAction.CallbackContext> releaseDelegate = null;
      // The handler removes itself on the first release, so each prepare gets exactly one release
      // callback.
      releaseDelegate = ctx =>
      {
        releaseAction.canceled -= releaseDelegate;
        // Releases the spell this handler was made for, even if a newer spell is current.
        spell.OnRelease();
      };
      releaseAction.canceled += releaseDelegate;
    }
    return currentSpell;
  }

  public bool IsPreparingSpell()
  {
    if (currentSpell == null)
    {
      return false;
    }
    if (currentSpell.IsBeingPrepared())
    {
      return true;
    }
    return false;
  }

  public void Update()
  {
    // A NoCasting status applied mid-charge (for example a knockout) cancels the charge.
    if (IsPreparingSpell() && statusManager && statusManager.HasStatus(StatusType.NoCasting))
    {
      ForceEndCurrentSpell();
    }
  }

  // WARNING: Only use for remote predicted spells
  public void CastSpell(SpellType spellType, float strength)
  {
    if (currentSpell == null)
    {
      return;
    }
    if (currentSpell.spellType != spellType)
    {
      return;
    }

    currentSpell.CastSpell(strength);
  }

  public void ForceEndCurrentSpell()
  {
    if (currentSpell != null && currentSpell.active)
    {
      if (currentSpell.IsBeingPrepared())
      {
        currentSpell.CancelSpell();
      }
      else
      {
        currentSpell.EndSpell();
      }
    }
    // Cleared in every case, so an already ended spell does not stay referenced.
    currentSpell = null;
  }

  public void OnSpellHit(BaseSpell spell, BaseEntity hitTarget)
  {
    if (spell == null)
    {
      return;
    }
    if (hitTarget == null)
    {
      return;
    }
    OnSpellLanded?.Invoke(this, spell, hitTarget);
  }
}
