/*
 * Tests that play the world map's jobs from the city through a GameSession: the adventure map's
 * nodes, its shop, campaign and dungeon battles, challenges, the auto battle and the squad. Most
 * tests call ToMap first, which enters at a level, seeds Unity's random generator, can write a
 * dungeon state into the world map data, and opens the adventure scene. Battles are then played
 * either by the AI (AutoBattle) or tap by tap with UserMove. Both end through EndBattle, which
 * brings the player back to the adventure scene. Results are read from the returned screen text,
 * from Player.current and its worldMapData, and from the live scene objects. Each test ends by
 * checking that EngineHost.errors is empty.
 */
using System;
using System.Linq;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// The world map's jobs as a player does them, from the city: the adventure map, its shop, campaign battles, dungeons,
// challenges, the auto battle and the squad.
public class JobsMapTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test has its own session,
    /// and Dispose ends it.
    /// </summary>
    readonly GameSession _game = new GameSession();

    public void Dispose()
    {
        _game.Dispose();
    }

    // From the city (at a level) to the adventure map, the dungeon's state as given.
    void ToMap(int level = 1, JObject dungeon = null)
    {
        _game.Enter();
        _game.ReachLevel(level);
        // A fixed seed makes the random draws repeat from run to run, such as the fishing catch
        // and the limited dungeon's squads.
        Random.InitState(3);
        if (dungeon != null)
            Player.current.worldMapData.EnsureObject("nodes").EnsureObject("dungeon").EnsureObject("events")["Dungeon"] = dungeon;
        _game.Play("frames 60", "main/adventuresButton");
        // A wrong or failed tap on the adventure button shows up here as the wrong scene.
        Assert.Equal("adventure", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Reads the same nodes/dungeon/events/Dungeon object that ToMap writes, as it stands after the
    /// test's taps.
    /// </summary>
    JObject DungeonEvent => Player.current.worldMapData.Object("nodes").Object("dungeon").Object("events").Object("Dungeon");

    // The battle played by the AI for the user after a tap on the auto button, to the end popup's OK.
    string AutoBattle()
    {
        _game.Play("BattleScene/UI/aiBattleButton");
        // The end popup is checked for between runs of 100 frames, up to 100 runs (10000 frames).
        // A battle still going on then goes to EndBattle anyway.
        for (int i = 0; i < 100 && !Object.FindObjectOfType<BattleEndPopup>(); i++)
            _game.Run("frames 100");
        return EndBattle();
    }

    string EndBattle()
    {
        // The screen is taken before OK is tapped, so the returned text holds the end popup's
        // title and rewards.
        var shown = _game.Play("frames 200");
        _game.Play("BattleEndPopup(Clone)/OkButton", "frames 200");
        Assert.Equal("adventure", SceneManager.GetActiveScene().name);
        return shown;
    }

    // The user's move: a shot or blow at the first enemy when in reach, else a step towards it, else a defence.
    internal static string UserMove(BattleScene scene)
    {
        // The first living enemy is always the target.
        var target = scene.cpuPlayer.aliveArmy.First();
        // A tile of type Action means the target can be hit from where the unit stands, so the
        // enemy itself is tapped.
        if (scene.map[target.tile.tileX, target.tile.tileY].type == BattleTileType.Action)
            return "BattleScene/Right/" + target.name;
        var tiles = scene.field.transform;
        // Of the field tiles the unit can move to (Move or MoveLast), the one nearest the target
        // by GetDistance is taken. A null result means no move is possible.
        var step = Enumerable.Range(0, tiles.childCount).Select(i => tiles.GetChild(i).GetComponent<FieldTile>())
            .Where(t => scene.map[t.tileX, t.tileY].type == BattleTileType.Move || scene.map[t.tileX, t.tileY].type == BattleTileType.MoveLast)
            .OrderBy(t => scene.GetDistance(t.index, target.tile.index)).FirstOrDefault();
        if (step == null)
            return "BattleScene/UI/defenseButton";
        // The session names repeated clones by position: the first child has no suffix and the
        // child at index n is "#n+1". For example, index 3 gives "FieldTile(Clone)#4".
        int n = Enumerable.Range(0, tiles.childCount).First(i => tiles.GetChild(i) == step.transform);
        return "BattleScene/Field/FieldTile(Clone)" + (n == 0 ? "" : "#" + (n + 1));
    }

    [Fact]
    public void J10_ACoolingDungeonShowsItsTimeAndOpensForDiamonds()
    {
        // The dungeon is cleared and locked for 60 more minutes.
        ToMap(dungeon: new JObject { { "cleared", true }, { "unlockTime", DateTime.UtcNow.AddMinutes(60) } });
        var shown = _game.Play("AdventureWorldMap/Nodes/dungeon", "frames 300");
        Assert.Contains("title \"Wait\"", shown);
        // Some time passes before the popup is read, so the timer already shows 59 minutes.
        Assert.Contains("text \"59:", shown);
        // "3" is the diamond price to open the dungeon early. Paying it takes the balance from 20
        // to 17.
        Assert.Contains("label \"3\"", shown);

        shown = _game.Play("NodeEventCooldownPopup(Clone)/closeButton", "frames 300");
        Assert.DoesNotContain("NodeEventCooldownPopup(Clone)", shown);
        // Closing the cooldown popup leaves the hero on node "1".
        Assert.Equal("1", Player.current.worldMapData.String("hero"));

        _game.Play("AdventureWorldMap/Nodes/dungeon", "frames 300", "NodeEventCooldownPopup(Clone)/button");
        shown = _game.Play("PromptPopup(Clone)/_yesButton", "frames 100");
        Assert.Equal(17, Player.current.diamonds);
        Assert.Contains("BattleStartPopup(Clone)", shown);
        // Paying removes the unlock time, and the battle start popup opens.
        Assert.False(DungeonEvent.ContainsKey("unlockTime"));
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void J11_AnAdventureShopSellsAnArcherForGold()
    {
        ToMap();
        // The shop offers 10 more archers, and the player has 15 of a cap of 75.
        var shown = _game.Play("AdventureWorldMap/Nodes/1_7_1_shop", "frames 300");
        Assert.Contains("available \"x10\"", shown);
        Assert.Contains("count \"15/75\"", shown);

        // One tap on the second slot buys one archer for 100 gold: gold goes 1000 to 900, the
        // count 15 to 16, and the stock 10 to 9.
        shown = _game.Play("CreaturesShopPopup(Clone)/slots/CreaturesShopUnitSlot(Clone)#2");
        Assert.Contains("available \"x9\"", shown);
        Assert.Contains("count \"16/75\"", shown);
        Assert.Equal(900, Player.current.gold);
        Assert.Equal(16, Player.current.GetAvaliableUnit("Archer").amount);

        _game.Play("CreaturesShopPopup(Clone)/closeButton", "frames 60");
        var sold = Player.current.worldMapData.Object("nodes").Object("1_7_1_shop").Object("events").Object("Shop").Object("creatureShopEvent").Array("array");
        // The second slot's stock is kept at index 1 of the event's array, and it still holds 9
        // after the shop closes.
        Assert.Equal(9, sold[1].Int("amount"));
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void J11_ShortOfGoldTheShopOffersGold()
    {
        ToMap();
        // Spending all the gold makes the purchase fail.
        Player.current.SpendGold(Player.current.gold);
        var shown = _game.Play("AdventureWorldMap/Nodes/1_7_1_shop", "frames 300", "CreaturesShopPopup(Clone)/slots/CreaturesShopUnitSlot(Clone)#2");
        Assert.Contains("_messageLabel \"You don't have enough gold. Buy\\nsome?\"", shown);
        Assert.Contains("GoldShopPopup(Clone)", _game.Play("PromptPopup(Clone)/_yesButton"));
        // The refused purchase leaves the archer count at 15.
        Assert.Equal(15, Player.current.GetAvaliableUnit("Archer").amount);
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void J12_TheUserFightsTheCampaignBattleTapByTapAndTheRoadOpens()
    {
        ToMap();
        // Node 3's road is still closed, so tapping it does not move the hero from node "1".
        _game.Play("AdventureWorldMap/Nodes/3", "frames 300");
        Assert.Equal("1", WorldMap.current.hero.node.name);
        var shown = _game.Play("AdventureWorldMap/Nodes/2", "frames 300");
        // The 30 colored out of 150 is the army count the start popup shows.
        Assert.Contains("count \"<color=#ff9955>30</color>/150\"", shown);

        _game.Play("BattleStartPopup(Clone)/startButton", "frames 100");
        var scene = BattleScene.current;
        Assert.Equal("battle.knights.1", SceneManager.GetActiveScene().name);
        // Up to 60 user turns are played. Before each, up to 300 single frames are run until it is
        // the user's turn to give input or the battle has ended.
        for (int i = 0; i < 60 && !Object.FindObjectOfType<BattleEndPopup>(); i++)
        {
            for (int f = 0; f < 300 && !(scene.processingPlayerInput && scene.currentPlayer == scene.userPlayer) && !Object.FindObjectOfType<BattleEndPopup>(); f++)
                _game.Run("frames 1");
            // The end popup can appear during the wait, and then no move is tapped.
            if (!Object.FindObjectOfType<BattleEndPopup>())
                _game.Play(UserMove(scene));
        }
        Assert.Contains("Title \"" + RalteNex.Localization.GetMessage("BattleEnd.Victory") + "\"", EndBattle());

        var data = Player.current.worldMapData;
        // The won battle's event is disabled (read with a default of true, so a missing key fails
        // the test), and node 3 is enabled.
        Assert.False(data.Object("nodes").Object("2").Object("events").Object("Battle").Bool("enabled", true));
        Assert.True(data.Object("nodes").Object("3").Bool("enabled"));
        Assert.True(Player.current.gold > 1000);
        _game.Play("AdventureWorldMap/Nodes/3", "frames 300");
        // Node 3 now offers the campaign's second battle.
        Assert.Equal("battle.knights.2", Object.FindObjectOfType<BattleStartPopup>().battleConfig.scene);
        Assert.Empty(EngineHost.errors);
    }

    // From level 5 the Knights' start spell is learned: the first campaign battle's spell tutorial shows the spells
    // button, the spell and the enemy to tap, and the spell strikes it.
    [Fact]
    public void J12_ASpellIsCastOnAnEnemyInACampaignBattle()
    {
        ToMap(5);
        _game.Play("AdventureWorldMap/Nodes/2", "frames 300", "BattleStartPopup(Clone)/startButton", "frames 300");
        var scene = BattleScene.current;
        // At level 5 the battle opens on the user's turn, which the spell tutorial needs.
        Assert.True(scene.processingPlayerInput && scene.currentPlayer == scene.userPlayer);
        // The rage button is tapped three times, each followed by 60 frames. After the third tap,
        // the spell slot "#2" is shown as a button along with the tutorial step.
        _game.Play("BattleScene/UI/rageButton", "frames 60", "BattleScene/UI/rageButton", "frames 60");
        var shown = _game.Play("BattleScene/UI/rageButton", "frames 60");
        Assert.Contains("SpellsCastNewSlot(Clone)#2 [button]", shown);
        Assert.True(JobsCityTests.Shows(shown, "Tutorial.Spells.4Knights"));
        _game.Play("TutorialMessageWait(Clone)", "frames 60");

        var skeletons = scene.cpuPlayer.aliveArmy.First();
        // The runes and the first enemy squad's count are saved before the cast so the spell's
        // cost and damage can be measured.
        int runes = scene.userPlayer.runes, count = skeletons.count;
        shown = _game.Play("SpellsCastNewPopup(Clone)/Slots/SpellsCastNewSlot(Clone)#2", "frames 60");
        Assert.True(JobsCityTests.Shows(shown, "Tutorial.Spells.6Knights"));
        _game.Play("BattleScene/Right/Skeleton", "frames 200");
        // The spell costs 3 runes, and the skeleton squad loses creatures.
        Assert.Equal(runes - 3, scene.userPlayer.runes);
        Assert.True(skeletons.count < count);
        Assert.True(Player.current.variables.Bool("tutorial_spells"));
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void J13_AClearedDungeonIsWonForDiamondsWithoutAFight()
    {
        ToMap(dungeon: new JObject { { "cleared", true } });
        var shown = _game.Play("AdventureWorldMap/Nodes/dungeon", "frames 300", "BattleStartPopup(Clone)/autoButton");
        Assert.Contains("chance \"100%\"", shown);
        // The cost is read from the text after "AutoBattlePopup(Clone)", between `cost "` and the
        // next quote. For example, `cost "5"` gives 5.
        int cost = int.Parse(shown.Split("AutoBattlePopup(Clone)")[1].Split("cost \"")[1].Split('"')[0]);
        // The same cost must also show before the auto battle popup, on the start popup.
        Assert.Contains("cost \"" + cost + "\"", shown.Split("AutoBattlePopup(Clone)")[0]);

        shown = _game.Play("AutoBattlePopup(Clone)/startButton", "frames 300");
        // Diamonds are 20 less the cost, and the dungeon is won without a battle scene.
        Assert.Equal(20 - cost, Player.current.diamonds);
        Assert.True(Player.current.gold > 1000);
        // The alert names the gold gained, which is the gold above the starting 1000.
        Assert.Contains("\\n+" + (Player.current.gold - 1000) + " gold\\n", shown.Split("AlertPopup(Clone)")[1]);
        // One win is counted, and the hero stays on node "1".
        Assert.Equal(1, DungeonEvent.Int("countWin"));
        Assert.Equal("1", Player.current.worldMapData.String("hero"));
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void J14_ADungeonBattleWonOnAutoClearsItAndCoolsItDown()
    {
        ToMap();
        var shown = _game.Play("AdventureWorldMap/Nodes/dungeon", "frames 300");
        // An uncleared dungeon has its auto button disabled, so the battle is started and then
        // handed to the AI.
        Assert.Contains("autoButton [button disabled]", shown);
        _game.Play("BattleStartPopup(Clone)/startButton", "frames 100");
        Assert.Equal("battle.knights.1", SceneManager.GetActiveScene().name);
        Assert.NotEmpty(BattleScene.current.cpuPlayer.totalArmy);

        Assert.Contains("Title \"" + RalteNex.Localization.GetMessage("BattleEnd.Victory") + "\"", AutoBattle());
        Assert.True(DungeonEvent.Bool("cleared"));
        // Winning clears the dungeon and locks it for about an hour: the unlock time must be more
        // than 59 minutes ahead.
        Assert.True(DungeonEvent.DateTimeUtc("unlockTime") > DateTime.UtcNow.AddMinutes(59));
        Assert.Equal("1", Player.current.worldMapData.String("hero"));
        Assert.Empty(EngineHost.errors);
    }

    // Each kind's own rule, from its node to the battle it starts (or the refusal).
    [Theory]
    [InlineData("dungeon_limited", "DungeonLimitedBattleStartPopup", "")]
    [InlineData("dungeon_survival", "DungeonSurvivalBattleStartPopup", "Peasant,Archer")]
    [InlineData("dungeon_random", "RandomDungeonBattleStartPopup", "Archer")]
    [InlineData("dungeon_restricted", "RestrictedSquadDungeonBattleStartPopup", "Peasant")]
    [InlineData("dungeon_faction", "FactionDungeonBattleStartPopup", "Peasant,Archer")]
    public void J14_EachDungeonKindStartsItsOwnBattle(string node, string popup, string squad)
    {
        ToMap();
        var shown = _game.Play("AdventureWorldMap/Nodes/" + node, "frames 300", popup + "(Clone)/startButton", "frames 100");
        if (squad == "")
        {
            // Only the message text before its first placeholder "{" is compared.
            Assert.Contains("_messageLabel \"" + RalteNex.Localization.GetMessage("DungeonLimitedBattleStartPopup.AddSpecies").Split('{')[0], shown);
            Assert.Equal("adventure", SceneManager.GetActiveScene().name);
        }
        else
        {
            var scene = BattleScene.current;
            Assert.Equal(squad, string.Join(",", scene.userPlayer.totalArmy.Select(s => s.name)));
            if (node == "dungeon_survival")
                Assert.Equal(2, scene.cpuPlayer.totalArmy.Count);
        }
        Assert.Empty(EngineHost.errors);
    }

    // From level 4 the rogues' and orcs' warriors stand in the army: the limited dungeon draws four warrior squads at
    // random from them and is won.
    [Fact]
    public void J14_TheLimitedDungeonIsWonWithARandomSquadOfWarriors()
    {
        ToMap(4);
        var shown = _game.Play("AdventureWorldMap/Nodes/dungeon_limited", "frames 300", "DungeonLimitedBattleStartPopup(Clone)/startButton", "frames 30");
        // Only the first 20 characters of the message are compared, so its later part may differ.
        Assert.Contains("_messageLabel \"" + RalteNex.Localization.GetMessage("DungeonLimitedBattleStartPopup.GenerateRandSquad").Substring(0, 20), shown);
        _game.Play("PromptPopup(Clone)/_yesButton", "frames 100");
        Assert.Equal("battle.knights.limited", SceneManager.GetActiveScene().name);
        var army = BattleScene.current.userPlayer.totalArmy;
        // Exactly four squads are warriors, and one of them is a Peon or a Goblin.
        Assert.Equal(4, army.Count(s => s.creature.metadata.profession == CreatureProfession.Warrior));
        Assert.Contains(army, s => s.name == "Peon" || s.name == "Goblin");

        Assert.Contains("Title \"" + RalteNex.Localization.GetMessage("BattleEnd.Victory") + "\"", AutoBattle());
        Assert.True(Player.current.worldMapData.Object("nodes").Object("dungeon_limited").Object("events").Object("DungeonLimited").Bool("cleared"));
        Assert.Empty(EngineHost.errors);
    }

    // The player buys peasants and archers in the adventure shop, wins the treasure challenge's five battles (a wulf
    // leads the first) and opens its chest.
    [Fact]
    public void J15_TheTreasureChallengesFiveBattlesWonOpenItsChest()
    {
        ToMap();
        Player.current.AddGold(2000);
        _game.Play("AdventureWorldMap/Nodes/1_7_1_shop", "frames 300");
        // The first 10 taps buy archers from slot "#2" and the other 20 buy peasants from the
        // first slot. Archers go 15 to 25, and peasants end at 50, so 30 were there before. The
        // added 2000 gold pays for it.
        for (int i = 0; i < 30; i++)
            _game.Play("CreaturesShopPopup(Clone)/slots/CreaturesShopUnitSlot(Clone)" + (i < 10 ? "#2" : ""));
        _game.Play("CreaturesShopPopup(Clone)/closeButton", "frames 300");
        Assert.Equal(25, Player.current.GetAvaliableUnit("Archer").amount);
        Assert.Equal(50, Player.current.GetAvaliableUnit("Peasant").amount);

        var treasure = "AdventureWorldMap/Nodes/challenge_treasure";
        var shown = _game.Play(treasure, "frames 300");
        // Splitting on "slotPrototype(Clone)" gives one more part than there are matches, so 5
        // means five battle slots.
        Assert.Equal(5, shown.Split("slotPrototype(Clone)").Length - 1);
        var bosses = new[] { "Wulf", "GoblinYoung", "Ghost", "Smith", "Golem" };
        for (int battle = 0; battle < 5; battle++)
        {
            if (battle > 0)
                _game.Play("AdventureWorldMap/Nodes/1", "frames 300", treasure, "frames 300");
            _game.Play("ChallengeTreasureBattleStartPopup(Clone)/startButton", "frames 100");
            // Each battle is led by the boss listed at its index, from Wulf to Golem.
            Assert.Equal(bosses[battle], BattleScene.current.cpuPlayer.totalArmy.First().name);
            Assert.True(AutoBattle().Contains("Title \"" + RalteNex.Localization.GetMessage("BattleEnd.Victory") + "\""), "battle " + battle);
        }
        shown = _game.Play("frames 300");
        Assert.Contains("RewardPopup(Clone)", shown);
        Assert.Contains("Shop2ChestResultPopup(Clone)", _game.Play("RewardPopup(Clone)/Ok", "frames 100"));
        // Opening the chest disables the challenge's event.
        Assert.False(WorldMap.current.FindEvent("challenge_treasure", "ChallengeTreasure").isEnabled);
        Assert.Empty(EngineHost.errors);
    }

    // A new player's squad starts the battle; a squad emptied can't be closed or taken into a battle.
    [Fact]
    public void J30_TheSquadIsPickedInTheArmyScreenAndAnEmptyOneIsRefused()
    {
        _game.Enter();
        _game.ReachLevel(3);
        // This test enters the city at level 3 without ToMap. It opens the army screen and picks
        // squad 0, then squad 1, which is empty.
        _game.Play("frames 60", "main/armyButton", "Shop2Popup(Clone)/ArmySelect");
        var shown = _game.Play("ArmySelectPopup(Clone)/Squad0", "ArmySelectPopup(Clone)/Squad1", "ArmySelectPopup(Clone)/closeButton");
        // The screen text holds line breaks as a backslash and n, so they are turned into spaces
        // before the message is compared.
        Assert.Contains("_messageLabel \"" + RalteNex.Localization.GetMessage("ArmySelectPopup.EmptyPreset") + "\"", shown.Replace("\\n", " "));
        // With the empty squad picked, no unit is counted.
        Assert.Equal(0, Player.current.GetPickedUnitCount());

        shown = _game.Play("AlertPopup(Clone)/okButton", "ArmySelectPopup(Clone)/Unit1");
        // Tapping Unit1 adds 15 archers of the squad's 100 places.
        Assert.Contains("count \"<color=#ff9955>15</color>/100\"", shown);
        _game.Play("ArmySelectPopup(Clone)/closeButton", "main/adventuresButton", "AdventureWorldMap/Nodes/2", "frames 300");
        var popup = Object.FindObjectOfType<BattleStartPopup>();
        // The start popup's first player slot holds the archers picked in the army screen.
        Assert.True(popup.battleConfig.GetPlayerSlot(0, out var slot));
        Assert.Equal("Archer", slot.creature.className);

        // The right button moves the start popup to preset page 2, which is empty, so the start is
        // refused and the scene stays adventure.
        shown = _game.Play("BattleStartPopup(Clone)/playerPanel/BattleStartPanel5(Clone)/rightButton", "BattleStartPopup(Clone)/startButton");
        Assert.Contains("presetPage \"2\"", shown);
        Assert.Contains("_messageLabel \"" + RalteNex.Localization.GetMessage("ArmySelectPopup.EmptyPreset") + "\"", shown.Replace("\\n", " "));
        Assert.Equal("adventure", SceneManager.GetActiveScene().name);
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void J15_TheHeroChallengeIsFoughtWithTheRoguesArmyAndCleared()
    {
        ToMap();
        _game.Play("AdventureWorldMap/Nodes/challenge_hero", "frames 300", "ChallengeHeroBattleStartPopup(Clone)/startButton", "frames 100");
        var scene = BattleScene.current;
        Assert.Equal("battle.knights.hero", SceneManager.GetActiveScene().name);
        // The challenge sets the user's army itself, the five rogues in this order, against three
        // enemy squads.
        Assert.Equal("Bandit,PirateGirl,ArcherBandit,ThiefKing,WulfLeader", string.Join(",", scene.userPlayer.totalArmy.Select(s => s.name)));
        Assert.Equal(3, scene.cpuPlayer.totalArmy.Count);

        Assert.Contains("Title \"" + RalteNex.Localization.GetMessage("BattleEnd.Victory") + "\"", AutoBattle());
        var e = Player.current.worldMapData.Object("nodes").Object("challenge_hero").Object("events").Object("ChallengeHero");
        // One auto win counts once and clears the challenge.
        Assert.Equal(1, e.Int("countWin"));
        Assert.True(e.Bool("cleared"));
        Assert.Empty(EngineHost.errors);
    }

    // The map's city button leads back to the city, and the map opens again where the hero stood.
    [Fact]
    public void J10_TheMapLeadsBackToTheCity()
    {
        ToMap();
        _game.Play("AdventureWorldMap/Nodes/fork", "frames 300", "AdventureWorldMap/Nodes/fork_left", "frames 300");
        // The "tap" prefix is written out here, unlike the other paths given to Play.
        _game.Play("tap AdventureWorldMap/Main Camera/CityButton", "frames 60");
        Assert.Equal("main", SceneManager.GetActiveScene().name);

        _game.Play("main/adventuresButton");
        Assert.Equal("adventure", SceneManager.GetActiveScene().name);
        // The hero's node survives the trip to the city, so the map reopens with the hero at
        // fork_left.
        Assert.Equal("fork_left", WorldMap.current.hero.node.name);
        Assert.Empty(EngineHost.errors);
    }

    // The prison's guard speaks, asks his price and frees the prisoners for it; the hero steps back off the node.
    [Fact]
    public void J10_ThePrisonGuardIsPaidAndThePrisonersJoin()
    {
        ToMap();
        Assert.Contains("Text \"Halt!", _game.Play("AdventureWorldMap/Nodes/prison", "frames 300"));
        // Two taps on the chat lead to the guard's price prompt.
        var shown = _game.Play("Chat(Clone)", "frames 100", "Chat(Clone)", "frames 100");
        Assert.Contains("_messageLabel \"Pay the guard 200 gold", shown);

        shown = _game.Play("PromptPopup(Clone)/_yesButton", "frames 100");
        Assert.Contains("Shop2ChestResultPopup(Clone)", shown);
        // Paying 200 gold leaves 800, and the prison chest gets an unlock time in the future.
        Assert.Equal(800, Player.current.gold);
        Assert.True(Player.current.chestPrison.unlockTimeUtc > DateTime.UtcNow);

        _game.Play("Shop2ChestResultPopup(Clone)/Slots/Shop2ChestResultLockedSlot(Clone)", "frames 30", "Shop2ChestResultPopup(Clone)/Ok", "frames 300");
        // After the chest popup closes, the hero is back on node "1".
        Assert.Equal("1", WorldMap.current.hero.node.name);
        Assert.Empty(EngineHost.errors);
    }

    // Fishing asks first, then the catch (a resource at level 1 with this seed) is the player's and the spot cools down.
    [Fact]
    public void J10_FishingCatchesAResourceAndTheSpotCoolsDown()
    {
        ToMap();
        Assert.Contains("_messageLabel \"Rest by the water and fish?", _game.Play("AdventureWorldMap/Nodes/fish", "frames 300"));
        var shown = _game.Play("PromptPopup(Clone)/_yesButton", "frames 100");
        Assert.Contains("_title \"A catch!\"", shown);
        // With seed 3 at level 1, the catch is one cloth.
        Assert.Equal(1, Player.current.GetItemResource("cloth"));
        // The spot is locked for more than five hours.
        Assert.True(((FishEvent)WorldMap.current.FindEvent("fish", "Fish")).unlockTimeUtc > DateTime.UtcNow.AddHours(5));

        _game.Play("InfoPopup(Clone)/_okButton", "frames 300");
        Assert.Equal("1", WorldMap.current.hero.node.name);
        Assert.Empty(EngineHost.errors);
    }

    // At a fork the road tapped is taken and the other closes for good.
    [Fact]
    public void J10_AtAForkTheRoadTakenClosesTheOther()
    {
        ToMap();
        _game.Play("AdventureWorldMap/Nodes/fork", "frames 300", "AdventureWorldMap/Nodes/fork_left", "frames 300");
        Assert.Equal("fork_left", WorldMap.current.hero.node.name);
        // The other road is disabled (read with a default of true, so a missing key fails the
        // test), and tapping it leaves the hero where it is.
        Assert.False(Player.current.worldMapData.Object("nodes").Object("fork_right").Bool("enabled", true));

        _game.Play("AdventureWorldMap/Nodes/fork_right", "frames 300");
        Assert.Equal("fork_left", WorldMap.current.hero.node.name);
        Assert.Empty(EngineHost.errors);
    }

    // A story dialog: the peasant's talk, a tap a line, then the road to his village is open.
    [Fact]
    public void J10_ThePeasantsTalkOpensTheRoadToHisVillage()
    {
        ToMap();
        Assert.Contains("Text \"A peasant!", _game.Play("AdventureWorldMap/Nodes/peon", "frames 300"));
        Assert.Contains("Text \"Where is", _game.Play("Chat(Clone)", "frames 100"));
        Assert.Contains("Text \"Just up", _game.Play("Chat(Clone)", "frames 100"));
        // The third tap on the chat ends the dialog, and the chat is gone from the screen.
        Assert.DoesNotContain("Chat(Clone)", _game.Play("Chat(Clone)", "frames 100"));

        _game.Play("AdventureWorldMap/Nodes/peon_village", "frames 300");
        Assert.Equal("peon_village", WorldMap.current.hero.node.name);
        // The talk disables the peasant's event, and the hero can walk to the village.
        Assert.False(Player.current.worldMapData.Object("nodes").Object("peon").Object("events").Object("Peon").Bool("enabled", true));
        Assert.Empty(EngineHost.errors);
    }
}
