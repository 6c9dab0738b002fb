using System.Collections;
using System.IO;
using System.Linq;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using RalteNex;
using Xunit;

public class BattleTests
{
    // A campaign battle of a fresh player's squad (peasants and archers) against the undead, started through its
    // configuration; with auto the AI plays both sides. The battle scene stands as its data prefab describes.
    internal static BattleScene StartCampaignBattle(string battle, int seed, bool auto = true)
    {
        // The reset comes first, so objects, scenes and time left by an earlier test don't leak
        // into this battle.
        EngineHost.Reset();
        EngineHost.dataPath = TestData.Folder;
        var player = Player.current;
        // Logging out with the save deleted and then logging in again rebuilds the starting squad
        // each time, which the army asserts in the first test depend on.
        Drive(player.Logout(RemoveMode.SaveCacheDelete));
        Drive(player.Login(null, null));
        EngineHost.RegisterScene("main", () => new GameObject("main"));
        EngineHost.RegisterScene("battle*", () => Object.Instantiate(Resources.Load<GameObject>("Battle/BattleScene")));
        // Seeding comes before the battle starts, so every random draw of the battle follows the
        // seed.
        Random.InitState(seed);
        BattleConfiguration.StartBattle(new CampaignBattleConfiguration("knights", battle, null, 1f));
        // Waits until both the scene and its user player exist, for at most 100 frames; the scene
        // is returned as it stands after that.
        for (int i = 0; i < 100 && !(BattleScene.current && BattleScene.current.userPlayer != null); i++)
            EngineHost.Frame();
        var scene = BattleScene.current;
        // Set after loading; with false, the user's side waits for input instead of playing
        // itself.
        scene.aiBattleActivated = auto;
        // Replacing the log here means Flush later returns every entry since the battle began.
        scene.log = new BattleLogAccumulate();
        return scene;
    }

    /// <summary>
    /// Steps the coroutine by hand, one engine frame per step, for at most 1000 steps or until
    /// MoveNext returns false.
    /// </summary>
    static void Drive(IEnumerator e)
    {
        for (int i = 0; i < 1000 && e.MoveNext(); i++)
            EngineHost.Frame();
    }

    static JArray Play(BattleScene scene)
    {
        // Capped at 200000 frames, so a battle that never ends fails at the assert below instead
        // of hanging.
        for (int i = 0; i < 200000 && !Object.FindObjectOfType<BattleEndPopup>(); i++)
            EngineHost.Frame();
        Assert.True(Object.FindObjectOfType<BattleEndPopup>());
        // 120 more frames run before the recorded errors are checked, so errors raised just after
        // the end also fail the test.
        EngineHost.Frames(120);
        Assert.Empty(EngineHost.errors);
        return ((BattleLogAccumulate)scene.log).Flush();
    }

    [Fact]
    public void CampaignBattleEndsInAWinOrLossWithTheDamageOfTheCreaturesOwnAttacks()
    {
        var scene = StartCampaignBattle("2", 7);
        Assert.Equal(new[] { "Peasant", "Archer" }, scene.userPlayer.totalArmy.Select(s => s.creature.metadata.className));
        Assert.Equal(new[] { 30, 15 }, scene.userPlayer.totalArmy.Select(s => s.count));
        var log = Play(scene);

        // Exactly one side may have stacks left, and the win flag must be true exactly when that
        // side is the user's.
        bool userLeft = scene.userPlayer.aliveArmy.Count > 0, enemyLeft = scene.cpuPlayer.aliveArmy.Count > 0;
        Assert.NotEqual(userLeft, enemyLeft);
        Assert.Equal(userLeft, BattleResult.win);
        Assert.True(BattleResult.isConfigured);

        var damages = log.Cast<JValue>().Where(e => e.String("t") == "damage" && e.Int("value") > 0).ToList();
        Assert.NotEmpty(damages);
        foreach (var entry in damages)
        {
            // The attacker is found by the class name in "from". A default action that isn't
            // ActionMelee is cast as ActionRanged.
            var attack = CreatureMetadata.Find(entry.String("from")).creature.GetDefaultAction();
            var rule = attack is ActionMelee ? ((ActionMelee)attack).damage : ((ActionRanged)attack).damage;
            var initial = entry.Value("initial");
            // A missing count reads as 1. With a rule of 1 to 3 and a count of 30, the entry must
            // log a min of 30 and a max of 90.
            int count = initial.Int("count", 1);
            Assert.Equal(rule.minValue * count, initial.Int("min"));
            Assert.Equal(rule.maxValue * count, initial.Int("max"));
        }
        var loser = userLeft ? scene.cpuPlayer : scene.userPlayer;
        Assert.All(loser.totalArmy, s => Assert.True(s.isDead && s.totalDamaged > 0));
    }

    [Fact]
    public void SameSeedPlaysTheSameBattle()
    {
        // The same seed must give a byte-identical JSON log, and a different seed a different one.
        var first = Play(StartCampaignBattle("3", 11)).ToJson();
        var second = Play(StartCampaignBattle("3", 11)).ToJson();
        Assert.Equal(first, second);
        Assert.NotEqual(first, Play(StartCampaignBattle("3", 12)).ToJson());
    }

    [Fact]
    public void TurnsFollowInitiativeSidesAreEnemiesAndDistancesWalkAroundStacks()
    {
        var scene = StartCampaignBattle("2", 3);
        var order = new System.Collections.Generic.List<CreatureStack>();
        // Each stack is recorded the first time it is the current actor, until round 2 begins.
        for (int i = 0; i < 20000 && scene.currentRound < 2; i++)
        {
            if (scene.currentActor is CreatureStack stack && !order.Contains(stack))
                order.Add(stack);
            EngineHost.Frame();
        }
        Assert.Equal(4, order.Count);
        var initiatives = order.Select(s => s.GetEffectiveAttributes().initiative).ToList();
        // The recorded order must never rise in initiative.
        Assert.Equal(initiatives.OrderByDescending(x => x), initiatives);
        Assert.Equal("Archer", order[0].creature.metadata.className);

        var peasants = scene.userPlayer.totalArmy[0];
        var archers = scene.userPlayer.totalArmy[1];
        var skeletons = scene.cpuPlayer.totalArmy[0];
        Assert.True(scene.IsAlly(peasants, null, archers));
        Assert.False(scene.IsEnemy(peasants, null, archers));
        Assert.True(scene.IsEnemy(peasants, null, skeletons));
        Assert.True(scene.IsEnemy(null, scene.neutralPlayer, peasants));

        // Neither a grid sum nor a largest step: (3,3) would give 6 and 4 respectively, (4,-1)
        // would give 5 and 4, yet the results are 3 and 5.
        Assert.Equal(3, scene.GetDistance(0, 0, 3, 3));
        Assert.Equal(5, scene.GetDistance(0, 0, 4, -1));
        var from = archers.tile.index;
        var behind = from + Utilities.Directions[0] + Utilities.Directions[0];
        var block = scene.field.GetTileAtIndex(from + Utilities.Directions[0]);
        Assert.True(block.IsFreeFor(null));
        block.creature = peasants;
        // With no moving stack, distance ignores the peasants in between and stays 2. With the
        // archers moving, the path has to go around the peasants, so it is longer.
        Assert.Equal(2, scene.GetDistance(from, behind));
        Assert.True(scene.GetDistance(from, behind, archers) > 2);
    }
}
