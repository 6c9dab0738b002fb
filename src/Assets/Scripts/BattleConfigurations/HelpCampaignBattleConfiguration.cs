/*
 * Sets up a co-op campaign battle from a server message and inherits the raid-boss player setup.
 * The constructor reads the campaign parameters, then looks up the battle's loot in the campaign
 * data stored in Resources. AwakeBattleScene adds an ItemResourcesBattleScript carrying that loot.
 * CreateBattlePlayer scales the enemy CPU by the difficulty factor. Only the host sends the
 * world-map result event and the start and end action logs, and it marks the player to recheck the
 * map node after the battle.
 */
using System;

using UnityEngine;

using BravelandOnline.Core;
using LitJson;
using RalteNex;


namespace BravelandOnline
{
	public class HelpCampaignBattleConfiguration: RaidbossBattleConfiguration
	{
		string _campaign, _battle;
		string _nodeName;
		string _eventName;
		/// <summary>
		/// Defaults to 1 when absent, and a value of exactly 1 leaves the enemy CPU untouched in
		/// CreateBattlePlayer.
		/// </summary>
		float _difficultyFactor;
		ItemResourcesConfiguration _loot;
		/// <summary>
		/// Read from the top-level message rather than campaignParams, and it gates every world-map
		/// and action-log report.
		/// </summary>
		bool _host;

		public HelpCampaignBattleConfiguration(WebSocketConnection connection, JValue message)
			: base(connection, message)
		{
			JObject campaignParams = message.Object("campaignParams");

			_difficultyFactor = campaignParams.Float("difficultyFactor", 1f);
			_nodeName = campaignParams.String("nodeName");
			_eventName = campaignParams.String("eventName");
			_campaign = campaignParams.String("campaign");
			_battle = campaignParams.String("battle");
			_host = message.Bool("host");

			// A missing campaign asset throws here, so the configuration cannot be built without
			// the data its loot lookup depends on.
			TextAsset textData = Resources.Load<TextAsset>("Data/Campaign");
			if (textData == null)
				throw new System.Exception("No campaign data in resources");
			
			JValue data = JValue.FromJson(textData.text);
			// The lookup walks campaigns, then the campaign name, then battles, then the battle
			// name; a null battle throws with both names in the message.
			JObject battle = data.Object("campaigns").Object(_campaign).Object("battles").Object(_battle);
			if (battle == null)
				throw new System.Exception("No battle found: " + _campaign + ", " + _battle);

			scene = campaignParams.String("sc");
			// Can be null when FromJson rejects the loot block, and AwakeBattleScene and
			// GetPossibleItemResources both check for that.
			_loot = ItemResourcesConfiguration.FromJson(battle.Object("loot"));
		}

		public override bool coopOnly { get { return true; } }


		public static HelpCampaignBattleConfiguration CreateConfiguration(WebSocketConnection connection, JValue message)
		{
			return new HelpCampaignBattleConfiguration(connection, message);
		}

		public override void ConfigureBattleResult(BattleScene scene)
		{
			if (_host)
			{
				string nodeName = _nodeName;
				string eventName = _eventName;
				JObject eventParams;

				// A win reports three fields and a loss five, adding the gold result and the round
				// reached; each report carries a fresh random id.
				if (BattleResult.win)
				{
					eventParams = new JObject(3);
					eventParams.Add("win", true);
					eventParams.Add("finishedOn", DateTime.UtcNow);
					eventParams.Add("id", UnityEngine.Random.Range(int.MinValue, int.MaxValue));
				}
				else
				{
					eventParams = new JObject(5);
					eventParams.Add("win", false);
					eventParams.Add("finishedOn", DateTime.UtcNow);
					eventParams.Add("gold", BattleResult.gold);
					eventParams.Add("round", BattleScene.current.currentRound);
					eventParams.Add("id", UnityEngine.Random.Range(int.MinValue, int.MaxValue));
				}

				WorldMap.NotifyEvent(nodeName, eventName, eventParams);
			}

			// Runs before the zeroing below, so for losses by players under level 7 the base gold
			// deltas are discarded and such a defeat neither costs nor pays gold.
			ConfigureBattleResultBase(scene, 1f, 1f);

			if (!BattleResult.win && Player.current.level < 7)
			{
				BattleResult.goldMinus = 0;
				BattleResult.goldPlus = 0;
			}

			if (!string.IsNullOrEmpty(nodeName))
			{
				if (BattleResult.win)
					PlatformExtrasManager.current.LogWinBattle(_campaign, _battle);
				else
					PlatformExtrasManager.current.LogLoseBattle(_campaign, _battle);
			}
		}

