/*
 * Exercises the shared Player.current against the new-game data. Each test calls Fresh, which logs
 * out with the cache deleted and logs back in with no save, then checks spending, levelling, squad
 * changes, chests, saving and loading, exchange operations or the action log. The player's
 * coroutines are pumped by Drive, one engine frame per step. Tests that add event listeners remove
 * them at the end, so counts do not carry over to later tests on the same player.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    // A fresh player as the loader leaves it: the account loaded, then a new game.
    static Player Fresh()
    {
        // Set before the logout and login so both use the test data folder.
        EngineHost.dataPath = TestData.Folder;
        var p = Player.current;
        // Deleting the save cache first drops whatever an earlier test left, so the login with no
        // save data starts a new game.
        Drive(p.Logout(RemoveMode.SaveCacheDelete));
        Drive(p.Login(null, null));
        return p;
    }

    static void Drive(IEnumerator e)
    {
        // Each MoveNext runs the coroutine to its next yield and one engine frame follows, so time
        // and frame waits can finish; after 1000 steps it returns even if the coroutine has not
        // ended.
        for (int i = 0; i < 1000 && e.MoveNext(); i++)
            EngineHost.Frame();
    }

    [Fact]
    public void FreshPlayerStartsFromTheNewGameData()
    {
        var p = Fresh();
        Assert.True(p.hasContent);
        Assert.Equal(1, p.level);
        // This 1000 gold start is what the later tests subtract from.
        Assert.Equal(1000, p.gold);
        Assert.Equal(CreatureFaction.Knights, p.currentFaction.faction);
        Assert.Equal("Peasant", p.GetPickedUnit(0).name);
        // Two units are picked at the start, so the next squad slot is index 2.
        Assert.Equal(2, p.GetPickedUnitCount());
    }

    [Fact]
    public void GoldIsSpentAndRefusedWhenShort()
    {
        var p = Fresh();
        int changes = 0;
        Action<Player> counter = _ => changes++;
        p.onGoldChanged.AddListener(counter);
        // One more than the balance is refused for gold and for diamonds alike, and a refused
        // spend fires no gold change.
        Assert.False(p.SpendGold(p.gold + 1));
        Assert.False(p.Spend(new GameCost(GameCurrency.Diamonds, p.diamonds + 1), "Test", "Short"));
        Assert.Equal(0, changes);
        Assert.True(p.SpendGold(400));
        Assert.Equal(600, p.gold);
        Assert.Equal(1, changes);
        p.onGoldChanged.RemoveListener(counter);
    }

    [Fact]
    public void XpRaisesTheLevelByTheLevelTable()
    {
        var p = Fresh();
        int changes = 0;
        Action<Player> counter = _ => changes++;
        p.onLevelChanged.AddListener(counter);
        // Levels[1].XP - 1 stops one point short of the first threshold, so no level is due.
        p.AddXP(Tables.Levels[1].XP - 1);
        Assert.Equal(0, p.ShouldLevelUp());
        // The total is now (L1 - 1) + (L2 - L1 + 1) = Levels[2].XP exactly, so two levels are due.
        p.AddXP(Tables.Levels[2].XP - Tables.Levels[1].XP + 1);
        Assert.Equal(2, p.ShouldLevelUp());
        // Three calls with two levels due take the level from 1 to 3 and fire only twice, so the
        // third call changes nothing.
        p.LevelUp();
        p.LevelUp();
        p.LevelUp();
        Assert.Equal(3, p.level);
        Assert.Equal(2, changes);
        p.onLevelChanged.RemoveListener(counter);
    }

    [Fact]
    public void UnitIsAddedToTheSquadOnce()
    {
        var p = Fresh();
        var smith = CreatureMetadata.Find("Smith");
        int delta = 0;
        Action<Player, PlayerUnitsCountChangedEventData> counter = (_, d) => delta += d.amountDelta;
        p.onUnitsCountChanged.AddListener(counter);
        // Adding to the squad fails while no Smith is owned; after AddUnits reports its +5 delta,
        // the first add succeeds and a second is refused.
        Assert.False(p.AddUnitToSquad(smith));
        p.AddUnits(smith, 5);
        Assert.Equal(5, delta);
        Assert.True(p.AddUnitToSquad(smith));
        Assert.False(p.AddUnitToSquad(smith));
        Assert.Equal("Smith", p.GetPickedUnit(2).name);
        p.RemoveUnitFromSquad("Smith");
        Assert.Null(p.GetPickedUnit(2));
        p.onUnitsCountChanged.RemoveListener(counter);
    }

    [Fact]
    public void ChestIsConsumedWithItsResultThenLocked()
    {
        var p = Fresh();
        var chest = p.chestNormal;
        // The cost is read before consuming because the gold check needs it afterwards.
        var cost = chest.cost;
        Drive(chest.Consume());
        // Distinct creatures of the player's factions at its level: the Knights have two at level 1.
        Assert.Equal(new[] { "Archer", "Peasant" }, chest.result.Select(r => ((ChestResultUnit)r).creature.name).OrderBy(n => n));
        Assert.Equal(1000 - cost.value, p.gold);
        Assert.False(chest.isAvailable);
        // A second consume on the now unavailable chest leaves no result.
        Drive(chest.Consume());
        Assert.Null(chest.result);
    }

    [Fact]
    public void SavedGameLoadsBackThroughTheSaveManager()
    {
        var p = Fresh();
        p.SpendGold(250);
        p.AddUnits(CreatureMetadata.Find("Smith"), 7);
        // next is drawn before the save is written and expected after it, so the reloaded player
        // must give expected again, showing that the random state was saved as it stood at the
        // write.
        int next = p.GetRandomValue(4, 0, 1000000);
        // The wrapper holds a session entry, the player's JSON under "save" and the UTC save time,
        // written to the file name SaveManager builds with the -Full suffix so that Load below
        // finds it.
        var save = new JObject { { "session", "token" }, { "save", p.WriteJson() }, { "lastTimeSaveUtc", DateTime.UtcNow } };
        var written = new FileStorage(PlatformUtilities.saveDataDirectory).Write(SaveManager.GetDataFileName("-Full"), (o, w) => JValue.WriteJson((JValue)o, w), save);
        Assert.True(written.IsSuccess);
        int expected = p.GetRandomValue(4, 0, 1000000);

        // RemoveMode.None keeps the file on disk for the load.
        Drive(p.Logout(RemoveMode.None));
        var loaded = SaveManager.current.Load();
        // The load result is itself a coroutine and must be driven before HasData is read.
        Drive((IEnumerator)loaded);
        Assert.True(loaded.HasData);
        var login = p.Login(loaded, null);
        Drive(login);
        Assert.Equal(PlayerLoginResult.OK, login.Result);
        // 1000 - 250 = 750.
        Assert.Equal(750, p.gold);
        Assert.Equal(7, p.GetAvaliableUnit("Smith").amount);
        Assert.Equal(expected, p.GetRandomValue(4, 0, 1000000));
        // This shows the stream really advanced between the two draws.
        Assert.NotEqual(next, expected);
    }

    [Fact]
    public void ExchangeOperationIsAppliedFoundAndRolledBack()
    {
        var p = Fresh();
        var op = new ChestOperation(ExchangeOperation.GetTimestamp(), ChestType.Normal, new GameCost(GameCurrency.Gold, 300), 1, -1);
        // Adding charges the 300 at once (1000 - 300 = 700) and records the operation in the
        // written JSON under exchangeOperations.
        Assert.True(p.AddExchangeOperation(op));
        Assert.Equal(700, p.gold);
        Assert.True(p.WriteJson().Array("exchangeOperations").Count == 1);
        Assert.Same(op, p.FindExchangeOperationByJson(op.ToJson()));
        // Rolling back by its JSON refunds the 300 and removes the record, so it can no longer be
        // found.
        p.RollbackExchangeOperations(new JArray { op.ToJson() });
        Assert.Equal(1000, p.gold);
        Assert.Null(p.FindExchangeOperationByJson(op.ToJson()));
        var tooDear = new ChestOperation(ExchangeOperation.GetTimestamp() + 1, ChestType.Normal, new GameCost(GameCurrency.Gold, 5000), 1, -1);
        // A 5000 gold cost exceeds the 1000 balance, so the add is refused and nothing is
        // recorded.
        Assert.False(p.AddExchangeOperation(tooDear));
        Assert.Null(p.FindExchangeOperationByJson(tooDear.ToJson()));
    }

    [Fact]
    public void ActionsAreLoggedUntilTheServerTakesThem()
    {
        var p = Fresh();
        int cookie;
        // Dumping and clearing first empties earlier entries, so only this test's actions remain.
        p.LogDump(out cookie);
        p.LogDumpClear(cookie);
        p.LogAction("test.one", new JObject { { "n", 1 } });
        var dump = p.LogDump(out cookie);
        p.LogAction("test.two", new JObject { { "n", 2 } });
        Assert.Contains("test.one", dump);
        // The cookie marks how far the dump reached: test.two was logged after it, so clearing
        // drops test.one and keeps test.two.
        p.LogDumpClear(cookie);
        var rest = p.LogDump(out cookie);
        Assert.Contains("test.two", rest);
        Assert.DoesNotContain("test.one", rest);
    }
}
