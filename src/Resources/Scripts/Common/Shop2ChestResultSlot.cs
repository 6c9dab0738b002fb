/*
 * Fills one reward card in the chest result popup. Configure sends a scroll result whose isNew is
 * false to ConfigureAsSpell, which shows progress toward the next spell level from the player's
 * spell and the spell's level table. Every other result is drawn by the result's own configure
 * methods, and the comment block is hidden when the comment is empty.
 */
using BravelandOnline.Core;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class Shop2ChestResultSlot : MonoBehaviour
    {
        /// <summary>
        /// Hex colors without the '#', inserted into rich-text color tags for the slice count.
        /// </summary>
        private const string green = "9acd32";
        private const string yellow = "e5e500";

        public PPOpacityController opacityController;
        public PPSprite image;
        public FTRuntime.SwfClip clip;
        public PPTextMesh bottomLabel;
        public PPOpacityController commentOpacity;
        public PPTextMesh commentLabel;
        public PPSpriteButton hintButton;
        public PPSprite bottomIcon;
        public PPTextMesh helpMessage;
        public GameObject bottomShade;
        public GameObject topShade;
        public PPSprite sealIcon;
        public PPTextMesh spellCount;
        public PPTextMesh spellLevel;
        public PPSprite spellLevelIcon;        

        public void Configure(ChestResult chestResult)
        {            
            // New scrolls and all non-scroll results take the generic path below.
            if (chestResult is ChestResultScroll && (chestResult as ChestResultScroll).isNew == false)
            {
                ConfigureAsSpell(chestResult);
            }
            else
            {
                chestResult.ConfigureSprite(image, clip);
                chestResult.ConfigureBottomText(bottomLabel);
                chestResult.ConfigureBottomSprite(bottomIcon);
                chestResult.SetHelpMessage(helpMessage);
                var comment = chestResult.GetComment();
                if (string.IsNullOrEmpty(comment)) {
                    commentOpacity.opacity = 0;
                } else {
                    commentOpacity.opacity = 1;
                }
                commentLabel.text = comment;
            }
        }

        public void ConfigureAsSpell(ChestResult chestResult)
        {
            var spellChestResult = chestResult as ChestResultScroll;
            var playerSpell = Player.current.GetAvailableSpellNew(spellChestResult.spell.name);
            var spell = Spell.Find(spellChestResult.spell.name);

            topShade.gameObject.SetActive(true);
            sealIcon.gameObject.SetActive(true);
            spellCount.gameObject.SetActive(true);
            spellLevelIcon.gameObject.SetActive(true);
            
            var actualCount = 0;
            var maxCount = 0;
            var maxCountEver = 0;
            // If either lookup returns null, all three counts stay 0. Then 0 >= 0 picks the
            // max-level display below.
            if (playerSpell != null && spell != null)
            {
                
                actualCount = playerSpell == null ? 0 : playerSpell.sliceCount;
                // The target count is the current level's threshold when the slice count equals it
                // exactly, the max level's threshold once level reaches maxLevel, and otherwise
                // the next level's threshold. Example: at level 1 with levels[1]=10 and
                // levels[2]=20, a count of 10 gives 10 and a count of 15 gives 20.
                maxCount = actualCount == spell.levels[playerSpell.level] ? actualCount : playerSpell.level >= spell.maxLevel ? spell.levels[spell.maxLevel] : spell.levels[playerSpell.level + 1];
                maxCountEver = spell.levels[spell.maxLevel];
                if (playerSpell.level == 5 || playerSpell.level == 7)
                {
                    // At levels 5 and 7 the level label is moved down by 2 units.
                    spellLevel.transform.localPosition = new Vector3(spellLevel.transform.localPosition.x, spellLevel.transform.localPosition.y - 2, spellLevel.transform.localPosition.z);
                }
                // The level is stored zero-based and shown one-based.
                spellLevel.text = (playerSpell.level + 1).ToString();                
                                
            }
            
            chestResult.ConfigureSprite(image, clip);
            
            // There are three displays. At or above the max level's threshold, the card shows the
            // Max label with a green count. Exactly at the target, it shows the new-level text
            // with a green count. Otherwise it shows the result's own bottom text with a yellow
            // count.
            if (actualCount >= maxCountEver)
            {
                bottomLabel.text = string.Format("<color=#{0}>{1}</color>", CommonUI.current.whiteColor.ToHex(),Localization.GetMessage("ChestResult.Max2"));
                spellCount.text = string.Format("<color=#{0}>{1}</color>/{2}", green, actualCount, maxCount);
            }
            else if (actualCount == maxCount)
            {
                bottomLabel.text = string.Format("<color=#{0}>{1}</color>", green, Localization.GetMessage("LevelUp.NewLevelTitle2"));
                spellCount.text = string.Format("<color=#{0}>{1}</color>/{2}", green, actualCount, maxCount);
            }            
            else
            {
                chestResult.ConfigureBottomText(bottomLabel);
                spellCount.text = string.Format("<color=#{0}>{1}</color>/{2}", yellow, actualCount, maxCount);
            }
            chestResult.SetHelpMessage(helpMessage);
        }
    }
}
