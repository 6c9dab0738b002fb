/*
 * Plays four endless demo scenes for a creature offer popup, each a Unity coroutine that takes the
 * offered Creature and stages a short fight in that creature's parent space. Each scene spawns
 * enemy creatures by copying metadata found by name and loads extra sprites and effects from
 * Resources once, before its loop. It then repeats walking, fading enemies in, playing retained
 * actions and fading out. Movement and fades are driven by Time.deltaTime with one step per
 * yielded frame. Actions from SetAction are polled each frame for named events, which start helper
 * coroutines such as ProjectileAnimate without waiting for them. No loop has an exit, so a scene
 * runs until it is stopped from outside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine; 


namespace BravelandOnline
{
    public abstract partial class CreatureOfferAnimationPopup: IapSupportPopup
    {
        /// <summary>
        /// Blademaster scene: walks left, brings in three enemies, steps forward and plays
        /// e_unit_special, which damages and then kills all three at once, then fades them out and
        /// starts the next lap.
        /// </summary>
        IEnumerator BlademasterAnimation(Creature c)
        {
            Transform tr = c.transform;

            // Every target position is an offset from the position captured here, so the creature
            // must already be placed when the coroutine starts.
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0); 
            Vector3 walk_to_attack = center + new Vector3(80, 0);
            Vector3 enemyPos = center + new Vector3(150,10);

            // Instantiate makes a copy of the metadata found as "Peasant", and the enemy creature
            // is taken from that copy. The archer and smith below are built the same way from
            // "Archer" and "Smith".
            CreatureMetadata enemyMeta = UnityEngine.Object.Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            Transform tr_enemy = enemy.transform;
            MakeEnemy(enemy, enemyMeta, enemyPos);
            
            Vector3 enemyArcherPos = center + new Vector3(80, 55);
            CreatureMetadata enemyArcherMeta = UnityEngine.Object.Instantiate<CreatureMetadata>(CreatureMetadata.Find("Archer"));
            var enemyArcher = enemyArcherMeta.creature;
            Transform tr_enemyArcher = enemyArcher.transform;
            MakeEnemy(enemyArcher, enemyArcherMeta, enemyArcherPos);

            

            Vector3 enemySmithPos = center + new Vector3(20, -20, -1);
            CreatureMetadata enemySmithMeta = UnityEngine.Object.Instantiate<CreatureMetadata>(CreatureMetadata.Find("Smith"));
            var enemySmith = enemySmithMeta.creature;
            Transform tr_enemySmith = enemySmith.transform;
            MakeEnemy(enemySmith, enemySmithMeta, enemySmithPos);

            // Waits one frame, then half a second, before the first lap starts.
            yield return null;
            yield return new WaitForSeconds(0.5f);
            // !false is always true, so laps repeat without end.
            while (!false)
            {
                c.Look(true);
                c.SetMoving();
                Vector3 pos = tr.localPosition;
                // The walk time is the x distance divided by 1.23 times moveSpeed, and moveSpeed
                // must be positive. On the first lap pos is center, so the distance is 150 and a
                // moveSpeed of 100 gives 150 / 123 ≈ 1.22 s. On later laps the creature starts
                // from walk_to_attack, so the distance is 230.
                float time = (Mathf.Abs(pos.x - walk.x)) / (c.moveSpeed * 1.23f) ;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    // The lerp starts from pos, the position at the start of this lap. This lets
                    // it walk back from the attack spot on later laps.
                    tr.localPosition =Vector3.Lerp(pos, walk, t / time);
                    yield return null;
                }
                // The last frame stops with t / time below 1, so the position is snapped to the
                // exact target.
                tr.localPosition = walk;
                c.Look(false);
                c.SetIdle();
            
                yield return new WaitForSeconds(0.8f);
                
                // Enemies are put back at their start positions and made alive on every lap,
                // because the previous lap killed them and faded them out.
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
                // The fade takes 0.5 s, with opacity rising from 0 toward 1 as t / time. The exact
                // 1 is set after the loop.
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t/ time;
                    enemyArcher.opacityController.opacityController.opacity = t/ time;
                    enemySmith.opacityController.opacityController.opacity = t/ time;
                    yield return null;
                }

                enemy.opacityController.opacityController.opacity = 1;
                enemyArcher.opacityController.opacityController.opacity = 1;
                enemySmith.opacityController.opacityController.opacity = 1;
                yield return new WaitForSeconds(0.8f);
                
                c.SetMoving();
                pos = tr.localPosition;
                // This distance is the fixed 230 from walk to walk_to_attack. With a moveSpeed of
                // 100 that is 230 / 123 ≈ 1.87 s. The lerp below starts from walk, which is where
                // pos lies.
                time = (Mathf.Abs(pos.x - walk_to_attack.x)) / (c.moveSpeed * 1.23f);
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp( walk, walk_to_attack, t / time);
                    yield return null;
                }

                tr.localPosition = walk_to_attack;
                c.Look(false);
                c.SetIdle();
                // The special action is retained here and released only after the enemies have
                // faded out at the end of the lap.
                var special =   c.SetAction("e_unit_special").Retain();
                // The action is polled once per frame. A branch runs on every frame whose
                // currentEvent equals its name: "circle" makes the enemies play damage, and "act"
                // starts their death display.
                while (!special.isFinished)
                {
                    if (special.currentEvent == "circle")
                    {
                      enemy.SetAction("e_unit_damage").Retain();
                      enemyArcher.SetAction("e_unit_damage").Retain();
                      enemySmith.SetAction("e_unit_damage").Retain();

                    
                    }

                    if (special.currentEvent == "act")
                    {
                        StartCoroutine(MakeDeadVisible(enemy));
                        StartCoroutine(MakeDeadVisible(enemyArcher));
                        StartCoroutine(MakeDeadVisible(enemySmith));
                    }
                    
                  yield return null;  
                  
                }
                // After the special finishes, the scene holds for one second, then fades all three
                // enemies from 1 to 0 over 0.5 s.
                yield return new WaitForSeconds(1);
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t/ time;
                    enemyArcher.opacityController.opacityController.opacity =1  - t/ time;
                    enemySmith.opacityController.opacityController.opacity =1  - t/ time;
                    yield return null;
                }
                    enemy.opacityController.opacityController.opacity = 0;
                    enemyArcher.opacityController.opacityController.opacity = 0;
                    enemySmith.opacityController.opacityController.opacity = 0;
                    special.Release();
                     yield return new WaitForSeconds(1.2f);
                    
            }
        }
        
        
         /// <summary>
         /// Forest guard scene: fires a damage projectile at one peasant, lets the second peasant
         /// walk closer, then fires a speed projectile at it. Each hit shows a buff icon, an arrow
         /// and an aim effect on its target.
         /// </summary>
         IEnumerator ForestGuardAnimation (Creature c)
         {
             Transform tr = c.transform;
 
             Vector3 center = tr.localPosition;
             // The creature walks 170 left. Both enemies stand to its right, at different heights.
             Vector3 walk = center + new Vector3(-170, 0);
             Vector3 enemyPos = center + new Vector3(110, 60,0);
 
             CreatureMetadata enemyMeta = UnityEngine.Object.Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
             var enemy = enemyMeta.creature;
             Transform tr_enemy = enemy.transform;
             MakeEnemy(enemy, enemyMeta, enemyPos);
             
             Vector3 enemyPos_2 = center + new Vector3(170, -30,0);
 
             CreatureMetadata enemyMeta_2 = UnityEngine.Object.Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
             var enemy_2 = enemyMeta_2.creature;
             Transform tr_enemy_2 = enemy_2.transform;
             MakeEnemy(enemy_2, enemyMeta_2, enemyPos_2);


             // Two copies of the same projectile prefab are attached to the creature's origin and
             // tilted −20 and +10 degrees about z. They stay inactive until ProjectileAnimate
             // turns them on.
             SimpleClipAnimation projectileSpeed = GameObject.Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/ForestGuardProjectileOfferPopup"));
             Utilities.AttachTo(projectileSpeed.transform, c.transform, Vector3.zero);
             projectileSpeed.transform.Rotate(new Vector3(0, 0, -20));
             projectileSpeed.gameObject.SetActive(false);
 

             SimpleClipAnimation projectileDamage = GameObject.Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/ForestGuardProjectileOfferPopup"));
             Utilities.AttachTo(projectileDamage.transform, c.transform, Vector3.zero);
             projectileDamage.transform.Rotate(new Vector3(0, 0, 10));
             projectileDamage.gameObject.SetActive(false);

             // Each particle tail is a child of its projectile, so it follows the projectile's
             // movement. Each sits at its own offset.
             AnimationBase projectileParticleSpeed = GameObject.Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_archerice_tail_offer"));
             Utilities.AttachTo(projectileParticleSpeed.transform, projectileSpeed.transform, new Vector3(-10,-30,0));
             projectileParticleSpeed.gameObject.SetActive(false);

             AnimationBase projectileParticleDamage = GameObject.Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_archerice_tail_red_offer"));
             Utilities.AttachTo(projectileParticleDamage.transform, projectileDamage.transform,new Vector3(-10, 10, 0));
             projectileParticleDamage.gameObject.SetActive(false);
 
             // Buff icons and arrows are children of the enemy they mark, placed relative to its
             // visualHeight and scaled to 0.7. They start active but at opacity 0, so they are
             // hidden by opacity rather than by deactivation.
             PPSprite damageBuff =  GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDamage"));
             Utilities.AttachTo(damageBuff.transform, enemy.transform, new Vector3(10, enemy.visualHeight - 15, 0));
             damageBuff.opacity = 0;
             damageBuff.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
             damageBuff.gameObject.SetActive(true);
 
             PPSprite damageBuffArrow =  GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
             Utilities.AttachTo(damageBuffArrow.transform, enemy.transform, new Vector3(-15, enemy.visualHeight-10, 0));
             damageBuffArrow.opacity = 0;
             damageBuffArrow.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
             damageBuffArrow.gameObject.SetActive(true);
             
             
             PPSprite speedBuff =  GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconOffer"));
             Utilities.AttachTo(speedBuff.transform, enemy_2.transform, new Vector3(0, enemy_2.visualHeight - 15, 0));
             speedBuff.opacity = 0;
             speedBuff.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
             speedBuff.gameObject.SetActive(true);
 
             PPSprite speedBuffArrow =  GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
             Utilities.AttachTo(speedBuffArrow.transform, enemy_2.transform, new Vector3(-25, enemy_2.visualHeight-10, 0));
             speedBuffArrow.opacity = 0;
             speedBuffArrow.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
             speedBuffArrow.gameObject.SetActive(true);
             
             // The aim effects come from AnimationBase.GetAnimation, not Instantiate. Each is
             // placed on its enemy's origin and kept inactive until the hit.
             AnimationBase aim = AnimationBase.GetAnimation((AnimationBase)Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_archermagic_slow_offer"));
             Utilities.AttachTo(aim.transform, enemy.transform, new Vector3(0,0,0));
             aim.gameObject.SetActive(false);
             
             AnimationBase aim_2 = AnimationBase.GetAnimation((AnimationBase)Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_archerice_ice_slow_offer"));
             Utilities.AttachTo(aim_2.transform, enemy_2.transform, new Vector3(0,0,0));
             aim_2.gameObject.SetActive(false);
 
 
 
             // Waits one frame and half a second before the first lap, as in the other scenes.
             yield return null;
             yield return new WaitForSeconds(0.5f);
             while (!false)
             {
                 c.Look(true);
                 c.SetMoving();
                 Vector3 pos = tr.localPosition;
                 float time = (Mathf.Abs(pos.x - walk.x)) / (c.moveSpeed * 1.23f) ;
                 for (float t = 0; t < time; t += Time.deltaTime)
                 {
                     tr.localPosition =Vector3.Lerp(pos, walk, t / time);
                     yield return null;
                 }
                 tr.localPosition = walk;
                 c.Look(false);
                 c.SetIdle();
             
                 yield return new WaitForSeconds(0.8f);
                 
                 // Each lap resets both enemies to their start points and makes them alive. This
                 // undoes the second enemy's walk from the previous lap.
                 enemy.Look(true);
                 enemy.transform.localPosition = enemyPos;
                 enemy.SetAlive();

                 enemy_2.Look(true);
                 enemy_2.transform.localPosition = enemyPos_2;
                 enemy_2.SetAlive();
                 
                 

                 time = 0.5f;
                 for (float t = 0; t < time; t += Time.deltaTime)
                 {
                     enemy.opacityController.opacityController.opacity = t/ time;
                     enemy_2.opacityController.opacityController.opacity = t/ time;
                     yield return null;
                 }
                 
                 enemy.opacityController.opacityController.opacity = 1;
                 enemy_2.opacityController.opacityController.opacity = 1;

                 yield return new WaitForSeconds(0.8f);
                 
                 // The first shot is e_unit_special2. On "act" it launches the damage projectile
                 // from (37, 70) to (245, 92) in the creature's local space toward the first
                 // enemy. ProjectileAnimate runs alongside this loop and is not awaited.
                 var special =   c.SetAction("e_unit_special2").Retain();
                 while (!special.isFinished)
                 {
                     if (special.currentEvent == "act")
                     {
                         StartCoroutine(ProjectileAnimate(enemy, projectileDamage, projectileParticleDamage,  new Vector3(37, 70, 0),
                             new Vector3(245, 92, 0), aim, damageBuff, damageBuffArrow));
                     }
                     
                     yield return null;  
                   
                 }
                 special.Release();
                 
                 enemy_2.SetMoving();
                 Vector3 pos_enemy_new = enemyPos_2 - new Vector3(140,0);
                 // The second enemy walks 140 to the left at its own moveSpeed, with no 1.23
                 // factor. For example, a moveSpeed of 70 gives 2 s.
                 time = (Mathf.Abs(enemyPos_2.x - pos_enemy_new.x)) / (enemy_2.moveSpeed) ;
                 for (float t = 0; t < time; t += Time.deltaTime)
                 {
                     tr_enemy_2.localPosition =Vector3.Lerp(enemyPos_2, pos_enemy_new, t / time);
                     yield return null;
                 }
                 tr_enemy_2.localPosition = pos_enemy_new;
                 enemy_2.SetIdle();
                 
                 yield return new WaitForSeconds(0.3f);
                 
                 // The second shot is e_unit_special1. It sends the speed projectile, its tail,
                 // the ice aim effect and the speed icons to the second enemy.
                 var special_2 =   c.SetAction("e_unit_special1").Retain();
                 while (!special_2.isFinished)
                 {
                     if (special_2.currentEvent == "act")
                     {
                         
                         StartCoroutine(ProjectileAnimate(enemy_2,  projectileSpeed, projectileParticleSpeed,  new Vector3(37, 70, 0),
                             new Vector3(187, 10, 0), aim_2, speedBuff, speedBuffArrow));
                         
                     }
                     
                     yield return null;  
                   
                 }
                 special_2.Release();
                 // Waits 1.2 s after the second shot's action ends, then fades both enemies out
                 // over 0.5 s.
                 yield return new WaitForSeconds(1.2f);
                 time = 0.5f;
                 for (float t = 0; t < time; t += Time.deltaTime)
                 {
                     enemy.opacityController.opacityController.opacity = 1 - t/ time;
                     enemy_2.opacityController.opacityController.opacity = 1 - t/ time;
                     yield return null;
                 }
                     enemy.opacityController.opacityController.opacity = 0;
                     enemy_2.opacityController.opacityController.opacity = 0;
                         yield return new WaitForSeconds(0.8f);
             }
         }
         
        /// <summary>
        /// Flies a projectile and its tail from positionStart to positionEnd in the projectile
        /// parent's local space. Unless isEnemyDead is set, it then shows the hit on c using the
        /// two sprites, a damage action and the aim effect. Both calls in this file leave
        /// isEnemyDead false.
        /// </summary>
        IEnumerator ProjectileAnimate(Creature c, AnimationBase projectile, AnimationBase projectileParticle, Vector3 positionStart, Vector3 positionEnd, 
            AnimationBase aim_effect, PPSprite effect_1, PPSprite effect_2, bool isEnemyDead = false)
        {
            projectile.gameObject.SetActive(true);
            projectile.Play();
            projectileParticle.gameObject.SetActive(true);
            projectileParticle.Play();
            
            Vector3 part_position = projectileParticle.transform.localPosition;
            // The flight speed is a fixed 850 units per second, measured along x only. For
            // example, x from 37 to 245 is 208 / 850 ≈ 0.245 s.
            float time = (Mathf.Abs(positionStart.x - positionEnd.x)) / 850 ;
            // If both x values are equal, time is 0 and the loop body never runs, so the
            // projectile is not moved. The division t / time is then never evaluated.
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                projectile.transform.localPosition =Vector3.Lerp(positionStart, positionEnd, t / time);
               
                yield return null;
            }
            
            // Both animations are released once the flight ends, before the hit effects start.
            projectile.Release();
            projectile.gameObject.SetActive(false);
            projectileParticle.Release();
            projectile.gameObject.SetActive(false);
            if (!isEnemyDead)
            {
                StartCoroutine( MakeEffect(c, effect_1, effect_2));
                c.SetAction("e_unit_damage").Retain();
                // The aim effect is activated and played, and the coroutine waits each frame until
                // it finishes before releasing it.
                aim_effect.gameObject.SetActive(true);
                aim_effect.Play();
                while (!aim_effect.isFinished)
                    yield return null;
            
                aim_effect.Release();   
            }
            
            yield return new WaitForSeconds(0.02f);
        }
     
        /// <summary>
        /// Bear scene: walks in once, then repeats a vampiric heal, takes a peasant's attack, gains
        /// a damage buff and kills the peasant.
        /// </summary>
        IEnumerator BearAnimation(Creature c)
        {
            Transform tr = c.transform;

            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0, -1);
            Vector3 enemyPos = center + new Vector3(150,0,0);

            CreatureMetadata enemyMeta = UnityEngine.Object.Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;

            // The heal effect sits 35 above the creature's origin and stays inactive until
            // VampCoroutine uses it.
            AnimationBase heal = GameObject.Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/BatVampiricOffer"));
            Utilities.AttachTo(heal.transform, c.transform, new Vector3(0, 35, -1.1f));
            heal.gameObject.SetActive(false);
            
            // The boot icon and the up arrow sit at the creature's visualHeight, start at opacity
            // 0, and are shown later through MakeEffect.
            PPSprite boot =  GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDamage"));
            Utilities.AttachTo(boot.transform, c.transform, new Vector3(30, c.visualHeight, -1));
            boot.opacity = 0;
            boot.gameObject.SetActive(true);
            
            PPSprite arrow =  GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowUp"));
            Utilities.AttachTo(arrow.transform, c.transform, new Vector3(0, c.visualHeight, -1));
            arrow.opacity = 0;
            arrow.gameObject.SetActive(true);

            MakeEnemy(enemy, enemyMeta, enemyPos);
            
            yield return null;
            yield return new WaitForSeconds(0.5f);
            // This walk happens once, outside the loop. Every lap starts with the creature already
            // at walk.
            c.Look(true);
            c.SetMoving();
            Vector3 pos = tr.localPosition;
            float time = (Mathf.Abs(pos.x - walk.x)) / (c.moveSpeed) ;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                // The lerp runs from center while time is measured from pos. Both are the same
                // point here, because nothing has moved the creature yet.
                tr.localPosition =Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            tr.localPosition = walk;

            while (!false)
            {
                c.Look(false);
                var ability = c.SetAction("e_unit_special2").Retain();
                while (!ability.isFinished)
                {
                    // This scene matches the event name "!act", not "act", and event names must
                    // match exactly.
                    if (ability.currentEvent == "!act")
                    {
                      StartCoroutine(VampCoroutine(heal));
                    }   
                  yield return null;  
                  
                }
                ability.Release();
                // After the heal, the idle animation is switched to e_unit_idle2. It is switched
                // back to e_unit_idle when the enemy's attack lands.
                c.SetIdleAnimation("e_unit_idle2", c.rareAnimation);
                
                // The enemy is reset and faded in over 0.5 s on every lap, because the previous
                // lap ended with MakeDead.
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();
                
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t/ time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1;
                
                enemy.SetMoving();
                 // These are fixed local coordinates, not offsets from center. The enemy's walk
                 // starts at enemyPos only when center is the origin.
                 Vector3 from = new Vector3(150, 0, 0);
                 Vector3 to = new Vector3(-65, 0, 0);
                 // The distance is 215 at the enemy's own speed. For example, a moveSpeed of 100
                 // gives 2.15 s.
                 time = (Mathf.Abs(from.x - to.x)) / (enemy.moveSpeed) ;
                 for (float t = 0; t < time; t += Time.deltaTime)
                 {
                     enemy.transform.localPosition =Vector3.Lerp(from, to, t / time);
                     yield return null;
                 }
                 enemy.transform.localPosition = to;
                 enemy.SetIdle();
                 
                 // The enemy's attack is polled for "!act", which restores the creature's normal
                 // idle and starts EnemyDamaged on it.
                 var attack = enemy.SetAction("e_unit_attack").Retain();
                 while (!attack.isFinished)
                 {
                     if (attack.currentEvent == "!act")
                     {
                      c.SetIdleAnimation("e_unit_idle", c.rareAnimation);
                      StartCoroutine(EnemyDamaged(c));
                      
                     }   
                   yield return null;  
                   
                 }
                 attack.Release();
                 yield return new WaitForSeconds(0.5f); 
                 
                 // Half a second after being hit, the creature plays e_unit_special, whose "!act"
                 // shows the boot and arrow through MakeEffect.
                 ability = c.SetAction("e_unit_special").Retain();
                 while (!ability.isFinished)
                 {
                     if (ability.currentEvent == "!act")
                     {
                         StartCoroutine(MakeEffect(c, boot, arrow));
                     }    
                   yield return null;  
                   
                 }
                 ability.Release();
                 yield return new WaitForSeconds(0.2f); 
                 // The creature's own attack then starts MakeDead on the enemy. The next lap
                 // brings the enemy back with SetAlive.
                 attack = c.SetAction("e_unit_attack").Retain();
                 while (!attack.isFinished)
                 {
                     if (attack.currentEvent == "!act")
                     {
                         StartCoroutine(MakeDead(enemy));
                       
                     }    
                   yield return null;  
                   
                 }
                 attack.Release();  
                 yield return new WaitForSeconds(1); 
            }
        } 
        
        /// <summary>
        /// Unicorn scene: walks left, brings in a peasant, steps up and plays e_unit_special, which
        /// damages the peasant and shows a defense icon and arrow on it.
        /// </summary>
        IEnumerator UnicornAnimation(Creature c)
        {
            Transform tr = c.transform;

            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0);
            Vector3 walk_attack = center+ new Vector3(10, 0);
            Vector3 enemyPos = center + new Vector3(100,0);

            CreatureMetadata enemyMeta = UnityEngine.Object.Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            var enemy = enemyMeta.creature;
            Transform tr_enemy = enemy.transform;
            MakeEnemy(enemy, enemyMeta, enemyPos);
            
            // The defense icon and arrow are children of the enemy, scaled to 0.8 and started at
            // opacity 0.
            PPSprite defenseBuff =  GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/IconDefenseOffer"));
            Utilities.AttachTo(defenseBuff.transform, enemy.transform, new Vector3(-10, enemy.visualHeight - 10, -1));
            defenseBuff.opacity = 0;
            defenseBuff.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            defenseBuff.gameObject.SetActive(true);

            PPSprite defenseBuffArrow =  GameObject.Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
            Utilities.AttachTo(defenseBuffArrow.transform, enemy.transform, new Vector3(20, enemy.visualHeight-10, -1));
            defenseBuffArrow.opacity = 0;
            defenseBuffArrow.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            defenseBuffArrow.gameObject.SetActive(true);
            

            
            // Unlike the other scenes, the first lap starts at once, with no initial wait.
            while (!false)
            {
                c.Look(true);
                c.SetMoving();
                Vector3 pos = tr.localPosition;
                // Time is measured from the current position. On the first lap that is center, a
                // distance of 150. On later laps it is walk_attack, a distance of 160.
                float time = (Mathf.Abs(pos.x - walk.x)) / (c.moveSpeed) ;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    // The lerp always starts from center, whatever the current position is.
                    tr.localPosition =Vector3.Lerp(center, walk, t / time);
                    yield return null;
                }
                tr.localPosition = walk;
                c.Look(false);
                c.SetIdle();
            
                yield return new WaitForSeconds(0.8f);
                
                enemy.Look(true);
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();
                
                // This fade-in reuses time from the walk above, so it lasts as long as that walk
                // did, not a fixed 0.5 s.
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t/ time;
                    yield return null;
                }
                
                enemy.opacityController.opacityController.opacity = 1;
                
                yield return new WaitForSeconds(0.7f);
                
                
                c.SetMoving();
                // Stepping up covers a fixed 160, from center −150 to center +10, at moveSpeed.
                time = (Mathf.Abs(walk.x - walk_attack.x)) / (c.moveSpeed) ;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr.localPosition =Vector3.Lerp(walk, walk_attack, t / time);
                    yield return null;
                }
                tr.localPosition = walk_attack;
                c.SetIdle();
                
                yield return new WaitForSeconds(0.7f);
                
                var special =   c.SetAction("e_unit_special").Retain();
                while (!special.isFinished)
                {
                    if (special.currentEvent == "act")
                    {
                      enemy.SetAction("e_unit_damage").Retain();
                      // On "act" the enemy plays damage, and MakeEffect is started with a fourth
                      // argument of true, which the other scenes do not pass.
                      StartCoroutine(MakeEffect(enemy, defenseBuff, defenseBuffArrow, true));
                    }
                    
                    yield return null;  
                    
                }
                // After the special ends, the scene waits one frame and then one second before
                // fading the enemy out over 0.5 s.
                yield return null;
                yield return new WaitForSeconds(1);
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = 1 - t/ time;
                    yield return null;
                }
       
                    enemy.opacityController.opacityController.opacity = 0;
                    // The special is released only after the fade-out, and the next lap follows a
                    // one-second pause.
                    special.Release();

                     yield return new WaitForSeconds(1f);
                    
            }
        }
    }
}
