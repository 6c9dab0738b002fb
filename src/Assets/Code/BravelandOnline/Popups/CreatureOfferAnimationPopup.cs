/*
 * Scripts short animations for a creature offer popup as coroutines. They cover projectiles flying
 * between creatures, enemies taking damage or dying, and effect sprites or labels that rise while
 * fading in and then fade out. Creature animations are handled the same way: a handle returned by
 * the creature is retained, the coroutine yields one frame at a time until its isFinished is true,
 * and then the handle is released. Effect sprites store their start position first and restore it
 * at the end, so they can be replayed from the same place. MakeEnemy prepares an invisible enemy
 * under the popup's display container, OnAppear starts the stored _animation coroutine, and
 * TimerCoroutine keeps the countdown text current.
 */
namespace BravelandOnline
{
		using RalteNex;
		using System.Collections;
		using UnityEngine;

		public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup
		{
				/// <summary>
				/// Plays the enemy's death animation and waits for it to end; the Retain at the
				/// start is paired with the Release at the end, so the handle is held only while it
				/// is being polled.
				/// </summary>
				private static IEnumerator MakeDeadVisible (Creature enemy)
				{
						var dead = enemy.SetDead (false).Retain ();
						while (!dead.isFinished)
								yield return null;
						dead.Release ();
				}

				/// <summary>
				/// Activates the splash, plays it, waits until it reports finished, then releases
				/// and deactivates it, so the object starts and ends inactive.
				/// </summary>
				private static IEnumerator ThiefKingSplash (SimpleClipAnimation splash)
				{
						splash.gameObject.SetActive (true);
						splash.Play ();
						while (!splash.isFinished)
								yield return null;
						splash.Release ();
						splash.gameObject.SetActive (false);
				}

				/// <summary>
				/// Plays the enemy's damage action first. Boot and arrow then rise and fade in over
				/// 0.5 s and, after an extra second when wait is true, fade out over another 0.5 s
				/// together with the enemy's inner opacity controller, which leaves the enemy
				/// invisible.
				/// </summary>
				private static IEnumerator MakeSlow (Creature enemy, PPSprite boot, PPSprite arrow, bool wait = false)
				{
						var action = enemy.SetAction ("e_unit_damage").Retain ();
						while (!action.isFinished)
								yield return null;
						action.Release ();
						var arrowOrigin = new Vector3 (arrow.transform.localPosition.x, arrow.transform.localPosition.y);
						var bootOrigin = new Vector3 (boot.transform.localPosition.x, boot.transform.localPosition.y);
						var time = 0.5f;
						// Each frame adds 4 * (t / time) to the current y instead of interpolating
						// from the origin, so the rise accumulates: at 60 frames per second t /
						// time steps by 1/30 over 30 frames, which sums to about 4 * 14.5 = 58
						// units.
						for (var t = 0f; t < time; t += Time.deltaTime) {
								arrow.transform.localPosition = new Vector3 (
										arrow.transform.localPosition.x, 
										arrow.transform.localPosition.y + 4f * (t / time));
								boot.transform.localPosition = new Vector3 (
										boot.transform.localPosition.x, 
										boot.transform.localPosition.y + 4f * (t / time));
								arrow.opacity = boot.opacity = t / time;
								yield return null;
						}
						// A final step and full opacity are applied after the loop because
						// frame-time steps rarely land exactly on t == time.
						arrow.transform.localPosition = new Vector3 (arrow.transform.localPosition.x, arrow.transform.localPosition.y + 4f);
						boot.transform.localPosition = new Vector3 (boot.transform.localPosition.x, boot.transform.localPosition.y + 4f);
						arrow.opacity = boot.opacity = 1f;
						if (wait)
								yield return new WaitForSeconds (1f);
						time = 0.5f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								var opacity = 1f - t / time;
								boot.opacity = arrow.opacity = enemy.opacityController.opacityController.opacity = opacity;
								yield return null;
						}
						enemy.opacityController.opacityController.opacity = boot.opacity = arrow.opacity = 0f;
						// The sprites go back to their stored origins at zero opacity, ready for
						// the next play.
						arrow.transform.localPosition = arrowOrigin;
						boot.transform.localPosition = bootOrigin;
						enemy.opacityController.opacityController.opacity = 0f;
				}

