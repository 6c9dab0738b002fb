/*
 * Popup for buying one item resource with diamonds. Spawn loads the prefab and stores the resource
 * index. OnConfigure uses that index to label each child button with a quantity and price and to
 * show the resource's title, icon and current amount. The amount label follows the player's
 * onItemResourcesChanged event until OnDestroy removes the listener. Tapping a button spends
 * diamonds, grants the resources, logs the purchase and saves.
 */
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using System;
using UnityEngine;

namespace BravelandOnline
{
	public class ItemResourcesBuyPopup : Popup
	{
		public Transform buttons;
		public PPButtonBase closeButton;
		public PPAutoHorizontalLayout resourceLayout;
		public PPSprite resourceIcon;
		public PPTextMesh resourceAmount;
		public PPTextMesh resourceTitle;

		[NonSerialized]
		public int itemResourceIndex;

		public static ItemResourcesBuyPopup Spawn(int itemResourceIndex)
		{
			ItemResourcesBuyPopup itemResourcesBuyPopup = (ItemResourcesBuyPopup)Spawn(Resources.Load<Popup>("Prefabs/ItemResourcesBuyPopup"));
			itemResourcesBuyPopup.itemResourceIndex = itemResourceIndex;
			return itemResourcesBuyPopup;
		}

		protected override void OnConfigure()
		{
			for (int i = 0; i < buttons.childCount; i++)
			{
				Transform child = buttons.GetChild(i);
				PPButtonBase component = child.GetComponent<PPButtonBase>();
				component.Tap = OnBuy;
				// The button's Index is the quantity bought and the price shown is Index times
				// DiamondCost, so Index 5 at cost 20 reads 100, the same amount OnBuy charges.
				int index = component.Index;
				child.Find("Content").Find("Title").GetComponent<PPTextMesh>().text = (index * Tables.ItemResources[itemResourceIndex].DiamondCost).ToString();
				Transform transform = child.Find("Resource");
				transform.Find("Icon").GetComponent<PPSprite>().Play(Tables.ItemResources[itemResourceIndex].Icon);
				transform.Find("Title").GetComponent<PPTextMesh>().text = "x" + index;
			}
			resourceTitle.text = Localization.GetMessage("ItemResources." + Tables.ItemResources[itemResourceIndex].Id + ".Title");
			closeButton.Tap = CloseHandler;
			resourceIcon.Play(Tables.ItemResources[itemResourceIndex].Icon);
			// A zero-amount change for this resource fills the amount label once, before the
			// listener is added.
			OnItemResourcesChanged(Player.current, new ItemResource(Tables.ItemResources[itemResourceIndex].Id, 0));
			Player.current.onItemResourcesChanged.AddListener(OnItemResourcesChanged);
		}

		protected override void OnDestroy()
		{
			Player.current.onItemResourcesChanged.RemoveListener(OnItemResourcesChanged);
			base.OnDestroy();
		}

		private void OnItemResourcesChanged(Player player, ItemResource itemResource)
		{
			// Changes for other resources are ignored.
			if (itemResourceIndex == Tables.FindItemResourceIndex(itemResource.id))
			{
				resourceAmount.text = player.GetItemResource(itemResourceIndex).ToString();
				resourceLayout.LayoutCenter(resourceLayout.snapshot);
			}
		}

		private void OnBuy(PPButtonBase button)
		{
			int num = button.Index;
			int num2 = num * Tables.ItemResources[itemResourceIndex].DiamondCost;
			// Diamonds are spent before the resources are added, so a failed spend grants nothing
			// and shows the not-enough prompt instead.
			if (!Player.current.SpendDiamonds(num2, "Resources", Tables.ItemResources[itemResourceIndex].Id))
			{
				DiamondShopPopup.ShowNotEnough();
			}
			else
			{
				Player.current.AddItemResource(new ItemResource(Tables.ItemResources[itemResourceIndex].Id, num));
				// The log records the diamonds as a negative amount alongside the quantity bought.
				Player.current.LogAction("buy.itemResources", new JObject(2)
				{
					{
						"diamonds",
						new JValue(-num2)
					},
					{
						"itemResources",
						new JArray(1)
						{
							new JObject(2)
							{
								{
									"id",
									new JValue(Tables.ItemResources[itemResourceIndex].Id)
								},
								{
									"amount",
									new JValue(num)
								}
							}
						}
					}
				});
				Player.current.Save(false);
			}
		}
	}
}
