/*
 * Shows a reward popup for a received spell, with its title and amount, and waits until the popup
 * is gone. It uses the same two-argument messages as items.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class ParcelConsumedSpell : ParcelConsumedResult
    {
        public Spell spell;
        public int amount;

        public override IEnumerator Display( ParcelConsumedResultDisplayMode mode )
        {
            // A missing spell ends the coroutine silently.
            if( !spell )
                yield break;

            string message = "";
            switch( mode )
            {
                case ParcelConsumedResultDisplayMode.BackgroundPurchase : message = Localization.GetMessage("Parcel.OrderGet"); break;
                case ParcelConsumedResultDisplayMode.ForegroundPurchase : message = Localization.GetMessage("Parcel.Get2"); break;
                default : message = Localization.GetMessage("Parcel.GetGift"); break;
            }

            // The title is read straight from the spell. With an amount of 2 the line reads "x2".
            message = string.Format( message, spell.title, "x" + amount );
            var pop = RewardPopup.Create( message, spell.iconSpriteBundle, spell.iconSprite );
            pop.OffsetImageToCenter();

            while( pop )
                yield return null;
        }
    }
}
