/*
 * Spell cell for a profile view. It shows the spell icon and a star level, treating an unowned
 * spell as level zero, and on tap opens the spell info popup using the slot's player provider.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class SpellsProfileSlot : SpellsSlotBase
    {
        public PPSprite starSprite;
        public PPTextMesh starLabel;

        protected override void OnConfigure()
        {
            // Starts disabled with no handler, so a slot without a spell stays inert.
            button.IsEnabled = false;
            button.Tap = null;

            if (!spell)
                return;

            button.IsEnabled = true;
            button.Tap = OnTap;
            opacityController.opacity = 1f;

            icon.ChangeBundle(spell.iconSpriteBundle);
            icon.Play(spell.iconSprite);

            // An unowned spell displays as level 1 (stored 0).
            int spellLvl = playerSpell != null ? playerSpell.level : 0;

            starSprite.opacity = 1f;
            // Same star rule as the hero grid but with larger scales. Above 5, a number appears
            // beside the plain star; otherwise a numbered sprite is played.
            if (spellLvl + 1 > 5)
            {
                starLabel.text = (spellLvl + 1).ToString();
                starSprite.Play(starSprite.startSprite);
                starSprite.scale = new Vector2(0.8f, 0.8f);
            }
            else
            {
                starLabel.text = string.Empty;
                starSprite.Play(starSprite.startSprite + "_" + (spellLvl + 1).ToString());
                starSprite.scale = new Vector2(0.7f, 0.7f);
            }

            button.ShouldReceiveInput = true;
        }

        private void OnTap(PPButtonBase button)
        {
            if (!spell)
                return;

            int spellLvl = playerSpell != null ? playerSpell.level : 0;
            spell.GetCostInfoDisplay(_playerProvider, out int cost, out string costDisplay);

            CommonUI.current.MakeSpellInfoPopup(spell.title,
                spell.GetDescription(spellLvl, _playerProvider != null ? _playerProvider.level : 1),
                spell.iconSpriteBundle, spell.iconSprite,
                string.Format(Localization.GetMessage("Hero.LevelRequired"), spellLvl + 1), cost, costDisplay);
        }
    }
}
