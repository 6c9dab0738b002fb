using System;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The hero's jobs as a player does them from the city: the hero and the items (J34), enchanting (J35), the forge
// (J36), the blessing (J37), the tavern (J38), skins (J39), the spell library (J40) and the tasks (J41).
public class JobsHeroTests : IDisposable
{
	readonly GameSession _game = new GameSession();

	public void Dispose()
	{
		_game.Dispose();
	}

	// The city at a level, its tutorials seen, as the player comes back to it from the battle that raised the level.
	void City(int level)
	{
		_game.Enter();
		_game.ReachLevel(level);
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial5", "tutorial6", "tutorial_academy", "tutorial_orcs", "tutorial_undead" })
			Player.current.variables[tutorial] = true;
		_game.Run("scene main");
		_game.Run("frames 60");
	}

	string Tap(string path)
	{
		var shown = _game.Run("tap " + path);
		Assert.DoesNotContain("no active object", shown);
		return _game.Run("frames 30") + _game.Run("screen");
	}

	[Fact]
	public void ForgeMakesASwordOfBoughtResourcesAndTheHeroTakesIt()
	{
		City(4);
		const string sword = "CraftItemsPopup(Clone)/Items/Slot0/CraftItemsPopupItem(Clone)";
		Assert.Contains("Title \"Iron sword\"", Tap("main/heroButton"));
		Tap(sword + "/Craft");
		Assert.Contains("Not enough resources.", Tap("PromptPopup(Clone)/_yesButton"));
		Tap("AlertPopup(Clone)/okButton");
		Assert.Equal(1000, Player.current.gold);

		Assert.Contains("Title \"Wood\"", Tap(sword + "/Resources/CraftItemsPopupResourceButton(Clone)"));
		Tap("ItemResourcesBuyPopup(Clone)/Buttons/Buy5");
		Tap("ItemResourcesBuyPopup(Clone)/Close");
		Tap(sword + "/Resources/CraftItemsPopupResourceButton(Clone)#2");
		Tap("ItemResourcesBuyPopup(Clone)/Buttons/Buy5");
		Tap("ItemResourcesBuyPopup(Clone)/Close");
		Assert.Equal(10, Player.current.diamonds);
		Assert.Contains("Make it for 100 gold?", Tap(sword + "/Craft"));
		Assert.Contains("Iron sword is made!", Tap("PromptPopup(Clone)/_yesButton"));
		Assert.Contains("Equip it now?", Tap("AlertPopup(Clone)/okButton"));
		var hero = Tap("PromptPopup(Clone)/_yesButton") + _game.Run("frames 30") + _game.Run("screen");

		Assert.Contains("Value \"Warriors' leadership: 490 \"", hero);
		Assert.Equal("WeaponSwordIron", Player.current.GetEquippedItem(PlayerItemSlot.Weapon).name);
		Assert.Equal(900, Player.current.gold);
		Assert.Equal(2, Player.current.GetItemResource("wood"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void HeroTakesAnItemOfItsLevelFromASlotAndShowsWhatItAdds()
	{
		City(4);
		Player.current.AddItem(Item.Find("WeaponSwordIron"));
		Player.current.AddItem(Item.Find("ArmorLeather"));
		const string item = "HeroItemsPopup(Clone)/Items/Slot0/HeroItemsPopupItem(Clone)";
		Assert.Contains("Value \"Warriors' leadership: 480 \"", Tap("main/TopBars/Hero"));
		Assert.Contains("Title \"Leather armor\"", Tap("HeroPopup(Clone)/Slots/Armor/HeroPopupSlot(Clone)"));
		Assert.Contains("The hero needs level 5 for it.", Tap(item));
		Tap("AlertPopup(Clone)/okButton");
		Tap("HeroItemsPopup(Clone)/Close");
		Assert.Null(Player.current.GetEquippedItem(PlayerItemSlot.Armor));

		Tap("HeroPopup(Clone)/Slots/Weapon/HeroPopupSlot(Clone)");
		Tap(item);
		Assert.Contains("_title \"Iron sword\"", Tap(item + "/Hint"));
		Tap("ItemInfoPopup(Clone)/_okButton");
		var hero = Tap("HeroItemsPopup(Clone)/Close");

		Assert.Contains("Value \"Warriors' leadership: 490 \"", hero);
		Assert.Equal("WeaponSwordIron", Player.current.GetEquippedItem(PlayerItemSlot.Weapon).name);
		Assert.Empty(EngineHost.errors);
	}
}
