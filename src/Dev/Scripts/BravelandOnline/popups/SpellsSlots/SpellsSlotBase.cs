/*
 * Shared base for spell grid cells. Configure stores the spell, the player's data for it and the
 * provider, then lets subclasses draw through OnConfigure and wires the optional help button. The
 * help handler opens the spell info popup for owned and unowned spells alike.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class SpellsSlotBase : MonoBehaviour
    {
        public PPOpacityController opacityController;
        public PPSprite icon;
        public PPSpriteButton button;
        public PPButtonBase helpButton;

        /// <summary>
        /// Null when the slot has no spell; subclasses check this first.
        /// </summary>
        public Spell spell { get; protected set; }
        public IPlayerSpellData playerSpell { get; protected set; }
        public SpellsHeroPopupBase popup { get; set; }

        /// <summary>
        /// Excluded from Unity serialization and set only by Configure.
        /// </summary>
        [System.NonSerialized]
        protected IPlayerProvider _playerProvider;

        protected virtual void OnConfigure()
        {
        }

        public void Configure(Spell spell, IPlayerSpellData data, IPlayerProvider playerProvider)
        {
            this.spell = spell;
            playerSpell = data;
            _playerProvider = playerProvider;
            // Fields are assigned before the hook so that subclasses read the new values.
            OnConfigure();

            if (helpButton)
                helpButton.Tap = OnHelpTap;
        }

        private void OnHelpTap(PPButtonBase obj)
        {
            if (spell)
            {
                spell.GetCostInfoDisplay(_playerProvider, out int cost, out string costDisplay);
                // An owned spell is described at its own level. An unowned one is described at
                // level 0, with level 1 shown as required. Without a provider, the hero level used
                // is 1.
                if (playerSpell != null)
                    CommonUI.current.MakeSpellInfoPopup(spell.title,
                        spell.GetDescription(playerSpell.level, _playerProvider != null ? _playerProvider.level : 1),
                        spell.iconSpriteBundle, spell.iconSprite,
                        string.Format(Localization.GetMessage("Hero.LevelRequired"), playerSpell.level + 1), cost, costDisplay);
                else
                    CommonUI.current.MakeSpellInfoPopup(spell.title,
                        spell.GetDescription(0, _playerProvider != null ? _playerProvider.level : 1),
                        spell.iconSpriteBundle, spell.iconSprite,
                        string.Format(Localization.GetMessage("Hero.LevelRequired"), 1), cost, costDisplay);
            }
        }
    }
}
