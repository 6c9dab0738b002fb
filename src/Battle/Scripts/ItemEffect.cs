/*
 * Base for item-driven stack modifiers: an ItemEffect acts as the builder, and CreateEffect wraps
 * it in a private Effect that the battle system drives. That wrapper forwards attribute and damage
 * callbacks to the ItemEffect's virtual hooks, so subclasses override Affect, CanAffect or the
 * damage methods instead of writing their own effect class. No cookie is created, and the wrapper
 * is always active with no indication.
 */
using System;
using RalteNex;
using UnityEngine;

public class ItemEffect : CreatureStackEffectBuilder
{
    public int activatableLevelFrom;
    public int activatableLevelTo;

    private class Effect : CreatureStackEffect
    {
        private string _id;
        private ItemEffect _effect;

        public Effect(ItemEffect effect){
            // The id is the builder's className, or the wrapper's runtime type name when
            // IfWhiteSpace finds className blank.
            _id = effect.className.IfWhiteSpace(GetType().Name);
            _effect = effect;
        }

        public override string id
        {
            get {
                return _id;
            }
        }

        public override bool isActive
        {
            get {
                return true;
            }
        }

        public override CreatureStackEffectType type
        {
            get {
                return CreatureStackEffectType.MechanicsHighlighted;
            }
        }

        public override CreatureStackEffectIndication GetIndication(){
            return CreatureStackEffectIndication.None;
        }

        public override void Affect(CreatureAttributes attributes){
            // Passes the wrapper's target along with the attributes being built.
            _effect.Affect(target, attributes);
        }

        /// <summary>
        /// The ActionDamageType argument is dropped; item hooks see only the action, target,
        /// critical flag and value.
        /// </summary>
        public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref Int32 value){
            _effect.AffectDealtDamageValue(action, target, critical, ref value);
        }

        public override void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ActionDamageType type, ref Int32 value){
            _effect.AffectTakenDamageValue(source, action, critical, ref value);
        }

        public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage){
            _effect.AffectDealtDamage(action, target, ref damage);
        }

        public override void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage){
            _effect.AffectTakenDamage(source, action, ref damage);
        }
    }

    /// <summary>
    /// Virtual text for item tooltips; subclasses override the getter, and the base returns
    /// whatever was assigned.
    /// </summary>
    public virtual string GetDescription { get; set; }

    /// <summary>
    /// Builds the key "CreatureAttributes.&lt;template&gt;.Title", so "Damage" looks up
    /// "CreatureAttributes.Damage.Title".
    /// </summary>
    public static string GetTitleType(string template){
        return Localization.GetMessage(
            "CreatureAttributes." + template + ".Title"
        );
    }

    /// <summary>
    /// Default filter: only stacks on the Player side pass.
    /// </summary>
    public override bool CanAffect(CreatureStack stack){
        return stack.player.side == PlayerSide.Player;
    }

    public virtual void Affect(CreatureStack target, CreatureAttributes attributes){
    }

    public virtual void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ref int value){
    }

    public virtual void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ref int value){
    }

    public virtual void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage){
    }

    public virtual void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage){
    }

    public override CreatureStackEffect CreateEffect(){
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie(){
        return null;
    }

}
