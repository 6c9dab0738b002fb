using System.Collections;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
	// The script of a battle against another client: it polls the connection each frame, keeps the duel pending until
	// the server's result comes (or reports it itself if the connection was lost), lets the heroes greet, counts kills.
	public class PvpBattleScriptBase : DuelBattleScriptBase
	{
		[System.NonSerialized]
		public PvpBattleConfiguration config;
		public int enemyId;
		public int? rankDelta;
		public int? prestigeDelta;
		public float goldFactor = 1f;
		public float xpFactor = 1f;
		public bool useWinCountFactor;
		public int kills;

		private int _randomId;
		private bool _pending;

		void Update()
		{
			if (config != null)
				config.Poll();
		}

		// Keeps the duel in the player's save, so that a battle the client can't finish is still reported.
		protected virtual IEnumerator RegisterPendingDuel()
		{
			var p = Player.current;
			p.pendingDuel = new PlayerPendingDuel
			{
				enemyId = enemyId,
				isOnline = true,
				randomId = _randomId = Random.Range(int.MinValue, int.MaxValue),
			};
			p.shouldSave = true;
			var save = SaveManager.current.Save(p, true);
			while (!save.IsCompleted)
				yield return null;
		}

		protected override IEnumerator OnLoaded()
		{
			var register = RegisterPendingDuel();
			if (register != null)
			{
				_pending = true;
				while (register.MoveNext())
					yield return register.Current;
			}
			var loaded = base.OnLoaded();
			if (loaded != null)
			{
				while (loaded.MoveNext())
					yield return loaded.Current;
			}
		}

		protected override IEnumerator OnStart()
		{
			CreatureFaction? previous = null;
			foreach (var player in BattleScene.current.players)
			{
				var pvp = player as PvpBattlePlayerBase;
				if (pvp && pvp.Greet(previous))
					previous = pvp.player.faction;
			}
			return null;
		}

		public override void OnCreatureAfterDeath(CreatureStack stack, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
		{
			if (stack.startPlayer.side == PlayerSide.Enemy)
				kills++;
		}

		protected override IEnumerator OnConfigureBattleResult()
		{
			if (_pending && !rankDelta.HasValue)
			{
				var report = DuelBattleScript.ConfigureBattleResult(enemyId, _randomId, true, false, kills);
				while (report.MoveNext())
					yield return report.Current;
				yield break;
			}
			var p = Player.current;
			if (_pending && p.pendingDuel != null && p.pendingDuel.randomId == _randomId)
				p.pendingDuel = null;
			BattleResult.isPvpBattle = true;
			BattleResult.ratingDelta = rankDelta;
			BattleResult.prestigeDelta = prestigeDelta;
			BattleResult.battleEndPopupPrototype = BattleScene.current.isRaidbossBattle
				? Resources.Load<BattleEndPopup>("Prefabs/BattleEndPopup")
				: Resources.Load<BattleEndPopup>("Prefabs/BattleEndDuelPopup");
		}
	}
}
