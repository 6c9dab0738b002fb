/*
 * Runs the survival rules during battle: each non-summoned enemy stack that dies is counted and
 * shows a coin effect. While reserve slots remain, it is replaced by a reserve stack spawned on a
 * nearby tile with a fade-in effect. The reserve list is the one the battle configuration owns, so
 * removals here shrink it there. OnConfigure must run first, since it loads the effect prefabs
 * that the death handler and ShowKillCount use.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class DungeonSurvivalBattleScript : BattleSceneScript 
	{
		public List<BattleSlotConfiguration> addSlot;
		/// <summary>
		/// Enemy stacks killed; its count drives the counter, reinforcement size and the
		/// configuration's rewards.
		/// </summary>
		public List<CreatureStack> dead;
		public DungeonSurvivalData data;
		public int startCountAddStack;

		public int countStartEnemy;

		AnimationBase _killCountAnimation;
		List<FieldTile> _target;

		/// <summary>
		/// Upper bound on candidate spawn tiles requested per spawn.
		/// </summary>
		private int _maxPoints = 10;
		private InfernalPointsSet _sets;

		AnimationChain _spawnAnimation;
		AnimationChain _spawnScore;
		FieldTileIndicatorAnimation _coinAnimation;

		public DungeonSurvivalBattleScript()
		{
			dead = new List<CreatureStack> ();
		}

		/// <summary>
		/// Creates the floating counter once from the loaded score effect, centered horizontally at
		/// the height of the exit button's parent, then refreshes its text on every call.
		/// </summary>
		public void ShowKillCount(AnimationSequence animationSequence)
		{
			if (!_killCountAnimation)
			{
				_killCountAnimation = AnimationBase.GetAnimation(_spawnScore);

				Transform t = _killCountAnimation.transform;
				Vector3 pos = SingletonBehaviour<BattleScene>.current.ui.exitButton.transform.parent.position;
				pos.x = 0;
				pos.z = 4.5f;
				t.position = pos;

				animationSequence.Play(_killCountAnimation);
			}

			_killCountAnimation.transform.Find("Text").GetComponent<PPTextMesh>().text = string.Format(Localization.GetMessage("DungeonSurvivalBattleScript.Destroyed"), dead.Count, countStartEnemy + startCountAddStack);
		}

		public void UpdateKillCount()
		{
			SingletonBehaviour<BattleScene>.current.ui.survivalCounterText.text = string.Format(Localization.GetMessage("DungeonSurvivalBattleScript.Destroyed2"), dead.Count, countStartEnemy + startCountAddStack);
		}

		protected override IEnumerator OnConfigure ()
		{
			SingletonBehaviour<BattleScene>.current.ui.survivalCounterText.gameObject.SetActive (true);

			UpdateKillCount ();

			CommonUI.current.commonUIBundle.PreloadAnimation("coin");

			_spawnAnimation = Resources.Load<AnimationChain>("Effects/eff_spawn_lighting");
			_spawnScore = Resources.Load<AnimationChain>("Effects/eff_spawn_count_dead");
			_coinAnimation = Resources.Load<FieldTileIndicatorAnimation>("Effects/eff_item_coin_picked_anim");
			// Nothing to wait for, since the loads above are synchronous.
			return null;
		}

		public override void OnCreatureAfterDeath (CreatureStack stack, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
		{
			// do not call previous method

			if (stack.startPlayer.side == PlayerSide.Player || stack.isSummoned)
				return;

			// Only non-summoned enemy stacks reach here, which includes earlier reinforcements
			// because they are marked as not summoned.
			dead.Add (stack);

			AnimationBase coinAnimation = AnimationBase.GetAnimation(_coinAnimation);
			if (coinAnimation) {
				animationSequence.Play(coinAnimation, stack, stack.tile);
			}

			// With the reserve exhausted, a kill only updates the counter.
			if (addSlot == null || addSlot.Count == 0) {
				UpdateKillCount ();
				return;
			}

			BattleSlotConfiguration slot = GetSlot(stack.creature.isShooter);
			// Reinforcements grow with kills: the factor moves from minFactorLeadership to
			// maxFactorLeadership as kills approach the reserve size, and Mathf.Lerp clamps beyond
			// it. Example: factors 0.5 and 1.5 with 3 kills of a 6-stack reserve give 1.0, so a
			// 20-creature slot spawns 20.
			float factor = Mathf.Lerp(data.minFactorLeadership, data.maxFactorLeadership, (float)dead.Count / (float)startCountAddStack);
			int count = Mathf.Max(1, Mathf.RoundToInt(slot.count * factor));

			FieldTile tile = GetSpawnTile(stack);

			CreatureStack spawn = SingletonBehaviour<BattleScene>.current.InstantiateCreature(slot.creature.creature, 
				stack.startPlayer, tile, count);
			// Clearing the flag lets this stack's own death count as a kill and call in the next
			// reinforcement.
			spawn.isSummoned = false;
			spawn.creature.Look(true);

			// spawn fx
			AnimationBase spawnAnimation = AnimationBase.GetAnimation(_spawnAnimation);
			// Starts invisible; the spawn effect's OpacityAnimation, pointed at this opaque below,
			// fades it in.
			spawn.creature.opaque.opacity = 0f;

			CreatureSprite sprite;
			CreatureClip clip;

			// Registers the new creature's assets on the effect's PreloadAnimation, appending to
			// whatever earlier spawns added, so they load before the effect plays.
			if ((sprite = spawn.creature as CreatureSprite) != null) {
				PPSpriteBundle bundle = sprite != null ? sprite.sprite.spriteBundle : null;
				if (bundle) {

					PreloadAnimation p = spawnAnimation.GetComponent<PreloadAnimation>();

					if (p.bundles == null) {
						p.bundles = new PPSpriteBundle[]{ bundle };
					} else {
						Array.Resize(ref p.bundles, p.bundles.Length + 1);
						p.bundles[p.bundles.Length - 1] = bundle;
					}
						
				}
			} else if ((clip = spawn.creature as CreatureClip) != null) {
				PreloadAnimation p = spawnAnimation.GetComponent<PreloadAnimation>();

				int index;
				if (p.creatureSwfs == null) {
					index = 0;
					// Room for the clip's asset name plus its extra preload names, written from
					// index onward.
					p.creatureSwfs = new string[1 + (clip.preloadSwfs != null ? clip.preloadSwfs.Length : 0)];
						
				} else {
					index = p.creatureSwfs.Length;

					Array.Resize(ref p.creatureSwfs, p.creatureSwfs.Length + 1 +
						(clip.preloadSwfs != null ? clip.preloadSwfs.Length : 0));
				}
				p.creatureSwfs[index] = clip.clipAssetName;
				++index;
				if (clip.preloadSwfs != null) {
					for (int i = 0; i < clip.preloadSwfs.Length; ++i) {
						p.creatureSwfs [index] = clip.preloadSwfs [i];
						++index;
					}
				}
			}

			spawnAnimation.transform.Find ("CreatureOpacity").GetComponent<OpacityAnimation>().opaque = spawn.creature.opaque as Component;

			UpdateKillCount ();

			Transform kill = spawnAnimation.transform.Find ("CountDead");
			kill.GetComponent<DungeonSurvivalKillCountAnimation> ().script = this;

			animationSequence.Play(spawnAnimation, tile: tile);

			SingletonBehaviour<BattleScene>.current.AddAnimateTileActionsAction(spawn);
		}

		/// <summary>
		/// Takes and removes the first reserve slot whose shooter flag matches the killed stack,
		/// falling back to the front slot; the caller has already returned if the list is empty.
		/// </summary>
		private BattleSlotConfiguration GetSlot(bool isShooter)
		{
			for (int i = 0; i < addSlot.Count; ++i) {
				if (addSlot [i].creature.creature.isShooter == isShooter) {
					BattleSlotConfiguration slot = addSlot [i];
					addSlot.RemoveAt (i);
					return slot;
				}
			}
			BattleSlotConfiguration slot2 = addSlot [0];
			addSlot.RemoveAt (0);
			return slot2;
		}

		/// <summary>
		/// Picks a random tile among up to _maxPoints candidates that InfernalPointsSet provides
		/// for the killed creature, reusing one list between calls, and falls back to the killed
		/// stack's own tile when there are none.
		/// </summary>
		private FieldTile GetSpawnTile(CreatureStack stack)
		{
			if (_sets == null) {
				_sets = SingletonBehaviour<BattleScene>.current.GetComponent<InfernalPointsSet>();
			}

			if (_target == null) {
				_target = new List<FieldTile> ();
				_sets.FillTilesFor (stack.creature, _maxPoints, _target);
			} else {
				_target.Clear ();
				_sets.FillTilesFor (stack.creature, _maxPoints, _target);
			}

			FieldTile tile;
			if (_target.Count > 0) {
				tile = _target [UnityEngine.Random.Range (0, _target.Count)];

			} else
				tile = stack.tile;
			return tile;
		}
	}
}
