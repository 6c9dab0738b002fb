/*
 * Defines a blessing entry for the ItemResource recipe list: its minimum level is the serialized
 * level, it uses a fixed premium-bottle icon, and it always shows its tutorial text. Craft returns
 * null, so CraftRecipe skips straight to the save and AfterCraft steps.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class CraftingRecipeBlessing : CraftingRecipe
    {
        public int level;

        public override string title => Localization.GetMessage("CraftingRecipeBlessing.Blessing");
        public override CraftingRecipeType type => CraftingRecipeType.ItemResource;
        public override int minLevel => level;

        public override IEnumerator Craft(CraftingSession session)
        {
            return null;
        }

        public string description => Localization.GetMessage("CraftingRecipeBlessing.TutorialBlessing");

        public override void ConfigureLargeSprite(PPSprite sprite)
        {
            // Sets the scale directly to one and ignores startScale, unlike the base
            // implementation.
            sprite.ChangeBundle(Resources.Load<PPSpriteBundle>("SpriteBundles/CraftPopup2"), "premium_bottle");
            sprite.scale = 1f * Vector2.one;
        }

        /// <summary>
        /// Always shows the tutorial text and never the level-lock message the base class shows.
        /// </summary>
        public override void SetDescriptionEffect(PPTextMesh description)
        {
            description.transform.gameObject.SetActive(true);
            description.text = this.description;
            description.textMesh.characterSize = 10f;
        }
    }
}
