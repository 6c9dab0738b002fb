/*
 * Empty kill-count animation that only carries the survival battle script assigned to it by the
 * spawn effect.
 */
namespace BravelandOnline
{
	public class DungeonSurvivalKillCountAnimation : AnimationBase
	{
		public DungeonSurvivalBattleScript script;

		public override void SetAnimationSequence(AnimationSequence animationSequence)
		{
		}

		public override void Play()
		{}
	}
}
