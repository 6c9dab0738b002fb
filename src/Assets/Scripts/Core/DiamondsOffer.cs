/*
 * A timed offer that grants diamonds. It reads an amount and an optional display style from either
 * a server request or saved JSON, and rejects itself when no product id is set. It writes those
 * fields back when saving, shows a diamond icon in the offer bar and opens a diamonds popup when
 * presented.
 */
using UnityEngine;
using System;
using LitJson;

namespace BravelandOnline.Core
{
	public sealed class DiamondsOffer : TimeOffer
	{
		public const string TypeId = "diamonds";

		public int amount { get; private set; }
		public DiamondsOfferDisplay display { get; private set; }
		public float displayValue { get; private set; }

		public DiamondsOffer() { }

		public override bool ReadRequest(ref OfferInfoCache info, RemoteRequestSecure request)
		{
			if (!base.ReadRequest(ref info, request))
				return false;

			// The base ReadRequest already read this data object for the show mode; it is read
			// again here for the diamond fields.
			var data = request.result.Object("data");
			if (!ReadData(data))
				return false;

			// product comes from Construct, and both read paths treat an empty product as an
			// invalid offer.
			if (string.IsNullOrEmpty(product))
				return false;

			return true;
		}

		public override bool ReadJson(JObject obj, DateTime baseTimestampUtc)
		{
			if (!base.ReadJson(obj, baseTimestampUtc))
				return false;

			if (!ReadData(obj))
				return false;

			if (string.IsNullOrEmpty(product))
				return false;

			return true;
		}

		public override void WriteJson(JObject obj)
		{
			base.WriteJson(obj);
			obj["amount"] = amount;

			// Default writes no display key, which ReadData turns back into Default on load.
			switch (display)
			{
				case DiamondsOfferDisplay.Times:
					obj["display"] = "times";
				break;

				case DiamondsOfferDisplay.Percent:
					obj["display"] = "percent";
				break;
			}

			// Left out when zero, so a reload gives displayValue 0 and Default display.
			if (displayValue > 0f)
				obj["displayValue"] = displayValue;
		}

		public override OfferBarSlot CreateSlot()
		{
			var r = Resources.Load<OfferBarSlot>("Prefabs/Offers/DefaultSlot");
			r = UnityEngine.Object.Instantiate(r);
			r.icon.Play("diamond");
			return r;
		}

		private bool ReadData(JObject data)
		{
			if (data == null)
				return false;

			amount = data.Int("amount");
			display = DiamondsOfferDisplay.Default;

			switch (data.String("display"))
			{
				case "times":
					display = DiamondsOfferDisplay.Times;
				break;

				case "percent":
					display = DiamondsOfferDisplay.Percent;
				break;
			}

			// A style needs a positive value to show, e.g. "percent" with displayValue 0 falls
			// back to Default.
			displayValue = data.Float("displayValue");
			if (displayValue <= 0f)
				display = DiamondsOfferDisplay.Default;

			return true;
		}

		public override void Present()
		{
			base.Present();

			// The cast assumes the prefab's Popup component is a DiamondsOfferPopup.
			var popup = (DiamondsOfferPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/Offers/DiamondsOfferPopup"));
			popup.Configure(this);
		}
	}
}
