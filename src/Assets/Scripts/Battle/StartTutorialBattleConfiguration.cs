/*
 * Configuration for the start tutorial battle. It supplies no player or enemy slots, has no
 * category, and writes no auto-battle log. Its result is marked configured with zero gold gain,
 * zero gold loss and zero experience.
 */
namespace BravelandOnline
{
    public class StartTutorialBattleConfiguration : BattleConfiguration
    {
        public override string category
        {
            get
            {
                return null;
            }
        }

        public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
        {
            slot = new BattleSlotConfiguration();
            return false;
        }
        public override bool GetEnemySlot(int index, out BattleSlotConfiguration slot)
        {
            slot = new BattleSlotConfiguration();
            return false;
        }
        public override void ConfigureBattleResult(BattleScene scene)
        {
            BattleResult.isConfigured = true;
            BattleResult.goldMinus = 0;
            BattleResult.goldPlus = 0;
            BattleResult.xp = 0;
        }
        public override string FillAutoBattleLog(LitJson.JObject log)
        {
            return null;
        }
    }
}
