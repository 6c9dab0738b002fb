/*
 * Item info popup with a conversion button whose action comes from the recipe. When recipe is a
 * CraftingRecipeItemBase, great recipes only show an alert. Other recipes need a Yes in two
 * successive prompts before ApplyConversion runs and the popup closes. Any other recipe type
 * leaves the button's tap unchanged. The owned count shown is read from the current player.
 */
using System;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;


public class ItemConversionPopup : ItemInfoPopup
{
	public PPTextMesh conversionText;
	public PPTextMesh itemsCount;
	public PPButtonBase conversionButton;

	[NonSerialized]
	public CraftingRecipe recipe;

	protected override void OnConfigure()
	{
		this.itemsCount.text = Player.current.GetItem(this.item).amount.ToString();
		CraftingRecipeItemBase craftingRecipeItemBase = this.recipe as CraftingRecipeItemBase;
		if (craftingRecipeItemBase != null)
		{
			this.conversionText.text = craftingRecipeItemBase.textConversionButton;
			if (this.recipe.isGreat)
			{
				this.conversionButton.Tap = delegate(PPButtonBase b)
				{
					AlertPopup.Create(Localization.GetMessage("ItemConversionPopup.CantConvertGreat"));
				};
			}
			else
			{
				this.conversionButton.Tap = delegate(PPButtonBase b)
				{
					PromptPopup.Create(craftingRecipeItemBase.MessageConversion1(), 1f, 1f).onResult = delegate(PromptPopup p)
					{
						if (p.result == PromptPopupResult.Yes)
						{
							PromptPopup.Create(craftingRecipeItemBase.MessageConversion2(), 1f, 1f).onResult = delegate(PromptPopup pop)
							{
								if (pop.result == PromptPopupResult.Yes)
								{
									craftingRecipeItemBase.ApplyConversion();
									base.Close();
								}
							};
						}
					};
				};
			}
		}
		base.OnConfigure();
	}
}
