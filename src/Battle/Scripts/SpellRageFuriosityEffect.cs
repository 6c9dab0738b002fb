/*
 * Casted effect that raises the damage a stack deals with the battle's retaliation action by a
 * configured factor, for a set number of turns. Each application creates a Cookie whose turnsLeft
 * starts at turns and drops by one on each new turn. The configured indication, icon and localized
 * keys shape how the effect is shown.
 */
using System;
using UnityEngine;
using FixMath.NET;
using RalteNex;

public class SpellRageFuriosityEffect : CreatureStackEffectBuilder
{
    public const string Id = "RageFuriosity";

    public CreatureStackEffectIndication indication;

    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public float iconScale = 0.5f;

    public Int32 turns = 1;
    public float factor = 0.1f;

    public override CreatureStackEffectCookie CreateEffectCookie(){
        return new Cookie(){
            data = this,
            turnsLeft = this.turns,
            indication = indication
        };
    }

    public override CreatureStackEffect CreateEffect(){
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<SpellRageFuriosityEffect, Cookie>
    {
        public Effect(SpellRageFuriosityEffect builder) : base(builder){
            
        }

        public override bool hasDescription {
            get {
                return builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite);
            }
        }

        /// <summary>
        /// Title and text keys use className directly, without the Id fallback that id applies.
        /// </summary>
        public override CreatureStackEffectDescription GetDescription(){
            return new CreatureStackEffectDescription(){
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,
                title = Localization.GetMessage("Effects." + builder.className + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className + ".Description"),
            };
        }

        public override string id {
            get {
                return builder.className.IfEmpty(Id);
            }
        }

        public override CreatureStackEffectType type {
            get {
                return CreatureStackEffectType.Casted;
            }
        }

        public override void Activate(){
            
        }

        public override void Deactivate(){

        }

        public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value){
            // A missing action leaves the value unchanged.
            if(!action){
                return;
            }
            
            if(action == SingletonBehaviour<BattleScene>.current.retaliation){
                // Only the current battle's retaliation counts. The bonus is rounded in Fix64 and
                // added: 57 with a factor of 0.1 gives 5.7, rounded to 6, so the result is 63.
                value = value + (int)(long)Fix64.Round((Fix64)value * Utilities.ToFix64(builder.factor));
            }
        }
    }

    public class Cookie : CreatureStackEffectCookie
    {
        public SpellRageFuriosityEffect data;
        public Int32 turnsLeft;

        public override string id {
            get {
                return data.className.IfEmpty(Id);
            }
        }

        public override void OnNewTurn(){
            --turnsLeft;
        }

        public override bool IsOver(){
            // With turns set to 1, one new turn brings turnsLeft to 0 and ends the effect; a turns
            // value of 0 or less ends it at once.
            return turnsLeft <= 0;
        }
    }
}
