/*
 * Drives the adventure map through simulated input. Open resets the engine host, registers the
 * adventure scene to instantiate the map prefab, starts a new game and loads the scene. Tap
 * touches a node's screen position and waits for the hero to walk. The test checks that cancelling
 * the battle popup returns the hero to the previous node without errors.
 */
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class WorldMapTests
{
    // A new game, then the adventure scene as the city's adventure button opens it.
    static WorldMap Open()
    {
        EngineHost.Reset();
        EngineHost.dataPath = TestData.Folder;
        // Loader.LoadLevel below finds the scene by this name.
        EngineHost.RegisterScene("adventure", () => Object.Instantiate(Resources.Load<GameObject>("World/AdventureWorldMap")));
        var p = Player.current;
        Drive(p.Logout(RemoveMode.SaveCacheDelete));
        Drive(p.Login(null, null));
        Loader.LoadLevel("adventure");
        // Ten frames let the loaded scene start up before WorldMap.current is read.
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
        // 300 frames give the hero time to reach the node.
        EngineHost.Frames(300);
    }

    [Fact]
    public void ACancelledBattleStartPopupSendsTheHeroBackToTheNodeItCameFrom()
    {
        var map = Open();
        Assert.Equal("1", map.hero.node.name);

        Tap(map, "2");
        Assert.Equal("2", map.hero.node.name);
        var popup = Object.FindObjectOfType<BattleStartPopup>();
        // The hero's node is already written to the player's data on arrival, before the popup is
        // answered.
        Assert.Equal("2", Player.current.worldMapData.String("hero"));

        popup.onCancel();
        EngineHost.Frames(300);
        Assert.Equal("1", map.hero.node.name);
        Assert.Empty(EngineHost.errors);
    }
}
