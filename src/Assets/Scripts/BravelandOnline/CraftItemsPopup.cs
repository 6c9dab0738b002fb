/*
 * Lists the crafting recipes of one category as a scrollable column of entries, with tab buttons
 * to switch category. Each tab tap sets type, highlights the tab and calls SetType. SetType clears
 * the slot containers, sorts the recipe list and trims it against the player's level, creates one
 * entry per remaining recipe, then calls OrganizeItems. OrganizeItems places the entries from
 * _startIndex onward into the fixed slots under itemsContainer and parks the rest, hidden, under
 * itemsParent; the scroll buttons move _startIndex and call it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BravelandOnline.Core;
using RalteNex;


namespace BravelandOnline
{
	public class CraftItemsPopup : Popup
	{
		[NonSerialized]
		public CraftingRecipeType type = CraftingRecipeType.Weapon;
		
		public CraftItemsPopupItem itemPrototype;
		public Transform itemsContainer;
		public PPButtonBase okButton;
		public Transform itemsParent;
		public PPButtonBase upButton;
		public PPButtonBase downButton;
		public PPButtonBase weaponButton;
		public PPButtonBase armorButton;
		public PPButtonBase beltButton;
		public PPButtonBase bootsButton;
		public PPButtonBase amuletsButton;
		public PPButtonBase itemsButton;
		public PPButtonBase helpButton;
		public InformationAmuletPopup infoAmuletPopupPrototype;

		protected List<CraftItemsPopupItem> _items;
		protected int _startIndex;

		
		//---------------------------------------------------------------------
		protected override void OnPreConfigure()
		{
			Player.current.onCraftPopupOpen.Fire( Player.current );
		}

		//---------------------------------------------------------------------
		protected override void OnConfigure()
		{
			// Moves the popup to a fixed offset and keeps its depth (z).
			transform.localPosition = new Vector3( 10, -10, transform.localPosition.z );
			SetType();
		}

		//---------------------------------------------------------------------
		void SetType()
		{
			_startIndex = 0;

			// Clears the first three slot containers; GetChild requires itemsContainer to have at
			// least three children whenever it has any. Destroy is deferred to the end of the
			// frame, so childCount does not shrink inside this loop.
			for (int containerIndex = 0; containerIndex < 3; containerIndex++)
			{
                if (itemsContainer.childCount == 0)
                {
                    continue;
                }

                var container = itemsContainer.GetChild(containerIndex);
				if (container.childCount == 0)
				{
					continue;
				}

				for (int childrenIndex = 0; childrenIndex < container.childCount; childrenIndex++)
				{
					GameObject.Destroy(container.GetChild(childrenIndex).gameObject);
				}
			}

			Player player = Player.current;

			helpButton.IsEnabled = type == CraftingRecipeType.Amulet;

			// The default order takes minLevel first, then currency. Amulets are ordered by
			// currency, then minLevel, then cost value, nested through Utilities.IfZero.
			Comparison<CraftingRecipe> comparison = ( a, b ) =>
				Utilities.IfZero( a.minLevel.CompareTo( b.minLevel ), (int)a.cost.currency - (int)b.cost.currency );
			
			if ( type == CraftingRecipeType.Amulet )
				comparison = ( a, b ) =>
					Utilities.IfZero( (int)a.cost.currency - (int)b.cost.currency, Utilities.IfZero( a.minLevel.CompareTo( b.minLevel ), a.cost.value.CompareTo( b.cost.value ) ) );
			
			var recipes = CraftingRecipe.FindFilterSort( type, null, comparison );

			int showMaxLevel = -1;
			
			// Keeps every unlocked recipe. Of the locked ones, it keeps only the run that shares
			// the first locked level, and only if that level is within GetMaxLevel; everything
			// from the first other recipe onward is cut. Example: with player level 5, max 10 and
			// levels 3,5,7,7,8, the list keeps 3,5,7,7 and drops 8. The cut depends on the sort
			// order, because later recipes are dropped whatever their level.
			foreach ( var recipe in recipes )
			{
				int minLevel = recipe.minLevel;
				
				if ( minLevel <= player.level )
					continue;

				if ( minLevel <= player.GetMaxLevel() && ( showMaxLevel < 0 || minLevel == showMaxLevel ) )
				{
					showMaxLevel = minLevel;
					continue;
				}
				
				// Breaking right after RemoveRange keeps the foreach from advancing over the
				// changed list, which would throw.
				recipes.RemoveRange( recipes.IndexOf( recipe ), recipes.Count - recipes.IndexOf( recipe ) );
				
				break;
			}
			
			_items = new List<CraftItemsPopupItem>( recipes.Count );
			
			for ( int i = 0; i < recipes.Count; i++ )
			{
				var r = recipes[ i ];
				
				// Each entry starts under itemsParent. Its itemId is its index in the sorted list,
				// and its opacity controller is linked to the popup's.
				var item = Instantiate( itemPrototype );
				item.itemsPopup = this;
				item.itemId = i;
				item.transform.parent = itemsParent;
				item.opacityController.opacityController = opacityController;
				item.Configure( r );
				item.gameObject.SetActive( true );
				_items.Add( item );
			}
			
			OrganizeItems();
		}

		//---------------------------------------------------------------------
		protected override void OnOpen()
		{
			SetTabsOpacity(type);
			okButton.Tap = CloseHandler;
			upButton.Tap = OnScrollTap;
			downButton.Tap = OnScrollTap;
			weaponButton.Tap = t =>
			{
				type = CraftingRecipeType.Weapon;
				SetTabsOpacity(type);
				SetType();
			};
			armorButton.Tap = t =>
			{
				type = CraftingRecipeType.Armor;
				SetTabsOpacity(type);
				SetType();
			};
			beltButton.Tap = t =>
			{
				type = CraftingRecipeType.Belt;
				SetTabsOpacity(type);
				SetType();
			};
			bootsButton.Tap = t =>
			{
				type = CraftingRecipeType.Boots;
				SetTabsOpacity(type);
				SetType();
			};
			amuletsButton.Tap = t =>
			{
				type = CraftingRecipeType.Amulet;
				SetTabsOpacity(type);
				SetType();
			};
			itemsButton.Tap = t =>
			{
				type = CraftingRecipeType.ItemResource;
				SetTabsOpacity(type);
				SetType();
			};
			// The help tab acts only on the amulet category, and SetType enables helpButton only
			// for that type.
			helpButton.Tap = t =>
			{
				if ( type == CraftingRecipeType.Amulet )
				{
					Spawn( infoAmuletPopupPrototype );
				}
			};
		}

		//---------------------------------------------------------------------
		void SetOpacity( PPButtonBase b )
		{
			// Each tab needs a child named Selected with a PPSprite; every highlight is hidden and
			// then only the given tab's is shown.
			weaponButton.transform.FindChild( "Selected" ).GetComponent<PPSprite>().opacity = 0;
			armorButton.transform.FindChild( "Selected" ).GetComponent<PPSprite>().opacity = 0;
			beltButton.transform.FindChild( "Selected" ).GetComponent<PPSprite>().opacity = 0;
			bootsButton.transform.FindChild( "Selected" ).GetComponent<PPSprite>().opacity = 0;
			itemsButton.transform.FindChild( "Selected" ).GetComponent<PPSprite>().opacity = 0;
			amuletsButton.transform.FindChild( "Selected" ).GetComponent<PPSprite>().opacity = 0;
			
			b.transform.FindChild( "Selected" ).GetComponent<PPSprite>().opacity = 1;
		}

		//---------------------------------------------------------------------
		void SetTabsOpacity( CraftingRecipeType t )
		{
			if ( t == CraftingRecipeType.Weapon )
				SetOpacity( weaponButton );

			if ( t == CraftingRecipeType.Armor )
				SetOpacity( armorButton );
			
			if ( t == CraftingRecipeType.Belt )
				SetOpacity( beltButton );
			
			if ( t == CraftingRecipeType.Boots )
				SetOpacity( bootsButton );
			
			if ( t == CraftingRecipeType.ItemResource )
				SetOpacity( itemsButton );
			
			if ( t == CraftingRecipeType.Amulet )
				SetOpacity( amuletsButton );
		}
		
		//---------------------------------------------------------------------
		void OrganizeItems()
		{
			// Scroll window: with 7 entries and 3 slots, maxStartIndex is 4, so _startIndex is
			// clamped to 0..4 and entry i shows in slot i - _startIndex. With no more entries than
			// slots it is 0, which disables both scroll buttons.
			int maxStartIndex = Mathf.Max( 0, _items.Count - itemsContainer.childCount );
			_startIndex = Mathf.Clamp( _startIndex, 0, maxStartIndex );

			upButton.IsEnabled = _startIndex > 0;
			downButton.IsEnabled = _startIndex < maxStartIndex;
			for ( int i = 0; i < _items.Count; i++ )
			{
				var item = _items[ i ];
				int displayIndex = i - _startIndex;
				if ( displayIndex >= 0 && displayIndex < itemsContainer.childCount )
				{
					item.transform.parent = itemsContainer.GetChild( displayIndex );
					item.transform.localPosition = Vector3.zero;
					item.opacityController.opacity = 1;
				}
				else
				{
					// Entries outside the window go back to itemsParent and are hidden by zero
					// opacity.
					item.transform.parent = itemsParent;
					item.opacityController.opacity = 0;
				}
			}
		}

		//---------------------------------------------------------------------
		void OnScrollTap( PPButtonBase button )
		{
			// The step comes from the button's Index, so one handler serves both scroll buttons,
			// and OrganizeItems clamps any overshoot.
			_startIndex += button.Index;
			OrganizeItems();
		}
	}
}
