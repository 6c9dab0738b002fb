/*
 * Builds the looping creature demo that a creature offer popup shows, and runs the setup part of
 * it during configuration. Configure calls ConfigureAnimation, which places a copy of the offered
 * creature in the display container and picks an iterator by the creature's class name. Configure
 * then advances that iterator once, which runs its setup synchronously, and keeps it in _animation
 * only if it has more steps. Each iterator shown walks the creature left and fades in an opponent.
 * It then repeats a scripted exchange forever, firing helper coroutines on named animation events.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
    public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup
    {
        /// <summary>
        /// Parent transform for the instantiated creature; ConfigureAnimation attaches the copy
        /// here.
        /// </summary>
        public Transform displayContainer;
        public PPTextMesh timerText;

        /// <summary>
        /// Iterator chosen by ConfigureAnimation, already advanced past its setup step. It stays
        /// null when no class name matches or the iterator finishes on its first step.
        /// </summary>
        System.Collections.IEnumerator _animation;

        protected TrailRenderer _yetiTrail;
        protected AnimationBase _yetiTail;

        protected TrailRenderer _yetiTrail2;
        protected AnimationBase _yetiTail2;

        /// <summary>
        /// Metadata prefab that ConfigureAnimation copies into the popup; each subclass supplies
        /// it.
        /// </summary>
        protected abstract CreatureMetadata creature { get; }
        protected abstract double? secondsLeft { get; }

        /// <summary>
        /// The offer argument is not read here. The whole setup is driven by the creature property.
        /// </summary>
        public virtual void Configure(CreatureOfferBase offer)
        {
            // ConfigureAnimation is an ordinary method, not an iterator, so the creature copy is
            // created and attached right here, before any MoveNext.
            _animation = ConfigureAnimation();
            // The first MoveNext runs the chosen iterator's setup (spawning opponents and effects)
            // up to its first yield. The loops below never end, so a matched animation stays
            // stored; a null or already finished iterator leaves _animation null.
            if (_animation != null && !_animation.MoveNext())
            {
                _animation = null;
            }
        }

        /// <summary>
        /// Returns the per-class iterator without starting it. Returns null, with the creature left
        /// idle, for a class name with no branch below.
        /// </summary>
        System.Collections.IEnumerator ConfigureAnimation()
        {
            // The local name shadows the creature property; the property supplies the prefab and
            // the local holds the new copy.
            var creature = GameObject.Instantiate(this.creature);
            // Links the copy's opacity to the popup's opacityController, so fading the popup also
            // fades the creature and its children set up below.
            var opaque = creature.gameObject.AddComponent<OpaqueControllable>();
            opaque.opaque = creature.creature.opaque;
            opaque.opacityController = opacityController;
            creature.transform.AttachTo(this.displayContainer);
            // Puts the creature on the popup object's own layer.
            SetLayer(creature.transform, this.gameObject.layer);

            var creatureComponent = creature.creature;
            // Idle is set before dispatch, so a creature whose class has no animation still shows
            // its idle pose.
            creatureComponent.SetIdle();

            // Matching uses exact, case-sensitive string comparison in order, and the first equal
            // name wins. A new creature class needs its own branch here, or it gets no animation.
            if (creature.className == "Barbarian")
                return BarbarianAnimation(creatureComponent);
            if (creature.className == "Hunter")
                return HunterAnimation(creatureComponent);
            if (creature.className == "Thorn")
                return ThornAnimation(creatureComponent);
            if (creature.className == "Calypso")
                return CalypsoAnimation(creatureComponent);
            if (creature.className == "Wizard")
                return WizardAnimation(creatureComponent);
            if (creature.className == "Bat")
                return BatAnimation(creatureComponent);
            if (creature.className == "GhostDreadful")
                return GhostDreadfulAnimation(creatureComponent);
            if (creature.className == "Monk")
                return MonkAnimation(creatureComponent);
            if (creature.className == "Yeti")
                return YetiAnimation(creatureComponent);
            if (creature.className == "Ent")
                return EntAnimation(creatureComponent);
            if (creature.className == "Ogre")
                return OgreAnimation(creatureComponent);
            if (creature.className == "Cannoneer")
                return CannoneerAnimation(creatureComponent);
            if (creature.className == "Cyclops")
                return CyclopsAnimation(creatureComponent);
            if (creature.className == "Arbalester")
                return ArbalesterAnimation(creatureComponent);
            if (creature.className == "Watchman")
                return WatchmanAnimation(creatureComponent);
            if (creature.className == "Outlaw")
                return OutlawAnimation(creatureComponent);
            if (creature.className == "Wanderer")
                return WandererAnimation(creatureComponent);
            if (creature.className == "Jinn")
                return JinnAnimation(creatureComponent);
            if (creature.className == "Jarl")
                return JarlAnimation(creatureComponent);
            if (creature.className == "ThiefKing")
                return ThiefKingAnimation(creatureComponent);
            if (creature.className == "Ghost")
                return GhostAnimation(creatureComponent);
            if (creature.className == "OrcShaman")
                return OrcShamanAnimation(creatureComponent);
            if (creature.className == "SkeletonHard")
                return SkeletonHardAnimation(creatureComponent);
            if (creature.className == "SoulReaper")
                return SoulReaperAnimation(creatureComponent);
            if (creature.className == "SeaDevil")
                return SeaDevilAnimation(creatureComponent);
            if (creature.className == "Bosun")
                return BosunAnimation(creatureComponent);
            if (creature.className == "Undertaker")
                return UndertakerAnimation(creatureComponent);
            if (creature.className == "Fairy")
                return FairyAnimation(creatureComponent);
            if (creature.className == "Frogman")
                return FrogmanAnimation(creatureComponent);
            if (creature.className == "Bard")
                return BardAnimation(creatureComponent);
            if (creature.className == "Blademaster")
                return BlademasterAnimation(creatureComponent);
            if (creature.className == "ForestGuard")
                return ForestGuardAnimation(creatureComponent);
            if (creature.className == "Bear")
                return BearAnimation(creatureComponent);
            if (creature.className == "Unicorn")
                return UnicornAnimation(creatureComponent);
            if (creature.className == "Druid")
                return DruidAnimation(creatureComponent);
            if (creature.className == "Driad")
                return DriadAnimation(creatureComponent);
            if (creature.className == "Champion")
                return ChampionAnimation(creatureComponent);
            if (creature.className == "Minion")
                return MinionAnimation(creatureComponent);
            if (creature.className == "Imp")
                return ImpAnimation(creatureComponent);
            if (creature.className == "Horned")
                return HornedAnimation(creatureComponent);
            if (creature.className == "Demon")
                return DemonAnimation(creatureComponent);
            if (creature.className == "Cerberus")
                return CerberusAnimation(creatureComponent);
            if (creature.className == "Demoness")
                return DemonessAnimation(creatureComponent);
            if (creature.className == "Demonolog")
                return DemonologAnimation(creatureComponent);
            if (creature.className == "Butcher")
                return ButcherAnimation(creatureComponent);
            if (creature.className == "Archdemon")
                return ArchdemonAnimation(creatureComponent);
            if (creature.className == "Digger")
                return DiggerAnimation(creatureComponent);
            if (creature.className == "Brigadier")
                return BrigadierAnimation(creatureComponent);
            if (creature.className == "Spearman")
                return SpearmanAnimation(creatureComponent);
            if (creature.className == "Alchemist")
                return AlchemistAnimation(creatureComponent);
            if (creature.className == "Rider")
                return RiderAnimation(creatureComponent);
            if (creature.className == "Sniper")
                return SniperAnimation(creatureComponent);
            if (creature.className == "Bully")
                return BullyAnimation(creatureComponent);
            if (creature.className == "Artificer")
                return ArtificerAnimation(creatureComponent);
            if (creature.className == "Hammerman")
                return HammermanAnimation(creatureComponent);
            if (creature.className == "DragonEmerald")
                return DragonEmeraldAnimation(creatureComponent);
            if (creature.className == "DragonBlack")
                return DragonBlackAnimation(creatureComponent);
            if (creature.className == "DragonRed")
                return DragonRedAnimation(creatureComponent);
            // No matching class: Configure sees null and stores no animation.
            return null;
        }

        /// <summary>
        /// Sea devil demo. The creature walks 150 units left, a peasant fades in 150 units right,
        /// and then the special is repeated forever. Each "act" event shows a label and a particle
        /// effect over the peasant.
        /// </summary>
        System.Collections.IEnumerator SeaDevilAnimation(Creature c)
        {
            var tr = c.transform;
            var center = tr.localPosition;
            var walk = center + new Vector3(-150, 0);
            // The opponent stands 150 units right of the start, so after the walk the two are 300
            // units apart.
            var enemyPos = center + new Vector3(150, 0);

            var enemyMeta = GameObject.Instantiate(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            // A text label is placed above the enemy's visual height, offset 8 left. Its opacity
            // controller is tied to the enemy's, so it fades with the enemy.
            var eff = GameObject.Instantiate(Resources.Load<PPTextLabel>("Prefabs/Offers/SilenceIndicatorOffer"));
            eff.transform.AttachTo(enemy.transform, new Vector3(-8, enemy.visualHeight + 10, -1));
            eff.gameObject.SetActive(true);
            var effOpacity = eff.GetComponent<PPOpacityController>();
            effOpacity.opacityController = enemy.opacityController;

            // The particle effect sits on the enemy slightly in front (z -1) and stays inactive
            // until VampCoroutine is started with it.
            AnimationBase silence = GameObject.Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_seadevil_silence_offer"));
            silence.transform.AttachTo(enemy.transform, new Vector3(0, 0, -1));
            silence.gameObject.SetActive(false);

            yield return null;
            yield return new WaitForSeconds(0.5f);
            c.Look(true);
            c.SetMoving();
            var pos = tr.localPosition;
            // The walk lasts distance divided by speed; for example, 150 units at moveSpeed 100
            // take 1.5 s. A zero moveSpeed would make the time infinite, so the walk would never
            // finish.
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (var t = 0f; t < time; t += Time.deltaTime)
            {
                // Interpolates from the start, not from the current position, so each frame sets
                // the position from elapsed time alone.
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            // Snaps to the exact end, because the last frame usually stops with t just short of
            // time.
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();
            enemy.SetAlive();
            // The enemy fades in over the same duration as the walk. This reuses time instead of
            // using a separate fade length.
            for (var t = 0.0f; t < time; t += Time.deltaTime)
            {
                enemy.opacityController.opacityController.opacity = t / time;
                yield return null;
            }
            enemy.opacityController.opacityController.opacity = 1;
            while (true)
            {
                // Retain is paired with the Release after the action reports finished. The loop
                // polls currentEvent every frame while the special plays.
                var special = c.SetAction("e_unit_special").Retain();
                while (!special.isFinished)
                {
                    if (special.currentEvent == "act")
                    {
                        // Runs on every polled frame whose current event is "act", so if the event
                        // stays current over several frames the coroutines start once per frame.
                        StartCoroutine(SoulReaperSpecial(eff));
                        StartCoroutine(VampCoroutine(silence));
                    }
                    yield return null;
                }
                special.Release();
                yield return new WaitForSeconds(1.5f);
            }
        }

        /// <summary>
        /// Soul reaper demo. After the opening walk and enemy fade-in, the creature repeatedly
        /// advances, attacks the peasant with the second attack, and walks back. Each "!act" starts
        /// the damage and half indicator coroutines.
        /// </summary>
        System.Collections.IEnumerator SoulReaperAnimation(Creature c)
        {
            var tr = c.transform;
            var center = tr.localPosition;
            var walk = center + new Vector3(-150, 0);
            var enemyPos = center + new Vector3(150, 0);

            var enemyMeta = GameObject.Instantiate(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            // This indicator is offset 20 left of the enemy's head and follows the enemy's
            // opacity.
            var eff = GameObject.Instantiate(Resources.Load<PPTextLabel>("Prefabs/Offers/HalfIndicatorOffer"));
            eff.transform.AttachTo(enemy.transform, new Vector3(-20, enemy.visualHeight + 10, -1));
            eff.gameObject.SetActive(true);
            var effOpacity = eff.GetComponent<PPOpacityController>();
            effOpacity.opacityController = enemy.opacityController;

            yield return null;
            yield return new WaitForSeconds(0.5f);
            c.Look(true);
            c.SetMoving();
            var pos = tr.localPosition;
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (var t = 0f; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();
            enemy.SetAlive();
            for (var t = 0.0f; t < time; t += Time.deltaTime)
            {
                enemy.opacityController.opacityController.opacity = t / time;
                yield return null;
            }
            enemy.opacityController.opacityController.opacity = 1;
            while (true)
            {
                // These are absolute local coordinates, not offsets from center. They match the
                // walk end only when center.x is 0.
                var from = new Vector3(-150, 0, -2);
                // The advance covers 210 units in the time measured for 150 units, so it runs 1.4
                // times faster than moveSpeed.
                var to = new Vector3(from.x + 210, from.y, from.z);
                c.SetMoving();
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    c.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                c.SetIdle();
                var special = c.SetAction("e_unit_attack_2").Retain();
                while (!special.isFinished)
                {
                    if (special.currentEvent == "!act")
                    {
                        StartCoroutine(EnemyDamaged(enemy));
                        StartCoroutine(SoulReaperSpecial(eff));
                    }
                    yield return null;
                }
                special.Release();
                c.Look(true);
                c.SetMoving();
                // Swaps the endpoints so the same loop shape carries the creature back. There is
                // no snap after either leg, so the last frame's position stands.
                var t0 = from;
                from = to;
                to = t0;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    c.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                c.Look(false);
                c.SetIdle();
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Undertaker demo. The peasant walks in and strikes first, which shows the boot icon and
        /// arrow over the undertaker. Then the undertaker walks over and uses its special: each of
        /// act1 to act3 damages the peasant, and act1 also shows the blinded label.
        /// </summary>
        System.Collections.IEnumerator UndertakerAnimation(Creature c)
        {
            var tr = c.transform;
            var center = tr.localPosition;
            // Uses 110 unit offsets and different depths: the creature at z -1 and the enemy at z
            // -2.
            var walk = center + new Vector3(-110, 0, -1);
            var enemyPos = center + new Vector3(110, 0, -2);

            var enemyMeta = GameObject.Instantiate(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;

            // Icon and arrow sprites sit side by side above the creature, scaled to 0.9 and fully
            // transparent. They stay invisible until MakeEffect runs on a hit.
            var boot = GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconOffer"));
            boot.transform.AttachTo(c.transform, new Vector3(3, c.visualHeight + 5, -1));
            boot.opacity = 0;
            boot.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            boot.gameObject.SetActive(true);

            var arrow = GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowUp"));
            arrow.transform.AttachTo(c.transform, new Vector3(-27, c.visualHeight + 5, -1));
            arrow.opacity = 0;
            arrow.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            arrow.gameObject.SetActive(true);

            MakeEnemy(enemy, enemyMeta, enemyPos);
            var eff = GameObject.Instantiate(Resources.Load<PPTextLabel>("Prefabs/Offers/BlindedIndicatorOffer"));
            eff.transform.AttachTo(enemy.transform, new Vector3(-20, enemy.visualHeight + 10, -1));
            eff.gameObject.SetActive(true);
            var effOpacity = eff.GetComponent<PPOpacityController>();
            effOpacity.opacityController = enemy.opacityController;

            // There is no extra first frame here, so the first MoveNext in Configure stops at this
            // wait.
            yield return new WaitForSeconds(0.5f);
            c.Look(true);
            c.SetMoving();
            var pos = tr.localPosition;
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (var t = 0f; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();
            enemy.SetAlive();
            for (var t = 0.0f; t < time; t += Time.deltaTime)
            {
                enemy.opacityController.opacityController.opacity = t / time;
                yield return null;
            }
            enemy.opacityController.opacityController.opacity = 1;
            while (true)
            {
                // The enemy walks from x 110 to -40, which is 150 units. Its time is recomputed
                // from the enemy's own speed, and the return leg below reuses it.
                var from = new Vector3(110, 0, -2);
                var to = new Vector3(-40, from.y, from.z);
                enemy.SetMoving();
                time = Mathf.Abs(from.x - to.x) / enemy.moveSpeed;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                enemy.transform.localPosition = to;
                enemy.SetIdle();
                var attack = enemy.SetAction("e_unit_attack").Retain();
                while (!attack.isFinished)
                {
                    if (attack.currentEvent == "!act")
                    {
                        // On the enemy's hit frame, the undertaker's icon effects and damage
                        // coroutine start together.
                        StartCoroutine(MakeEffect(c, boot, arrow, false));
                        StartCoroutine(EnemyDamaged(c));
                    }
                    yield return null;
                }
                attack.Release();
                yield return new WaitForSeconds(0.5f);
                enemy.Look(false);
                enemy.SetMoving();
                var t0 = from;
                from = to;
                to = t0;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                // The return leg ends at z -1 rather than the loop's z -2, and the enemy faces
                // back toward the undertaker.
                enemy.transform.localPosition = new Vector3(to.x, to.y, -1);
                enemy.Look(true);
                enemy.SetIdle();
                yield return new WaitForSeconds(0.5f);

                c.SetMoving();
                // The undertaker starts each attack from x -110 and covers 155 units to x 45. The
                // time is recomputed from its own moveSpeed.
                from = new Vector3(-110, 0, -2);
                to = new Vector3(45, from.y, from.z);
                time = Mathf.Abs(from.x - to.x) / c.moveSpeed;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    c.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                c.transform.localPosition = to;
                c.SetIdle();
                var special = c.SetAction("e_unit_special").Retain();
                while (!special.isFinished)
                {
                    // Three separate hit events each start EnemyDamaged. The first one also starts
                    // the indicator coroutine.
                    if (special.currentEvent == "act1" || special.currentEvent == "act2" || special.currentEvent == "act3")
                    {
                        StartCoroutine(EnemyDamaged(enemy));
                    }
                    if (special.currentEvent == "act1")
                    {
                        StartCoroutine(SoulReaperSpecial(eff));
                    }
                    yield return null;
                }
                special.Release();
                yield return new WaitForSeconds(0.5f);
                c.Look(true);
                c.SetMoving();
                t0 = from;
                from = to;
                to = t0;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    c.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                // The creature ends at z -1, back at its start, ready for the next loop where the
                // enemy approaches again.
                c.transform.localPosition = new Vector3(to.x, to.y, -1);
                c.Look(false);
                c.SetIdle();
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Skeleton demo. A bat and the peasant fade in, and the peasant attacks the bat. The
        /// creature's special then swaps the bat for a resurrected skeleton, which kills the
        /// peasant and is hidden, and the cycle repeats.
        /// </summary>
        System.Collections.IEnumerator SkeletonHardAnimation(Creature c)
        {
            var tr = c.transform;
            var center = tr.localPosition;
            var walk = center + new Vector3(-150, 0);
            var enemyPos = center + new Vector3(150, 0);

            var enemyMeta = GameObject.Instantiate(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            // The bat and the skeleton are both placed at the creature's starting point, so the
            // resurrected skeleton appears where the bat stood.
            var batPos = center;
            var batMeta = GameObject.Instantiate(CreatureMetadata.Find("Bat"));
            var bat = batMeta.creature;
            MakeEnemy(bat, batMeta, batPos);
            var skeletonPos = center;
            var skeletonMeta = GameObject.Instantiate(CreatureMetadata.Find("Skeleton"));
            var skeleton = skeletonMeta.creature;
            MakeEnemy(skeleton, skeletonMeta, skeletonPos);

            // The resurrect particle rides on the bat's transform and starts inactive until
            // VampCoroutine is given it.
            AnimationBase eff = GameObject.Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/resurrect_eff_offer"));
            eff.transform.AttachTo(bat.transform, new Vector3(0, 0, -1));
            eff.gameObject.SetActive(false);

            yield return null;
            yield return new WaitForSeconds(0.5f);
            c.Look(true);
            c.SetMoving();
            var pos = tr.localPosition;
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (var t = 0f; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();

            // Sets the fade length for the first cycle only. The walk time assigned inside the
            // loop replaces it, so later cycles fade the bat and peasant over the walk duration
            // instead of 0.5 s.
            time = 0.5f;
            while (true)
            {
                bat.SetAlive();
                bat.Look(false);
                for (var t = 0.0f; t < time; t += Time.deltaTime)
                {
                    bat.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                bat.opacityController.opacityController.opacity = 1;
                // Resets the peasant to its spawn point each cycle, since it ended the previous
                // cycle next to the bat.
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();
                for (var t = 0.0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;
                var from = new Vector3(150, 0);
                // The peasant stops 85 units right of center at z 1. The interpolation is not
                // snapped, so it keeps the last frame's position.
                var to = new Vector3(center.x + 85, center.y, 1);
                enemy.SetMoving();
                // Uses the creature's walk distance and speed, not the peasant's, so the approach
                // takes the same time as the opening walk.
                time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    enemy.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                var attack = enemy.SetAction("e_unit_attack").Retain();
                while (!attack.isFinished)
                {
                    if (attack.currentEvent == "!act")
                    {
                        StartCoroutine(MakeDeadVisible(bat));
                    }
                    yield return null;
                }
                attack.Release();
                yield return new WaitForSeconds(0.8f);

                var special = c.SetAction("e_unit_special").Retain();

                while (!special.isFinished)
                {
                    if (special.currentEvent == "!act")
                    {
                        StartCoroutine(VampCoroutine(eff));
                        StartCoroutine(Resurrect(skeleton));
                        // The bat vanishes at once on the special's hit frame, while the resurrect
                        // coroutine brings the skeleton in at the same spot.
                        bat.opacityController.opacityController.opacity = 0;
                    }
                    yield return null;
                }
                special.Release();
                yield return new WaitForSeconds(1f);
                attack = skeleton.SetAction("e_unit_attack").Retain();
                while (!attack.isFinished)
                {
                    if (attack.currentEvent == "!act")
                    {
                        StartCoroutine(MakeDead(enemy));
                    }
                    yield return null;
                }
                attack.Release();
                yield return new WaitForSeconds(1f);
                // The skeleton is hidden without waiting, and the one second pause that follows
                // gives the hide time before the bat fades in again.
                StartCoroutine(EnemyHide(skeleton, null));
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Starts the resurrect action, makes the creature fully opaque at once so the whole action
        /// is visible, faces it, and releases the action when it finishes.
        /// </summary>
        static IEnumerator Resurrect(Creature creature)
        {
            var resurrect = creature.SetAction("e_unit_resurrect").Retain();
            creature.opacityController.opacityController.opacity = 1;
            creature.Look(false);
            while (!resurrect.isFinished)
                yield return null;
            resurrect.Release();
        }

        /// <summary>
        /// Orc shaman demo. The peasant fades in, and the shaman's special summons an infernal at
        /// the starting point. The infernal walks to the peasant, kills it on "act", and is then
        /// hidden while its death visuals play, and the cycle repeats.
        /// </summary>
        System.Collections.IEnumerator OrcShamanAnimation(Creature c)
        {
            var tr = c.transform;
            var center = tr.localPosition;
            var walk = center + new Vector3(-150, 0);
            var enemyPos = center + new Vector3(150, 0);

            var enemyMeta = GameObject.Instantiate(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            var infernalPos = center;
            var infernalMeta = GameObject.Instantiate(CreatureMetadata.Find("Infernal"));
            var infernal = infernalMeta.creature;
            // The spawn effect is attached to the infernal 10 units up and in front, and stays
            // inactive until VampCoroutine is started with it.
            AnimationBase eff = GameObject.Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/OrcShamanOfferSpawn"));
            eff.transform.AttachTo(infernal.transform, new Vector3(0, 10, -1));
            eff.gameObject.SetActive(false);

            MakeEnemy(infernal, infernalMeta, infernalPos);

            yield return null;
            yield return new WaitForSeconds(0.5f);
            c.Look(true);
            c.SetMoving();
            var pos = tr.localPosition;
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (var t = 0f; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();

            // Fade length for the first cycle. The walk time assigned inside the loop replaces it,
            // so later peasant fades take the walk duration.
            time = 0.5f;
            while (true)
            {
                enemy.SetAlive();

                // Opacity is forced to 0 before fading, because the peasant is still visible from
                // its death in the previous cycle.
                enemy.opacityController.opacityController.opacity = 0;
                for (var t = 0.0f; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;

                var special = c.SetAction("e_unit_special").Retain();
                while (!special.isFinished)
                {
                    if (special.currentEvent == "!act")
                    {
                        // Moves the infernal back to the start, since the previous cycle left it
                        // next to the peasant.
                        infernal.transform.localPosition = center;
                        StartCoroutine(VampCoroutine(eff));
                        StartCoroutine(ShowInfernal(infernal));
                        // Waiting inside the polling loop stops the action from being checked for
                        // one second. Events during that second are not seen, and the action's end
                        // is noticed up to a second late.
                        yield return new WaitForSeconds(1f);
                    }
                    yield return null;
                }
                special.Release();

                // The infernal's path starts at the local origin rather than at center, and it
                // ends 100 units right of center at z -1.
                var from = new Vector3(0, 0);
                var to = new Vector3(center.x + 100, center.y, -1);
                infernal.SetMoving();
                time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
                for (var t = 0f; t < time; t += Time.deltaTime)
                {
                    infernal.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                infernal.transform.localPosition = to;
                infernal.SetIdle();

                var attack = infernal.SetAction("e_unit_attack").Retain();
                while (!attack.isFinished)
                {
                    // This attack reacts to "act", unlike the other attack hooks in this class,
                    // which wait for "!act".
                    if (attack.currentEvent == "act")
                    {
                        StartCoroutine(MakeDead(enemy));
                    }
                    yield return null;
                }
                attack.Release();
                yield return new WaitForSeconds(0.7f);
                // Hiding and the death visuals start together on the infernal. The pause that
                // follows lets both play before the peasant reappears.
                StartCoroutine(EnemyHide(infernal, null));
                StartCoroutine(MakeDeadVisible(infernal));
                yield return new WaitForSeconds(0.7f);
            }
        }
    }
}
