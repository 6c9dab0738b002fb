/*
 * Plays looping demo scenes in which a creature shows its ability against spawned opponents; each
 * coroutine stages one scene for the creature it is given. Each method first spawns the extra
 * creatures with Instantiate on CreatureMetadata.Find results and passes them to MakeEnemy. Where
 * a scene needs effect prefabs, it loads them from Resources and attaches them to a creature with
 * Utilities.AttachTo, starting them transparent or inactive. Each method then loops forever: it
 * walks the creature left, fades opponents in, plays actions whose animation events start the
 * MakeDead, EnemyDamaged, VampCoroutine or MakeEffect helper coroutines, then fades out and waits.
 * None of the methods returns, so they must be run with StartCoroutine and are stopped only from
 * outside.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup
    {

        /// <summary>
        /// Scene: the creature walks 150 units left, a Peasant fades in 140 units right of the
        /// start, and the creature charges and kills it. The coroutine never returns, and every
        /// pass reuses the same Peasant instance.
        /// </summary>
        private IEnumerator HornedAnimation(Creature c)
        {
            var tr = c.transform;

            // Every target is an offset from the creature's starting local position, so the scene
            // follows wherever the caller placed the creature.
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0);
            Vector3 walk_to_attack = center + new Vector3(60, 0);
            Vector3 enemyPos = center + new Vector3(140, 0);

            // The Peasant is created once, outside the loop, and is reset on each pass instead of
            // being spawned again.
            CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;

            MakeEnemy(enemy, enemyMeta, enemyPos);

            // The creature's position carries over between passes: after the first pass it starts
            // at walk_to_attack (center+60), not at center.
            while (true)
            {
                c.Look(true);
                c.SetMoving();

                Vector3 pos = tr.localPosition;

                // Duration is distance over moveSpeed, so the walk keeps a constant speed. On the
                // first pass the creature is at center and walks 150 units, which takes 1.5 s at
                // moveSpeed 100. Later passes start from center+60 and walk 210 units, about 2.1
                // s. moveSpeed must be nonzero for this loop to end.
                float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    // t / time stays below 1 inside the loop, so the last frame stops just short
                    // of the target; the assignment after the loop snaps it there exactly.
                    tr.localPosition = Vector3.Lerp(pos, walk, t / time);
                    yield return null;
                }

                tr.localPosition = walk;

                // Look(false) turns the creature back toward the right, where the enemy will
                // appear, after it walked left facing the other way.
                c.Look(false);
                c.SetIdle();

                yield return new WaitForSeconds(0.8f);

                // The enemy is put back at enemyPos and revived on each pass, because the previous
                // pass ended with it killed and faded out.
                enemy.Look(true);
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();

                time = 0.5f;
                // Fade-in over 0.5 s: opacity rises with t / time each frame, then is set to
                // exactly 1 because the loop ends before t reaches time.
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.3f);

                // The special action plays while the creature dashes right. Its handle is held
                // with Retain until the dash ends and then released.
                var special_move = c.SetAction("e_unit_special").Retain();
                pos = tr.localPosition;
                // The dash runs at 1.63 times moveSpeed. It covers 210 units (from center-150 to
                // center+60), which takes about 1.29 s at moveSpeed 100.
                time = Mathf.Abs(pos.x - walk_to_attack.x) / (c.moveSpeed * 1.63f);
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    // Lerp starts from walk rather than pos; the two are equal here because the
                    // previous walk snapped the creature to walk.
                    tr.localPosition = Vector3.Lerp(walk, walk_to_attack, t / time);
                    yield return null;
                }

                tr.localPosition = walk_to_attack;
                special_move.Release();

                // The loop polls the attack action each frame. MakeDeadVisible is started on a
                // frame whose current event is "act", so the kill lines up with the hit in the
                // attack animation rather than with its end.
                var special = c.SetAction("e_unit_attack").Retain();
                while (!special.isFinished)
                {
                    if (special.currentEvent == "act")
                    {
                        StartCoroutine(MakeDeadVisible(enemy));
                    }
                    yield return null;
                }
                special.Release();

                // After a 1 s pause the enemy fades from 1 to 0 over 0.5 s, leaving it invisible
                // until the next pass revives it.
                yield return new WaitForSeconds(1f);

                time = 0.5f;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(0.8f);
            }
        }

        /// <summary>
        /// Scene: the creature walks left, a Peasant and a Horned fade in, and the Peasant walks
        /// over to hit the Horned. The creature's special then buffs the Horned with a particle
        /// effect and two icons, and the Horned kills the Peasant. The extra creatures and effects
        /// are created once and reused on every pass.
        /// </summary>
        private IEnumerator DemonAnimation(Creature c)
        {
            var tr = c.transform;

            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0);
            // The -2 z offset gives the Peasant's standing and attack positions a different depth
            // from the creature's own row.
            Vector3 walk_to_attack = center + new Vector3(50, 0, -2);
            Vector3 enemyPos = center + new Vector3(140, 0, -2);

            CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;

            MakeEnemy(enemy, enemyMeta, enemyPos);

            // The Horned stands 30 units left of center, between the creature's walk target
            // (center-150) and the Peasant's attack spot (center+50).
            Vector3 hornedPos = center + new Vector3(-30, 0);

            CreatureMetadata hornedMeta = Instantiate(CreatureMetadata.Find("Horned"));
            Creature horned = hornedMeta.creature;

            MakeEnemy(horned, hornedMeta, hornedPos);

            // The damage icon and up arrow are attached above the Horned at its visualHeight,
            // start fully transparent and active, and are later faded by MakeEffect.
            PPSprite attackBuff = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDamage"));
            Utilities.AttachTo(attackBuff.transform, horned.transform, new Vector3(-10.0f, horned.visualHeight - 20.0f, -1.0f));
            attackBuff.opacity = 0f;
            attackBuff.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            attackBuff.gameObject.SetActive(true);

            PPSprite attackBuffArrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowUp"));
            Utilities.AttachTo(attackBuffArrow.transform, horned.transform, new Vector3(20.0f, horned.visualHeight - 20.0f, -1.0f));
            attackBuffArrow.opacity = 0f;
            attackBuffArrow.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            attackBuffArrow.gameObject.SetActive(true);

            // The particle effect is attached to the Horned and kept inactive until VampCoroutine
            // plays it on the special's "act" event.
            AnimationBase buff = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_demon_rage_offer"));
            Utilities.AttachTo(buff.transform, horned.transform, new Vector3(0, 10.0f, -1.1f));
            buff.gameObject.SetActive(false);

            while (true)
            {
                c.Look(true);
                c.SetMoving();

                Vector3 pos = tr.localPosition;

                // Only the first pass moves the creature. Afterwards it is already at walk, so the
                // distance and time are 0 and this loop is skipped.
                float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(pos, walk, t / time);
                    yield return null;
                }

                tr.localPosition = walk;

                c.Look(false);
                c.SetIdle();

                yield return new WaitForSeconds(0.4f);

                enemy.Look(true);
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();

                // The Horned faces right, toward the Peasant, and is reset with the Peasant so
                // both fade in together.
                horned.Look(false);
                horned.transform.localPosition = hornedPos;
                horned.SetAlive();

                time = 0.5f;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    horned.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;
                horned.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.3f);

                // The Peasant walks 90 units (from center+140 to center+50) at 1.1 times its own
                // moveSpeed, about 0.82 s at speed 100. It interpolates from enemyPos, where it
                // was just placed.
                enemy.SetMoving();
                pos = tr_enemy.localPosition;
                time = Mathf.Abs(pos.x - walk_to_attack.x) / (enemy.moveSpeed * 1.1f);
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    tr_enemy.localPosition = Vector3.Lerp(enemyPos, walk_to_attack, t / time);
                    yield return null;
                }

                tr_enemy.localPosition = walk_to_attack;

                enemy.SetIdle();
                yield return new WaitForSeconds(0.2f);

                // EnemyDamaged on the Horned is keyed to the "!act" event, not "act", so the
                // Horned's hit reaction follows the Peasant's attack animation events.
                var attack_enemy = enemy.SetAction("e_unit_attack").Retain();
                while (!attack_enemy.isFinished)
                {
                    if (attack_enemy.currentEvent == "!act")
                    {
                        StartCoroutine(EnemyDamaged(horned));
                    }
                    yield return null;
                }

                attack_enemy.Release();

                yield return new WaitForSeconds(0.3f);

                // The buff is triggered on the creature's own special. Both the particle effect
                // and the icon fade start on its "act" event.
                var special = c.SetAction("e_unit_special").Retain();

                while (!special.isFinished)
                {
                    if (special.currentEvent == "act")
                    {
                        StartCoroutine(VampCoroutine(buff));
                        StartCoroutine(MakeEffect(horned, attackBuff, attackBuffArrow, true));
                    }
                    yield return null;
                }
                special.Release();

                yield return new WaitForSeconds(0.3f);

                // The buffed Horned then attacks, and MakeDead on the Peasant is started on that
                // attack's "act" event.
                var attack_creature = horned.SetAction("e_unit_attack").Retain();

                while (!attack_creature.isFinished)
                {
                    if (attack_creature.currentEvent == "act")
                    {
                        StartCoroutine(MakeDead(enemy));
                    }
                    yield return null;
                }

                yield return new WaitForSeconds(0.3f);

                // Only the Horned is faded out here. The Peasant's end state is left to MakeDead
                // until it is revived on the next pass.
                time = 0.5f;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    horned.opacityController.opacityController.opacity = 1 - t / time;
                    yield return null;
                }
                horned.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Scene: the creature buffs itself, then walks into three opponents (Peasant, Archer,
        /// Smith) and kills them one by one on separate events of a single attack. Unlike the other
        /// scenes, positions are absolute rather than relative to where the caller placed the
        /// creature.
        /// </summary>
        private IEnumerator CerberusAnimation(Creature c)
        {
            var tr = c.transform;

            // center is fixed at (0, 10), so walk is (-150, 20, 0) and walk_to_attack_c is (10,
            // 20, 0). The creature is forced to (0, 10, 0), so its first walk also rises 10 units.
            Vector3 center = new Vector3(0, 10);
            Vector3 walk = center + new Vector3(-150, 10.0f, 0);
            Vector3 walk_to_attack_c = center + new Vector3(10, 10.0f, 0);
            tr.localPosition = new Vector3(0, 10.0f, 0);
            // The Peasant stands at (160, 5). The Archer at (95, 45) and the Smith at (95, -15,
            // -1) flank it above and below.
            Vector3 enemyPos = center + new Vector3(160, -5);

            CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;

            MakeEnemy(enemy, enemyMeta, enemyPos);

            Vector3 enemyArcherPos = center + new Vector3(95, 35);

            CreatureMetadata enemyArcherMeta = Instantiate(CreatureMetadata.Find("Archer"));
            Creature enemyArcher = enemyArcherMeta.creature;
            var tr_enemyArcher = enemyArcher.transform;

            MakeEnemy(enemyArcher, enemyArcherMeta, enemyArcherPos);

            Vector3 enemySmithPos = center + new Vector3(95, -25, -1);

            CreatureMetadata enemySmithMeta = Instantiate(CreatureMetadata.Find("Smith"));
            Creature enemySmith = enemySmithMeta.creature;
            var tr_enemySmith = enemySmith.transform;

            MakeEnemy(enemySmith, enemySmithMeta, enemySmithPos);

            // The icon and arrow here hang above the creature itself at its visualHeight, since
            // the creature is the one receiving the buff.
            PPSprite attackBuff = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconOffer"));
            Utilities.AttachTo(attackBuff.transform, c.transform, new Vector3(-12.0f, c.visualHeight - 20.0f, -1.0f));
            attackBuff.opacity = 0f;
            attackBuff.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            attackBuff.gameObject.SetActive(true);

            PPSprite attackBuffArrow = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowUp"));
            Utilities.AttachTo(attackBuffArrow.transform, c.transform, new Vector3(23.0f, c.visualHeight - 20.0f, -1.0f));
            attackBuffArrow.opacity = 0f;
            attackBuffArrow.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            attackBuffArrow.gameObject.SetActive(true);

            AnimationBase buff = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_demon_rage_offer"));
            Utilities.AttachTo(buff.transform, c.transform, new Vector3(0, 10.0f, -1.1f));
            buff.gameObject.SetActive(false);

            while (true)
            {
                c.Look(true);
                c.SetMoving();

                Vector3 pos = tr.localPosition;

                // The walk runs at 1.23 times moveSpeed. The first pass covers 150 units, about
                // 1.22 s at speed 100. Later passes start from x = 10 and cover 160 units.
                float time = Mathf.Abs(pos.x - walk.x) / (c.moveSpeed * 1.23f);
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(pos, walk, t / time);
                    yield return null;
                }

                tr.localPosition = walk;

                c.Look(false);
                c.SetIdle();

                // The 0.6 s idle pause comes before the three opponents are revived and faded in
                // together.
                yield return new WaitForSeconds(0.6f);

                enemy.Look(true);
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();

                enemyArcher.Look(true);
                enemyArcher.transform.localPosition = enemyArcherPos;
                enemyArcher.SetAlive();

                enemySmith.Look(true);
                enemySmith.transform.localPosition = enemySmithPos;
                enemySmith.SetAlive();

                time = 0.5f;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    enemyArcher.opacityController.opacityController.opacity = t / time;
                    enemySmith.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;
                enemyArcher.opacityController.opacityController.opacity = 1;
                enemySmith.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.3f);

                // The self-buff plays before the advance, so the particle effect and the icons are
                // already showing while the creature walks in.
                var special = c.SetAction("e_unit_special").Retain();

                while (!special.isFinished)
                {
                    if (special.currentEvent == "act")
                    {
                        StartCoroutine(VampCoroutine(buff));
                        StartCoroutine(MakeEffect(c, attackBuff, attackBuffArrow, true));
                    }
                    yield return null;
                }
                special.Release();

                yield return new WaitForSeconds(0.3f);


                // The approach runs at 1.1 times moveSpeed over 160 units (from x = -150 to 10),
                // about 1.45 s at speed 100.
                c.SetMoving();
                pos = tr.localPosition;
                time = Mathf.Abs(pos.x - walk_to_attack_c.x) / (c.moveSpeed * 1.1f);
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(pos, walk_to_attack_c, t / time);
                    yield return null;
                }

                tr.localPosition = walk_to_attack_c;
                c.SetIdle();
                // The three kills are tied to the events "act1", "act2" and "act3", striking the
                // Archer, the Peasant and the Smith in that order within one attack.
                var attack_creature = c.SetAction("e_unit_attack").Retain();
                while (!attack_creature.isFinished)
                {
                    if (attack_creature.currentEvent == "act1")
                    {
                        StartCoroutine(MakeDead(enemyArcher));
                    }

                    if (attack_creature.currentEvent == "act2")
                    {
                        StartCoroutine(MakeDead(enemy));
                    }

                    if (attack_creature.currentEvent == "act3")
                    {
                        StartCoroutine(MakeDead(enemySmith));
                    }

                    yield return null;
                }

                // The two waits add up to 1.3 s. The opponents are not faded here, so each pass
                // reset depends on SetAlive and the opacity fade-in at the top of the loop.
                yield return new WaitForSeconds(0.3f);

                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Scene: the creature casts its special on a Peasant, and the Peasant turns around and
        /// attacks the Archer standing behind it. Both opponents are then faded out. Positions are
        /// absolute, with the creature forced to the origin before the loop.
        /// </summary>
        private IEnumerator DemonessAnimation(Creature c)
        {
            var tr = c.transform;

            Vector3 center = Vector3.zero;
            Vector3 walk = center + new Vector3(-150, 0, 0);
            tr.localPosition = new Vector3(0, 0, 0);

            // The Peasant stands at x = 50 and the Archer at x = 150, both right of the creature's
            // walk target at x = -150.
            Vector3 enemyPos = center + new Vector3(50, 0);

            CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;

            MakeEnemy(enemy, enemyMeta, enemyPos);

            Vector3 enemyArcherPos = center + new Vector3(150, 0);

            CreatureMetadata enemyArcherMeta = Instantiate(CreatureMetadata.Find("Archer"));
            Creature enemyArcher = enemyArcherMeta.creature;
            var tr_enemyArcher = enemyArcher.transform;

            MakeEnemy(enemyArcher, enemyArcherMeta, enemyArcherPos);

            // The particle effect is attached to the Peasant, not to the creature, because the
            // Peasant is the one affected by the special.
            AnimationBase buff = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_demoness_control_offer"));
            Utilities.AttachTo(buff.transform, enemy.transform, new Vector3(0, 10.0f, -1.1f));
            buff.gameObject.SetActive(false);

            while (true)
            {
                c.Look(true);
                c.SetMoving();

                Vector3 pos = tr.localPosition;

                // The walk is 150 units at 1.23 times moveSpeed on the first pass. After that the
                // creature stays at walk, so the time is 0 and the walk is skipped.
                float time = Mathf.Abs(pos.x - walk.x) / (c.moveSpeed * 1.23f);
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(pos, walk, t / time);
                    yield return null;
                }

                tr.localPosition = walk;

                c.Look(false);
                c.SetIdle();

                yield return new WaitForSeconds(0.6f);

                enemy.Look(true);
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();

                enemyArcher.Look(true);
                enemyArcher.transform.localPosition = enemyArcherPos;
                enemyArcher.SetAlive();

                time = 0.5f;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    enemyArcher.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;
                enemyArcher.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.3f);

                // The control effect starts on the special's "act" event; the Peasant is only
                // turned after the whole special action has finished.
                var special = c.SetAction("e_unit_special").Retain();

                while (!special.isFinished)
                {
                    if (special.currentEvent == "act")
                    {
                        StartCoroutine(VampCoroutine(buff));
                    }
                    yield return null;
                }

                // Look(false) turns the Peasant to face left, and it keeps that facing through the
                // attack that follows.
                enemy.Look(false);

                special.Release();

                yield return new WaitForSeconds(0.3f);

                // The Peasant's attack triggers EnemyDamaged on the Archer on the "!act" event,
                // matching the Horned hit reaction in DemonAnimation.
                var attack = enemy.SetAction("e_unit_attack").Retain();

                while (!attack.isFinished)
                {
                    if (attack.currentEvent == "!act")
                    {
                        StartCoroutine(EnemyDamaged(enemyArcher));
                    }
                    yield return null;
                }

                attack.Release();

                yield return new WaitForSeconds(0.5f);

                // The Peasant is turned back to face right before the fade-out, so the next pass
                // revives it already facing the same way.
                enemy.Look(true);

                yield return new WaitForSeconds(0.3f);

                // Both opponents fade from 1 to 0 together over 0.5 s and are set to exactly 0
                // afterwards.
                time = 0.5f;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t / time;
                    enemyArcher.opacityController.opacityController.opacity = 1 - t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 0;
                enemyArcher.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(1f);

            }
        }

        /// <summary>
        /// Scene: a Peasant fades in, the creature's special summons a Horned between them, and the
        /// two trade blows using the damage action. Only the Peasant fades in at the start; the
        /// Horned appears at full opacity on the summon event.
        /// </summary>
        private IEnumerator DemonologAnimation(Creature c)
        {
            var tr = c.transform;

            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0);
            Vector3 enemyPos = center + new Vector3(100, 0);

            CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;

            MakeEnemy(enemy, enemyMeta, enemyPos);

            // The Horned is placed 10 units right of center, between the creature at center-150
            // and the Peasant at center+100.
            Vector3 hornedPos = center + new Vector3(10, 0);

            CreatureMetadata hornedMeta = Instantiate(CreatureMetadata.Find("Horned"));
            Creature horned = hornedMeta.creature;

            MakeEnemy(horned, hornedMeta, hornedPos);


            // The spawn effect is attached to the Horned with no height offset, so it plays where
            // the Horned appears.
            AnimationBase spawnEffect = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_mage_spawn_demonolog_offer"));
            Utilities.AttachTo(spawnEffect.transform, horned.transform, new Vector3(0, 0, -1.1f));
            spawnEffect.gameObject.SetActive(false);


            while (true)
            {
                c.Look(true);
                c.SetMoving();

                Vector3 pos = tr.localPosition;

                float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    // The walk interpolates from center rather than pos. That is the same point on
                    // the first pass, and later passes have zero distance, so this loop is
                    // skipped.
                    tr.localPosition = Vector3.Lerp(center, walk, t / time);
                    yield return null;
                }

                tr.localPosition = walk;

                c.Look(false);
                c.SetIdle();

                yield return new WaitForSeconds(0.5f);

                enemy.Look(true);
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();

                time = 0.5f;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.7f);

                var special = c.SetAction("e_unit_special").Retain();

                while (!special.isFinished)
                {
                    // On the special's "act" event, the Horned is revived, placed, turned to face
                    // right and set to opacity 1 in a single frame, while the spawn effect starts
                    // alongside it.
                    if (special.currentEvent == "act")
                    {
                        StartCoroutine(VampCoroutine(spawnEffect));
                        horned.Look(false);
                        horned.SetAlive();
                        horned.transform.localPosition = hornedPos;
                        horned.opacityController.opacityController.opacity = 1f;
                        horned.SetIdle();
                    }
                    yield return null;
                }
                special.Release();

                yield return new WaitForSeconds(0.6f);

                // The Peasant attacks first, and the Horned plays "e_unit_damage" on its "!act"
                // event. That action is set without Retain or a wait, so it runs alongside the
                // remaining attack.
                var enemyAttack1 = enemy.SetAction("e_unit_attack").Retain();

                while (!enemyAttack1.isFinished)
                {
                    if (enemyAttack1.currentEvent == "!act")
                    {
                        horned.SetAction("e_unit_damage");
                    }
                    yield return null;
                }
                enemyAttack1.Release();

                yield return new WaitForSeconds(0.5f);

                // The Horned strikes back, and the Peasant plays "e_unit_damage" on the "act"
                // event; neither creature is killed in this scene.
                var hornedAttack = horned.SetAction("e_unit_attack").Retain();

                while (!hornedAttack.isFinished)
                {
                    if (hornedAttack.currentEvent == "act")
                    {
                        enemy.SetAction("e_unit_damage");
                    }
                    yield return null;
                }
                hornedAttack.Release();


                yield return new WaitForSeconds(0.8f);

                // Both the Peasant and the summoned Horned fade out together. The Horned is
                // summoned again by the next special.
                time = 0.5f;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t / time;
                    horned.opacityController.opacityController.opacity = 1 - t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 0;
                horned.opacityController.opacityController.opacity = 0;

                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Scene: the creature walks left once, then on every pass a Shipboy fades in 300 units
        /// away, gets hooked and pulled in by ButcherHookAnimate, and is killed. Unlike the other
        /// scenes, the walk happens before the loop.
        /// </summary>
        private IEnumerator ButcherAnimation(Creature c)
        {
            var tr = c.transform;

            Vector3 center = tr.localPosition;
            // The walk target has z = -1, and the creature keeps that depth for the rest of the
            // scene.
            Vector3 walk = center + new Vector3(-150, 0, -1);
            Vector3 enemyPos = center + new Vector3(150, 0);

            // The opponent here is a Shipboy, placed 150 units right of the starting position.
            CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Shipboy"));

            Creature enemy = enemyMeta.creature;
            var tr_enemy = enemy.transform;

            MakeEnemy(enemy, enemyMeta, enemyPos);

            // The hook projectile starts inactive and the chain LineRenderer is attached 20 units
            // up. Both are attached to the creature and handed to ButcherHookAnimate on each pass.
            SimpleClipAnimation projectile = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/ButcherHookOfferPopup"));
            Utilities.AttachTo(projectile.transform, c.transform, new Vector3(0, 0, 0));
            projectile.gameObject.SetActive(false);

            LineRenderer lineRenderer = Instantiate(Resources.Load<LineRenderer>("Prefabs/Offers/butcherChainOffer"));
            Utilities.AttachTo(lineRenderer.transform, c.transform, new Vector3(0, 20, 0));

            c.Look(true);
            c.SetMoving();

            Vector3 pos = tr.localPosition;

            // The walk covers 150 units at moveSpeed, about 1.5 s at speed 100. It runs only once
            // because it sits outside the loop.
            float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (var t = 0f; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }

            tr.localPosition = walk;

            c.Look(false);
            c.SetIdle();

            yield return new WaitForSeconds(0.5f);

            // Each pass begins by reviving the Shipboy at enemyPos and fading it in, since the
            // previous pass ended with MakeDead.
            while (true)
            {
                enemy.Look(true);
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();

                time = 0.5f;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;

                yield return new WaitForSeconds(0.5f);

                var special = c.SetAction("e_unit_special_in").Retain();

                // ButcherHookAnimate is started as a separate coroutine right after
                // "e_unit_special_in" begins, so the hook moves while this coroutine only waits
                // for the action to finish.
                StartCoroutine(ButcherHookAnimate(enemy, projectile, lineRenderer));

                while (!special.isFinished)
                {
                    yield return null;
                }

                special.Release();

                // "e_unit_special_out" is played only after "e_unit_special_in" reports
                // isFinished, so the two halves of the special run back to back.
                var special_out = c.SetAction("e_unit_special_out").Retain();

                while (!special_out.isFinished)
                {
                    yield return null;
                }

                special_out.Release();

                // The final attack kills the pulled-in Shipboy on its "act" event.
                var special_attack = c.SetAction("e_unit_attack").Retain();

                while (!special_attack.isFinished)
                {
                    if (special_attack.currentEvent == "act")
                    {
                        StartCoroutine(MakeDead(enemy));
                    }
                    yield return null;
                }

                special_attack.Release();

                // Unlike the other scenes there is no fade-out; after 1 s the next pass revives
                // the Shipboy and sets its opacity back up from 0.
                yield return new WaitForSeconds(1);
            }
        }
    }
}
