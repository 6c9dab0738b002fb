/*
 * Shows the battle to the user. Values and misses fly off a stack's tile through FlyOff, which
 * copies a prototype, sets its label and hands its FlyOut to the tile. Bars and indications are
 * switched on for living stacks or off for all stacks, and popups and tutorial messages are
 * spawned at points on the field. FillStateLog writes round, action, stacks and runes into a JSON
 * object, which SendBattleStats extends and logs for the player while the battle is not over.
 * RefreshActionButtons maps the current stack's special actions onto the UI buttons in order.
 */
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

// What the battle shows: numbers flying off the tiles, the stacks' bars and indications, info popups,
// tutorial messages, and the state it reports.
public partial class BattleScene
{
	public GameObject creatureStackIndicationPrototype;
	public GameObject help;
	public GameObject damageNumberPrototype;
	public GameObject criticalNumberPrototype;
	public GameObject deadNumberPrototype;
	public GameObject healingNumberPrototype;
	public GameObject missPrototype;
	public GameObject evasionPrototype;
	public BattleTutorialMessage tutorialMessageWaitPrototype;
	public BattleTutorialMessage tutorialMessageArrowPrototype;
	public AnimationBase itemResourceAnimationPrototype;
	public LeagueAnimation leagueAnimationPrototype;
	public BattleHeroBubble battleHeroBubblePrototype;
	public InfoPopup infoPopupPrototype;
	public PPSpriteBundle abilitiesSpriteBundle;
	public PPSpriteBundle uiSpriteBundle;

	// The field takes the touches no panel or popup in front of it took.
	public PPInputLayer touchLayer
	{
		// Read from the global input manager on each access; nothing is cached here.
		get { return GlobalSingleton<PPInputManager>.current.groundLayer; }
	}

	// A number flying off the stack's tile, made from the given prototype.
	public static void ShowDamageNumber(CreatureStack stack, int value, GameObject prototype)
	{
		// Static, so it works with any prototype the caller holds; FlyOff drops the number when
		// the prototype is missing or the stack has no tile.
		FlyOff(stack, prototype, value.ToString());
	}

	public void ShowDamageNumber(CreatureStack stack, int value, bool critical)
	{
		// A critical hit uses the critical prototype, any other the plain damage one.
		FlyOff(stack, critical ? criticalNumberPrototype : damageNumberPrototype, value.ToString());
	}

	public void ShowDamage(CreatureStack stack, int hitPoints, int newHitPoints, bool critical, AnimationSequence animationSequence)
	{
		// The bar is newHitPoints over the effective maximum, so 30 of 120 sets it to 0.25.
		stack.indication.healthBar.value = (float)newHitPoints / stack.GetEffectiveAttributes().maxHitPoints;
	}

	public void ShowDamageAndDead(CreatureStack stack, int hitPoints, int newHitPoints, int count, int newCount, bool critical, AnimationSequence animationSequence)
	{
		ShowDamage(stack, hitPoints, newHitPoints, critical, animationSequence);
		// The change in count flies off, so a stack going from 10 to 7 shows "-3", the sign coming
		// from int.ToString.
		FlyOff(stack, deadNumberPrototype, (newCount - count).ToString());
	}

	public void ShowHealing(CreatureStack stack, int hitPoints, int value, AnimationSequence animationSequence)
	{
		// With hideHealing set nothing flies off.
		if (!hideHealing)
			FlyOff(stack, healingNumberPrototype, "+" + value);
	}

	public void ShowHealingStack(CreatureStack stack, int count, int newCount, int value, AnimationSequence animationSequence)
	{
		// The healing number goes first, then the revived count with the dead number prototype, so
		// 5 to 8 shows "+3".
		ShowHealing(stack, stack.hitPoints, value, animationSequence);
		if (!hideHealing)
			FlyOff(stack, deadNumberPrototype, "+" + (newCount - count));
	}

	public void ShowMiss(CreatureStack stack, AnimationSequence animationSequence)
	{
		// Null text keeps whatever text the miss prototype already carries.
		FlyOff(stack, missPrototype, null);
	}

	public void ShowEvasion(CreatureStack stack, AnimationSequence animationSequence)
	{
		FlyOff(stack, evasionPrototype, null);
	}

	static void FlyOff(CreatureStack stack, GameObject prototype, string text)
	{
		// Unity's bool check on objects, so destroyed objects count as missing too.
		if (!prototype || !stack.tile)
			return;
		var instance = Instantiate(prototype);
		// Activated explicitly, so an inactive prototype still gives a visible copy.
		instance.SetActive(true);
		var label = instance.GetComponentInChildren<PPTextLabel>();
		if (label && text != null)
			label.text = text;
		var flyOut = instance.GetComponent<FlyOut>();
		// The tile animates the number only when the copy has a FlyOut component.
		if (flyOut)
			stack.tile.AddFlyOut(flyOut);
	}

	public void ShowIndication()
	{
		// Only living stacks show indications, while HideIndication goes over all stacks, dead
		// ones included.
		foreach (var stack in _aliveCreatures)
			stack.ShowIndication();
	}

	public void HideIndication()
	{
		foreach (var stack in _totalCreatures)
			stack.HideIndication();
	}

	// The bars with the order of the coming turns.
	public void ShowBars()
	{
		// Sorted on a copy so the real initiative line keeps its order; the copy uses the same
		// comparison Round uses.
		var line = new System.Collections.Generic.List<IBattleSceneActor>(_initiativeLine);
		line.Sort(CompareCreatureInitiative);
		foreach (var stack in _aliveCreatures)
		{
			int order = line.IndexOf(stack);
			// Stacks not in the line get an empty order; the others show their 1-based place, so
			// the stack acting next shows 1.
			stack.SetOrder(order < 0 ? string.Empty : (order + 1).ToString());
			stack.ShowBar();
		}
	}

