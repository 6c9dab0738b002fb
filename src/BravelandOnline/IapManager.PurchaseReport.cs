/*
 * Verifies a store purchase with the payment server and waits for its goods to arrive. Process
 * waits for a loaded showcase and posts uid, product and the caller's extra pairs as a purchase
 * request. It records the order id, problem code and finished flag, then polls the player's parcel
 * scan for that order for a bounded time. ShouldConsume is published as soon as the server answers
 * or the attempt fails, so callers can decide on consuming the store purchase before delivery is
 * settled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using RalteNex.GooglePlay.Billing;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
	public partial class IapManager
	{
		private class PurchaseReport
			: IapPurchase
		{
			public string OrderId { get; private set; }
			/// <summary>
			/// Null until Process reaches a verdict; both purchase handlers wait on it, and every
			/// failure before a server reply sets it false.
			/// </summary>
			public bool? ShouldConsume { get; private set; }

			private bool isCompleted;
			private int problemCode;
			private IapPurchaseResult result;

			private IapShowcase showcase;
			private string productId;
			private List< KeyValuePair< string, string > > extraData;
			private List< ParcelConsumedResult > parcelResults;

			public PurchaseReport( IapShowcase showcase, string productId, List< KeyValuePair< string, string > > extraData )
			{
				this.productId = productId;
				this.extraData = extraData;
				this.showcase = showcase;
			}

			public override bool IsCompleted { get { return isCompleted; } }
			/// <summary>
			/// Reports Authorizing for the whole run until completion.
			/// </summary>
			public override IapPurchasePhase Phase { get { return IsCompleted ? IapPurchasePhase.Finished : IapPurchasePhase.Authorizing; } }
			public override int ProblemCode { get { return problemCode; } }
			public override IapPurchaseResult Result { get { return result; } }
			public override List< ParcelConsumedResult > ParcelResults { get { return parcelResults; } }

			public IEnumerator Process()
			{
				// A null showcase, as both purchase handlers pass, is replaced by the manager's
				// shared cached one.
				if( showcase == null ){
					showcase = IapManager.current.GetShowcase();
				}
				while( !showcase.IsLoaded )
					yield return null;

				// A failed showcase ends with Error and ShouldConsume false, leaving the store
				// purchase unconsumed.
				if( !showcase.IsSuccessful )
				{
					ShouldConsume = false;
					result = IapPurchaseResult.Error;
					isCompleted = true;
					yield break;
				}

				var data = new List< KeyValuePair< string, string > >();
				data.Add( new KeyValuePair< string, string >( "uid", showcase.UserId ?? string.Empty ) );
				data.Add( new KeyValuePair< string, string >( "product", productId ) );
				// Extra pairs follow uid and product; the handlers pass the purchase data and
				// signature here.
				if( extraData != null )
					data.AddRange( extraData );

				var request = new WapSmsKeyRequest( GameConfig.server.paysProject, GameConfig.server.GetPaysServers(),
					GameConfig.server.paysSecret, "purchase", data );
				for( var i = request; i.MoveNext(); ) yield return i.Current;
				var json = request.Result;

				if( json == null )
				{
					OrderId = null;
					ShouldConsume = false;
					result = IapPurchaseResult.Error;
					isCompleted = true;
					yield break;
				}

				var success = json.Bool( "success" );
				var finished = json.Bool( "finished" );
				OrderId = json.String( "order_id" );
				problemCode = json.Int( "problem" );
				// ShouldConsume follows the finished flag even when success is false.
				ShouldConsume = finished;

				if( !success )
				{
					result = IapPurchaseResult.Error;
					isCompleted = true;
					yield break;
				}

				// With no parcel checker for the order, the report ends as Waiting without
				// polling.
				var checker = Player.current.ScanParcels( OrderId );
				if( checker == null ){
					result = IapPurchaseResult.Waiting;
					isCompleted = true;
					yield break;
				}

				// Waits at most WaitForParcel seconds (11) while the order is Pending or Consumed,
				// counting down by frame time; at 60 frames per second that is about 660 frames.
				var time = IapManager.WaitForParcel;
				while( time > 0f && ( checker.status == ParcelOrderStatus.Pending || checker.status == ParcelOrderStatus.Consumed ) )
				{
					yield return null;
					time -= Time.deltaTime;
				}

				// Logs the purchase for the first showcase product whose store id matches; with no
				// match nothing is logged.
				for( var i = 0; i < showcase.Products.Length; ++i ){
					if( showcase.Products[i].Product.Id == productId ){
						PlatformExtrasManager.current.LogPurchase( showcase.Products[i].BaseValue.ToString(), "product",
							showcase.Products[i].Product.Id, OrderId,
							showcase.Products[i].Product.PriceValue, showcase.Products[i].Product.PriceCurrency );
						break;
					}
				}

				// Still Pending after the wait gives Waiting; any other status, including Consumed
				// when the timer ran out, gives Completed with the checker's results.
				if( checker.status == ParcelOrderStatus.Pending ){
					result = IapPurchaseResult.Waiting;
				}
				else{
					result = IapPurchaseResult.Completed;
					parcelResults = checker.results;
				}
				checker.Release();
				isCompleted = true;
			}
		}
	}
}
