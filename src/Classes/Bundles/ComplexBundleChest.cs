/*
 * A bundle component for one of the four chest kinds listed in chestTypes. LoadData rejects any
 * other id, and title, SetIcon, Apply and GetPreferredCost each switch on the same id. Apply runs
 * the matching player chest's consume coroutine and passes the bundle's cost through as an extra
 * cost. spendCost returns false.
 */
using System.Collections;
using BravelandOnline.Core;
using FTRuntime;
using LitJson;
using RalteNex;
using UnityEngine;

public class ComplexBundleChest : ComplexBundleType
{
	public const string TypeId = "chest";
	private string _chestId;

	/// <summary>
	/// Accepted ids; each one has its own case in title, SetIcon and Apply.
	/// </summary>
	private readonly string[] chestTypes = new string[] {"premium", "legend", "premium_small", "normal"};

	public override string id
	{
		get { return _chestId; }
	}

	public override string title
	{
		get
		{
			switch (_chestId)
			{
				case "legend":
					return Localization.GetMessage("ComplexBundleChest.RandomLegendaryCreature");
				case "premium":
					return Localization.GetMessage("ComplexBundleChest.LegendaryDesc");
				case "premium_small":
					return Localization.GetMessage("ComplexBundleChest.EliteDesc");
				case "normal":
					return Localization.GetMessage("ComplexBundleChest.NormalDesc");
				default:
					return string.Format(Localization.GetMessage("ComplexBundleChest.Chest"), Localization.GetMessage("Parcel.Unknown"));
			}
		}
	}

	public override bool hasHint
	{
		get { return true; }
	}

	public override bool spendCost
	{
		get { return false; }
	}

	protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
	{
		if (obj == null)
			return false;

		_chestId = obj.String("id");
		if (string.IsNullOrEmpty(_chestId) || System.Array.IndexOf(chestTypes, _chestId) < 0)
			return false;
		return true;
	}

	public override void WriteData(JObject obj)
	{
		obj["id"] = _chestId;
	}

	public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
	{
		var comp = sprite.transform.GetComponent<UnitSpriteScaler>();
		comp.enabled = false;

		// Each chest sprite gets its own offset; "normal" takes the last branch.
		if (_chestId == "premium")
		{
			sprite.offset = new Vector2(-2f, -6f);
			sprite.Play("chest4");
		}
		else if (_chestId == "legend")
		{
			sprite.ChangeBundle(PPSpriteBundle.Load("Offers"), "chest_legendary");
			sprite.offset = new Vector2(0f, -6f);
		}
		else if (_chestId == "premium_small")
		{
			sprite.offset = new Vector2(-7f, -6f);
			sprite.Play("chest3");
		}
		else
		{
			sprite.offset = new Vector2(-10f, -17f);
			sprite.Play("chest2");
		}
	}

	public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
	{
		// "legend" uses the premium chest with a separate method; an id without a case leaves this
		// null, so the flag is set to false.
		System.Func<GameCost, bool, ValueRef<bool>, int, IEnumerator> generator = null;
		switch (_chestId)
		{
			case "premium":
				generator = GlobalSingleton<Player>.current.chestPremium.ConsumeExtraCost;
				break;
			case "legend":
				generator = GlobalSingleton<Player>.current.chestPremium.ConsumeWithLegendExtraCost;
				break;
			case "premium_small":
				generator = GlobalSingleton<Player>.current.chestPremiumSmall.ConsumeExtraCost;
				break;
			case "normal":
				generator = GlobalSingleton<Player>.current.chestNormal.ConsumeExtraCost;
				break;
		}

		if (generator != null)
		{
			// With no cost, a zero-gold cost is passed so the consume method always receives a
			// value.
			GameCost extraCost = new GameCost(GameCurrency.Gold, 0);
			if (cost.HasValue)
				extraCost = new GameCost(cost.Value.currency, cost.Value.value);
			
			// Yielding the started coroutine makes this enumerator wait for it to finish; the flag
			// is handed to it to report the result.
			yield return
				GlobalSingleton<Player>.current.hostBehaviour.StartCoroutine(generator(extraCost, false, flag, offerId));
		}
		else
		{
			flag.Value = false;
			yield break;
		}
	}

	public override GameCost? GetPreferredCost(GameCurrency currency)
	{
		// "legend" has no case and returns null. Premium and premium_small reuse the current chest
		// cost value, always in diamonds, while normal returns its cost unchanged.
		switch (_chestId)
		{
			case "premium":
				return new GameCost(GameCurrency.Diamonds, GlobalSingleton<Player>.current.chestPremium.cost.value);
			case "premium_small":
				return new GameCost(GameCurrency.Diamonds, GlobalSingleton<Player>.current.chestPremiumSmall.cost.value);
			case "normal":
				return GlobalSingleton<Player>.current.chestNormal.cost;
			default:
				return null;
		}
	}

	public override JObject Log()
	{
		JObject obj = new JObject(3)
		{
			{"id", id},
			{"amount", 1}
		};
		return obj;
	}

	public override void SetHint()
	{
		AlertPopup.Create(title);
	}
}
