/*
 * Drives one creature slot in the tavern popup: shows the creature's icon and a recruit button
 * whose state follows the player's roster and level. Refresh and CheckRecruit apply the same rules
 * in the same order: already hired, level too low, or a lower-level faction creature still missing
 * each block hiring. Taps on recruit or hint are ignored while popup.lockCount is above zero, and
 * each coroutine raises the count while its own prompt or info popup is open, so a second tap
 * cannot start another flow meanwhile.
 */
using System.Collections;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class TavernPopupSlot : MonoBehaviour
	{
		public PPOpacityController opacityController;
		public PPSprite image;
		public PPButtonBase recruitButton;
		public PPButtonBase hintButton;
		public PPTextMesh recruitText;
		public PPSprite recruitLockSprite;

		[System.NonSerialized]
		public TavernPopup popup;
		[System.NonSerialized]
		public CreatureMetadata creature;

		public void Refresh()
		{
			// A slot with no creature assigned is left unchanged.
			if (!creature)
				return;
			Core.Player player = GlobalSingleton<Core.Player>.current;
			Core.PlayerUnitData unit = player.GetAvaliableUnit(creature.className);
			if (unit != null)
			{
				recruitLockSprite.opacity = 0;
				recruitText.opacity = 1;
				recruitText.text = Localization.GetMessage("TavernPopupSlot.Hired");
				recruitText.color = CommonUI.current.positiveColor;
				recruitButton.IsEnabled = false;
				return;
			}
			// Already-hired is checked before level, so a hired creature shows Hired even when the
			// player is below its level.
			if (player.level < creature.minLevel)
			{
				recruitLockSprite.opacity = 0;
				recruitText.opacity = 1;
				recruitText.text = string.Format(Localization.GetMessage("Hero.LevelRequired"), creature.minLevel);
				recruitText.color = CommonUI.current.negativeColor;
				recruitButton.IsEnabled = false;
				return;
			}
			// A creature is locked while any faction creature with a lower minLevel has not been
			// hired yet; the lock sprite replaces the text.
			var creatures = popup.factionCreatures;
			bool hasPrevious = false;
			for (int i = 0; i < creatures.Count; ++i)
			{
				var c = creatures[i];
				if (c.minLevel >= creature.minLevel)
					continue;
				if (player.GetAvaliableUnit(c.className) == null)
				{
					hasPrevious = true;
					break;
				}
			}
			if (hasPrevious)
			{
				recruitLockSprite.opacity = 1;
				recruitText.opacity = 0;
				recruitButton.IsEnabled = false;
				return;
			}
			recruitLockSprite.opacity = 0;
			recruitText.opacity = 1;
			recruitText.text = Localization.GetMessage("TavernPopupSlot.Hire");
			recruitText.color = CommonUI.current.uiDarkColor;
			recruitButton.IsEnabled = true;
		}

		/// <summary>
		/// The button stays disabled until Refresh decides; without a creature the slot logs an
		/// error and stays disabled.
		/// </summary>
		void Start()
		{
			recruitButton.IsEnabled = false;
			if (!creature)
			{
				Debug.LogError("No creature");
				return;
			}

			image.ChangeBundle(creature.iconSpriteBundle);
			image.Play(creature.iconSprite);

			recruitButton.Tap = OnRecruitTap;
			hintButton.Tap = OnHintTap;

			Refresh();
		}

		void OnRecruitTap(PPButtonBase button)
		{
			if (popup.lockCount > 0)
				return;
			StartCoroutine(Recruit());
		}

		void OnHintTap(PPButtonBase button)
		{
			if (popup.lockCount > 0)
				return;
			StartCoroutine(Hint());
		}

		IEnumerator Recruit()
		{
			if (!CheckRecruit())
			{
				popup.Refresh();
				yield break;
			}
			popup.lockCount++;
			// Integer division happens after the ceiling: LeadershipBase 100 gives 70, and
			// leadership 15 gives 70/15 = 4 units; Max keeps at least 1 when leadership exceeds
			// 70.
			int amount = Mathf.Max(1, Mathf.CeilToInt(0.7f * GlobalSingleton<Core.Player>.current.GetAttributeValue(Core.PlayerAttribute.LeadershipBase)) / creature.leadership);
			int price = creature.GetCost(0, amount);
			var prompt = PromptPopup.Create(string.Format(Localization.GetMessage("TavernPopupSlot.HiringWillCost"), price));
			yield return prompt.WaitForResult();
			// Conditions and price are checked again after the prompt, since the player's state
			// may change while it is open.
			if (prompt.result == PromptPopupResult.Yes && CheckRecruit())
			{
				amount = Mathf.Max(1, Mathf.CeilToInt(0.7f * GlobalSingleton<Core.Player>.current.GetAttributeValue(Core.PlayerAttribute.LeadershipBase)) / creature.leadership);
				price = creature.GetCost(0, amount);
				if (GlobalSingleton<Core.Player>.current.SpendGold(price))
				{
					GlobalSingleton<Core.Player>.current.AddUnits(creature, amount);
					GlobalSingleton<Core.Player>.current.AddUnitToSquad(creature);
					GlobalSingleton<Core.Player>.current.LogAction(
													"recruit",
													new LitJson.JObject(2)
													{
														{
															"gold",
															-price
														},
														{
															"creature",
															new LitJson.JObject(2)
															{
																{ "id", creature.className },
																{ "count", amount }
															}
														}
													});
				}
				else
				{
					// Offers the missing gold; the callback re-checks the conditions and tries to
					// spend the same price again before granting the units.
					CurrencyShopPopup.ShowNotEnoughGold(price - GlobalSingleton<Core.Player>.current.gold, creature.className, () =>{
						if (CheckRecruit() && GlobalSingleton<Core.Player>.current.SpendGold(price))
						{
							GlobalSingleton<Core.Player>.current.AddUnits(creature, amount);
							GlobalSingleton<Core.Player>.current.AddUnitToSquad(creature);
							GlobalSingleton<Core.Player>.current.LogAction(
															"recruit",
															new LitJson.JObject(2)
															{
																{
																	"gold",
																	-price
																},
																{
																	"creature",
																	new LitJson.JObject(2)
																	{
																		{ "id", creature.className },
																		{ "count", amount }
																	}
																}
															});
						}
					});
				}
			}
			// Unlocks and asks the popup to refresh after either outcome.
			popup.lockCount--;
			popup.Refresh();
		}

		IEnumerator Hint()
		{
			this.popup.lockCount++;
			var popup = CommonUI.current.MakeUnitInfoPopup(creature);
			// Waits until the info popup object is destroyed before releasing the lock.
			while (popup)
				yield return null;
			this.popup.lockCount--;
		}

		/// <summary>
		/// Same checks as Refresh, returning true only when hiring is allowed.
		/// </summary>
		bool CheckRecruit()
		{
			Core.Player player = GlobalSingleton<Core.Player>.current;
			Core.PlayerUnitData unit = player.GetAvaliableUnit(creature.className);
			if (unit != null)
				return false;
			if (player.level < creature.minLevel)
				return false;
			var creatures = popup.factionCreatures;
			for (int i = 0; i < creatures.Count; ++i)
			{
				var c = creatures[i];
				if (c.minLevel >= creature.minLevel)
					continue;
				if (player.GetAvaliableUnit(c.className) == null)
					return false;
			}
			return true;
		}
	}
}
