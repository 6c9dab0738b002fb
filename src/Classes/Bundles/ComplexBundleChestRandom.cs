/*
 * A bundle component for a random chest picked from ChestRandom.ChestTypes, whose entries pair a
 * string key with an integer. LoadData stores the whole matching pair. The key serves as the id,
 * the icon lookup and the written value. The integer is passed to GetChest in Apply and shown in
 * the hint text.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using FTRuntime;
using LitJson;
using RalteNex;
using UnityEngine;

public class ComplexBundleChestRandom : ComplexBundleType
{
	public const string TypeId = "chestRandom";

	/// <summary>
	/// Holds the default pair, with a null key, until LoadData succeeds.
	/// </summary>
	private KeyValuePair<string, int> _type;

	public override string id
	{
		get { return _type.Key; }
	}

	public override string title
	{
		get { return ChestRandom.GetTitle(_type); }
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

		string id = obj.String("id");
		if (string.IsNullOrEmpty(id))
			return false;

		// The first entry whose key equals the id wins; no match fails the load.
		for (int i = 0; i < ChestRandom.ChestTypes.Length; i++)
		{
			KeyValuePair<string, int> item = ChestRandom.ChestTypes[i];
			if (item.Key == id)
			{
				_type = item;
				return true;
			}
		}

		return false;
	}

	public override void WriteData(JObject obj)
	{
		obj["id"] = _type.Key;
	}

	public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
	{
		UnitSpriteScaler comp = sprite.transform.GetComponent<UnitSpriteScaler>();
		comp.enabled = false;

		sprite.ChangeBundle(ChestRandom.GetSpriteBundle(), ChestRandom.GetIconSprite(_type.Key));
	}

	public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
	{
		// Falls back to a zero-gold extra cost when the bundle has none.
		GameCost extraCost = new GameCost(GameCurrency.Gold, 0);
		if (cost.HasValue)
			extraCost = new GameCost(cost.Value.currency, cost.Value.value);

		yield return
			GlobalSingleton<Player>.current.hostBehaviour.StartCoroutine(
				GlobalSingleton<Player>.current.chestRandom.GetChest(_type.Value, extraCost, flag, offerId));
	}

	public override GameCost? GetPreferredCost(GameCurrency currency)
	{
		// No preferred cost for any random chest.
		return null;
	}

	public override JObject Log()
	{
		JObject obj = new JObject(2)
		{
			{"id", id},
			{"amount", 1}
		};
		return obj;
	}

	public override void SetHint()
	{
		CommonUI.current.MakeInfoPopup(title, string.Format(Localization.GetMessage("ComplexBundleChestRandom.RandomReward"), _type.Value), ChestRandom.GetSpriteBundle(), ChestRandom.GetIconSprite(_type.Key), string.Empty);
	}
}
