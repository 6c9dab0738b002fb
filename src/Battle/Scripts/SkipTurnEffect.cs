/*
 * Uncast, unindicated effect that raises a "skipTurn" counter in a stack's custom attributes until
 * its cookie has counted the configured number of new turns. Both the Effect and the Cookie report
 * a null id, and no description is provided.
 */
using UnityEngine;
using LitJson;

public class SkipTurnEffect : CreatureStackEffectBuilder
{
    public int turns = 1;

    public override CreatureStackEffect CreateEffect(){
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie(){
        return new Cookie(){
            data = this,
            indication = CreatureStackEffectIndication.None,
        };
    }

    private class Effect : CreatureStackEffect<SkipTurnEffect, Cookie>
    {
        public Effect(SkipTurnEffect builder) : base(builder)
        {

        }

        public override string id {
            get {
                return null;
            }
        }

        public override CreatureStackEffectType type
        {
            get {
                return CreatureStackEffectType.NotCasted;
            }
        }

        public override void Affect(CreatureAttributes attributes){
            // Each source adds one onto any existing count, so several sources stack.
            attributes.custom["skipTurn"] = attributes.custom.Int("skipTurn") + 1;
        }
    }

    private class Cookie : CreatureStackEffectCookie
    {
        public SkipTurnEffect data;
        public int turns = 0;

        public override string id {
            get {
                return null;
            }
        }

        public override void OnNewTurn(){
            ++turns;
        }

        public override bool IsOver(){
            // turns starts at 0, so with turns set to 1 the effect ends after one new turn.
            return turns >= data.turns;
        }
    }
}
