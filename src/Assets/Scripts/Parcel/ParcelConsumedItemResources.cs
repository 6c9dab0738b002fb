/*
 * Shows a reward popup for a quantity of an item resource. The resource is found by id in the
 * resource table, and the coroutine waits until the popup is gone. The title and icon both come
 * from the table row found by that lookup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class ParcelConsumedItemResources : ParcelConsumedResult
    {
        public string id;
        public int amount;

        public override IEnumerator Display( ParcelConsumedResultDisplayMode mode )
        {
            int index = -1;

            // Both an empty id and an id that FindItemResourceIndex cannot find (a negative index)
            // end the coroutine with no popup. Past this point, index is a valid row.
            if( !string.IsNullOrEmpty( id ) )
            {
                index = Tables.FindItemResourceIndex( id );

                if( index < 0 )
                    yield break;
            }
            else
                yield break;

            string message = "";
            switch( mode )
            {
                case ParcelConsumedResultDisplayMode.BackgroundPurchase : message = Localization.GetMessage("Parcel.OrderGet"); break;
                case ParcelConsumedResultDisplayMode.ForegroundPurchase : message = Localization.GetMessage("Parcel.Get2"); break;
                default : message = Localization.GetMessage("Parcel.GetGift"); break;
            }

            message = string.Format( message, Tables.ItemResources[index].GetTitle(), "x" + amount );
            // Every resource icon is drawn from the single "ItemResources" sprite bundle, while
            // the sprite itself comes from the table row.
            var p = RewardPopup.Create( message, PPSpriteBundle.Load( "ItemResources" ), Tables.ItemResources[index].Icon );
            p.OffsetImageToCenter();

            while( p )
                yield return null;
        }
    }
}
