/*
 * Builds a chest reward that unlocks a hero faction the player has not yet bought, either chosen
 * at random or restored from a faction name. Apply marks that faction as bought, and the display
 * shows the faction's free battle skin in its idle animation. CreatureFaction.Unknown marks an
 * empty result.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using PPTech;
using RalteNex;

namespace BravelandOnline.Core
{
    public class ChestResultHero : ChestResult
    {
        public ChestResultHero(List<string> bannedItems)
        {
            List<CreatureFaction> heroes = new List<CreatureFaction>();
            // A faction is a candidate when it is not Unknown, the player holds a data record for
            // it, it is not bought, and its enum name is not in bannedItems; a null bannedItems
            // bans nothing.
            for (int i = 0; i < Tables.Factions.Length; i++)
            {
                Tables.FactionInfo enbl = Tables.Factions[i];
                if (enbl.Id != CreatureFaction.Unknown)
                {
                    PlayerFactionData playerFaction = Player.current.GetFaction(enbl.Id);
                    if (playerFaction != null && !playerFaction.isBought && (bannedItems == null || !bannedItems.Contains(enbl.Id.ToString())))
                    {
                        heroes.Add(enbl.Id);
                    }
                }
            }

            // With no candidates the faction is set to Unknown, so isEmpty reports true and
            // GetItemClassName returns an empty string.
            if (heroes.Count == 0)
            {
                faction = CreatureFaction.Unknown;
                return;
            }

			int indx = Player.current.GetRandomValue(4, 0, heroes.Count);
            faction = heroes[indx];
        }

        public ChestResultHero(string faction)
        {
            // Matches the string against each faction's enum name and stops at the first hit; with
            // no match, faction keeps its default value.
            for (int i = 0; i < Tables.Factions.Length; i++)
            {
                Tables.FactionInfo info = Tables.Factions[i];
                if (info.Id.ToString() == faction)
                {
                    this.faction = info.Id;
                    break;
                }
            }
        }
        public CreatureFaction faction { get; private set; }

        #region ChestResult

        public override void ConfigureSprite(PPSprite sprite, FTRuntime.SwfClip clip)
        {
            // Hides the static sprite and activates the animated clip, or the clip's parent when
            // it has one.
            sprite.gameObject.SetActive(false);
            if (clip.transform.parent)
            {
                clip.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                clip.gameObject.SetActive(true);
            }

            // The faction's skin that costs zero in real currency is the one shown; if none exists
            // the clip's animation is left as it was, and a missing battle Skin clears it.
            List<SkinMetadata> skin = SkinMetadata.FindFilterSort(a => a.faction == faction && a.cost.currency == GameCurrency.Real && a.cost.value == 0);
            if (skin != null && skin.Count > 0)
            {
                Skin skn = Skin.Find("battle", skin[0].className);
                clip.clip = (skn) ? skn.idleAnimation : null;
            }
        }

        public override string GetItemClassName()
        {
            return faction == CreatureFaction.Unknown ? string.Empty : faction.ToString();
        }
        public override string GetComment()
        {
            return Localization.GetMessage("ChestResult.New");
        }

        public override void ConfigureBottomText(PPTextMesh text)
        {
            text.text = Localization.GetMessage("Hero.Hero");
        }

        public override void Apply()
        {
            // Expects GetFaction to return a record for this faction; the random constructor only
            // picks factions that have one.
            PlayerFactionData data = Player.current.GetFaction(faction);
            data.isBought = true;
        }

        public override JValue GetLog()
        {
            return new JObject(2)
                .Add("type", "faction")
                .Add("id", faction.ToString());
        }

        public override bool isEmpty
        {
            get
            {
                return faction == CreatureFaction.Unknown;
            }
        }
        #endregion ChestResult
    }
}
