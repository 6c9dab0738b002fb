using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;

namespace BravelandOnline
{
	// The other client's side: its decisions and commands come over the socket ("ad", "ac") and are carried out here in
	// the order they came; its chat ("m") is said by its hero. Once the connection is gone the AI plays it on, or, if it
	// surrendered as the enemy, its stacks fall one after another on its turn.
	public class PvpRemoteBattlePlayer : PvpBattlePlayerBase
	{
		private State _state;
		private int _id;

		public IWebSocketEventFilter Setup(PvpBattleConfiguration config, int index, IPlayerProvider player, int id,
			WebSocketConnection connection, AILogicState ai)
		{
			Setup(index, config, player);
			_id = id;
			_state = new State(this, ai);
			return _state;
		}

		public override BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAi)
		{
			// One State serves every decision; it is also the socket filter that fills its queue.
			return _state;
		}

		public override BattleHero InitializeHero(BattleHeroSpot spot)
		{
			var result = base.InitializeHero(spot);
			if (result)
				result.SetTap(b => HeroProfilePopup.Create(_id));
			return result;
		}

		private void Say(JValue message)
		{
			if (!_hero)
				return;
			var text = message.String("msg");
			if (text != null)
			{
				// Free text is marked with "#".
				_hero.Say("#" + text, false);
				return;
			}
			var i = message.Int("i", -1);
			// An index outside the chat list is ignored.
			if (i < 0 || i >= PvpBattleConfiguration.ChatMessages.Length)
				return;
			var s = PvpBattleConfiguration.ChatMessages[i];
			// Entries starting with "!" are said as they are; others become localisation keys.
			_hero.Say(s[0] == '!' ? s : "BattlePhrases." + s + ".Text");
		}

		private class State : BattleStateBase, IWebSocketEventFilter
		{
			private readonly PvpRemoteBattlePlayer _player;
			private readonly AILogicState _ai;
			private readonly Queue<JValue> _received = new Queue<JValue>();

			public State(PvpRemoteBattlePlayer player, AILogicState ai)
			{
				_player = player;
				_ai = ai;
			}

			public override IEnumerator Logic(bool newCreature)
			{
				// Queued messages are still played after a disconnect. Only an empty queue with
				// the connection gone moves on to the offline modes.
				while (_received.Count > 0 || !_player.config.isDisconnected)
				{
					if (_received.Count == 0)
					{
						yield return null;
						continue;
					}
					var message = _received.Dequeue();
					if (message.String("c") == "ac")
					{
						// Commands ("ac") run within the turn. A decision ("ad") ends it.
						yield return BattleImmediateCommand.ReadJson(message);
						continue;
					}
					scene.SetDecision(BattleDecision.ReadJson(message));
					yield break;
				}

				if ((_player.config.offlineModes & PvpBattleOfflineMode.RemoteSurrender) != 0 && _player.side == PlayerSide.Enemy)
				{
					Fall();
					yield break;
				}

				_ai.scene = scene;
				var ai = _ai.Logic(newCreature);
				while (ai.MoveNext())
					yield return ai.Current;
			}

			// One stack of the player falls, the one whose turn it is last.
			private void Fall()
			{
				// The current stack is the fallback; the first other living stack is taken before
				// it, so the current one falls last.
				scene.kill = scene.currentStack;
				foreach (var stack in _player.aliveArmy)
				{
					if (stack != scene.currentStack && !stack.isDead)
					{
						scene.kill = stack;
						break;
					}
				}
				scene.killAll = false;
				scene.SetDecision(new BattleDecision { type = BattleDecisionType.Kill });
			}

			public bool Filter(ref WebSocketEvent e, WebSocketConnection connection)
			{
				// Returning true marks the event as handled here.
				if (e.type != WebSocketEventType.Message || e.jsonValue == null)
					return false;
				var c = e.jsonValue.String("c");
				if (c == "ad" || c == "ac")
				{
					_received.Enqueue(e.jsonValue);
					return true;
				}
				if (c == "m")
				{
					_player.Say(e.jsonValue);
					return true;
				}
				return false;
			}
		}
	}
}
