/*
 * Scripted showcase scenes for creature offers, each run as a looping Unity coroutine on the
 * popup. In each scene the hero creature walks out, enemies built by MakeEnemy fade in, the hero
 * plays its special, and the enemies die and fade out before the loop repeats. Each scene creates
 * its enemies and effect objects once, before its while(true) loop, and reuses them on every pass.
 * Per-pass state such as enemy opacity, poison sprite positions and action handles is therefore
 * reset inside the loop. Helper coroutines like MakeDead, PoisonEffect and WizardAimCoroutine are
 * either started and left running or yielded on when the scene must wait for them. Most action
 * handles from SetAction are held with Retain while isFinished or currentEvent is polled, and
 * released afterwards.
 */
using RalteNex;
using System.Collections;
using UnityEngine;


namespace BravelandOnline
{
	public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup
	{


		/// <summary>
		/// Wizard-style scene with four enemies placed around center. A lightning clip strikes the
		/// first enemy, then an aim projectile hops between fixed points while the other three die
		/// in turn. The loop only ends when the coroutine is stopped.
		/// </summary>
		private IEnumerator HammermanAnimation(Creature c)
		{
			Transform tr = c.transform;
			Vector3 center = tr.localPosition;
			// Offsets are in the creature's local space. walk is 150 units left of the start, and
			// every enemy slot is an offset from the same center.
			Vector3 walk = (center + new Vector3(-150, 0));
			Vector3 enemyPos = (center + new Vector3(40, 0));
			Vector3 enemyPos2 = (center + new Vector3(200, 0));
			Vector3 enemyPos3 = (center + new Vector3(120, 60));
			Vector3 enemyPos4 = (center + new Vector3(-40, 60));
			// Enemies and effects are built once here and reused on every pass of the loop below.
			// MakeEnemy places each enemy at its offset.
			var enemyMeta = Instantiate(CreatureMetadata.Find("Bandit"));
			Creature enemy = enemyMeta.creature;
			MakeEnemy(enemy, enemyMeta, enemyPos);

			var enemyMeta2 = Instantiate(CreatureMetadata.Find("Minion"));
			Creature enemy2 = enemyMeta2.creature;
			MakeEnemy(enemy2, enemyMeta2, enemyPos2);

			var enemyMeta3 = Instantiate(CreatureMetadata.Find("Imp"));
			Creature enemy3 = enemyMeta3.creature;
			MakeEnemy(enemy3, enemyMeta3, enemyPos3);

			var enemyMeta4 = Instantiate(CreatureMetadata.Find("Mercenary"));
			Creature enemy4 = enemyMeta4.creature;
			MakeEnemy(enemy4, enemyMeta4, enemyPos4);

			// The lightning is attached at the first enemy's visualHeight, 2 units nearer in z. It
			// stays inactive until the strike.
			var lightning = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/WizardLightningOffer"));
			lightning.transform.AttachTo(enemy.transform, new Vector3(0, enemy.visualHeight, -2));
			lightning.gameObject.SetActive(false);

			// The projectile comes from AnimationBase.GetAnimation rather than Instantiate. It
			// sits at the first enemy's origin, and WizardAimCoroutine moves it in that enemy's
			// local space.
			var aim = AnimationBase.GetAnimation(Resources.Load<ParticleAnimation>("Prefabs/Offers/WizardProjectileOffer"));
			aim.transform.AttachTo(enemy.transform, new Vector3(0, 0, -1));
			aim.gameObject.SetActive(false);
			// Waits one frame, then half a second, before the first pass.
			yield return null;
			yield return new WaitForSeconds(0.5f);
			while (true)
			{
				c.Look(true);
				c.SetMoving();
				Vector3 pos = tr.localPosition;
				// Duration is distance over speed: with moveSpeed 100, the first pass covers 150
				// units in 1.5 s. From the second pass on the creature already stands at walk, so
				// time is 0 and the loop below is skipped.
				float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					// Lerps from center rather than from pos, so the path is measured from the
					// original spot. Lerp clamps t/time to 0..1.
					tr.localPosition = Vector3.Lerp(center, walk, t / time);
					yield return null;
				}
				// Snaps to the exact target, because the last frame's fraction stays below 1.
				tr.localPosition = walk;
				c.Look(false);
				c.SetIdle();

				// Enemies are revived and then fade in from the zero opacity that MakeDead left
				// them at.
				enemy.SetAlive();
				enemy2.SetAlive();
				enemy3.SetAlive();
				enemy4.SetAlive();

				time = 0.5f;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					enemy.opacityController.opacityController.opacity = t / time;
					enemy2.opacityController.opacityController.opacity = t / time;
					enemy3.opacityController.opacityController.opacity = t / time;
					enemy4.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1;
				enemy2.opacityController.opacityController.opacity = 1;
				enemy3.opacityController.opacityController.opacity = 1;
				enemy4.opacityController.opacityController.opacity = 1;

				// Retain keeps the action handle while isFinished is polled; the handle is
				// released once the special ends.
				var mark = c.SetAction("e_unit_special").Retain();
				while (!mark.isFinished)
				{
					yield return null;
				}
				mark.Release();

				// The lightning plays only after the special finishes. It is then released and
				// hidden so the same instance can play again on the next pass.
				lightning.gameObject.SetActive(true);
				lightning.Play();
				while (!lightning.isFinished)
				{
					yield return null;
				}
				lightning.Release();
				lightning.gameObject.SetActive(false);

				// The first enemy's death runs alongside the projectile and is not awaited.
				StartCoroutine(MakeDead(enemy));
				
				// Yielding on the Coroutine waits for the 0.5 s flight. Each hop starts where the
				// previous one ended, and the next enemy's death starts as soon as the hop lands.
				var wizardAim1 = StartCoroutine(WizardAimCoroutine(
					new Vector3(40, 30, -1),
					new Vector3(-140, 30, -1),
					aim));
				yield return wizardAim1;
				StartCoroutine(MakeDead(enemy2));

				var wizardAim2 = StartCoroutine(WizardAimCoroutine(
					new Vector3(-140, 30, -1),
					new Vector3(-80, 105, -1),
					aim));
				yield return wizardAim2;
				StartCoroutine(MakeDead(enemy3));

				var wizardAim3 = StartCoroutine(WizardAimCoroutine(
					new Vector3(-80, 105, -1),
					new Vector3(60, 105, -1),
					aim));
				yield return wizardAim3;
				// Only this last death is awaited before the half-second pause that ends the pass.
				var killEnemy = StartCoroutine(MakeDead(enemy4));
				yield return killEnemy;
				yield return new WaitForSeconds(0.5f);
			}
		}