		public override void AwakeBattleScene(BattleScene scene)
		{
			base.AwakeBattleScene(scene);

			if (_loot != null)
			{
				var com = scene.gameObject.AddComponent<ItemResourcesBattleScript>();
				com.lootConfig = _loot;
			}

			if (!string.IsNullOrEmpty(nodeName))
			{
				PlatformExtrasManager.current.LogStartBattle(_campaign, _battle);
			}
		}

		public override void GetPossibleItemResources(System.Collections.Generic.List<string> target)
		{
			if (_loot == null)
				return;

			// Capacity is grown once to fit every loot entry, then one id is appended per entry,
			// so a resource listed twice appears twice.
			if (target.Capacity < target.Count + _loot.items.Count)
				target.Capacity = target.Count + _loot.items.Count;
			
			for (int i = 0; i < _loot.items.Count; i++)
			{
				target.Add(Tables.ItemResources[_loot.items[i].itemResourceIndex].Id);
			}
		}

		public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
		{
			var playerBase = base.CreateBattlePlayer(location, host);
			// Only enemy players that are BattleCpuPlayer receive the factor; any other player
			// type is returned unchanged.
			if (_difficultyFactor != 1f && playerBase && playerBase.side == PlayerSide.Enemy)
			{
				BattleCpuPlayer cpu;
				if (cpu = playerBase as BattleCpuPlayer)
					cpu.adjustDifficulty = _difficultyFactor;
			}

			return playerBase;
		}

		public override Popup ShowOfflinePopup()
		{
			// Each disconnect flag produces its alert once and is then cleared; unlike the
			// raid-boss override, this does not touch the low-reward state.
			if ((offlineModes & PvpBattleOfflineMode.LocalSurrender) != 0)
				return null;

			if (_showLocalDisconnect != null && _showLocalDisconnect.Value)
			{
				_showLocalDisconnect = false;

				return AlertPopup.Create(Localization.GetMessage("PvpRemoteBattlePlayer.LostConnection"));
			}

			if (_showRemoteDisconnect != null && _showRemoteDisconnect.Value)
			{
				_showRemoteDisconnect = false;

				return AlertPopup.Create(Localization.GetMessage("RaidbossBattleConfiguration.Retreat"));
			}

			return null;
		}

		public override void BattleStart(BattleScene scene)
		{
			base.BattleStart(scene);

			if (_host)
			{
				JObject log = new JObject();
				log.Add("campaign", _campaign);
				log.Add("battle", _battle);
				log.Add("army", GetPlayerArmyLog());
				
				Player.current.LogAction("battle.campaign.start", log);
			}
		}

		public override bool GetEnemySlot(int index, out BattleSlotConfiguration slot)
		{
			// The placement row is chosen by enemy army size, for example three units use row 2.
			// The slot index is then looked up in that row, and its position, or -1 when absent,
			// goes to GetSlot.
			var units = Tables.UnitPlacement[_players[_enemyIndex].army.Length - 1];
			var translatedIndex = System.Array.IndexOf(units, index);
			return GetSlot(ref _players[_enemyIndex], translatedIndex, out slot);
		}

		public override void BattleEnd(BattleScene scene, bool win)
		{
			base.BattleEnd(scene, win);

			if (_host)
			{
				JObject log = new JObject();
				log.Add("campaign", _campaign);
				log.Add("battle", _battle);
				FillBattleEndLog(scene, log);
				Player.current.LogAction("battle.campaign.end", log);
				// Set only on the host, together with the end log, after the base end handling.
				Player.current.needCheckNode = true;
				Player.current.lastBattleWin = win;
			}
		}
	}
}
