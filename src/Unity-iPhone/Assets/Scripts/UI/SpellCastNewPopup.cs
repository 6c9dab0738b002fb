/*
 * Lets the player pick a spell during a battle turn and buy mana from the same popup. Spawn copies
 * the player's current and maximum runes, wires selection to the waiting state, and wires mana
 * purchase to a battle command. Slots call Select or BuyRunes, and the close button selects null.
 * Either the choice is reported at once, or, while a tutorial runs, the tutorial processes the
 * decision first and can change the spell or cancel the close.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// Попап выбора заклинания.
	/// </summary>
	public class SpellsCastNewPopup : SpellsHeroPopupBase
	{
		/// <summary>
		/// Максимальное кол-во маны.
		/// </summary>
		public int maxRunes { get; set; }

		/// <summary>
		/// Текущее кол-во маны.
		/// </summary>
		public int currentRunes { get; set; }
		
		/// <summary>
		/// Число оставшейся маны.
		/// </summary>
		public PPTextMesh runesLabel;

		/// <summary>
		/// Кнопка добавления маны.
		/// </summary>
		public PPSpriteButton AddMana;

		/// <summary>
		/// Действие, выполняемое при выборе заклинания.
		/// </summary>
		public System.Action<SpellsCastNewPopup> onSelect;

		/// <summary>
		/// Действие, выполняемое при покупке маны.
		/// </summary>
		public System.Func<int, ICompletable> onBuyMana;

		/// <summary>
		/// Текущий игрок.
		/// </summary>
		public BattlePlayerBase player { get; set; } 

		/// <summary>
		/// Выбранное игроком заклинание.
		/// </summary>
		public Spell selectedSpell { get; private set; }

		/// <summary>
		/// Создает и отображает попап выбора заклинаний.
		/// </summary>
		/// <param name="prototype">Префаб.</param>
		/// <param name="player">Игрок, для которого генерируется попап.</param>
		/// <param name="state">Состояние ожидания ввода для игрока.</param>
		/// <returns>Созданный попап.</returns>
		public static SpellsCastNewPopup Spawn(SpellsCastNewPopup prototype, BattlePlayerBase player, WaitingForPlayerActionState state)
		{
			var popup = (SpellsCastNewPopup)Spawn(prototype);
			popup.maxRunes = player.maxRunes;
			popup.currentRunes = player.runes;
			popup.player = player;
			popup.Setup(player.player);
			popup.onSelect = p =>
			{
				state.OnPlayerSpellSelect(p.selectedSpell);
			};
			popup.onBuyMana = amount =>
			{
				var command = BattleImmediateCommand.BuyMana(amount);
				state.RunCommand(command);
				return command;
			};
			return popup;
		}

		/// <summary>
		/// Обработчик старта.
		/// </summary>
		protected override void OnConfigure()
		{
			runesLabel.text = $"{currentRunes.ToString()}/{maxRunes.ToString()}";
			// Without a purchase handler the add-mana button is destroyed. With one, it refills
			// the full gap of maxRunes minus runes, and does nothing when mana is already full.
			if (onBuyMana != null)
			{
				AddMana.Tap = b =>
				{
					if (player.maxRunes > player.runes)
					{
						StartCoroutine(BuyRunes(player.maxRunes - player.runes, Localization.GetMessage("SpellsCastNewPopup.RefillMana")));
					}
				};
			}
			else
			{
				UnityEngine.Object.Destroy(AddMana.gameObject);
			}

			base.OnConfigure();
		}

		protected override void OnOpen()
		{
			closeButton.Tap = OnButtonCloseTap;
		}

		public IEnumerator BuyRunes(int addRunes, string message)
		{
			// The total price is the per-rune cost times the runes requested, so 4 runes at 3
			// diamonds each cost 12.
			var cost = player.GetBuyRuneCost() * addRunes;

			if (addRunes > 0)
			{
				var p = PromptPopup.Create(
						string.Format(message, cost, PPText.Decline(cost,
							Localization.GetMessage("Common.Diamond"),
							Localization.GetMessage("Common.DiamondGenitive"),
							Localization.GetMessage("Common.DiamondGenitivePlural"))));
				yield return p.WaitForResult();
				if (p.result == PromptPopupResult.Yes)
				{
					// Diamonds are checked before the battle command runs but are spent only after
					// it completes. The labels are re-read from the player rather than computed by
					// adding addRunes.
					if (!Player.current.Check(new GameCost(GameCurrency.Diamonds, cost)))
					{
						AlertPopup.Create(Localization.GetMessage("SpellsCastNewPopup.NotEnoughDiamond"));
						yield break;
					}
						
					var cmd = onBuyMana(addRunes);
					// A null command skips the wait.
					if (cmd != null)
					{
						while (!cmd.IsCompleted){ yield return null; }
					}
					
					currentRunes = player.runes;
					maxRunes = player.maxRunes;
					runesLabel.text = $"{currentRunes.ToString()}/{maxRunes.ToString()}";
					Refresh();

					Player.current.SpendDiamonds(cost, "Mana", "Battle");
					// The spend is also recorded in the battle's refill stats, which are sent at
					// once, and logged as a mana.refill action with negative diamonds.
					SingletonBehaviour<BattleScene>.current.userPlayer.refillDiamonds.Add(cost);
					SingletonBehaviour<BattleScene>.current.userPlayer.refillMana.Add(addRunes);
					SingletonBehaviour<BattleScene>.current.SendBattleStats();
					Player.current.LogAction("mana.refill", new LitJson.JObject
					{
						{"diamonds", -cost},
						{"mana", addRunes}
					});
				}

				if (p.result == PromptPopupResult.No)
				{
					p.Close();
				}
			}
			else
			{
				AlertPopup.Create(Localization.GetMessage("SpellsCastNewPopup.MaxMana"));
			}
		}

		/// <summary>
		/// Выбирает заклинание.
		/// </summary>
		/// <param name="spell">Выбранное заклинание.</param>
		public void Select(Spell spell)
		{
			// isReady blocks a second selection while the tutorial coroutine is still deciding.
			if (!isReady) return;

			selectedSpell = spell;

			CloseTutorial();
		}

		private void CloseTutorial()
		{
			var scene = SingletonBehaviour<BattleScene>.current;

			if (scene.tutorial != null)
			{
				StartCoroutine(CloseTutorial(scene));
				return;
			}

			onSelect?.Invoke(this);
			Close();
		}

		private IEnumerator CloseTutorial(BattleScene scene)
		{
			// The tutorial is asked each frame until ProcessDecisionPhase returns false; it can
			// replace the chosen action through the ref decision or cancel it.
			isReady = false;
			scene.skipPhase = false;

			if (scene.tutorial != null)
			{
				var dcs = new BattlePlayerDecision { action = selectedSpell, type = BattleDecisionType.SpellAction };

				while (scene.tutorial.ProcessDecisionPhase(scene, BattleTutorialDecisionPhase.SpecialPopupEnd, ref dcs)) { yield return null; }

				selectedSpell = dcs.action as Spell;

				if (dcs.cancel) scene.skipPhase = true;
			}

			// A cancelled decision keeps the popup open: the popup becomes ready again and the
			// selection is cleared.
			if (scene.skipPhase)
			{
				isReady = true;
				selectedSpell = null;
				yield break;
			}

			onSelect?.Invoke(this);
			Close();
		}

		private void OnButtonCloseTap(PPButtonBase button)
		{
			if (!isReady) return;

			// Closing goes through the same path as a selection, so onSelect receives a null
			// selection unless a tutorial cancels it.
			selectedSpell = null;

			CloseTutorial();
		}
	}
}
