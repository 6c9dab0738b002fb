/*
 * Drives the local player's side of an online duel or raid-boss battle: each move, immediate
 * command, chat message and battle end made here is forwarded as JSON over a WebSocket connection.
 * Setup creates a nested State that acts both as the human decision state and as the socket event
 * filter, so the caller must register the returned filter for "result" and "check" messages to
 * reach this player. Decisions that come from the AI state are never forwarded. OnBeforeWin sends
 * the end-of-battle report and then waits for the server's result, which OnResult writes into the
 * battle script. Chat sending is rate-limited with shared timestamps and a counter.
 */
using System;
using System.Collections;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

// ReSharper disable Unity.NoNullPatternMatching

namespace BravelandOnline
{
	public class PvpLocalBattlePlayer : PvpBattlePlayerBase
	{
		/// <summary>
		/// Chat rate limits: at least ChatInterval1 seconds between messages, and at most
		/// ChatCount2 messages (ChatCountRaid in raid-boss battles) until ChatInterval2 seconds
		/// pass with no message.
		/// </summary>
		private const float ChatInterval1 = 1f;
		private const float ChatCount2 = 5f;
		private const float ChatCountRaid = 10f;
		private const float ChatInterval2 = 60f;

		private WebSocketConnection _connection;
		private SpellsButton _specialButton;
		private State _state;
		protected BattleStateBase _aiState;
		private bool _hasResult;
		private bool _cooldownRestored;
		private float _chatTime1;
		private float _chatTime2;
		/// <summary>
		/// Messages sent in the current window; reset only when ChatInterval2 seconds have passed
		/// since the last message.
		/// </summary>
		private int _chatCounter2;
		/// <summary>
		/// Set by Greet; hero taps do not open chat until then.
		/// </summary>
		private bool _greeted;

		/// <summary>
		/// Returns the State so the caller can attach it to the connection; without that, OnResult
		/// never fires and "check" pings get no reply.
		/// </summary>
		public IWebSocketEventFilter Setup(PvpBattleConfiguration config, int index, IPlayerProvider player,
			WebSocketConnection connection, AILogicState ai)
		{
			Setup(index, config, player);

			_connection = connection;
			_aiState = ai;

			_state = new State(index, config, connection);
			_state.onResult = OnResult;

			return _state;
		}

		/// <summary>
		/// Called from State.Filter on a "result" message; setting _hasResult ends the wait loop in
		/// OnBeforeWin early. The gold, xp and win-count factors are overwritten only when the
		/// message has them.
		/// </summary>
		private void OnResult(JValue obj)
		{
			_hasResult = true;
			if (config.script)
			{
				config.script.rankDelta = obj.Int("delta");
				config.script.prestigeDelta = obj.Int("prestigeDelta");

				JValue v;
				if ((v = obj.Value("goldFactor")) != null)
				{
					config.script.goldFactor = v.Float();
				}

				if ((v = obj.Value("xpFactor")) != null)
				{
					config.script.xpFactor = v.Float();
				}

				if ((v = obj.Value("useWinCountFactor")) != null)
				{
					config.script.useWinCountFactor = v.Bool();
				}
			}
		}

		/// <summary>
		/// The AI state is used when required; OnBeforeProcessDecision and OnBeforeProcessCommand
		/// compare against it so AI moves are not echoed to the server.
		/// </summary>
		public override BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAi)
		{
			return requireAi ? _aiState : _state;
		}

		public override IEnumerator OnBeforeProcessDecision(BattleScene scene, BattleStateBase source,
			ref BattleDecision decision)
		{
			// Kill decisions are cancelled locally and never sent.
			if (decision.type == BattleDecisionType.Kill)
			{
				decision = BattleDecision.None;
				return null;
			}

			if (source != _aiState)
			{
				Send(ref decision);
			}

			return null;
		}

		public override IEnumerator OnBeforeProcessCommand(BattleScene scene, BattleStateBase source,
			BattleImmediateCommand command)
		{
			if (source != _aiState)
			{
				Send(command);
			}

			return null;
		}

