/*
 * Extends the player unit cell with a class icon chosen by the creature's profession index, and
 * clears the icon when the slot is empty.
 */
using UnityEngine;

namespace BravelandOnline
{
	public class DungeonLimitedBattleStartUnitPlayer : BattleStartUnitPlayer
	{
		public PPSprite classIcon;

		public override void Set(CreatureMetadata creature, int count, bool clickable)
		{
			base.Set(creature, count, clickable);
			
			if (creature != null)
				classIcon.Play(CreatureMetadata.ProfessionIcons[(int)creature.profession]);
			else
				classIcon.Play(string.Empty);
		}
	}
}
