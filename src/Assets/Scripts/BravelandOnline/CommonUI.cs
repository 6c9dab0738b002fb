/*
 * Serves as a shared store of UI assets and palette colours and as a factory for common popups.
 * The static current property loads the CommonUI prefab from Resources and caches it, and callers
 * read the serialized sprite bundle, popup prototypes and colours through it. Each Make method
 * spawns a copy of a prototype through Popup.Spawn, casts it to the concrete popup type and copies
 * its arguments onto the new popup's fields. Most of them then activate the popup before returning
 * it. MakeInvalidVersionPopup instead builds a prompt whose Yes result launches the app update.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

using RalteNex;

using BravelandOnline.Core;


namespace BravelandOnline
{
	public class CommonUI : MonoBehaviour
	{
		
		
		/// <summary>
		/// Cached result of current; it holds the asset loaded from Resources, not a scene
		/// instance.
		/// </summary>
		private static CommonUI _current;

		[SerializeField]
		private PPSpriteBundle _commonUIBundle;

		/// <summary>
		/// FormerlySerializedAs lets assets saved under the old field name keep their assigned
		/// value after the rename.
		/// </summary>
		[SerializeField, FormerlySerializedAs( "unitInfoFullPopupPrototype" )]
		private UnitInfoFullPopup _unitInfoFullPopupPrototype;

		[SerializeField, FormerlySerializedAs( "infoPopupPrototype" )]
		private InfoPopup _infoPopupPrototype; 

		[SerializeField]
		private ItemInfoPopup _itemInfoPopupPrototype;

		[SerializeField]
		private ItemAccessoryInfoPopup _itemAmuletInfoPopupPrototype;

		[SerializeField]
		private CraftAmuletInfoPopup _craftAmuletInfoPopupPrototype;

		[SerializeField]
		private ItemConversionPopup _itemConversionPopupPrototype;

		[SerializeField]
		private LevelUpPopup _levelUpPopupPrototype;

		[SerializeField]
		private Shop2ChestResultPopup _chestResultPopupPrototype;

		[SerializeField]
		private Shop2Popup _shop2PopupPrototype;

		/// <summary>
		/// Palette colours set on the prefab in the inspector and exposed through the getter-only
		/// properties below.
		/// </summary>
		[SerializeField, FormerlySerializedAs( "positiveColor" )]
		private Color _positiveColor;

		[SerializeField, FormerlySerializedAs( "negativeColor" )]
		private Color _negativeColor;

		[SerializeField]
		private Color _positiveLightColor;

		[SerializeField]
		private Color _negativeLightColor;

		[SerializeField, FormerlySerializedAs( "uiLightColor" )]
		private Color _uiLightColor;

		[SerializeField, FormerlySerializedAs( "uiDarkColor" )]
		private Color _uiDarkColor;

		[SerializeField]
		private Color _uiLightGrayColor;

		[SerializeField]
		private Color _uiDarkGrayColor;

		[SerializeField]
		private Color _goldColor;

		[SerializeField]
		private Color _lightGoldColor;

		[SerializeField]
		private Color _diamondsColor;

		[SerializeField]
		private Color _rareColor;

		[SerializeField]
		private Color _rareRefillColor;

		[SerializeField]
		private Color _eliteColor;
		
		[SerializeField]
		private Color _legendaryColor;
		
		[SerializeField]
		private Color _orangeColor;
		
		[SerializeField]
		private Color _darkOrangeColor;
		
		[SerializeField]
		private Color _playerFieldColor;
		
		[SerializeField]
		private Color _whiteColor;

		
		
		
		
		
		public static CommonUI current
		{
			get
			{
				CommonUI res;

				// Unity's bool conversion of _current is false both for null and for a destroyed
				// object, so either case triggers a reload. If Resources.Load finds nothing it
				// returns null, which is cached, so the next access tries to load again instead of
				// failing here.
				if ( _current )
					res = _current;
				else
				{
					// Resources.Load returns the prefab asset itself; nothing is instantiated, so
					// every value is read straight from the asset.
					res = Resources.Load<CommonUI>( "Prefabs/CommonUI" );
					_current = res;
				}

				return res;
			}
		}

		//---------------------------------------------------------------------
		public PPSpriteBundle commonUIBundle
		{
			get
			{
				return _commonUIBundle;
			}
		}

		//---------------------------------------------------------------------
		public Color positiveColor
		{
			get
			{
				return _positiveColor;
			}
		}

		//---------------------------------------------------------------------
		public Color negativeColor
		{
			get
			{
				return _negativeColor;
			}
		}

		//---------------------------------------------------------------------
		public Color positiveLightColor
		{
			get
			{
				return _positiveLightColor;
			}
		}

		//---------------------------------------------------------------------
		public Color negativeLightColor
		{
			get
			{
				return _negativeLightColor;
			}
		}

		//---------------------------------------------------------------------
		public Color uiDarkColor
		{
			get
			{
				return _uiDarkColor;
			}
		}

		//---------------------------------------------------------------------
		public Color uiLightColor
		{
			get
			{
				return _uiLightColor;
			}
		}

		//---------------------------------------------------------------------
		public Color uiLightGrayColor
		{
			get
			{
				return _uiLightGrayColor;
			}
		}

		//---------------------------------------------------------------------
		public Color uiDarkGrayColor
		{
			get
			{
				return _uiDarkGrayColor;
			}
		}

		//---------------------------------------------------------------------
		public Color goldColor
		{
			get
			{
				return _goldColor;
			}
		}

		//---------------------------------------------------------------------
		public Color lightGoldColor
		{
			get
			{
				return _lightGoldColor;
			}
		}

		//---------------------------------------------------------------------
		public Color diamondsColor
		{
			get
			{
				return _diamondsColor;
			}
		}

		//---------------------------------------------------------------------
		public Color rareColor
		{
			get
			{
				return _rareColor;
			}
		}

		//---------------------------------------------------------------------
		public Color rareRefillColor
		{
			get
			{
				return _rareRefillColor;
			}
		}

		//---------------------------------------------------------------------
		public Color eliteColor
		{
			get
			{
				return _eliteColor;
			}
		}

		//---------------------------------------------------------------------
		public Color legendaryColor
		{
			get
			{
				return _legendaryColor;
			}
		}

		//---------------------------------------------------------------------
		public Color orangeColor
		{
			get
			{
				return _orangeColor;
			}
		}

		//---------------------------------------------------------------------
		public Color darkOrangeColor
		{
			get
			{
				return _darkOrangeColor;
			}
		}

		//---------------------------------------------------------------------
		public Color playerFieldColor
		{
			get
			{
				return _playerFieldColor;
			}
		}

		//---------------------------------------------------------------------
		public Color whiteColor
		{
			get
			{
				return _whiteColor;
			}
		}

		
			
		/// <summary>
		/// Shared builder for the info-popup overloads below: it spawns a copy of
		/// _infoPopupPrototype and assigns every display field, so each public overload only
		/// decides which fields are filled and which get null or empty strings. The popup is
		/// activated only after all fields are set.
		/// </summary>
		private InfoPopup MakeInfoPopupInternal( string title, string description, PPSpriteBundle iconSpriteBundle, string iconSprite,
			string comment, string costMana, string iconMana, string swfAsset, string swfAssetClip )
		{
			var popup = (InfoPopup)Popup.Spawn( _infoPopupPrototype );
		
			popup.title = title;
			popup.comment = comment;
			popup.description = description;
			popup.iconSpriteBundle = iconSpriteBundle;
			popup.iconSprite = iconSprite;
			popup.costMana = costMana;
			popup.iconMana = iconMana;
			popup.creatureSwf = swfAsset;
			popup.assetName = swfAssetClip;
			popup.gameObject.SetActive( true );

			return popup;
		}

		//---------------------------------------------------------------------
		public InfoPopup MakeInfoPopup( string title, string description, PPSpriteBundle iconSpriteBundle, string iconSprite,
			string comment = "" )
		{
			// Sprite-icon variant: mana cost and mana icon are null and both swf fields are empty;
			// a null comment becomes an empty string.
			return MakeInfoPopupInternal( title, description, iconSpriteBundle, iconSprite, comment ?? String.Empty, null, null, String.Empty, String.Empty );
		}

		//---------------------------------------------------------------------
		public InfoPopup MakeInfoPopup( string title, string description, string swfAsset, string swfAssetClip )
		{
			// Animated variant: no sprite bundle, empty sprite and comment, and the swf asset and
			// clip are shown instead.
			return MakeInfoPopupInternal( title, description, null, String.Empty, string.Empty, null, null, swfAsset, swfAssetClip );
		}

		//---------------------------------------------------------------------
		public InfoPopup MakeSpellInfoPopup( string title, string description, PPSpriteBundle iconSpriteBundle, string iconSprite,
			string comment, int manaCost, string manaIcon = null )
		{
			// A zero mana cost becomes an empty string rather than "0", while manaCost 3 gives
			// "3". Unlike the sprite overload, the swf fields are null here, not empty.
			return MakeInfoPopupInternal( title, description, iconSpriteBundle, iconSprite, comment ?? String.Empty,
				manaCost != 0 ? manaCost.ToString() : String.Empty, manaIcon, null, null );
		}

		//---------------------------------------------------------------------
		public ItemInfoPopup MakeItemInfoPopup( IPlayerItemData itemData, Item item, int itemLevel, bool onlyBaseEffect = true )
		{
			var popup = (ItemInfoPopup)Popup.Spawn( _itemInfoPopupPrototype );
			popup.itemData = itemData;
			popup.item = item;
			popup.itemLevel = itemLevel;
			popup.onlyBaseEffect = onlyBaseEffect;
			popup.gameObject.SetActive( true );
		
			return popup;
		}
		
		//---------------------------------------------------------------------
		public ItemAccessoryInfoPopup MakeItemAccessoryInfoPopup( IPlayerItemData itemData, Item item, int itemLevel, bool showPartical = false, int minLevel = 0 )
		{
			// showPartical is copied to showParticle and minLevel to startLevelShow, so the
			// parameter names differ from the popup fields.
			var popup = (ItemAccessoryInfoPopup)Popup.Spawn( _itemAmuletInfoPopupPrototype );
			popup.itemData = itemData;
			popup.item = item;
			popup.itemLevel = itemLevel;
			popup.startLevelShow = minLevel;
			popup.showParticle = showPartical;
			popup.gameObject.SetActive( true );
		
			return popup;
		}
		
		//---------------------------------------------------------------------
		public CraftAmuletInfoPopup MakeCraftAmuletInfoPopup( Item item, int itemLevelCraft, int itemLevelResult )
		{
			var popup = (CraftAmuletInfoPopup)Popup.Spawn( _craftAmuletInfoPopupPrototype );
			popup.item = item;
			popup.itemLevelCraft = itemLevelCraft;
			popup.itemLevelResult = itemLevelResult;
			popup.gameObject.SetActive( true );
		
			return popup;
		}

		//---------------------------------------------------------------------
		public ItemConversionPopup MakeItemConversionPopup( Item item, int itemLevel, CraftingRecipe recipe )
		{
			var popup = (ItemConversionPopup)Popup.Spawn( _itemConversionPopupPrototype );
			popup.item = item;
			popup.itemLevel = itemLevel;
			popup.recipe = recipe;
			popup.gameObject.SetActive( true );
		
			return popup;
		}

		//---------------------------------------------------------------------
		public Color? GetRarenessColor( CreatureRareness rarity, bool darkOnLight = true )
		{
			// Rare picks between two colours by darkOnLight: true, the default, gives
			// rareRefillColor and false gives rareColor. Elite and Legend have one colour each,
			// and any other rarity returns null, leaving the choice of colour to the caller.
			switch ( rarity )
			{
				case CreatureRareness.Rare:
					return darkOnLight == true ? rareRefillColor : rareColor;
			
				case CreatureRareness.Elite:
					return eliteColor;
			
				case CreatureRareness.Legend:
					return legendaryColor;
			}
		
			return null;
		}

		//---------------------------------------------------------------------
		public UnitInfoShortPopup MakeUnitInfoPopup( CreatureMetadata creatureMetadata )
		{
			// The full-info prototype is spawned, but the method returns it typed as
			// UnitInfoShortPopup, so callers only see that type's members.
			var popup = (UnitInfoFullPopup) Popup.Spawn( _unitInfoFullPopupPrototype );
			popup.creature = creatureMetadata;
			popup.gameObject.SetActive( true );

			return popup;
		}

		//---------------------------------------------------------------------
		public LevelUpPopup MakeLevelUpPopup()
		{
			// This and the next two factories return the spawned popup without calling SetActive,
			// unlike the info factories above.
			return (LevelUpPopup) Popup.Spawn( _levelUpPopupPrototype );
		}

		//---------------------------------------------------------------------
		public Shop2ChestResultPopup MakeChestResultPopup( List<ChestResult> results, ChestResultType type )
		{
			var popup = (Shop2ChestResultPopup) Popup.Spawn( _chestResultPopupPrototype );
			popup.results = results;
			popup.type = type;
			return popup;
		}

		public Shop2Popup MakeShop2Popup()
		{
			var popup = (Shop2Popup)Popup.Spawn( _shop2PopupPrototype );
			return popup;
		}

		//---------------------------------------------------------------------
		public Popup MakeInvalidVersionPopup( string message = null, Action onClose = null )
		{
			// A message that IsNullOrWhiteSpace reports as blank is replaced by the localized
			// update text. When that first test fails, the assignment inside the second test trims
			// the message in place, so the later steps work on the trimmed text.
			if ( message.IsNullOrWhiteSpace() == true || (message = message.Trim()) == String.Empty )
				message = Localization.GetMessage( "CommonUI.UpdateApp" );
			
			// A full stop is added only when the last character is not punctuation: "Update
			// required" becomes "Update required." while "Update now!" stays as is. The localized
			// call to action is then appended after a space.
			if ( char.IsPunctuation( message, message.Length - 1 ) == false )
				message += ".";
			
			message = message + " " + Localization.GetMessage( "Common.DoItNow" );

			var popup = PromptPopup.Create( message, 1f, 1f );
			// onClose runs for every result, and when the answer is Yes it runs after
			// LaunchUpdate.
			popup.onResult = ( p ) =>
			{
				if ( p.result == PromptPopupResult.Yes )
					UpdateGameScreen.LaunchUpdate();

				onClose?.Invoke();
			};

			return popup;
		}
	}
}