		public override IEnumerator OnBeforeWin(BattleScene scene, BattlePlayerBase winner, BattleWinMode mode)
		{
			if (!winner)
			{
				yield break;
			}

			var goldPlus = -1;
			var goldMinus = -1;
			// Raid gold factor: 0 when the battle was cancelled and autoSurrenderNoGold is set,
			// goldFactor when a script exists and the reward is not low, otherwise 1; the winner
			// then gets _goldWin on top. In other battles both gold values stay at -1.
			if (scene.isRaidbossBattle)
			{
				var winnerIsMe = winner && winner.side == PlayerSide.Player;
				var raidBattleConfiguration = config as RaidbossBattleConfiguration;
				BattleConfiguration.CalculateBattleGold(scene,
					mode == BattleWinMode.CancelBattle && raidBattleConfiguration.autoSurrenderNoGold
						? 0
						: (raidBattleConfiguration.script && !raidBattleConfiguration._isLowReward
							? raidBattleConfiguration.goldFactor
							: 1),
					winnerIsMe, out goldPlus, out goldMinus);
				goldPlus += winnerIsMe && raidBattleConfiguration != null ? raidBattleConfiguration._goldWin : 0;
			}

			// Fraction of the CPU army's leadership that died, for example 30 dead of 120 total
			// gives 0.25.
			var enemyLossFactor = BattleConfiguration.CalcDeadLeadership(BattleScene.current.cpuPlayer.totalArmy) /
			                      BattleConfiguration.CalcFullLeadership(BattleScene.current.cpuPlayer.totalArmy);

			SendWin(winner == this, enemyLossFactor, goldPlus, goldMinus);
			// Two frames pass before polling starts.
			yield return null;
			yield return null;

			// Waits up to 15 unscaled seconds for the server result, stopping early on a result or
			// a disconnect; the battle proceeds either way.
			const float resultTimeout = 15;
			var time = resultTimeout;
			while (time > 0 && !_hasResult && !config.isDisconnected)
			{
				yield return null;
				time -= Time.unscaledDeltaTime;
			}
		}

		public override void Initialize(SpellsButton specialButton)
		{
			base.Initialize(specialButton);
			_specialButton = specialButton;

			// Removed again in OnWin.
			Player.current.onCustomMessageSend.AddListener(SendChatCustom);
		}

		public override Popup OnEscapePrompt(WaitingForPlayerActionState state, ref bool useDefaultLogic)
		{
			// The custom prompt appears only while a cooldown exists, the escape round has not
			// been reached and the cooldown has not been restored; it shows the escape round and
			// surrenderEarlyCooldown when set, otherwise cooldown.
			if (_cooldownRestored || state.scene.currentRound >= config.escapeRound || !config.cooldown.HasValue)
			{
				return base.OnEscapePrompt(state, ref useDefaultLogic);
			}

			useDefaultLogic = false;

			var popup = PromptPopup.Create(string.Format(Localization.GetMessage("PvpLocalBattlePlayer.LeaveBattle"),
				config.escapeRound,
				Utilities.MakeTimeOneComponent((int) (config.surrenderEarlyCooldown ?? config.cooldown).Value)));
			popup.onResult = p => state.OnEscapeResult(p.result == PromptPopupResult.Yes);
			return popup;
		}

		public override IEnumerator ProcessSpecialButton(WaitingForPlayerActionState state)
		{
			var popup = SpellsCastNewPopup.Spawn(_specialButton.spellsPopupPrototype, this, state);
			state.Wait(popup);

			var scene = state.scene;
			scene.skipPhase = false;
			if (scene.tutorial != null)
			{
				var d = state.currentDecision;
				while (scene.tutorial.ProcessDecisionPhase(scene, BattleTutorialDecisionPhase.SpecialPopupStart, ref d))
				{
					yield return null;
				}

				if (d.cancel)
				{
					scene.skipPhase = true;
				}
			}

			// A tutorial cancel at the popup-start phase removes the spell popup and clears the
			// state's wait.
			if (scene.skipPhase)
			{
				Destroy(popup.gameObject);
				state.Wait(null);
			}
		}

		public override void RefreshSpecialButton()
		{
			_specialButton.value = runes;
		}

		public override int AddRunes(int value, bool buy, AnimationSequence animationSequence)
		{
			return BattlePlayer.AnimateAddRunes(base.AddRunes(value, buy, animationSequence), this, animationSequence);
		}

		public override bool CheckSpellAvailable(Spell spell)
		{
			return runes >= spell.runeCost;
		}

