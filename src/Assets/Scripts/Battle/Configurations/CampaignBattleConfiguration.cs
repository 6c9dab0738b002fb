/*
 * Loads one campaign battle's definition from the bundled "Data/Campaign" JSON resource at
 * construction and then answers the battle framework's per-phase callbacks for it. The constructor
 * keeps the enemy unit list, loot and difficulty factor, and builds a parameter object that
 * StartClanBattle later extends and passes to DuelsMatching. Enemy slots are resolved through a
 * placement table chosen by army size. Awaking the scene may add a spell tutorial and a loot
 * script. Result, start, end and auto-battle hooks zero some gold, write action logs and set flags
 * on the current player. A CPU enemy gets the difficulty factor.
 */
using System;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class CampaignBattleConfiguration : BattleConfiguration
	{
		/// <summary>
		/// _campaign and _battle form the JSON lookup path and the default scene name, and are
		/// written into every log this class produces.
		/// </summary>
		private string _campaign;
		private string _battle;
		/// <summary>
		/// Enemy army as (creature id, count) pairs in JSON order; it stays null when the battle
		/// lists no units, and GetEnemySlot then reports every slot empty.
		/// </summary>
		private KeyValuePair<string, int>[] _units;
		private ItemResourcesConfiguration _loot;
		private float _difficultyFactor;
		/// <summary>
		/// Parameters passed to DuelsMatching by StartClanBattle; the constructor fills them, and
		/// StartClanBattle adds nodeName and eventName just before use.
		/// </summary>
		private JObject _campaignParams;

        public CampaignBattleConfiguration(string campaign, string battle, string customScene, float difficultyFactor)
		{
            // Both keys are required because they form the JSON path below and the default scene
            // name.
            if (String.IsNullOrEmpty (campaign) || String.IsNullOrEmpty (battle))
                throw new Exception ("No campaign or battle provided: " + campaign + ", " + battle);
			_campaign = campaign;
			_battle = battle;
            _difficultyFactor = difficultyFactor;

			var file = Resources.Load<TextAsset> ("Data/Campaign");
			if (file == null)
				throw new Exception ("No campaign data in resources");

			var json = JValue.FromJson (file.text);
			// The battle object sits at campaigns.<campaign>.battles.<battle> in the resource
			// JSON.
			var battleJson = json.Object ("campaigns").Object (campaign).Object ("battles").Object (battle);
			if (battleJson == null)
				throw new Exception ("No battle found: " + campaign + ", " + battle);

            // A non-blank customScene wins; otherwise campaign "c1" and battle "b2" would give the
            // scene "battle.c1.b2".
            scene = (!PPText.IsNullOrWhiteSpace(customScene)) ? customScene : "battle." + campaign + "." + battle;

			_loot = ItemResourcesConfiguration.FromJson (battleJson.Object ("loot"));
			var units = battleJson.Array ("units");
			// An absent or empty units array leaves _units null instead of a zero-length array.
			if (units != null && units.Count > 0) {
				this._units = new KeyValuePair<string, int>[units.Count];
				for (int i=0; i<_units.Length; ++i) {
					var unit = units [i];
					int count = unit.Int ("count");
					this._units [i] = new KeyValuePair<string, int> (unit.String ("id"), count);
				}
			}
            this._campaignParams = new JObject();
            this._campaignParams["campaign"] = this._campaign;
            this._campaignParams["battle"] = this._battle;
            this._campaignParams["difficultyFactor"] = this._difficultyFactor;
            // Stores the units JSON array as read, not the converted _units pairs.
            this._campaignParams["units"] = units;
            // Uses the scene already resolved above, so any custom scene override is what gets
            // sent.
            this._campaignParams["sc"] = scene;
		}

		public override bool isAiBattleAllowed { get { return true; } }

		public override String category { get { return "PvE"; } }

		/// <summary>
		/// Any index that has no placed, valid unit yields an empty slot and false.
		/// </summary>
		public override bool GetEnemySlot (int index, out BattleSlotConfiguration slot)
		{
			if (_units == null) {
				slot = new BattleSlotConfiguration ();
				return false;
			}

			// The placement table row is picked by army size and lists board slot indices in unit
			// order, so the position of index in that row is the unit index; with 3 units, row 2
			// is searched and a match at position 1 selects _units[1].
			int slotIndex = Array.IndexOf (Core.Tables.UnitPlacement [_units.Length - 1], index);
			if (slotIndex < 0 || slotIndex >= _units.Length) {
				slot = new BattleSlotConfiguration ();
				return false;
			}

			KeyValuePair<string, int> unit = _units [slotIndex];
			// Entries with a missing id or a non-positive count are reported as empty slots.
			if (String.IsNullOrEmpty (unit.Key) || unit.Value <= 0) {
				slot = new BattleSlotConfiguration ();
				return false;
			}

			slot = new BattleSlotConfiguration () {
				creature = CreatureMetadata.Find (unit.Key),
				count = unit.Value
			};
			return true;
		}

		public override void ConfigureBattleResult (BattleScene scene)
		{
			ConfigureBattleResultBase (scene, 1.0f, 1.0f);
            // On a loss, players below level 7 neither gain nor lose gold; wins and higher-level
            // players keep the base result.
            if (!BattleResult.win && !(GlobalSingleton<Player>.current.level >= 7))
            {
                BattleResult.goldMinus = 0;
                BattleResult.goldPlus = 0;
            }

			// Platform win/loss events are sent only when the battle was launched from a map node.
			if (!String.IsNullOrEmpty (nodeName)) {
				if (BattleResult.win)
					GlobalSingleton<PlatformExtrasManager>.current.LogWinBattle (_campaign, _battle);
				else
					GlobalSingleton<PlatformExtrasManager>.current.LogLoseBattle (_campaign, _battle);
			}
		}

		public override void GetPossibleItemResources (List<string> target)
		{
			if (_loot == null)
				return;
			
			// Grows the list once up front, so the adds below do not reallocate repeatedly.
			if (target.Capacity < target.Count + _loot.items.Count)
				target.Capacity = target.Count + _loot.items.Count;
			for (int i = 0; i < _loot.items.Count; ++i)
				target.Add (Tables.ItemResources [_loot.items [i].itemResourceIndex].Id);
		}

		public override void AwakeBattleScene (BattleScene scene)
		{
			base.AwakeBattleScene (scene);

			// Runs after the base setup; the tutorial is added only if the scene has none yet.
			AddTutorialSpell (scene);

			if (_loot != null) {
				var component = scene.gameObject.AddComponent<ItemResourcesBattleScript> ();
				component.lootConfig = this._loot;
			}

			// The start event is logged only for battles launched from a map node, as with the
			// result events.
			if (!String.IsNullOrEmpty (nodeName))
				GlobalSingleton<PlatformExtrasManager>.current.LogStartBattle (_campaign, _battle);
		}

		public override void BattleStart (BattleScene scene)
		{
			var log = new JObject (4) {
				{ "campaign", _campaign },
				{ "battle", _battle },
				{ "army", GetPlayerArmyLog () },
			};
			GlobalSingleton<Player>.current.LogAction ("battle.campaign.start", log);
		}

		public override void BattleEnd (BattleScene scene, bool win)
		{
			var log = new JObject (4){
				{ "campaign", _campaign },
				{ "battle", _battle },
			};
			FillBattleEndLog (scene, log);
			GlobalSingleton<Player>.current.LogAction ("battle.campaign.end", log);

			// Flags the current player so the map node is re-checked with the outcome after the
			// battle.
			GlobalSingleton<Player>.current.needCheckNode = true;
			GlobalSingleton<Player>.current.lastBattleWin = win;
		}

		/// <summary>
		/// Fills the caller's log object and returns the action name under which it should be
		/// logged.
		/// </summary>
		public override String FillAutoBattleLog (LitJson.JObject log)
		{
			log ["campaign"] = _campaign;
			log ["battle"] = _battle;
			log ["army"] = GetPlayerArmyLog ();
			return "battle.campaign.auto";
		}
		public override BattlePlayerBase CreateBattlePlayer (PlayerLocation location, GameObject host)
		{
            var result = base.CreateBattlePlayer (location, host);
            // Only an enemy CPU player is changed, and only when the factor differs from exactly
            // 1.
            if (_difficultyFactor != 1.0f && result && result.side == PlayerSide.Enemy) {
                BattleCpuPlayer cpu;
                
                if (result && (cpu = result as BattleCpuPlayer))
                    cpu.adjustDifficulty = _difficultyFactor;
            }

            return result;
		}

        /// <summary>
        /// Adds the spell tutorial only when the scene has none, the player is level 5 or above,
        /// the faction passes checkFaction, the "tutorial_spells" variable is not set and the
        /// faction's start spell passes CheckSpell.
        /// </summary>
        private void AddTutorialSpell(BattleScene scene)
        {
            if (scene.tutorial == null && GlobalSingleton<Player>.current.level >= 5 && checkFaction())
            {
                Spell spell = GetStartSpell();
                if (!GlobalSingleton<Player>.current.variables.Bool("tutorial_spells") && CheckSpell(spell))
                {
                    var tutorialSpell = scene.gameObject.AddComponent<SpellTutorial>();
                    tutorialSpell.scene = scene;
                    tutorialSpell.className = "tutorial_spells";
                    // Tops runes up to the maximum: with a maximum of 10 and 3 held, 7 runes are
                    // added.
                    int countRune = Core.PlayerExtensions.GetMaxRunes(GlobalSingleton<Player>.current) - GlobalSingleton<Player>.current.runes;
                    GlobalSingleton<Player>.current.AddRunes(countRune);
                    tutorialSpell.spell = spell;
                    scene.tutorial = new BattleTutorial(tutorialSpell);
                }
            }
        }

        private bool checkFaction()
        {
            if (GlobalSingleton<Player>.current.currentFaction.faction == CreatureFaction.Knights
                || GlobalSingleton<Player>.current.currentFaction.faction == CreatureFaction.Northern
                || GlobalSingleton<Player>.current.currentFaction.faction == CreatureFaction.Pirates)
            {
                return true;
            }
            return false;
        }

        private Spell GetStartSpell()
        {
            CreatureFaction faction = GlobalSingleton<Player>.current.currentFaction.faction;
            // The faction enum value is used directly as the index into Tables.Factions.
            string startSpellName = Tables.Factions[((int)faction)].startSpell;
            return Spell.Find(startSpellName);
        }

        private bool CheckSpell(Spell spell)
        {
            if (spell.name == "Courage.Cannon" || spell.name == "Courage.Cannon" || spell.name == "Ice.Shard")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sums the creature levels in player slots 0 to 2 and passes when the total is 9 or less;
        /// levels 3, 3 and 2 give 8 and pass, while 4, 3 and 3 give 10 and fail.
        /// </summary>
        public override bool CheckArmyStars()
        {
            int countStars = 0;
            for (int slot = 0; slot < 3; slot++)
            {
                BattleSlotConfiguration slotPlayer;
                if (GetPlayerSlot(slot, out slotPlayer) && slotPlayer.creature != null)
                    countStars += slotPlayer.creature.level;
            }
            if (countStars <= 9)
            {
                return true;
            }
            return false;
        }

        public override void StartClanBattle()
        {
            if (_campaignParams != null)
            {
                // nodeName and eventName are read at call time, so they carry whatever values the
                // base configuration holds when the battle starts.
                _campaignParams["nodeName"] = nodeName;
                _campaignParams["eventName"] = eventName;
            }

            // Only the creature ids go into the enemy army; counts are not passed.
            string[] enemyArmy = new string[_units.Length];
            for (int i = 0; i < enemyArmy.Length; ++i)
            {
                enemyArmy[i] = _units[i].Key;
            }
            GlobalSingleton<Player>.current.isRaidbossHost = true;
            PvpMatchingPopup.Create(new DuelsMatching(0L, enemyArmy, _campaignParams, false));
        }

        /// <summary>
        /// Returns true as soon as any enemy unit resolves to a creature marked as a boss; ids that
        /// do not resolve are skipped.
        /// </summary>
        public override bool IsBossBattle()
        {
            for (int i = 0; i < _units.Length; ++i)
            {
                var creature = CreatureMetadata.Find(_units[i].Key);
                if (creature && creature.isBoss)
                    return true;
            }
            return false;
        }
	}
}
