/*
 * Maps each spell type to a constructor, so every Create call returns a new spell with its own
 * timing and strength state; unmapped types, including None, throw ArgumentException.
 */
using System;
using System.Collections.Generic;

public static class SpellFactory
{
  private static readonly Dictionary<SpellType, Func<BaseSpell>> spellMap = new Dictionary<SpellType, Func<BaseSpell>>()
    {
        { SpellType.Punch, () => new PunchSpell() },
        { SpellType.Block, () => new BlockSpell() },
        { SpellType.Whirlwind, () => new WhirlWindSpell() },
    };

  public static BaseSpell Create(SpellType spellType)
  {
    if (spellMap.TryGetValue(spellType, out var constructor))
    {
      return constructor();
    }
    throw new ArgumentException($"Unknown spell type: {spellType}");
  }
}
