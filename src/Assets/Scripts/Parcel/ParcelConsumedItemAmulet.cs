/*
 * Shows a reward popup for a received amulet at a given level, with its title and amount. The
 * coroutine waits until the popup is gone. It uses the same two-argument item messages as plain
 * items.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class ParcelConsumedItemAmulet : ParcelConsumedResult
    {
        public ItemAmulet amulet;
        public int level;
        public int amount;

        public override IEnumerator Display( ParcelConsumedResultDisplayMode mode )
        {
            // A missing amulet ends the coroutine without a popup.
            if( !amulet )
                yield break;

            string message = "";
            switch( mode )
            {
                case ParcelConsumedResultDisplayMode.BackgroundPurchase : message = Localization.GetMessage("Parcel.OrderGet"); break;
                case ParcelConsumedResultDisplayMode.ForegroundPurchase : message = Localization.GetMessage("Parcel.Get2"); break;
                default : message = Localization.GetMessage("Parcel.GetGift"); break;
            }

            // The level is passed to both the title and the icon lookups, so the text and the
            // picture match the same amulet level.
            message = string.Format( message, amulet.GetTitle( null, level ), "x" + amount );

            var pop = RewardPopup.Create( message, amulet.iconBundle, amulet.GetIconSprite( null, level ) );
            pop.OffsetImageToCenter();

            while( pop )
                yield return null;
        }
    }
}
