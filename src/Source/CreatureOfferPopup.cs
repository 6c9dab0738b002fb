/*
 * Plays looping demo scenes for creature offers. Each scene coroutine builds placeholder opponents
 * and effect objects once, walks the offered creature into place, then replays its ability in a
 * `while (true)` cycle until the coroutine is stopped or its host is destroyed. Movement steps
 * `Vector3.Lerp` by `Time.deltaTime` over a time computed from distance and speed. Action handles
 * from `SetAction` are retained and polled each frame until `isFinished`. Their "act" event starts
 * side coroutines, such as projectiles, buff markers and deaths, that run alongside the main loop.
 * Effect objects are reused across cycles and shown or hidden through opacity and `SetActive`,
 * while `ButcherHookAnimate` and `ProjectileSpearmanAnimate` run once per call.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using LitJson;
using PPTech;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using RalteNex;

namespace BravelandOnline
{
    public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup
    {
        // JUST ANIMATION
        IEnumerator ButcherHookAnimate(Creature c, 
            AnimationBase projectile, LineRenderer line)
        {
            // The projectile and line stay hidden for 0.3 s before anything moves. The rest throws
            // the projectile from (0,50) out to (300,50), then pulls it back while dragging c
            // toward (-40,0).
            yield return new WaitForSeconds(0.3f);

            projectile.gameObject.SetActive(true);
            line.gameObject.SetActive(true);
            projectile.Play();
            // The position is set after `Play`, so every call starts the projectile from (0,50) no
            // matter where an earlier run left it.
            projectile.transform.localPosition = new Vector3(0, 50, 0);
            Vector3 chainPosition = new Vector3(-75, 20, 0);
            Vector3 pos = projectile.transform.localPosition;
            // Both ends of the line start at the chain anchor (-75,20), so the chain has zero
            // length until the first frame moves end 0.
            line.SetPosition(0, chainPosition);
            line.SetPosition(1, chainPosition);
            Vector3 walk = new Vector3(300, 50, 0);
            float time = Mathf.Abs(pos.x - walk.x) / 780;

            for (float t = 0; t < time; t += Time.deltaTime)
            {
                projectile.transform.localPosition = Vector3.Lerp(
                    pos, walk, t / time);
                // The chain end moves a fixed 21 units per frame rather than per second, so its
                // reach depends on frame count. At 60 fps the throw lasts about 23 frames and
                // stretches the chain by about 483 units.
                chainPosition.x += 21;
                line.SetPosition(0, chainPosition);
                yield return null;
            }

            yield return new WaitForSeconds(0.3f);
            
            Vector3 enemy_position = new Vector3(-40, 0);
            Vector3 enemy_start_position = c.transform.localPosition;
            // End 1 moves to (-130,-15) before the pull, so during the return the chain runs from
            // that point to the retreating end 0.
            line.SetPosition(1, new Vector3(-130, -15, 0));
            time = Mathf.Abs(walk.x - pos.x) / 780;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                projectile.transform.localPosition = Vector3.Lerp(
                    walk, pos, t / time);
                // c is lerped with the same fraction as the projectile, so the dragged creature
                // reaches (-40,0) in step with the hook's return.
                c.transform.localPosition = Vector3.Lerp(
                    enemy_start_position, enemy_position, t / time);
                // Subtracting 21 per frame winds the chain back in. It ends at -75 only if the
                // pull takes as many frames as the throw did.
                chainPosition.x -= 21;
                line.SetPosition(0, chainPosition);
                yield return null;
            }

            // Both the projectile and the line are released and deactivated here, while c is left
            // wherever the pull placed it.
            projectile.Release();
            projectile.gameObject.SetActive(false);
            line.Release();
            line.gameObject.SetActive(false);
        }

        /// <summary>
        /// Stages the archdemon against a peasant and an archer. It walks left, the two fade in,
        /// and its special hits both. Then the peasant advances, the archdemon teleports onto the
        /// archer's spot, and it fades out and back in at its walk point before the cycle repeats.
        /// </summary>
        IEnumerator ArchdemonAnimation(Creature c)
        {
            Transform tr = c.transform;
            Vector3 center = Vector3.zero;
            Vector3 walk = center + new Vector3(-150, 0, 0);
            // Forcing c to the origin makes it coincide with center (zero), so the first walk
            // covers exactly 150 units. The other scenes use c's current position as center
            // instead.
            tr.localPosition = new Vector3(0, 0, 0);
            Vector3 enemyPos = center + new Vector3(50, 0);
            Vector3 enemyPos_walk = center + new Vector3(-80, 0);

            // The peasant and archer are instantiated copies of looked-up metadata and go through
            // `MakeEnemy` once. The loop reuses them every cycle rather than spawning new ones.
            CreatureMetadata enemyMeta = 
                Instantiate(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            Transform tr_enemy = enemy.transform;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            Vector3 enemyArcherPos = center + new Vector3(150, 0);
            CreatureMetadata enemyArcherMeta = 
                Instantiate(CreatureMetadata.Find("Archer"));
            Creature enemyArcher = enemyArcherMeta.creature;
            Transform tr_enemyArcher = enemyArcher.transform;
            MakeEnemy(enemyArcher, enemyArcherMeta, enemyArcherPos);

            // Both fire effects come from the same prefab, but each needs its own instance because
            // each is attached to a different opponent at (0,10,-1.1) and started separately.
            AnimationBase buff_1 = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_spell_fire_infernal_offer"));
            buff_1.transform.AttachTo(enemy.transform, new Vector3(0, 10, -1.1f));
            buff_1.gameObject.SetActive(false);
            AnimationBase buff_2 = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_spell_fire_infernal_offer"));
            buff_2.transform.AttachTo(enemyArcher.transform, new Vector3(0, 10, -1.1f));
            buff_2.gameObject.SetActive(false);

            // Each opponent gets a damage icon and arrow placed relative to its `visualHeight`.
            // They are left active but at opacity 0, so changing opacity alone is enough to reveal
            // them.
            PPSprite damageBuff_1 = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDamage"));
            damageBuff_1.transform.AttachTo(enemy.transform, new Vector3(-10, enemy.visualHeight - 15, -1));
            damageBuff_1.opacity = 0;
            damageBuff_1.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            damageBuff_1.gameObject.SetActive(true);

            PPSprite damageBuffArrow_1 = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
            damageBuffArrow_1.transform.AttachTo(enemy.transform, new Vector3(20, enemy.visualHeight - 5, -1));
            damageBuffArrow_1.opacity = 0;
            damageBuffArrow_1.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            damageBuffArrow_1.gameObject.SetActive(true);

            PPSprite damageBuff_2 = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDamage"));
            damageBuff_2.transform.AttachTo(enemyArcher.transform, new Vector3(-10, enemyArcher.visualHeight - 15, -1));
            damageBuff_2.opacity = 0;
            damageBuff_2.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            damageBuff_2.gameObject.SetActive(true);

            PPSprite damageBuffArrow_2 = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
            damageBuffArrow_2.transform.AttachTo(enemyArcher.transform, new Vector3(20, enemyArcher.visualHeight - 5, -1));
            damageBuffArrow_2.opacity = 0;
            damageBuffArrow_2.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            damageBuffArrow_2.gameObject.SetActive(true);

            while (true)
            {
                c.Look(true);
                c.SetMoving();
                Vector3 pos = tr.localPosition;
                // Walk time is distance over 1.23 times `moveSpeed`. On the first pass the
                // distance is |0 - (-150)| = 150. From the second pass on, c already stands at
                // walk (set at the end of each cycle), so time is 0 and the loop body is skipped.
                float time = Mathf.Abs(pos.x - walk.x) / (c.moveSpeed * 1.23f);
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(pos, walk, t / time);
                    yield return null;
                }
                // Snapping to walk is needed because the loop exits with t/time just below 1,
                // which leaves c slightly short of the target.
                tr.localPosition = walk;

                c.Look(false);
                c.SetIdle();

                yield return new WaitForSeconds(0.6f);

                // appearing effect
                enemy.Look(true);
                // Positions are reset and `SetAlive` is called before the fade-in, because the
                // previous cycle moved the peasant to `enemyPos_walk` and passed the archer to
                // `MakeDead`.
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();
                enemyArcher.Look(true);
                enemyArcher.transform.localPosition = enemyArcherPos;
                enemyArcher.SetAlive();

                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    enemyArcher.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;
                enemyArcher.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.3f);

                // Skill uses
                var special = c.SetAction("e_unit_special").Retain();
                // The handle is retained so it can be polled once per frame for `isFinished` and
                // `currentEvent`, and it is released once the action ends.
                while (!special.isFinished)
                {
                    // Effects are tied to the special's "act" event. Both fire effects, both
                    // damage markers, the archer's death and the peasant's damage start as
                    // separate coroutines, so they run alongside this loop instead of blocking it.
                    if (special.currentEvent == "act")
                    {
                        StartCoroutine(VampCoroutine(buff_1));
                        StartCoroutine(VampCoroutine(buff_2));
                        StartCoroutine(MakeEffect(enemy, damageBuff_1, damageBuffArrow_1, false));
                        StartCoroutine(MakeEffect(enemyArcher, damageBuff_2, damageBuffArrow_2, false));
                        StartCoroutine(MakeDead(enemyArcher));
                        StartCoroutine(EnemyDamaged(enemy));
                    }
                    yield return null;
                }
                special.Release();

                yield return new WaitForSeconds(0.6f);

                // The surviving peasant walks from (50,0) to (-80,0), which is 130 units at 1.23
                // times its `moveSpeed`.
                enemy.SetMoving();
                time = Mathf.Abs(enemyPos.x - enemyPos_walk.x) / (enemy.moveSpeed * 1.23f);
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr_enemy.localPosition = Vector3.Lerp(enemyPos, enemyPos_walk, t / time);
                    yield return null;
                }
                tr_enemy.localPosition = enemyPos_walk;

                enemy.SetIdle();

                yield return new WaitForSeconds(0.4f);

                var teleport = c.SetAction("e_unit_teleport_in").Retain();
                while (!teleport.isFinished)
                {
                    if (teleport.currentEvent == "act")
                    {
                        // On the teleport-in "act" event, c jumps to the archer's spot (150,0).
                        // The teleport-out action then plays there to completion without any event
                        // checks.
                        tr.localPosition = enemyArcherPos;
                    }
                    yield return null;
                }
                teleport.Release();

                var teleport_2 = c.SetAction("e_unit_teleport_out").Retain();
                while (!teleport_2.isFinished)
                {
                    yield return null;
                }
                teleport_2.Release();

                yield return new WaitForSeconds(0.5f);

                // The peasant and c fade out together over 0.5 s, and the archer is not faded
                // here. c is then moved back to walk while invisible, so the next cycle begins
                // with it already in place.
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t / time;
                    c.opaque.opacity = 1 - t / time;
                    yield return null;
                }

                enemy.opacityController.opacityController.opacity = 0;
                c.opaque.opacity = 0;
                tr.localPosition = walk;

                yield return new WaitForSeconds(0.8f);

                // Only c fades back in here. The opponents reappear at the top of the next cycle
                // through their own fade.
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    c.opaque.opacity = t / time;
                    yield return null;
                }
                c.opaque.opacity = 1;
            }
        }

        /// <summary>
        /// Shows the digger raising a stone between itself and a peasant. The peasant then walks up
        /// and attacks, and both the stone and the peasant fade out between runs.
        /// </summary>
        IEnumerator DiggerAnimation(Creature c)
        {
            Transform tr = c.transform;
            // Unlike the archdemon scene, center is c's current position, so every offset below
            // depends on where the caller placed c.
            Vector3 center = tr.localPosition;
            // The walk target also sets z to -1, which `Lerp` carries along with x.
            Vector3 walk = center + new Vector3(-150, 0, -1);
            Vector3 enemyPos = center + new Vector3(180, 0);

            CreatureMetadata enemyMeta = 
                Instantiate(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;

            Creature diggerStone = Instantiate(Resources.Load<Creature>(
                "Prefabs/Offers/DiggerStone_offer"));
            // Unity appends "(Clone)" to instantiated names, and this strips it off.
            diggerStone.name = diggerStone.name.Replace("(Clone)", 
                string.Empty);
            // The stone is parented to c, so its offset is in c's local space and it moves with c.
            // Its x is c's own local x plus 120, so the stone's place shifts with c's start
            // position.
            diggerStone.transform.AttachTo(tr, 
                new Vector3(tr.localPosition.x + 120f, tr.localPosition.y)  );
            diggerStone.gameObject.SetActive(true);

            MakeEnemy(enemy, enemyMeta, enemyPos);

            yield return null;

            yield return new WaitForSeconds(0.5f);

            c.Look(true);
            c.SetMoving();
            Vector3 pos = tr.localPosition;
            // Time here uses plain `moveSpeed`, without the 1.23 factor of the archdemon scene. At
            // a speed of 100, the 150 units would take 1.5 s.
            float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                // The lerp starts from center rather than pos. The two are equal here because c
                // has not moved since center was captured.
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            tr.localPosition = walk;

            c.Look(false);
            c.SetIdle();

            // Only the peasant's spawn, the stone and the attack repeat. The digger's walk happens
            // once, before the loop.
            while (true)
            {
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                
                enemy.opacityController.opacityController.opacity = 1;

                var ability = c.SetAction("e_unit_special").Retain();
                while (!ability.isFinished)
                {
                    // On "act" the stone becomes visible and its birth action plays to completion
                    // inside this iteration. The special action keeps advancing meanwhile, and its
                    // `isFinished` is checked again only after the stone is done.
                    if (ability.currentEvent == "act")
                    {
                        diggerStone.opaque.opacity = 1;
                        var bornStone = diggerStone.SetAction("e_unit_born")
                            .Retain();
                        while (!bornStone.isFinished)
                        {
                            yield return null;
                        }
                        bornStone.Release();
                    }
                    yield return null;
                }
                ability.Release();

                yield return new WaitForSeconds(0.5f);

                enemy.SetMoving();
                // The peasant's path uses fixed coordinates: from x 180 matches enemyPos only when
                // c started at the origin. At a speed of 100, the 130-unit walk takes 1.3 s.
                Vector3 from = new Vector3(180, 0, -1);
                Vector3 to = new Vector3(50, 0);
                time = Mathf.Abs(from.x - to.x) / enemy.moveSpeed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }

                enemy.SetIdle();
                // The attack is awaited to its end, but its events are not inspected, so nothing
                // reacts to the hit.
                var attack = enemy.SetAction("e_unit_attack").Retain();
                while (!attack.isFinished)
                {
                    yield return null;
                }
                attack.Release();

                yield return new WaitForSeconds(0.8f);

                // The peasant and stone fade together over 0.5 s and are pinned to 0 after the
                // loop. The digger itself stays visible.
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t 
                        / time;
                    diggerStone.opaque.opacity = 1 - t / time;
                    yield return null;
                }

                enemy.opacityController.opacityController.opacity = 0;
                diggerStone.opaque.opacity = 0;

                yield return new WaitForSeconds(0.8f);
            }
        }

        /// <summary>
        /// Shows the brigadier speeding up a digger, which then walks to a peasant and kills it.
        /// Both helper creatures come from metadata and are reused every cycle.
        /// </summary>
        IEnumerator BrigadierAnimation(Creature c)
        {
            Transform tr = c.transform;
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0, -1);
            Vector3 enemyPos = center + new Vector3(150, 0);

            CreatureMetadata enemyMeta = 
                Instantiate(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;

            MakeEnemy(enemy, enemyMeta, enemyPos);

            Vector3 diggerPos = center + new Vector3(0, 0);
            CreatureMetadata diggerMeta = 
                Instantiate(CreatureMetadata.Find("Digger"));
            Creature digger = diggerMeta.creature;
            digger.Look(true);
            MakeEnemy(digger, diggerMeta, diggerPos);

            // The boot icon and up-arrow sit relative to the digger's `visualHeight` at opacity 0.
            // `MakeEffect` is later passed true for them, unlike the false used for the
            // archdemon's damage markers.
            PPSprite speedBuffboot = Instantiate(Resources.Load<PPSprite>(
                "Prefabs/Offers/IconOffer"));
            speedBuffboot.transform.AttachTo(digger.transform, 
                new Vector3(-10, digger.visualHeight - 10, -1));
            speedBuffboot.opacity = 0;
            speedBuffboot.transform.localScale = 
                new Vector3(0.85f, 0.85f, 0.85f);
            speedBuffboot.gameObject.SetActive(true);

            PPSprite speedBuffArrow = Instantiate(Resources.Load<PPSprite>(
                "Prefabs/Offers/ArrowUp"));
            speedBuffArrow.transform.AttachTo(digger.transform, 
                new Vector3(33, digger.visualHeight - 10, -1));
            speedBuffArrow.opacity = 0;
            speedBuffArrow.transform.localScale = 
                new Vector3(0.85f, 0.85f, 0.85f);
            speedBuffArrow.gameObject.SetActive(true);

            // The particle sits slightly in front of the digger at z -2 and stays inactive until
            // the special's "act" event.
            AnimationBase effectParticle = Instantiate(
                Resources.Load<ParticleAnimation>(
                    "Prefabs/Offers/eff_wizardspell_naturedispell_offer"));
            effectParticle.transform.AttachTo(digger.transform, 
                new Vector3(0, 0, -2));
            effectParticle.gameObject.SetActive(false);

            yield return null;

            yield return new WaitForSeconds(0.5f);

            c.Look(true);
            c.SetMoving();
            Vector3 pos = tr.localPosition;
            float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            tr.localPosition = walk;

            c.Look(false);
            c.SetIdle();

            while (true)
            {
                enemy.transform.localPosition = enemyPos;
                // Both helpers are reset each cycle. This moves the digger back from the spot near
                // the peasant that it reached in the previous cycle.
                digger.transform.localPosition = diggerPos;
                enemy.SetAlive();
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / 
                        time;
                    digger.opacityController.opacityController.opacity = t / 
                        time;
                    yield return null;
                }

                enemy.opacityController.opacityController.opacity = 1;
                digger.opacityController.opacityController.opacity = 1;

                var ability = c.SetAction("e_unit_special").Retain();
                while (!ability.isFinished)
                {
                    // On "act" the buff icons are animated by a separate coroutine, and the
                    // particle is activated and played where it is attached.
                    if (ability.currentEvent == "act")
                    {
                        StartCoroutine(MakeEffect(digger, speedBuffboot, 
                            speedBuffArrow, true));
                        effectParticle.gameObject.SetActive(true);
                        effectParticle.Play();
                    }
                    yield return null;
                }
                ability.Release();

                yield return new WaitForSeconds(0.5f);

                digger.SetMoving();
                // The digger walks from (0,0,-1) to (80,0), which is 80 units at plain
                // `moveSpeed`. These are fixed coordinates that match diggerPos only when center
                // is the origin.
                Vector3 from = new Vector3(0, 0, -1);
                Vector3 to = new Vector3(80, 0);
                time = Mathf.Abs(from.x - to.x) / digger.moveSpeed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    digger.transform.localPosition = Vector3.Lerp(from, to, 
                        t / time);
                    yield return null;
                }

                digger.SetIdle();

                var attack = digger.SetAction("e_unit_attack").Retain();
                while (!attack.isFinished)
                {
                    // The peasant's death starts on the attack's "act" event, so it lines up with
                    // the hit.
                    if (attack.currentEvent == "act")
                    {
                        StartCoroutine(MakeDead(enemy));
                    }
                    yield return null;
                }
                attack.Release();

                yield return new WaitForSeconds(0.8f);

                // Only the digger fades out here. The peasant is left as `MakeDead` leaves it and
                // is made alive again at the top of the loop.
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    digger.opacityController.opacityController.opacity = 1 - 
                        t / time;
                    yield return null;
                }

                digger.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(0.8f);
            }
        }

        /// <summary>
        /// Shows the spearman throwing a spear at a peasant, which marks it with a sprite and
        /// poison particles. The peasant then walks up and takes a second poison effect.
        /// </summary>
        IEnumerator SpearmanAnimation(Creature c)
        {
            Transform tr = c.transform;
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0, -1);
            Vector3 enemyPos = center + new Vector3(150, 0);

            CreatureMetadata enemyMeta = 
                Instantiate(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;

            MakeEnemy(enemy, enemyMeta, enemyPos);

            // The projectile starts at c's origin, tilted -5 degrees about z, and stays hidden
            // until `ProjectileSpearmanAnimate` activates it.
            SimpleClipAnimation projectile = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/SpearmanProjectileOfferPopup"));
            projectile.transform.AttachTo(c.transform, Vector3.zero);
            projectile.transform.Rotate(new Vector3(0f, 0f, -5f));
            projectile.gameObject.SetActive(false);

            AnimationBase projectileParticle = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_spearman_tail_offer"));
            // The tail particle is parented to the projectile, so it follows the flight without
            // being moved separately.
            projectileParticle.transform.AttachTo(projectile.transform, new Vector3(-10f, -10f, 0f));
            projectileParticle.gameObject.SetActive(false);

            PPSprite poison =
                Instantiate(Resources.Load<PPSprite>(
                "Prefabs/Offers/BloodyEffect"));
            // The sprite sits at the top of the peasant using `visualHeight`, scaled to 1.3 and
            // kept invisible at opacity 0. The poison particle sits 20 units lower.
            poison.transform.AttachTo(enemy.transform, new Vector3(0,
                enemy.visualHeight, -1));
            poison.opacity = 0;
            poison.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            poison.gameObject.SetActive(true);

            AnimationBase poisonParticle = Instantiate(
                Resources.Load<ParticleAnimation>(
                    "Prefabs/Offers/" +
                    "eff_spearman_poison_target_offer"));
            poisonParticle.transform.AttachTo(enemy.transform, 
                new Vector3(0f, -20f, 0f));
            poisonParticle.gameObject.SetActive(false);

            yield return null;

            yield return new WaitForSeconds(0.5f);

            c.Look(true);
            c.SetMoving();
            Vector3 pos = tr.localPosition;
            float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            tr.localPosition = walk;

            c.Look(false);
            c.SetIdle();

            while (true)
            {
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / 
                        time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;

                var special = c.SetAction("e_unit_special").Retain();
                while (!special.isFinished)
                {
                    if (special.currentEvent == "act")
                    {
                        // The throw runs as its own coroutine, so the special action keeps being
                        // polled while the spear flies from (37,50) to (260,50) in c's space.
                        // Passing false makes the throw play the hit reaction on arrival.
                        StartCoroutine(ProjectileSpearmanAnimate(enemy, 
                            projectile, projectileParticle, new Vector3(37f, 
                            50f, 0f), new Vector3(260f, 50f, 0f), 
                            poisonParticle, poison, false));
                    }
                    yield return null;
                }
                special.Release();

                yield return new WaitForSeconds(0.5f);

                enemy.SetMoving();
                // from equals enemyPos, so the peasant walks 150 units back to center, which takes
                // 150/`moveSpeed` seconds.
                Vector3 from = center + new Vector3(150, 0);
                Vector3 to = center;
                time = Mathf.Abs(from.x - to.x) / enemy.moveSpeed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }

                enemy.SetIdle();

                yield return new WaitForSeconds(0.2f);

                // The damage action and poison particle play again after the peasant arrives, as a
                // second effect. The particle is waited on until it finishes.
                enemy.SetAction("e_unit_damage").Retain();
                poisonParticle.gameObject.SetActive(true);
                poisonParticle.Play();
                while (!poisonParticle.isFinished)
                {
                    yield return null;
                }
                poisonParticle.Release();

                yield return new WaitForSeconds(0.8f);

                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - 
                         t / time;
                    yield return null;
                }

                enemy.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(0.8f);
            }
        }

        /// <summary>
        /// Moves the projectile between two points in its parent's space at 850 units per second.
        /// Unless `isEnemyDead` is true, it then plays the hit reaction on c and waits for
        /// `aim_effect` to finish.
        /// </summary>
        IEnumerator ProjectileSpearmanAnimate(Creature c, 
            AnimationBase projectile, AnimationBase projectileParticle, 
            Vector3 positionStart, Vector3 positionEnd, 
            AnimationBase aim_effect, PPSprite effect_1,
            bool isEnemyDead = false)
        {
            projectile.gameObject.SetActive(true);
            projectile.Play();
            
            projectileParticle.gameObject.SetActive(true);
            projectileParticle.Play();
            Vector3 part_position = projectileParticle.transform
                .localPosition;
            // Flight time is the x distance over 850. For the spearman call this is |37 - 260| /
            // 850 = 223/850 ≈ 0.26 s. Only x counts, so a purely vertical path gets zero time and
            // skips the loop.
            float time = Mathf.Abs(positionStart.x - positionEnd.x) / 850f;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                projectile.transform.localPosition = Vector3.Lerp(
                    positionStart, positionEnd, t / time);
                yield return null;
            }

            // The projectile is released and hidden as soon as it reaches the end point, before
            // any hit effect plays.
            projectile.Release();
            projectile.gameObject.SetActive(false);

            projectileParticle.Release();
            projectile.gameObject.SetActive(false);

            if (!isEnemyDead)
            {
                // `GornEffect` runs on its own with 0.5f while c's damage action starts and
                // `aim_effect` plays. This coroutine waits only on `aim_effect`.
                StartCoroutine(GornEffect(effect_1, 0.5f));
                c.SetAction("e_unit_damage").Retain();
                aim_effect.gameObject.SetActive(true);
                aim_effect.Play();
                while (!aim_effect.isFinished)
                {
                    yield return null;
                }
                aim_effect.Release();
            }

            yield return new WaitForSeconds(0.02f);
        }
    }
}
