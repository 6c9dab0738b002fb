/*
 * Builds a chest reward that grants a paid skin the player does not own, picked at random from all
 * eligible skins, from a given shortlist, or restored by class name. Apply adds the skin's faction
 * and then the skin, and the display plays the skin's battle idle animation. A null skin marks the
 * result empty.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using PPTech;
using RalteNex;

namespace BravelandOnline.Core
{
    public class ChestResultSkin : ChestResult
    {
        public ChestResultSkin(List<string> bannedItems)
        {
            // A skin qualifies when the player has a record for its faction, does not already own
            // it, its cost value is above zero, and its class name is not banned; a null
            // bannedItems bans nothing.
            List<SkinMetadata> skins = SkinMetadata.FindFilterSort(a =>
                Player.current.GetFaction(a.faction) != null &&
                !Player.current.HasSkin(a) && 
                a.cost.value > 0 &&
                (bannedItems == null || !bannedItems.Contains(a.className))
                );
            
            if (skins == null || skins.Count == 0)
            {
                skin = null;
                return;
            }
            
            int indx = Player.current.GetRandomValue(4, 0, skins.Count);
            skin = skins[indx];
        }

        public ChestResultSkin(List<string> bannedItems, List<string> needleItems)
        {
			// Uses the same filter as the other random constructor, and the class name must also
			// be in needleItems; a null needleItems lets no skin through, leaving the result
			// empty.
			List<SkinMetadata> skins = SkinMetadata.FindFilterSort(a =>
				Player.current.GetFaction(a.faction) != null &&
				!Player.current.HasSkin(a) && 
				a.cost.value > 0 &&
				(bannedItems == null || !bannedItems.Contains(a.className)) &&
				(needleItems != null && needleItems.Contains(a.className))
				);

			if (skins == null || skins.Count == 0)
			{
				skin = null;
				return;
			}

			int indx = Player.current.GetRandomValue(4, 0, skins.Count);
			skin = skins[indx];
        }

        public ChestResultSkin(string skin)
        {
            // Takes the first skin whose class name matches; with no match, skin is null and the
            // result is empty.
            List<SkinMetadata> skins = SkinMetadata.FindFilterSort(a => a.className == skin);
            if (skins == null || skins.Count == 0)
            {
                this.skin = null;
                return;
            }
            this.skin = skins[0];
        }

        #region ChestResult Members

        public SkinMetadata skin { get; private set; }

        public override void Apply()
        {
            // Both calls dereference skin, so Apply expects a non-empty result.
            Player.current.AddFaction(skin.faction, true);
            Player.current.AddSkin(skin);
        }

        public override JValue GetLog()
        {
            return new JObject(2)
                .Add("type", "skin")
                .Add("item", new JObject(2)
                    .Add("id", skin.className)
                    .Add("faction", skin.faction.ToString()));
        }

        public override void ConfigureBottomText(PPTextMesh text)
        {
            text.text = Localization.GetMessage("ChestResult.Skin");
        }

        public override void ConfigureSprite(PPSprite sprite, FTRuntime.SwfClip clip)
        {
            // Hides the static sprite and shows the animated clip, or the clip's parent when it
            // has one.
            sprite.gameObject.SetActive(false);
            if (clip.transform.parent)
            {
                clip.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                clip.gameObject.SetActive(true);
            }

            Skin skn = Skin.Find("battle", skin.className);
            // A skin without a matching battle Skin leaves the clip with no animation.
            clip.clip = (skn) ? skn.idleAnimation : null;
        }

        public override string GetItemClassName()
        {
            // An empty result yields an empty class name instead of dereferencing a null skin.
            return (skin) ? skin.className : string.Empty;
        }

        public override string GetComment()
        {
            return Localization.GetMessage("ChestResult.New");
        }

        public override bool isEmpty
        {
            get
            {
                return !skin;
            }
        }
        #endregion ChestResult Members
    }
}
