/*
 * Base for duel battles that picks the arena and hands out medals. OnConfigure turns on one
 * DuelArenaObstacles child of the scene placeables, chosen with arenaRandomSeed so the same seed
 * yields the same arena. InitializeCreatureStack attaches a DuelMedalFeature to original enemy
 * stacks. When such a stack dies, the feature may play a medal animation and raise the medal
 * counter, never past maxAmountMedals. OnWin and OnLose turn the counter into a reported amount
 * through CalculateMedals, and send zero to the duel chest when it accepts no medals. OnLoaded
 * resets the counter for each battle.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;


namespace BravelandOnline
{
	public abstract class DuelBattleScriptBase : BattleSceneScript
	{
		/// <summary>
		/// When null, or with only one arena, the first arena found is kept.
		/// </summary>
		public int? arenaRandomSeed;
		/// <summary>
		/// Medals dropped during this battle; reset on load and raised by the death handler.
		/// </summary>
		public int medals;
		public int medalsReported;
		public bool medalsEnabled = true;

		public virtual int maxAmountMedals
		{
			get { return Player.current.cache.vars.maxAmountMedals; }
		}

		/// <summary>
		/// Stacks get no medal feature if medals are off, if they are not on the enemy side, or if
		/// they lack an original index.
		/// </summary>
		public override void InitializeCreatureStack(CreatureStack stack)
		{
			if (!medalsEnabled)
			{
				return;
			}
			
			if (stack.player.side != PlayerSide.Enemy || !stack.originalIndex.HasValue)
			{
				return;
			}

			stack.AddEffectToList(new DuelMedalFeature(this));
		}

		private class DuelMedalFeature : CreatureFeatureEffect
		{
			DuelBattleScriptBase _duelBattleScript;

			public DuelMedalFeature(DuelBattleScriptBase battle)
			{
				_duelBattleScript = battle;
			}

			public override void OnDeath(
				CreatureStack killer,
				ActionBase action,
				AnimationSequence animationSequence,
				out bool preventAfterDeath,
				out AfterDeathHandler afterDeath)
			{
				// Only attaches a handler; normal after-death processing still runs.
				preventAfterDeath = false;

				afterDeath = target =>
				{
					if (!Player.current.chestDuels.isAvailableMedals())
					{
						return;
					}

					// Living enemy stacks that still carry a medal feature, each counted once.
					int enemyCount = CountMedalEnemies();
					if (_duelBattleScript.medals >= _duelBattleScript.maxAmountMedals)
					{
						return;
					}
					bool needSpawn = false;
					// A drop is certain while the remaining allowance covers every carrier, for
					// example cap 5, medals 2, carriers 3; with 4 carriers each death drops with a
					// 0.25 chance.
					if (_duelBattleScript.maxAmountMedals - _duelBattleScript.medals >= enemyCount)
					{
						needSpawn = true;
					}
					else if (_duelBattleScript.medals < _duelBattleScript.maxAmountMedals)
					{
						const float LUCKCOEFF = 0.25f;
						needSpawn = Random.value < LUCKCOEFF;
					}
					if (needSpawn)
					{
						// The medal counts even if no animation prototype is available.
						AnimationBase item = AnimationBase.GetAnimation(BattleScene.current.itemResourceAnimationPrototype);
						if (item)
						{
							PPSprite itemSprite = item.GetComponentInChildren<PPSprite>();
							if (itemSprite)
							{
								itemSprite.Play("res_medal");
							}
							animationSequence.Play(item, target, target.tile);
						}
						
						_duelBattleScript.medals++;
					}
                };
			}

			private static int CountMedalEnemies()
			{
				int count = 0;
				BattleScene battle = BattleScene.current;
				for (int i = 0; i < battle.players.Count; i++)
				{
					if (battle.players[i].side != PlayerSide.Enemy)
					{
						continue;
					}
					List<CreatureStack> units = battle.players[i].totalArmy;
					for (int j = 0; j < units.Count; j++)
					{
						CreatureStack unit = units[j];
						if (!unit || unit.isDead || !unit.hasEffects)
						{
							continue;
						}
						for (int l = 0; l < unit.effects.Count; l++)
						{
							if (unit.effects[l] is DuelMedalFeature)
							{
								count++;
								break;
							}
						}
					}
				}
				return count;
			}
		}

		/// <summary>
		/// A win reports one more than the cap, for example 6 for a cap of 5, whatever dropped; a
		/// loss reports the medals collected.
		/// </summary>
		protected virtual int CalculateMedals(bool win)
		{
			return win ? maxAmountMedals + 1 : medals;
		}

		protected override IEnumerator OnConfigure()
		{
			Transform placeables = BattleScene.current.placeables;
			if (!placeables)
			{
				return null;
			}

			List<GameObject> availableArenas = null;
			int childCount = placeables.childCount;
			for (int i = 0; i < childCount; i++)
			{
				Transform t = placeables.GetChild(i);
				DuelArenaObstacles arena = t.GetComponent<DuelArenaObstacles>();
				if (arena)
				{
					if (availableArenas == null)
					{
						availableArenas = new List<GameObject>(childCount);
					}
					availableArenas.Add(arena.gameObject);
				}
			}
			if (availableArenas == null)
			{
				return null;
			}

			int selected = 0;
			if (availableArenas.Count > 1 && arenaRandomSeed != null)
			{
				// Global Random state is saved and restored, so seeding for the arena leaves other
				// random draws unaffected.
				UnityEngine.Random.State state = UnityEngine.Random.state;
				UnityEngine.Random.InitState(arenaRandomSeed.Value);
				selected = UnityEngine.Random.Range(0, availableArenas.Count);
				UnityEngine.Random.state = state;
			}
			for (int i = 0; i < availableArenas.Count; i++)
			{
				// Every other arena object is deactivated, so exactly one stays active.
				availableArenas[i].SetActive(i == selected);
			}

			return null;
		}

		protected override IEnumerator OnWin()
		{
			if (medalsEnabled)
			{
				medalsReported = CalculateMedals(true);
				// The player's stored value keeps the computed amount even when the chest is sent
				// zero below.
				Player.current.medalsReported = medalsReported;
				if (!Player.current.chestDuels.isAvailableMedals())
				{
					medalsReported = 0;
				}
				Player.current.chestDuels.ReportMedals(medalsReported);
			}

			return null;
		}

		protected override IEnumerator OnLose()
		{
			if (medalsEnabled)
			{
				medalsReported = CalculateMedals(false);
				Player.current.medalsReported = medalsReported;
				if (!Player.current.chestDuels.isAvailableMedals())
				{
					medalsReported = 0;
				}
				Player.current.chestDuels.ReportMedals(medalsReported);
			}
			
			return null;
		}

		protected override IEnumerator OnLoaded()
		{
			medals = 0;
			return null;
		}
	}
}
