/*
 * Renders one spell cell of the hero grid. A missing spell shows an error state and an unowned
 * spell shows the search hint. An owned spell shows its star level and a slice counter toward the
 * next level. Tapping an owned spell opens its info popup; tapping an unowned one swaps the grid
 * popup for the spell library.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class SpellsHeroSlot : SpellsSlotBase
    {
        public PPTextMesh errorText;
        public PPTextMesh countSliceLabel;
        public PPTextMesh levelLabel;
        public PPTextMesh searchLabel;
        public PPSprite starIcon;
        public PPOpacityController unlockedOpacity;
        public SpellsLibraryPopup libraryPopupPrototype;

        protected override void OnConfigure()
        {
            // Cleared first so that a slot without a spell stays untappable; the handler is
            // reattached only at the end.
            button.Tap = null;

            if (spell == null)
            {
                errorText.opacity = 1f;
                icon.opacity = 0f;
                unlockedOpacity.opacity = 0f;
                searchLabel.opacity = 0;
                return;
            }

            icon.opacity = 1;
            errorText.opacity = 0;
            icon.ChangeBundle(spell.iconSpriteBundle, spell.iconSprite);

            if (playerSpell != null)
            {
                unlockedOpacity.opacity = 1f;
                searchLabel.opacity = 0;

                // Levels are stored zero-based and shown one higher. Above 5, the number is
                // written beside the plain star. Otherwise a star sprite with suffix "_N" shows
                // the level, e.g. stored level 2 plays startSprite + "_3".
                if (playerSpell.level + 1 > 5)
                {
                    levelLabel.text = (playerSpell.level + 1).ToString();
                    starIcon.Play(starIcon.startSprite);
                    starIcon.scale = new Vector2(0.6f, 0.6f);
                }
                else
                {
                    levelLabel.text = string.Empty;
                    starIcon.Play(starIcon.startSprite + "_" + (playerSpell.level + 1).ToString());
                    starIcon.scale = new Vector2(0.5f, 0.5f);
                }


                var max = spell.maxLevel;
                // The requirement is levels[level + 1], the next level. Once level reaches
                // maxLevel, levels[maxLevel] is reused so the index stays in range.
                var req = playerSpell.level >= max ? spell.levels[max] : spell.levels[playerSpell.level + 1];

                // Shows the owned slices in the legendary color over the required amount, for
                // example "7/10".
                countSliceLabel.text = string.Format("<color=#{0}>{1}</color>/{2}", CommonUI.current.legendaryColor.ToHex(), playerSpell.sliceCount, req);
            }
            else
            {
                unlockedOpacity.opacity = 0f;
                searchLabel.opacity = 1f;
            }

            button.Tap = OnTap;
        }

        private void OnTap(PPButtonBase b)
        {
            if (spell == null)
                return;

            if (playerSpell == null)
            {
                // Uses the popup that the grid assigned when it built this slot.
                Popup.Spawn(libraryPopupPrototype);
                popup.Close();
                return;
            }

            // Cost and hero level are read from Player.current here, not from the slot's provider.
            spell.GetCostInfoDisplay(Player.current, out int cost, out string costDisplay);

            CommonUI.current.MakeSpellInfoPopup(spell.title,
                spell.GetDescription(playerSpell.level, Player.current.level),
                spell.iconSpriteBundle, spell.iconSprite,
                string.Format(Localization.GetMessage("Hero.LevelRequired"), playerSpell.level + 1), cost, costDisplay);
        }
    }
}
