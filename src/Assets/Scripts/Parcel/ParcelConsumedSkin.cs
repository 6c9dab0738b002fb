/*
 * Announces a received skin with a popup that previews the skin's battle idle animation, and waits
 * until that popup is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class ParcelConsumedSkin : ParcelConsumedResult
    {
        public SkinMetadata skin;


        public override IEnumerator Display( ParcelConsumedResultDisplayMode mode )
        {
            // A missing skin ends the coroutine without a popup.
            if( !skin )
                yield break;

            string message = "";
            switch( mode )
            {
                case ParcelConsumedResultDisplayMode.BackgroundPurchase : message = Localization.GetMessage("Parcel.OrderGet2"); break;
                case ParcelConsumedResultDisplayMode.ForegroundPurchase : message = Localization.GetMessage("Parcel.Get"); break;
                default : message = Localization.GetMessage("Parcel.GetGift2"); break;
            }

            // The skin's own name is not shown; a generic skin label fills the message's only
            // placeholder.
            message = string.Format( message, Localization.GetMessage("Parcel.Skin") );

            // The preview is found by the skin's class name under the "battle" key.
            var p = RewardPopup.Create( message, Skin.Find( "battle", skin.className ).idleAnimation );

            while( p )
                yield return null;
        }
    }
}
