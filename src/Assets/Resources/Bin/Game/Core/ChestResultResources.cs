/*
 * Builds a chest reward of a crafting resource and a count, generated from the player's state,
 * picked by rareness, or restored from an id. The chosen resource info and amount feed the icon,
 * the coloured rareness label, the Apply call that adds the resource, and the log. A zero amount
 * is what marks the result empty.
 */
using UnityEngine;
using LitJson;
using PPTech;
using RalteNex;

namespace BravelandOnline.Core
{
    public class ChestResultResources : ChestResult
	{
        public ChestResultResources()
        {
            string id;
            int amount;
            // When Tables.GenerateChestResourcesSlot reports failure, the resource is the default
            // info and the amount is zero, so isEmpty is true.
            if (!Tables.GenerateChestResourcesSlot(Player.current, out id, out amount))
            {
                resource = default(Tables.ItemResourceInfo);
                this.amount = 0;
                return;
            }

            int indx = Tables.FindItemResourceIndex(id);
			// An id not found in Tables.ItemResources falls back to the first entry of the table.
			resource = (indx < 0) ? Tables.ItemResources[0] : Tables.ItemResources[Tables.FindItemResourceIndex(id)];
            this.amount = amount;
        }

        public ChestResultResources(Tables.ResourceRareness rareness, int amount)
        {
			int indx = Tables.FindItemResourceRareness (rareness);
			// An unmatched rareness falls back to the second entry of Tables.ItemResources.
			resource = (indx < 0) ? Tables.ItemResources[1] : Tables.ItemResources[indx];
			this.amount = amount;
        }

        public ChestResultResources(string id, int amount)
        {
			int indx = Tables.FindItemResourceIndex(id);
            // Same lookup as the generated case: an unknown id falls back to the first table entry
            // while keeping the given amount.
            resource = (indx < 0) ? Tables.ItemResources[0] : Tables.ItemResources[Tables.FindItemResourceIndex(id)];
            this.amount = amount;
        }

        #region ChestResult Members

        public Tables.ItemResourceInfo resource { get; private set; }

        public int amount { get; private set; }

		public override void ConfigureSprite(PPSprite sprite, FTRuntime.SwfClip clip)
	    {
            sprite.ChangeBundle(PPSpriteBundle.Load("ItemResources"), resource.Icon);
            // The icon is raised by 45 units, and any UnitSpriteScaler on the sprite is switched
            // off for this result.
            sprite.transform.localPosition += new Vector3(0f, 45f, 0f);
            UnitSpriteScaler scaler = sprite.GetComponent<UnitSpriteScaler>();
            if (scaler)
            {
                scaler.enabled = false;
            }
        }
        
        public override void Apply()
        {
            Player.current.AddItemResource(new ItemResource(resource.Id, amount));
        }
        
        public override JValue GetLog()
        {
            return new JObject(2)
                .Add("type", "itemResource")
                .Add("resource", new JObject(2)
                    .Add("id", resource.Id)
                    .Add("count", amount));
        }

        public override string GetComment()
        {
            return string.Format("+{0}", amount);
        }

        public override void ConfigureBottomText(PPTextMesh text)
        {
            Color col = text.color;
            // Rare, Elite, and Legend or Event rareness pick their UI colours; any other rareness
            // keeps the text's current colour.
            switch (resource.Rareness)
            {
                case Tables.ResourceRareness.Rare:
                    col = CommonUI.current.rareColor;
                    break;
                case Tables.ResourceRareness.Elite:
                    col = CommonUI.current.eliteColor;
                    break;
                case Tables.ResourceRareness.Legend:
                case Tables.ResourceRareness.Event:
                    col = CommonUI.current.legendaryColor;
                    break;
            }
			// The label is looked up in CreatureMetadata.RarenessLabels by the resource rareness's
			// integer value and wrapped in a colour tag built from the chosen colour.
			text.text = string.Format("<color=#{0}>{1}</color>", col.ToHex(), Localization.GetMessage(CreatureMetadata.RarenessLabels[(int)resource.Rareness]));
        }
        
        public override bool isEmpty
        {
            get
            {
                return amount == 0;
            }
        }

        public override bool isAvailable
        {
            get
            {
                // Offered only from player level 4 upward.
                return Player.current.level >= 4;
            }
        }
        #endregion ChestResult Members
	}
}
