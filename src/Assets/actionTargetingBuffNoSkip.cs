/*
 * Accepts only occupied tiles, and rejects a creature whose effective custom attributes have
 * skipTurn set to true.
 */
using RalteNex;
using UnityEngine;
using BravelandOnline;
using LitJson;

public class ActionTargetingBuffNoSkip : ActionTargetingBuff
{
	public ActionTargetingBuffNoSkip ()
    {
    }

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		if (!target.creature)
			return ActionTargetCheckInfo.None;

		var info = base.CheckTarget (target);

		// The skipTurn test runs only when the base check gave Action, and reads the custom
		// attributes as a JSON value.
		if (info != ActionTargetCheckInfo.Action)
			return info;

		return ((JValue) target.creature.GetEffectiveAttributes ().custom).Bool ("skipTurn") ? ActionTargetCheckInfo.None : info;
	}
}
