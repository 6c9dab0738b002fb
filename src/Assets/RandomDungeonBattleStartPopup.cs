/*
 * Battle start popup for a random dungeon: it leaves the player panel unconfigured, shows a fixed
 * squad-creation text and shows the bonus gold as a percent.
 */
using System;

using RalteNex;

using UnityEngine;
using UnityEngine.UI;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class RandomDungeonBattleStartPopup : BattleStartPopup
	{
        public RandomDungeonData data;

        protected override void ConfigurePlayerPanel()
        {
        }

        protected override void ConfigureRefillText()
        {
            refillText.text = Localization.GetMessage("RandomDungeonBattleStartPopup.SquadWillCreated");
        }

        protected override void ConfigureRewardLabel()
        {
            // Leaves the label unchanged while data is unset; a coeffBonusGold of 0.5 shows as 50.
            if (data != null)
                rewardLabel.text = String.Format(Localization.GetMessage("RandomDungeonBattleStartPopup.GoldPercent"), 
                                                                         Mathf.RoundToInt(data.coeffBonusGold * 100f));
        }
    }
}
