/*
 * Extends the slot with a count label and a shade sprite. When the picked unit in the same slot
 * carries a morale penalty, the count is drawn against a lowered cap.
 */
using UnityEngine;
using RalteNex;
using RalteNex.CommonControls;
using RalteNex.Data;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class BattleStartUnitPlayer : BattleStartUnit
	{
		public PPTextMesh countLabel;
		public PPSprite shadeSprite;

		public override void Set( CreatureMetadata creature, int count, bool clickable )
		{
			base.Set( creature, count, clickable );

			if (creature)
			{
				int morale;
				var data = Player.current.GetPickedUnit(index, out morale);
				if(data != null)
				{
					// MoraleAmountPenalty is offset by 4, so a morale of -4 reads entry 0; a
					// negative entry means a reduced cap, and the count is orange below the cap
					// and negativeLightColor at or above it.
					if(data.name == creature.className && CreatureMetadata.MoraleAmountPenalty[morale + 4] < 0)
					{
						int maxCreatures = CreatureMetadata.ApplyMoralePenalty(creature.GetMaxCreatures(), morale);
						string hex = CommonUI.current.negativeLightColor.ToHex();
						countLabel.text = $"<color=#{(count < maxCreatures ? "ff9955" : hex)}>{count}</color><color=#{hex}>/{maxCreatures}</color>";
					}
					else
					{
						countLabel.text = creature.GetAmountLabel(count, "#55d400", "#ff9955", false);
					}
				}
				else
				{
					countLabel.text = creature.GetAmountLabel(count, "#55d400", "#ff9955", false);
				}
				// The shade shows only behind filled slots.
				shadeSprite.opacity = 1.0f;
			}
			else
			{
				countLabel.text = string.Empty;
				shadeSprite.opacity = 0.0f;
			}
		}
	}
}
