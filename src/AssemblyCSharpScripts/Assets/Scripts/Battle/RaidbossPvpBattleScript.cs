namespace BravelandOnline
{
	// The clan's raid boss battle: no medals and no rating, so nothing to keep pending.
	public class RaidbossPvpBattleScript : PvpBattleScriptBase
	{
		void Awake()
		{
			medalsEnabled = false;
		}

		protected override System.Collections.IEnumerator RegisterPendingDuel()
		{
			return null;
		}
	}
}
