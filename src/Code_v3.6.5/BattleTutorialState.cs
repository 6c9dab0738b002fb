/*
 * Contract for one tutorial step. BattleTutorial passes on a true result and advances to the next
 * step when done is set.
 */
using UnityEngine;

public abstract class BattleTutorialState
{
	public abstract bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done);
	public abstract bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done);
}
