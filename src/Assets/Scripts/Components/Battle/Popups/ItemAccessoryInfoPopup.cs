/*
 * Shows an accessory's info popup with a row of icon and count pairs, one per upgrade level, and
 * can spawn upgrade effects over some of them. OnConfigure runs the base item setup first.
 * ConfigureInfoAmulets then splits the owned amount across the levels, and
 * ConfigureTransformListAmulets reverses the row and lays it out. OnAppear later reads that
 * reversed _listKind to place the effects, so showParticle and startLevelShow must be set before
 * the popup appears. OnClose destroys whatever effects were spawned.
 */
using UnityEngine;
using BravelandOnline.Core;
using RalteNex;


public class ItemAccessoryInfoPopup : ItemInfoPopup
{
	private const int SpacingSlots = 10;
	
	public Transform slotsKind;
	public ItemInfoPopupKind kindPrototype;
	[System.NonSerialized]
	public bool showParticle;
	[System.NonSerialized]
	public int startLevelShow;
	public GameObject effectUpgradePrototype;
	/// <summary>
	/// Slot entries, reversed during layout so index 0 holds the highest level; OnAppear maps a
	/// level to its index with Count - level - 1.
	/// </summary>
	private System.Collections.Generic.List<ItemInfoPopupKind> _listKind;
	private GameObject[] _effect;

	private readonly string[] iconKind = new string[]{
		"Wood",
		"Iron",
		"Bronze",
		"Silver",
		"Gold",
		"Platinum",
		"Diamond"
	};

	protected override void OnConfigure()
	{
		base.OnConfigure();
		_attributes.localPosition += new Vector3(0f, 20f, 0f);
		_title.textMesh.characterSize = 8f;
		_comment.text = string.Empty;
		ConfigureInfoAmulets();
	}

	protected override void OnAppear()
	{
		base.OnAppear();
		if (showParticle)
		{
			if (itemLevel >= 0 && itemLevel < _listKind.Count)
			{
				this.startLevelShow = Mathf.Max(0, this.startLevelShow);
				// With 3 slots, itemLevel 2 and startLevelShow 0, num is 0, num2 is 2 and num3 is
				// 3, so effects cover every slot from the item's level down to startLevelShow.
				int num = _listKind.Count - itemLevel - 1;
				int num2 = _listKind.Count - this.startLevelShow - 1;
				int num3 = num2 - num + 1;

				this._effect = new GameObject[num3];

				for (int i = 0; i < num3; i++)
				{
					this._effect[i] = UnityEngine.Object.Instantiate<GameObject>(this.effectUpgradePrototype);
					Vector3 localPosition = _listKind[num + i].value.transform.localPosition;
					localPosition.z--;
					Utilities.AttachTo(this._effect[i].transform, this.slotsKind, localPosition);
					this._effect[i].SetActive(true);
				}
			}
		}
	}

	protected override void OnClose()
	{
		if (_effect != null)
		{
			for (int i = 0; i < _effect.Length; i++)
			{
				if (_effect[i] != null)
				{
					Destroy(_effect[i]);
				}
			}
		}
		base.OnClose();
	}

	private void ConfigureInfoAmulets()
	{
		int maxLevelUpdate = item.GetMaxLevelUpdate();
		int num = (itemData != null) ? itemData.amount : 0;
		Item amuletOrRing = (!(itemData != null) || !(itemData.item != null)) ? item : itemData.item;
		int num2 = amuletOrRing is ItemAmulet ? Tables.CountAmuletForUpgrade : Tables.CountRingForUpgrade;
		_listKind = new System.Collections.Generic.List<ItemInfoPopupKind>(maxLevelUpdate + 1);
		for (int i = 0; i <= maxLevelUpdate; i++)
		{
			ItemInfoPopupKind itemInfoPopupKind = UnityEngine.Object.Instantiate<ItemInfoPopupKind>(kindPrototype);
			itemInfoPopupKind.opacityController.opacityController = opacityController;
			Utilities.AttachTo(itemInfoPopupKind.transform, slotsKind);
			string icon = iconKind[i];
			// Each slot shows one digit of the amount in base num2, and the last slot takes the
			// whole remaining quotient so no count is lost. With num2 3, amount 14 and
			// maxLevelUpdate 2, the slots read 2, 1 and 1, since 2 + 1·3 + 1·9 = 14.
			string value = (num % num2).ToString();
			if (i == maxLevelUpdate)
			{
				value = num.ToString();
			}
			itemInfoPopupKind.Configure(icon, value);
			_listKind.Add(itemInfoPopupKind);
			num /= num2;
		}
		ConfigureTransformListAmulets();
	}

	private void ConfigureTransformListAmulets()
	{
		_listKind.Reverse();
		float num = 2f;
		float num2 = 0f;
		for (int i = 0; i < _listKind.Count; i++)
		{
			Rect spriteArea = _listKind[i].icon.GetSpriteArea();
			// The first pass sums each entry's icon width, a 2-unit gap and its text width in
			// local units (renderer bounds divided by lossyScale.x), plus 10 between neighbouring
			// entries.
			num2 += spriteArea.width + num;
			num2 += _listKind[i].value.GetComponent<Renderer>().bounds.size.x / _listKind[i].value.transform.lossyScale.x;
			if (i + 1 < _listKind.Count)
			{
				num2 += 10f;
			}
		}
		Vector3 zero = Vector3.zero;
		// The second pass starts at minus half the total and advances by the same widths, placing
		// each icon and label at its own centre, so the row is centred on slotsKind.
		zero.x -= num2 / 2f;
		for (int j = 0; j < _listKind.Count; j++)
		{
			Rect spriteArea2 = _listKind[j].icon.GetSpriteArea();
			zero.x += spriteArea2.width / 2f;
			_listKind[j].icon.transform.localPosition = zero;
			zero.x += spriteArea2.width / 2f + num;
			float num3 = _listKind[j].value.GetComponent<Renderer>().bounds.size.x / _listKind[j].value.transform.lossyScale.x;
			zero.x += num3 / 2f;
			_listKind[j].value.transform.localPosition = zero;
			zero.x += num3 / 2f;
			if (j + 1 < _listKind.Count)
			{
				zero.x += 10f;
			}
		}
	}
}
