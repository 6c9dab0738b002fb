/*
 * Returns _aiState when requireAI is true, otherwise the shared AILogicState instance.
 */
namespace BravelandOnline
{
	public class PvpLocalAIBattlePlayer : PvpLocalBattlePlayer
	{
		public override BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAI)
		{
			return requireAI ? _aiState : AILogicState.instance;
		}
	}
}
