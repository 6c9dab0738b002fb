/*
 * Builds a chest reward that grants one amulet together with an amount of wood, either picked at
 * random or restored from a stored class name and amount. The chosen amulet and wood amount drive
 * the icon, the Apply call that credits the player, and the log entry. When no amulet items exist,
 * amulet stays null and the result is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using PPTech;
using RalteNex;

namespace BravelandOnline.Core
{
    public class ChestResultAmulet : ChestResult
	{
        public ChestResultAmulet(Tables.AmuletKind type)
        {
            // Candidates are all items that are an ItemAmulet; a null or empty list leaves amulet
            // null, which makes isEmpty true.
            List<Item> items = Item.FindFilterSort(a => a is ItemAmulet);
            if (items == null || items.Count == 0)
            {
                amulet = null;
                amountWood = 0;
                return;
            }

            // Only the amulet is random; the wood amount comes from the kind passed in, cast to
            // its integer value.
            int indx = Player.current.GetRandomValue(6, 0, items.Count);
            amulet = items[indx] as ItemAmulet;
            amountWood = ItemAmulet.GetAmountWoodAmulet((int)type);
        }

        public ChestResultAmulet(string type, int amountWood)
        {
            List<Item> items = Item.FindFilterSort(a => a is ItemAmulet);
            if (items == null || items.Count == 0)
            {
                amulet = null;
                this.amountWood = 0;
                return;
            }

            // Looks up the amulet by class name; if none matches, the first amulet in the list is
            // used with the same wood amount.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].className == type)
                {
                    amulet = items[i] as ItemAmulet;
                    this.amountWood = amountWood;
                    return;
                }
            }
            amulet = items[0] as ItemAmulet; ;
            this.amountWood = amountWood;
        }

        #region ChestResult Members
        
		public int amountWood { get; private set; }

        public ItemAmulet amulet { get; private set; }

        #endregion ChestResult Members

        public override void ConfigureSprite(PPSprite sprite, FTRuntime.SwfClip clip)
        {
			// The icon level is derived from the wood amount through GetLevelPlayerItem, so the
			// shown icon follows how much wood is granted.
			sprite.ChangeBundle(amulet.iconBundle, amulet.GetIconSprite(null, amulet.GetLevelPlayerItem(null, amountWood)));
        }

        public override void Apply()
        {
            Player.current.AddItem(amulet, amountWood);
        }

        public override JValue GetLog()
        {
            return new JObject(2)
                .Add("type", "Amulet")
                .Add("item", new JObject(2)
                    .Add("id", amulet.className)
					.Add("amountWood", amountWood));
        }

		public override void ConfigureBottomText(PPTextMesh text)
        {
			text.text = Localization.GetMessage("ChestResult.Charm");
        }
              
        public override string GetComment()
        {
			return "+1";
        }

        #region ChestResult

        public override bool isEmpty
        {
            get
            {
                return !amulet;
            }
        }

        public override bool isAvailable
        {
            get
            {
                // Offered only to players at level 20 or above.
                return Player.current.level >= 20;
            }
        }

		#endregion ChestResult
    }
}
