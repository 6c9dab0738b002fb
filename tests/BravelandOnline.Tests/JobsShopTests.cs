using System;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using Xunit;

// The shop's jobs as a player does them, from the city: chests, the army's refill, diamonds and gold, offers, parcels.
public class JobsShopTests : IDisposable
{
	readonly GameSession _game = new GameSession();

	public void Dispose()
	{
		_game.Dispose();
	}

	// The city at a level, its autosave done.
	void EnterAt(int level)
	{
		_game.Enter();
		_game.ReachLevel(level);
		_game.Run("frames 60");
	}

	[Fact]
	public void FreeChestOfTheArmyShopGivesItsGoldShownCardByCard()
	{
		EnterAt(3);
		var player = Player.current;
		int gold = player.gold;

		_game.Run("tap main/armyButton");
		Assert.Contains("Count \"x1\"", _game.Run("screen"));
		_game.Run("tap Shop2Popup(Clone)/ChestFree/Button");
		_game.Run("tap Shop2ChestResultPopup(Clone)/Slots/Shop2ChestResultLockedSlot(Clone)");
		_game.Run("frames 30");
		var shown = _game.Run("screen");
		Assert.Contains("Comment \"+100\"", shown);
		Assert.Contains("Timer \"3:59:", shown);
		Assert.Equal(gold + 100, player.gold);
		Assert.Equal(0, player.chestFree.count);

		_game.Run("tap Shop2ChestResultPopup(Clone)/Ok");
		Assert.DoesNotContain("Shop2ChestResultPopup", _game.Run("screen"));
		Assert.Empty(EngineHost.errors);
	}
}
