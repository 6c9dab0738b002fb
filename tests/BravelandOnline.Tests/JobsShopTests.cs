/*
 * These tests play the shop's jobs through a GameSession: free and premium chests, the army refill
 * slots, the diamond store, the gold and diamond shops, the server's offers and gifts. Payments
 * for money are made by setting a billing purchase on GooglePlayBillingManager.current before the
 * buy tap; the same tap without one must change nothing. OpenArmyShopNextDay forces a new day of
 * refill slots and picks one that sells for gold, using SoldForGold, and OpenOffer and Pay serve
 * the offer tests. Gifts are posted straight to the session's server.
 */
using System;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex.GooglePlay.Billing;
using UnityEngine;
using Xunit;

// The shop's jobs as a player does them, from the city: chests, the army's refill, diamonds and gold, offers, parcels.
public class JobsShopTests : IDisposable
{
	/// <summary>
	/// One session for each test instance, ended in Dispose.
	/// </summary>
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
		// The chest came just now: its cooldown runs through the taps' 123 frames (2 s) to the screen.
		player.chestFree.ReadJson(new JObject { { "count", 1 }, { "time", 0 } });

		_game.Run("tap main/armyButton");
		Assert.Contains("Count \"x1\"", _game.Run("screen"));
		_game.Run("tap Shop2Popup(Clone)/ChestFree/Button");
		// The chest's reward only appears once its locked card is tapped.
		_game.Run("tap Shop2ChestResultPopup(Clone)/Slots/Shop2ChestResultLockedSlot(Clone)");
		_game.Run("frames 30");
		var shown = _game.Run("screen");
		Assert.Contains("Comment \"+100\"", shown);
		// After use, the free chest's button is disabled.
		Assert.Contains("ChestFree\n    Button [button disabled]", shown);
		// The cooldown started at the tap and two seconds of frames have run since, so the timer
		// reads two seconds under four hours.
		Assert.Contains("Timer \"3:59:58\"", shown);
		Assert.Equal(gold + 100, player.gold);
		Assert.Equal(0, player.chestFree.count);

