/*
 * A battle start popup for faction dungeons that lets only squads of the event's current faction
 * start. Check runs after configuration, after preset changes and after unit pick changes. It
 * caches its result in _correctPlayerArmy and colours the hint. StartBattle refuses a wrong army
 * or a faction hero that has not been bought, and records the faction before starting.
 */
using UnityEngine;
using System;
using BravelandOnline.Core;


namespace BravelandOnline
{
	public class FactionDungeonBattleStartPopup : BattleStartPopup
	{
		
		public FactionDungeonBattleStartPanel factionPanel;

		[NonSerialized]
		public FactionDungeonData data;
		
		[NonSerialized]
		public FactionDungeonEvent factionEvent;

		private bool _correctPlayerArmy =  false;
		
		protected override BattleStartPanel playerPanelPrototype
		{
			// Uses factionPanel as the player panel prototype when it is assigned, so OnConfigure
			// can cast _playerPanel to the faction panel.
			get { return factionPanel != null ? factionPanel : base.playerPanelPrototype; }
		}


		protected override void OnConfigure()
		{
			base.OnConfigure();

			FactionDungeonBattleStartPanel panel = _playerPanel as FactionDungeonBattleStartPanel;

			if (panel != null)
				panel.UpdateFaction(factionEvent.currentFaction);

			Check();
		}

		protected override void OnChangePreset()
		{
			base.OnChangePreset();

			Check();
		}
		
		protected override void ConfigureRefillText()
		{
			refillText.text = string.Format(RalteNex.Localization.GetMessage("FactionDungeonBattleStartPopup.OnlyFactionSquad"), Tables.Factions[(int)factionEvent.currentFaction].GetTitleNominative());
		}

		protected override void ConfigureRewardLabel()
		{
			if (data != null)
				rewardLabel.text = string.Format(RalteNex.Localization.GetMessage("FactionDungeonBattleStartPopup.GoldPercent"), Mathf.RoundToInt(data.coeffBonusGold * 100.0f));
		}

		private void Check()
		{
			bool correct = true;
			bool empty = true;
			// Only the first five slots are checked. One creature of another faction makes the
			// army wrong, and an army with no filled slot also counts as wrong.
			for (var i = 0; i < 5; i++)
			{
				BattleSlotConfiguration slot;
				if (battleConfig.GetPlayerSlot(i, out slot))
				{
					empty = false;
					if (slot.creature.faction != factionEvent.currentFaction)
					{
						correct = false;
						break;
					}
				}
			}

			_correctPlayerArmy = empty ? false : correct;
			ChangeColor();
		}
		
		private void ChangeColor()
		{
			refillText.color = _correctPlayerArmy ? CommonUI.current.positiveColor : CommonUI.current.negativeColor;
		}

		protected override void StartBattle()
		{
			if (_correctPlayerArmy != true)
			{
				AlertPopup.Create(RalteNex.Localization.GetMessage("FactionDungeonBattleStartPopup.BadSquad"));
				return;
			}

            PlayerFactionData playerFaction = Player.current.GetFaction(factionEvent.currentFaction);

            if (playerFaction == null || !playerFaction.isBought)
            {
                AlertPopup.Create(string.Format(RalteNex.Localization.GetMessage("FactionDungeonBattleStartPopup.NeedHero"), Tables.Factions[(int)factionEvent.currentFaction].GetTitleNominative()));
				return;
            }

			// Stores the faction the battle starts with before handing over to the base
			// StartBattle.
			factionEvent.startBattleFaction = factionEvent.currentFaction;
			base.StartBattle();	
		}

        protected override void OnUnitsPickedChanged(Player player)
        {
            base.OnUnitsPickedChanged(player);
            Check();
        }
	}
}
