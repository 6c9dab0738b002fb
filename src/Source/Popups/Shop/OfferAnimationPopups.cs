/*
 * Stages endlessly looping demo fights for several creature types, each coroutine taking the
 * creature passed in and replaying a walk, fade-in, action, effect and fade-out sequence around
 * it. Each scene spawns its opponents once from cloned `CreatureMetadata` and reuses them on every
 * pass, reviving them with `SetAlive` and fading their opacity in and out instead of creating new
 * ones. Each action is sequenced through the handle returned by `SetAction`: it is retained,
 * polled every frame for `isFinished` and `currentEvent`, then released. Hits, deaths, buffs and
 * projectiles are started as separate coroutines when an action reaches its event, so they run in
 * parallel while the main sequence carries on. All positions are offsets from the creature's
 * starting `localPosition`, so each scene is laid out around wherever the creature was placed.
 */
using System.Collections;
using UnityEngine;

using BravelandOnline;
using PPTech;
using RalteNex;

namespace BravelandOnline
{
    public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup
    {
        /// <summary>
        /// Scene loop: the creature walks 150 units left, a "Peasant" fades in, `e_unit_special2`
        /// summons a "Thorn" between them, the enemy hits it, `e_unit_special1` starts the heal
        /// effect on it, the enemy buffs itself, a second attack kills the Thorn, and both fade
        /// out. The setup before `while (true)` runs once, and the loop has no exit, so it ends
        /// only when the coroutine is stopped from outside.
        /// </summary>
        IEnumerator DruidAnimation(Creature c)
        {

            Transform tr = c.transform;

            // Captured once, so every pass reuses the same layout; with center.x = 0 the creature
            // walks to -150, the enemy stands at +100 and the Thorn at +10.
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0);
            Vector3 enemyPos = center + new Vector3(100, 0);

            // The metadata returned by `Find` is cloned, and the clone's creature is used as the
            // opponent; `MakeEnemy` is given its spawn position.
            var enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            Vector3 thronPos = center + new Vector3(10, 0);

            // The Thorn is also created through `MakeEnemy`, even though in the scene it is the
            // creature's summon that the enemy attacks.
            var thronMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Thorn"));
            var thron = thronMeta.creature;
            MakeEnemy(thron, thronMeta, thronPos);

            // The buff icon and arrow sit side by side, 30 units apart, just below the enemy's
            // `visualHeight`; they are active but start at opacity 0 and are only handed to
            // `MakeEffect` later.
            var attackBuff = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDamage"));
            attackBuff.transform.AttachTo(enemy.transform, new Vector3(-10, enemy.visualHeight - 10, -1));
            attackBuff.opacity = 0f;
            attackBuff.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            attackBuff.gameObject.SetActive(true);

            var attackBuffArrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowUp"));
            attackBuffArrow.transform.AttachTo(enemy.transform, new Vector3(20, enemy.visualHeight - 10, -1));
            attackBuffArrow.opacity = 0f;
            attackBuffArrow.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            attackBuffArrow.gameObject.SetActive(true);

            // The heal effect is parented to the Thorn and stays inactive until `VampCoroutine` is
            // started on it.
            AnimationBase heal = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/BatVampiricOffer"));
            heal.transform.AttachTo(thron.transform, new Vector3(0, 35, -1.1f));
            heal.gameObject.SetActive(false);

            while (true)
            {
                c.Look(true);
                c.SetMoving();
                Vector3 pos = tr.localPosition;
                // Duration is distance over speed; e.g. 150 units at a `moveSpeed` of 100 take 1.5
                // s. The loop lerps by t / time, which stops just short of 1, so the position is
                // then snapped to `walk`.
                float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(center, walk, t / time);
                    yield return null;
                }
                tr.localPosition = walk;
                c.Look(false);
                c.SetIdle();

                yield return new WaitForSeconds(0.8f);

                // The enemy is reset on every pass (facing, position, `SetAlive`) because the
                // previous pass left it faded to opacity 0.
                enemy.Look(true);
                tr_enemy.localPosition = enemyPos;
                enemy.SetAlive();
                // This fade-in reuses the `time` computed for the walk rather than a fixed
                // duration.
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;
                yield return new WaitForSeconds(0.7f);

                // The retained handle is polled each frame until `isFinished`, then released once
                // after the loop. The "act" event is tested on every frame while the action plays.
                var special = c.SetAction("e_unit_special2").Retain();
                while (special.isFinished == false)
                {
                    // On "act" the Thorn is revived at `thronPos` at full opacity, and its
                    // `e_unit_moveEnd` action is awaited right here, so polling of `special`
                    // pauses until that action finishes.
                    if (special.currentEvent == "act")
                    {
                        thron.Look(false);
                        thron.SetAlive();
                        thron.transform.localPosition = thronPos;
                        thron.opacityController.opacityController.opacity = 1;
                        IAnimation move = thron.SetAction("e_unit_moveEnd").Retain();
                        while (move.isFinished == false)
                        {
                            yield return null;
                        }
                        thron.SetIdle();
                    }
                    yield return null;
                }
                special.Release();

                yield return new WaitForSeconds(0.3f);

                // Enemy hits use the event name "!act", while the creature's own actions use
                // "act"; the damage action on the Thorn is started without being retained.
                var enemyAttack1 = enemy.SetAction("e_unit_attack").Retain();
                while (enemyAttack1.isFinished == false)
                {
                    if (enemyAttack1.currentEvent == "!act")
                    {
                        thron.SetAction("e_unit_damage");
                    }
                    yield return null;
                }
                enemyAttack1.Release();

                yield return new WaitForSeconds(0.3f);

                // `VampCoroutine` runs in parallel, so this loop keeps polling `special1` while
                // the heal effect plays.
                var special1 = c.SetAction("e_unit_special1").Retain();
                while (special1.isFinished == false)
                {
                    if (special1.currentEvent == "act")
                    {
                        StartCoroutine(VampCoroutine(heal));
                    }
                    yield return null;
                }
                special1.Release();

                yield return new WaitForSeconds(0.3f);

                // The enemy's own special hands the hidden buff icon and arrow to `MakeEffect` on
                // its "!act" event.
                var special_enemy = enemy.SetAction("e_unit_special").Retain();
                while (special_enemy.isFinished == false)
                {
                    if (special_enemy.currentEvent == "!act")
                    {
                        StartCoroutine(MakeEffect(enemy, attackBuff, attackBuffArrow, true));
                    }
                    yield return null;
                }
                special_enemy.Release();

                yield return new WaitForSeconds(0.3f);

                // The second attack's "!act" starts `MakeDead` on the Thorn, again without waiting
                // for it to finish.
                var enemyAttack2 = enemy.SetAction("e_unit_attack2").Retain();
                while (enemyAttack2.isFinished == false)
                {
                    if (enemyAttack2.currentEvent == "!act")
                    {
                        StartCoroutine(MakeDead(thron));
                    }
                    yield return null;
                }
                enemyAttack2.Release();

                yield return new WaitForSeconds(0.5f);

                // A fixed 0.5 s fade-out for both opponents; e.g. at t = 0.25 both are at opacity
                // 0.5, and both are then forced to exactly 0.
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t / time;
                    thron.opacityController.opacityController.opacity = 1 - t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 0;
                thron.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Scene loop: the creature walks 150 units left, a "Peasant" fades in at +140, the
        /// creature's attack fires a projectile, the enemy walks 100 units closer, and the
        /// creature's special casts sleep on it. The sleep effect lingers for 1 s before the enemy
        /// fades out and the pass repeats.
        /// </summary>
        IEnumerator DriadAnimation(Creature c)
        {

            Transform tr = c.transform;

            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0);
            Vector3 enemyPos = center + new Vector3(140, 0);

            var enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            // Both sleep effects hang off the enemy at the same offset, so they follow it after it
            // walks; they stay inactive until the special's "act".
            AnimationBase particleSleepSpell = (AnimationBase)Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_spell_driad_sleep_offer"));
            particleSleepSpell.transform.AttachTo(enemy.transform, new Vector3(-10, 80, -1));
            particleSleepSpell.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            particleSleepSpell.gameObject.SetActive(false);

            AnimationBase particleSleep = (AnimationBase)Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_sleep_offer"));
            particleSleep.transform.AttachTo(enemy.transform, new Vector3(-10, 80, -1));
            particleSleep.gameObject.SetActive(false);

            // The projectile is parented to the creature and rotated -20° about z, so
            // `DriadProjectileAnimate` moves it in the creature's local space.
            SimpleClipAnimation projectile = Instantiate<SimpleClipAnimation>(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/DriadProjectileOfferPopup"));
            projectile.transform.AttachTo(c.transform, new Vector3(0, 0, -1));
            projectile.transform.Rotate(new Vector3(0, 0, -20));
            projectile.gameObject.SetActive(false);

            while (true)
            {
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

                yield return new WaitForSeconds(0.8f);
                enemy.Look(true);
                tr_enemy.localPosition = enemyPos;
                enemy.SetAlive();
                // From here on, fades use a fixed 0.5 s rather than a duration derived from
                // distance.
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.3f);

                // On "act" the projectile flight and the enemy's damage run as a separate
                // coroutine, while this loop keeps polling the attack.
                var attackDriad = c.SetAction("e_unit_attack").Retain();
                while (attackDriad.isFinished == false)
                {
                    if (attackDriad.currentEvent == "act")
                    {
                        StartCoroutine(DriadProjectileAnimate(enemy, projectile));
                    }
                    yield return null;
                }
                attackDriad.Release();

                yield return new WaitForSeconds(0.3f);

                enemy.SetMoving();

                // The enemy walks from +140 to +40 toward the creature; e.g. 100 units at a
                // `moveSpeed` of 50 take 2 s, then the position is snapped to the end point.
                Vector3 pos_enemy_new = enemyPos - new Vector3(100, 0);

                time = Mathf.Abs(enemyPos.x - pos_enemy_new.x) / enemy.moveSpeed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr_enemy.localPosition = Vector3.Lerp(enemyPos, pos_enemy_new, t / time);
                    yield return null;
                }
                tr_enemy.localPosition = pos_enemy_new;
                enemy.SetIdle();

                yield return new WaitForSeconds(0.3f);

                var special = c.SetAction("e_unit_special").Retain();
                while (special.isFinished == false)
                {
                    if (special.currentEvent == "act")
                    {
                        // Both sleep effects start together, then the inner loop waits only for
                        // the spell effect, which pauses polling of `special`. The spell effect is
                        // released afterward, while the sleep effect keeps running.
                        particleSleepSpell.gameObject.SetActive(true);
                        particleSleepSpell.Play();
                        particleSleep.gameObject.SetActive(true);
                        particleSleep.Play();

                        while (particleSleepSpell.isFinished == false)
                        {
                            yield return null;
                        }
                        particleSleepSpell.Release();
                    }
                    yield return null;
                }
                special.Release();

                // The sleep effect stays visible for 1 s after the special ends, and is only then
                // deactivated and released.
                yield return new WaitForSeconds(1f);

                particleSleep.gameObject.SetActive(false);
                particleSleep.Release();

                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(0.8f);
            }
        }

        /// <summary>
        /// Flies the projectile from (37, 60) to (290, 40) in its parent's local space, hides and
        /// releases it, then either starts `e_unit_damage` on `c` or, when `isEnemyDead` is true,
        /// starts `MakeDeadVisible` on it. The flight takes |37 - 290| / 750 = 253 / 750 ≈ 0.34 s,
        /// and `DriadAnimation` only calls it with the default false.
        /// </summary>
        IEnumerator DriadProjectileAnimate(Creature c, AnimationBase projectile, bool isEnemyDead = false)
        {
            projectile.gameObject.SetActive(true);
            projectile.Play();
            // Setting the start point after `Play` makes every shot begin from the same spot,
            // whatever position the previous flight ended at.
            projectile.transform.localPosition = new Vector3(37, 60, 0);

            Vector3 pos = projectile.transform.localPosition;
            Vector3 walk = new Vector3(290, 40, 0);

            float time = Mathf.Abs(pos.x - walk.x) / 750;
            // The lerp stops just short of `walk`, and the projectile is hidden without being
            // snapped to the end point.
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                projectile.transform.localPosition = Vector3.Lerp(pos, walk, t / time);
                yield return null;
            }

            projectile.gameObject.SetActive(false);
            projectile.Release();
            projectile.gameObject.SetActive(false);

            if (!isEnemyDead)
            {
                c.SetAction("e_unit_damage").Retain();
            }
            else
            {
                StartCoroutine(MakeDeadVisible(c));
            }
        }

        /// <summary>
        /// Scene loop: the creature walks left, a "Peasant" fades in at +140, the creature plays
        /// `e_unit_special` while dashing to +60, `e_unit_special_1` kills the enemy on its "act"
        /// event, and the enemy fades out.
        /// </summary>
        IEnumerator ChampionAnimation(Creature c)
        {
            Transform tr = c.transform;

            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0);
            Vector3 walk_to_attack = center + new Vector3(60, 0);
            Vector3 enemyPos = center + new Vector3(140, 0);

            CreatureMetadata enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            Transform tr_enemy = enemy.transform;

            MakeEnemy(enemy, enemyMeta, enemyPos);

            while (true)
            {
                c.Look(true);
                c.SetMoving();
                Vector3 pos = tr.localPosition;
                // The walk starts from the current position rather than `center`. The first pass
                // covers 150 units, while later passes start from `walk_to_attack` (+60) and cover
                // 210 units, e.g. 2.1 s at a speed of 100.
                float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(pos, walk, t / time);
                    yield return null;
                }
                tr.localPosition = walk;
                c.Look(false);
                c.SetIdle();

                yield return new WaitForSeconds(0.8f);
                enemy.Look(true);
                tr_enemy.localPosition = enemyPos;
                enemy.SetAlive();
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.3f);
                // `e_unit_special` plays while the creature lerps from `walk` to `walk_to_attack`
                // at 1.53 × `moveSpeed`; e.g. 210 units at a speed of 100 take 210 / 153 ≈ 1.37 s.
                // The handle is released on arrival rather than when the action finishes, and
                // `e_unit_special_1` then replaces it.
                var special_move = c.SetAction("e_unit_special").Retain();
                pos = tr.localPosition;
                time = Mathf.Abs(pos.x - walk_to_attack.x) / (c.moveSpeed * 1.53f);
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(walk, walk_to_attack, t / time);
                    yield return null;
                }
                tr.localPosition = walk_to_attack;
                special_move.Release();
                var special = c.SetAction("e_unit_special_1").Retain();
                while (special.isFinished == false)
                {
                    if (special.currentEvent == "act")
                    {
                        // The enemy's death runs in parallel, and the 1 s wait after the loop lets
                        // it play before the fade-out.
                        StartCoroutine(MakeDeadVisible(enemy));
                    }
                    yield return null;
                }
                special.Release();

                yield return new WaitForSeconds(1f);

                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(0.8f);
            }
        }

        /// <summary>
        /// The creature walks 150 units left once, then the loop repeats: a "Peasant" at +100 and
        /// an "Imp" at +10 fade in together, and the enemy damages the Imp. The creature's
        /// `e_unit_special` then starts the heal effect on the Imp and the heart icon and arrow
        /// above the creature itself, and both opponents fade out.
        /// </summary>
        IEnumerator MinionAnimation(Creature c)
        {
            Transform tr = c.transform;

            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0);
            Vector3 enemyPos = center + new Vector3(100, 0);

            var enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            Vector3 impPos = center + new Vector3(10, 0);
            var impMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Imp"));
            var imp = impMeta.creature;
            MakeEnemy(imp, impMeta, impPos);

            AnimationBase heal = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/BatVampiricOffer"));
            heal.transform.AttachTo(imp.transform, new Vector3(0, 20, -1.1f));
            heal.gameObject.SetActive(false);

            // The heart icon and arrow sit 30 units apart just below the creature's
            // `visualHeight`, active but at opacity 0 until `MakeEffect` receives them.
            PPSprite HeartBuff = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconHeart"));
            HeartBuff.transform.AttachTo(c.transform, new Vector3(0, c.visualHeight - 10, -1));
            HeartBuff.opacity = 0f;
            HeartBuff.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            HeartBuff.gameObject.SetActive(true);

            PPSprite HeartBuffArrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
            HeartBuffArrow.transform.AttachTo(c.transform, new Vector3(30, c.visualHeight - 10, -1));
            HeartBuffArrow.opacity = 0f;
            HeartBuffArrow.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            HeartBuffArrow.gameObject.SetActive(true);

            // This walk is outside the loop, so it plays only once; later passes leave the
            // creature standing at `walk`.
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

            yield return new WaitForSeconds(0.8f);

            while (true)
            {
                enemy.Look(true);
                tr_enemy.localPosition = enemyPos;
                enemy.SetAlive();
                // The Imp is revived, turned and repositioned on each pass before the shared 0.5 s
                // fade-in, and is set idle only after that fade-in.
                imp.SetAlive();
                imp.Look(false);
                imp.transform.localPosition = impPos;
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    imp.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;
                imp.opacityController.opacityController.opacity = 1;
                imp.SetIdle();

                yield return new WaitForSeconds(0.6f);

                var enemyAttack1 = enemy.SetAction("e_unit_attack").Retain();
                while (enemyAttack1.isFinished == false)
                {
                    if (enemyAttack1.currentEvent == "!act")
                    {
                        imp.SetAction("e_unit_damage");
                    }
                    yield return null;
                }
                enemyAttack1.Release();

                yield return new WaitForSeconds(0.3f);

                var special1 = c.SetAction("e_unit_special").Retain();
                while (special1.isFinished == false)
                {
                    // The heal effect and the heart buff are started in the same frame on "act",
                    // and both run in parallel with the remaining frames of the special.
                    if (special1.currentEvent == "act")
                    {
                        StartCoroutine(VampCoroutine(heal));
                        StartCoroutine(MakeEffect(c, HeartBuff, HeartBuffArrow, true));
                    }
                    yield return null;
                }
                special1.Release();

                yield return new WaitForSeconds(0.6f);

                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t / time;
                    imp.opacityController.opacityController.opacity = 1 - t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 0;
                imp.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// After an initial 0.5 s pause the loop repeats: the creature walks left at 1.23 ×
        /// `moveSpeed`, and one "Peasant" at +30 and two "Archer"s at (+100, +30) and (+120, -10)
        /// fade in together. The creature's special fires a projectile that kills all three and
        /// plays a landing effect, then everyone fades out, followed by a 1.5 s pause.
        /// </summary>
        IEnumerator ImpAnimation(Creature c)
        {
            Transform tr = c.transform;

            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0);
            Vector3 enemyPos = center + new Vector3(30, 0, -1);

            var enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            Vector3 enemyArcherPos = center + new Vector3(100, 30);

            var enemyArcherMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Archer"));
            var enemyArcher = enemyArcherMeta.creature;
            var tr_enemyArcher = enemyArcher.transform;
            MakeEnemy(enemyArcher, enemyArcherMeta, enemyArcherPos);

            Vector3 enemyArcherPos_1 = center + new Vector3(120, -10, -1);

            var enemyArcherMeta_1 = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Archer"));
            var enemyArcher_1 = enemyArcherMeta_1.creature;
            // `tr_enemySmith` holds the second archer's transform and is used only to reposition
            // it on each pass.
            var tr_enemySmith = enemyArcher_1.transform;
            MakeEnemy(enemyArcher_1, enemyArcherMeta_1, enemyArcherPos_1);

            SimpleClipAnimation projectile = Instantiate<SimpleClipAnimation>(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/ImpProjectileOfferPopup"));
            projectile.transform.AttachTo(c.transform, new Vector3(0, 0, 0));
            projectile.transform.Rotate(new Vector3(0, 0, -20));
            projectile.gameObject.SetActive(false);

            // The landing effect comes from `AnimationBase.GetAnimation` rather than
            // `Instantiate`, and is parented to the nearby Peasant at its origin.
            AnimationBase aim = AnimationBase.GetAnimation(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_imp_meteor_land_offer"));
            aim.transform.AttachTo(enemy.transform, new Vector3(0, 0, 0));
            aim.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.5f);

            while (true)
            {
                c.Look(true);
                c.SetMoving();
                Vector3 pos = tr.localPosition;
                // E.g. the first walk of 150 units at a speed of 100 takes 150 / 123 ≈ 1.22 s; the
                // lerp starts from the position read just before it.
                float time = Mathf.Abs(pos.x - walk.x) / (c.moveSpeed * 1.23f);
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(pos, walk, t / time);
                    yield return null;
                }
                tr.localPosition = walk;
                c.Look(false);
                c.SetIdle();

                yield return new WaitForSeconds(0.8f);
                enemy.Look(true);
                tr_enemy.localPosition = enemyPos;
                enemy.SetAlive();
                enemyArcher.Look(true);
                tr_enemyArcher.localPosition = enemyArcherPos;
                enemyArcher.SetAlive();
                enemyArcher_1.Look(true);
                tr_enemySmith.localPosition = enemyArcherPos_1;
                enemyArcher_1.SetAlive();
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    enemyArcher.opacityController.opacityController.opacity = t / time;
                    enemyArcher_1.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;
                enemyArcher.opacityController.opacityController.opacity = 1;
                enemyArcher_1.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.8f);

                var special = c.SetAction("e_unit_special").Retain();
                while (special.isFinished == false)
                {
                    if (special.currentEvent == "act")
                    {
                        // The projectile, all three deaths and the landing effect are handled by
                        // `ImpProjectileAnimate`, which runs in parallel with this loop.
                        StartCoroutine(ImpProjectileAnimate(enemy, enemyArcher, enemyArcher_1, projectile, aim));
                    }
                    yield return null;
                }
                special.Release();

                // The 0.8 s wait leaves time for the parallel deaths and the landing effect before
                // the fade-out starts.
                yield return new WaitForSeconds(0.8f);
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t / time;
                    enemyArcher.opacityController.opacityController.opacity = 1 - t / time;
                    enemyArcher_1.opacityController.opacityController.opacity = 1 - t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 0;
                enemyArcher.opacityController.opacityController.opacity = 0;
                enemyArcher_1.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(1.5f);
            }
        }

        /// <summary>
        /// Flies the projectile from (37, 60) to (180, 50) in its parent's local space, taking |37
        /// - 180| / 750 = 143 / 750 ≈ 0.19 s. It then hides and releases the projectile and starts
        /// `MakeDeadVisible` on all three creatures in the same frame. Finally it plays the landing
        /// effect and waits for it to finish before releasing it; because the caller starts this
        /// coroutine rather than yielding it, the caller's timing does not wait for this step.
        /// </summary>
        IEnumerator ImpProjectileAnimate(Creature c, Creature c_1, Creature c_2, AnimationBase projectile, AnimationBase aim_effect)
        {
            projectile.gameObject.SetActive(true);
            projectile.Play();
            projectile.transform.localPosition = new Vector3(37, 60, 0);

            Vector3 pos = projectile.transform.localPosition;
            Vector3 walk = new Vector3(180, 50, 0);

            float time = Mathf.Abs(pos.x - walk.x) / 750;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                projectile.transform.localPosition = Vector3.Lerp(pos, walk, t / time);
                yield return null;
            }

            projectile.gameObject.SetActive(false);
            projectile.Release();
            projectile.gameObject.SetActive(false);

            StartCoroutine(MakeDeadVisible(c));
            StartCoroutine(MakeDeadVisible(c_1));
            StartCoroutine(MakeDeadVisible(c_2));

            // The landing effect starts in the same frame as the three deaths, so they play
            // together.
            aim_effect.gameObject.SetActive(true);
            aim_effect.Play();
            while (aim_effect.isFinished == false)
            {
                yield return null;
            }
            aim_effect.Release();
        }
    }
}
