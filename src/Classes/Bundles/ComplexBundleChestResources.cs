/*
 * A bundle component for a resource chest from Tables.ChestResourcesTypes. LoadData finds the
 * entry by id. Apply generates the rewards for the current player, shows them in a popup and keeps
 * the list. Log therefore includes the generated results through Chest.FillLog only after a
 * successful Apply.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using FTRuntime;
using LitJson;
using RalteNex;
using UnityEngine;

public class ComplexBundleChestResources : ComplexBundleType
{
	public const string TypeId = "chestResources";
	
	private Tables.ChestResourcesType _chest;
	private List<ChestResult> _chestResult;
	
	public override string id
	{
		get { return _chest.id; }
	}

	public override string title
	{
		get { return _chest.GetTitle(); }
	}

	public override bool hasHint
	{
		get { return true; }
	}

	protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
	{
		if (obj == null)
			return false;

		string id = obj.String("id");
		if (string.IsNullOrEmpty(id))
			return false;

		bool find = false;
		for (int i = 0; i < Tables.ChestResourcesTypes.Length; i++)
		{
			if (Tables.ChestResourcesTypes[i].id == id)
			{
				find = true;
				_chest = Tables.ChestResourcesTypes[i];
				break;
			}
		}

		if (!find)
			return false;

		return true;
	}

	public override void WriteData(JObject obj)
	{
		obj["id"] = _chest.id;
	}

	public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
	{
		UnitSpriteScaler comp = sprite.transform.GetComponent<UnitSpriteScaler>();
		comp.enabled = false;

		sprite.ChangeBundle(_chest.GetSpriteBundle(), _chest.GetIconSprite());
	}

	public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
	{
		List<ChestResult> list = Tables.GenerateChestResources(GlobalSingleton<Player>.current, _chest, true);
		// A null result means generation failed: the flag is false and no popup is shown.
		if (list == null)
		{
			flag.Value = false;
			yield break;
		}
		_chestResult = list;
		CommonUI.current.MakeChestResultPopup(list, ChestResultType.Resources);
		flag.Value = true;
		yield break;
	}

	public override GameCost? GetPreferredCost(GameCurrency currency)
	{
		return null;
	}

	public override JObject Log()
	{
		JObject obj = new JObject(3)
		{
			{"id", id},
			{"amount", 1}
		};
		if (_chestResult != null)
			BravelandOnline.Core.Chest.FillLog(obj, _chestResult);
		return obj;
	}

	public override void SetHint()
	{
		// The hint text is formatted with the chest's slot count.
		CommonUI.current.MakeInfoPopup(title, string.Format(Localization.GetMessage("BundleOfferPopupSlot.RandomResources"), _chest.countSlots),
		_chest.GetSpriteBundle(), _chest.GetIconSprite(), string.Empty);
	}
}
