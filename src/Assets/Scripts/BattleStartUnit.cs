/*
 * Shows one slot's creature icon and passes taps to selected; the owning panel assigns index and
 * selected.
 */
using System;
using UnityEngine;
using RalteNex;

using BravelandOnline.Core;

namespace BravelandOnline
{
	public class BattleStartUnit : MonoBehaviour
	{
		public PPOpacityController opacityController;
		public PPSprite icon;
		public PPSpriteButton button;

		[NonSerialized]
		public int index;

		public Action<BattleStartUnit> selected;

		/// <summary>
		/// Both branches set input and tap the same way; only with a creature is the bundle
		/// changed, otherwise just the sprite name is set to string.Empty.
		/// </summary>
		public virtual void Set( CreatureMetadata creature, int count, bool clickable )
		{
			if( creature )
			{
				button.ShouldReceiveInput = clickable;
				button.Tap = clickable ? OnTap : (Action<PPButtonBase>)null;
				icon.ChangeBundle( creature.iconSpriteBundle );
				icon.Play( creature.iconSprite );
			}
			else
			{
				button.ShouldReceiveInput = clickable;
				button.Tap = clickable ? OnTap : (Action<PPButtonBase>)null;
				icon.Play( string.Empty );
			}
		}

		protected void OnTap( PPButtonBase b )
		{
			if( selected != null )
			{
				selected( this );
			}
		}
	}
}
