/*
 * Melee attack that, after its normal hit, may frighten a surviving target of level 2 or lower
 * with chance fearProbability. Fear is recorded in the target's per-action data together with a
 * DontRetaliate mark. A target that can move is then sent to the first free, passable tile that is
 * not next to the attacker.
 */
using LitJson;
using UnityEngine;
using System;
using RalteNex;

public class ActionMeleeFear: ActionMelee
{
	public const string			FearedKey = "IsFeared";

	// Inspector vars

	public AnimationBase		fearAnimation;
	public FieldTileIndicator	fearIndicator;
	public float				fearProbability = 0.5f;

	// Static methods

	public static bool ApplyFear(CreatureStack target, CreatureStack source)
	{
		if (!target || target.isDead)
			return false;

		// A target already feared during this action is not feared again, so it cannot queue a
		// second move.
		if (target.perActionData.ContainsKey(FearedKey))
			return false;

		var battle = SingletonBehaviour<BattleScene>.current;

		var attributes = target.GetEffectiveAttributes();
		if (attributes.custom.Bool("noFear"))
			return false;

		target.perActionData[FearedKey] = Utilities.DummyValue;
		target.perActionData["DontRetaliate"] = Utilities.DummyValue;

		// Fear still counts as applied for a stack that cannot move; it only loses the flight.
		if (attributes.effectiveSpeed <= 0)
			return true;

		foreach (var tile in target.tile)
		{
			if (!target.creature.CanPassThroughTile(tile))
				continue;

			if (!tile.IsFreeForCreature(target.creature))
				continue;

			if (source)
			{
				bool contains = false;
				// Any candidate tile whose enumerated tiles hold the source creature is skipped,
				// so the flight never ends next to the attacker.
				foreach (var tile2 in tile)
					if (tile2.creature == source)
					{
						contains = true;
						break;
					}
				if (contains)
					continue;
			}

			battle.AddMoveStackAction(target, tile, false, true);
			break;
		}

		return true;
	}

	// Methods

	protected override void Apply(FieldTile target)
	{
		base.Apply(target);

		var creature = target.creature;
		if (!creature || creature.isDead)
			return;

		if (creature.creature.metadata.level > 2)
			return; // Must be 2 or lower

		var random = SingletonBehaviour<BattleScene>.current.random;
		// With fearProbability 0.5, a roll of 0.3 proceeds and a roll of 0.7 stops.
		if (random.value >= fearProbability)
			return;

		if (!ApplyFear(target.creature, owner))
			return;

		var animation = AnimationBase.GetAnimation(fearAnimation);
		if (animation)
			animationSequence.Play(animation, owner, target);

		if (fearIndicator)
		{
			var indicator = UnityEngine.Object.Instantiate<FieldTileIndicator>(fearIndicator);
			target.AddIndicator(indicator, creature.creature.visualHeight);
		}
	}
}
