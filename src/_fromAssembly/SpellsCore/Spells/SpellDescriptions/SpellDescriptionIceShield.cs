/*
 * Fills the defense placeholder with the effect's turn count when both are set. Then, if template
 * is set, it fills template with the level's physical defense value; otherwise it returns the text
 * with only turns filled.
 */
using System;

public class SpellDescriptionIceShield : SpellDescription
{
	public SpellDefenseEffectConfigurator effectConfigurator;

	public DefenseEffect defenseEffect;

	public string template;

	public string defense;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (defenseEffect != null && !string.IsNullOrEmpty(defense))
		{
			description = description.Replace(defense, defenseEffect.turns.ToString());
		}
		if (string.IsNullOrEmpty(template))
		{
			return description;
		}
		return description.Replace(template, effectConfigurator.levels[level].physicalDefense.ToString());
	}
}
