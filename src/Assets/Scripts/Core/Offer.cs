/*
 * Abstract base for offers. Construct sets the id, type, priority, parent and product. ReadRequest
 * reads server data and ReadJson reads a save, and subclasses extend both by calling the base
 * first and returning false on bad data. WriteJson stores the state back, Present records the show
 * time and OnBuy counts purchases and saves the player. Reset raises the static onResetOffers
 * event for any subscribers.
 */
using UnityEngine;
using System;
using LitJson;

namespace BravelandOnline.Core
{
	public abstract class Offer
	{
		public int id { get; private set; }
		public string typeId { get; private set; }
		public int priority { get; private set; }
		public bool isVisible { get; private set; }

		public string product { get; protected set; }
		public int parentId { get; private set; }
		public int amountBuy { get; set; }
		public virtual double? secondsLeft => null;
		public OfferShowMode showMode { get; private set; }
		public DateTime lastShowTimeUtc { get; set; }

		/// <summary>
		/// True once OnBuy has run or a saved amountBuy above zero was loaded.
		/// </summary>
		public bool isAccepted => amountBuy > 0;
		public abstract bool isExpired { get; }
		public virtual bool endOnPurchaseUnavailable => true;

		public static event Action onResetOffers;
		public static void Reset()
		{
			if (onResetOffers != null)
				onResetOffers();
		}

		protected Offer() { }

		public virtual void Construct(int id, string typeId, int priority, int parentId, string productId)
		{
			this.id = id;
			this.typeId = typeId;
			this.priority = priority;
			// Non-positive parent ids collapse to -1, e.g. 0 becomes -1.
			this.parentId = parentId <= 0 ? -1 : parentId;
			product = productId;
		}

		public virtual bool ReadRequest(ref OfferInfoCache info, RemoteRequestSecure request)
		{
			// Visibility defaults to true when the result has no isVisible key.
			isVisible = request.result.Bool("isVisible", true);

			var data = request.result.Object("data");
			if (!ReadData(data))
				return false;

			return true;
		}

		public virtual bool ReadJson(JObject obj, DateTime baseTimestampUtc)
		{
			if (!ReadData(obj))
				return false;

			// Only the saved JSON restores lastShowTime and amountBuy; ReadRequest leaves them as
			// they are.
			lastShowTimeUtc = obj.DateTimeUtc("lastShowTime");
			amountBuy = obj.Int("amountBuy", 0);
			isVisible = obj.Bool("isVisible", true);
			return true;
		}

		public virtual void WriteJson(JObject obj)
		{
			// None writes no show key, which ReadData reads back as None.
			switch (showMode)
			{
				case OfferShowMode.Once:
					obj["show"] = "once";
				break;
				case OfferShowMode.Daily:
					obj["show"] = "daily";
				break;
				case OfferShowMode.City:
					obj["show"] = "city";
				break;
			}

			// MinValue stands for never shown and is left out of the save.
			if (lastShowTimeUtc != DateTime.MinValue)
				obj["lastShowTime"] = lastShowTimeUtc;
			obj["isVisible"] = isVisible;
			obj["amountBuy"] = amountBuy;
		}

		public virtual bool Step(float dt)
		{
			return true;
		}

		public virtual OfferBarSlot CreateSlot() => null;
		public virtual void Present()
		{
			lastShowTimeUtc = DateTime.UtcNow;
		}

		public abstract void End();

		public void OnBuy()
		{
			amountBuy++;
			// Saves right away so the new purchase count is stored.
			Player.current.Save(false);
		}

		/// <summary>
		/// A missing or unknown show value becomes None; this never fails, so it always returns
		/// true.
		/// </summary>
		private bool ReadData(JObject obj)
		{
			switch (obj.String("show"))
			{
				case "once":
					showMode = OfferShowMode.Once;
				break;

				case "daily":
					showMode = OfferShowMode.Daily;
				break;

				case "city":
					showMode = OfferShowMode.City;
				break;

				default:
					showMode = OfferShowMode.None;
				break;
			}
			return true;
		}
	}
}
