/// <summary>
/// Turn-taking battle participant that exposes its players, the ordering keys initiative, speed,
/// power, random and waiting, an expired flag, and hooks to start and finish a turn.
/// </summary>
public interface IBattleSceneActor 
{
	string name { get; }

	BattlePlayerBase startPlayer { get; }
	BattlePlayerBase player { get; }

	int initiative { get; }
	int speedOrder { get; }
	int powerOrder { get; }
	int randomOrder { get; }
	bool isWaitingOrder { get; }

	BattleSceneActorType type { get; }
	bool expired { get; }

	void StartTurn();
	void FinishTurn();
}
