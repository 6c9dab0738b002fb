using System;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	// A battle against another client, set up from the duel server's session message: our index, the seed both clients
	// share, our army and the enemy's as the server passed them on, and the rules of leaving early. Both clients build the
	// same field from it: player 0 stands left, player 1 right. What comes over the socket goes to the players' filters;
	// a lost connection turns the battle offline as PvpBattleOfflineMode tells.
	public class PvpBattleConfiguration : BattleConfiguration
	{
		public const int SurrenderCode = 4001;

		// Phrases of the battle chat, sent by index: "!" an emoticon, "#" a message of the player's own.
		public static readonly string[] ChatMessages =
		{
			"Greeting", "GoodLuck", "WellPlayed", "Thanks", "Oops", "Hurry", "#CustomMessage", "!Smile", "!Laugh", "!Angry", "!Cry",
		};

		protected DuelsEnemy[] _players;
		protected int _playerIndex;
		protected int _enemyIndex;
		protected WebSocketConnection _connection;
		protected AILogicState _aiState = new AILogicState();
		protected List<IWebSocketEventFilter> _messageFilters = new List<IWebSocketEventFilter>();
		protected bool? _showLocalDisconnect;
		protected bool? _showRemoteDisconnect;

		private readonly int _seed;
		private readonly bool _autoSurrender;
		private Popup _offlinePopup;

		public PvpBattleConfiguration(WebSocketConnection connection, JValue message)
		{
			_connection = connection;
			_connection.onEvent += Filter;
			_playerIndex = message.Int("index");
			_enemyIndex = 1 - _playerIndex;
			_seed = message.Int("seed");

			var army = message.Array("army");
			_players = new DuelsEnemy[army != null ? 3 : 2];
			_players[_playerIndex] = DuelsEnemy.Read(message.Value("player"), true);
			_players[_enemyIndex] = DuelsEnemy.Read(message.Value("enemy"), true);
			if (army != null)
			{
				// A campaign battle the clan helps in brings its units with their counts; a raid boss stands alone.
				var units = message.Object("campaignParams").Array("units");
				if (units == null)
				{
					units = new JArray(army.Count);
					for (int i = 0; i < army.Count; i++)
						units.Add(new JObject(2) { { "id", army[i].String() }, { "count", 1 } });
				}
				_players[2] = DuelsEnemy.Read(new JObject(1) { { "army", units } }, false);
			}

			goldFactor = message.Float("goldFactor", 1f);
			escapeRound = message.Int("escapeRound", 3);
			cooldown = message.Value("cooldown") != null ? message.Float("cooldown") : (float?)null;
			surrenderEarlyCooldown = message.Value("surrenderEarlyCooldown") != null ? message.Float("surrenderEarlyCooldown") : (float?)null;
			resetLateCooldown = message.Bool("resetLateCooldown");
			reportStateOnCheck = message.Bool("reportStateOnCheck");
			_autoSurrender = message.Bool("autoSurrender", true);
			scene = Tables.Leagues[Tables.GetPlayerLeague(_players[0].rating)].Arena;
		}

		public override string category { get { return "PvP"; } }

		public virtual string playerLogId { get { return "pvp"; } }

		public IPlayerProvider enemy { get { return _players[_enemyIndex]; } }

		public PvpBattleScriptBase script { get; private set; }

		public float goldFactor { get; protected set; }

		// The round before which leaving costs the cooldown of a duel.
		public int escapeRound { get; private set; }

		public float? cooldown { get; private set; }

		public float? surrenderEarlyCooldown { get; private set; }

		public bool resetLateCooldown { get; private set; }

		public bool reportStateOnCheck { get; private set; }

		public PvpBattleOfflineMode offlineModes { get; private set; }

		public int? disconnectRound { get; private set; }

		public int? remoteDisconnectRound { get; private set; }

		public bool isDisconnected { get { return offlineModes != PvpBattleOfflineMode.None; } }

		// A player who lost the connection gives the battle up at their next decision.
		public bool autoSurrender
		{
			get { return _autoSurrender && (offlineModes & PvpBattleOfflineMode.LocalDisconnect) != 0; }
		}

		// ... and takes no gold if that was before the escape round.
		public bool autoSurrenderNoGold
		{
			get { return autoSurrender && disconnectRound.Value < escapeRound; }
		}

		public static PvpBattleConfiguration CreateConfiguration(WebSocketConnection connection, JValue message)
		{
			return message.Bool("friendly")
				? new FriendlyPvpBattleConfiguration(connection, message)
				: new PvpBattleConfiguration(connection, message);
		}

		// The first way the battle went offline is the one that counts.
		public void ReportDisconnect(PvpBattleOfflineMode mode)
		{
			if (isDisconnected)
				return;
			offlineModes = mode;
			var round = BattleScene.current ? BattleScene.current.currentRound : 0;
			if (mode == PvpBattleOfflineMode.LocalDisconnect || mode == PvpBattleOfflineMode.LocalSurrender)
			{
				disconnectRound = round;
				_showLocalDisconnect = mode == PvpBattleOfflineMode.LocalDisconnect;
			}
			else
			{
				remoteDisconnectRound = round;
				_showRemoteDisconnect = true;
			}
		}

		// Run each frame by the battle script: the socket's closing or failure, and the popup telling of it.
		public void Poll()
		{
			if (_messageFilters.Count == 0)
				return;
			WebSocketEvent e;
			while (_connection.GetEvent(out e))
			{
				if (e.type == WebSocketEventType.Close)
					ReportDisconnect(e.intValue == SurrenderCode ? PvpBattleOfflineMode.RemoteSurrender : PvpBattleOfflineMode.RemoteDisconnect);
				else if (e.type == WebSocketEventType.Error)
					ReportDisconnect(PvpBattleOfflineMode.LocalDisconnect);
			}
			if (!_offlinePopup && !BattleScene.current.isFinished && (_showRemoteDisconnect == true || _showLocalDisconnect == true && !autoSurrender))
				_offlinePopup = ShowOfflinePopup();
		}

		public virtual Popup ShowOfflinePopup()
		{
			if ((offlineModes & PvpBattleOfflineMode.LocalSurrender) != 0)
				return null;

			if (_showLocalDisconnect == true)
			{
				_showLocalDisconnect = false;
				return AlertPopup.Create(Localization.GetMessage(!autoSurrender ? "PvpRemoteBattlePlayer.LostConnection"
					: autoSurrenderNoGold ? "PvpRemoteBattlePlayer.LostConnectionOfflineNoGold" : "PvpRemoteBattlePlayer.LostConnectionOffline"));
			}

			if (_showRemoteDisconnect == true)
			{
				_showRemoteDisconnect = false;
				return AlertPopup.Create(Localization.GetMessage((offlineModes & PvpBattleOfflineMode.RemoteSurrender) != 0
					? "PvpRemoteBattlePlayer.EnemySurrendered" : "PvpRemoteBattlePlayer.EnemyDisconnected"));
			}

			return null;
		}

		public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
		{
			return GetSlot(ref _players[_playerIndex], index, out slot);
		}

		public override bool GetEnemySlot(int index, out BattleSlotConfiguration slot)
		{
			return GetSlot(ref _players[_enemyIndex], index, out slot);
		}

		protected static bool GetSlot(ref DuelsEnemy player, int index, out BattleSlotConfiguration slot)
		{
			var units = player != null ? player.army : null;
			CreatureMetadata unit;
			if (units == null || index < 0 || index >= units.Length || units[index].count <= 0 ||
			    !(unit = CreatureMetadata.Find(units[index].type)))
			{
				slot = new BattleSlotConfiguration();
				return false;
			}
			slot = new BattleSlotConfiguration { creature = unit, count = units[index].count };
			return true;
		}

		public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
		{
			if (location != PlayerLocation.Left && location != PlayerLocation.Right)
				return null;
			int index = location == PlayerLocation.Left ? 0 : 1;
			if (index == _playerIndex)
			{
				var player = DevToolsScreen.devPvpModeEnabled ? host.AddComponent<PvpLocalAIBattlePlayer>() : host.AddComponent<PvpLocalBattlePlayer>();
				player.side = PlayerSide.Player;
				_messageFilters.Add(player.Setup(this, index, _players[index], _connection, _aiState));
				return player;
			}
			var remote = host.AddComponent<PvpRemoteBattlePlayer>();
			remote.side = PlayerSide.Enemy;
			_messageFilters.Add(remote.Setup(this, index, _players[index], _players[index].id, _connection, _aiState));
			BattleScene.current.ui.ConfigureDuelUI(location);
			return remote;
		}

		protected virtual PvpBattleScriptBase CreateBattleScript(BattleScene scene)
		{
			return scene.gameObject.AddComponent<PvpBattleScriptBase>();
		}

		public override void AwakeBattleScene(BattleScene scene)
		{
			base.AwakeBattleScene(scene);
			// Both clients play out the same battle from the session, which doesn't hold the morale that the default
			// script reads from this player's own squad: no side gets it.
			UnityEngine.Object.DestroyImmediate(scene.GetComponent<MoraleBattleScript>());
			script = CreateBattleScript(scene);
			script.config = this;
			script.enemyId = _players[_enemyIndex].id;
			script.arenaRandomSeed = _seed;
			ConfigurateEnemyIcon(_enemyIndex, scene);
		}

		protected void ConfigurateEnemyIcon(int index, BattleScene scene)
		{
			var player = _players[index];
			scene.ui.duelController.opacity = 1f;
			scene.ui.duelEnemyName.text = player.name;
			Utilities.ScaleTextWidth(scene.ui.duelEnemyName, 190);
			scene.ui.duelEnemyRating.text = player.rating.ToString();
			scene.ui.heroEnemyButton.IsEnabled = true;
			scene.ui.heroEnemyButton.Tap = b => HeroProfilePopup.Create(player);
		}

		public override void ConfigureBattleResult(BattleScene scene)
		{
			ConfigureBattleResultBase(scene,
				BattleResult.winMode == BattleWinMode.CancelBattle && autoSurrenderNoGold ? 0f : goldFactor * (script ? script.goldFactor : 1f),
				script ? script.xpFactor : 1f);
			if (script && script.useWinCountFactor)
				Player.current.duelSettings.ConfigurationBattleResult();
			if (BattleResult.win)
				Player.current.chestDuels.ResetTimeDuel();
		}

		public override void BattleStart(BattleScene scene)
		{
			Player.current.LogAction("battle." + playerLogId + ".start", new JObject
			{
				{ "enemy", _players[_enemyIndex].id },
				{ "army", GetPlayerArmyLog() },
			});
		}

		public override void BattleEnd(BattleScene scene, bool win)
		{
			var log = new JObject
			{
				{ "enemy", _players[_enemyIndex].id },
				{ "offline", (int)offlineModes },
			};
			FillBattleEndLog(scene, log);
			Player.current.LogAction("battle." + playerLogId + ".end", log);
		}

		public override string FillAutoBattleLog(JObject log)
		{
			log["enemy"] = _players[_enemyIndex].id;
			log["army"] = GetPlayerArmyLog();
			return "battle." + playerLogId + ".auto";
		}

		// Both clients draw the battle's random numbers from the seed of the session.
		protected override void Grab()
		{
			UnityEngine.Random.InitState(_seed);
		}

		public override void Dispose()
		{
			_connection.Dispose();
		}

		private bool Filter(ref WebSocketEvent e)
		{
			foreach (var filter in _messageFilters)
			{
				if (filter.Filter(ref e, _connection))
					return true;
			}
			return false;
		}
	}
}
