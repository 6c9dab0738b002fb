/*
 * Casted negative effect that can make a stack's ranged shots miss for a set number of turns. Each
 * application adds a Cookie with its own turn counter, and the Effect uses the highest missChance
 * among live cookies just before an action is sent.
 */
using System;
using UnityEngine;
using RalteNex;

public class RangedVeilEffect : CreatureStackEffectBuilder
{
    public const string Id = "RangedVeil";
    
    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public float iconScale = 0.5f;

    public int turns = 1;
    [Range(0, 1)]
    public float missChance = 1;

    public override CreatureStackEffect CreateEffect(){
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie(){
        return new Cookie(){
            data = this,
            indication = CreatureStackEffectIndication.Negative,
        };
    }

    private class Effect : CreatureStackEffect<RangedVeilEffect, Cookie>
    {
        public Effect(RangedVeilEffect builder) : base(builder)
        {

        }

        public override string id
        {
            get {
                // Uses className, or Id when IfWhiteSpace finds it blank.
                return builder.className.IfWhiteSpace(Id);
            }
        }

        public override CreatureStackEffectType type
        {
            get {
                return CreatureStackEffectType.Casted;
            }
        }

        public override bool hasDescription {
            get {
                return builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite);
            }
        }

        public override CreatureStackEffectDescription GetDescription(){
            return new CreatureStackEffectDescription(){
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,
                title = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Description"),
            };
        }

        public override void BeforeSendAction(ActionBase action, CreatureStack target, ref ActionState state){
            var rangedAction = action as ActionRanged;
            // By precedence this reads !ranged || (inProximity && proximity == Melee), so
            // non-ranged actions and ranged attacks made at melee range are not affected.
            if(!rangedAction || rangedAction.inProximity && rangedAction.proximity == ActionRangedProximity.Melee){
                return;
            }

            // Actions already resolved as misses are skipped without drawing a random value.
            if(state.result == ActionResult.Miss){
                return;
            }

            var chance = 0f;
            // Only the largest chance counts, so stacked casts of 0.4 and 0.6 give 0.6.
            for(var i = 0; i < cookies.Count; ++i){
                chance = Mathf.Max(chance, cookies[i].data.missChance);
            }

            if(chance <= 0){
                return;
            }

            // A chance of 1 or more always misses without a draw; otherwise a draw below the
            // chance misses, so at 0.25 a draw of 0.1 misses.
            if(chance >= 1 || SingletonBehaviour<BattleScene>.current.random.value < chance){
                state.result = ActionResult.Miss;
            }
        }
    }

    private class Cookie : CreatureStackEffectCookie
    {
        public RangedVeilEffect data;
        public int turns = 0;

        public override string id
        {
            get {
                return data.className.IfWhiteSpace(Id);
            }
        }

        public override void OnNewTurn(){
            ++turns;
        }

        /// <summary>
        /// turns counts the new turns since the cookie was made, and the cookie expires when that
        /// count reaches the builder's turns.
        /// </summary>
        public override bool IsOver(){
            return turns >= data.turns;
        }
    }
}
