using System.Collections;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
	// A side of a battle against another client: its army, spells and mana are those the session gave it, the same on
	// both clients, so that both play the same battle. Mana comes back one rune a round in the first rounds.
	public abstract class PvpBattlePlayerBase : BattlePlayerBase
	{
		public int startRunes;

		public PvpBattleConfiguration config { get; private set; }

		protected void Setup(int index, PvpBattleConfiguration config, IPlayerProvider player)
		{
			this.config = config;
			this.player = player;
		}

		public override bool hasSpecialButton
		{
			get { return GetAvailableSpells().Length > 0; }
		}

		public override bool isSpecialButtonAvailable
		{
			get { return hasSpecialButton; }
		}

		public override void Configure()
		{
			maxRunes = spellProvider.GetMaxRunes();
			startRunes = Mathf.Min(spellProvider.runes, maxRunes);
			runes = startRunes;
			consumedRunes = 0;
			InstantiateSpells(spellProvider, this, out availableSpells);
		}

		public override void Initialize(SpellsButton specialButton)
		{
			foreach (var spell in GetAvailableSpells())
			{
				if (spell)
				{
					spell.SetPlayer(this);
					spell.Initialize();
				}
			}
		}

		public override bool CheckSpellAvailable(Spell spell)
		{
			return runes >= spell.runeCost;
		}

		public override Spell FindSpell(string name)
		{
			foreach (var spell in GetAvailableSpells())
			{
				if (spell && spell.className == name)
					return spell;
			}
			return null;
		}

		public override void ConsumeSpell(Spell spell)
		{
			consumedRunes += spell.runeCost;
			runes = Mathf.Max(0, runes - spell.runeCost);
			if (side == PlayerSide.Player)
			{
				Player.current.SpendRunes(spell.runeCost);
				LocalSave();
			}
		}

		public override IEnumerator StartNewTurn()
		{
			var scene = BattleScene.current;
			if (scene.currentRound <= 1 || scene.currentRound > spellProvider.GetMaxRuneRecoveryRound())
				yield break;
			var animationSequence = AnimationSequence.Acquire();
			AddRunes(1, false, animationSequence);
			while (!animationSequence.CheckFinished())
				yield return null;
			animationSequence.Release();
		}

		// The hero's greeting at the start; the second to greet answers the first.
		public virtual bool Greet(CreatureFaction? previousFaction)
		{
			if (!_hero)
				return false;
			_hero.Say(previousFaction.HasValue ? "BattlePhrases.GreetingAnswer.Text" : "BattlePhrases.Greeting.Text");
			return true;
		}
	}
}
