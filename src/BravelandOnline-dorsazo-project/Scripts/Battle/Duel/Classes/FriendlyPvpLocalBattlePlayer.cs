/*
 * Local duel player that fights with full spell runes and, in OnWin, restores the rune count saved
 * at configuration.
 */
using BravelandOnline.Core;

namespace BravelandOnline {
    public class FriendlyPvpLocalBattlePlayer : PvpLocalBattlePlayer {
        private int _runesBeforeStart;

        public override System.Collections.IEnumerator OnWin(BattleScene scene, BattlePlayerBase winner) {
            // Spending the whole current amount brings runes to zero before the saved count is
            // added back.
            Player.current.SpendRunes(Player.current.runes);
            Player.current.AddRunes(_runesBeforeStart);
            return null;
        }

        public override void Configure()
        {
            base.Configure();
            maxRunes = spellProvider.GetMaxRunes();
            runes = maxRunes;
            startRunes = runes;
            _runesBeforeStart = Player.current.runes;
        }
    }
}
