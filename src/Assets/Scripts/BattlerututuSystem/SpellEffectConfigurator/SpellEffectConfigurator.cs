/*
 * Base for components that adjust an ActionEffect for spell level and caster.
 */
using UnityEngine;

public abstract class SpellEffectConfigurator : MonoBehaviour {
    public abstract void Configure(int spellLevel, BattlePlayerBase player, ref ActionEffect effect);
}
