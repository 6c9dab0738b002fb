/*
 * Tests that play the hero's jobs through a GameSession, tapping scene objects by path and
 * checking both the screen text the session returns and the state on Player.current. Each test
 * first calls City, which enters the game, raises the level, marks the tutorials as seen and loads
 * the main scene. After that, Tap is called in the order a player would press the buttons, since
 * each tap needs the popup opened by the tap before it. Every test ends by checking that
 * EngineHost.errors is empty.
 */
using System;
using System.Linq;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The hero's jobs as a player does them from the city: the hero and the items (J34), enchanting (J35), the forge
// (J36), the blessing (J37), the tavern (J38), skins (J39), the spell library (J40) and the tasks (J41).
public class JobsHeroTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance of the class for each test, so every test gets its own session
	/// and Dispose ends it after that test.
	/// </summary>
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
		// The tutorial flags are set before the main scene loads, so the city opens without them.
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial5", "tutorial6", "tutorial_academy", "tutorial_orcs", "tutorial_undead" })
			Player.current.variables[tutorial] = true;
		_game.Run("scene main");
		// Sixty frames let the city's popups and buttons appear before the first tap.
		_game.Run("frames 60");
	}

	string Tap(string path)
	{
		var shown = _game.Run("tap " + path);
		// The session's answer contains "no active object" when the path matched nothing, so a
		// wrong path fails here instead of at a later assert.
		Assert.DoesNotContain("no active object", shown);
		// Thirty frames let the tapped popup open before the screen dump is taken. The dump holds
		// the quoted labels, such as Title "Iron sword", that the tests search for.
		return _game.Run("frames 30") + _game.Run("screen");
	}

	[Fact]
	public void ForgeMakesASwordOfBoughtResourcesAndTheHeroTakesIt()
	{
		City(4);
		// At level 4 the first slot of the forge is the iron sword, and both its resource buttons
		// and its Craft button sit under this path.
		const string sword = "CraftItemsPopup(Clone)/Items/Slot0/CraftItemsPopupItem(Clone)";
		Assert.Contains("Title \"Iron sword\"", Tap("main/heroButton"));
		Tap(sword + "/Craft");
		// Without resources the yes is refused, and the gold stays at 1000, so nothing was
		// charged.
		Assert.Contains("Not enough resources.", Tap("PromptPopup(Clone)/_yesButton"));
		Tap("AlertPopup(Clone)/okButton");
		Assert.Equal(1000, Player.current.gold);

		// The two resource buttons differ by suffix: the first has none and the second is "#2".
		// This is how the session names repeated clones.
		Assert.Contains("Title \"Wood\"", Tap(sword + "/Resources/CraftItemsPopupResourceButton(Clone)"));
		Tap("ItemResourcesBuyPopup(Clone)/Buttons/Buy5");
		Tap("ItemResourcesBuyPopup(Clone)/Close");
		Tap(sword + "/Resources/CraftItemsPopupResourceButton(Clone)#2");
		Tap("ItemResourcesBuyPopup(Clone)/Buttons/Buy5");
		Tap("ItemResourcesBuyPopup(Clone)/Close");
		// The two Buy5 purchases are paid in diamonds, which leaves 10.
		Assert.Equal(10, Player.current.diamonds);
		Assert.Contains("Make it for 100 gold?", Tap(sword + "/Craft"));
		Assert.Contains("Iron sword is made!", Tap("PromptPopup(Clone)/_yesButton"));
		Assert.Contains("Equip it now?", Tap("AlertPopup(Clone)/okButton"));
		// Saying yes to equip leads to the hero popup, so more frames and a new screen dump are
		// taken to read its leadership.
		var hero = Tap("PromptPopup(Clone)/_yesButton") + _game.Run("frames 30") + _game.Run("screen");

		// The value is 450 without the sword (see the slot test below), so the iron sword adds 10.
		Assert.Contains("Value \"Warriors' leadership: 460 \"", hero);
		Assert.Equal("WeaponSwordIron", Player.current.GetEquippedItem(PlayerItemSlot.Weapon).name);
		// Gold is 1000 less the 100 for the craft, which gives 900. Of the five wood bought, two
		// are left after the sword is made.
		Assert.Equal(900, Player.current.gold);
		Assert.Equal(2, Player.current.GetItemResource("wood"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void ForgeMakesAnAmuletAtTheServerOfTwoOfItsResourcesAndTheHeroWearsIt()
	{
		City(4);
		// Three of each resource gives nine units in all.
		foreach (var resource in new[] { "wood", "iron", "leather" })
			Player.current.AddItemResource(new ItemResource(resource, 3));
		const string amulet = "CraftItemsPopup(Clone)/Items/Slot0/CraftItemsPopupItem(Clone)";
		Tap("main/heroButton");
		Assert.Contains("Title \"Wooden amulet\"", Tap("CraftItemsPopup(Clone)/Tabs/Amulets"));
		Assert.Contains("Make it for 50 gold?", Tap(amulet + "/Craft"));
		Tap("PromptPopup(Clone)/_yesButton");
		// The amulet's result appears only after 600 frames, much longer than Tap's 30, so the
		// session is run directly here.
		Assert.Contains("You made Wooden amulet\\nof wisdom.", _game.Run("frames 600") + _game.Run("screen"));
		Assert.Contains("_title \"Wooden amulet of wisdom\"", Tap("CraftAmuletInfoPopup(Clone)/_okButton"));
		Assert.Contains("Equip it now?", Tap("ItemAccessoryInfoPopup(Clone)/_okButton"));
		var hero = Tap("PromptPopup(Clone)/_yesButton");

		Assert.Contains("Value \"Mages' leadership: 455 \"", hero);
		Assert.Equal("AmuletWisdom", Player.current.GetEquippedItem(PlayerItemSlot.Amulet).name);
		// Gold is 1000 less 50, which gives 950. Four of the nine resource units were used, so
		// five are left.
		Assert.Equal(950, Player.current.gold);
		Assert.Equal(5, Player.current.GetItemResource("wood") + Player.current.GetItemResource("iron") + Player.current.GetItemResource("leather"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void ForgeHelpTellsHowManyAmuletsOfAKindMakeTheNextKind()
	{
		City(4);
		Tap("main/heroButton");
		Tap("CraftItemsPopup(Clone)/Tabs/Amulets");
		// The help text is checked against Tables.CountAmuletForUpgrade, so the test follows that
		// table value.
		Assert.Contains("of its kind: " + Tables.CountAmuletForUpgrade + " of a kind", Tap("CraftItemsPopup(Clone)/Help"));
		Assert.DoesNotContain("InformationAmuletPopup", Tap("InformationAmuletPopup(Clone)/Close"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void HeroTakesAnItemOfItsLevelFromASlotAndShowsWhatItAdds()
	{
		City(4);
		// The items are added to the player directly rather than made at the forge.
		Player.current.AddItem(Item.Find("WeaponSwordIron"));
		Player.current.AddItem(Item.Find("ArmorLeather"));
		const string item = "HeroItemsPopup(Clone)/Items/Slot0/HeroItemsPopupItem(Clone)";
		Assert.Contains("Value \"Warriors' leadership: 450 \"", Tap("main/TopBars/Hero"));
		Assert.Contains("Title \"Leather armor\"", Tap("HeroPopup(Clone)/Slots/Armor/HeroPopupSlot(Clone)"));
		// Leather armor needs hero level 5, and the hero is at 4, so the item is refused and the
		// armor slot stays empty.
		Assert.Contains("The hero needs level 5 for it.", Tap(item));
		Tap("AlertPopup(Clone)/okButton");
		Tap("HeroItemsPopup(Clone)/Close");
		Assert.Null(Player.current.GetEquippedItem(PlayerItemSlot.Armor));

		Tap("HeroPopup(Clone)/Slots/Weapon/HeroPopupSlot(Clone)");
		Tap(item);
		// The Hint button opens the item's info popup. Its OK closes it, and the sword stays
		// equipped.
		Assert.Contains("_title \"Iron sword\"", Tap(item + "/Hint"));
		Tap("ItemInfoPopup(Clone)/_okButton");
		var hero = Tap("HeroItemsPopup(Clone)/Close");

		Assert.Contains("Value \"Warriors' leadership: 460 \"", hero);
		Assert.Equal("WeaponSwordIron", Player.current.GetEquippedItem(PlayerItemSlot.Weapon).name);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void ServerEnchantsAnItemForGoldAndTheNextStepIsRefusedShortOfGold()
	{
		City(4);
		Player.current.AddItem(Item.Find("WeaponSwordRed"));
		Tap("main/TopBars/Hero");
		Tap("HeroPopup(Clone)/Slots/Weapon/HeroPopupSlot(Clone)");
		// The price on the enchant popup is 1000 gold, which is all the gold the player has.
		Assert.Contains("Value \"1000\"", Tap("HeroItemsPopup(Clone)/Items/Slot0/HeroItemsPopupItem(Clone)/Upgrade"));
		var enchanted = Tap("HeroItemsEnchantPopup(Clone)/Content/gold");

		Assert.Contains("Success!", enchanted);
		Assert.Contains("Red sword is enchanted.", enchanted);
		Assert.Equal(1, Player.current.GetItem(Item.Find("WeaponSwordRed")).level);
		// After the 1000 is paid, the gold is 0, so the second enchant is refused and the level
		// stays at 1.
		Assert.Equal(0, Player.current.gold);
		Tap("InfoPopup(Clone)/_okButton");
		Assert.Contains("Comment \"<color=#3b1803b3>Enchanted 1 of 5</color>\"", _game.Run("screen"));
		Assert.Contains("You don't have enough gold. Buy\\nsome?", Tap("HeroItemsEnchantPopup(Clone)/Content/gold"));
		Assert.Equal(1, Player.current.GetItem(Item.Find("WeaponSwordRed")).level);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void AnItemWithoutATierIsUpgradedForGoldOnItsPromptOfWhatBothAttributesGain()
	{
		City(4);
		Player.current.AddItem(Item.Find("WeaponSwordIron"));
		Tap("main/TopBars/Hero");
		Tap("HeroPopup(Clone)/Slots/Weapon/HeroPopupSlot(Clone)");
		var prompt = Tap("HeroItemsPopup(Clone)/Items/Slot0/HeroItemsPopupItem(Clone)/Upgrade");
		// Left and Right are the gains of the sword's two attributes.
		Assert.Contains("Left \"+2\"", prompt);
		Assert.Contains("Right \"+1\"", prompt);
		Tap("EnchantPromptPopup(Clone)/_yesButton");

		Assert.Equal(1, Player.current.GetItem(Item.Find("WeaponSwordIron")).level);
		// The upgrade costs 200, so 1000 becomes 800.
		Assert.Equal(800, Player.current.gold);
		Assert.Equal(2, UnityEngine.Object.FindObjectOfType<HeroItemsPopupItem>().attributeContainer.childCount);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void BlessingIsRefusedShortOfDiamondsAndBoughtWithThem()
	{
		City(4);
		Tap("main/TopBars/Hero");
		// For a hero without a blessing, the disabled Premium button opens the blessing popup.
		Assert.Contains("Comment \"A blessed hero", Tap("HeroPopup(Clone)/Premium/Disabled"));
		Tap("BlessingPopup(Clone)/Day");
		Assert.Contains("You don't have enough diamonds. Buy\\nsome?", Tap("PromptPopup(Clone)/_yesButton"));
		Tap("PromptPopup(Clone)/_noButton");
		Assert.False(Player.current.blessing.hasBlessing);

		// After adding 100 diamonds and buying a day's blessing, the balance is 50.
		Player.current.AddDiamonds(100, "Task", "reward");
		Tap("BlessingPopup(Clone)/Day");
		var blessed = Tap("PromptPopup(Clone)/_yesButton");

		Assert.Contains("Comment \"The blessing lasts ", blessed);
		Assert.True(Player.current.blessing.hasBlessing);
		Assert.Equal(50, Player.current.diamonds);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void TavernAtLevelSevenHiresTheMageAndTheCityComesBackWithTheAcademy()
	{
		City(7);
		Player.current.AddDiamonds(200, "Task", "reward");
		_game.Run("frames 10");
		Assert.Contains("Faction \"Knight\"", Tap("main/tavernButton"));
		// At level 7 the fourth tavern slot offers the hero that turns the player to the Academy.
		Assert.Contains("Hire the hero for 200 diamonds?", Tap("HeroTavernPopup(Clone)/Slots/HeroTavernPopupSlot(Clone)#4/Recruit"));
		Tap("PromptPopup(Clone)/_yesButton");
		// The city is saved before the skin is applied. NotSame then shows that a new city screen
		// was built.
		var city = CityScreen.current;
		Tap("ShopSkinPopup(Clone)/Slots/ShopSkinSlot(Clone)/Apply");

		Assert.NotSame(city, CityScreen.current);
		Assert.Equal(CreatureFaction.Academy, Player.current.faction);
		Assert.Equal("AcademyCommon", Player.current.skinId);
		// The 200 added diamonds pay the 200 price exactly, so the 20 left were already there.
		Assert.Equal(20, Player.current.diamonds);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void SkinShopSellsTheKnightAnArmoredSkinForGold()
	{
		City(5);
		Tap("main/tavernButton");
		// Two taps on Left bring the tavern to a slot whose button reads "Change skin", and that
		// button opens the skin shop.
		Tap("HeroTavernPopup(Clone)/Left");
		Tap("HeroTavernPopup(Clone)/Left");
		Assert.Contains("Text \"Change\\nskin\"", _game.Run("screen"));
		var shop = Tap("HeroTavernPopup(Clone)/Slots/HeroTavernPopupSlot(Clone)/Recruit");
		Assert.Contains("Value \"500\"", shop);
		Assert.Contains("Buy the skin for 500 gold?", Tap("ShopSkinPopup(Clone)/Slots/ShopSkinSlot(Clone)#2/Apply"));
		Tap("PromptPopup(Clone)/_yesButton");

		Assert.Equal("KnightsArmored", Player.current.skinId);
		Assert.Equal(CreatureFaction.Knights, Player.current.faction);
		// Gold is 1000 less 500. Unlike the hire, the skin purchase leaves the main scene loaded.
		Assert.Equal(500, Player.current.gold);
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void LibraryGivesAFreeScrollWhoseSpellTheSpellBookShows()
	{
		City(5);
		// "x1" is the one free scroll, and it is used up by the time the book is shown.
		Assert.Contains("Count \"x1\"", Tap("main/spellsButton"));
		Tap("SpellsLibraryPopup(Clone)/Free");
		Tap("Shop2ChestResultPopup(Clone)/Slots/Shop2ChestResultLockedSlot(Clone)");
		Tap("Shop2ChestResultPopup(Clone)/Ok");
		var book = Tap("SpellsLibraryPopup(Clone)/SpellBook");

		// the scroll's slice beside the Knights' start spell, a new spell or the start spell's second slice
		Assert.Equal(2, Player.current.spells.Sum(s => s.sliceCount));
		Assert.Contains("Slices \"<color=#E67800>", book);
		Assert.Equal(0, Player.current.scrollFree.count);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void TaskRewardIsClaimedOnlineAndATaskIsReplaced()
	{
		City(7);
		Player.current.AddItemResource(new ItemResource("wood", 5));
		var tasks = Player.current.tasks;
		// The completed task is claimed from slot 1 if it is completed, and from slot 2 otherwise.
		int done = tasks.GetProgress(1).isCompleted ? 1 : 2;
		// The id of slot 0 is saved so the replacement can be compared with it afterwards.
		var replaced = tasks.GetProgress(0).id;
		Tap("main/tasksButton");
		Assert.Contains("You get 300 Gold.", Tap("TaskPopup(Clone)/Tasks/Slot" + done + "/TaskPopupSlot(Clone)/Apply"));
		// The 300 reward brings the gold from 1000 to 1300, and the claimed slot is left empty.
		Assert.Equal(1300, Player.current.gold);
		Assert.Null(tasks.GetProgress(done));
		Tap("AlertPopup(Clone)/okButton");

		Assert.Contains("Replace the task with another?", Tap("TaskPopup(Clone)/Tasks/Slot0/TaskPopupSlot(Clone)/Apply"));
		Tap("PromptPopup(Clone)/_yesButton");
		Assert.NotEqual(replaced, tasks.GetProgress(0).id);
		// After one replacement, no other replacement is offered.
		Assert.False(tasks.isAvailableUpdate);
		Assert.Empty(EngineHost.errors);
	}
}
