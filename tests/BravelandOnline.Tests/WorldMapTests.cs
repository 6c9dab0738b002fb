using System.Collections;
using System.IO;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class WorldMapTests
{
    // A new game, then the adventure scene as the city's adventure button opens it.
    static WorldMap Open(JObject notification = null)
    {
        EngineHost.Reset();
        EngineHost.dataPath = TestData.Folder;
        EngineHost.RegisterScene("adventure", () => Object.Instantiate(Resources.Load<GameObject>("World/AdventureWorldMap")));
        var p = Player.current;
        Drive(p.Logout(RemoveMode.SaveCacheDelete));
        Drive(p.Login(null, null));
        if (notification != null)
            WorldMap.NotifyEvent("2", "Battle", notification);
        Loader.LoadLevel("adventure");
        EngineHost.Frames(10);
        return WorldMap.current;
    }

    static void Drive(IEnumerator e)
    {
        for (int i = 0; i < 1000 && e.MoveNext(); i++)
            EngineHost.Frame();
    }

    // A touch down and up on the node, fed through Input, then time for the hero to walk.
    static void Tap(WorldMap map, string node)
    {
        var screen = Camera.main.WorldToScreenPoint(map.FindNode(node).transform.position);
        EngineHost.Touch(1, TouchPhase.Began, screen);
        EngineHost.Frame();
        EngineHost.Touch(1, TouchPhase.Ended, screen);
        EngineHost.Frames(300);
    }

    [Fact]
    public void TappingTheBattleNodeWalksTheHeroThereAndOpensItsBattleStartPopup()
    {
        var map = Open();
        Assert.Equal("1", map.hero.node.name);

        Tap(map, "3");
        Assert.Equal("1", map.hero.node.name);
        Assert.Null(Object.FindObjectOfType<BattleStartPopup>());

        Tap(map, "2");
        Assert.Equal("2", map.hero.node.name);
        var popup = Object.FindObjectOfType<BattleStartPopup>();
        Assert.NotNull(popup);
        Assert.IsType<CampaignBattleConfiguration>(popup.battleConfig);
        Assert.Equal("2", popup.battleConfig.nodeName);
        Assert.Equal("battle.knights.1", popup.battleConfig.scene);
        Assert.Equal("2", Player.current.worldMapData.String("hero"));

        popup.onCancel();
        EngineHost.Frames(300);
        Assert.Equal("1", map.hero.node.name);
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void AWonBattleOpensTheRoadOnAndTheHeroWalksPastItsNodeToTheNext()
    {
        var map = Open(new JObject { { "win", true } });
        var data = Player.current.worldMapData;
        Assert.False(data.Object("nodes").Object("2").Object("events").Object("Battle").Bool("enabled", true));
        Assert.True(map.FindNode("3").isEnabled);

        Tap(map, "3");
        Assert.Equal("3", map.hero.node.name);
        Assert.Equal("2", data.String("heroFrom"));
        Assert.Equal("battle.knights.2", Object.FindObjectOfType<BattleStartPopup>().battleConfig.scene);
        Assert.Empty(EngineHost.errors);
    }
}
