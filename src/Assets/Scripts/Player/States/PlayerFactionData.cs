/*
 * Holds one faction's state for the player: whether its hero is bought and activated, which skins
 * are owned, and which skin is current. Buying goes through a diamond confirmation prompt.
 * Activation runs only once; it grants the hero ability and starting spell if the faction is
 * bought, then the faction's common skin, and, for four factions, a starting army. Skin ids are
 * read from and written to JSON arrays. Outside code sees the skin list only through a read-only
 * view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public class PlayerFactionData
    {
        /// <summary>
        /// Suffix added to the faction name to form its default skin id; for example, faction Orcs
        /// gives "OrcsCommon".
        /// </summary>
        public const string skinIdBase = "Common";

        public CreatureFaction faction;
        /// <summary>
        /// Owned skin class names in the order they were added. Only AddSkin and SkinsFromJson
        /// change this list.
        /// </summary>
        List<string> _skinsId = new List<string>();
        public string currentSkinId;
        /// <summary>
        /// A read-only wrapper over _skinsId, so it reflects every later addition without being
        /// rebuilt.
        /// </summary>
        public ReadOnlyCollection<string> skinsIdReadOnly;
        public bool isBought;
        public bool isActivated;

        /// <summary>
        /// Constructor for a fresh state. A faction whose table cost is zero starts out bought, and
        /// no current skin is set until the first AddSkin.
        /// </summary>
        public PlayerFactionData( CreatureFaction faction )
        {
            this.faction = faction;
            this.skinsIdReadOnly = _skinsId.AsReadOnly();

            if( this.diamondCost == 0 )
                this.isBought = true;
            else
                this.isBought = false;

            this.isActivated = false;
        }

        /// <summary>
        /// Constructor for restoring saved state. The skin list starts empty and must be filled
        /// separately, for example from JSON.
        /// </summary>
        public PlayerFactionData( CreatureFaction faction, string skinId, bool isBougth, bool isActivated )
        {
            this.faction = faction;
            this.currentSkinId = skinId;
            this.skinsIdReadOnly = _skinsId.AsReadOnly();
            this.isBought = isBougth;
            this.isActivated = isActivated;
        }

        /// <summary>
        /// Read from the faction table on every access; the numeric value of the faction enum
        /// selects the row.
        /// </summary>
        public int diamondCost { get { return Tables.Factions[ (int)faction ].diamondCost; } }

        public override string ToString()
        {
            return faction.ToString();
        }

        /// <summary>
        /// Runs at most once per faction. Spells are granted only when the faction is bought, but
        /// the common skin and the starting units are granted either way.
        /// </summary>
        public void Activate()
        {
            if( isActivated )
                return;

            if( isBought )
            {
                var id = Tables.Factions[ (int)faction ].heroAbility.id;

                // A spell is added only when the player does not already have it, so repeated
                // grants never stack.
                if( !string.IsNullOrEmpty( id ) && GlobalSingleton<Player>.current.GetAvailableSpellNew( id ) == null )
                    GlobalSingleton<Player>.current.AddSpellNew( id, 1 );

                id = Tables.Factions[ (int)faction ].startSpell;

                if( !string.IsNullOrEmpty( id ) && GlobalSingleton<Player>.current.GetAvailableSpellNew( id ) == null )
                    GlobalSingleton<Player>.current.AddSpellNew( id, 1 );
            }

            GlobalSingleton<Player>.current.AddSkin( SkinMetadata.Find( faction.ToString() + skinIdBase ) );

            // Only Rogues, Academy, Orcs and Undead receive starting units here; any other faction
            // gets none.
            if( faction == CreatureFaction.Rogues )
            {
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "Peon" ), 20, false );
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "ArcherVagabond" ), 10, false );
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "Bandit" ), 5, false );
            }

            if( faction == CreatureFaction.Academy )
            {
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "Student" ), 18, false );
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "Pyromancer" ), 14, false );
            }

            if( faction == CreatureFaction.Orcs )
            {
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "GoblinSling" ), 25, false );
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "Goblin" ), 25, false );
            }

            if( faction == CreatureFaction.Undead )
            {
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "Skeleton" ), 30, false );
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "SkeletonArcher" ), 25, false );
                GlobalSingleton<Player>.current.AddUnits( CreatureMetadata.Find( "Zombie" ), 18, false );
            }

            // Set last so that later calls return at the first check.
            isActivated = true;
        }

        /// <summary>
        /// If the faction is already bought, onBuy runs at once. Otherwise a price prompt is shown,
        /// and onBuy runs only after the player confirms and the diamonds are actually spent.
        /// Declining does nothing and never calls onBuy.
        /// </summary>
        public void BuyHero( Action onBuy )
        {
            if( isBought )
            {
                if( onBuy != null )
                    onBuy();

                return;
            }

            // The price count chooses among the three diamond word forms passed to PPText.Decline.
            var m = string.Format( Localization.GetMessage("Player.GetHeroFor"), diamondCost, PPText.Decline( diamondCost, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural") ) );
            var pop = PromptPopup.Create( m, 1.0f, 1.0f );
            pop.onResult = p =>
            {
                if( p.result == PromptPopupResult.Yes )
                {
                    // If the diamonds cannot be spent, the not-enough popup is shown and the state
                    // is left unchanged.
                    if ( !GlobalSingleton<Player>.current.SpendDiamonds( diamondCost, "Faction", faction.ToString() ) )
                    {
                        DiamondShopPopup.ShowNotEnough();
                        return;
                    }

                    // Grants the same spells as Activate, so a faction activated before it was
                    // bought still receives its hero ability and starting spell here.
                    var id = Tables.Factions[ (int)faction ].heroAbility.id;

                    if( !string.IsNullOrEmpty( id ) && GlobalSingleton<Player>.current.GetAvailableSpellNew( id ) == null )
                        GlobalSingleton<Player>.current.AddSpellNew( id, 1 );

                    id = Tables.Factions[ (int)faction ].startSpell;

                    if( !string.IsNullOrEmpty( id ) && GlobalSingleton<Player>.current.GetAvailableSpellNew( id ) == null )
                        GlobalSingleton<Player>.current.AddSpellNew( id, 1 );

                    // The diamond change is logged as a negative number; for a cost of 50 the log
                    // records -50.
                    GlobalSingleton<Player>.current.LogAction( "faction.unlock", new JObject( 2 ){
                        { "faction", faction.ToString() },
                        { "diamonds", -diamondCost }
                    });

                    // Marked bought before the event fires and the callback runs, so listeners
                    // already see the bought state.
                    isBought = true;
                    GlobalSingleton<Player>.current.onBuyHero.Fire( GlobalSingleton<Player>.current );

                    if( onBuy != null )
                        onBuy();
                }
            };
        }

        /// <summary>
        /// Loads "SpriteBundles/&lt;baseName&gt;-&lt;faction&gt;" from Resources; for example,
        /// "Banner" with Orcs gives "SpriteBundles/Banner-Orcs". An empty base name returns null,
        /// and so does a missing asset.
        /// </summary>
        public PPSpriteBundle GetSpriteBundle( string baseName )
        {
            if( string.IsNullOrEmpty(baseName) )
                return null;

            var name = baseName + "-" + faction.ToString();
            var bundle = UnityEngine.Resources.Load<PPSpriteBundle>( "SpriteBundles/" + name );

            return bundle;
        }

        /// <summary>
        /// Reads skin ids from a JSON array into _skinsId. The converter rejects entries that are
        /// not strings, that are empty, or that name no known skin.
        /// </summary>
        internal void SkinsFromJson( JArray j )
        {
            j.Fill( _skinsId, (JValue _x, out string _y) =>
            {
                _y = null;

                if( _x.ValueType != JValueType.String )
                    return false;

                string str = _x.String();

                if( string.IsNullOrEmpty(str) || !SkinMetadata.Find(str) )
                    return false;

                _y = str;
                return true;
            } );
        }

        /// <summary>
        /// Writes the owned skin ids in list order, so a save and reload keeps their order.
        /// </summary>
        internal JValue SkinsToJson()
        {
            var j = new JArray( _skinsId.Count );

            for( int i = 0; i < _skinsId.Count; i++ ) 
                j.Add( _skinsId[i] );

            return j;
        }

        /// <summary>
        /// Matches by class name; a null skin is never owned.
        /// </summary>
        public bool HasSkin( SkinMetadata skin )
        {
            if( skin == null )
                return false;

            var i = 0;
            var c = _skinsId.Count;

            for (; i < c; i++) 
            {
                if (_skinsId [i] == skin.className)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false for null or for a skin already owned, so the list holds no duplicates. The
        /// first skin added becomes the current one when none is set.
        /// </summary>
        public bool AddSkin( SkinMetadata skin )
        {
            if( skin == null )
                return false;

            if (!HasSkin (skin)) 
            {
                if( string.IsNullOrEmpty( currentSkinId ) )
                    currentSkinId = skin.className;

                _skinsId.Add (skin.className);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only an owned skin can be selected; a null or unowned skin leaves the current skin
        /// unchanged.
        /// </summary>
        public void ChangeSkin( SkinMetadata skin )
        {
            if (!HasSkin (skin))
                return;

            currentSkinId = skin.className;
        }
    }
}