		/// <summary>
		/// Emerald dragon scene. The dragon walks left, flies to the two enemies, and its special
		/// poisons both. After the poison fades, the first enemy strikes back, and then both die
		/// from a second poison burst.
		/// </summary>
		private IEnumerator DragonEmeraldAnimation(Creature c)
		{
			Transform tr = c.transform;
			Vector3 center = tr.localPosition;
			// walk_to_attack is 10 units left of center and is reached by flying, not walking.
			Vector3 walk = (center + new Vector3(-160, 0));
			Vector3 walk_to_attack = (center + new Vector3(-10, 0));
			Vector3 enemyPos = (center + new Vector3(100, 0));
			var enemyMeta = Instantiate(CreatureMetadata.Find("Imp"));
			Creature enemy = enemyMeta.creature;
			Transform tr_enemy = enemy.transform;
			MakeEnemy(enemy, enemyMeta, enemyPos);

			Vector3 enemyPos1 = (center + new Vector3(190, 0));
			var enemyMeta1 = Instantiate(CreatureMetadata.Find("Minion"));
			Creature enemy1 = enemyMeta1.creature;
			Transform tr_enemy1 = enemy1.transform;
			MakeEnemy(enemy1, enemyMeta1, enemyPos1);

			// Each enemy gets its own particle and poison sprite. The sprite is scaled 1.3 and
			// kept active at opacity 0, so PoisonEffect only has to fade it in.
			ParticleAnimation effectParticle = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_skeletonarcher_poison_offer"));
			effectParticle.transform.AttachTo(enemy.transform, new Vector3(0, 0, -1));
			effectParticle.gameObject.SetActive(false);
			var poison = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/PoisonEffect"));
			poison.transform.AttachTo(enemy.transform, new Vector3(0, 0, -1));
			poison.opacity = 0;
			poison.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
			poison.gameObject.SetActive(true);

			ParticleAnimation effectParticle1 = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_skeletonarcher_poison_offer"));
			// The second enemy's effects sit 20 units higher.
			effectParticle1.transform.AttachTo(enemy1.transform, new Vector3(0, 20f, -1));
			effectParticle1.gameObject.SetActive(false);
			var poison1 = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/PoisonEffect"));
			poison1.transform.AttachTo(enemy1.transform, new Vector3(0, 20f, -1));
			poison1.opacity = 0;
			poison1.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
			poison1.gameObject.SetActive(true);

			while (true)
			{
				c.Look(true);
				c.SetMoving();
				Vector3 pos = tr.localPosition;
				// From the second pass on, the dragon starts at walk_to_attack and walks 150 units
				// back; with moveSpeed 100 that takes 1.5 s.
				float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					tr.localPosition = Vector3.Lerp(pos, walk, t / time);
					yield return null;
				}
				tr.localPosition = walk;
				c.Look(false);
				c.SetIdle();
				yield return new WaitForSeconds(0.5f);
				// Sprites are put back at height 20 because PoisonEffect drifts them upward every
				// time it runs.
				poison.transform.localPosition = new Vector3(0, 20, -1);
				poison1.transform.localPosition = new Vector3(0, 20, -1);
				enemy.Look(true);
				// Enemies are returned to their slots and Look(true) is called before they are
				// revived.
				enemy.transform.localPosition = enemyPos;
				enemy.SetAlive();
				enemy1.Look(true);
				enemy1.transform.localPosition = enemyPos1;
				enemy1.SetAlive();

				time = 0.5f;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					enemy.opacityController.opacityController.opacity = t / time;
					enemy1.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1;
				enemy1.opacityController.opacityController.opacity = 1;
				yield return new WaitForSeconds(0.3f);

				// The flight runs as three actions: takeoff, a looping idle while moving, and
				// landing. All three handles are released together after the special.
				var special_takeoff = c.SetAction("e_unit_special_takeoff").Retain();
				while (!special_takeoff.isFinished)
				{
					yield return null;
				}
				var special_idle = c.SetAction("e_unit_special_idle").Retain();
				pos = tr.localPosition;
				// Flight speed is 1.63 times walk speed, so 150 units at moveSpeed 100 takes 150 /
				// 163, about 0.92 s.
				time = Mathf.Abs(pos.x - walk_to_attack.x) / (c.moveSpeed * 1.63f);
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					tr.localPosition = Vector3.Lerp(walk, walk_to_attack, t / time);
					yield return null;
				}
				tr.localPosition = walk_to_attack;
				var special_landing = c.SetAction("e_unit_special_landing").Retain();
				while (!special_landing.isFinished)
				{
					yield return null;
				}
				var special = c.SetAction("e_unit_special1").Retain();
				while (!special.isFinished)
				{
					// PoisonEffect is started for both enemies on each frame that currentEvent
					// reads "act".
					if (special.currentEvent == "act")
					{
						StartCoroutine(PoisonEffect(enemy, effectParticle, poison));
						StartCoroutine(PoisonEffect(enemy1, effectParticle1, poison1));
					}
					yield return null;
				}
				special.Release();
				special_idle.Release();
				special_landing.Release();
				special_takeoff.Release();
				yield return new WaitForSeconds(0.2f);
				time = 0.5f;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					poison.opacity = 1 - t / time;
					poison1.opacity = 1 - t / time;
					yield return null;
				}
				poison.transform.localPosition = new Vector3(0, 20, -1);
				poison1.transform.localPosition = new Vector3(0, 20, -1);
				// The first enemy attacks, and on frames where its event reads "act" the hero is
				// switched to its damage action.
				var attack = enemy.SetAction("e_unit_attack").Retain();
				while (!attack.isFinished)
				{
					if (attack.currentEvent == "act")
					{
						c.SetAction("e_unit_damage").Retain();
					}
					yield return null;
				}

				attack.Release();
				yield return new WaitForSeconds(0.4f);
				// Passing isDead true makes PoisonEffect start MakeDead instead of the damage
				// action. Meanwhile the poison sprite rises and the particle plays again.
				StartCoroutine(PoisonEffect(enemy, effectParticle, poison, true));
				StartCoroutine(PoisonEffect(enemy1, effectParticle1, poison1, true));
				yield return new WaitForSeconds(0.3f);
				time = 0.5f;
				// Fades the poison sprites out after the death burst; the next pass resets their
				// position.
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					poison.opacity = 1 - t / time;
					poison1.opacity = 1 - t / time;
					yield return null;
				}

				yield return new WaitForSeconds(0.6f);
			}
		}


		/// <summary>
		/// Runs one poison hit on c. It plays the damage action, or, when isDead is true, starts
		/// MakeDead without waiting for it. It then fades the sprite in while raising it, plays the
		/// particle to its end and releases it.
		/// </summary>
		private IEnumerator PoisonEffect(Creature c, AnimationBase effectParticle, PPSprite poison, bool isDead = false)
		{
			if (!isDead) c.SetAction("e_unit_damage").Retain();
			else { StartCoroutine(MakeDead(c)); }
			var time = 0.3f;
			for (var t = 0f; t < time; t += Time.deltaTime)
			{
				// The rise accumulates per frame: at 60 fps about 18 frames each add 4 * k/18,
				// roughly 34 units in total. The two-argument Vector3 also sets z to 0.
				poison.transform.localPosition = new Vector3(poison.transform.localPosition.x, poison.transform.localPosition.y + 4 * (t / time));
				poison.opacity = t / time;
				yield return null;
			}
			effectParticle.gameObject.SetActive(true);
			effectParticle.Play();
			while (!effectParticle.isFinished)
			{
				yield return null;
			}
			effectParticle.Release();
		}


		/// <summary>
		/// Black dragon scene with three identical enemies in a row. The dragon flies right across
		/// them, and each enemy dies with a fire effect as the dragon passes it.
		/// </summary>
		private IEnumerator DragonBlackAnimation(Creature c)
		{
			Transform tr = c.transform;
			Vector3 center = tr.localPosition;
			Vector3 walk = (center + new Vector3(-160, 0));
			// The flight spans 320 units from walk to walk_to_attack; at moveSpeed 100 with the
			// 1.63 factor it takes about 1.96 s.
			Vector3 walk_to_attack = (center + new Vector3(160, 0));
			Vector3 enemyPos = (center + new Vector3(-70, 0));
			var enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
			Creature enemy = enemyMeta.creature;
			Transform tr_enemy = enemy.transform;
			MakeEnemy(enemy, enemyMeta, enemyPos);

			Vector3 enemyPos1 = (center + new Vector3(20, 0));
			var enemyMeta1 = Instantiate(CreatureMetadata.Find("Peasant"));
			Creature enemy1 = enemyMeta1.creature;
			Transform tr_enemy1 = enemy1.transform;
			MakeEnemy(enemy1, enemyMeta1, enemyPos1);

			Vector3 enemyPos2 = (center + new Vector3(110, 0));
			var enemyMeta2 = Instantiate(CreatureMetadata.Find("Peasant"));
			Creature enemy2 = enemyMeta2.creature;
			Transform tr_enemy2 = enemy2.transform;
			MakeEnemy(enemy2, enemyMeta2, enemyPos2);

			// One fire effect per enemy, attached to it and inactive until DragonBlackEffect plays
			// it.
			ParticleAnimation effectParticle0 = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_barbarian_firewave_offer"));
			effectParticle0.transform.AttachTo(enemy.transform, new Vector3(0, 0, -1));
			effectParticle0.gameObject.SetActive(false);
			ParticleAnimation effectParticle1 = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_barbarian_firewave_offer"));
			effectParticle1.transform.AttachTo(enemy1.transform, new Vector3(0, 0, -1));
			effectParticle1.gameObject.SetActive(false);
			ParticleAnimation effectParticle2 = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_barbarian_firewave_offer"));
			effectParticle2.transform.AttachTo(enemy2.transform, new Vector3(0, 0, -1));
			effectParticle2.gameObject.SetActive(false);

			while (true)
			{
				c.Look(true);
				c.SetMoving();
				Vector3 pos = tr.localPosition;
				// On later passes the dragon starts at walk_to_attack, 320 units right of walk,
				// and walks back.
				float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					tr.localPosition = Vector3.Lerp(pos, walk, t / time);
					yield return null;
				}
				tr.localPosition = walk;
				c.Look(false);
				c.SetIdle();

				yield return new WaitForSeconds(0.5f);
				enemy.Look(true);
				enemy.SetAlive();
				enemy1.Look(true);
				enemy1.SetAlive();
				enemy2.Look(true);
				enemy2.SetAlive();

				time = 0.5f;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					enemy.opacityController.opacityController.opacity = t / time;
					enemy1.opacityController.opacityController.opacity = t / time;
					enemy2.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1;
				enemy1.opacityController.opacityController.opacity = 1;
				enemy2.opacityController.opacityController.opacity = 1;
				yield return new WaitForSeconds(0.3f);

				var special_takeoff = c.SetAction("e_unit_special_takeoff").Retain();
				while (!special_takeoff.isFinished)
				{
					yield return null;
				}
				var special_idle = c.SetAction("e_unit_special_idle").Retain();
				pos = tr.localPosition;
				time = Mathf.Abs(pos.x - walk_to_attack.x) / (c.moveSpeed * 1.63f);

				// One flag per enemy ensures its effect starts only once per flight. It fires on
				// the first frame the dragon's x passes the enemy's x; the slots are at -70, 20
				// and 110 from center.
				bool _emeny = false;
				bool _enemy1 = false;
				bool _enemy2 = false;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					tr.localPosition = Vector3.Lerp(walk, walk_to_attack, t / time);
					if (tr.localPosition.x > enemy.transform.localPosition.x && !_emeny)
					{
						_emeny = true;
						StartCoroutine(DragonBlackEffect(enemy, effectParticle0));
					}
					if (tr.localPosition.x > enemy1.transform.localPosition.x && !_enemy1)
					{
						_enemy1 = true;
						StartCoroutine(DragonBlackEffect(enemy1, effectParticle1));
					}
					if (tr.localPosition.x > enemy2.transform.localPosition.x && !_enemy2)
					{
						_enemy2 = true;
						StartCoroutine(DragonBlackEffect(enemy2, effectParticle2));
					}

					yield return null;
				}
				tr.localPosition = walk_to_attack;
				var special_landing = c.SetAction("e_unit_special_landing").Retain();
				while (!special_landing.isFinished)
				{
					yield return null;
				}
				special_idle.Release();
				special_landing.Release();
				special_takeoff.Release();
				yield return new WaitForSeconds(1f);
			}
		}


		/// <summary>
		/// Starts c's death without waiting for it, plays the effect to its end and releases it so
		/// it can be reused on the next pass.
		/// </summary>
		private IEnumerator DragonBlackEffect(Creature c, AnimationBase effectParticle)
		{
			StartCoroutine(MakeDead(c));
			effectParticle.gameObject.SetActive(true);
			effectParticle.Play();
			while (!effectParticle.isFinished)
			{
				yield return null;
			}
			effectParticle.Release();
		}


		/// <summary>
		/// Red dragon scene. The dragon walks left and takes off 450 units straight up. It then
		/// reappears above a point 90 units right of center and drops onto it, killing all three
		/// enemies at the landing's "act" event.
		/// </summary>
		private IEnumerator DragonRedAnimation(Creature c)
		{
			Transform tr = c.transform;
			Vector3 center = tr.localPosition;
			Vector3 walk = (center + new Vector3(-160, 0));
			// walk_up and walk_up1 sit 450 units above ground and 2 units nearer in z.
			// walk_to_attack is the landing spot directly under walk_up1.
			Vector3 walk_up = walk + new Vector3(0, 450, -2);
			Vector3 walk_up1 = center + new Vector3(90, 450, -2);
			Vector3 walk_to_attack = center + new Vector3(90, 0, -2);
			Vector3 enemyPos = (center + new Vector3(10, 0));
			var enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
			Creature enemy = enemyMeta.creature;
			Transform tr_enemy = enemy.transform;
			MakeEnemy(enemy, enemyMeta, enemyPos);

			Vector3 enemyPos1 = (center + new Vector3(120, 60));
			var enemyMeta1 = Instantiate(CreatureMetadata.Find("Peasant"));
			Creature enemy1 = enemyMeta1.creature;
			Transform tr_enemy1 = enemy1.transform;
			MakeEnemy(enemy1, enemyMeta1, enemyPos1);

			Vector3 enemyPos2 = (center + new Vector3(200, 0));
			var enemyMeta2 = Instantiate(CreatureMetadata.Find("Peasant"));
			Creature enemy2 = enemyMeta2.creature;
			Transform tr_enemy2 = enemy2.transform;
			MakeEnemy(enemy2, enemyMeta2, enemyPos2);

			ParticleAnimation effectParticle0 = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_dragonred_firewave_offer"));
			// The fire wave is attached to the dragon, not to an enemy, so it plays where the
			// dragon lands.
			effectParticle0.transform.AttachTo(c.transform, new Vector3(0, 0, -1));
			effectParticle0.gameObject.SetActive(false);
			while (true)
			{
				c.Look(true);
				c.SetMoving();
				Vector3 pos = tr.localPosition;
				float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					tr.localPosition = Vector3.Lerp(pos, walk, t / time);
					yield return null;
				}
				tr.localPosition = walk;
				c.Look(false);
				c.SetIdle();

				yield return new WaitForSeconds(0.5f);
				enemy.Look(true);
				enemy.SetAlive();
				enemy1.Look(true);
				enemy1.SetAlive();
				enemy2.Look(true);
				enemy2.SetAlive();

				time = 0.5f;
				for (float t = 0; t < time; t += Time.deltaTime)
				{
					enemy.opacityController.opacityController.opacity = t / time;
					enemy1.opacityController.opacityController.opacity = t / time;
					enemy2.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1;
				enemy1.opacityController.opacityController.opacity = 1;
				enemy2.opacityController.opacityController.opacity = 1;
				yield return new WaitForSeconds(0.3f);

				var special_takeoff = c.SetAction("e_unit_special_takeoff").Retain();
				// Moves on at the takeoff's "up" event instead of waiting for the action to
				// finish.
				while (special_takeoff.currentEvent != "up")
				{
					yield return null;
				}
				pos = tr.localPosition;
				var special_idle = c.SetAction("e_unit_special_idle").Retain();
				// The inner loop lerps up to walk_up over 0.4 s and then snaps to walk_up1, which
				// ends this while on its first pass. The horizontal jump happens while the dragon
				// is 450 units up.
				while (tr.localPosition != walk_up1)
				{
					time = 0.4f;

					for (float t = 0; t < time; t += Time.deltaTime)
					{
						tr.localPosition = Vector3.Lerp(pos, walk_up, t / time);
						yield return null;
					}
					tr.localPosition = walk_up1;
					yield return null;
				}

				yield return new WaitForSeconds(0.25f);

				var special_landing = c.SetAction("e_unit_special_landing").Retain();
				special_idle.Release();
				time = 0.4f;

				// The first pass lerps from walk_up1 down to walk_to_attack over 0.4 s and then
				// snaps there. Later passes skip the move because the dragon is already in place,
				// and the while repeats until the landing action finishes.
				while (!special_landing.isFinished)
				{
					for (float t = 0; t < time; t += Time.deltaTime)
					{
						if (tr.localPosition != walk_to_attack)
						{
							tr.localPosition = Vector3.Lerp(walk_up1, walk_to_attack, t / time);
						}
						// On each frame the landing event reads "act", the fire wave and all three
						// deaths are started, and one extra frame is yielded.
						if (special_landing.currentEvent == "act")
						{
							StartCoroutine(VampCoroutine(effectParticle0));
							StartCoroutine(MakeDead(enemy));
							StartCoroutine(MakeDead(enemy1));
							StartCoroutine(MakeDead(enemy2));
							yield return null;
						}
						yield return null;
					}
					tr.localPosition = walk_to_attack;
					yield return null;
				}

				special_landing.Release();
				special_takeoff.Release();
				yield return new WaitForSeconds(1f);
			}
		}


		/// <summary>
		/// Plays aim and moves it from from to to over 0.5 s. It then puts the projectile back at
		/// from, releases and hides it. Callers that yield on this wait for the whole flight.
		/// </summary>
		private static IEnumerator WizardAimCoroutine(Vector3 from, Vector3 to, AnimationBase aim)
		{
			aim.gameObject.SetActive(true);
			aim.Play();
			var time = 0.5f;
			for (var t = 0f; t < time; t += Time.deltaTime)
			{
				aim.transform.localPosition = Vector3.Lerp(from, to, t / time);
				yield return null;
			}
			aim.transform.localPosition = from;
			aim.Release();
			aim.gameObject.SetActive(false);
		}


		/// <summary>
		/// Works like WizardAimCoroutine but with a 0.3 s flight.
		/// </summary>
		private static IEnumerator ArbalesterAimCoroutine(Vector3 from, Vector3 to, AnimationBase aim)
		{
			aim.gameObject.SetActive(true);
			aim.Play();
			var time = 0.3f;
			for (var t = 0f; t < time; t += Time.deltaTime)
			{
				aim.transform.localPosition = Vector3.Lerp(from, to, t / time);
				yield return null;
			}
			aim.transform.localPosition = from;
			aim.Release();
			aim.gameObject.SetActive(false);
		}


		/// <summary>
		/// Shows vamp, plays it until isFinished and releases it; the object is left active
		/// afterwards.
		/// </summary>
		private static IEnumerator VampCoroutine(AnimationBase vamp)
		{
			vamp.gameObject.SetActive(true);
			vamp.Play();
			while (!vamp.isFinished)
			{
				yield return null;
			}
			vamp.Release();
		}


		/// <summary>
		/// Fades stone from opacity 1 to 0 over 0.5 s and ends at exactly 0.
		/// </summary>
		private static IEnumerator StoneHide(PPSprite stone)
		{
			var time = 0.5f;
			for (var t = 0f; t < time; t += Time.deltaTime)
			{
				stone.opacity = 1 - t / time;
				yield return null;
			}
			stone.opacity = 0;
		}


		/// <summary>
		/// Fades the enemy, and rootsOpacity when it is set, from 1 to 0 over 0.5 s. Only the enemy
		/// is set to exactly 0 at the end.
		/// </summary>
		private static IEnumerator EnemyHide(Creature enemy, PPOpacityController rootsOpacity)
		{
			var time = 0.5f;
			for (var t = 0f; t < time; t += Time.deltaTime)
			{
				enemy.opacityController.opacityController.opacity = 1 - t / time;
				// Unity's bool conversion on the component is false when it is null or destroyed.
				if (rootsOpacity)
				{
					rootsOpacity.opacity = 1 - t / time;
				}
				yield return null;
			}
			enemy.opacityController.opacityController.opacity = 0;
		}


		/// <summary>
		/// Plays the enemy's death action to its end, fades the enemy from 1 to 0 over 0.5 s, then
		/// releases the handle. The enemy is left at opacity 0, which the scenes rely on when
		/// fading it back in.
		/// </summary>
		private static IEnumerator MakeDead(Creature enemy)
		{
			var dead = enemy.SetDead(false).Retain();

			while (!dead.isFinished)
			{
				yield return null;
			}
			var time = 0.5f;
			// Forces full opacity first so the fade starts from 1, whatever state the death action
			// left.
			enemy.opacityController.opacityController.opacity = 1;
			for (var t = 0f; t < time; t += Time.deltaTime)
			{
				enemy.opacityController.opacityController.opacity = 1 - t / time;
				yield return null;
			}
			enemy.opacityController.opacityController.opacity = 0;

			dead.Release();

		}


		/// <summary>
		/// Fades the enemy in over 0.5 + additionalTime seconds, but t starts at 0.25. With
		/// additionalTime 0, opacity begins at 0.5 and reaches 1 after 0.25 s. This writes
		/// opacityController.opacity directly rather than the nested controller.
		/// </summary>
		private static IEnumerator MakeVisible(Creature enemy, float additionalTime)
		{
			var time = 0.5f + additionalTime;
			for (var t = 0.25f; t < time; t += Time.deltaTime)
			{
				enemy.opacityController.opacity = t / time;
				yield return null;
			}
			enemy.opacityController.opacity = 1;
		}

		/// <summary>
		/// Revives infernal, calls Look(false) and fades it from 0 to 1 over 1 s.
		/// </summary>
		private static IEnumerator ShowInfernal(Creature infernal)
		{
			var time = 1f;
			infernal.SetAlive();
			infernal.Look(false);
			infernal.opacityController.opacityController.opacity = 0;
			for (var t = 0f; t < time; t += Time.deltaTime)
			{
				infernal.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			infernal.opacityController.opacityController.opacity = 1;
		}
	}
}
