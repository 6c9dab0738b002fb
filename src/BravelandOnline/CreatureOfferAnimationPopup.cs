/*
 * Plays looping demo scenes for creature offers. Each coroutine spawns a Peasant target, and in
 * some scenes a wolf or stone helper, beside the offered creature. It walks the creature 150 units
 * left, then repeats a cycle forever. Every cycle fades the target in, runs the creature's
 * e_unit_special action and polls it each frame. When the action reports a named event, it starts
 * effect coroutines such as MakeSlow, MakeDead or VampCoroutine. Actions are retained while polled
 * and released once finished. The coroutines share no fields, and because of their while (true)
 * loops they end only when Unity stops them.
 */
using System;
using System.Collections;
using RalteNex;
using UnityEngine;

namespace BravelandOnline {
	public abstract partial class CreatureOfferAnimationPopup: IapSupportPopup {

		/// <summary>
		/// Ghost scene: the enemy gets IconOffer and ArrowOffer sprites above it, hidden at zero
		/// opacity, and an inactive GhostOfferEffect particle at 0.8 scale. When the special
		/// reaches its !act event, VampCoroutine gets the particle and MakeSlow gets both sprites
		/// with true.
		/// </summary>
		IEnumerator GhostAnimation(Creature c) {
			var tr = c.transform;
			var center = tr.localPosition;
			var walk = center + new Vector3(-150f, 0f);
			var enemyPos = center + new Vector3(150f, 0f);

			// Instantiate copies the Peasant metadata so the scene works on its own copy;
			// MakeEnemy places that creature at enemyPos, 150 units right of the hero.
			var enemyMeta = (CreatureMetadata) Instantiate(CreatureMetadata.Find("Peasant"));
			var enemy = enemyMeta.creature;

			var boot = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconOffer"));
			// Both sprites sit at the enemy's visualHeight, 30 units left and 25 units right of
			// its origin, with a z offset of -1.
			boot.transform.AttachTo(enemy.transform, new Vector3(-30f, enemy.visualHeight, -1f));
			boot.opacity = 0f;
			boot.gameObject.SetActive(true);
			var arrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
			arrow.transform.AttachTo(enemy.transform, new Vector3(25f, enemy.visualHeight, -1f));
			arrow.opacity = 0f;
			arrow.gameObject.SetActive(true);

			MakeEnemy(enemy, enemyMeta, enemyPos);

			var eff = (AnimationBase) Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/GhostOfferEffect"));
			eff.transform.AttachTo(enemy.transform, new Vector3(0f, 10f, -1f));
			eff.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			eff.gameObject.SetActive(false);

			// Waits one frame, then half a second, before the hero starts walking.
			yield return null;
			yield return new WaitForSeconds(0.5f);
			c.Look(true);
			//Walk to escape
			c.SetMoving();
			var pos = tr.localPosition;
			// Walk duration is distance over speed; pos still equals center here, so it is
			// 150/moveSpeed, e.g. 1.5 s at a moveSpeed of 100. The lerp fraction t/time runs from
			// 0 toward 1, and the position is snapped to walk afterwards because the last frame
			// normally stops short of 1.
			var time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
			for (var t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();

			// Repeats forever: fade in, special, 2.5 s pause. Opacity is set to 0 first so each
			// cycle fades in from invisible.
			while (true) {
				//Quickly appear
				enemy.SetAlive();
				time = 0.5f;
				enemy.opacityController.opacityController.opacity = 0f;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					// Opacity rises linearly, e.g. 0.5 at t = 0.25 s of the 0.5 s fade.
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1f;
				// The action handle is retained while its events are polled each frame and
				// released once isFinished. Effects run as separate coroutines, so this loop keeps
				// polling.
				var ability = c.SetAction("e_unit_special").Retain();
				while (!ability.isFinished) {
					if (ability.currentEvent == "!act") {
						StartCoroutine(VampCoroutine(eff));
						StartCoroutine(MakeSlow(enemy, boot, arrow, true));
					}
					yield return null;
				}
				ability.Release();
				yield return new WaitForSeconds(2.5f);
			}
		}

		/// <summary>
		/// Thief King scene: two Peasants stand 110 and 180 units right of the hero. The walk left
		/// sits inside the loop; from the second cycle on pos already equals walk, so time is 0,
		/// the lerp loop never runs and the hero stays at walk.
		/// </summary>
		IEnumerator ThiefKingAnimation(Creature c) {
			var tr = c.transform;
			var center = tr.localPosition;
			var walk = center + new Vector3(-150f, 0f);
			var enemyPos = center + new Vector3(110f, 0f);
			var enemyPos2 = center + new Vector3(180f, 0f);

			var enemyMeta = (CreatureMetadata) Instantiate(CreatureMetadata.Find("Peasant"));
			var enemy = enemyMeta.creature;
			MakeEnemy(enemy, enemyMeta, enemyPos);

			enemyMeta = (CreatureMetadata) Instantiate(CreatureMetadata.Find("Peasant"));
			var enemy2 = enemyMeta.creature;
			MakeEnemy(enemy2, enemyMeta, enemyPos2);

			var splash = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/ThiefKingAnimOffer"));
			// splash sits on the first Peasant, while splash2 is attached to the hero with a
			// height taken from the enemy's visualHeight. Both start inactive.
			splash.transform.AttachTo(enemy.transform, new Vector3(0f, enemy.visualHeight, -3f));
			splash.gameObject.SetActive(false);

			var splash2 = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/ThiefKingAnimOffer"));
			splash2.transform.AttachTo(tr, new Vector3(17f, enemy.visualHeight/2f + 5, -3f));
			splash2.gameObject.SetActive(false);

			yield return null;
			yield return new WaitForSeconds(0.5f);

			while (true) {
				c.Look(true);
				//Walk to escape
				c.SetMoving();
				var pos = tr.localPosition;
				var time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					tr.localPosition = Vector3.Lerp(center, walk, t / time);
					yield return null;
				}
				tr.localPosition = walk;
				c.Look(false);
				c.SetIdle();

				//Quickly appear
				enemy.SetAlive();
				enemy.Look(true);
				time = 0.5f;
				// Each Peasant fades in over 0.5 s, one after the other; they are not reset to 0
				// opacity first.
				for (var t = 0f; t < time; t += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1f;

				enemy2.SetAlive();
				time = 0.5f;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					enemy2.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy2.opacityController.opacityController.opacity = 1f;

				// On the !flash event ThiefKingSplash is started with splash2. After the special
				// ends, splash plays on the first Peasant, and the loop waits for it to finish
				// before releasing and hiding it.
				var mark = c.SetAction("e_unit_special").Retain();
				while (!mark.isFinished) {
					if (mark.currentEvent == "!flash") StartCoroutine(ThiefKingSplash(splash2));
					yield return null;
				}
				mark.Release();

				splash.gameObject.SetActive(true);
				splash.Play();
				while (!splash.isFinished) {
					yield return null;
				}
				splash.Release();
				splash.gameObject.SetActive(false);
				yield return new WaitForSeconds(0.2f);

				// The first Peasant turns and attacks, and only after that attack finishes does
				// enemy2 die.
				enemy.Look(false);
				var attack = enemy.SetAction("e_unit_attack").Retain();
				while (!attack.isFinished) {
					yield return null;
				}
				attack.Release();

				// Yielding the Coroutine returned by StartCoroutine makes this loop wait until
				// MakeDead(enemy2) completes. The other scenes that call MakeDead start it and
				// move on.
				var deadCoroutine = StartCoroutine(MakeDead(enemy2));
				yield return deadCoroutine;

				yield return new WaitForSeconds(0.5f);
			}
		}

		/// <summary>
		/// Jarl scene: a WulfSnow creature is placed at center, where the hero stood, with the
		/// Peasant 150 units right. A GornOffer sprite at zero opacity sits above the wolf.
		/// </summary>
		IEnumerator JarlAnimation(Creature c) {
			var tr = c.transform;
			var center = tr.localPosition;
			var walk = center + new Vector3(-150f, 0f);
			var enemyPos = center + new Vector3(150f, 0f);

			var enemyMeta = Instantiate(CreatureMetadata.Find("Peasant")) as CreatureMetadata;
			var enemy = enemyMeta.creature;
			MakeEnemy(enemy, enemyMeta, enemyPos);

			var wulfPos = center;
			var wulfMeta = Instantiate(CreatureMetadata.Find("WulfSnow")) as CreatureMetadata;
			var wulf = wulfMeta.creature;
			MakeEnemy(wulf, wulfMeta, wulfPos);

			var gorn = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/GornOffer"));
			gorn.transform.AttachTo(wulf.transform, new Vector3(0f, wulf.visualHeight, -1f));
			gorn.opacity = 0f;
			gorn.gameObject.SetActive(true);

			yield return null;
			yield return new WaitForSeconds(0.5f);

			//Walk to escape
			c.Look(true);
			c.SetMoving();
			var pos = tr.localPosition;
			var time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
			for (var t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();

			//Quickly appear
			time = 0.5f;
			wulf.SetAlive();
			wulf.Look(false);
			for (var t = 0f; t < time; t += Time.deltaTime) {
				wulf.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			wulf.opacityController.opacityController.opacity = 1f;

			while (true) {
				enemy.SetAlive();
				for (var t = 0f; t < time; t += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1f;

				var special = c.SetAction("e_unit_special").Retain();
				while (!special.isFinished) {
					if (special.currentEvent == "!act") {
						// After GornEffect starts, the 2 s wait pauses polling, so the event check
						// is not repeated during that span.
						StartCoroutine(GornEffect(gorn, 0.5f));
						yield return new WaitForSeconds(2f);
					}
					yield return null;
				}
				special.Release();

				// The wolf runs from local (0, 0, -1) to center.x + 80 and back. Its duration uses
				// the hero's distance and speed, 150/c.moveSpeed, because pos is still center.
				var from = new Vector3(0f, 0f, -1f);
				var to = new Vector3(center.x + 80f, center.y, -1f);
				wulf.SetMoving();
				time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					wulf.transform.localPosition = Vector3.Lerp(from, to, t/time);
					yield return null;
				}

				wulf.SetIdle();
				var attack = wulf.SetAction("e_unit_attack").Retain();
				while (!attack.isFinished) {
					if (attack.currentEvent == "!act") {
						StartCoroutine(MakeDead(enemy));
					}
					yield return null;
				}
				attack.Release();

				// Swapping from and to sends the wolf back. Look(true) turns it the same way the
				// hero turns before walking left.
				var tmp = from;
				from = to;
				to = tmp;
				wulf.Look(true);
				wulf.SetMoving();
				time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					wulf.transform.localPosition = Vector3.Lerp(from, to, t/time);
					yield return null;
				}
				wulf.Look(false);
				wulf.SetIdle();
				yield return new WaitForSeconds(0.7f);
			}
		}

		/// <summary>
		/// Outlaw scene: a ClipProjectile is attached to the hero at (65, 47, -1). The enemy is set
		/// alive only once, before the loop, and there is no half-second wait before the walk.
		/// </summary>
		IEnumerator OutlawAnimation(Creature c) {
			var tr = c.transform;
			var center = tr.localPosition;
			var walk = center + new Vector3(-150f, 0f);
			var enemyPos = center + new Vector3(50f, 0f);

			var enemyMeta = Instantiate(CreatureMetadata.Find("Peasant")) as CreatureMetadata;
			var enemy = enemyMeta.creature;
			MakeEnemy(enemy, enemyMeta, enemyPos);

			var projectile = Instantiate(Resources.Load<ClipProjectile>("Prefabs/Offers/OutlawProjectileOffer"));
			projectile.transform.AttachTo(tr);
			projectile.transform.localPosition = new Vector3(65f, 47f, -1f);
			projectile.gameObject.SetActive(true);

			var boot = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconOffer"));
			boot.transform.AttachTo(enemy.transform, new Vector3(-30f, enemy.visualHeight, -1f));
			boot.opacity = 0f;
			boot.gameObject.SetActive(true);
			var arrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
			arrow.transform.AttachTo(enemy.transform, new Vector3(25f, enemy.visualHeight, -1f));
			arrow.opacity = 0f;
			arrow.gameObject.SetActive(true);
			yield return null;

			//Walk to escape
			c.Look(true);
			c.SetMoving();
			var pos = tr.localPosition;
			var time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
			for (var t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();
			enemy.SetAlive();

			while (true) {
				//Quickly appear
				time = 0.5f;
				enemy.opacityController.opacityController.opacity = 0f;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1f;

				var shoot = c.SetAction("e_unit_special").Retain();
				while (!shoot.isFinished) {
					// This scene matches the event name act. Each match starts
					// OutlawShootCoroutine, aiming the projectile 120 units right along x from its
					// current local position and passing the enemy and both sprites.
					if (shoot.currentEvent == "act") {
						var from = projectile.transform.localPosition;
						var to = new Vector3(from.x + 120f, from.y, from.z);
						StartCoroutine(OutlawShootCoroutine(projectile, from, to, enemy, boot, arrow));
					}
					yield return null;
				}
				shoot.Release();

				yield return new WaitForSeconds(1.5f);
				// Putting the enemy back at enemyPos, 50 units right of the hero, at the end of
				// each cycle undoes any move made to it during the shot.
				enemy.transform.localPosition = enemyPos;
			}
		}

		IEnumerator JinnAnimation(Creature c) {
			var tr = c.transform;
			var center = tr.localPosition;
			var walk = center + new Vector3(-150f, 0f);
			var enemyPos = center + new Vector3(150f, 0f);

			var enemyMeta = Instantiate(CreatureMetadata.Find("Peasant")) as CreatureMetadata;
			var enemy = enemyMeta.creature;

			// The sabre clip is looked up by the name e_sabre in the CreatureSwf named by the
			// prefab and assigned before use. The negative x scale mirrors it horizontally on the
			// enemy.
			var sabreAnim = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/JinnSabreOffer"));
			var cSwf = CreatureSwf.Find(sabreAnim.creatureSwf);
			var a = cSwf ? cSwf.FindClipAsset("e_sabre") : null;
			sabreAnim.clip.clip.clip = a.asset;
			sabreAnim.transform.AttachTo(enemy.transform);
			sabreAnim.transform.localPosition = new Vector3(0f, 0f, -1f);
			sabreAnim.transform.localScale = new Vector3(-1f, sabreAnim.transform.localScale.y, sabreAnim.transform.localScale.z);
			sabreAnim.gameObject.SetActive(false);

			// IconDefenseOffer takes the place of the Ghost scene's IconOffer. MakeEnemy runs only
			// after both sprites are attached.
			var boot = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDefenseOffer"));
			boot.transform.AttachTo(enemy.transform, new Vector3(-25f, enemy.visualHeight, -1f));
			boot.opacity = 0f;
			boot.gameObject.SetActive(true);
			var arrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
			arrow.transform.AttachTo(enemy.transform, new Vector3(20f, enemy.visualHeight, -1f));
			arrow.opacity = 0f;
			arrow.gameObject.SetActive(true);
			MakeEnemy(enemy, enemyMeta, enemyPos);

			yield return null;
			yield return new WaitForSeconds(0.5f);

			//Walk to escape
			c.Look(true);
			c.SetMoving();
			var pos = tr.localPosition;
			var time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
			for (var t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();

			while (true) {
				//Quickly appear
				enemy.SetAlive();
				time = 0.5f;
				enemy.opacityController.opacityController.opacity = 0f;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1f;

				var ability = c.SetAction("e_unit_special").Retain();
				while (!ability.isFinished) {
					// The sabre plays for 0.8 s before MakeSlow starts with false, and then the
					// sabre is released; polling is paused during that wait.
					if (ability.currentEvent == "!act") {
						sabreAnim.gameObject.SetActive(true);
						sabreAnim.Play();
						yield return new WaitForSeconds(0.8f);
						StartCoroutine(MakeSlow(enemy, boot, arrow, false));
						sabreAnim.Release();
					}
					yield return null;
				}
				ability.Release();
				yield return new WaitForSeconds(2.5f);
			}
		}

		/// <summary>
		/// Wanderer scene: the Peasant dies at the special's !act event while the bat effect plays.
		/// After 1.5 s the next cycle revives it with SetAlive and fades it in again.
		/// </summary>
		IEnumerator WandererAnimation(Creature c) {
			var tr = c.transform;
			var center = tr.localPosition;
			var walk = center + new Vector3(-150f, 0f);
			var enemyPos = center + new Vector3(150f, 0f);

			var enemyMeta = Instantiate(CreatureMetadata.Find("Peasant")) as CreatureMetadata;
			var enemy = enemyMeta.creature;
			MakeEnemy(enemy, enemyMeta, enemyPos);

			yield return null;
			yield return new WaitForSeconds(0.5f);

			//Walk to escape
			c.Look(true);
			c.SetMoving();
			var pos = tr.localPosition;
			var time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
			for (var t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();

			// The BatVampiricOffer particle is attached 35 units above the hero only after the
			// walk ends.
			var vamp = (AnimationBase) Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/BatVampiricOffer"));
			vamp.transform.AttachTo(c.transform, new Vector3(0f, 35f, -1f));
			vamp.gameObject.SetActive(false);

			while (true) {
				enemy.SetAlive();
				time = 0.5f;
				for (var a = 0f; a < time; a += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = a / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1f;
				var mark = c.SetAction("e_unit_special").Retain();
				while (!mark.isFinished) {
					if (mark.currentEvent == "!act") {
						StartCoroutine(MakeDead(enemy));
						StartCoroutine(VampCoroutine(vamp));
					}
					yield return null;
				}
				mark.Release();

				yield return new WaitForSeconds(1.5f);
			}
		}

		/// <summary>
		/// Watchman scene: a WulfDire sits at center. Each cycle the Peasant walks in and its
		/// attack starts MakeDeadVisible on the wolf. The hero's special (event act) then plays the
		/// resurrect effect and MakeVisible on the wolf, and the wolf's attack starts MakeDead on
		/// the Peasant.
		/// </summary>
		IEnumerator WatchmanAnimation(Creature c) {
			var tr = c.transform;
			var center = tr.localPosition;
			var walk = center + new Vector3(-150f, 0f);
			var enemyPos = center + new Vector3(150f, 0f);

			var enemyMeta = Instantiate(CreatureMetadata.Find("Peasant")) as CreatureMetadata;
			var enemy = enemyMeta.creature;
			MakeEnemy(enemy, enemyMeta, enemyPos);

			var wulfPos = center;
			var wulfMeta = Instantiate(CreatureMetadata.Find("WulfDire")) as CreatureMetadata;
			var wulf = wulfMeta.creature;
			MakeEnemy(wulf, wulfMeta, wulfPos);

			var eff = (AnimationBase) Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/resurrect_eff_offer"));
			eff.transform.AttachTo(wulf.transform, new Vector3(0f, 0f, -1f));
			eff.gameObject.SetActive(false);

			yield return null;
			yield return new WaitForSeconds(0.5f);

			//Walk to escape
			c.Look(true);
			c.SetMoving();
			var pos = tr.localPosition;
			var time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
			for (var t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();

			//Quickly appear
			time = 0.5f;
			wulf.SetAlive();
			wulf.Look(false);
			for (var t = 0f; t < time; t += Time.deltaTime) {
				wulf.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			wulf.opacityController.opacityController.opacity = 1f;

			while (true) {
				// The Peasant is moved back to enemyPos before fading in, because the previous
				// cycle left it next to the wolf.
				enemy.transform.localPosition = enemyPos;
				enemy.SetAlive();
				for (var t = 0f; t < time; t += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1f;

				var from = new Vector3(150f, 0f);
				var to = new Vector3(center.x + 95f, center.y, 1f);
				enemy.SetMoving();
				// The Peasant walks from (150, 0) to center.x + 95, timed by the hero's
				// 150/c.moveSpeed. Later cycles' fades reuse this value because time is not set
				// back to 0.5.
				time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					enemy.transform.localPosition = Vector3.Lerp(from, to, t/time);
					yield return null;
				}

				var attack = enemy.SetAction("e_unit_attack").Retain();
				while (!attack.isFinished) {
					if (attack.currentEvent == "!act") {
						StartCoroutine(MakeDeadVisible(wulf));
					}
					yield return null;
				}
				attack.Release();
				yield return new WaitForSeconds(0.5f);

				var special = c.SetAction("e_unit_special").Retain();
				while (!special.isFinished) {
					if (special.currentEvent == "act") {
						StartCoroutine(VampCoroutine(eff));
						StartCoroutine(MakeVisible(wulf, 1f));
						wulf.SetIdle();
					}
					yield return null;
				}
				special.Release();
				yield return new WaitForSeconds(1f);

				attack = wulf.SetAction("e_unit_attack").Retain();
				while (!attack.isFinished) {
					if (attack.currentEvent == "!act") {
						StartCoroutine(MakeDead(enemy));
					}
					yield return null;
				}
				attack.Release();
				yield return new WaitForSeconds(1f);
			}
		}

		/// <summary>
		/// Cyclops scene: a CyclopsStone creature prefab is attached to the hero at x =
		/// tr.localPosition.x + 170. Removing the "(Clone)" suffix that Unity adds to instantiated
		/// copies gives it the prefab's name.
		/// </summary>
		IEnumerator CyclopsAnimation(Creature c) {
			var tr = c.transform;
			var center = tr.localPosition;
			var walk = center + new Vector3(-150f, 0f, -1f);
			var enemyPos = center + new Vector3(180f, 0f);

			var enemyMeta = Instantiate(CreatureMetadata.Find("Peasant")) as CreatureMetadata;
			var enemy = enemyMeta.creature;

			var cyclopsStone = Instantiate(Resources.Load<Creature>("Prefabs/Offers/CyclopsStone_offer"));
			cyclopsStone.name = cyclopsStone.name.Replace("(Clone)", string.Empty);
			cyclopsStone.transform.AttachTo(tr, new Vector3(tr.localPosition.x + 170f, tr.localPosition.y));
			cyclopsStone.gameObject.SetActive(true);

			MakeEnemy(enemy, enemyMeta, enemyPos);

			yield return null;
			yield return new WaitForSeconds(0.5f);

			//Walk to escape
			c.Look(true);
			c.SetMoving();
			var pos = tr.localPosition;
			var time = Mathf.Abs(pos.x - walk.x)/c.moveSpeed;
			for (var t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();

			while (true) {
				enemy.transform.localPosition = enemyPos;
				enemy.SetAlive();

				//Quickly appear
				time = 0.5f;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1f;

				var ability = c.SetAction("e_unit_special").Retain();
				while (!ability.isFinished) {
					yield return null;
				}
				ability.Release();

				// After the special ends, the stone plays e_unit_born. The loop waits for it and
				// another 0.5 s before the Peasant walks in.
				var bornStone = cyclopsStone.SetAction("e_unit_born").Retain();
				while (!bornStone.isFinished) {
					yield return null;
				}
				bornStone.Release();
				yield return new WaitForSeconds(0.5f);
				enemy.SetMoving();

				var from = new Vector3(180f, 0f, -1f);
				var to = new Vector3(90f, 0f);
				// The Peasant walks from 180 to 90, so time is 90/enemy.moveSpeed, e.g. 0.9 s at a
				// speed of 100. Unlike the hero's walk, it is not snapped to the end point after
				// the loop.
				time = Mathf.Abs(from.x - to.x)/enemy.moveSpeed;
				for (var t = 0f; t < time; t += Time.deltaTime) {
					enemy.transform.localPosition = Vector3.Lerp(from, to, t/time);
					yield return null;
				}

				enemy.SetIdle();
				var attack = enemy.SetAction("e_unit_attack").Retain();
				while (!attack.isFinished) {
					if (attack.currentEvent == "!act") {
						// DieStone starts at the Peasant's !act event with both the stone and the
						// Peasant. The next cycle moves the Peasant back to enemyPos.
						StartCoroutine(DieStone(cyclopsStone, enemy));
					}
					yield return null;
				}
				attack.Release();
				yield return new WaitForSeconds(1.5f);
			}
		}
	}
}
