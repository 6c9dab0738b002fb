/*
 * Shows one crafting cost as an icon plus a "have/need" label. The have number is colored positive
 * or negative depending on whether it covers the need. Configure subscribes to two player events,
 * and either one re-runs Refresh; OnDestroy removes both subscriptions. A resource marked not for
 * purchase ignores input. A resource with a tap handler runs its coroutine on tap, and any other
 * resource is disabled.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline {
	public class CraftItemsPopupResourceButton : MonoBehaviour {
		public PPOpacityController opacityController;

		public PPSprite iconSprite;
		public PPTextMesh amountLabel;
		public PPButtonBase button;
		public PPHorizontalLayout horizontalLayout;

		[System.NonSerialized]
		private CraftingResourceCost _cost;
		[System.NonSerialized]
		private int _visibleAmount = -1;

		public void Configure(CraftingResourceCost cost) {
			_cost = cost;
			cost.resource.ConfigureSprite(iconSprite);
			Refresh();
			horizontalLayout.LayoutCenter(new []{ 25f });
			Core.Player.current.onItemResourcesChanged.AddListener(OnItemResourcesChanged);
			Core.Player.current.onItemsChanged.AddListener(OnItemsChanged);
			if (_cost.resource.notForPurchase)
			{
				button.ShouldReceiveInput = false;
			}
			else if (cost.resource.hasTapHandler)
			{
				button.Tap = OnTap;
			}
			else {
				button.IsEnabled = false;
			}
		}

		private void OnDestroy() {
			Core.Player.current.onItemResourcesChanged.RemoveListener(OnItemResourcesChanged);
			Core.Player.current.onItemsChanged.RemoveListener(OnItemsChanged);
        }

		private void OnTap(PPButtonBase button) {
			var enumerator = _cost.resource.OnTap();
			if(enumerator != null) {
				StartCoroutine(enumerator);
			}
        }

		private void OnItemResourcesChanged(Core.Player player, ItemResource itemResource) {
			Refresh();
		}

		private void OnItemsChanged(Core.Player player, PlayerItemData index) {
			Refresh();
		}

		private void Refresh() {
			var amount = _cost.resource.GetAvailableAmount();
			if(amount != _visibleAmount) {
				_visibleAmount = amount;
				// For example, having 3 of 5 needed shows "3/5" with the 3 in the negative color.
				amountLabel.text = string.Format("<color=#{0}>{1}</color>/{2}", (amount >= _cost.amount ? CommonUI.current.positiveColor : CommonUI.current.negativeColor).ToHex(), amount, _cost.amount);
			}
        }
	}
}