		_game.Run("tap Shop2ChestResultPopup(Clone)/Ok");
		Assert.DoesNotContain("Shop2ChestResultPopup", _game.Run("screen"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void PremiumChestIsOpenedAtTheServerForDiamonds()
	{
		EnterAt(3);
		var player = Player.current;
		player.AddDiamonds(100, "Test", "");
		// The save the diamonds start ends before the city takes taps again.
		_game.Run("frames 60");
		int diamonds = player.diamonds;

		_game.Run("tap main/armyButton");
		_game.Run("tap Shop2Popup(Clone)/ChestPremium/Button");
		// Opening the premium chest asks for confirmation first.
		Assert.Contains("Open the premium chest?", _game.Run("screen"));
		_game.Run("tap PromptPopup(Clone)/_yesButton");
		_game.Run("frames 60");
		var shown = _game.Run("screen");
		// A "#n" suffix addresses the n-th sibling of that name, so this requires at least three
		// result cards.
		Assert.Contains("Shop2ChestResultSlot(Clone)#3", shown);
		Assert.Contains("Tap \"Tap the cards to see what you got\"", shown);
		// The premium chest costs 60 diamonds.
		Assert.Equal(diamonds - 60, player.diamonds);
		Assert.Empty(EngineHost.errors);
	}

	// The army shop a day later, when the server has drawn the day's creatures (of those the player has) for its
	// slots; the first slot whose creature is sold for gold, and the tap on it.
	UnitRefillSlot OpenArmyShopNextDay(out string tap)
	{
		var refill = Player.current.unitRefill;
		// An update time one minute in the past with no slots makes the refill due.
		refill.ReadJson(new JObject { { "updateOn", DateTime.UtcNow.AddMinutes(-1) }, { "slots", new JObject() } });
		// The refill is stepped right after reading, so the past update time is acted on before
		// the shop opens.
		refill.Step(0, true);
		_game.Run("tap main/armyButton");
		// This waits up to 30 batches of 10 frames for the server's creatures and stops early once
		// the first slot has one.
		for (int wait = 0; wait < 30 && !refill.slots[0].creature; wait++)
			_game.Run("frames 10");
		int i = 0;
		int nth = Player.current.cache.vars.everyNthCreature;
		// The search takes the first slot that has a creature, costs more than zero and sells for
		// gold. The assertion below fails if no slot qualifies.
		while (i < refill.slots.Count && !(refill.slots[i].creature && refill.slots[i].GetCurrentCost() > 0 && SoldForGold(refill.slots[i], nth)))
			i++;
		Assert.True(i < refill.slots.Count);
		// Index 0 takes no suffix; index 2 becomes "#3", matching how the screen names repeated
		// siblings.
		tap = "tap Shop2Popup(Clone)/RefillSlots/Shop2UnitRefillSlot(Clone)" + (i == 0 ? "" : "#" + (i + 1)) + "/Content";
		return refill.slots[i];
	}

	// Below the hero's leadership, and not the every n-th creature, which the slot sells for diamonds.
	static bool SoldForGold(UnitRefillSlot slot, int nth)
	{
		int amount = Player.current.GetAvaliableUnit(slot.creature.name).amount;
		// With nth 5, an amount of 7 sells for gold, but 10 does not, since 10 % 5 is 0. An amount
		// of 0 also counts as a multiple, so an empty squad is not chosen. An nth of zero or less
		// turns the diamond rule off.
		return amount < slot.creature.GetMaxCreatures() && (nth <= 0 || amount % nth != 0);
	}

	[Fact]
	public void ArmyShopSellsTheDaysCreatureForGold()
	{
		EnterAt(6);
		var player = Player.current;
		string tap;
		var slot = OpenArmyShopNextDay(out tap);
		var unit = player.GetAvaliableUnit(slot.creature.name);
		// These are read before the tap so the changes can be measured after it.
		int count = unit.amount, gold = player.gold, cost = slot.GetCurrentCost();

		var shop = _game.Run("screen");
		// The count is matched only up to the slash, since the squad's maximum is not checked.
		Assert.Contains("Count \"" + count + "/", shop);
		Assert.Contains("Cost \"" + cost + "\"", shop);
		_game.Run(tap);
		Assert.Equal(count + 1, unit.amount);
		Assert.Equal(gold - cost, player.gold);
		Assert.Contains("Count \"" + (count + 1) + "/", _game.Run("screen"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void ShortOfGoldThePlayerWhoBuysGoldDirectlyPaysTheRestInDiamonds()
	{
		EnterAt(6);
		var player = Player.current;
		string tap;
		var slot = OpenArmyShopNextDay(out tap);
		var unit = player.GetAvaliableUnit(slot.creature.name);
		// This leaves exactly the cost minus 60: with a cost of 500 and 900 gold, 460 is spent and
		// 440 remains.
		player.SpendGold(player.gold - (slot.GetCurrentCost() - 60));
		int count = unit.amount, diamonds = player.diamonds;

		_game.Run(tap);
		// Tapping a slot the player can't afford opens the popup for buying directly.
		_game.Run("tap GoldBuyDirectlyPopup(Clone)/Buy");
		// 60 gold short at 20 + 2 a level gold a diamond.
		Assert.Equal(diamonds - 2, player.diamonds);
		// All the remaining gold goes as well. At level 6 the rate is 20 + 12 = 32 gold a diamond,
		// and 60 / 32 = 1.875 rounds up to the 2 diamonds taken.
		Assert.Equal(0, player.gold);
		Assert.Equal(count + 1, unit.amount);
		Assert.Empty(EngineHost.errors);
	}

	// The store opens from level 10; the Knights' archers lead its lower row.
	[Fact]
	public void StoreOfTheArmyShopSellsACreatureForDiamonds()
	{
		EnterAt(10);
		var player = Player.current;
		// This unit object is read again after the purchase, so the test relies on it showing the
		// new amount.
		var archers = player.GetAvaliableUnit("Archer");
		int count = archers.amount;

		_game.Run("tap main/armyButton");
		_game.Run("tap Shop2Popup(Clone)/Store");
		var store = _game.Run("screen");
		Assert.Contains("StorePopup(Clone)", store);
		Assert.Contains("Count \"" + count + "/", store);
		// The diamonds are added after the store has opened, just before the buy.
		player.AddDiamonds(100, "Test", "");
		int diamonds = player.diamonds;
		_game.Run("tap StorePopup(Clone)/SlotsDown/StoreUnitSlot(Clone)/Button");
		// The lower row's first slot offers an archer for 40 diamonds.
		Assert.Contains("Buy a Archer for 40 diamonds?", _game.Run("screen"));
		_game.Run("tap PromptPopup(Clone)/_yesButton");
		Assert.Equal(count + 1, archers.amount);
		Assert.Equal(diamonds - 40, player.diamonds);
		Assert.Contains("Count \"" + (count + 1) + "/", _game.Run("screen"));
		Assert.Empty(EngineHost.errors);
	}

	// A full squad of archers: the store sends the player to make or upgrade an item of leadership.
	[Fact]
	public void StoreSendsThePlayerWhoseSquadIsFullToTheForge()
	{
		EnterAt(10);
		var archers = CreatureMetadata.Find("Archer");
		// This tops the squad up to its maximum: with a maximum of 20 and 12 owned, 8 are added.
		Player.current.AddUnits(archers, archers.GetMaxCreatures() - Player.current.GetAvaliableUnit("Archer").amount);

		_game.Play("tap main/armyButton", "tap Shop2Popup(Clone)/Store");
		var shown = _game.Play("tap StorePopup(Clone)/SlotsDown/StoreUnitSlot(Clone)/Button");
		// In the dump, a popup's children follow on lines indented two more spaces.
		Assert.Contains("NotEnoughLeadershipPopup(Clone)\n  Close [button]\n  Title \"Not enough leadership\"", shown);
		// A full squad gets no confirmation prompt at all.
		Assert.DoesNotContain("PromptPopup", shown);
		Assert.Contains("CraftItemsPopup(Clone)", _game.Play("tap NotEnoughLeadershipPopup(Clone)/Create"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void DiamondsOfTheShopComeAsTheServersParcelOnlyWhenTheStoreHasBeenPaid()
	{
		EnterAt(1);
		var player = Player.current;
		int diamonds = player.diamonds;

		_game.Run("tap main/TopBars/Diamonds");
		_game.Run("frames 30");
		var shop = _game.Run("screen");
		Assert.Contains("Amount \"100\"", shop);
		Assert.Contains("Amount \"600\"", shop);
		const string buy = "tap DiamondShopPopup(Clone)/Slots/DiamondShopSlot(Clone)/Buy";
		// The first tap has no purchase set: no loading popup may remain, and the diamonds are
		// unchanged.
		_game.Run(buy);
		_game.Run("frames 60");
		Assert.DoesNotContain("LoadingPopup", _game.Run("screen"));
		Assert.Equal(diamonds, player.diamonds);

		// With a diamonds_small purchase set, the same tap completes, and the server's parcel
		// brings the 100 diamonds.
		GooglePlayBillingManager.current.SetPurchase(new GooglePlayBillingPurchase { ProductId = "diamonds_small", PurchaseData = "order", PurchaseSignature = "signature" });
		_game.Run(buy);
		_game.Run("frames 120");
		Assert.Contains("_finishLabel \"Thank you", _game.Run("screen"));
		Assert.Equal(diamonds + 100, player.diamonds);
		// The loading popup stays open with its thanks until its finish button is tapped.
		_game.Run("tap LoadingPopup(Clone)/_finishButton");
		Assert.DoesNotContain("LoadingPopup", _game.Run("screen"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void GoldOfTheShopIsBoughtForDiamondsAndShortOfThemTheDiamondShopIsOffered()
	{
		EnterAt(1);
		var player = Player.current;
		int gold = player.gold, diamonds = player.diamonds;

		_game.Run("tap main/TopBars/Gold");
		_game.Run("tap GoldShopPopup(Clone)/Slot1/Buy");
		Assert.Contains("Buy 1000 gold for 10 diamonds?", _game.Run("screen"));
		_game.Run("tap PromptPopup(Clone)/_yesButton");
		// The first gold slot trades 10 diamonds for 1000 gold.
		Assert.Equal(gold + 1000, player.gold);
		Assert.Equal(diamonds - 10, player.diamonds);

		// The third slot costs more than the player has left, so gold stays as it was and a prompt
		// offers the diamond shop. Saying yes opens that shop.
		_game.Run("tap GoldShopPopup(Clone)/Slot3/Buy");
		_game.Run("tap PromptPopup(Clone)/_yesButton");
		Assert.Equal(gold + 1000, player.gold);
		Assert.Contains("You don't have enough diamonds.", _game.Run("screen"));
		_game.Run("tap PromptPopup(Clone)/_yesButton");
		Assert.Contains("DiamondShopPopup(Clone)", _game.Run("screen"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void ServersOfferShowsInTheCityAndItsPurchaseBringsItsDiamondsAndEndsIt()
	{
		EnterAt(1);
		var player = Player.current;
		int diamonds = player.diamonds;

		_game.Run("tap main/OfferBar/DefaultSlot(Clone)/Button");
		_game.Run("frames 60");
		// The server's diamonds offer is worth 300.
		Assert.Contains("Amount \"300\"", _game.Run("screen"));
		const string buy = "tap DiamondsOfferPopup(Clone)/Content/Buy";
		_game.Run(buy);
		_game.Run("frames 60");
		// Without a purchase set, the buy tap brings nothing.
		Assert.Equal(diamonds, player.diamonds);

		GooglePlayBillingManager.current.SetPurchase(new GooglePlayBillingPurchase { ProductId = "offer_diamonds", PurchaseData = "order", PurchaseSignature = "signature" });
		_game.Run(buy);
		_game.Run("frames 120");
		Assert.Equal(diamonds + 300, player.diamonds);
		_game.Run("tap LoadingPopup(Clone)/_finishButton");
		_game.Run("frames 30");
		Assert.DoesNotContain("DiamondsOfferPopup", _game.Run("screen"));
		// Once bought, the offer leaves the player's active offers.
		Assert.DoesNotContain(player.offers.activeOffers, o => o is DiamondsOffer);
		Assert.Empty(EngineHost.errors);
	}

	// The city's offer bar shows the server's offers three a page: the diamonds, the bundle and the present bundle,
	// then the creature, the creature chest and the complex bundle. The offer's popup as a tap on its slot opens it.
	string OpenOffer(int page, int slot)
	{
		// Only page 2 needs the scroller tapped. Slot 1 takes no suffix, and slot 3 becomes "#3".
		if (page == 2)
			_game.Run("tap main/OfferBar/Scroller");
		return _game.Play(60, "main/OfferBar/DefaultSlot(Clone)" + (slot == 1 ? "" : "#" + slot) + "/Button");
	}

	static void Pay(string product)
	{
		// Each purchase carries the same order data and signature; only the product changes.
		GooglePlayBillingManager.current.SetPurchase(new GooglePlayBillingPurchase { ProductId = product, PurchaseData = "order", PurchaseSignature = "signature" });
	}

	[Fact]
	public void BundleOfferShowsItsContentsAndItsPurchaseBringsThemWithItsChestOpened()
	{
		EnterAt(1);
		var player = Player.current;
		int gold = player.gold, diamonds = player.diamonds;
		var shown = OpenOffer(1, 2);
		Assert.Contains("Bottom \"5000\"", shown);
		Assert.Contains("Bottom \"50\"", shown);
		// Without a purchase, the buy tap leaves the gold untouched.
		_game.Play(120, "BundleOfferPopup(Clone)/Content/Buy");
		Assert.Equal(gold, player.gold);

		Pay("offer_bundle");
		// The paid bundle brings 5000 gold, 50 diamonds and an opened chest with at least three
		// cards.
		shown = _game.Play(200, "BundleOfferPopup(Clone)/Content/Buy");
		Assert.Equal(gold + 5000, player.gold);
		Assert.Equal(diamonds + 50, player.diamonds);
		Assert.Contains("Shop2ChestResultSlot(Clone)#3", shown);
		Assert.DoesNotContain(player.offers.activeOffers, o => o is BundleOffer);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void ComplexBundleSellsItsGoldForDiamondsAndEnds()
	{
		EnterAt(1);
		var player = Player.current;
		int gold = player.gold, diamonds = player.diamonds;
		// The 40 diamonds added here are exactly what the gold costs, so the balance ends where it
		// started.
		player.AddDiamonds(40, "Test", "");
		Assert.Contains("Count \"10000\"", OpenOffer(2, 3));
		_game.Play("ComplexBundleOfferPopup(Clone)/Slots/ComplexBundleOfferPopupSlot(Clone)/Buy");
		_game.Play(60, "PromptPopup(Clone)/_yesButton");
		Assert.Equal(gold + 10000, player.gold);
		Assert.Equal(diamonds, player.diamonds);
		// The complex bundle and complex item offers both end with the purchase.
		Assert.DoesNotContain(player.offers.activeOffers, o => o is ComplexBundleOffer || o is ComplexItemOffer);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void PresentBundleSendsToTheDiamondShopAndComesWithTheDiamondsBought()
	{
		EnterAt(1);
		var player = Player.current;
		int gold = player.gold, diamonds = player.diamonds;
		Assert.Contains("Count \"2000\"", OpenOffer(1, 3));
		// Tapping the present bundle's slot opens the diamond shop.
		Assert.Contains("DiamondShopPopup(Clone)", _game.Play("PresentBundleOfferPopup(Clone)/Slots/PresentBundleOfferPopupSlot(Clone)"));

		Pay("diamonds_small");
		_game.Play(200, "DiamondShopPopup(Clone)/Slots/DiamondShopSlot(Clone)/Buy");
		// Buying 100 diamonds also brings the present's 2000 gold and an opened chest.
		Assert.Equal(diamonds + 100, player.diamonds);
		Assert.Equal(gold + 2000, player.gold);
		Assert.Contains("Shop2ChestResultSlot(Clone)#3", _game.Run("screen"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void CreatureOfferSellsItsSquadForDiamonds()
	{
		EnterAt(1);
		var player = Player.current;
		player.AddDiamonds(20, "Test", "");
		Assert.Contains("Title \"Cook\"", OpenOffer(2, 1));
		Assert.Contains("Buy the squad for 35 diamonds?", _game.Play("CreatureOfferPopup(Clone)/Buy"));
		_game.Play("PromptPopup(Clone)/_yesButton");
		Assert.True(player.GetAvaliableUnit("Cook").amount > 0);
		// 20 added, minus the 35 price, leaves 5, so a new level-1 player must start with 20
		// diamonds.
		Assert.Equal(5, player.diamonds);
		Assert.DoesNotContain("CreatureOfferPopup", _game.Run("screen"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void CreatureChestOfferOpensItsChestForGold()
	{
		EnterAt(1);
		var player = Player.current;
		OpenOffer(2, 2);
		// The chest offer's buy popup shows a cost of 1000.
		Assert.Contains("Cost \"1000\"", _game.Play("CreatureChestOfferPopup(Clone)/Apply"));
		_game.Play("BuyCreatureChestOfferPopup(Clone)/Gold");
		var shown = _game.Play(120, "PromptPopup(Clone)/_yesButton");
		// Gold ends at exactly 0 after the purchase.
		Assert.Equal(0, player.gold);
		Assert.Contains("Shop2ChestResultSlot(Clone)#3", shown);
		// After the purchase, the screen shows a cost of 1500.
		Assert.Contains("Cost \"1500\"", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void OperatorsGiftOfAChestIsOpenedAtTheServerAndShownOnce()
	{
		EnterAt(1);
		_game.session.server.Gift(Player.current.userId, new System.Text.Json.Nodes.JsonObject { ["type"] = 3, ["itemId"] = "premium" });
		Player.current.AddDiamonds(1, "Test", "");
		_game.Run("frames 200");
		var shown = _game.Run("screen");
		// The gift's chest shows five cards, and only one result popup is open, not a second one.
		Assert.Contains("Shop2ChestResultSlot(Clone)#5", shown);
		Assert.DoesNotContain("Shop2ChestResultPopup(Clone)#2", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void ServersGiftOfCreaturesComesAtTheNextStartAndIsShown()
	{
		_game.Enter();
		var archers = Player.current.GetAvaliableUnit("Archer").amount;
		_game.session.server.Gift(Player.current.userId, new System.Text.Json.Nodes.JsonObject { ["type"] = 4, ["itemId"] = "Archer", ["amount"] = 10 });
		// Logout returns an enumerator, which is stepped with one frame after each step until it
		// ends.
		var close = Player.current.Logout(RemoveMode.None);
		while (close.MoveNext())
			_game.Run("frames 1");

		_game.Enter();
		var shown = _game.Run("screen");
		// On entering again, the gift is shown in a reward popup and its 10 archers are added.
		Assert.Contains("RewardPopup(Clone)\n  Text \"A gift for you: Archer x10!\"", shown);
		Assert.Equal(archers + 10, Player.current.GetAvaliableUnit("Archer").amount);
		_game.Run("tap RewardPopup(Clone)/Ok");
		Assert.DoesNotContain("RewardPopup", _game.Run("screen"));
		Assert.Empty(EngineHost.errors);
	}
}