		public override BattleHero InitializeHero(BattleHeroSpot spot)
		{
			var result = base.InitializeHero(spot);
			if (result)
			{
				result.SetTap(
					b =>
					{
						if (!_greeted)
						{
							return;
						}

						// The tap time is captured here and later used for the counters when a
						// message is picked, so a slow pick is timed from the tap.
						var time = Time.realtimeSinceStartup;
						var count2 = BattleScene.current.isRaidbossBattle ? ChatCountRaid : ChatCount2;
						// Same limit as SendChatCustom. Example with the limit of 5: messages at
						// 0, 2, 4, 6 and 8 seconds bring the counter to 5; a tap at 10 is refused
						// because 10−8 < 60; a tap at 69 passes and resets the counter to 1.
						if (time - _chatTime1 < ChatInterval1 ||
						    _chatCounter2 >= count2 && time - _chatTime2 < ChatInterval2)
						{
							AlertPopup.Create(
								string.Format(Localization.GetMessage("PvpLocalBattlePlayer.MessageCounter"), ChatInterval1,
									count2));
							return;
						}

						var panel = (PvpChatPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/PvpChatPopup"));
						panel.onPick = index =>
						{
							// Ignores a cancel or out-of-range index without touching the
							// counters.
							if (index < 0 || index >= PvpBattleConfiguration.ChatMessages.Length)
							{
								return;
							}

							if (time - _chatTime2 >= ChatInterval2)
							{
								_chatCounter2 = 0;
							}

							_chatCounter2++;
							_chatTime1 = time;
							_chatTime2 = time;

							SendChat(index);

							if (_hero)
							{
								var s = PvpBattleConfiguration.ChatMessages[index];
								// Entries starting with '!' are spoken as they are; others are
								// treated as a localization key of the form
								// BattlePhrases.<name>.Text.
								if (s[0] == '!')
								{
									_hero.Say(PvpBattleConfiguration.ChatMessages[index]);
								}
								else
								{
									_hero.Say("BattlePhrases." + PvpBattleConfiguration.ChatMessages[index] + ".Text");
								}
							}
						};
					});

				var bundle = PPSpriteBundle.Load("BattleFieldUI");
				if (bundle)
				{
					var iconObject = new GameObject("ChatIcon");
					iconObject.transform.parent = result.transform;
					iconObject.SetActive(true);
					iconObject.transform.localPosition = Tables.faceLocation[result.skinClassName];
					var icon = iconObject.AddComponent<PPSprite>();
					// The icon is mirrored horizontally for a right-side hero, except in raid-boss
					// battles.
					icon.scale = new Vector2(location == PlayerLocation.Left ||
					                         BattleScene.current.isRaidbossBattle
						? 1
						: -1, 1);
					icon.spriteBundle = bundle;
					icon.startSprite = "chat_icon";
					icon.opacity = 1;
				}
			}

			return result;
		}

		public override IEnumerator StartNewTurn()
		{
			// Once the escape round is reached, the duel cooldown is restored a single time;
			// _cooldownRestored also switches OnEscapePrompt back to the default logic.
			if (config.resetLateCooldown && BattleScene.current.currentRound >= config.escapeRound &&
			    !_cooldownRestored)
			{
				_cooldownRestored = true;
				Player.current.chestDuels.RestoreCooldownDuel(config.cooldown);
			}

			return base.StartNewTurn();
		}

		public override IEnumerator OnWin(BattleScene scene, BattlePlayerBase winner)
		{
			if (side == PlayerSide.Player)
			{
				TransferRunesToPlayer(runes, maxRunes, startRunes);
			}

			Player.current.onCustomMessageSend.RemoveListener(SendChatCustom);

			return null;
		}

		public override bool Greet(CreatureFaction? previousFaction)
		{
			_greeted = true;
			return base.Greet(previousFaction);
		}

		private void Send(ref BattleDecision decision)
		{
			if (config.isDisconnected)
			{
				return;
			}

			// Exit means surrender: stats are sent, the disconnect is reported as a local
			// surrender, and the socket closes with code 4001 instead of sending the decision.
			if (decision.type == BattleDecisionType.Exit)
			{
				BattleScene.current.SendBattleStats();
				config.ReportDisconnect(PvpBattleOfflineMode.LocalSurrender);
				_connection.Disconnect(4001, "Surrender");
				return;
			}

			var jsonData = new JObject(5) { { "c", "ad" } };
			decision.WriteJson(jsonData);
			_connection.Send(jsonData, 0);
		}

		private void Send(BattleImmediateCommand command)
		{
			if (config.isDisconnected)
			{
				return;
			}

			var jsonData = new JObject(4) { { "c", "ac" } };
			command.WriteJson(jsonData);
			_connection.Send(jsonData, 0);
		}

		private void SendChat(int chatMessageId)
		{
			if (config.isDisconnected)
			{
				return;
			}

			// Preset chat carries the message index "i"; SendChatCustom sends free text under
			// "msg".
			var jsonData = new JObject(2) { { "c", "m" }, { "i", chatMessageId } };
			_connection.Send(jsonData, 2);
		}

		private void SendWin(bool win, float enemyLossFactor, int goldPlus, int goldMinus)
		{
			if (config.isDisconnected)
			{
				return;
			}

			_connection.Send(new JObject(4)
			{
				{ "c", "end" },
				{ "win", win },
				{ "loss", enemyLossFactor },
				{ "goldPlus", goldPlus },
				{ "goldMinus", goldMinus },
				{ "bless", Convert.ToInt32(Player.current.blessing.hasBlessing) },
				{ "kills", config.script ? config.script.kills : 0 }
			}, 0);
		}

		private void SendChatCustom(string message)
		{
			if (config.isDisconnected)
			{
				return;
			}

			var time = Time.realtimeSinceStartup;
			var count2 = BattleScene.current.isRaidbossBattle ? ChatCountRaid : ChatCount2;
			if (time - _chatTime1 < ChatInterval1 ||
			    _chatCounter2 >= count2 && time - _chatTime2 < ChatInterval2)
			{
				AlertPopup.Create(
					string.Format(Localization.GetMessage("PvpLocalBattlePlayer.MessageCounter"), ChatInterval1,
						count2));
				return;
			}

			if (time - _chatTime2 >= ChatInterval2)
			{
				_chatCounter2 = 0;
			}

			_chatCounter2++;
			_chatTime1 = time;
			_chatTime2 = time;

			var jsonData = new JObject(2) { { "c", "m" }, { "msg", message } };
			_connection.Send(jsonData, 2);
			// The hero shows the text with a '#' prefix, so it is displayed rather than looked up.
			_hero.Say("#" + message, false);
		}

		/// <summary>
		/// Wraps a WaitingForPlayerActionState for the human player's turns and also filters socket
		/// events for this battle.
		/// </summary>
		private class State : BattleStateBase, IWebSocketEventFilter
		{
			public Action<JValue> onResult;
			private WaitingForPlayerActionState _state;
			private WebSocketConnection _connection;
			private PvpBattleConfiguration _config;

			public State(int playerIndex, PvpBattleConfiguration config, WebSocketConnection connection)
			{
				_state = new WaitingForPlayerActionState();
				_connection = connection;
				_config = config;
			}

			/// <summary>
			/// Forwards the inner state's steps. While autoSurrender is set, each step first waits
			/// for the offline popup to be destroyed and then force-cancels the battle. After the
			/// inner state ends in auto-defense, a raid-boss battle is cancelled, and any other
			/// battle has its connection disposed.
			/// </summary>
			public override IEnumerator Logic(bool newCreature)
			{
				_state.scene = scene;
				var e = _state.Logic(newCreature);
				while (e.MoveNext())
				{
					if (_config.autoSurrender)
					{
						var popup = _config.ShowOfflinePopup();
						while (popup)
						{
							yield return null;
						}

						_state.ForceCancelBattle();
					}

					yield return e.Current;
				}

				if (_state.isAutoDefense && _state.scene.isRaidbossBattle)
				{
					_state.ForceCancelBattle();
				}
				else if (_state.isAutoDefense)
				{
					_connection.Dispose();
				}
			}

			/// <summary>
			/// Returns true only for "result", which consumes the event; "check" is answered with
			/// "checked" but still returns false, so other handlers see it too.
			/// </summary>
			public bool Filter(ref WebSocketEvent e, WebSocketConnection connection)
			{
				if (e.type != WebSocketEventType.Message)
				{
					return false;
				}

				if (e.jsonValue == null)
				{
					return false;
				}

				var c = e.jsonValue.String("c");
				if (c == "result")
				{
					if (onResult != null)
					{
						onResult(e.jsonValue);
					}

					var status = e.jsonValue.Object("status");
					if (status != null)
					{
						Player.current.UpdateRemoteStatus(status, true);
					}

					return true;
				}

				if (c == "check")
				{
					var checkedJson = new JObject { { "c", "checked" } };
					// When reportStateOnCheck is set, the reply carries the scene's state log, or
					// "unknown" when there is no scene.
					if (_config != null && _config.reportStateOnCheck)
					{
						var stateLog = new JObject();
						if (scene)
						{
							scene.FillStateLog(stateLog);
							checkedJson["state"] = stateLog;
						}
						else
						{
							checkedJson["state"] = "unknown";
						}
					}
					if (_connection != null)
					{
						_connection.Send(checkedJson, -1);
					}
				}

				return false;
			}
		}
	}
}
