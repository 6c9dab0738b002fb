/*
 * Builds a cast, negative effect that turns the stack's outgoing actions into misses with a
 * configurable chance for a number of turns. The Effect checks each action before it is sent and
 * looks at every cookie it holds. Several veils on one stack therefore use the highest missChance
 * instead of adding up. Each Cookie counts turns upward and ends when its builder's turns is
 * reached.
 */
using PPTech;
using UnityEngine;
using RalteNex;

public class VeilEffect : CreatureStackEffectBuilder
{
    public const string Id = "Veil";
    public int turns = 1;
    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public float iconScale = 0.5f;
    /// <summary>
    /// Ranges from 0 to 1. A chance of 0 never forces a miss, and 1 always does without a random
    /// draw.
    /// </summary>
    [Range(0.0f, 1f)]
    public float missChance = 1f;

    public override CreatureStackEffect CreateEffect()
    {
        return (CreatureStackEffect) new VeilEffect.Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return
            new VeilEffect.Cookie()
            {
            data = this,
            indication = CreatureStackEffectIndication.Negative
            };
    }

    private class Effect : CreatureStackEffect<VeilEffect, VeilEffect.Cookie>
    {
      public Effect(VeilEffect builder)
        : base(builder)
      {
      }

      public override string id
      {
        get
        {
          return this.builder.className.IfWhiteSpace(VeilEffect.Id);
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
          title = Localization.GetMessage("Effects." + this.builder.className.IfEmpty(VeilEffect.Id) + ".Title"),
          text = Localization.GetMessage("Effects." + this.builder.className.IfEmpty(VeilEffect.Id) + ".Description")
        };
      }

      public override void BeforeSendAction(ActionBase action, CreatureStack target, ref ActionState state)
      {
        // An action already marked as a miss is left as it is, and no random number is drawn.
        if (state.result == ActionResult.Miss)
          return;
        float a = 0.0f;
        // Takes the largest missChance over all cookies. With veils of 0.3 and 0.6, the roll uses
        // 0.6.
        for (int index = 0; index < this.cookies.Count; ++index)
          a = Mathf.Max(a, this.cookies[index].data.missChance);
        if ((double) a <= 0.0)
          return;
        // A chance of 1 or more skips the draw. Otherwise, a random value of 0.45 against a chance
        // of 0.6 makes the action miss.
        if ((double) a >= 1.0 || (double) SingletonBehaviour<BattleScene>.current.random.value < (double) a)
          state.result = ActionResult.Miss;
      }
    }

    private class Cookie : CreatureStackEffectCookie
    {
      public int turns;
      public VeilEffect data;

      public override string id
      {
        get
        {
          return this.data.className.IfWhiteSpace(VeilEffect.Id);
        }
      }

      public override void OnNewTurn()
      {
        ++this.turns;
      }

      /// <summary>
      /// With the default turns of 1, the cookie ends after its first OnNewTurn.
      /// </summary>
      public override bool IsOver()
      {
        return this.turns >= this.data.turns;
      }
    }
}
