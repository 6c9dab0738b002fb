using System.Collections;
using BravelandOnline;
using RalteNex;
using UnityEngine;

// The battle's spells button: shows the player's mana and opens the spells popup through its player.
public class SpellsButton : PPSpriteButton
{
	public PPTextMesh valueText;
	public SpellsCastNewPopup spellsPopupPrototype;
	public AnimationBase generateRageAnimation;

	int _value;

	public bool isSelected { get; private set; }

	public int value
	{
		get { return _value; }
		set
		{
			_value = value;
			if (valueText)
				valueText.text = value.ToString();
		}
	}

	public void Select()
	{
		isSelected = true;
	}

	public void Unselect()
	{
		isSelected = false;
	}

	// A tap when the player can't cast now only tells so; otherwise the player opens its spells.
	public IEnumerator ProcessSpecialButton(WaitingForPlayerActionState state)
	{
		if (state.scene.currentPlayer.isSpecialButtonAvailable)
			return null;
		return ShowNotAvailable(state);
	}

	IEnumerator ShowNotAvailable(WaitingForPlayerActionState state)
	{
		var popup = AlertPopup.Create(Localization.GetMessage("SpellsButton.NotAvailable"));
		state.Wait(popup);
		while (popup)
			yield return null;
		state.Wait(null);
	}

	public void GetHelp(out string titleRoot, out PPSpriteBundle bundle, out string sprite)
	{
		titleRoot = "Popups.Spells";
		bundle = visual.spriteBundle;
		sprite = visual.startSprite;
	}
}
