/*
 * Handles purchases that Google Play reports for recovery. Each recovered purchase is wrapped in a
 * PurchaseReport and queued. One drain coroutine processes the queue in order under a loading
 * popup and shows delivered parcels, while the recovery handler waits on each report's verdict
 * before consuming the store purchase.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;
using RalteNex;
using RalteNex.Net;
using RalteNex.GooglePlay.Billing;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public partial class IapManager
	{
		private IEnumerator RestorePurchasesCoroutine()
		{
			// Processes reports one at a time; reports queued while one runs are picked up by the
			// same loop.
			while( _restoredPurchases.Count > 0 ){
				if( !_restoredPurchasesPopup )
					_restoredPurchasesPopup = LoadingPopup.Create( Localization.GetMessage( "IapManager.Recovering" ), 0f, 1f );

				var purchase = _restoredPurchases.Dequeue();
				// The report runs as its own coroutine; this loop only polls IsCompleted.
				_helper.StartCoroutine( purchase.Process() );

				while( !purchase.IsCompleted )
					yield return null;

				if( purchase.Result == IapPurchaseResult.Completed && purchase.ParcelResults != null ){
					foreach( var ppc in purchase.ParcelResults ){
						var display = ppc.Display( ParcelConsumedResultDisplayMode.BackgroundPurchase );
						if( display != null )
							for( var i = display; i.MoveNext(); ) yield return i.Current;
					}
				}
			}

			if( _restoredPurchasesPopup ){
				_restoredPurchasesPopup.Close();
				_restoredPurchasesPopup = null;
			}
			// Clearing the reference lets the next recovered purchase start a fresh drain.
			_restoredPurchasesCoroutine = null;
		}

		private IEnumerator OnGooglePurchaseRecovered( GooglePlayBillingPurchase purchase )
		{
			var data = new List< KeyValuePair< string, string > >();
			data.Add( new KeyValuePair< string, string >( "purchase", purchase.PurchaseData ) );
			data.Add( new KeyValuePair< string, string >( "signature", purchase.PurchaseSignature ) );

			var report = new IapManager.PurchaseReport( null, purchase.ProductId, data );
			// The queue is created before the drain starts, so the drain never sees it null.
			if( _restoredPurchases == null )
				_restoredPurchases = new Queue< IapManager.PurchaseReport >();
			_restoredPurchases.Enqueue( report );
			// Starts a drain only when none is running, so reports are never processed in
			// parallel.
			if( _restoredPurchasesCoroutine == null )
				_helper.StartCoroutine( _restoredPurchasesCoroutine = RestorePurchasesCoroutine() );

			while( report.ShouldConsume == null )
				yield return null;

			// Consumes the store purchase only when the server reply said finished.
			if( report.ShouldConsume != null && report.ShouldConsume.Value ){
				purchase.IsApplied = true;
				purchase.IsConsumed = true;
			}
		}
	}
}
