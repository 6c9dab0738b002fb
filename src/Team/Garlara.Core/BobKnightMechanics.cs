/*
 * At battle start, applies a temporary initiative penalty from black dragons. OnStart keeps only
 * players whose living army contains a blackDragon group creature, reading the level range from
 * that dragon's InitiativeFeatureDragon component. It then adds this effect once to every living
 * creature in that range that is an enemy of any kept player. It waits for the shared animation
 * sequence before releasing it. Each effect lowers initiative by one, and its cookie ends it after
 * two new turns.
 */
using System.Collections.Generic;
using BravelandOnline.Core;
using PPTech;
using UnityEngine;

namespace BravelandOnline {
	public class BlackDragonMechanics : BattleSceneScript, ICreatureStackEffectBuilder {
		/// <summary>
		/// One pair of bounds is shared by all dragons, so the last one read wins. If no
		/// InitiativeFeatureDragon is found, both stay 0 and only level-0 creatures qualify.
		/// </summary>
		private int minLevel;
		private int maxLevel;

		protected override System.Collections.IEnumerator OnStart() {
			var anim = AnimationSequence.Acquire();

			var blackDragons = Tables.CreatureGroups["blackDragon"];
			var listPlayers = new List<BattlePlayerBase>(BattleScene.current.players);

			// Looping in reverse keeps RemoveAt(i) from skipping the next player.
			for (var i = listPlayers.Count - 1; i >= 0; i--) {
				var aliveArmy = listPlayers[i].aliveArmy;
				var inArmy = false;
				for (var j = 0; j < aliveArmy.Count; j++) {
					var pair = aliveArmy[j];
					for (var k = 0; k < blackDragons.Count; k++) {
						var blackDragon = blackDragons[k];
						if (pair.creature.metadata.className == blackDragon) {
							var dragon = pair.gameObject.GetComponentInChildren<InitiativeFeatureDragon>();
							if (dragon != null) {
								minLevel = dragon.minLevel;
								maxLevel = dragon.maxLevel;
							}
							inArmy = true;
							break;
						}
					}
					// One matching stack is enough to keep a player.
					if (inArmy) break;
				}
				if (!inArmy) listPlayers.RemoveAt(i);
			}

			var creatures = BattleScene.current.aliveCreatures;
			for (var i = 0; i < creatures.Count; i++) {
				var stack = creatures[i];
				if (stack.creature.metadata.level >= minLevel && stack.creature.metadata.level <= maxLevel) {
					for (var j = 0; j < listPlayers.Count; j++) {
						// The break gives a creature hostile to several dragon owners only one
						// effect.
						if (BattleScene.current.IsEnemy(stack, null, null, listPlayers[j])) {
							BattleScene.current.AddEffect(this, null, stack, 1, anim);
							break;
						}
					}
				}
			}
			while (!anim.CheckFinished()) yield return null;
			anim.Release();
		}

		public CreatureStackEffect CreateEffect() {
			return new Effect();
		}

		public CreatureStackEffectCookie CreateEffectCookie() {
			// Marked as a negative effect; data links the cookie back to this script.
			return new Cookie { data = this, indication = CreatureStackEffectIndication.Negative };
		}

		public bool CanAffect(CreatureStack stack) {
			return true;
		}

		class Effect : CreatureStackEffect<Cookie> {
			public override string id { get { return "BlackDragonMechanics"; } }
			public override CreatureStackEffectType type { get { return CreatureStackEffectType.MechanicsHighlighted; } }

			public override void Affect(CreatureAttributes attributes) {
				attributes.initiative--;
			}
		}

		class Cookie : CreatureStackEffectCookie {
			public BlackDragonMechanics data;
			public int turns;
			/// <summary>
			/// OnNewTurn counts turns, so with maxTurns 2 the effect is over after the second new
			/// turn.
			/// </summary>
			public int maxTurns = 2;

			public override string id { get { return "BlackDragonMechanics"; } }

			public override void OnNewTurn() {
				turns++;
			}

			public override bool IsOver() {
				return turns >= maxTurns;
			}
		}
	}
}
