/*
 * Shows a reward popup for a received item, with its title and amount, and ends once the popup is
 * gone. These item message texts take two format arguments: the title and an amount prefixed with
 * "x".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class ParcelConsumedItem : ParcelConsumedResult
    {
        public Item item;
        public int amount;

        public override IEnumerator Display( ParcelConsumedResultDisplayMode mode )
        {
            // A missing item ends the coroutine silently.
            if( !item )
                yield break;

            string message = "";
            switch( mode )
            {
                case ParcelConsumedResultDisplayMode.BackgroundPurchase : message = Localization.GetMessage("Parcel.OrderGet"); break;
                case ParcelConsumedResultDisplayMode.ForegroundPurchase : message = Localization.GetMessage("Parcel.Get2"); break;
                default : message = Localization.GetMessage("Parcel.GetGift"); break;
            }

            // With an amount of 3, the second argument reads "x3".
            message = string.Format( message, item.GetTitle( null, -1 ), "x" + amount );

            var p = RewardPopup.Create( message, item.iconBundle, item.GetIconSprite( null, -1 ) );

            p.OffsetImageToCenter();

            while( p )
                yield return null;
        }
    }
}
