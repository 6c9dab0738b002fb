/*
 * Leadership attributes for archers, defenders, mages and warriors, plus a base one.
 */
namespace BravelandOnline.Core
{
	public enum PlayerAttribute
	{
		LeadershipArchers,
		LeadershipDefenders,
		LeadershipMages,
		LeadershipWarriors,
		LeadershipBase,
	}
}
