/*
 * Loads the products a player can buy and their store prices. Process asks the payment server to
 * prepare a showcase for the current session, parses the item list, then requests those store ids
 * from Google Play. IsLoaded turns true only after the store answers, or earlier when a step
 * leaves the list empty. A retain count lets the manager keep a showcase cached while it is in
 * use.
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
		private class Showcase
			: IapShowcase
		{
			/// <summary>
			/// Set from the reply's cache value in seconds; cache 300 expires five minutes after
			/// parsing.
			/// </summary>
			public DateTime ExpiresOn;
			/// <summary>
			/// Changed by Retain and Release; GetShowcase only replaces a loaded cached showcase
			/// while this is zero.
			/// </summary>
			internal int retains;

			public IEnumerator Process()
			{
				// Without a session the showcase is loaded and empty with IsSuccessful left false,
				// so GetShowcase rebuilds it on a later call.
				if( string.IsNullOrEmpty( Remote.current.remoteSessionToken ) ){
					IsLoaded = true;
					Products = new IapShowcaseProduct[0];
					yield break;
				}

				var formData = new List< KeyValuePair< string, string > >();
				formData.Add( new KeyValuePair< string, string >( "session", Remote.current.remoteSessionToken ) );
				var request = new WapSmsKeyRequest( GameConfig.server.paysProject, GameConfig.server.GetPaysServers(),
					GameConfig.server.paysSecret, "prepare", formData );
				for( var i = request; i.MoveNext(); ) yield return i.Current;
				var json = request.Result;

				if( json == null ){
					IsLoaded = true;
					Products = new IapShowcaseProduct[0];
					yield break;
				}

				// ReadJson sets IsLoaded itself on every false return.
				if( !ReadJson( json ) )
					yield break;

				var ids = new string[ Products.Length ];
				for( var i = 0; i < ids.Length; ++i ) ids[i] = Products[i].Product.Id;
				// IsLoaded is set in the product callback, not here.
				GooglePlayBillingManager.current.RequestProducts( GoogleProductsReceived, ids );
			}

			public override IapShowcase Retain()
			{
				++retains;
				return this;
			}

			public override void Release()
			{
				// Releasing more times than retained throws instead of going negative.
				if( retains == 0 )
					throw new InvalidOperationException( "Too many releases" );
				--retains;
			}

			private bool ReadJson( JObject json )
			{
				// A missing error_code counts as 0; any other value gives a failed, empty
				// showcase.
				if( ( json.String( "error_code" ) ?? "0" ) != "0" ){
					IsLoaded = true;
					Products = new IapShowcaseProduct[0];
					IsSuccessful = false;
					return false;
				}


				IsSuccessful = true;
				ExpiresOn = DateTime.UtcNow.AddSeconds( json.Int( "cache" ) );
				IsAllowed = json.Bool( "billing" );
				var itemsCount = json.Int( "items_count" );

				// No items gives a successful but empty showcase, with UserId left unset.
				if( itemsCount <= 0 ){
					IsLoaded = true;
					Products = new IapShowcaseProduct[0];
					return false;
				}

				UserId = json.String( "uid" );

				Products = new IapShowcaseProduct[ itemsCount ];
				for( var i = 0; i < itemsCount; ++i ){
					// Each item_N is pipe-separated into inner id, store id, base value and bonus
					// value; missing or non-numeric values become 0, so a|b|100 yields base 100
					// and bonus 0.
					var itemText = ( json.String( "item_" + i ) ?? string.Empty ).Split( '|' );
					var itemInnerOuterId = itemText.Length > 0 ? itemText[0] : string.Empty;
					var itemStoreId = itemText.Length > 1 ? itemText[1] : string.Empty;
					int itemValueBase;
					int itemValueBonus;
					if( itemText.Length <= 2 || !Int32.TryParse( itemText[2], out itemValueBase ) )
						itemValueBase = 0;
					if( itemText.Length <= 3 || !Int32.TryParse( itemText[3], out itemValueBonus ) )
						itemValueBonus = 0;
					Products[i].Id = itemInnerOuterId;
					Products[i].Product.Id = itemStoreId;
					Products[i].BaseValue = itemValueBase;
					Products[i].BonusValue = itemValueBonus;
				}

				return true;
			}

			private void GoogleProductsReceived( GooglePlayBillingProduct[] googleProducts )
			{
				// Each store product marks the first local product with the same store id as
				// available and copies its title and prices; unmatched local products stay
				// unmarked, and a null array still completes loading.
				var products = Products;
				if( googleProducts != null ){
					for( var iGoogle = 0; iGoogle < googleProducts.Length; ++iGoogle )
						for( var iLocal = 0; iLocal < products.Length; ++iLocal )
							if( products[iLocal].Product.Id == googleProducts[iGoogle].Id ){
								products[iLocal].IsAvailable = true;
								products[iLocal].Product.Title = googleProducts[iGoogle].Title;
								products[iLocal].Product.PriceText = googleProducts[iGoogle].PriceText;
								products[iLocal].Product.PriceValue = googleProducts[iGoogle].PriceValue;
								products[iLocal].Product.PriceCurrency = googleProducts[iGoogle].PriceCurrency;
								break;
							}
				}
				IsLoaded = true;
			}
		}
	}
}
