/*
 * Builds a diamond shop from the IAP showcase and allows one purchase at a time. OnConfigure
 * starts a coroutine that checks payments, waits for the showcase, selects up to rows*columns
 * available products whose id starts with "diamonds", lays them out in two rows and fades them in
 * over the waiting sprite. A slot tap calls OnBuyTap, which starts a purchase plus a coroutine
 * that drives a loading popup and plays back parcel results. _showcase keeps a retained showcase
 * for purchases until Destroy releases it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;
using LitJson;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class DiamondShopPopup : Popup
	{
		public PPButtonBase closeButton;

		public DiamondShopSlot slotPrototype;

		public Transform slots;

		public PPSprite waiting;
		
		public float slotSpacingX = 100;
		
		public float slotSpacingY = 100;
		
		public int columns = 4;
		
		public int rows = 4;

		/// <summary>
		/// Shows an alert when payments are unavailable. Otherwise it shows a prompt whose Yes
		/// answer opens the diamond shop.
		/// </summary>
		public static void ShowNotEnough()
		{
			if (!IapManager.current.CanMakePayments)
			{
				AlertPopup.Create(Localization.GetMessage("DiamondShopPopup.NotEnoughDiamonds"));
			}
			else
			{
				PromptPopup.Create(Localization.GetMessage("DiamondShopPopup.NotEnoughDiamonds2")).onResult = (PromptPopup p) =>
				{
					if (p.result == PromptPopupResult.Yes)
						SpawnDiamondShop();
				};
			}
		}
		
		public static DiamondShopPopup SpawnDiamondShop() 
		{
			return (DiamondShopPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/DiamondShopPopup"));
		}
		
		protected override void OnConfigure()
		{
			base.OnConfigure();
			StartCoroutine(ConfigureCoroutine());
			closeButton.Tap = CloseHandler;
		}

		/// <summary>
		/// Releasing and then nulling _showcase means a repeated Destroy call will not release it
		/// twice.
		/// </summary>
		protected override void Destroy()
		{
			if (_showcase != null)
			{
				_showcase.Release();
				_showcase = null;
			}
			base.Destroy();
		}

		private IEnumerator ConfigureCoroutine()
		{
			IapManager iap = IapManager.current;
			if (!iap.CanMakePayments)
			{
				AlertPopup.Create(Localization.GetMessage("DiamondShopPopup.PurchaseDisabled"));
				Close();
				yield break;
			}
			// The showcase is retained twice. The local reference is released on each exit path of
			// this coroutine, and the one kept in _showcase serves purchases until Destroy.
			IapShowcase showcase = iap.GetShowcase().Retain();
			_showcase = showcase.Retain();
			while (!showcase.IsLoaded)
			{
				yield return null;
			}
			if (!showcase.IsSuccessful || !showcase.IsAllowed)
			{
				showcase.Release();

				AlertPopup.Create(Localization.GetMessage("DiamondShopPopup.PurchaseDisabled2"));
				Close();
				yield break;
			}
			List<int> indexes = new List<int>();
			IapShowcaseProduct[] products = _showcase.Products;
			int count = 0;
			if (products != null)
			{
				// The loop stops once rows*columns products are chosen. indexes maps slot order to
				// positions in products, skipping unavailable and non-diamond entries.
				for (int i = 0; i < products.Length && count < rows * columns; ++i)
				{
					if (!products[i].IsAvailable)
						continue;
					if (!products[i].Id.StartsWith("diamonds"))
						continue;
					count++;
					indexes.Add(i);
				}
			}
			if (count == 0)
			{
				showcase.Release();
				AlertPopup.Create(Localization.GetMessage("DiamondShopPopup.PurchaseDisabled2"));
				Close();
				yield break;
			}
			var opacity = slots.GetComponent<PPOpacityController>();
			Vector3 pos = Vector3.zero;
			pos.z = -1;

			// With columns 4, count 6 and spacing 100, the top row gets 4 slots at x -150, -50,
			// 50, 150 and the bottom row gets 2 at y -100, x -50, 50. rows only caps the count;
			// every slot after the first row goes into the second row.
			int countUp = Mathf.Min(columns, count), countDown = count - countUp;
			pos.x = -0.5f * slotSpacingX * (countUp - 1);
			int number = 0;
			for (int i = 0; i < countUp; ++i)
			{
				DiamondShopSlot slotObj = Instantiate(slotPrototype);
				Utilities.AttachTo(slotObj.transform, slots, pos);
				slotObj.opacityController.opacityController = opacity;
				// number gives each slot a running index that DiamondShopSlot uses to pick its
				// sprite and offset.
				slotObj.Configure(ref products[indexes[i]], OnBuyTap, number++);
				pos.x += slotSpacingX;
			}

			pos.x = -0.5f * slotSpacingX * (countDown - 1);
			pos.y = -slotSpacingY;
			for (int i = countUp; i < count; ++i)
			{
				DiamondShopSlot slotObj = Instantiate(slotPrototype);
				Utilities.AttachTo(slotObj.transform, slots, pos);
				slotObj.opacityController.opacityController = opacity;
				slotObj.Configure(ref products[indexes[i]], OnBuyTap, number++);
				pos.x += slotSpacingX;
			}
			// The fade starts only after the texture manager has finished loading.
			yield return null;

			while (GlobalSingleton<PPTextureManager>.current.isLoading)
				yield return null;

			/* show */
			float time = 0;
			// Over 0.5 s the slots fade from 0 to 1 while the waiting sprite does the reverse, so
			// at 0.25 s both are at 0.5. Opacity is then forced to 1 because the last frame may
			// stop short of 1.
			while (time < 0.5f)
			{
				opacity.opacity = time / 0.5f;
				waiting.opacity = 1 - opacity.opacity;
				yield return null;
				time += Time.deltaTime;
			}
			
			opacity.opacity = 1;
			Destroy(waiting.gameObject);

			showcase.Release();
		}
		
		/// <summary>
		/// Empty ids from unconfigured slots are ignored. A tap while a purchase is pending only
		/// shows an alert.
		/// </summary>
		private void OnBuyTap(string id)
		{
			if (string.IsNullOrEmpty(id))
				return ;
			
			if (_pendingPurchase != null)
			{
				AlertPopup.Create(Localization.GetMessage("DiamondShopPopup.WaitUntilPurchase"));
				return;
			}
			_pendingPurchase = IapManager.current.Purchase(_showcase, id, 0);
			StartCoroutine(WaitForPurchaseCoroutine());
		}
		
		/// <summary>
		/// Waits until the purchase completes or reaches Authorizing, switches the loading message
		/// for authorization, then waits for completion. Both Waiting and Completed results set
		/// offerRegistration for passive registrations. Completed results also display each parcel
		/// result in turn.
		/// </summary>
		private IEnumerator WaitForPurchaseCoroutine()
		{
			if (!_loading)
				_loading = LoadingPopup.Create(Localization.GetMessage("DiamondShopPopup.MakePurchase"));
			while (!_pendingPurchase.IsCompleted && _pendingPurchase.Phase != IapPurchasePhase.Authorizing)
				yield return null;
			if (_pendingPurchase.Phase == IapPurchasePhase.Authorizing) 
			{
				if (!_loading)
					_loading = LoadingPopup.Create(Localization.GetMessage("DiamondShopPopup.AuthorisePurchase"));
				else
					_loading.message = Localization.GetMessage("DiamondShopPopup.AuthorisePurchase");
			}
			while (!_pendingPurchase.IsCompleted)
				yield return null;
			// If the loading popup no longer exists, result handling is skipped, although the
			// pending purchase is still cleared.
			if (_loading)
			{
				_pendingPurchase.ConfigureLoadingPopup(_loading);
				switch (_pendingPurchase.Result)
				{
				case IapPurchaseResult.Waiting:
					if (Player.current.cache.registerType == RegisterType.Passive)
						Player.current.variables["offerRegistration"] = true;
					break;
				case IapPurchaseResult.Completed:
					List<ParcelConsumedResult> results = _pendingPurchase.ParcelResults;
					if (results != null)
					{
						for (int i = 0; i < results.Count; ++i)
						{
							IEnumerator e = results[i].Display(ParcelConsumedResultDisplayMode.ForegroundPurchase);
							if (e != null)
							{
								// The nested enumerator is stepped by hand and its yields are
								// forwarded, so each result display finishes before the next one
								// starts.
								while (e.MoveNext())
								{
									yield return e.Current;
								}
							}
						}
					}
					if (Player.current.cache.registerType == RegisterType.Passive)
						Player.current.variables["offerRegistration"] = true;
					break;
				}
			}
			// Clearing this lets OnBuyTap accept the next purchase.
			_pendingPurchase = null;
			yield break;
		}
		
		private IapShowcase _showcase;

		private IapPurchase _pendingPurchase;
		
		private LoadingPopup _loading;
	}
}
