/*
 * Announces a received blessing in a popup as a coroutine that finishes only once the popup is
 * gone. The number of days is formatted with a declined day word. The outer message depends on how
 * the parcel arrived: background purchase, foreground purchase, or any other mode, which uses the
 * gift text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class ParcelConsumedBlessing : ParcelConsumedResult
    {
        public string itemId;
        public int amount;

        public override IEnumerator Display( ParcelConsumedResultDisplayMode mode )
        {
            // An empty id, or one not listed in Parcel.BlessingTypes, ends the coroutine without
            // showing anything.
            if( string.IsNullOrEmpty( itemId ) || System.Array.IndexOf( Parcel.BlessingTypes, itemId ) < 0 )
                yield break;

            var bl = string.Format( Localization.GetMessage("Parcel.BlessingFor"), amount, PPText.Decline( amount, Localization.GetMessage("Common.Day"), Localization.GetMessage("Common.DayGenitive"), Localization.GetMessage("Common.DayPlural") ) );
            string message = "";
            switch( mode )
            {
                case ParcelConsumedResultDisplayMode.BackgroundPurchase : message = Localization.GetMessage("Parcel.OrderGet2"); break;
                case ParcelConsumedResultDisplayMode.ForegroundPurchase : message = Localization.GetMessage("Parcel.Get"); break;
                default : message = Localization.GetMessage("Parcel.GetGift2"); break;
            }

            message = string.Format( message, bl );

            var p = AlertPopup.Create( message );

            // Yields one frame at a time while the popup reference still tests true, so the caller
            // resumes only after it is gone.
            while( p )
                yield return null;
        }
    }
}
