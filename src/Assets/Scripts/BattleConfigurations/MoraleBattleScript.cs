/*
 * Gives each player-side stack whose picked unit has a blessing level above zero a feature that
 * adds 5 to the critical percent of its creature's default action only.
 */
using UnityEngine;

using BravelandOnline.Core;


namespace BravelandOnline
{
	public class MoraleBattleScript: BattleSceneScript
	{
		public override void InitializeCreatureStack(CreatureStack stack)
		{
			if (stack.player.side != PlayerSide.Player || !stack.originalIndex.HasValue)
				return;

			int blessingLevel;
			Player.current.GetPickedUnit(stack.originalIndex.Value, out blessingLevel);

			if (blessingLevel > 0)
				stack.AddEffectToList(new MoraleFeature());
		}


		private class MoraleFeature: CreatureFeatureEffect
		{
			public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
			{
				if (action != this.target.creature.defaultAction)
					return;

				damage.criticalPercent += 5;
			}
		}
	}
}
