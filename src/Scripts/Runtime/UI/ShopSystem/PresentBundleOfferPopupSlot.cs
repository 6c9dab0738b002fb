/*
 * Slot variant for the present bundle popup that shows a creature icon and a count label and
 * ignores descriptions.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class PresentBundleOfferPopupSlot : BundleOfferPopupSlotBase
    {
        public PPTextMesh countLabel;

        public PPButtonBase buyButton;

        public override void SetCreature (CreatureMetadata creature)
		{
			image.ChangeBundle (creature.iconSpriteBundle, creature.iconSprite);
		}

		public override void SetAmount (string value, Color? color = null)
		{
			// A null value shows an empty label, the color changes only when one is given, and the
			// label is always made fully opaque.
			countLabel.text = (value ?? string.Empty);
			if (color.HasValue) {
				countLabel.color = color.Value;
			}
			countLabel.opacityController.opacity = 1f;
		}

        public override void SetDescription(string value, Color? color = default(Color?), int hack = 0)
        {
		}
	}
}
