/*
 * Builds a cast, negative stun effect that makes the stack skip turns. The stun lasts until its
 * turn count runs out or, when awakeOnDamage is set, until the stack takes damage. CreateEffect
 * and CreateEffectCookie pair an Effect, which carries the skip and the wake-up flag, with a
 * Cookie that counts turns. The Cookie reads the wake-up flag through its Effect, so damage ends
 * the stun through IsOver.
 */
using LitJson;
using PPTech;
using UnityEngine;
using RalteNex;

public class StunEffect : CreatureStackEffectBuilder
{
    /// <summary>
    /// When true, any damage taken sets the Effect's wakeUp flag, and the Cookie's IsOver then
    /// reports the stun as finished.
    /// </summary>
    public bool awakeOnDamage = false;
    public const string Id = "Stun";
    public int turns = 1;
    public bool activateBeforeTurn = true;
    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public float iconScale = 0.5f;

    public override CreatureStackEffect CreateEffect()
    {
        var effect = new StunEffect.Effect(this);
        return effect;
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return new StunEffect.Cookie()
        {
            data = this,
            indication = CreatureStackEffectIndication.Negative
        };
    }

    private class Effect : CreatureStackEffect<StunEffect, StunEffect.Cookie>
    {
      public bool wakeUp;
      public Effect(StunEffect builder)
        : base(builder)
      {
        this.activateBeforeTurn = builder.activateBeforeTurn;
        this.activateOnWaiting = true;
      }

      public override string id
      {
        get
        {
          // The same className-or-Id string also keys the localization title and description in
          // GetDescription.
          return this.builder.className.IfEmpty(StunEffect.Id);
        }
      }

      public override CreatureStackEffectType type
      {
        get
        {
          return CreatureStackEffectType.Casted;
        }
      }

      public override bool hasDescription
      {
        get
        {
          // A description exists only when both an icon bundle and a sprite name are set.
          if ((Object) this.builder.iconBundle != (Object) null)
            return !string.IsNullOrEmpty(this.builder.iconSprite);
          return false;
        }
      }

      public override CreatureStackEffectDescription GetDescription()
      {
        return new CreatureStackEffectDescription()
        {
          iconBundle = this.builder.iconBundle,
          iconSprite = this.builder.iconSprite,
          iconScale = this.builder.iconScale,
          title = Localization.GetMessage("Effects." + this.builder.className.IfEmpty(StunEffect.Id) + ".Title"),
          text = Localization.GetMessage("Effects." + this.builder.className.IfEmpty(StunEffect.Id) + ".Description")
        };
      }

      public override void Affect(CreatureAttributes attributes)
      {
        // The skipTurn counter is incremented rather than assigned, so values added to skipTurn by
        // other effects in the same attributes are kept.
        attributes.custom["skipTurn"] = (JValue) (((JValue) attributes.custom).Int("skipTurn") + 1);
      }

      public override void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
      {
        // The base handler runs first. This Effect only ever sets wakeUp and never clears it.
        base.OnDamageTaken(source, action, value, critical, animationSequence);
        if(this.builder.awakeOnDamage)
        {
            this.wakeUp = true;
        }
      }
    }

    private class Cookie : CreatureStackEffectCookie
    {
      /// <summary>
      /// Counts elapsed turns upward from 0 and compares them against the builder's turns.
      /// </summary>
      public int turns;
      public StunEffect data;

      public override string id
      {
        get
        {
          return StunEffect.Id;
        }
      }

      public override void OnNewTurn()
      {
        ++this.turns;
      }

      public override bool IsOver()
      {
        // The stun ends once wakeUp is set or turns reaches data.turns. With turns set to 2, it
        // ends after the second OnNewTurn.
        Effect e =((Effect)this.effect);
        if (e.wakeUp){
            return true;
        }
        return  this.turns >= this.data.turns;
      }
    }
}
