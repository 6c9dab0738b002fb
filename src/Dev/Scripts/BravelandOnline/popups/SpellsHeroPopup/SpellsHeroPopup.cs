/*
 * Builds the hero spell popup's summary text. It counts how many spells of the current faction the
 * player holds, then fills one of two localized templates with mana, round and upgrade numbers.
 * The templates are loaded in OnPreConfigure, so they exist before OnConfigure formats them. The
 * inherited slot grid is built afterwards by the base OnConfigure.
 */
using UnityEngine;
using PPTech;
using BravelandOnline.Core;
using RalteNex;


namespace BravelandOnline
{
    public class SpellsHeroPopup : SpellsHeroPopupBase
    {
        public PPTextMesh description;
        public PPButtonBase libraryButton;

        /// <summary>
        /// Template used while some faction spells are still missing; the next field holds the
        /// variant used once every spell is owned.
        /// </summary>
        string _templateDescription;
        string _templateDescription2;

        protected override void OnPreConfigure()
        {
            base.OnPreConfigure();
            _templateDescription = Localization.GetMessage("SpellsHeroPopup.OpenSpell");
            _templateDescription2 = Localization.GetMessage("SpellsHeroPopup.InfoMana");
        }

        protected override void OnConfigure()
        {
            SetDescription();
            // Spawns the popup whose component sits on the tapped button's ObjectReference, then
            // closes this one.
            libraryButton.Tap = _ => { Spawn(_.ObjectReference.GetComponent<Popup>()); Close(); };
            base.OnConfigure();
        }

        private void SetDescription()
        {
            // Every spell name across all rows of the faction table adds to maxsSpell; only names
            // the player already has add to countSpell.
            int countSpell = 0, maxsSpell = 0;
            var faction = Player.current.currentFaction.faction;
            var spellsInFaction = Tables.Factions[(int)faction].spellsName;
            for (int i = 0; i < spellsInFaction.Length; i++)
            {
                for (int j = 0; j < spellsInFaction[i].Length; j++)
                {
                    maxsSpell++;
                    var spellAvailable = Player.current.GetAvailableSpellNew(spellsInFaction[i][j]);
                    if (spellAvailable != null)
                        countSpell++;
                }
            }

            // For countSpell 5: maxMana is 15, spellUp is 2 and spellGetNext is 3 + 4 / 2 = 5. For
            // countSpell 0, integer division truncates toward zero, so spellGetNext is 3 + (-1) /
            // 2 = 3.
            int maxMana = 10 + countSpell;
            int spellUp = (int)(countSpell / 2);
            int spellGetNext = 3 + (countSpell - 1) / 2;

            // When every spell is owned, the shorter four-argument template is used. Otherwise an
            // odd count puts the highlighted "(+1)" in the last argument and an even count puts it
            // in the third, so with 4 spells the third argument is highlighted.
            if (maxsSpell == countSpell)
                description.text = string.Format(_templateDescription2, maxMana, spellGetNext, PPText.Decline(spellGetNext, Localization.GetMessage("Common.Round"), Localization.GetMessage("Common.RoundGenitive"),
                    Localization.GetMessage("Common.RoundGenitivePlural")), spellUp);
            else if (countSpell % 2 == 1)
                description.text = string.Format(_templateDescription, maxMana, spellGetNext, "(0)", PPText.Decline(spellGetNext, Localization.GetMessage("Common.Round"), Localization.GetMessage("Common.RoundGenitive"),
                    Localization.GetMessage("Common.RoundGenitivePlural")), spellUp, "<color=#1b8200>(+1)</color>");
            else
                description.text = string.Format(_templateDescription, maxMana, spellGetNext, "<color=#1b8200>(+1)</color>", PPText.Decline(spellGetNext, Localization.GetMessage("Common.Round"), Localization.GetMessage("Common.RoundGenitive"),
                    Localization.GetMessage("Common.RoundGenitivePlural")), spellUp, "(0)");
        }
    }
}
