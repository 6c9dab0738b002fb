/*
 * Drives a creature stack's on-screen badge: count text, health bar fill, side colouring of the
 * background and an effect arrow.
 */
using UnityEngine;

public class CreatureStackIndication : MonoBehaviour
{
	public PPTextMesh creatureCountText;
	public PPOpacityController creatureCountOpacity;
	public PPOpacityController bossOpacity;
	public PPSprite background;
	public PPSprite effect;
	public CreatureHealthBar healthBar;
	public CreatureDamageIndicator damageIndicator;
	
	public PPTextLabel order;
	public PPOpacityController helpVisual;
	public PPButtonBase helpButton;

	private CreatureStackEffectIndication _effectIndication;

	public void SetCreatureInfo(CreatureStack stack)
	{
		creatureCountText.textMesh.text = stack.count.ToString();
		// Fill is the fraction of effective maximum: 30 of 40 hit points gives 0.75.
		healthBar.value = (float)stack.hitPoints / stack.GetEffectiveAttributes().maxHitPoints;
	}
	
	public void SetRedIndication(bool rightSide)
	{
        var trs = background.transform;
        var pos = trs.position;
        var parentPos = transform.position;

        // Keeps the background's horizontal distance from the parent and puts it left for the
        // right side, right otherwise: parent x 0 and background x 12 give -12 or 12.
        var position = Mathf.Abs(pos.x - parentPos.x);
		pos.x = rightSide ? parentPos.x - position : parentPos.x + position;
        trs.position = pos;

		background.Play(rightSide ? "fight_units_red" : "fight_units_blue");
	}
	
	public void SetEffect(CreatureStackEffectIndication indication)
	{
		// A repeated value does nothing, so the arrow is not restarted; this includes the enum's
		// default value before any call.
		if (_effectIndication == indication)
		{
			return;
		}
		
		_effectIndication = indication;
		
		switch (indication)
		{
		case CreatureStackEffectIndication.Positive:
			effect.Play("arrow_green");
			break;
		case CreatureStackEffectIndication.Negative:
			effect.Play("arrow_red");
			break;
		case CreatureStackEffectIndication.Both:
			effect.Play("arrow_double");
			break;
		default:
			// Any other value plays an empty name.
			effect.Play(string.Empty);
			break;
		}
	}
}