				/// <summary>
				/// Uses the same rise-and-fade sequence as MakeSlow, but it plays no damage action
				/// and leaves the enemy's opacity alone. The sprites start from zero opacity, and
				/// the step after the loop is 3 units instead of 4.
				/// </summary>
				private static IEnumerator MakeEffect (Creature enemy, PPSprite boot, PPSprite arrow, bool wait = false)
				{
						var arrowOrigin = new Vector3 (arrow.transform.localPosition.x, arrow.transform.localPosition.y);
						var bootOrigin = new Vector3 (boot.transform.localPosition.x, boot.transform.localPosition.y);
						var time = 0.5f;
						arrow.opacity = boot.opacity = 0f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								arrow.transform.localPosition = new Vector3 (
										arrow.transform.localPosition.x, 
										arrow.transform.localPosition.y + 4f * (t / time));
								boot.transform.localPosition = new Vector3 (
										boot.transform.localPosition.x, 
										boot.transform.localPosition.y + 4f * (t / time));
								arrow.opacity = boot.opacity = t / time;
								yield return null;
						}
						arrow.transform.localPosition = new Vector3 (arrow.transform.localPosition.x, arrow.transform.localPosition.y + 3f);
						boot.transform.localPosition = new Vector3 (boot.transform.localPosition.x, boot.transform.localPosition.y + 3f);
						arrow.opacity = boot.opacity = 1f;
						if (wait)
								yield return new WaitForSeconds (1f);
						time = 0.5f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								var opacity = 1f - t / time;
								boot.opacity = arrow.opacity = opacity;
								yield return null;
						}
						arrow.opacity = boot.opacity = 0f;
						arrow.transform.localPosition = arrowOrigin;
						boot.transform.localPosition = bootOrigin;
				}

				/// <summary>
				/// Raises one sprite while fading it in over 0.5 s, fades it straight out over 0.5
				/// s with no hold, then returns it to its start position.
				/// </summary>
				private static IEnumerator GornEffect (PPSprite gorn, float time = 0.5f)
				{
						var gornOrigin = new Vector3 (gorn.transform.localPosition.x, gorn.transform.localPosition.y);
						gorn.opacity = 0f;
						time = 0.5f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								gorn.transform.localPosition = new Vector3 (
										gorn.transform.localPosition.x, 
										gorn.transform.localPosition.y + 4f * (t / time));
								gorn.opacity = t / time;
								yield return null;
						}
						gorn.opacity = 1f;
						time = 0.5f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								gorn.opacity = 1f - t / time;
								yield return null;
						}
						gorn.opacity = 0f;
						gorn.transform.localPosition = gornOrigin;
				}

				/// <summary>
				/// Text-label version of the rise effect. It keeps the z coordinate, holds full
				/// opacity for 0.8 s between fade-in and fade-out, then restores the stored
				/// position.
				/// </summary>
				private static IEnumerator SoulReaperSpecial (PPTextLabel eff)
				{
						var effOrigin = new Vector3 (eff.transform.localPosition.x, eff.transform.localPosition.y, eff.transform.localPosition.z);
						eff.opacity = 0f;
						var time = 0.5f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								eff.transform.localPosition = new Vector3 (
										eff.transform.localPosition.x, 
										eff.transform.localPosition.y + 4f * (t / time), 
										eff.transform.localPosition.z);
								eff.opacity = t / time;
								yield return null;
						}
						eff.opacity = 1f;
						yield return new WaitForSeconds (0.8f);
						for (var t = 0f; t < time; t += Time.deltaTime) {
								eff.opacity = 1f - t / time;
								yield return null;
						}
						eff.opacity = 0f;
						eff.transform.localPosition = effOrigin;
				}

				private static IEnumerator EnemyDamaged (Creature enemy)
				{
						var damaged = enemy.SetAction ("e_unit_damage").Retain ();
						while (!damaged.isFinished)
								yield return null;
						damaged.Release ();
				}

				/// <summary>
				/// Slides the enemy 100 units along local x over 0.25 s. The yield comes before
				/// each lerp, so the first move appears one frame later, and the final assignment
				/// snaps to the exact end point; the enemy is not moved back.
				/// </summary>
				private static IEnumerator MoveOnDamage (Creature enemy)
				{
						var startPos = enemy.transform.localPosition;
						var finishPos = new Vector3 (startPos.x + 100f, startPos.y, startPos.z);
						var time = 0.25f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								yield return null;
								var pos = Vector3.Lerp (startPos, finishPos, t / time);
								enemy.transform.localPosition = pos;
						}
						enemy.transform.localPosition = finishPos;
				}

				/// <summary>
				/// Plays a shot in two legs. The projectile is parented to the owner at (20, 90,
				/// -2) and flies 185 units up while fading out over 0.2 s. After 0.5 s it is
				/// reparented to the target and falls 185 units while fading in. Once the target's
				/// damage action ends and 2 more seconds pass, the target fades out over 0.5 s.
				/// </summary>
				private static IEnumerator CannoneerStunnedShot (ClipProjectile projectile, Creature owner, Creature target)
				{
						var opacityController = projectile.GetComponent<PPOpacityController> ();
						Utilities.AttachTo (projectile.transform, owner.transform);
						projectile.transform.localPosition = new Vector3 (20f, 90f, -2f);
						projectile.Show ();
						opacityController.opacity = 1f;
						var from = projectile.transform.localPosition;
						var to = new Vector3 (from.x, from.y + 185f, from.z);
						var time = 0.2f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								opacityController.opacity = 1f - t / time;
								projectile.transform.localPosition = Vector3.Lerp (from, to, t / time);
								yield return null;
						}
						opacityController.opacity = 0f;
						projectile.Hide ();
						yield return new WaitForSeconds (0.5f);
						Utilities.AttachTo (projectile.transform, target.transform);
						// x is set to 0 so the fall lines up over the target's origin, and y
						// starts where the rise ended: 90 + 185 = 275.
						projectile.transform.localPosition = new Vector3 (0f, to.y, to.z);
						projectile.Show ();
						from = projectile.transform.localPosition;
						to = new Vector3 (from.x, from.y - 185f, from.z);
                        for (var t = 0f; t < time; t += Time.deltaTime) {
                            opacityController.opacity = t / time;
								projectile.transform.localPosition = Vector3.Lerp (from, to, t / time);
								yield return null;
						}
						opacityController.opacity = 0f;
						projectile.Hide ();
						var damage = target.SetAction ("e_unit_damage").Retain ();
						while (!damage.isFinished)
								yield return null;
						damage.Release ();
						yield return new WaitForSeconds (2f);
						time = 0.5f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								target.opacityController.opacityController.opacity = 1f - t / time;
								yield return null;
						}
						target.opacityController.opacityController.opacity = 0f;
				}

				/// <summary>
				/// Flies the projectile from from to to over 0.2 s, then snaps it back to from. For
				/// any actionEvent other than "!fire3" the enemy only plays its damage action. For
				/// "!fire3" the projectile is deactivated, the enemy plays its death animation and
				/// then fades out over 0.5 s, and the death handle is released only after the fade.
				/// </summary>
				private IEnumerator ArbalesterShootCoroutine (AnimationBase projectile, Vector3 from, Vector3 to, Creature enemy, string actionEvent)
				{
						projectile.gameObject.SetActive (true);
						projectile.Play ();
						var time = 0.2f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								projectile.transform.localPosition = Vector3.Lerp (from, to, t / time);
								yield return null;
						}
						// In the damage branch the projectile stays active at its start position.
						projectile.transform.localPosition = from;
						if (actionEvent != "!fire3") {
								var damaged = enemy.SetAction ("e_unit_damage").Retain ();
								while (!damaged.isFinished)
										yield return null;
								damaged.Release ();
						} else {
								projectile.gameObject.SetActive (false);
								var dead = enemy.SetDead (false).Retain ();
								while (!dead.isFinished)
										yield return null;
								time = 0.5f;
							for (var t = 0f; t < time; t += Time.deltaTime)
							{
							enemy.opacityController.opacityController.opacity = 1f - t / time;
							yield return null;
							}
							enemy.opacityController.opacityController.opacity = 0f;
								dead.Release ();
						}
				}

				/// <summary>
				/// After the 0.2 s flight the projectile is hidden. The slow effect and the
				/// 100-unit knockback are then started as separate coroutines without waiting on
				/// them, so they run in parallel while this one ends at once.
				/// </summary>
				private IEnumerator OutlawShootCoroutine (ClipProjectile projectile, Vector3 from, Vector3 to, Creature enemy, PPSprite boot, PPSprite arrow)
				{
						projectile.Show ();
						var time = 0.2f;
						for (var t = 0f; t < time; t += Time.deltaTime) {
								projectile.transform.localPosition = Vector3.Lerp (from, to, t / time);
								yield return null;
						}
						projectile.transform.localPosition = from;
						projectile.Hide ();
						StartCoroutine (MakeSlow (enemy, boot, arrow));
						StartCoroutine (MoveOnDamage (enemy));
				}

				/// <summary>
				/// Builds a two-level opacity chain: one controller on the creature object and a
				/// second on its metadata object, linked to the popup's own controller. Effects
				/// fade the enemy through enemy.opacityController.opacityController. The enemy
				/// starts at zero opacity, is attached under displayContainer at enemyPos, takes
				/// the popup's layer, and is set idle with Look(true).
				/// </summary>
				private void MakeEnemy (Creature enemy, CreatureMetadata enemyMeta, Vector3 enemyPos)
				{
						enemy.opacityController = enemy.gameObject.AddComponent<PPOpacityController> ();
						enemy.SetOpacityController (enemy.opacityController);
						enemy.opacityController.opacityController = enemyMeta.gameObject.AddComponent<PPOpacityController> ();
						enemy.opacityController.opacityController.opacityController = opacityController;
						enemy.opacityController.opacityController.opacity = 0f;
						var enemyMetaTransform = enemyMeta.transform;
						Utilities.AttachTo (enemyMetaTransform, displayContainer, enemyPos);
						// The layer is applied to every descendant, so child renderers are drawn
						// by cameras that cull by the popup's layer.
						SetLayer (enemyMetaTransform, gameObject.layer);
						enemy.SetIdle ();
						enemy.Look (true);
				}

				#region Shared


				/// <summary>
				/// Computes the time the current animation needs to reach a frame: the frame of the
				/// event named frame if one matches, otherwise the last frame. It returns false
				/// with time 0 when no animation is playing or the target is not ahead of the
				/// current frame. Example: 12 frames, no match, current frame 5 and 0.1 s per frame
				/// give (11 - 5) * 0.1 = 0.6 s.
				/// </summary>
				static bool CalcTimeToFrame (CreatureSprite c, string frame, out float time)
				{
						var sprite = c.sprite;
						var anim = sprite.currentAnimation;
						if (anim == null) {
								time = 0f;
								return false;
						}
						var frameDest = anim.frameCount - 1;
						if (!string.IsNullOrEmpty (frame)) {
								var events = anim.events;
								if (events != null && events.Length > 0) {
										// The first event with a matching name wins; later
										// duplicates are ignored.
										for (var i = 0; i < events.Length; i++) {
												if (events [i].name == frame) {
														frameDest = events [i].frame;
														break;
												}
										}
								}
						}
						var frameCount = frameDest - sprite.currentFrame;
						if (frameCount <= 0) {
								time = 0f;
								return false;
						}
						time = frameCount * sprite.GetTimePerFrame ();
						return true;
				}

				static void SetLayer (Transform transform, int layer)
				{
						transform.gameObject.layer = layer;
						for (var i = transform.childCount - 1; i >= 0; i--)
								SetLayer (transform.GetChild (i), layer);
				}

				protected override void OnAppear ()
				{
						// The stored enumerator is started as it is; one that has already run to
						// its end yields nothing if the popup appears again.
						if (_animation != null)
								StartCoroutine (_animation);
				}

				#endregion

				/// <summary>
				/// Polls secondsLeft every frame but rewrites the text only when the whole-second
				/// value changes, starting from -1 so the first pass always writes; for example,
				/// 59.7 and then 59.2 both truncate to 59, so only the first writes. It stops after
				/// clearing the text when secondsLeft is null, or after showing the end message
				/// once it reaches zero or less.
				/// </summary>
				IEnumerator TimerCoroutine ()
				{
						var seconds = -1;
						while (true) {
								if (secondsLeft == null) {
										timerText.text = string.Empty;
										break;
								}
								if (secondsLeft <= 0) {
										timerText.text = Localization.GetMessage ("BundleOfferPopup.OfferEnd");
										break;
								}
								var newSeconds = (int)secondsLeft.Value;
								if (newSeconds != seconds) {
										seconds = newSeconds;
										timerText.text = string.Format (Localization.GetMessage ("CreatureOfferPopup.OfferEndAt"), Utilities.MakeTime (seconds));
								}
								yield return null;
						}
				}
		}
}
