/*
 * Draws one spell slot in the cast popup and handles taps on it. OnConfigure starts from a
 * disabled button, then looks up the player's currently available spell with the same name. Only a
 * match enables the slot and shows its icon, its cooldown, mana cost or ready state, and its star
 * level. A tap reports a cooldown, offers to buy missing runes, or selects the spell.
 */
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// Слот заклинания.
	/// </summary>
	public class SpellsCastNewSlot : SpellsSlotBase
	{
		/// <summary>
		/// Спрайт звезды.
		/// </summary>
		public PPSprite starSprite;

		/// <summary>
		/// Число рядом со звездой.
		/// </summary>
		public PPTextMesh starLabel; 

		/// <summary>
		/// Число рун.
		/// </summary>
		public PPTextMesh costLabel;

		/// <summary>
		/// Иконка рун.
		/// </summary>
		public PPSprite manaIconSprite;

		/// <summary>
		/// Контроллер прозрачности иконки рун.
		/// </summary>
		public PPOpacityController manaOpacity;

		/// <summary>
		/// Надпись: готов.
		/// </summary>
		public PPTextMesh chargedLabel;

		protected override void OnConfigure()
		{
			button.IsEnabled = false;
			button.Tap = null;
			button.ShouldReceiveInput = false;

			if (spell == null || playerSpell == null) return;

			var popup1 = ((SpellsCastNewPopup)popup);
			var availableSpells = popup1.player.GetAvailableSpells();
			// The slot's spell is replaced by the live battle instance with the same name; with no
			// match the slot stays disabled.
			spell = null;
			for (var i = 0; i < availableSpells.Length; ++i)
			{
				if (availableSpells[i].name == playerSpell.name)
				{
					spell = availableSpells[i];
					break;
				}
			}

			if (spell == null) return;

			button.IsEnabled = true;
			button.Tap = OnTap;
			opacityController.opacity = 1;
			icon.ChangeBundle(spell.iconSpriteBundle);
			icon.Play(spell.iconSprite);

			var cooldownRounds = spell.GetCooldownRounds();

			// Cooldown takes precedence over cost and shows a clock icon with the rounds left.
			// Otherwise the rune cost is shown, in dark orange when the spell was already cast and
			// has overheat. A zero cost shows the ready label instead.
			if (cooldownRounds > 0)
			{
				manaIconSprite.Play("clock_buttons");
				manaIconSprite.offset = new Vector2(-2, -4);
				costLabel.text = cooldownRounds.ToString();
				costLabel.color = CommonUI.current.uiDarkColor;
			}
			else if (spell.runeCost != 0)
			{
				manaIconSprite.Play("mana_buttons");
				manaIconSprite.offset = Vector2.zero;
				costLabel.text = spell.runeCost.ToString();
				costLabel.color = spell.timesCasted > 0 && spell.overheat > 0 ? CommonUI.current.darkOrangeColor : CommonUI.current.uiDarkColor;
			}
			else
			{
				manaOpacity.opacity = 0;
				chargedLabel.opacity = 1;
			}

			starSprite.opacity = 1;

			// The level shown is level + 1. Up to 5, a numbered star sprite such as startSprite_3
			// is used; above 5, the plain star gets a number label, so level 6 shows 7.
			if(playerSpell.level + 1 > 5)
			{
				starLabel.text = (playerSpell.level + 1).ToString();
				starSprite.Play(starSprite.startSprite);
				starSprite.scale = new Vector2(0.6f, 0.6f);
			}
			else
			{
				starLabel.text = string.Empty;
				starSprite.Play(starSprite.startSprite + "_"+(playerSpell.level+1).ToString());
				starSprite.scale = new Vector2(0.5f, 0.5f);	
			}
			
			button.ShouldReceiveInput = true;

			// A spell costing more than the maximum runes can never be afforded, so the slot
			// ignores input and stays drawn as pressed.
			if (popup1.maxRunes < spell.runeCost)
			{
				button.ShouldReceiveInput = false;
				button.keepPressed = true;
			}
		}

		private void OnTap(PPButtonBase button)
		{
			if (spell == null) return;

			var rounds = spell.GetCooldownRounds();

			if (rounds != 0)
			{
				AlertPopup.Create(string.Format(Localization.GetMessage("SpellsCastNewSlot.AvailableFrom"), spell.isHeroAbility ? Localization.GetMessage("SpellsCastNewSlot.Ability") : Localization.GetMessage("SpellsCastNewSlot.SpellNew"), rounds,
					PPText.Decline(rounds, Localization.GetMessage("Common.Round"),
					Localization.GetMessage("Common.RoundGenitive"),
					Localization.GetMessage("Common.RoundGenitivePlural"), Localization.GetMessage("Common.Round"),
					Localization.GetMessage("Common.RoundGenitive"))));

				return;
			}

			var popup1 = ((SpellsCastNewPopup)popup);

			if (popup1.currentRunes < spell.runeCost)
			{
				// The format keeps "{0}" and "{1}" as literal placeholders and inserts only the
				// title, so BuyRunes can fill in the cost and the diamond word later.
				popup1.StartCoroutine(popup1.BuyRunes(spell.runeCost - popup1.currentRunes, string.Format(Localization.GetMessage("SpellsCastNewSlot.RefillManaForSpell"), "{0}", "{1}", spell.title)));

				return;
			}

			popup1.Select(spell);
		}
	}
}
