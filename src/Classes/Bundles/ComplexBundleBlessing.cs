/*
 * A bundle component that grants blessing time, stored as a period id ("day", "week" or "month")
 * plus an amount. LoadData accepts only ids found in Parcel.BlessingTypes. amountDays turns the
 * pair into a number of days, and that number drives the id string, the title, the price and the
 * time Apply adds.
 */
using System.Collections;
using BravelandOnline.Core;
using FTRuntime;
using LitJson;
using RalteNex;
using UnityEngine;

public class ComplexBundleBlessing : ComplexBundleType
{
	public const string TypeId = "blessing";

	private int _amount;
	private string _id;

	public override string id
	{
		get { return string.Format("{0}Days", amountDays); }
	}

	/// <summary>
	/// An amount below 1 counts as 1, and any other id gives 1 day. Example: "week" with amount 2
	/// gives 14 days and the id "14Days".
	/// </summary>
	private int amountDays
	{
		get
		{
			switch (_id)
			{
				case "day":
					return Mathf.Max(1, _amount);
				case "week":
					return Mathf.Max(1, _amount) * 7;
				case "month":
					return Mathf.Max(1, _amount) * 30;
				default: return 1;
			}
		}
	}

	public override string title
	{
		get
		{
			var day = amountDays;

			return string.Format(Localization.GetMessage("ComplexBundleBlessing.Blessing"), day,
				PPText.Decline(day, Localization.GetMessage("Common.Day"), Localization.GetMessage("Common.DayGenitive"), Localization.GetMessage("Common.DayPlural")));
		}
	}

	public override bool hasHint
	{
		get { return true; }
	}

	protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
	{
		if (obj == null)
			return false;

		_id = obj.String("id");
		if (string.IsNullOrEmpty(_id) || System.Array.IndexOf(Parcel.BlessingTypes, _id) < 0)
			return false;

		_amount = obj.Int("amount",1);
		return true;
	}

	public override void WriteData(JObject obj)
	{
		obj["id"] = _id;
		obj["amount"] = _amount;
	}

	public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
	{
		var comp = sprite.GetComponent<UnitSpriteScaler>();
		comp.enabled = false;

		sprite.ChangeBundle(PPSpriteBundle.Load("Offers"), "premium_bottle");
		sprite.offset = new Vector2(0, -5f);
	}
	
	public override IEnumerator Apply(GameCost? cost, ValueRef<bool> valueRef, int offerId)
	{
		// 86400 seconds per day, so 7 days adds 604800 seconds.
		GlobalSingleton<Player>.current.blessing.AddTime(amountDays*86400f);
		valueRef.Value = true;
		yield break;
	}

	public override JObject Log()
	{
		return new JObject(1)
		{
			{"id", id}
		};
	}

	/// <summary>
	/// Only 1, 7 and 30 days have fixed diamond prices; 14 days returns null. The currency argument
	/// is not consulted.
	/// </summary>
	public override GameCost? GetPreferredCost(GameCurrency currency)
	{
		switch (amountDays)
		{
			case 1:
				return new GameCost(GameCurrency.Diamonds, 70);
			case 7:
				return new GameCost(GameCurrency.Diamonds, 300);
			case 30:
				return new GameCost(GameCurrency.Diamonds, 650);
			default:
				return null;
		}
	}

	public override void SetHint()
	{
		AlertPopup.Create(title);
	}
}
