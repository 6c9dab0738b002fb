/*
 * Runs one Google Play purchase as a coroutine, from the store purchase through server
 * confirmation. When an offer id is given, Process first arms the offer on the remote server. It
 * then builds a payload, subscribes both billing events and starts the store purchase. The
 * completion handler creates a PurchaseReport, which Process then drives to finish server
 * verification, while the error handler records a failed result. Until a report exists the
 * purchase answers from its own fields, and afterwards every status property reads through to the
 * report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using RalteNex.GooglePlay.Billing;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public partial class IapManager
	{
		private class PurchaseFull
			: IapPurchase
		{
			/// <summary>
			/// Billing error code treated as a user cancel; any other code is a plain error.
			/// </summary>
			private const int UserCanceledCode = 1;

			private bool isCompleted;
			private int problemCode;
			private IapPurchasePhase phase;
			private IapPurchaseResult result;
			private PurchaseReport report;

			private int offerId;
			private IapShowcase showcase;
			public string productId { get; internal set; }
			/// <summary>
			/// Set only by the error handler on a user cancel; Process then calls ArmOffer a second
			/// time, with true, for an armed offer.
			/// </summary>
			private bool disarm;

			public PurchaseFull( IapShowcase showcase, string productId, int offerId )
			{
				this.showcase = showcase;
				this.productId = productId;
				this.offerId = offerId;
			}

			/// <summary>
			/// While report is null the local fields hold the state; once the completion handler
			/// assigns report, these properties delegate to it.
			/// </summary>
			public override bool IsCompleted { get { return report == null ? isCompleted : report.IsCompleted; } }
			/// <summary>
			/// Precedence: Finished once completed, then the report's phase, else the locally
			/// tracked phase.
			/// </summary>
			public override IapPurchasePhase Phase { get { return IsCompleted ? IapPurchasePhase.Finished : report != null ? report.Phase : phase; } }
			public override int ProblemCode { get { return report == null ? problemCode : report.ProblemCode; } }
			public override IapPurchaseResult Result { get { return report == null ? result : report.Result; } }
			public override List< ParcelConsumedResult > ParcelResults { get { return report != null ? report.ParcelResults : null; } }

			public IEnumerator Process()
			{
				// The same random value goes with the arming call and, on cancel, with the second
				// ArmOffer call.
				var offerRand = 0;
				if( offerId != 0 ){
					offerRand = UnityEngine.Random.Range( 0, Int32.MaxValue );
					phase = IapPurchasePhase.ArmingOffer;
					using( var r = Remote.current.ArmOffer( offerId, false, offerRand ) ){
						while( r.status == RemoteRequestStatus.Working )
							yield return null;

						// A failed request or a reply without success=true ends the purchase as
						// OfferError before the store is contacted; the codes already_accepted and
						// not_available refine the problem code, and anything else stays
						// ProblemOfferUnknown.
						if( r.status != RemoteRequestStatus.Success || !r.result.Bool( "success" ) ){
							result = IapPurchaseResult.OfferError;
							problemCode = IapPurchase.ProblemOfferUnknown;
							if( r.status == RemoteRequestStatus.Error ){
								if( r.error.code == "already_accepted" )
									problemCode = IapPurchase.ProblemOfferAlreadyAccepted;
								else if( r.error.code == "not_available" )
									problemCode = IapPurchase.ProblemOfferNotAvailable;
							}
							isCompleted = true;
							yield break;
						}
					}
				}

				phase = IapPurchasePhase.Purchasing;

				/*  Формат payload для Google:
					- UserId - uid гравця;
					- trackingChannel - кампанія;
					- trackingExtra - назва реклами;
					- trackingSource - звідки прийшов гравець;
					- trackingFriend - ідентифікатор соцмережи користувача, що запросив;
					- Id акційної пропозиції */
				var csh = Player.current.cache;
				// Fields are joined with ## and blanks become -; for user id u1, no tracking data
				// and offer 12 this gives u1##-##-##-##-##12. A negative offer id is armed above
				// (it is non-zero) but written as -.
				var payload = String.Join( "##", new String[]{
					showcase.UserId.IfWhiteSpace( "-" ),
					( (string)csh.trackingChannel ).IfWhiteSpace( "-" ),
					( (string)csh.trackingExtra ).IfWhiteSpace( "-" ),
					( (string)csh.trackingSource ).IfWhiteSpace( "-" ),
					( (string)csh.trackingFriend ).IfWhiteSpace( "-" ),
					offerId > 0 ? offerId.ToString() : "-" } );

				// Both handlers are subscribed before Purchase is called, so a result raised
				// during the call still reaches them.
				GooglePlayBillingManager.current.PurchaseCompleted += OnGooglePurchaseCompleted;
				GooglePlayBillingManager.current.PurchaseError += OnGooglePurchaseError;
				GooglePlayBillingManager.current.Purchase( productId, payload );					

				// Waits until the completion handler assigns report or the error handler moves
				// result off Unknown.
				while( report == null && result == IapPurchaseResult.Unknown )
					yield return null;

				// Runs only for an armed offer that ended without a report after a user cancel.
				if( offerId != 0 && report == null && disarm ){
					using( var r = Remote.current.ArmOffer( offerId, true, offerRand ) ){
						while( r.status == RemoteRequestStatus.Working )
							yield return null;
					}
				}
				
				// No report means the error handler ended the purchase, and result already holds
				// UserCanceled or Error.
				if( report == null ){
					isCompleted = true;
					yield break;
				}
				
				// Drives the report's Process inline, passing its yields through, so this purchase
				// completes when the report does.
				for( var i = report.Process(); i.MoveNext(); ) yield return i.Current;
			}

			private IEnumerator OnGooglePurchaseCompleted( GooglePlayBillingPurchase purchase )
			{
				// Completions for other products are ignored and leave both handlers subscribed.
				if( purchase.ProductId != productId )
					yield break;

				GooglePlayBillingManager.current.PurchaseCompleted -= OnGooglePurchaseCompleted;
				GooglePlayBillingManager.current.PurchaseError -= OnGooglePurchaseError;

				var data = new List< KeyValuePair< string, string > >();
				data.Add( new KeyValuePair< string, string >( "purchase", purchase.PurchaseData ) );
				data.Add( new KeyValuePair< string, string >( "signature", purchase.PurchaseSignature ) );

				// Assigning this.report releases the wait in Process, which then runs this
				// report's Process; the report gets no showcase, so it fetches the current one
				// itself.
				var _report = this.report = new PurchaseReport( null, purchase.ProductId, data );
				// ShouldConsume is set by the report's Process once the server answers or
				// verification fails.
				while( _report.ShouldConsume == null )
					yield return null;

				// Only a server reply with finished=true marks the store purchase applied and
				// consumed; false leaves both flags untouched.
				if( _report.ShouldConsume != null && _report.ShouldConsume.Value ){
					purchase.IsApplied = true;
					purchase.IsConsumed = true;
				}
			}

			/// <summary>
			/// With no yield statement the body runs in full when called, and null is returned in
			/// place of an enumerator.
			/// </summary>
			private IEnumerator OnGooglePurchaseError( int errorCode )
			{
				GooglePlayBillingManager.current.PurchaseCompleted -= OnGooglePurchaseCompleted;
				GooglePlayBillingManager.current.PurchaseError -= OnGooglePurchaseError;

				// Code 1 gives UserCanceled and sets disarm; any other code, such as 7, gives
				// Error and, for a loaded player with content, logs purchase.error with the code
				// and saves.
				result = errorCode == UserCanceledCode ? IapPurchaseResult.UserCanceled : IapPurchaseResult.Error;
				if( errorCode == UserCanceledCode )
					disarm = true;
				else if( Player.current.isLoaded && Player.current.hasContent )
				{
					var log = new JObject( 2 );
					log.Add( "source", (JValue)"google" );
					log.Add( "errorCode", (JValue)errorCode );
					Player.current.LogAction( "purchase.error", log );
					Player.current.Save( false );
				}
				return null;
			}
		}
	}
}
