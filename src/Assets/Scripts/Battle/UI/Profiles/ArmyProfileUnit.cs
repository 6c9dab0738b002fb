/*
 * Displays one army slot in a profile: the portrait and level star of a creature, then a morale
 * icon and a unit count coloured by morale.
 */
using UnityEngine;
using RalteNex;

public class ArmyProfileUnit : MonoBehaviour
{
	public PPOpacityController opacityController;
	public PPSprite starSprite;
	public PPTextMesh starLabel;
	public PPSprite portraitSprite;
	public PPSprite moraleSprite;
	public PPTextMesh countLabel;

	public CreatureMetadata creature { get; private set; }

	public void Set (CreatureMetadata creature)
	{
		this.creature = creature;
		// A null creature hides the whole slot through its opacity instead of clearing the
		// sprites.
		if (!creature) {
			opacityController.opacity = 0;
		} else {
			opacityController.opacity = 1;
			this.portraitSprite.ChangeBundle(creature.iconSpriteBundle);
			this.portraitSprite.Play(creature.iconSprite);
			starSprite.Play (starSprite.startSprite + "_" + creature.level);
		}
	}

	public void SetMorale (int morale, int count)
	{
		// Morale indexes the tables with an offset of 4, so -4 maps to entry 0. The count turns
		// negative-coloured when the penalty entry is below zero, and outside battle the penalty
		// is applied to the count shown.
		moraleSprite.Play (CreatureMetadata.MoraleIcons[morale + 4]);
    if (creature)
			countLabel.color = CreatureMetadata.MoraleAmountPenalty[morale + 4] >= 0 ? BravelandOnline.CommonUI.current.uiLightColor : BravelandOnline.CommonUI.current.negativeLightColor;
    countLabel.text = SingletonBehaviour<BattleScene>.current != null ? count.ToString() : CreatureMetadata.ApplyMoralePenalty(count, morale).ToString();
	}
}
