/*
 * Builds a non-cast stack effect that raises physical and magical defense for a set number of
 * turns. CreateEffectCookie makes the per-application cookie that holds the turn counter, which
 * counts down on each new turn. CreateEffect makes the Effect that applies the buff when
 * attributes are computed.
 */
using FixMath.NET;
using UnityEngine;
using RalteNex;

public class StandardDefenseEffect : CreatureStackEffectBuilder
{
    public const string Id = "StandardDefense";
    public float physicalDefenseBuff = 20f;
    public float magicalDefenseBuff = 20f;
    public int turns = 1;

    public StandardDefenseEffect()
    {
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return
            new StandardDefenseEffect.Cookie()
            {
            turnsLeft = this.turns
            };
    }

    public override CreatureStackEffect CreateEffect()
    {
        return (CreatureStackEffect)new StandardDefenseEffect.Effect(this);
    }

    public class Effect : CreatureStackEffect<StandardDefenseEffect, StandardDefenseEffect.Cookie>
    {
        public Effect(StandardDefenseEffect builder)
          : base(builder)
        {
            this.activateBeforeTurn = true;
        }

        public override string id
        {
            get
            {
                return "StandardDefense";
            }
        }

        public override CreatureStackEffectType type
        {
            get
            {
                return CreatureStackEffectType.NotCasted;
            }
        }

        public override void Affect(CreatureAttributes attributes)
        {
            // The sum is done in Fix64 fixed point and then floored. For example, a defense of 10
            // with a buff of 20.7 becomes 30.
            attributes.physicalDefense = (int)(long)Fix64.Floor((Fix64)(long)attributes.physicalDefense + Utilities.ToFix64(this.builder.physicalDefenseBuff));
            attributes.magicalDefense = (int)(long)Fix64.Floor((Fix64)(long)attributes.magicalDefense + Utilities.ToFix64(this.builder.magicalDefenseBuff));
        }
    }

    public class Cookie : CreatureStackEffectCookie
    {
        public int turnsLeft;

        public override string id
        {
            get
            {
                return "StandardDefense";
            }
        }

        public override void OnNewTurn()
        {
            --this.turnsLeft;
        }

        /// <summary>
        /// With the default turns of 1, one OnNewTurn call brings turnsLeft to 0 and ends the
        /// effect. A turns value of 0 or less is over before any turn passes.
        /// </summary>
        public override bool IsOver()
        {
            return this.turnsLeft <= 0;
        }
    }
}
