/*
 * Lays out one CreaturesShopUnitSlot for each creature offered by a shop event, centred in a row.
 * The bottom label switches to the sold-out message when the event reports an empty shop. Each
 * slot calls OnChangeStateShop after a purchase so this label stays current. Closing the popup
 * first refreshes the shop event.
 */
using PPTech;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class CreaturesShopPopup : Popup
	{
		public PPButtonBase closeButton;

		public float refillSpacing;

		public CreaturesShopUnitSlot refillSlotPrototype;

		public Transform refillSlots;

		public PPTextMesh infoLabel;

		[NonSerialized]
		public ShopEventBase shopEvent;

		[NonSerialized]
		public InfoCreature[] creatures;

		protected override void OnConfigure()
		{
			// With four or more creatures, the background is scaled to 2×1.5 and the first child
			// and close button move 98 units right to fit the wider row.
			if (this.creatures != null && this.creatures.Length >= 4)
			{
				base.GetComponent<PPSprite>().scale = new Vector2(2f, 1.5f);
				base.transform.GetChild(0).localPosition += new Vector3(98f, 0f, 0f);
				this.closeButton.transform.localPosition += new Vector3(98f, 0f, 0f);
			}
			this.closeButton.Tap = delegate(PPButtonBase b)
			{
				this.shopEvent.RefreshState();
				this.Close();
			};
			// Sets the label before the early return, so it is set even when there are no
			// creatures.
			this.OnChangeStateShop();
			if (this.creatures == null || this.creatures.Length == 0)
			{
				return;
			}
			Vector3 vector = Vector3.zero;
			// The first slot starts half the row width left of centre. With 3 creatures and
			// spacing 100, slots sit at x = -100, 0 and 100.
			vector.x = -0.5f * this.refillSpacing * (float)(this.creatures.Length - 1);
			for (int i = 0; i < this.creatures.Length; i++)
			{
				CreaturesShopUnitSlot creaturesShopUnitSlot = UnityEngine.Object.Instantiate<CreaturesShopUnitSlot>(this.refillSlotPrototype);
				Utilities.AttachTo(creaturesShopUnitSlot.transform, this.refillSlots, vector);
				creaturesShopUnitSlot.Configure(this.creatures[i], this.shopEvent);
				creaturesShopUnitSlot.OnChangeStateShop = new Action(this.OnChangeStateShop);
				vector.x += this.refillSpacing;
			}
		}

		public void OnChangeStateShop()
		{
			if (this.shopEvent != null && this.shopEvent.isEmptyShop())
			{
				this.infoLabel.text = Localization.GetMessage("CreaturesShopPopup.UnitsSold");
			}
			else
			{
				this.infoLabel.text = Localization.GetMessage("CreaturesShopPopup.CommonBottomText2");
			}
		}
	}
}
