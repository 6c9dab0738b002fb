/*
 * Announces a random chest from a parcel in two steps. A reward popup shows the chest's title and
 * icon, and once that is dismissed a second popup lists the chest's results. Both popups are
 * awaited frame by frame, so the coroutine ends only after both are gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class ParcelConsumedChestRandom : ParcelConsumedResult
    {
        public KeyValuePair<string, int> chestType;
        public List<ChestResult> result;

        public override IEnumerator Display( ParcelConsumedResultDisplayMode mode )
        {
            // A chest type with an empty key means there is nothing to show, and neither popup
            // opens.
            if( string.IsNullOrEmpty( chestType.Key ) )
                yield break;

            string message = "";
            switch( mode )
            {
                case ParcelConsumedResultDisplayMode.BackgroundPurchase : message = Localization.GetMessage("Parcel.OrderGet2"); break;
                case ParcelConsumedResultDisplayMode.ForegroundPurchase : message = Localization.GetMessage("Parcel.Get"); break;
                default : message = Localization.GetMessage("Parcel.GetGift2"); break;
            }

            message = string.Format( message, ChestRandom.GetTitle( chestType ) );

            var p = RewardPopup.Create( message, ChestRandom.GetSpriteBundle(), ChestRandom.GetIconSprite( chestType.Key ) );
            p.OffsetImageToCenter();

            while( p )
                yield return null;

            // Opened only after the first popup has gone, so the two never overlap on screen.
            var p2 = CommonUI.current.MakeChestResultPopup( result, ChestResultType.Random );

            while( p2 )
                yield return null;
        }
    }
}
