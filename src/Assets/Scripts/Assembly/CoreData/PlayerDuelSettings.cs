/*
 * Tracks a count of recent duel wins that falls over time and uses it to scale down each battle's
 * rewards. It also holds the player's matching mode and leadership-trim preference, saved through
 * ReadJson and WriteJson. Step must be called with elapsed time so the win count can fall.
 * ConfigurationBattleResult changes the static BattleResult values in place and counts one more
 * win.
 */
using UnityEngine;

using LitJson;

namespace BravelandOnline.Core {
    public class PlayerDuelSettings {
        public PlayerDuelSettings() {
        }

        public DuelsMatchingMode matchMode { get; set; }
        public bool pvpTrimLeadership { get; set; }

        /// <summary>
        /// A null object restores the defaults. Otherwise the stored win count is clamped to
        /// 0..MaxCountWin, and each missing key falls back to the same default used for null.
        /// </summary>
        public void ReadJson(JObject data) {
            if (data == null) {
                this._countWin = 0;
                this._time = 0;
                this.matchMode = DuelsMatchingMode.OnlineOften;
                this.pvpTrimLeadership = true;
                return;
            }

            this._countWin = Mathf.Clamp(data.Int("winCount", 0), 0, MaxCountWin);
            this._time = data.Float("winTime", 0);
            this.matchMode = (DuelsMatchingMode)data.Int("matchMode", (int)DuelsMatchingMode.OnlineOften);
            this.pvpTrimLeadership = data.Bool("pvpTrimLeadership", true);
        }

        /// <summary>
        /// Writes the same keys that ReadJson reads, into an object the caller supplies.
        /// </summary>
        public void WriteJson(JObject data) {
            data["winCount"] = this._countWin;
            data["winTime"] = this._time;
            data["matchMode"] = (int)this.matchMode;
            data["pvpTrimLeadership"] = this.pvpTrimLeadership;
        }

        /// <summary>
        /// Each full Cooldown of accumulated time removes one win, and the remainder is kept. For
        /// example, _time 7300 gives num 2, lowers the count by 2 and leaves _time at 100.
        /// </summary>
        public void Step(float dt) {
            this._time += dt;

            if (this._time >= Cooldown) {
                int num = Mathf.Max(0, Mathf.FloorToInt(this._time / Cooldown));
                this._countWin = Mathf.Max(0, this._countWin - num);
                this._time -= num * Cooldown;
            }
        }

        /// <summary>
        /// Must run after BattleResult is filled in, because it multiplies the current values.
        /// Calling it twice for one battle would scale twice and count two wins. At MaxCountWin
        /// wins, every reward is zero and the count stays unchanged.
        /// </summary>
        public void ConfigurationBattleResult() {
            if (this._countWin >= MaxCountWin) {
                BattleResult.goldPlus = 0;
                BattleResult.goldMinus = 0;
                BattleResult.xp = 0;
                return;
            }

            // The coefficients use the count before it is raised. At 5 wins, gold is 0.4-0.1=0.3
            // and xp is 1.0-0.25=0.75. With goldPlus 100, goldMinus 50 and xp 40, the results are
            // 30, 15 and 30.
            float decreaseGold = Mathf.Max(0, StartCoeffGold - this._countWin * DeltaDecreaseCoeffGold);
            float decreaseXp = Mathf.Max(0, StartCoeffExp - this._countWin * DeltaDecreaseCoeffExp);
            ++this._countWin;

            BattleResult.goldPlus = Mathf.RoundToInt(BattleResult.goldPlus * decreaseGold);
            // goldMinus is capped at the already-reduced goldPlus.
            BattleResult.goldMinus = Mathf.Min(BattleResult.goldPlus, Mathf.FloorToInt(BattleResult.goldMinus * decreaseGold));
            BattleResult.xp = Mathf.FloorToInt(BattleResult.xp * decreaseXp);
        }

        private const float Cooldown = 3600;
        private const int MaxCountWin = 20;

        private const float StartCoeffGold = 0.4f;
        private const float DeltaDecreaseCoeffGold = 0.02f;

        private const float StartCoeffExp = 1.0f;
        private const float DeltaDecreaseCoeffExp = 0.05f;

        private int _countWin;
        private float _time;
    }
}
