/*
 * A single diamond pack button. Configure copies an available product's id, total amount and price
 * text into the slot, picks a crystal sprite by index, and stores the handler that receives the id
 * on tap. For an unavailable product nothing is set, so id stays null.
 */
using UnityEngine;
using System;
using RalteNex;
using LitJson;

namespace BravelandOnline
{
	public class DiamondShopSlot : MonoBehaviour
	{
		public PPOpacityController opacityController;

		public PPButtonBase buyButton;
		
		public PPTextMesh goldLabel;
		
		public PPTextMesh priceLabel;
		
		public PPSprite image;
		
		public string id
		{
			get;
			private set;
		}
		
		/// <summary>
		/// index must be 0–5 to fit the tag and offset tables. A larger index throws
		/// IndexOutOfRangeException.
		/// </summary>
		public void Configure(ref IapShowcaseProduct product, Action<string> handler, int index)
		{
			if (product.IsAvailable)
			{
				id = product.Product.Id;
				goldLabel.text = MakeAmountText(product.BaseValue, product.BonusValue);
				priceLabel.text = product.Product.PriceText;
				buyButton.Tap = OnBuy;
				image.Play(_tags[index]);
				image.startOffset = new Vector2(_offsetsX[index], _offsetsY[index]);
				_handler = handler;
			}
		}
		
		/// <summary>
		/// Shows base plus bonus as one number, for example 100 + 20 becomes "120".
		/// </summary>
		private string MakeAmountText(int amount, int bonus)
		{
			return (amount + bonus).ToString();
		}
		
		private void OnBuy(PPButtonBase b)
		{
			if (_handler != null)
				_handler(id);
		}
		
		private Action<string> _handler;

		private string[] _tags = new[] {
			"bh_crystal_1",
			"bh_crystal_2",
			"bh_crystal_3",
			"bh_crystal_4",
			"bh_crystal_5",
			"bh_crystal_6"
		};
		/// <summary>
		/// Entry i of the two offset arrays positions the sprite played from _tags[i].
		/// </summary>
		private float[] _offsetsX = new[] {0f, -6f, -6f, -1f, 0f, 0f};
		private float[] _offsetsY = new[] {0f, -12f, -17f, 0f, 0f, 0f}; 
	}
}
