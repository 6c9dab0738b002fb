/*
 * Starts a dungeon battle that needs at least data.minCountType squads of one profession among the
 * player's slots, and keeps the refill hint red or green as the army changes. When the army falls
 * short, StartBattle builds a substitute squad. isAvailableBattle collects and ranks owned,
 * unpicked units of that profession; GetNewPlayerSlots copies the picked squad and fills or frees
 * slots through AddSlot under a 15-star limit; RandomChangeArmy swaps in random comparable units.
 * The substitute is used only if the player accepts the prompt. _availableUnits and
 * _newPlayerSquad are reused between calls and rebuilt each time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
	public class DungeonLimitedBattleStartPopup : BattleStartPopup
	{
        /// <summary>
        /// A random replacement must reach at least this fraction of the current unit's leadership
        /// times coolness.
        /// </summary>
        private const float coeffDifference = 0.65f;

		public DungeonLimitedData data;

		public PPSprite iconClassLeft = null;

		public PPSprite iconClassRight =null;

		private List<BattleSlotConfiguration> _availableUnits = null;

		private List<BattleSlotConfiguration> _newPlayerSquad = null;

		protected override void OnConfigure()
		{
			base.OnConfigure();
			
			// Moves the class icon into the player panel area and shows the sprite for the
			// required class.
			Utilities.AttachTo(iconClassRight.transform, playerPanel, new Vector3(300, 0, -1));
			iconClassRight.opacity = 1;
			iconClassRight.Play(data.typeClass);

            ChangeText();
		}

        protected override void OnUnitsPickedChanged(Player player)
        {
            base.OnUnitsPickedChanged(player);
            ChangeText();
        }

		protected override void ConfigureRewardLabel()
		{
			if (data != null)
			{
				int percentGold = Mathf.RoundToInt(data.goldCoeff * 100.0f);
				rewardLabel.text = string.Format(RalteNex.Localization.GetMessage("ChallengeHeroBattleStartPopup.GoldPercent"), percentGold);
			}
		}

		protected override void StartBattle()
		{
            // Number of picked squads with the required profession among the first seven slots.
            int count = GetCountArmy(data.profession);

			if (count >= data.minCountType)
			{
				if (onBeforeStartBattle != null)
					onBeforeStartBattle();
				
				BattleConfiguration.StartBattle(battleConfig);
			}
			else
			{
				// count becomes the shortfall: 3 required with 1 picked gives 2. It is used both
				// in the message and as the number of units to add.
				count =  data.minCountType - count;
				string text = string.Format(RalteNex.Localization.GetMessage("DungeonLimitedBattleStartPopup.AddSpecies"), 
				                            count, 
				                            RalteNex.PPText.Decline(count, 
				                              		RalteNex.Localization.GetMessage("Common.Squad"), 
				                              		RalteNex.Localization.GetMessage("Common.SquadGenitive"), 
				                              		RalteNex.Localization.GetMessage("Common.SquadGenitivePlural")),
				                              data.translateProfession);

                //check for availability
                if (isAvailableBattle(data.profession, count))
                {
                    // Each call swaps at most one profession slot for a random comparable unit, so
                    // the substitute differs between attempts.
                    for (int i = 0; i < data.minCountType; i++)
                        RandomChangeArmy();

		            // The substitute replaces the player slots and morale is regenerated only when
		            // the player answers yes; any other answer leaves the configuration untouched.
		            PromptPopup prompt = PromptPopup.Create(RalteNex.Localization.GetMessage("DungeonLimitedBattleStartPopup.GenerateRandSquad"), 1.0f, 1.0f);
                    prompt.onResult = delegate(PromptPopup p) 
				    {
					    if (p.result == PromptPopupResult.Yes)
					    {
                            ((DungeonLimitedBattleConfiguration)battleConfig).slotsPlayer = _newPlayerSquad.ToArray();
                            ((DungeonLimitedBattleConfiguration)battleConfig).GenerateMorale();

							if (onBeforeStartBattle != null)
								onBeforeStartBattle();
                            BattleConfiguration.StartBattle(battleConfig);
					    }
				    };
                }
                else
                    AlertPopup.Create(text);
			}
		}

        /// <summary>
        /// Counts filled slots 0 to 6 whose creature matches data.profession.
        /// </summary>
        private int GetCountArmy(CreatureProfession profession)
        {
            int result = 0;
            for (int i = 0; i < 7; ++i)
            {
                BattleSlotConfiguration slot;
                if (battleConfig.GetPlayerSlot(i, out slot) && slot.creature.profession == data.profession)
                    result++;
            }
            return result;
        }

        private void ChangeText()
        {
            // Shows the negative text in red while the count is below minCountType, and the
            // positive text in green otherwise.
            if (GetCountArmy(data.profession) < data.minCountType)
            {
                refillText.text = data.negativeText;
                refillText.color = CommonUI.current.negativeColor;
            }
            else
            {
                refillText.text = data.positiveText;
                refillText.color = CommonUI.current.positiveColor;
            }
        }

        /// <summary>
        /// Returns whether a squad with count more units of the profession can be built. As a side
        /// effect it fills _availableUnits and _newPlayerSquad for RandomChangeArmy and the prompt.
        /// </summary>
        private bool isAvailableBattle(CreatureProfession profession, int count)
        {
            if (_availableUnits == null)
                _availableUnits = new List<BattleSlotConfiguration>();
            else
                _availableUnits.Clear();

            ReadOnlyCollection<PlayerUnitData> unitsAvailable = Player.current.unitsAvailable;
            for (int i = 0; i < unitsAvailable.Count; ++i)
            {
                CreatureMetadata meta = CreatureMetadata.Find(unitsAvailable[i].name);
                // Skips unknown creatures, other professions and units of unknown faction.
                if (meta == null || meta.profession != profession || meta.faction == CreatureFaction.Unknown)
                    continue;       //no need monster or wrong profession

                bool found = true;
                // A unit already in any of the 50 picked slots is excluded, so it is not placed
                // twice.
                for (int j = 0; j < 50; ++j)
                {
                    PlayerUnitData pickUnit = Player.current.GetPickedUnit(j);
                    if (pickUnit != null && pickUnit.name == unitsAvailable[i].name)
                        found = false;
                }

                if (found)
                    _availableUnits.Add(new BattleSlotConfiguration { creature = meta, count = unitsAvailable[i].amount });
            }

            // Sorts strongest first by leadership times coolness times amount, so AddSlot tries
            // the best candidates first. For example, 10 x 2 x 5 = 100 sorts ahead of 8 x 3 x 4 =
            // 96.
            _availableUnits.Sort( (BattleSlotConfiguration a, BattleSlotConfiguration b) =>
                {
                    //leadership * coolness * count
                    return (b.creature.leadership * b.creature.coolness * b.count).CompareTo(a.creature.leadership * a.creature.coolness * a.count);
                });

            return GetNewPlayerSlots(count);
        }

        /// <summary>
        /// Builds a 50-slot copy of the picked squad, then tries to add count units. If that falls
        /// short, it clears the weakest slot outside the profession and tries again. It returns
        /// true as soon as count reaches zero, and false when nothing more can be removed or 50
        /// removals have passed.
        /// </summary>
        private bool GetNewPlayerSlots(int count)
        {
            if (_newPlayerSquad == null)
                _newPlayerSquad = new List<BattleSlotConfiguration>();
            else
                _newPlayerSquad.Clear();

            int countStars = 0;
            for (int i = 0; i < 50; ++i)
            {
                PlayerUnitData pickUnit = Player.current.GetPickedUnit(i);
                if (pickUnit == null)
                    _newPlayerSquad.Add(new BattleSlotConfiguration());
                else
                {
                    CreatureMetadata meta = CreatureMetadata.Find(pickUnit.name);
                    _newPlayerSquad.Add(new BattleSlotConfiguration { creature = meta, count = pickUnit.amount });
                    // countStars is the total of creature levels and is checked against the
                    // 15-star limit in AddSlot.
                    countStars += meta.level;
                }
            }

            AddSlot(ref count, ref countStars);
            if (count == 0)
                return true;

            //remove slot
            //шаг алгоритма удаления армий
            for (int i = 0; i < 50; ++i)
            {
                int indexRemove = -1;
                float minStats = float.MaxValue;
                // Finds the off-profession unit with the lowest coolness times leadership; units
                // of the required profession are never removed.
                for (int j = 0; j < _newPlayerSquad.Count; ++j)
                {
                    if (_newPlayerSquad[j].creature != null)
                    {
                        CreatureMetadata meta = _newPlayerSquad[j].creature;
                        if (meta.profession != data.profession && minStats > meta.coolness * meta.leadership)
                        {
                            minStats = meta.coolness * meta.leadership;
                            indexRemove = j;
                        }
                    }
                }
                if (indexRemove == -1)
                    break;
                countStars -= _newPlayerSquad[indexRemove].creature.level;
                _newPlayerSquad[indexRemove] = new BattleSlotConfiguration();
                //проверка условии остлановки процесса удаления
                AddSlot(ref count, ref countStars);
                if (count == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Takes each available unit in ranked order and puts it in the first slot that is empty or
        /// holds an off-profession creature, provided the star total stays within 15. Each
        /// placement decrements count and removes the unit from the pool, and i is stepped back so
        /// the next candidate is not skipped.
        /// </summary>
        private void AddSlot(ref int count, ref int countStars)
        {
            for (int i = 0; i < _availableUnits.Count && count > 0; ++i)
            {
                for (int j = 0; j < _newPlayerSquad.Count; ++j)
                {
                    if(_newPlayerSquad[j].creature == null)
                    {
                        if (countStars + _availableUnits[i].creature.level <= 15)
                        {
                            countStars += _availableUnits[i].creature.level;
                            count--;
                            _newPlayerSquad[j] = new BattleSlotConfiguration { creature = _availableUnits[i].creature, count = _availableUnits[i].count };
                            _availableUnits.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                    else if (_newPlayerSquad[j].creature.profession != data.profession)
                    {
                        // A replacement trades levels. With 12 stars, a level 4 unit over a level
                        // 2 one gives 12 - 2 + 4 = 14, which fits, while the same unit in an empty
                        // slot would make 16 and is refused.
                        if (countStars  - _newPlayerSquad[j].creature.level + _availableUnits[i].creature.level <= 15)
                        {
                            countStars += (_availableUnits[i].creature.level - _newPlayerSquad[j].creature.level);
                            count--;
                            _newPlayerSquad[j] = new BattleSlotConfiguration { creature = _availableUnits[i].creature, count = _availableUnits[i].count };
                            _availableUnits.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                }
            }
        }

        protected override void OnChangePreset()
        {
            base.OnChangePreset();
            ChangeText();
        }

        /// <summary>
        /// Picks a random slot holding the required profession, then tries up to
        /// _availableUnits.Count random candidates. It swaps on the first candidate that is at
        /// least 65 percent as strong and keeps the star total within 15, and the displaced unit
        /// goes back into the pool.
        /// </summary>
        private void RandomChangeArmy()
        {
            int[] specieProfession = new int[_newPlayerSquad.Count];
            int countSpeciesProfession = 0;
            int countStars = 0;
            for (int i = 0; i < _newPlayerSquad.Count; ++i)
            {
                if(_newPlayerSquad[i].creature != null)
                {
                    countStars += _newPlayerSquad[i].creature.level;
                    if (_newPlayerSquad[i].creature.profession == data.profession)
                    {
                        specieProfession[countSpeciesProfession] = i;
                        countSpeciesProfession++;
                    }
                }
            }

            int idProfession = specieProfession[UnityEngine.Random.Range(0, countSpeciesProfession)];
            for (int i = 0; i < _availableUnits.Count; ++i)
            {
                int idNeedAdd = UnityEngine.Random.Range(0, _availableUnits.Count);
                // A current unit with leadership 10 and coolness 10 accepts candidates whose
                // product is at least 65.
                if (_newPlayerSquad[idProfession].creature.leadership * _newPlayerSquad[idProfession].creature.coolness * coeffDifference <= _availableUnits[idNeedAdd].creature.leadership * _availableUnits[idNeedAdd].creature.coolness)
                {
                    if (countStars - _newPlayerSquad[idProfession].creature.level + _availableUnits[idNeedAdd].creature.level <= 15)
                    {
                        //change to availabled units
                        BattleSlotConfiguration temp = _newPlayerSquad[idProfession];
                        _newPlayerSquad[idProfession] = _availableUnits[idNeedAdd];
                        _availableUnits[idNeedAdd] = temp;
                        return;
                    }
                }
            }

        }
	}
}
