/*
 * Shows a currency icon and a number in a horizontally laid-out row, and runs the layout again
 * after every change.
 */
using UnityEngine;
using BravelandOnline.Core;


namespace BravelandOnline
{
	[RequireComponent( typeof( PPAutoHorizontalLayout ) )]
	public class CostGroup : MonoBehaviour
	{
		public PPSprite icon;
		public PPTextMesh label;
		
		PPAutoHorizontalLayout _layout;
		
		//---------------------------------------------------------------------
		void Awake()
		{
			_layout = GetComponent<PPAutoHorizontalLayout>();
		}

		//---------------------------------------------------------------------
		public void Set( int value )
		{
			label.text = value.ToString();
			
			// _layout stays null until Awake runs, so a Set call made before that only updates the
			// text.
			if ( _layout )
				_layout.Layout();
		}

		//---------------------------------------------------------------------
		public void Set( GameCost cost )
		{
			if ( icon )
			{
				switch ( cost.currency )
				{
					// Any currency other than Diamonds shows the coin sprite.
					default:
						icon.Play( "coin" );
						break;

					case GameCurrency.Diamonds:
						icon.Play( "diamond" );
						break;
				}
			}
			
			label.text = cost.value.ToString();
			
			if ( _layout )
				_layout.Layout();
		}
	}
}
