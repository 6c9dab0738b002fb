/*
 * Singleton entry point for buying: it hands out a cached product showcase, starts purchases and
 * tracks them until complete, and once activated subscribes to Google Play purchase recovery.
 * Purchases, showcase loading and restores run as coroutines on the helper behaviour.
 */
using System;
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
		: GlobalSingleton2< IapManager, IapManager.Behaviour >
	{
		public bool CanMakePayments { get { return GooglePlayBillingManager.current.CanMakePurchases; } }
		/// <summary>
		/// Seconds a purchase report waits for parcel delivery.
		/// </summary>
		private const float WaitForParcel = 11f;

		private Showcase _showcaseCache;
		private string _showcaseCacheSession;
		/// <summary>
		/// Purchases in progress; CheckForPurchases removes each once complete.
		/// </summary>
		private List< PurchaseFull > _purchasingProducts = new List< PurchaseFull >();

		private Queue< PurchaseReport > _restoredPurchases;
		private LoadingPopup _restoredPurchasesPopup;
		private IEnumerator _restoredPurchasesCoroutine;
		private bool _activated;

		/// <summary>
		/// Builds a new showcase when none exists, when the session token changed, or when the
		/// loaded one is unretained and either failed or expired; a loading or retained showcase is
		/// reused.
		/// </summary>
		public IapShowcase GetShowcase()
		{
			if( _showcaseCache == null ||
					_showcaseCacheSession != Remote.current.remoteSessionToken ||
					( _showcaseCache.IsLoaded && _showcaseCache.retains == 0 && ( !_showcaseCache.IsSuccessful || DateTime.UtcNow >= _showcaseCache.ExpiresOn ) ) )
			{
				_showcaseCacheSession = Remote.current.remoteSessionToken;
				_showcaseCache = new Showcase();
				_helper.StartCoroutine( _showcaseCache.Process() );
			}

			return _showcaseCache;
		}

		/// <summary>
		/// Returns at once and callers poll the returned purchase; it is listed before its
		/// coroutines start.
		/// </summary>
		public IapPurchase Purchase( IapShowcase showcase, string productId, int offerId )
		{
			var purchasing = new PurchaseFull( showcase, productId, offerId );
			_purchasingProducts.Add( purchasing );
			var checking = CheckForPurchases( purchasing );
			_helper.StartCoroutine( checking );
			_helper.StartCoroutine( purchasing.Process() );
			return purchasing;
		}

		private IEnumerator CheckForPurchases( PurchaseFull purchase )
		{
			while( !purchase.IsCompleted )
				yield return null;
			_purchasingProducts.Remove( purchase );
		}

		public void RestorePurchases()
		{
			GooglePlayBillingManager.current.RecoverPurchases();
		}

		public void Activate()
		{
			// Guards against a second subscription, which would queue each recovered purchase
			// twice.
			if( !_activated ){
				_activated = true;
				GooglePlayBillingManager.current.PurchaseRecovered += OnGooglePurchaseRecovered;
				RestorePurchases();
			}
		}

		protected override void DoAwake()
		{
		}

		protected override Behaviour AddHelper( GameObject obj )
		{
			return obj.AddComponent< IapManagerBehaviour >();
		}

		private void FillPurchaseLog( object purchase, JObject log )
		{
			// The cast throws InvalidCastException for any other object type.
			GooglePlayBillingPurchase gplay = (GooglePlayBillingPurchase)purchase;
			log["type"] = "gplay";
			log["token"] = gplay.PurchaseToken;
		}
	}
}
