/*
 * Battle start popup for a dungeon that restricts which squad slots the player may use. After the
 * base class configures the player panel, reacts to picked units or changes preset, it walks the
 * slots with LockSlots. LockSlots locks each RestrictedSquadBattleStartUnitPlayer whose index data
 * does not allow. The refill text states how many squads may be used, and the reward label shows
 * the bonus gold percent.
 */
using RalteNex;
using BravelandOnline.Core;

namespace BravelandOnline
{
    public class RestrictedSquadDungeonBattleStartPopup : BattleStartPopup
    {
        [System.NonSerialized]
        public RestrictedSquadDungeonData data;

        protected override void ConfigurePlayerPanel()
        {
            base.ConfigurePlayerPanel();
            _playerPanel.UpdateSlots(LockSlots);
        }

        protected override void ConfigureRefillText()
        {
            // Five or more squads get the text with no count. Fewer squads insert the number,
            // followed by the singular, genitive or genitive-plural noun that matches it.
            if (data.amountSquad >= 5)
                refillText.text = string.Format(Localization.GetMessage("RestrictedSquadDungeonBattleStartPopup.WinUsingAll"));
            else
                refillText.text = string.Format(Localization.GetMessage("RestrictedSquadDungeonBattleStartPopup.WinUsingOnly"),
                                                data.amountSquad,
                                                RalteNex.PPText.Decline(data.amountSquad,
                                                        Localization.GetMessage("Common.Squad"),
                                                        Localization.GetMessage("Common.SquadGenitive"),
                                                        Localization.GetMessage("Common.SquadGenitivePlural"))
                                               );
        }

        protected override void ConfigureRewardLabel()
        {
            if (data != null)
                rewardLabel.text = string.Format(Localization.GetMessage("RestrictedSquadDungeonBattleStartPopup.GoldPercent"),
                                                                         UnityEngine.Mathf.RoundToInt(data.coeffBonusGold*100f));
        }

        protected override void OnUnitsPickedChanged(Player player)
        {
            base.OnUnitsPickedChanged(player);
            _playerPanel.UpdateSlots(LockSlots);
        }

        protected override void OnChangePreset()
        {
            base.OnChangePreset();
            _playerPanel.UpdateSlots(LockSlots);
        }


        private void LockSlots(BattleStartUnit slot)
        {
            // Slots of other types fail the cast and are left alone; Unity's bool test on the
            // component also treats null as false.
            var lockableSlot = slot as RestrictedSquadBattleStartUnitPlayer;
            if (lockableSlot && !data.IsAvailableSlot(lockableSlot.index))
                lockableSlot.Lock();
        }
    }
}
