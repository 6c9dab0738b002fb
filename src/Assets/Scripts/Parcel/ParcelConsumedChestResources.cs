/*
 * Runs the same two-step flow as the random chest, but for a resource chest. The chest type
 * supplies its own title, sprite bundle and icon, and the results popup is built with the
 * Resources result type. The message choice by purchase mode is the same as for the other parcel
 * results.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class ParcelConsumedChestResources : ParcelConsumedResult
    {
        public Tables.ChestResourcesType chestType;
        public List<ChestResult> result;

        public override IEnumerator Display( ParcelConsumedResultDisplayMode mode )
        {
            // An empty chest id ends the coroutine before any popup is created.
            if( string.IsNullOrEmpty( chestType.id ) )
                yield break;

            string message = "";
            switch( mode )
            {
                case ParcelConsumedResultDisplayMode.BackgroundPurchase : message = Localization.GetMessage("Parcel.OrderGet2"); break;
                case ParcelConsumedResultDisplayMode.ForegroundPurchase : message = Localization.GetMessage("Parcel.Get"); break;
                default : message = Localization.GetMessage("Parcel.GetGift2"); break;
            }

            message = string.Format( message, chestType.GetTitle() );

            var p = RewardPopup.Create( message, chestType.GetSpriteBundle(), chestType.GetIconSprite() );
            p.OffsetImageToCenter();

            while( p )
                yield return null;

            // Waits here until the result list popup has also been closed.
            var p2 = CommonUI.current.MakeChestResultPopup( result, ChestResultType.Resources );

            while( p2 )
                yield return null;
        }
    }
}
