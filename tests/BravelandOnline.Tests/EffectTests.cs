/*
 * Adds effect builders by hand to stacks of a seeded, AI-played campaign battle and then frames
 * the battle, checking what each effect changes and when it goes. Builder makes each effect as a
 * component on its own GameObject. AddEffect attaches it with a caster player, a target stack and
 * a multiplier. PlayUntilRound advances to the round whose state a test checks. Damage is read
 * either from the scene's accumulated log or straight from TakeActionDamage.
 */
using System.Linq;
using BravelandOnline;
using LitJson;
using UnityEngine;
using RalteNex;
using Xunit;

// Effects and features on the stacks of a campaign battle (peasants and archers against skeletons) that the AI plays.
public class EffectTests
{
    /// <summary>
    /// Builders are components, so each one needs a GameObject of its own, named after its type.
    /// </summary>
    static T Builder<T>() where T : CreatureStackEffectBuilder
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    /// <summary>
    /// Frames for at most 50000 steps, then requires that the exact round was reached rather than a
    /// later one.
    /// </summary>
    static void PlayUntilRound(BattleScene scene, int round)
    {
        for (int i = 0; i < 50000 && scene.currentRound < round; i++)
            EngineHost.Frame();
        Assert.Equal(round, scene.currentRound);
    }

    [Fact]
    public void TimedEffectChangesItsTargetForItsTurnsAndThenIsRemoved()
    {
        var scene = BattleTests.StartCampaignBattle("3", 3);
        var peasants = scene.userPlayer.totalArmy[0];
        var initiative = Builder<InitiativeEffect>();
        initiative.initiativeBonus = 3;
        initiative.turns = 2;
        // The fourth argument is 1 here; the burn test passes 3 and its damage triples.
        scene.AddEffect(initiative, scene.userPlayer, peasants, 1, null);
        // The peasants' base initiative of 5 plus the bonus of 3 gives 8.
        Assert.Equal(8, peasants.GetEffectiveAttributes().initiative);

        // Faster than the archers (6) now, the peasants act first.
        for (int i = 0; i < 1000 && scene.currentActor == null; i++)
            EngineHost.Frame();
        Assert.Equal(peasants, scene.currentActor);

        // With two turns set, the effect is still there in round 2 and gone by round 3.
        PlayUntilRound(scene, 2);
        Assert.NotNull(peasants.FindEffect(InitiativeEffect.Id));
        PlayUntilRound(scene, 3);
        Assert.Null(peasants.FindEffect(InitiativeEffect.Id));
        Assert.Equal(5, peasants.GetEffectiveAttributes().initiative);
    }

    [Fact]
    public void BurnDamagesItsTargetBeforeEachOfItsTurnsTimesItsCasters()
    {
        var scene = BattleTests.StartCampaignBattle("3", 3);
        var skeletons = scene.cpuPlayer.totalArmy[0];
        var burn = Builder<BurnEffect>();
        // A raw damage of exactly 2 keeps each burn fixed, and with 3 casters each burn deals 6.
        burn.damage = new ActionDamage { type = ActionDamageType.Raw, minValue = 2, maxValue = 2 };
        burn.turns = 2;
        scene.AddEffect(burn, scene.userPlayer, skeletons, 3, null);

        PlayUntilRound(scene, 3);
        // Burn entries are the skeleton damage entries with no "from", which sets them apart from
        // creature attacks.
        var burns = ((BattleLogAccumulate)scene.log).Flush().Cast<JValue>()
            .Where(e => e.String("t") == "damage" && e.String("target") == "Skeleton" && e.String("from") == null).ToList();
        Assert.Equal(2, burns.Count);
        Assert.All(burns, e => Assert.Equal(6, e.Int("value")));
        Assert.All(burns, e => Assert.Contains("Burning", e.Value("initial").String("flags")));
        Assert.Null(skeletons.FindEffect(BurnEffect.Id));
    }

    [Fact]
    public void RegenerationHealsItsWoundedCreatureWhenItsTurnComes()
    {
        var scene = BattleTests.StartCampaignBattle("2", 5);
        PlayUntilRound(scene, 1);
        // The first free tile in column 0 receives the new stack.
        var tile = Enumerable.Range(0, scene.mapHeight).Select(y => scene.field.GetTileAtIndex(new IntVector2(0, y))).First(t => t.IsFreeFor(null));
        var stack = scene.InstantiateCreature(CreatureMetadata.Find("Peasant").creature, scene.userPlayer, tile, 20,
            c => c.gameObject.AddComponent<RegenerationFeature>());
        // 4 raw damage takes the top creature from 6 hit points down to 2.
        stack.TakeRawDamage(null, null, 4, false, false, null, null);
        Assert.Equal(2, stack.hitPoints);

        // Frames until the wound is healed; healing back to 6 while this stack is the current one
        // shows it happens on its own turn.
        for (int i = 0; i < 20000 && stack.hitPoints < 6; i++)
            EngineHost.Frame();
        Assert.Equal(6, stack.hitPoints);
        Assert.Equal(stack, scene.currentStack);
    }

    [Fact]
    public void DefenceEffectsCutTheDamageTheStackTakes()
    {
        var scene = BattleTests.StartCampaignBattle("3", 3);
        var peasants = scene.userPlayer.totalArmy[0];
        var skeletons = scene.cpuPlayer.totalArmy[0];
        var hit = new ActionDamage { type = ActionDamageType.Physical, minValue = 1, maxValue = 1 };
        // Ten attackers with damage fixed at 1 each give 10 before any defence.
        System.Func<int> strike = () => peasants.TakeActionDamage(skeletons, 10, null, hit, FixMath.NET.Fix64.One, AnimationSequence.Acquire());

        Assert.Equal(10, strike());
        var defense = Builder<DefenseEffect>();
        defense.physicalDefenseBuff = 20;
        scene.AddEffect(defense, scene.userPlayer, peasants, 1, null);
        // Twenty points of physical defence bring the 10 down to 8.
        Assert.Equal(8, strike());
        // A defence percent makes the defence it finds count for more: 20 and half again is 30.
        var percent = Builder<DefensePercentEffect>();
        percent.physicalDefenseBuff = 50;
        scene.AddEffect(percent, scene.userPlayer, peasants, 1, null);
        // With the percent effect added, the same strike deals 7.
        Assert.Equal(7, strike());
    }
}
