/*
 * Battle script for friendly duels: it registers no pending duel and awards no medals. After the
 * base result setup, it zeroes prestige and rating changes, flags the battle as PvP and hides
 * healing.
 */
namespace BravelandOnline {
    public class FriendlyPvpBattleScript : PvpBattleScriptBase {
        public override int maxAmountMedals { get { return 0; } }

        protected override System.Collections.IEnumerator RegisterPendingDuel() {
            return null;
        }

        protected override int CalculateMedals(bool win) {
            return 0;
        }

        protected override System.Collections.IEnumerator OnConfigureBattleResult() {
            var baseResult = base.OnConfigureBattleResult();
            // A null base iterator is skipped.
            if (baseResult != null) {
                while (baseResult.MoveNext())
                    yield return baseResult.Current;
            }
            BattleResult.prestigeDelta = 0;
            BattleResult.ratingDelta = 0;
            BattleResult.isPvpBattle = true;
            BattleScene.current.hideHealing = true;
        }
    }
}