	public void HideBars()
	{
		foreach (var stack in _totalCreatures)
			stack.HideBar();
	}

	public void ClearDamageBars()
	{
		// Clears the damage indicator on every stack, dead ones included.
		foreach (var stack in _totalCreatures)
			stack.indication.damageIndicator.Clear();
	}

	public void ShowInfo(string title, string text, PPSpriteBundle bundle, string sprite)
	{
		// Popup.Spawn returns the base type; the cast needs the prototype to be an InfoPopup.
		var info = (InfoPopup)Popup.Spawn(infoPopupPrototype);
		info.title = title;
		info.description = text;
		info.iconSpriteBundle = bundle;
		info.iconSprite = sprite;
	}

	public Popup ShowUnitInfoFull(CreatureMetadata metadata)
	{
		// Returns the popup so the caller can track or close it.
		return CommonUI.current.MakeUnitInfoPopup(metadata);
	}

	public BattleTutorialMessage ShowTutorialMessage(BattleTutorialMessage prototype, Vector3 position, string text, Transform parent)
	{
		var message = Instantiate(prototype);
		message.text = text;
		var t = message.transform;
		// Position is set after parenting and as a world position, so the message lands on the
		// given point whatever the parent.
		if (parent)
			t.parent = parent;
		t.position = position;
		// Activated only after its text and place are set.
		message.gameObject.SetActive(true);
		return message;
	}

	public BattleTutorialMessageCorner ShowTutorialMessageWait(FieldTile tile, string text)
	{
		// The wait message sits above the tile's creature when there is one.
		return (BattleTutorialMessageCorner)ShowTutorialMessage(tutorialMessageWaitPrototype, TutorialPoint(tile, true), text, null);
	}

	public BattleTutorialMessageCorner ShowTutorialMessageArrow(FieldTile tile, string text, bool aboveCreature = true)
	{
		return (BattleTutorialMessageCorner)ShowTutorialMessage(tutorialMessageArrowPrototype, TutorialPoint(tile, aboveCreature), text, null);
	}

	public BattleTutorialMessageCorner ShowTutorialMessageCenter(FieldTile tile, string text)
	{
		// Same prototype as the wait message, but placed on the tile itself, not above a creature.
		return (BattleTutorialMessageCorner)ShowTutorialMessage(tutorialMessageWaitPrototype, TutorialPoint(tile, false), text, null);
	}

	static Vector3 TutorialPoint(FieldTile tile, bool aboveCreature)
	{
		var position = tile.transform.position;
		// Raised by the creature's visual height; an empty tile keeps its own position.
		if (aboveCreature && tile.creature)
			position.y += tile.creature.creature.visualHeight;
		// Depth is set to the tutorial layer of the map.
		position.z = BattleMapLayers.TutorialMap;
		return position;
	}

	// The battle's state: round, turn, the stacks and the players' mana.
	public void FillStateLog(JObject state)
	{
		state["round"] = currentRound;
		state["action"] = actionNumber;
		// The current stack is only written while one has the turn.
		if (currentStack)
			state["current"] = currentStack.creature.metadata.className;
		var stacks = new JArray(_totalCreatures.Count);
		foreach (var stack in _totalCreatures)
		{
			// One entry per stack, dead ones included, keyed by class name and starting player's
			// location.
			var entry = new JObject(6)
			{
				{ "id", stack.creature.metadata.className },
				{ "player", stack.startPlayer.location.ToString() },
				{ "count", stack.count },
				{ "hp", stack.hitPoints },
			};
			// Stacks without a tile get no x and y entries.
			if (stack.tile)
			{
				entry["x"] = stack.tile.tileX;
				entry["y"] = stack.tile.tileY;
			}
			stacks.Add(entry);
		}
		state["stacks"] = stacks;
		// Runes keyed by each player's location name, the neutral player included.
		var runes = new JObject(_players.Count);
		foreach (var player in _players)
			runes[player.location.ToString()] = player.runes;
		state["runes"] = runes;
	}

	// Reports the state, with the mana the user bought, to the player's log while the battle lasts.
	public void SendBattleStats()
	{
		// Nothing is logged after the battle ended or when there is no user player.
		if (_battleOver || !userPlayer)
			return;
		var stats = new JObject();
		FillStateLog(stats);
		var diamonds = 0;
		// refillDiamonds holds each purchase's cost; they are summed, so buys of 5 and 10 report
		// 15.
		foreach (var cost in userPlayer.refillDiamonds)
			diamonds += cost;
		stats["refillDiamonds"] = diamonds;
		stats["consumedRunes"] = userPlayer.consumedRunes;
		Player.current.LogAction("battle.stats", stats);
	}

	// The current stack's special actions on the buttons, and its player's mana.
	void RefreshActionButtons(CreatureStack stack)
	{
		if (!ui)
			return;
		// Button i gets special action i; buttons past the stack's actions, or all of them when it
		// has none, get null.
		var specials = stack.creature.specialActions;
		for (int i = 0; i < ui.specialButton.Length; i++)
			ui.specialButton[i].action = specials != null && i < specials.Length ? specials[i] : null;
		// Only a player that has a special button refreshes it.
		if (currentPlayer.hasSpecialButton)
			currentPlayer.RefreshSpecialButton();
	}
}
