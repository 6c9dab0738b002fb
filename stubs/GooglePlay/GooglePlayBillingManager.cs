// Google Play billing stand-in: the store answers unpaid. It lists each product asked for (named by its id, with no
// price) and every purchase ends unpaid (as canceled), unless a test has set the purchase itself with SetPurchase.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex.GooglePlay.Billing
{
	public class GooglePlayBillingManager
	{
		const int Unpaid = 1;

		class Runner : MonoBehaviour
		{
		}

		static GooglePlayBillingManager s_current;

		readonly List<GooglePlayBillingPurchase> _purchases = new List<GooglePlayBillingPurchase>();
		Runner _runner;

		public static GooglePlayBillingManager current
		{
			get { return s_current ?? (s_current = new GooglePlayBillingManager()); }
		}

		public event Func<GooglePlayBillingPurchase, IEnumerator> PurchaseCompleted;
		public event Func<GooglePlayBillingPurchase, IEnumerator> PurchaseRecovered;
		public event Func<int, IEnumerator> PurchaseError;

		public bool CanMakePurchases { get { return true; } }

		/// <summary>A test's own purchase: the store completes the next purchase of its product with it.</summary>
		public void SetPurchase(GooglePlayBillingPurchase purchase)
		{
			_purchases.Add(purchase);
		}

		public void Purchase(string productId, string payload)
		{
			var purchase = _purchases.Find(p => p.ProductId == productId && !p.IsApplied);
			if (purchase == null)
				Fire(PurchaseError, Unpaid);
			else
				Fire(PurchaseCompleted, purchase);
		}

		public void RecoverPurchases()
		{
			foreach (var purchase in _purchases.FindAll(p => !p.IsConsumed))
				Fire(PurchaseRecovered, purchase);
		}

		public void RequestProducts(Action<GooglePlayBillingProduct[]> received, string[] ids)
		{
			received(Array.ConvertAll(ids, id => new GooglePlayBillingProduct { Id = id, Title = id, PriceText = "", PriceCurrency = "" }));
		}

		void Fire<T>(Func<T, IEnumerator> handlers, T argument)
		{
			if (handlers == null)
				return;
			if (!_runner)
			{
				var go = new GameObject("GooglePlayBilling");
				UnityEngine.Object.DontDestroyOnLoad(go);
				_runner = go.AddComponent<Runner>();
			}
			foreach (Func<T, IEnumerator> handler in handlers.GetInvocationList())
			{
				var routine = handler(argument);
				if (routine != null)
					_runner.StartCoroutine(routine);
			}
		}
	}
}
