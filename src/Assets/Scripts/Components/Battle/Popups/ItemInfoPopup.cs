/*
 * Fills the shared item info popup: title, a level-requirement comment, the effect description and
 * a row of attribute icons, all derived from item, itemLevel and the player's data for the item.
 * Callers may supply item, itemData or both, and OnConfigure fills in whichever is missing. It
 * builds the text and icons, then calls the base setup. Subclasses adjust the result after calling
 * this OnConfigure and can override SetIcon.
 */
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;


public class ItemInfoPopup : InfoPopup
{
	[SerializeField]
	protected HeroItemsPopupAttribute _attributePrototype;
	[SerializeField]
	protected Transform _attributes;
	[SerializeField]
	protected float _attributeSpacing;
	[SerializeField]
	protected PPTextMesh _levelDescription;
	[System.NonSerialized]
	public Item item;
	[System.NonSerialized]
	public int itemLevel;
	[System.NonSerialized]
	public bool onlyBaseEffect;
	[System.NonSerialized]
	public IPlayerItemData itemData;

	protected override void OnConfigure()
	{
		if (itemData == null || this.item == null)
		{
			// Without both the item and the player's data, only the base effects are described.
			this.onlyBaseEffect = true;
		}
		if (this.itemData == null)
		{
			this.itemData = Player.current.GetItem(this.item);
		}
		if (this.item == null && itemData != null)
		{
			this.item = itemData.item;
			// When only player data is given, the level comes from that data and replaces
			// itemLevel.
			this.itemLevel = itemData.item.GetLevelPlayerItem(itemData, 0);
		}
		this.title = this.item.GetTitle(this.itemData, this.itemLevel);
		// Items with minLevel above 1 get a requirement line, coloured by whether the player's
		// level meets it, plus upgrade progress when the owned item has levels. All other items
		// get the no-properties text.
		if (this.item.minLevel > 1)
		{
			if (Player.current.level < item.minLevel)
			{
				this.comment = "<color=#880000>" + Localization.GetMessageFormat("Hero.MinLevelRequired", this.item.minLevel.ToString()) + "</color>";
			}
			else
			{
				this.comment = "<color=#3b1803>" + Localization.GetMessageFormat("Hero.LevelRequired", this.item.minLevel.ToString()) + "</color>";
			}
			if (itemData != null && itemData.level > 0)
			{
				this.comment += string.Format(Localization.GetMessage("ItemInfoPopup.Upgrade"), this.itemData.level, this.itemData.item.upgradeLevels);
			}
			this._comment.opacity = 0.7f;
		}
		else
		{
			this.comment = Localization.GetMessage("Popups.Item.NoSpecialProperties");
			this._comment.opacity = 0.6f;
		}
		string text = this.item.GetDescriptionItemEffects(this.itemLevel, this.onlyBaseEffect);
		string text3 = this.item.GetDescriptionItemEffects(this.item.upgradeLevels, false);
		// When the current effects differ from the fully upgraded ones and the item is below
		// upgradeLevels, a header and the max-level effects are appended after a blank line, each
		// wrapped at 40.
		if (text != text3)
		{
			if (!string.IsNullOrEmpty(text3) && itemLevel < item.upgradeLevels && item.upgradeLevels > 0)
			{
				text3 = PPText.WrapRich(string.Format("<color=#3b1803b3>" + Localization.GetMessage("HeroItemsEnchantPopup.Ench1") + "</color>", this.item.upgradeLevels), 40) + "\n" + PPText.WrapRich(text3, 40);
				text = text + "\n\n" + text3;
			}
		}
		if (!PPText.IsNullOrWhiteSpace(text))
		{
			this.description = text;
		}
		else
		{
			// With no description text, the attribute row moves down 68 units.
			this._attributes.localPosition += new Vector3(0f, -68f, 0f);
		}
		this.SetIcon(this.itemData);
		List<ItemAttributeIcon> list = new List<ItemAttributeIcon>();
		this.item.FillAttributeIcons(list, this.itemData, this.itemLevel);
		if (list.Count > 0)
		{
			float num = 0f;
			for (int i = 0; i < list.Count - 1; i++)
			{
				num += list[i].extraOffset;
			}
			Vector3 position = this._attributes.position;
			// Start x moves left by half the spacing span plus the extra offsets of every icon but
			// the last. With 3 icons, spacing 40 and offsets 0 and 10 before the last, it moves 50
			// left, placing the icons at -50, -10 and 40.
			position.x -= 0.5f * this._attributeSpacing * (float)(list.Count - 1) + num;
			for (int j = 0; j < list.Count; j++)
			{
				ItemAttributeIcon itemAttributeIcon = list[j];
				HeroItemsPopupAttribute heroItemsPopupAttribute = Instantiate<HeroItemsPopupAttribute>(this._attributePrototype, position, Quaternion.identity);
				heroItemsPopupAttribute.opacityController.opacityController = this.opacityController;
				heroItemsPopupAttribute.transform.parent = this._attributes;
				heroItemsPopupAttribute.gameObject.SetActive(true);
				heroItemsPopupAttribute.Configure(itemAttributeIcon.icon, itemAttributeIcon.value);
				position.x += this._attributeSpacing + itemAttributeIcon.extraOffset;
			}
		}
		base.OnConfigure();
		// Rewraps the description at 40 after the base call.
		this._description.text = PPText.WrapRich(this.description, 40);
	}

	protected virtual void SetIcon(IPlayerItemData itemData)
	{
		this.iconSpriteBundle = this.item.iconBundle;
		this.iconSprite = this.item.GetIconSprite(itemData, itemLevel);
	}
}
