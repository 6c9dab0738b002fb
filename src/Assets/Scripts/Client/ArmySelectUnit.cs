/*
 * One squad slot of the army screen. Set fills it from a creature, or shows it empty for null, and
 * resets the count. The popup fills in the count afterwards. A tap passes the slot to the selected
 * callback.
 */
using System;
using UnityEngine;

namespace BravelandOnline
{
    // A squad slot: the creature's portrait, stars and count; a tap on it reports it as selected.
    public class ArmySelectUnit : MonoBehaviour
    {
        public PPOpacityController opacityController;
        public PPButtonBase button;
        public PPSprite portraitSprite;
        public PPSprite starSprite;
        public PPTextMesh starLabel;
        public PPTextMesh countLabel;
        public PPSprite shadeSprite;

        public Action<ArmySelectUnit> selected;

        public CreatureMetadata creature { get; private set; }
        /// <summary>
        /// Set resets it to 0, and the popup writes the amount back for occupied slots.
        /// </summary>
        public int count { get; set; }

        public void Set(CreatureMetadata creature)
        {
            this.creature = creature;
            count = 0;
            countLabel.text = string.Empty;
            // An empty slot shows only the shade. A filled slot hides the shade and shows the
            // portrait and stars.
            shadeSprite.opacity = creature ? 0f : 1f;
            portraitSprite.opacity = creature ? 1f : 0f;
            starSprite.opacity = creature ? 1f : 0f;
            starLabel.text = string.Empty;
            if (creature)
            {
                portraitSprite.ChangeBundle(creature.iconSpriteBundle);
                portraitSprite.Play(creature.iconSprite);
                // The frame name is the star sprite's start sprite, an underscore and the level.
                // For level 3 it ends in "_3".
                starSprite.Play(starSprite.startSprite + "_" + creature.level);
            }
            // The handler is assigned again on every Set, so a tap on an empty slot still calls
            // selected.
            button.Tap = OnTap;
        }

        void OnTap(PPButtonBase b)
        {
            if (selected != null)
                selected(this);
        }
    }
}
