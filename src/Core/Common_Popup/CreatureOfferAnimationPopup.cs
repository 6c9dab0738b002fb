/*
 * Stages looping demo scenes for creature offers in a popup. Each per-creature routine spawns
 * helper creatures through MakeEnemy and attaches effect prefabs to creature transforms, either
 * inactive or at zero opacity. It then walks the offered creature aside and repeats an endless
 * cycle of fade-in, action and effect. Each action is retained, polled every frame until
 * isFinished, and released. A named event ("act" or "!act") starts side coroutines on this same
 * object, so projectiles and effects run alongside the polling. Walks use one pattern: duration is
 * the x distance over moveSpeed, the position is lerped with Time.deltaTime, then snapped to the
 * target.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using RalteNex;

namespace BravelandOnline {

public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup
{
		
	/// <summary>
	/// Sets up a Peasant at +180 and a Digger at c's start spot, and moves c 180 to the left. Then
	/// it loops forever: the peasant walks 95 units in, attacks the digger and walks back. After
	/// that, c's special throws a projectile and shows heal and damage-buff effects on the digger.
	/// </summary>
	IEnumerator AlchemistAnimation(Creature c)
	{
		var tr = c.transform;		
		var center = tr.localPosition;
		// The walk target and the peasant spot both sit at z −1 relative to c; Look(true) is used
		// before leftward walks and Look(false) before rightward ones.
		var walk = center + new Vector3(-180.0f, 0.0f, -1.0f);
		var enemyPos = center + new Vector3(+180.0f, 0.0f, -1.0f);

		var enemyMeta = Instantiate (CreatureMetadata.Find ("Peasant"));
		var enemy = enemyMeta.creature;		
		MakeEnemy(enemy, enemyMeta, enemyPos);

		// The two-argument Vector3 leaves z at 0, so the digger stands exactly where c started.
		var diggerPos = center + new Vector3(+0.0f, 0.0f);

		var diggerMeta = Instantiate (CreatureMetadata.Find ("Digger"));
		var digger = diggerMeta.creature;
		digger.Look(true);
		MakeEnemy(digger, diggerMeta, diggerPos);

		// prepare projectile
		var projectile = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/AlchemistProjectileOfferPopup"));
		// The projectile is parented to c but hidden; ProjectileAlchemistAnimate later sets its
		// world position directly, so the attach offset only matters until then.
		projectile.transform.AttachTo(c.transform, Vector3.zero);
		projectile.transform.Rotate(new Vector3(0.0f, 0.0f, -2.0f));
		projectile.gameObject.SetActive(false);

		var projectileParticle = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_alchemist_fireball_tail_offer"));
		projectileParticle.transform.AttachTo(projectile.transform, new Vector3(-10.0f, -10.0f, -1.0f));
		projectileParticle.gameObject.SetActive(false);

		var effectParticle = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_heal_alchemist_target_offer"));
		effectParticle.transform.AttachTo(digger.transform, new Vector3(+0.0f, -20.0f, -1.0f));
		effectParticle.gameObject.SetActive(false);

		var damageBuff = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDamage"));
		// The height offset comes from c.visualHeight even though the icon hangs on the digger.
		damageBuff.transform.AttachTo(digger.transform, new Vector3(-10, c.visualHeight - 15.0f, -1.0f));
		// Both buff icons stay active but fully transparent until MakeEffect reveals them.
		damageBuff.opacity = 0.0f;
		damageBuff.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		damageBuff.gameObject.SetActive(true);

		var damageBuffArrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowUp"));
		damageBuffArrow.transform.AttachTo(digger.transform, new Vector3(20, c.visualHeight - 5.0f, -1.0f));
		damageBuffArrow.opacity = 0.0f;
		damageBuffArrow.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		damageBuffArrow.gameObject.SetActive(true);

		yield return null;

		yield return new WaitForSeconds(0.5f);

		c.Look (true);
		c.SetMoving ();

		{
			float time;

			var pos = tr.localPosition;
			// Duration is distance over speed: with moveSpeed 90, the 180-unit walk takes 2
			// seconds. The lerp uses t/time below 1, so the snap after the loop lands c exactly on
			// walk.
			time = Mathf.Abs (pos.x - walk.x) / c.moveSpeed;

			for (var t = 0.0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp (center, walk, t / time);
				yield return null;
			}

			tr.localPosition = walk;
		}

		c.Look (false);
		c.SetIdle ();

		enemy.transform.localPosition = enemyPos;
		enemy.SetAlive();

		digger.transform.localPosition = diggerPos;
		digger.SetAlive();

		{
			// Fades both helpers in together over half a second: at t = 0.25 their opacity is 0.5,
			// and the final assignment guarantees exactly 1.
			var time = 0.5f;

			for (var t = 0.0f; t < time; t += Time.deltaTime) {
				enemy.opacityController.opacityController.opacity = t / time;
				digger.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			enemy.opacityController.opacityController.opacity = 1.0f;
			digger.opacityController.opacityController.opacity = 1.0f;
		}

		yield return new WaitForSeconds(0.5f);

		while (true)
		{
			enemy.SetMoving ();

			var from = enemyPos;
			// Subtracting (95, 0, −1) moves the peasant 95 left and raises z by 1, so the attack
			// spot has z equal to center.z.
			var to = enemyPos - new Vector3 (95.0f, 0.0f, -1.0f);

			{
				var time = Mathf.Abs (from.x - to.x) / enemy.moveSpeed;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					enemy.transform.localPosition = Vector3.Lerp (from, to, t / time);
					yield return null;
				}
			}
			enemy.SetIdle ();

			yield return new WaitForSeconds (0.3f);

			// The retained action is released only after it finishes, once this loop ends.
			var attack = enemy.SetAction ("e_unit_attack").Retain ();
			while (!attack.isFinished) {
				// The peasant's attack marks its hit with the event name "!act", unlike the "act"
				// used by c's actions.
				if (attack.currentEvent == "!act") {
					StartCoroutine (EnemyDamaged (digger));
				}
				yield return null;
			}
			attack.Release ();
			yield return new WaitForSeconds (0.45f);

			enemy.Look (false);
			enemy.SetMoving ();
			{
				// Swapping the endpoints makes the peasant retrace the same 95-unit path back to
				// enemyPos, z included.
				var tmp = from;
				from = to;
				to = tmp;
			}
			{
				var time = Mathf.Abs (from.x - to.x) / enemy.moveSpeed;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					enemy.transform.localPosition = Vector3.Lerp (from, to, t / time);
					yield return null;
				}
			}
			enemy.SetIdle ();
			enemy.Look (true);
			yield return new WaitForSeconds (0.45f);


			var special = c.SetAction ("e_unit_special").Retain ();
			while (!special.isFinished) {
				if (special.currentEvent == "act") {
					// Start and end are world coordinates because the projectile routine assigns
					// transform.position. The peasant is passed as the creature for MakeEffect,
					// but the buff icons themselves hang on the digger.
					StartCoroutine (ProjectileAlchemistAnimate(enemy, projectile, projectileParticle, 
					                    new Vector3(-60.0f, 60.0f, -2.0f), new Vector3(10.0f, 50.0f, -2.0f),
					                    effectParticle,
					                    damageBuff,
					                    damageBuffArrow));
				}
				yield return null;
			}
			special.Release ();
			yield return new WaitForSeconds (0.45f);
		}
	}
		
	/// <summary>
	/// Shows the projectile and its tail and flies them along a curve from start to end at 500
	/// units per second. It then hides both, starts MakeEffect and plays the target effect until it
	/// finishes. The projectile objects are reused on every cycle, so each call reactivates and
	/// replays them.
	/// </summary>
	IEnumerator ProjectileAlchemistAnimate(Creature c, AnimationBase projectile, AnimationBase projectileParticle, 
	                                                  Vector3 positionStart, Vector3 positionEnd, AnimationBase aim_effect, PPSprite effect_1, PPSprite effect_2)
	{
		projectile.gameObject.SetActive(true);
		projectile.Play();

		projectileParticle.gameObject.SetActive(true);
		projectileParticle.Play();

		projectile.transform.position = positionStart;

		yield return null; // wait for transform change and repalcement in hierarchy

		// For the Alchemist call, the difference is (70, −10, 0), giving a length of about 70.7
		// and a flight of about 0.14 s.
		var length = (positionEnd - positionStart).magnitude;

		// calculate path
		var mid = 0.5f * (positionStart + positionEnd + new Vector3 (0.0f, 20.0f, -2.0f));
		var pos = positionStart;

		var time = length / 500;
		var t = 0.0f;
		while (t < time) {
			// Yielding before advancing t means the first move happens one frame after launch. The
			// last frame can push tt slightly above 1, because t grows before the check.
			yield return null;
			t += Time.deltaTime;

			var tt = t / time;

			pos = Utilities.Bezier (tt, positionStart, mid, positionEnd);
			// Every frame pins the projectile to z −5, whatever depth the path gives.
			pos.z = -5.0f;

			projectile.transform.position = pos;
		}

		projectile.Release();
		projectile.gameObject.SetActive(false);

		projectileParticle.Release();
		projectileParticle.gameObject.SetActive(false);

		// MakeEffect is started, not awaited, so the buff icons animate while the target effect
		// plays.
		StartCoroutine (MakeEffect (c, effect_1, effect_2, false));

		aim_effect.gameObject.SetActive(true);
		aim_effect.Play();

		while (!aim_effect.isFinished) {
			yield return null;
		}
		aim_effect.Release();

		yield return new WaitForSeconds (0.02f);
	}

	/// <summary>
	/// Moves c 150 left at 1.23 times its speed and fades in a Peasant at +150. c's special then
	/// reveals the buff icons and the heal particle on c. Next, c runs from −150 to +65 and
	/// attacks, killing the peasant on "act". Later cycles start the left walk from +65.
	/// </summary>
	IEnumerator RiderAnimation(Creature c)
	{
		var tr = c.transform;		
		var center = tr.localPosition;
		var walk = center + new Vector3(-150.0f, 0.0f, -1.0f);
		var enemyPos = center + new Vector3(+150.0f, 0.0f, +0.0f);

		var enemyMeta = Instantiate (CreatureMetadata.Find ("Peasant"));
		var enemy = enemyMeta.creature;
		var heal = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_elixir_speed_offer"));

		heal.transform.AttachTo(c.transform, new Vector3(0.0f, 35.0f,-1.1f));
		heal.gameObject.SetActive(false);

		var boot = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDamage"));

		boot.transform.AttachTo(c.transform, new Vector3(20, c.visualHeight - 5.0f, -1.0f));
		boot.opacity = 0.0f;
		boot.gameObject.SetActive(true);

		var arrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowUp"));

		arrow.transform.AttachTo(c.transform, new Vector3(-10, c.visualHeight - 5.0f, -1.0f));
		arrow.opacity = 0.0f;
		arrow.gameObject.SetActive(true);

		MakeEnemy(enemy, enemyMeta, enemyPos);

		yield return null;

		yield return new WaitForSeconds(0.5f);

		while (true) {
			c.Look (true);
			c.SetMoving ();

			{
				var pos = tr.localPosition;
				// With moveSpeed 100, the effective speed is 123 units per second. The first
				// 150-unit walk takes about 1.22 s, and the 215-unit walk back from +65 on later
				// cycles takes about 1.75 s.
				var time = Mathf.Abs (pos.x - walk.x) / (c.moveSpeed * 1.23f);
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					tr.localPosition = Vector3.Lerp (pos, walk, t / time);
					yield return null;
				}

				tr.localPosition = walk;
			}

			c.Look (false);
			c.SetIdle ();

			yield return new WaitForSeconds(0.8f);

			enemy.transform.localPosition = enemyPos;
			enemy.SetAlive ();

			{
				var time = 0.5f;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1.0f;
			}
			yield return new WaitForSeconds(0.5f);

			var ability = c.SetAction ("e_unit_special").Retain ();
			while (!ability.isFinished) {
				if (ability.currentEvent == "act") {
					StartCoroutine(MakeEffect (c, boot, arrow, false));
					StartCoroutine(VampCoroutine (heal));
				}
				yield return null;
			}
			// The 0.2 s wait comes before Release here, so the special stays retained through that
			// pause.
			yield return new WaitForSeconds(0.2f);
			ability.Release ();
			c.SetIdleAnimation ("e_unit_idle", null);
			c.SetMoving ();
			{
				// from repeats the walk spot, where c is standing after the left walk and the
				// special.
				var from = center + new Vector3 (-150.0f, 0.0f, -1.0f);
				// z goes from −1 to 0 during this run, because only from carries the −1 depth.
				var to = center + new Vector3(65.0f, 0.0f, 0.0f);
				{
					var time = Mathf.Abs (from.x - to.x) / c.moveSpeed;
					for (var t = 0.0f; t < time; t += Time.deltaTime) {
						c.transform.localPosition = Vector3.Lerp (from, to, t / time);
						yield return null;
					}

					c.transform.localPosition = to;
				}
			}
			c.SetIdle ();

			var attack = c.SetAction ("e_unit_attack").Retain ();
			while (!attack.isFinished) {
				if (attack.currentEvent == "act") {
					StartCoroutine (MakeDead (enemy));
				}
				yield return null;
			}
			attack.Release ();
			yield return new WaitForSeconds(1.0f);
		}
	}

	/// <summary>
	/// c walks 150 left once. Then it loops forever: a Peasant fades in at +150 and c's special
	/// shoots it. The peasant gets speed-buff icons and a particle effect, walks to c's original
	/// spot and fades out.
	/// </summary>
	IEnumerator SniperAnimation(Creature c)
	{
		var tr = c.transform;
		var center = tr.localPosition;
		var walk = center + new Vector3(-150.0f, 0.0f, -1.0f);
		var enemyPos = center + new Vector3(+150.0f, 0.0f);

		var enemyMeta = Instantiate (CreatureMetadata.Find ("Peasant"));
		var enemy = enemyMeta.creature;
		MakeEnemy(enemy, enemyMeta, enemyPos);

		// prepare projectile
		var projectile = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/SniperProjectileOfferPopup"));
		projectile.transform.AttachTo(c.transform, new Vector3(0.0f, 0.0f, -2.0f));
		projectile.gameObject.SetActive(false);


		var effectParticle = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_elixir_speed_offer"));
		effectParticle.transform.AttachTo(enemy.transform, new Vector3(-10.0f, -10.0f, -2.0f));
		effectParticle.gameObject.SetActive(false);

		var speedBuffboot = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconOffer"));
		speedBuffboot.transform.AttachTo(enemy.transform, new Vector3(-20, enemy.visualHeight, -1.0f));
		speedBuffboot.opacity = 0.0f;
		speedBuffboot.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
		speedBuffboot.gameObject.SetActive(true);

		var speedBuffArrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
		speedBuffArrow.transform.AttachTo(enemy.transform, new Vector3(27, enemy.visualHeight, -1.0f));
		speedBuffArrow.opacity = 0.0f;
		speedBuffArrow.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
		speedBuffArrow.gameObject.SetActive(true);

		// Unlike the other routines, there is no extra half-second pause after the setup frame.
		yield return null;

		c.Look (true);
		c.SetMoving ();

		{
			var pos = tr.localPosition;
			var time = Mathf.Abs (pos.x - walk.x) / c.moveSpeed;
			for (var t = 0.0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp (center, walk, t / time);
				yield return null;
			}

			tr.localPosition = walk;
		}

		c.Look (false);
		c.SetIdle ();

		while (true) 
		{
			enemy.transform.localPosition = enemyPos;
			enemy.SetAlive ();

			{
				var time = 0.5f;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1.0f;
			}

			var special = c.SetAction ("e_unit_special").Retain ();
			while (!special.isFinished) {
				if (special.currentEvent == "act") {
					// The positions are local to c, because the projectile is parented to c and
					// moved with localPosition. 223 units at 850 per second take about 0.26 s.
					StartCoroutine (ProjectileSniperAnimate (enemy, projectile, new Vector3 (37.0f, 50.0f, -1.0f), new Vector3 (260.0f, 40.0f, -3.0f)));
				}
				yield return null;
			}

			// The buff reveal starts only after the special finishes, and this is the only call
			// that passes true.
			StartCoroutine(MakeEffect (enemy, speedBuffboot, speedBuffArrow, true));

			effectParticle.gameObject.SetActive(true);
			effectParticle.Play();
			while (!effectParticle.isFinished) {
				yield return null;
			}
			effectParticle.Release();
			// The special is released only after the particle effect has finished.
			special.Release ();

			yield return new WaitForSeconds(0.5f);

			enemy.SetMoving ();
			{
				// This walk has no final snap, so the peasant stops on the last lerp step just
				// short of center.
				var from = center + new Vector3(+150.0f, 0.0f);
				var to = center;
				{
					var time = Mathf.Abs (from.x - to.x) / enemy.moveSpeed;
					for (var t = 0.0f; t < time; t += Time.deltaTime) {
						enemy.transform.localPosition = Vector3.Lerp (from, to, t / time);
						yield return null;
					}
				}
			}
			enemy.SetIdle ();

			yield return new WaitForSeconds(0.8f);
			{
				var time = 0.5f;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					// Fades the peasant out from 1 to 0. The next cycle then moves it back to
					// enemyPos and calls SetAlive before fading it in again.
					enemy.opacityController.opacityController.opacity = 1.0f - t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 0.0f;
			}
			yield return new WaitForSeconds(0.8f);
		}
	}

	/// <summary>
	/// Moves the projectile in a straight line in local space at 850 units per second, measured
	/// along x only. It then hides the projectile and starts the damage action on the target.
	/// </summary>
	IEnumerator ProjectileSniperAnimate(Creature c, AnimationBase projectile, Vector3 positionStart, Vector3 positionEnd)
	{
		projectile.gameObject.SetActive(true);
		projectile.Play();

		var time = Mathf.Abs(positionStart.x - positionEnd.x) / 850.0f;

		for (var t = 0.0f; t < time; t += Time.deltaTime) {
			projectile.transform.localPosition = Vector3.Lerp (positionStart, positionEnd, t / time);
			yield return null;
		}
		projectile.Release();
		projectile.gameObject.SetActive(false);

		c.SetAction ("e_unit_damage").Retain ();

		yield return new WaitForSeconds (0.02f);
	}

	/// <summary>
	/// Places a Bandit just 40 units right of c's start and hangs four stun stars above it. Each
	/// cycle, c walks to −150 and the bandit fades in. c then steps to −40 and uses its special,
	/// which fades the stars in. After that c plays "e_unit_rare" for a second and kills the bandit
	/// with its attack.
	/// </summary>
	IEnumerator BullyAnimation(Creature c)
	{
		var tr = c.transform;		
		var center = tr.localPosition;
		var walk = center + new Vector3(-150.0f, 0.0f);
		var walk_to_attack = center + new Vector3(-40.0f, 0.0f);
		var enemyPos = center + new Vector3(+40.0f, 0.0f);

		var enemyMeta = Instantiate (CreatureMetadata.Find ("Bandit"));
		var enemy = enemyMeta.creature;

		var tr_enemy = enemy.transform;
		MakeEnemy(enemy, enemyMeta, enemyPos);

		var additional = (GameObject)Instantiate (Resources.Load<GameObject>("Prefabs/Offers/AdditionalPrefab"));
		additional.transform.AttachTo (enemy.transform, new Vector3(0.0f, enemy.visualHeight, 0.0f));
		additional.gameObject.SetActive (true);

		// stunStars and stunStarsOpacity are parallel arrays; index i in both refers to the same
		// star.
		var stunStars = new MoveElliptic[4]
		{
			Instantiate(Resources.Load<MoveElliptic>("Prefabs/Offers/StunStarOffer")),
			Instantiate(Resources.Load<MoveElliptic>("Prefabs/Offers/StunStarOffer2")),
			Instantiate(Resources.Load<MoveElliptic>("Prefabs/Offers/StunStarOffer3")),
			Instantiate(Resources.Load<MoveElliptic>("Prefabs/Offers/StunStarOffer4"))
		}; 

		var stunStarsOpacity = new PPSprite[4];

		for (var i = 0; i < stunStars.Length; i++) {
			stunStars[i].transform.AttachTo(additional.transform);
			stunStars[i].gameObject.SetActive(true);

			stunStarsOpacity[i] = stunStars[i].GetComponent<PPSprite>();
			stunStarsOpacity[i].opacity = 0.0f;

			stunStars[i].onPopup = true;
		}

		while (true) {
			c.Look (true);
			c.SetMoving ();

			{
				var pos = tr.localPosition;
				var time = Mathf.Abs (pos.x - walk.x) / c.moveSpeed;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					tr.localPosition = Vector3.Lerp (pos, walk, t / time);
					yield return null;
				}

				tr.localPosition = walk;
			}

			c.Look (false);
			c.SetIdle ();

			yield return new WaitForSeconds(0.8f);
			enemy.Look (true);
			tr_enemy.localPosition = enemyPos;
			enemy.SetAlive();

			{
				var time = 0.5f;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1.0f;
			}
	
			yield return new WaitForSeconds(0.3f);

			// walking to the stun spot
			c.SetMoving ();
			{
				var pos = tr.localPosition;
				var time = Mathf.Abs (pos.x - walk_to_attack.x) / c.moveSpeed;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					// The lerp starts at walk, which matches tr.localPosition because the earlier
					// walk snapped there.
					tr.localPosition = Vector3.Lerp (walk, walk_to_attack, t / time);
					yield return null;
				}

				tr.localPosition = walk_to_attack;
			}
			c.SetIdle ();

			var special = c.SetAction ("e_unit_special").Retain ();
			while (!special.isFinished) {
				if (special.currentEvent == "act") {
					StartCoroutine (EnemyDamaged(enemy));

					{
						// The fade runs inside the polling loop, so the special isn't polled for
						// these 0.5 s. If the event is still "act" afterwards, the effect and fade
						// start again.
						var time = 0.5f;
						for (var t = 0.0f; t < time; t += Time.deltaTime) {
							for (var i = 0; i < stunStars.Length; i++) {
								stunStarsOpacity [i].opacity = t / time;
							}
							yield return null;
						}
					}
				}
				yield return null;
			}
			special.Release ();
			yield return new WaitForSeconds(1.0f);

			// The stars vanish at once rather than fading, one second after the special ends.
			for (var i = 0; i < stunStars.Length; i++) {
				stunStarsOpacity[i].opacity = 0.0f;
			}

			// The rare action is started but not polled; a fixed one-second wait stands in for its
			// length.
			c.SetAction ("e_unit_rare").Retain ();
			yield return new WaitForSeconds(1.0f);

			var attack = c.SetAction ("e_unit_attack").Retain ();
			while (!attack.isFinished) {
				if (attack.currentEvent == "act") {
					StartCoroutine (MakeDead (enemy));
				}
				yield return null;
			}
			attack.Release ();

			yield return new WaitForSeconds(0.8f);
		}
	}

	/// <summary>
	/// Sets up a Bandit at +150, a mine sprite on c, and a landing effect on the bandit. Each
	/// cycle, c walks left and the bandit fades in. c's special throws the mine; the bandit walks
	/// onto it, the effect plays, the mine hides and the bandit dies.
	/// </summary>
	IEnumerator ArtificerAnimation(Creature c)
	{
		var tr = c.transform;		
		var center = tr.localPosition;
		var walk = center + new Vector3(-150.0f, 0.0f, 0.0f);
		var enemyPos = center + new Vector3(+150.0f, 0.0f, -1.0f);

		var enemyMeta = Instantiate (CreatureMetadata.Find ("Bandit"));
		var enemy = enemyMeta.creature;

		var tr_enemy = enemy.transform;
		MakeEnemy(enemy, enemyMeta, enemyPos);

		var mine = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/MineOffer"));
		mine.transform.AttachTo(c.transform, new Vector3(10.0f, 50.0f, 0.0f));
		mine.opacity = 0.0f;
		mine.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
		mine.gameObject.SetActive(true);

		// The landing effect is obtained through AnimationBase.GetAnimation rather than
		// Instantiate like the other prefabs.
		var aim = AnimationBase.GetAnimation(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_mage_meteor_land_offer"));
		aim.transform.AttachTo(enemy.transform, new Vector3(0.0f, 0.0f, 0.0f));
		aim.gameObject.SetActive(false);

		while (true) {
			c.Look (true);
			c.SetMoving ();

			{
				var pos = tr.localPosition;
				var time = Mathf.Abs (pos.x - walk.x) / c.moveSpeed;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {
					tr.localPosition = Vector3.Lerp (center, walk, t / time);
					yield return null;
				}

				tr.localPosition = walk;
			}

			c.Look (false);
			c.SetIdle ();

			yield return new WaitForSeconds(0.8f);

			enemy.Look (true);
			tr_enemy.localPosition = enemyPos;
			enemy.SetAlive();

			{
				var time = 0.5f;
				// Opacity is zeroed before the fade, so the bandit never flashes at full opacity
				// after SetAlive.
				enemy.opacityController.opacityController.opacity = 0.0f;
				for (var t = 0.0f; t < time; t += Time.deltaTime) {

					enemy.opacityController.opacityController.opacity = t / time;
					yield return null;
				}
				enemy.opacityController.opacityController.opacity = 1.0f;
			}


			yield return new WaitForSeconds(0.7f);

			var special = c.SetAction ("e_unit_special").Retain ();
			while (!special.isFinished) {
				if (special.currentEvent == "act") {
					StartCoroutine (ProjectileArtificerAnimate (mine, new Vector2 (-60.0f, 60.0f), new Vector2(50.0f, -40.0f)));
				}
				yield return null;
			}
			special.Release ();

			yield return new WaitForSeconds(0.3f);

			enemy.SetMoving ();
			{
				var from = center + new Vector3(+150.0f, 0.0f, -20.0f);
				// to is an absolute local position, not relative to center, while from is
				// center-relative.
				var to =  new Vector3(50.0f, 0.0f, -20.0f);
				{
					var time = Mathf.Abs (from.x - to.x) / enemy.moveSpeed;
					for (var t = 0.0f; t < time; t += Time.deltaTime) {
						enemy.transform.localPosition = Vector3.Lerp (from, to, t / time);
						yield return null;
					}
				}
			}
			enemy.SetIdle ();

			// The landing effect starts when the bandit stops walking. The mine is hidden and
			// MakeDead begins in the same frame.
			aim.gameObject.SetActive(true);
			aim.Play();

			mine.opacity = 0.0f;

			StartCoroutine (MakeDead (enemy));

			while (!aim.isFinished) {
				yield return null;
			}
			aim.Release();

			yield return new WaitForSeconds(1.0f);
		}
	}

	/// <summary>
	/// Shows the mine and moves it in world space along a curve at 700 units per second. The mine
	/// stays visible at the end point until ArtificerAnimation hides it.
	/// </summary>
	IEnumerator ProjectileArtificerAnimate(PPSprite mine, Vector2 positionStart, Vector2 positionEnd)
	{
		mine.opacity = 1.0f;

		mine.transform.position = positionStart;

		// For the Artificer call, the difference is (110, −100), giving a length of about 148.7
		// and a flight of about 0.21 s.
		var length = (positionEnd - positionStart).magnitude;

		// calculate path
		var mid = 0.5f * (positionStart + positionEnd + new Vector2 (0.0f, 20.0f));
		// Both the midpoint and pos are built from Vector2 values; converting to Vector3 gives a z
		// of 0. For the Artificer call, mid is (−5, 20): the straight midpoint (−5, 10) raised by
		// 10.
		Vector3 pos = positionStart;

		var time = length / 700;
		var t = 0.0f;
		while (t < time) {
			yield return null;
			t += Time.deltaTime;

			var tt = t / time;

			pos = Utilities.Bezier (tt, positionStart, mid, positionEnd);
			pos.z = 0.0f;

			mine.transform.position = pos;
		}

		yield return new WaitForSeconds (0.02f);
	}
}

}
