using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using BravelandOnline.Core;
#if UNITY_ANDROID
using Facebook.Unity;
#endif

namespace BravelandOnline
{
	public class AdventureWorldMapScript : WorldMapScript
	{

		private string GetCurrentHeroPortrait()
		{
			switch (Player.current.currentFaction.faction)
			{
				case CreatureFaction.Knights:
					return "face_hero_knight";
				case CreatureFaction.Northern:
					return "face_hero_wizard";
				case CreatureFaction.Pirates:
					return "face_hero_captain";
				case CreatureFaction.Rogues:
					return "face_thief_king";
				case CreatureFaction.Academy:
					return "face_mage";
				case CreatureFaction.Orcs:
					return "face_shaman";
				case CreatureFaction.Undead:
					return "face_soulreaper";
				case CreatureFaction.Elves:
					return "face_elf";
				case CreatureFaction.Demons:
					return "face_demon";
				case CreatureFaction.Dwarf:
					return "face_dwarf";
				default:
					return "face_peasant";
			}
		}

		private string GetMinionPortrait(CreatureFaction faction, int index = 1)
		{
			string portrait = "face_peasant";

			if (faction == CreatureFaction.Knights)
			{
				portrait = index == 1 ? "face_peasant" : "face_archer";
			}
			else if (faction == CreatureFaction.Northern)
			{
				portrait = index == 1 ? "face_neophyte" : "face_archer_ice";
			}
			else if (faction == CreatureFaction.Pirates)
			{
				portrait = index == 1 ? "face_shipboy" : "face_pirate";
			}

			return portrait;
		}

		public IEnumerator ChatC1M0Intro()
		{
			var chat = map.OpenChat();

			if (Player.current.currentFaction.faction == CreatureFaction.Knights)
			{
				yield return chat.SpeakRight("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M0Intro.1"));
				yield return chat.SpeakRight("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M0Intro.2"));
			}
			else
			{
				if (Player.current.currentFaction.faction == CreatureFaction.Northern)
				{
					yield return chat.SpeakRight("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M0Intro.3"));
				}
				else if (Player.current.currentFaction.faction == CreatureFaction.Pirates)
				{
					yield return chat.SpeakRight("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M0Intro.4"));
				}

				yield return chat.SpeakRight("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M0Intro.5"));
			}

			yield return chat.Close();

			var script = map.FindScript("1", "TutorialArrow");

            if (script)
            {
                script.isEnabled = true;
            }
		}

		public IEnumerator ChatC1M1Peon(NodeEvent e)
		{
			NodeScript script;

			if (e.node.scripts.TryGetValue("TutorialArrow", out script))
            {
                script.isEnabled = false;
            }

			var chat = map.OpenChat();

			yield return chat.SpeakLeft("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M1Peon.1"));
			yield return chat.SpeakLeft("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M1Peon.2"));
			yield return chat.SpeakRight("face_peon", Localization.GetMessage("AdventureWorldMapScript.ChatC1M1Peon.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M2WolfYoung()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M2WolfYoung.1"));
			yield return chat.SpeakLeft("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M2WolfYoung.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M2WolfYoungOutro()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M2WolfYoungOutro.1"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M2DarkForest(CustomEvent e)
		{
			var prompt = PromptPopup.Create(20, Localization.GetMessage("AdventureWorldMapScript.ChatC1M2DarkForest.1"));
			yield return prompt.WaitForResult();

			if(prompt.result == PromptPopupResult.No)
			{
				e.Cancel();
				yield break;
			}

			string unitName = "Peasant";
			CreatureFaction unitFaction = CreatureFaction.Knights;

			if (Player.current.GetFaction(CreatureFaction.Northern) != null)
			{
				unitName = "Neophyte";
				unitFaction = CreatureFaction.Northern;
			}
			else if (Player.current.GetFaction(CreatureFaction.Pirates) != null)
			{
				unitName = "Shipboy";
				unitFaction = CreatureFaction.Pirates;
			}

			var chat = map.OpenChat();

			yield return chat.SpeakEmpty(Localization.GetMessage("AdventureWorldMapScript.ChatC1M2DarkForest.2"));
			yield return chat.SpeakRight(GetMinionPortrait(unitFaction), Localization.GetMessage("AdventureWorldMapScript.ChatC1M2DarkForest.3"));

			yield return chat.Close();

			var unit = CreatureMetadata.Find(unitName);

			Player.current.AddUnits(unit, 1, false);

			RewardPopup.Create(unit, Localization.GetMessage("AdventureWorldMapScript.ChatC1M2DarkForest.4"), "1");

			Player.current.LogAction("eventCustom", new JObject() {
				{ "node", e.node.name },
				{ "unit", new JObject(2) {
					{ "id", unit.className },
					{ "count", 1 }
				}}
			});
		}

		public IEnumerator ChatC1M3ArcherVagabond()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M3ArcherVagabond.1"));
			yield return chat.SpeakRight("face_archer_vagabond", Localization.GetMessage("AdventureWorldMapScript.ChatC1M3ArcherVagabond.2"));
			yield return chat.SpeakRight("face_archer_vagabond", Localization.GetMessage("AdventureWorldMapScript.ChatC1M3ArcherVagabond.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M4Bandit()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("AdventureWorldMapScript.ChatC1M4Bandit.1"));
			yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("AdventureWorldMapScript.ChatC1M4Bandit.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M4Prison(PrisonEvent e)
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_guard", Localization.GetMessage("AdventureWorldMapScript.ChatC1M4Prison.1"));

			yield return chat.Close();

			var popup = PromptPopup.Create(20, string.Format(
					Localization.GetMessage("AdventureWorldMapScript.ChatC1M4Prison.2"),
					Player.current.chestPrison.cost
				));
			yield return popup.WaitForResult();

			if (popup.result == PromptPopupResult.No)
			{
				e.Cancel();
				yield break;
			}

			List<ChestResult> result = Player.current.chestPrison.Consume();

			if (result == null)
			{
				CurrencyShopPopup.ShowNotEnoughGold(Player.current.chestPrison.cost - Player.current.gold, Player.current.chestPrison.id, () =>
				{

					List<ChestResult> nextResult = Player.current.chestPrison.Consume();

					if (nextResult != null)
					{
						Shop2ChestResultPopup popupResult = (Shop2ChestResultPopup)Popup.Spawn(e.popupPrototype);
						popupResult.results = nextResult;
					}
				});
			}
			else
			{

				//wait for animation
				yield return new WaitForFixedUpdate();

				if (result != null)
				{
					Shop2ChestResultPopup popupResult = (Shop2ChestResultPopup)Popup.Spawn(e.popupPrototype);
					popupResult.results = result;

					while (popupResult)
					{
						yield return null;
					}
				}
			}
		}

		public IEnumerator ChatC1M5YoungGoblin()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_goblin_young", Localization.GetMessage("AdventureWorldMapScript.ChatC1M5YoungGoblin.1"));
			yield return chat.SpeakRight("face_goblin_young", Localization.GetMessage("AdventureWorldMapScript.ChatC1M5YoungGoblin.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M6Ghost()
		{
			var chat = map.OpenChat();

			yield return chat.Close();
		}

		public IEnumerator ChatC1M7GoblinBrewar()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_goblin_beer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M7GoblinBrewar.1"));
			yield return chat.SpeakRight("face_goblin_beer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M7GoblinBrewar.2"));
			yield return chat.SpeakRight("face_goblin_beer", Localization.GetMessage("AdventureWorldMapScript.ChatC1M7GoblinBrewar.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M7Shop(NodeEvent e)
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatC1M7Shop.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatC1M7Shop.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M8Zombie()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft(GetMinionPortrait(Player.current.currentFaction.faction, 1), Localization.GetMessage("AdventureWorldMapScript.ChatC1M8Zombie.1"));
			yield return chat.SpeakLeft(GetMinionPortrait(Player.current.currentFaction.faction, 1), Localization.GetMessage("AdventureWorldMapScript.ChatC1M8Zombie.2"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatC1M8Zombie.3"));
			yield return chat.SpeakLeft(GetMinionPortrait(Player.current.currentFaction.faction, 1), Localization.GetMessage("AdventureWorldMapScript.ChatC1M8Zombie.4"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M8S1Goblin()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatC1M8S1Goblin.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatC1M8S1Goblin.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M9ArcherBandit()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_skeleton_archer", "...");
			yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("AdventureWorldMapScript.ChatC1M9ArcherBandit.1"));
			yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("AdventureWorldMapScript.ChatC1M9ArcherBandit.2"));
			yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("AdventureWorldMapScript.ChatC1M9ArcherBandit.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M9ArcherBanditComplete()
		{
			return null;
		}

		public IEnumerator ChatC1M10Golem()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_golem", Localization.GetMessage("AdventureWorldMapScript.ChatC1M10Golem.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatC1M10Golem.2"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatC1M10Golem.3"));

			yield return chat.Close();

		}

		public IEnumerator ChatC1M10S1BigBadWolf()
		{
			var chat = map.OpenChat();

			yield return chat.Close();
		}

		public IEnumerator ChatC1M11Smith()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_smith", Localization.GetMessage("AdventureWorldMapScript.ChatC1M11Smith.1"));
			yield return chat.SpeakRight("face_smith", Localization.GetMessage("AdventureWorldMapScript.ChatC1M11Smith.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatC1M12MercenaryBoss()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBoss.1"));
			yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBoss.2"));
			yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBoss.3"));

			if (Player.current.currentFaction.faction == CreatureFaction.Knights)
			{
				yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBoss.4"));
				yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBoss.5"));
			}

			yield return chat.Close();
		}

		public IEnumerator ChatC1M12MercenaryBossOutro()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.1"));
			yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.2"));
			yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.3"));

			if (Player.current.currentFaction.faction == CreatureFaction.Northern)
			{
				yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.4"));
			}

			yield return chat.Close();

			if (!GameConfig.disableReviews)
			{
				var popup = PromptPopup.Create(Localization.GetMessage(
					"AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.5"), 1, 1);

				PlatformExtrasManager.current.LogOpenFeedback();

				popup.onResult = (PromptPopup p) =>
				{
					if (p.result == PromptPopupResult.Yes)
					{
						PlatformExtrasManager.current.LogPushFeedback();

						if (!PlatformUtilities.OpenUrl("market://details?id=" + GameConfig.appId))
						PlatformUtilities.OpenUrl("https://play.google.com/store/apps/details?id=" + GameConfig.appId);
					}
				};

				while (popup)
				{
					yield return null;
				}
			}

			yield return null;

			var item = (ItemRing)Item.Find("Ring");
			var itemData = Player.current.AddItem(item, 1);

			var pop = RewardPopup.Create(String.Format(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.6"), item.title(0)), item.iconBundle, item.GetIconSprite(0));
			pop.OffsetImageToCenter();

			pop.SetHint((RewardPopup p) =>
			{
				CommonUI.current.MakeItemAccessoryInfoPopup(
					null,
					item,
					0,
					false);
			});

			while (pop)
			{
				yield return null;
			}

			if (Player.current.level >= item.minLevel)
			{
				var prompt = PromptPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.7"), 1, 1);
				prompt.onResult = (PromptPopup p) =>
				{
					if (p.result == PromptPopupResult.Yes)
					{
						Player.current.SetEquippedItem(item.slot, itemData);
						HeroPopup.Spawn();
					}
				};

				while (prompt)
				{
					yield return null;
				}
			}

			yield return null;
		}


		public IEnumerator ChatA2M1Student()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_schoolar", Localization.GetMessage("AdventureWorldMapScript.ChatA2M1Student.1"));
			yield return chat.SpeakRight("face_schoolar", Localization.GetMessage("AdventureWorldMapScript.ChatA2M1Student.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA2M2Skeleton()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_skeleton", Localization.GetMessage("AdventureWorldMapScript.ChatA2M2Skeleton.1"));
			yield return chat.SpeakRight("face_skeleton", Localization.GetMessage("AdventureWorldMapScript.ChatA2M2Skeleton.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA2M3Pyromancer()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_schoolar2", Localization.GetMessage("AdventureWorldMapScript.ChatA2M3Pyromancer.1"));
			yield return chat.SpeakRight("face_schoolar2", Localization.GetMessage("AdventureWorldMapScript.ChatA2M3Pyromancer.2"));
			yield return chat.SpeakRight("face_schoolar2", Localization.GetMessage("AdventureWorldMapScript.ChatA2M3Pyromancer.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatA2M4Monk()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_monk", Localization.GetMessage("AdventureWorldMapScript.ChatA2M4Monk.1"));
			yield return chat.SpeakRight("face_monk", Localization.GetMessage("AdventureWorldMapScript.ChatA2M4Monk.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA2M5Assasin()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_assasin", Localization.GetMessage("AdventureWorldMapScript.ChatA2M5Assasin.1"));
			yield return chat.SpeakRight("face_assasin", Localization.GetMessage("AdventureWorldMapScript.ChatA2M5Assasin.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA2M6Guardian()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_guard", Localization.GetMessage("AdventureWorldMapScript.ChatA2M6Guardian.1"));
			yield return chat.SpeakRight("face_guard", Localization.GetMessage("AdventureWorldMapScript.ChatA2M6Guardian.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA2M7Infernal()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_infernal", Localization.GetMessage("AdventureWorldMapScript.ChatA2M7Infernal.1"));
			yield return chat.SpeakRight("face_infernal", Localization.GetMessage("AdventureWorldMapScript.ChatA2M7Infernal.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA2M8SkeletonHard()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_skeleton_hard", Localization.GetMessage("AdventureWorldMapScript.ChatA2M8SkeletonHard.1"));
			yield return chat.SpeakRight("face_skeleton_hard", Localization.GetMessage("AdventureWorldMapScript.ChatA2M8SkeletonHard.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA2M9FireGolem()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_golem_fire", Localization.GetMessage("AdventureWorldMapScript.ChatA2M9FireGolem.1"));
			yield return chat.SpeakRight("face_golem_fire", Localization.GetMessage("AdventureWorldMapScript.ChatA2M9FireGolem.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA2M10MageBoss()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_librarian", Localization.GetMessage("AdventureWorldMapScript.ChatA2M10MageBoss.1"));
			yield return chat.SpeakRight("face_librarian", Localization.GetMessage("AdventureWorldMapScript.ChatA2M10MageBoss.2"));

			if(Player.current.currentFaction.faction == CreatureFaction.Academy)
			{
				yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA2M10MageBoss.3"));
				yield return chat.SpeakRight("face_librarian", Localization.GetMessage("AdventureWorldMapScript.ChatA2M10MageBoss.4"));
				yield return chat.SpeakRight("face_librarian", Localization.GetMessage("AdventureWorldMapScript.ChatA2M10MageBoss.5"));
			}

			yield return chat.Close();
		}

		public IEnumerator ChatA2M10MageBossOutro()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_librarian", Localization.GetMessage("AdventureWorldMapScript.ChatA2M10MageBossOutro.1"));
			yield return chat.SpeakRight("face_librarian", Localization.GetMessage("AdventureWorldMapScript.ChatA2M10MageBossOutro.2"));
			yield return chat.SpeakRight("face_librarian", Localization.GetMessage("AdventureWorldMapScript.ChatA2M10MageBossOutro.3"));

			yield return chat.Close();

			var item = (ItemRing)Item.Find("Ring");
			var itemData = Player.current.AddItem(item, Tables.CountRingForUpgrade);

			var pop = RewardPopup.Create(String.Format(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.6"), item.title(1)), item.iconBundle, item.GetIconSprite(1));

			pop.SetHint((RewardPopup p) =>
			{
				CommonUI.current.MakeItemAccessoryInfoPopup(
					null,
					item,
					1,
					false);
			});
			pop.OffsetImageToCenter();

			while (pop)
			{
				yield return null;
			}

			if (Player.current.level >= item.minLevel)
			{
				var prompt = PromptPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.7"), 1, 1);
				prompt.onResult = (PromptPopup p) =>
				{
					if (p.result == PromptPopupResult.Yes)
					{
						Player.current.SetEquippedItem(item.slot, itemData);
						HeroPopup.Spawn();
					}
				};

				while (prompt)
				{
					yield return null;
				}
			}

		}

		public IEnumerator ChatA3M1Arbalester()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_arbalester", Localization.GetMessage("AdventureWorldMapScript.ChatA3M1Arbalester.1"));
			yield return chat.SpeakRight("face_arbalester", Localization.GetMessage("AdventureWorldMapScript.ChatA3M1Arbalester.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA3M2SnowWulf()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA3M2SnowWulf.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA3M2SnowWulf.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA3M3ArcherIce()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_archer_ice", Localization.GetMessage("AdventureWorldMapScript.ChatA3M3ArcherIce.1"));
			yield return chat.SpeakRight("face_archer_ice", Localization.GetMessage("AdventureWorldMapScript.ChatA3M3ArcherIce.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA3M4Jinn()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_jinn", Localization.GetMessage("AdventureWorldMapScript.ChatA3M4Jinn.1"));
			yield return chat.SpeakRight("face_jinn", Localization.GetMessage("AdventureWorldMapScript.ChatA3M4Jinn.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA3M5Elementalist()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_elementalist", Localization.GetMessage("AdventureWorldMapScript.ChatA3M6Elementalist.1"));
			yield return chat.SpeakRight("face_elementalist", Localization.GetMessage("AdventureWorldMapScript.ChatA3M6Elementalist.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA3M6Jinn()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_jinn", Localization.GetMessage("AdventureWorldMapScript.ChatA3M6Jinn.1"));
			yield return chat.SpeakRight("face_jinn", Localization.GetMessage("AdventureWorldMapScript.ChatA3M6Jinn.2"));

			yield return chat.Close();
		}



		public IEnumerator ChatA3M7GolemSnow()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_golem_snow", Localization.GetMessage("AdventureWorldMapScript.ChatA3M7GolemSnow.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA3M7GolemSnow.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA3M8Jinn()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_jinn", Localization.GetMessage("AdventureWorldMapScript.ChatA3M8Jinn.1"));

			yield return chat.Close();
		}

		public IEnumerator ChatA3M9Jarl()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_jarl", Localization.GetMessage("AdventureWorldMapScript.ChatA3M9Jarl.1"));

			yield return chat.Close();
		}



		public IEnumerator ChatA3M10Assassin()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_assasin", Localization.GetMessage("AdventureWorldMapScript.ChatA3M10Assassin.1"));
			yield return chat.SpeakRight("face_assasin", Localization.GetMessage("AdventureWorldMapScript.ChatA3M10Assassin.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA3M11SnowKing()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_guardian_snow", Localization.GetMessage("AdventureWorldMapScript.ChatA3M11SnowKing.1"));
			yield return chat.SpeakRight("face_guardian_snow", Localization.GetMessage("AdventureWorldMapScript.ChatA3M11SnowKing.2"));
			yield return chat.SpeakRight("face_guardian_snow", Localization.GetMessage("AdventureWorldMapScript.ChatA3M11SnowKing.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatA3M11SnowKingOutro()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_guardian_snow", Localization.GetMessage("AdventureWorldMapScript.ChatA3M11SnowKingOutro.1"));
			yield return chat.SpeakRight("face_guardian_snow", Localization.GetMessage("AdventureWorldMapScript.ChatA3M11SnowKingOutro.2"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA3M11SnowKingOutro.3"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA3M11SnowKingOutro.4"));

			yield return chat.Close();

			var item = (ItemRing)Item.Find("Ring");
			var itemData = Player.current.AddItem(item, Tables.CountRingForUpgrade * Tables.CountRingForUpgrade);

			var pop = RewardPopup.Create(String.Format(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.6"), item.title(2)), item.iconBundle, item.GetIconSprite(2));

			pop.SetHint((RewardPopup p) =>
			{
				CommonUI.current.MakeItemAccessoryInfoPopup(
					null,
					item,
					2,
					false);
			});

			pop.OffsetImageToCenter();

			while (pop)
			{
				yield return null;
			}

			if (Player.current.level >= item.minLevel)
			{
				var prompt = PromptPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.7"), 1, 1);
				prompt.onResult = (PromptPopup p) =>
				{
					if (p.result == PromptPopupResult.Yes)
					{
						Player.current.SetEquippedItem(item.slot, itemData);
						HeroPopup.Spawn();
					}
				};

				while (prompt)
				{
					yield return null;
				}
			}

		}






		public IEnumerator ChatA4M1Bear()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA4M1Bear.1"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M2Smith()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_smith", Localization.GetMessage("AdventureWorldMapScript.ChatA4M2Smith.1"));
			yield return chat.SpeakRight("face_smith", Localization.GetMessage("AdventureWorldMapScript.ChatA4M2Smith.2"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA4M2Smith.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M3GoblinIce()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_goblin_ice", Localization.GetMessage("AdventureWorldMapScript.ChatA4M3GoblinIce.1"));
			yield return chat.SpeakRight("face_goblin_ice", Localization.GetMessage("AdventureWorldMapScript.ChatA4M3GoblinIce.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M4Footman()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_footman", Localization.GetMessage("AdventureWorldMapScript.ChatA4M4Footman.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA4M4Footman.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M4FootmanOutro()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA4M4FootmanOutro.1"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M5Knight()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_knight", Localization.GetMessage("AdventureWorldMapScript.ChatA4M5Knight.1"));
			yield return chat.SpeakRight("face_knight", Localization.GetMessage("AdventureWorldMapScript.ChatA4M5Knight.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M5KnightOutro()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_neophyte3", Localization.GetMessage("AdventureWorldMapScript.ChatA4M5KnightOutro.1"));
			yield return chat.SpeakRight("face_neophyte3", Localization.GetMessage("AdventureWorldMapScript.ChatA4M5KnightOutro.2"));
			yield return chat.SpeakRight("face_neophyte3", Localization.GetMessage("AdventureWorldMapScript.ChatA4M5KnightOutro.3"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA4M5KnightOutro.4"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M6Scout()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_scout", Localization.GetMessage("AdventureWorldMapScript.ChatA4M6Scout.1"));
			yield return chat.SpeakRight("face_scout", Localization.GetMessage("AdventureWorldMapScript.ChatA4M6Scout.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M7PirateGirl()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_daredevil", Localization.GetMessage("AdventureWorldMapScript.ChatA4M7PirateGirl.1"));
			yield return chat.SpeakRight("face_daredevil", Localization.GetMessage("AdventureWorldMapScript.ChatA4M7PirateGirl.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M8Hunter()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_hunter", Localization.GetMessage("AdventureWorldMapScript.ChatA4M8Hunter.1"));
			yield return chat.SpeakRight("face_hunter", Localization.GetMessage("AdventureWorldMapScript.ChatA4M8Hunter.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M9Wulf()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA4M9Wulf.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA4M9Wulf.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M10Yeti()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_yeti", Localization.GetMessage("AdventureWorldMapScript.ChatA4M10Yeti.1"));
			yield return chat.SpeakRight("face_yeti", Localization.GetMessage("AdventureWorldMapScript.ChatA4M10Yeti.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M11Wizard()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_wizard", Localization.GetMessage("AdventureWorldMapScript.ChatA4M11Wizard.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA4M11Wizard.2"));
			yield return chat.SpeakRight("face_wizard", Localization.GetMessage("AdventureWorldMapScript.ChatA4M11Wizard.3"));
			yield return chat.SpeakRight("face_wizard", Localization.GetMessage("AdventureWorldMapScript.ChatA4M11Wizard.4"));

			yield return chat.Close();
		}

		public IEnumerator ChatA4M11WizardOutro()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_wizard", Localization.GetMessage("AdventureWorldMapScript.ChatA4M11WizardOutro.1"));
			yield return chat.SpeakRight("face_wizard", Localization.GetMessage("AdventureWorldMapScript.ChatA4M11WizardOutro.2"));
			yield return chat.SpeakRight("face_wizard", Localization.GetMessage("AdventureWorldMapScript.ChatA4M11WizardOutro.3"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA4M11WizardOutro.4"));

			yield return chat.Close();

			var item = (ItemRing)Item.Find("Ring");
			var itemData = Player.current.AddItem(item, Tables.CountRingForUpgrade * Tables.CountRingForUpgrade);
			var pop = RewardPopup.Create(String.Format(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.6"), item.title(2)), item.iconBundle, item.GetIconSprite(2));
			pop.OffsetImageToCenter();
			pop.SetHint((RewardPopup p) =>
			{
				CommonUI.current.MakeItemAccessoryInfoPopup(
					null,
					item,
					2,
					false);
			});

			while (pop)
			{
				yield return null;
			}

			if (Player.current.level >= item.minLevel)
			{
				var prompt = PromptPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.7"), 1, 1);
				prompt.onResult = (PromptPopup p) =>
				{
					if (p.result == PromptPopupResult.Yes)
					{
						Player.current.SetEquippedItem(item.slot, itemData);
						HeroPopup.Spawn();
					}
				};

				while (prompt)
				{
					yield return null;
				}
			}

		}

		public IEnumerator ChatA5M0Goblin()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_goblin", Localization.GetMessage("AdventureWorldMapScript.ChatA5M0Goblin.1"));
			yield return chat.SpeakRight("face_goblin", Localization.GetMessage("AdventureWorldMapScript.ChatA5M0Goblin.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA5M1Ent()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_ent", Localization.GetMessage("AdventureWorldMapScript.ChatA5M1Ent.1"));
			yield return chat.SpeakRight("face_ent", Localization.GetMessage("AdventureWorldMapScript.ChatA5M1Ent.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA5M2Calypso()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_calypso", Localization.GetMessage("AdventureWorldMapScript.ChatA5M2Calypso.1"));
			yield return chat.SpeakRight("face_calypso", Localization.GetMessage("AdventureWorldMapScript.ChatA5M2Calypso.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA5M3Orc()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_orc", Localization.GetMessage("AdventureWorldMapScript.ChatA5M3Orc.1"));
			yield return chat.SpeakRight("face_orc", Localization.GetMessage("AdventureWorldMapScript.ChatA5M3Orc.2"));
			yield return chat.SpeakRight("face_orc", Localization.GetMessage("AdventureWorldMapScript.ChatA5M3Orc.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatA5M4Possessed()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_possessed", Localization.GetMessage("AdventureWorldMapScript.ChatA5M4Possessed.1"));
			yield return chat.SpeakRight("face_possessed", Localization.GetMessage("AdventureWorldMapScript.ChatA5M4Possessed.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA5M5Ogr()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_ogre", Localization.GetMessage("AdventureWorldMapScript.ChatA5M5Ogr.1"));
			yield return chat.SpeakRight("face_ogre", Localization.GetMessage("AdventureWorldMapScript.ChatA5M5Ogr.2"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA5M5Ogr.3"));
			yield return chat.SpeakRight("face_ogre", Localization.GetMessage("AdventureWorldMapScript.ChatA5M5Ogr.4"));

			yield return chat.Close();
		}

		public IEnumerator ChatA5M6OrcShaman()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_shaman", Localization.GetMessage("AdventureWorldMapScript.ChatA5M6OrcShaman.1"));
			yield return chat.SpeakRight("face_shaman", Localization.GetMessage("AdventureWorldMapScript.ChatA5M6OrcShaman.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA5M6OrcShamanOutro()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_shaman", Localization.GetMessage("AdventureWorldMapScript.ChatA5M6OrcShamanOutro.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA5M6OrcShamanOutro.2"));
			yield return chat.SpeakRight("face_shaman", Localization.GetMessage("AdventureWorldMapScript.ChatA5M6OrcShamanOutro.3"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA5M6OrcShamanOutro.4"));

			yield return chat.Close();

			var item = (ItemRing)Item.Find("Ring");
			Player.current.AddItem(item, Tables.CountRingForUpgrade * Tables.CountRingForUpgrade);

			var pop = RewardPopup.Create(String.Format(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.6"), item.title(2)), item.iconBundle, item.GetIconSprite(2));
			pop.OffsetImageToCenter();
			pop.SetHint((RewardPopup p) =>
			{
				CommonUI.current.MakeItemAccessoryInfoPopup(
					null,
					item,
					2,
					false);
			});

			while (pop)
			{
				yield return null;
			}
		}


		public IEnumerator ChatA6M1Barbarian()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_barbarian", Localization.GetMessage("AdventureWorldMapScript.ChatA6M1Barbarian.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA6M1Barbarian.2"));
			yield return chat.SpeakRight("face_barbarian", Localization.GetMessage("AdventureWorldMapScript.ChatA6M1Barbarian.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatA6M2Zombie()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_zombie", Localization.GetMessage("AdventureWorldMapScript.ChatA6M2Zombie.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA6M2Zombie.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA6M3GhostDreadful()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_ghost_dreadful", Localization.GetMessage("AdventureWorldMapScript.ChatA6M3GhostDreadful.1"));
			yield return chat.SpeakRight("face_ghost_dreadful", Localization.GetMessage("AdventureWorldMapScript.ChatA6M3GhostDreadful.2"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA6M3GhostDreadful.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatA6M4SeaDevil()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_seadevil", Localization.GetMessage("AdventureWorldMapScript.ChatA6M4SeaDevil.1"));
			yield return chat.SpeakRight("face_seadevil", Localization.GetMessage("AdventureWorldMapScript.ChatA6M4SeaDevil.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA6M5Cyclop()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_cyclop", Localization.GetMessage("AdventureWorldMapScript.ChatA6M5Cyclop.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA6M5Cyclop.2"));
			yield return chat.SpeakRight("face_cyclop", Localization.GetMessage("AdventureWorldMapScript.ChatA6M5Cyclop.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatA6M6ToughGuy()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_toughguy", Localization.GetMessage("AdventureWorldMapScript.ChatA6M6ToughGuy.1"));
			yield return chat.SpeakRight("face_toughguy", Localization.GetMessage("AdventureWorldMapScript.ChatA6M6ToughGuy.2"));

			yield return chat.Close();
		}

		public IEnumerator ChatA6M7Taric()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("AdventureWorldMapScript.ChatA6M7ThiefKing.1"));
			yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("AdventureWorldMapScript.ChatA6M7ThiefKing.2"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA6M7ThiefKing.3"));

			yield return chat.Close();
		}

		public IEnumerator ChatA6M7TaricOutro()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("AdventureWorldMapScript.ChatA6M7ThiefKingOutro.1"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA6M7ThiefKingOutro.2"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA6M7ThiefKingOutro.3"));
			yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("AdventureWorldMapScript.ChatA6M7ThiefKingOutro.4"));
			yield return chat.SpeakLeft(GetCurrentHeroPortrait(), Localization.GetMessage("AdventureWorldMapScript.ChatA6M7ThiefKingOutro.5"));

			yield return chat.Close();

			var item = (ItemRing)Item.Find("Ring");
			Player.current.AddItem(item, 2 * Tables.CountRingForUpgrade * Tables.CountRingForUpgrade);

			var allItems = Item.FindFilterSort((Item x) =>
				{
					if (x == null || x.minLevel < 46 || Player.current.GetItem(x) != null)
						return false;
					return true;
				});

			if (allItems != null && allItems.Count > 0)
			{
				var rndIndex = Player.current.GetRandomValue((uint)BravelandOnline.Core.PlayerRandomKeys.RandomThiefKingBag, 0, allItems.Count);

				var newItem = allItems[rndIndex];
				var itemData = Player.current.AddItem(newItem);

				Player.current.variables["royalGift"] = itemData.item.className;
			}
			else
			{
				var accessories = Item.FindFilterSort(a => a is ItemAmulet);

				if (accessories == null || accessories.Count == 0)
					yield break;

				var rndIndex = Player.current.GetRandomValue((uint)BravelandOnline.Core.PlayerRandomKeys.RandomThiefKingAmulet, 0, accessories.Count);

				var newItem = accessories[rndIndex] as ItemAmulet;

				int amountLvl = 4;

				var itemData = Player.current.AddItem(newItem, ItemAmulet.GetAmountWoodAmulet(amountLvl));

				Player.current.variables["royalGift"] = itemData.item.className;
			}

			Player.current.variables["endStory"] = true;

			Loader.LoadLevel("comics_final");
		}

		public IEnumerator ChatComingSoon()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatComingSoon.1"));

			yield return chat.Close();

			map.StepBack();
		}

		public IEnumerator ChatComingSoonFinal()
		{
			var chat = map.OpenChat();

			yield return chat.SpeakRight("face_healer", Localization.GetMessage("AdventureWorldMapScript.ChatComingSoonFinal.1"));

			yield return chat.Close();

			map.StepBack();
		}

		public void ChallengeTreasure1(ChallengeTreasureEvent e)
		{
			e.coolDown = TimeSpan.FromMinutes(60);
			e.challengeData = new ChallengeTreasureData()
			{
				coeffGold = 1.5f,
				challenge = new ChallengeTreasure[]
					{
						new ChallengeTreasure(){
							bundle = "WorldMapObjs1", portrait = "army_bandit",
							enemies = new ChallengeTreasureDataEnemy[] {
							new ChallengeTreasureDataEnemy("Wulf", 3),
							new ChallengeTreasureDataEnemy("Bandit", 4), new ChallengeTreasureDataEnemy("Bandit", 4),
							new ChallengeTreasureDataEnemy("ArcherVagabond", 5), new ChallengeTreasureDataEnemy("ArcherVagabond", 5)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs2", portrait = "army_goblinbeer", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("GoblinYoung", 8),
							new ChallengeTreasureDataEnemy("GoblinSling", 8), new ChallengeTreasureDataEnemy("GoblinSling", 7),
							new ChallengeTreasureDataEnemy("GoblinBeer", 5), new ChallengeTreasureDataEnemy("GoblinBeer", 4)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs2", portrait = "army_ghost", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("Ghost", 7),
							new ChallengeTreasureDataEnemy("SkeletonArcher", 9), new ChallengeTreasureDataEnemy("SkeletonArcher", 9),
							new ChallengeTreasureDataEnemy("Zombie", 8), new ChallengeTreasureDataEnemy("Zombie", 9)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs1", portrait = "army_smith", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("Smith", 7),
							new ChallengeTreasureDataEnemy("ArcherVagabond", 11), new ChallengeTreasureDataEnemy("ArcherVagabond", 12),
							new ChallengeTreasureDataEnemy("Peasant", 16), new ChallengeTreasureDataEnemy("Peasant", 18)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs1", portrait = "army_golem", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("Golem", 6),
							new ChallengeTreasureDataEnemy("GhostShooter", 10), new ChallengeTreasureDataEnemy("GhostShooter", 10),
							new ChallengeTreasureDataEnemy("Ghost", 7), new ChallengeTreasureDataEnemy("Ghost", 8)} } }
			};
		}

		public IEnumerator ChallengeTreasure1Complete(ChallengeTreasureEvent e)
		{
			var result = Player.current.chestPremiumSmall.GenerateChestResultOld();

			var log = new JObject(2) {
				{ "id", "premium_small" },
				{ "cost", 0 },
				{ "diamonds", 0 }
			};

			Core.Chest.FillLog(log, result);

			Player.current.LogAction("chest", log);

			var popup = RewardPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChallengeTreasure1Complete.1"), e.bundleTreasure, "chest2");
			popup.OffsetImageToCenter();

			while (popup)
			{
				yield return null;
			}

			//wait for animation
			yield return new WaitForFixedUpdate();

			Shop2ChestResultPopup popupResult = (Shop2ChestResultPopup)Popup.Spawn(e.resultPopupPrototype);
			popupResult.results = result;

			while (popupResult)
			{
				yield return null;
			}
		}

		public IEnumerator ChallengeTreasure1Help(ChallengeTreasureEvent e)
		{
			AlertPopup popup = AlertPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChallengeTreasure1Help.1"));

			while (popup)
			{
				yield return null;
			}
		}

		public void ChallengeTreasure2(ChallengeTreasureEvent e)
		{
			e.coolDown = TimeSpan.FromMinutes(60);
			e.challengeData = new ChallengeTreasureData()
			{
				coeffGold = 1.5f,
				challenge = new ChallengeTreasure[]
					{
						new ChallengeTreasure(){
							bundle = "WorldMapObjs1", portrait = "army_student",
							enemies = new ChallengeTreasureDataEnemy[] {
							new ChallengeTreasureDataEnemy("Student", 20),
							new ChallengeTreasureDataEnemy("Pyromancer", 14), new ChallengeTreasureDataEnemy("Pyromancer", 15),
							new ChallengeTreasureDataEnemy("Student", 19), new ChallengeTreasureDataEnemy("Student", 18)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs3", portrait = "army_skeleton", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("Ghost", 17),
							new ChallengeTreasureDataEnemy("SkeletonArcher", 24), new ChallengeTreasureDataEnemy("SkeletonArcher", 25),
							new ChallengeTreasureDataEnemy("Skeleton", 26), new ChallengeTreasureDataEnemy("Skeleton", 24)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs2", portrait = "army_monk", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("Peasant", 35),
							new ChallengeTreasureDataEnemy("Healer", 18), new ChallengeTreasureDataEnemy("Healer", 17),
							new ChallengeTreasureDataEnemy("Monk", 13), new ChallengeTreasureDataEnemy("Monk", 12)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs1", portrait = "army_smith", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("Peon", 37),
							new ChallengeTreasureDataEnemy("Smith", 18), new ChallengeTreasureDataEnemy("Smith", 17),
							new ChallengeTreasureDataEnemy("Archer", 29), new ChallengeTreasureDataEnemy("Archer", 30)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs1", portrait = "army_wolfleader", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("WulfLeader", 10),
							new ChallengeTreasureDataEnemy("WulfDire", 13), new ChallengeTreasureDataEnemy("WulfDire", 14),
							new ChallengeTreasureDataEnemy("Wulf", 28), new ChallengeTreasureDataEnemy("Wulf", 26)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs1", portrait = "army_mercenary", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("Mercenary", 15),
							new ChallengeTreasureDataEnemy("Bandit", 28), new ChallengeTreasureDataEnemy("Bandit", 29),
							new ChallengeTreasureDataEnemy("ArcherVagabond", 35), new ChallengeTreasureDataEnemy("ArcherVagabond", 36)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs1", portrait = "army_assassin", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("Assassin", 14),
							new ChallengeTreasureDataEnemy("Guardian", 16), new ChallengeTreasureDataEnemy("Guardian", 15),
							new ChallengeTreasureDataEnemy("Assassin", 12), new ChallengeTreasureDataEnemy("Assassin", 13)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs2", portrait = "army_infernal", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("GhostShooter", 42),
							new ChallengeTreasureDataEnemy("Infernal", 27), new ChallengeTreasureDataEnemy("Infernal", 28),
							new ChallengeTreasureDataEnemy("GhostShooter", 41), new ChallengeTreasureDataEnemy("GhostShooter", 40)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs3", portrait = "army_skeletonhard", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("SkeletonHard", 35),
							new ChallengeTreasureDataEnemy("ArcherVagabond", 64), new ChallengeTreasureDataEnemy("ArcherBandit", 47),
							new ChallengeTreasureDataEnemy("Wulf", 49), new ChallengeTreasureDataEnemy("Wulf", 48)} },
						new ChallengeTreasure(){
							bundle = "WorldMapObjs1", portrait = "army_golemfire", enemies = new ChallengeTreasureDataEnemy[]{
							new ChallengeTreasureDataEnemy("Ghost", 35),
							new ChallengeTreasureDataEnemy("GolemFire", 22), new ChallengeTreasureDataEnemy("GolemFire", 23),
							new ChallengeTreasureDataEnemy("GhostShooter", 42), new ChallengeTreasureDataEnemy("GhostShooter", 38)} } }
			};
		}

		public IEnumerator ChallengeTreasure2Help(ChallengeTreasureEvent e)
		{
			AlertPopup popup = AlertPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChallengeTreasure2Help.1"));

			while (popup)
			{
				yield return null;
			}
		}

		public IEnumerator ChallengeTreasure2Complete(ChallengeTreasureEvent e)
		{
			var item = Item.Find("WeaponSwordRed");
			var it = Player.current.AddItem(item);

			var popup = RewardPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChallengeTreasure2Complete.1"), e.bundleTreasure, "weapon_sword_red");

			popup.SetHint((RewardPopup p) =>
			{
				map.MakeItemInfo(item);
			});
			popup.OffsetImageToCenter();

			while (popup)
			{
				yield return null;
			}

			if (Player.current.level >= item.minLevel)
			{
				var prompt = PromptPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.7"), 1, 1);
				prompt.onResult = (PromptPopup p) =>
				{
					if (p.result == PromptPopupResult.Yes)
					{
						Player.current.SetEquippedItem(item.slot, it);
						HeroPopup.Spawn();
					}
				};

				while (prompt)
				{
					yield return null;
				}
			}
		}

		private int ChallengeGetDamageSpelllevel()
		{
			int lvl = Player.current.level;

			if(lvl > 35)
				return 3;

			if(lvl > 22)
				return 2;

			if(lvl > 12)
				return 1;

			return 0;
		}

		public void ChallengeHeroRogues(ChallengeHeroEvent e)
		{
			e.challengeHeroData = new ChallengeHeroData();

			e.challengeHeroData.effects = "daggers";
			e.challengeHeroData.skinId = "RoguesCommon";
			e.challengeHeroData.coeffGold = 2.0f;
			e.challengeHeroData.indexFactions = 4;

			e.challengeHeroData.spell = new SimpleSpellData[]{
				new SimpleSpellData("Courage.Boost", 0, 0),
				new SimpleSpellData("Mystics.Poison", ChallengeGetDamageSpelllevel(), 0),
				new SimpleSpellData("Nature.Slow", 0, 0),
				new SimpleSpellData("Darkness.BlackSpot", 0, 0),
				new SimpleSpellData("Mystics.Weakness", 0, 0),
			};

			e.challengeHeroData.dataPlayer = new DungeonData();
			e.challengeHeroData.dataPlayer.minStacks = 5;
			e.challengeHeroData.dataPlayer.maxStacks = 5;
			e.challengeHeroData.dataPlayer.minRangedStacks = 2;
			e.challengeHeroData.dataPlayer.maxRangedStacks = 2;
			e.challengeHeroData.dataPlayer.minStackLeadership = 60;
			e.challengeHeroData.dataPlayer.maxStackLeadership = 60;
			e.challengeHeroData.dataPlayer.leadershipBonus = 36;
			e.challengeHeroData.dataPlayer.creatures = new List<DungeonCreatureData>();
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("ArcherBandit", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("ArcherVagabond", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Bandit", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Mercenary", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("ThiefKing", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("WulfDire", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("WulfLeader", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Cook", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("SkeletonArcher", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("PirateGirl", 1));
		}

		public void ChallengeHeroAcademy(ChallengeHeroEvent e)
		{
			e.challengeHeroData = new ChallengeHeroData();

			e.challengeHeroData.effects = "fire";
			e.challengeHeroData.skinId = "AcademyCommon";
			e.challengeHeroData.coeffGold = 2.0f;
			e.challengeHeroData.indexFactions = 2;

			e.challengeHeroData.spell = new SimpleSpellData[]{
				new SimpleSpellData("Mystics.Poison", 0, 0),
				new SimpleSpellData("Fire.Arrow", ChallengeGetDamageSpelllevel(), 0),
				new SimpleSpellData("Darkness.BlackSpot", 0, 0),
				new SimpleSpellData("Courage.Boost", 0, 0),
				new SimpleSpellData("Fire.Shield", 0, 0),
				new SimpleSpellData("Darkness.DestroyArmor", 0, 0)
			};

			e.challengeHeroData.dataPlayer = new DungeonData();
			e.challengeHeroData.dataPlayer.minStacks = 5;
			e.challengeHeroData.dataPlayer.maxStacks = 5;
			e.challengeHeroData.dataPlayer.minRangedStacks = 2;
			e.challengeHeroData.dataPlayer.maxRangedStacks = 2;
			e.challengeHeroData.dataPlayer.minStackLeadership = 0;
			e.challengeHeroData.dataPlayer.maxStackLeadership = 150;
			e.challengeHeroData.dataPlayer.leadershipBonus = 90;
			e.challengeHeroData.dataPlayer.creatures = new List<DungeonCreatureData>();
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Student", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Smith", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Monk", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Infernal", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Guardian", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Pyromancer", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Assassin", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Arbalester", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("GolemFire", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Mage", 1));
		}

		public void ChallengeHeroOrc(ChallengeHeroEvent e)
		{
			e.challengeHeroData = new ChallengeHeroData();

			e.challengeHeroData.effects = "totem";
			e.challengeHeroData.skinId = "OrcsCommon";
			e.challengeHeroData.coeffGold = 2.0f;
			e.challengeHeroData.indexFactions = 6;

			e.challengeHeroData.spell = new SimpleSpellData[]{
				new SimpleSpellData("Ice.Shard", ChallengeGetDamageSpelllevel(), 0),
				new SimpleSpellData("Fire.Arrow", ChallengeGetDamageSpelllevel(), 0),
				new SimpleSpellData("Nature.Slow", 0, 0),
				new SimpleSpellData("Darkness.BlackSpot", 0, 0),
				new SimpleSpellData("Rage.Furiosity", 0, 0),
				new SimpleSpellData("Ice.Shield", 0, 0),
				new SimpleSpellData("Nature.Resurrect", 0, 0),
				new SimpleSpellData("Mystics.Poison", ChallengeGetDamageSpelllevel(), 0)
			};

			e.challengeHeroData.dataPlayer = new DungeonData();
			e.challengeHeroData.dataPlayer.minStacks = 5;
			e.challengeHeroData.dataPlayer.maxStacks = 5;
			e.challengeHeroData.dataPlayer.minRangedStacks = 2;
			e.challengeHeroData.dataPlayer.maxRangedStacks = 2;
			e.challengeHeroData.dataPlayer.minStackLeadership = 0;
			e.challengeHeroData.dataPlayer.maxStackLeadership = 150;
			e.challengeHeroData.dataPlayer.leadershipBonus = 90;
			e.challengeHeroData.dataPlayer.creatures = new List<DungeonCreatureData>();
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Ent", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Goblin", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("GoblinBeer", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Ogre", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("GoblinSling", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("GoblinIce", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Orc", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Arbalester", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Assassin", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("OrcShaman", 1));
		}

		public void ChallengeHeroUndead(ChallengeHeroEvent e)
		{
			e.challengeHeroData = new ChallengeHeroData();

			e.challengeHeroData.effects = "totem";
			e.challengeHeroData.skinId = "UndeadCommon";
			e.challengeHeroData.coeffGold = 2.0f;
			e.challengeHeroData.indexFactions = 5;

			e.challengeHeroData.spell = new SimpleSpellData[]{
				new SimpleSpellData("Darkness.BlackSpot", 0, 0),
				new SimpleSpellData("Ice.Shard", ChallengeGetDamageSpelllevel(), 0),
				new SimpleSpellData("Nature.Slow", 0, 0),
				new SimpleSpellData("Mystics.Weakness", 0, 0),
				new SimpleSpellData("Mystics.Poison", 0, 0),
				new SimpleSpellData("Darkness.Teleport", 0, 0),
				new SimpleSpellData("Fire.Arrow", ChallengeGetDamageSpelllevel(), 0),
				new SimpleSpellData("Rage.Furiosity", 0, 0)
			};

			e.challengeHeroData.dataPlayer = new DungeonData();
			e.challengeHeroData.dataPlayer.minStacks = 5;
			e.challengeHeroData.dataPlayer.maxStacks = 5;
			e.challengeHeroData.dataPlayer.minRangedStacks = 2;
			e.challengeHeroData.dataPlayer.maxRangedStacks = 2;
			e.challengeHeroData.dataPlayer.minStackLeadership = 0;
			e.challengeHeroData.dataPlayer.maxStackLeadership = 150;
			e.challengeHeroData.dataPlayer.leadershipBonus = 90;
			e.challengeHeroData.dataPlayer.creatures = new List<DungeonCreatureData>();
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("SkeletonArcher", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("GhostShooter", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Assassin", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Skeleton", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Ghost", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("Zombie", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("SkeletonHard", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("GhostDreadful", 1));
			e.challengeHeroData.dataPlayer.creatures.Add(new DungeonCreatureData("SoulReaper", 1));
		}

		public void DungeonLimited1(DungeonLimitedEvent e)
		{
			e.data = new DungeonLimitedData();

			e.data.typeClass = "mage";
			e.data.translateProfession = String.Format("\"{0}\"", Localization.GetMessage("CreatureAttributes.Mage.Title"));
			e.data.profession = CreatureProfession.Mage;
			e.data.goldCoeff = 1.5f;
			e.data.minCountType = 3;
			e.data.negativeText = String.Format(
				Localization.GetMessage("AdventureWorldMapScript.DungeonLimited1.1"),
				e.data.minCountType, PPText.Decline(e.data.minCountType, Localization.GetMessage("Common.Squad"),
				                                    Localization.GetMessage("Common.SquadGenitive"), Localization.GetMessage("Common.SquadGenitivePlural")), e.data.translateProfession);
			e.data.positiveText = Localization.GetMessage("AdventureWorldMapScript.DungeonLimited1.2");
		}
		public void DungeonLimited2(DungeonLimitedEvent e)
		{
			e.data = new DungeonLimitedData();

			e.data.typeClass = "warrior";
			e.data.translateProfession = String.Format("\"{0}\"", Localization.GetMessage("CreatureAttributes.Warrior.Title"));
			e.data.profession = CreatureProfession.Warrior;
			e.data.goldCoeff = 1.5f;
			e.data.minCountType = 4;
			e.data.negativeText = String.Format(
				Localization.GetMessage("AdventureWorldMapScript.DungeonLimited1.1"),
				e.data.minCountType, PPText.Decline(e.data.minCountType, Localization.GetMessage("Common.Squad"),
				                                    Localization.GetMessage("Common.SquadGenitive"), Localization.GetMessage("Common.SquadGenitivePlural")), e.data.translateProfession);
			e.data.positiveText = Localization.GetMessage("AdventureWorldMapScript.DungeonLimited1.2");
		}
		public void DungeonLimitedDefender(DungeonLimitedEvent e)
		{
			e.data = new DungeonLimitedData();

			e.data.typeClass = "defender";
			e.data.translateProfession = String.Format("\"{0}\"", Localization.GetMessage("CreatureAttributes.Defender.Title"));
			e.data.profession = CreatureProfession.Defender;
			e.data.goldCoeff = 1.5f;
			e.data.minCountType = 4;
			e.data.negativeText = String.Format(
				Localization.GetMessage("AdventureWorldMapScript.DungeonLimited1.1"),
				e.data.minCountType, PPText.Decline(e.data.minCountType, Localization.GetMessage("Common.Squad"),
				                                    Localization.GetMessage("Common.SquadGenitive"), Localization.GetMessage("Common.SquadGenitivePlural")), e.data.translateProfession);
			e.data.positiveText = Localization.GetMessage("AdventureWorldMapScript.DungeonLimited1.2");
		}
		public void DungeonLimitedArcher(DungeonLimitedEvent e)
		{
			e.data = new DungeonLimitedData();

			e.data.typeClass = "archer";
			e.data.translateProfession = String.Format("\"{0}\"", Localization.GetMessage("CreatureAttributes.Archer.Title"));
			e.data.profession = CreatureProfession.Archer;
			e.data.goldCoeff = 1.5f;
			e.data.minCountType = 5;
			e.data.negativeText = String.Format(
				Localization.GetMessage("AdventureWorldMapScript.DungeonLimited1.1"),
				e.data.minCountType, PPText.Decline(e.data.minCountType, Localization.GetMessage("Common.Squad"),
				                                    Localization.GetMessage("Common.SquadGenitive"), Localization.GetMessage("Common.SquadGenitivePlural")), e.data.translateProfession);
			e.data.positiveText = Localization.GetMessage("AdventureWorldMapScript.DungeonLimited1.2");
		}

		public void FishConfigure(FishEvent e)
		{
			e.fishData = new FishData()
			{
				items = new ItemFish[]{
						new ItemFish(){
							name = "fish", weight = 200, level = 0},
						new ItemFish(){
							name = "wood", weight = 100, level = 0},
						new ItemFish(){
							name = "cloth", weight = 100, level = 0},
						new ItemFish(){
							name = "thread", weight = 100, level = 0},
						new ItemFish(){
							name = "leather", weight = 100, level = 0},
						new ItemFish(){
							name = "iron", weight = 100, level = 6},
						new ItemFish(){
							name = "powder", weight = 50, level = 7},
						new ItemFish(){
							name = "paint", weight = 50, level = 8},
						new ItemFish(){
							name = "seal", weight = 40, level = 9},
						new ItemFish(){
							name = "powder_2", weight = 15, level = 10},
						new ItemFish(){
							name = "leather_2", weight = 15, level = 11},
						new ItemFish(){
							name = "thread_2", weight = 10, level = 12},
						new ItemFish(){
							name = "wood_2", weight = 15, level = 13},
						new ItemFish(){
							name = "iron_2", weight = 10, level = 14}, },
						cooldown = 60.0f * 60.0f * 6.0f,
				baseGold = 20,
				goldPerLevel = 5,
			};
		}

		public IEnumerator FishAction(FishEvent e)
		{
			var prompt = PromptPopup.Create(23, String.Format(Localization.GetMessage("AdventureWorldMapScript.FishAction.1"), 15));
			yield return prompt.WaitForResult();

			if (prompt.result == PromptPopupResult.No)
			{
				e.Cancel();
				yield break;
			}

			e.unlockTimeUtc = DateTime.UtcNow + TimeSpan.FromSeconds(e.fishData.cooldown);

			int weight = 0;

			int currentRunes = Player.current.runes;
			int maxRunes = Player.current.GetMaxRunes();

			int consumeRunes = 15;
			int restore = Mathf.Min(maxRunes - currentRunes, consumeRunes);

			if(restore > 0)
				Player.current.AddRunes(restore);

			ItemFish item = e.fishData.GeneratePossibleItem(out weight);

			InfoPopup popup = (InfoPopup)Popup.Spawn(e.popupPrototype);

			if(item.name == "fish")
			{
				var gold = e.fishData.GoldForFish();

				Player.current.AddGold(gold);

				popup.iconSprite = e.fishSprite;
				popup.iconSpriteBundle = e.bundleFish;
				popup.title = Localization.GetMessage("AdventureWorldMapScript.FishAction.2");
				popup.description = String.Format(Localization.GetMessage("AdventureWorldMapScript.FishAction.3"), gold);

				Player.current.LogAction("fish", new JObject(3) {
					{ "gold", gold },
					{ "probability", weight },
					{ "node", e.node.name }
				});
			}
			else
			{
				Player.current.AddItemResource(new ItemResource(item.name, 1));

				string icon = Tables.ItemResources[Tables.FindItemResourceIndex(item.name)].Icon;
				string title = Tables.ItemResources[Tables.FindItemResourceIndex(item.name)].GetTitle();

				popup.iconSprite = icon;
				popup.iconSpriteBundle = e.bundleItemResources;
				popup.description = title;
				popup.title = Localization.GetMessage("AdventureWorldMapScript.FishAction.2");

				Player.current.LogAction("fish", new JObject(4) {
					{ "id", item.name },
					{ "probability", weight },
					{ "amount", 1 },
					{ "node", e.node.name }
				});
			}

			while (popup)
			{
				yield return null;
			}
		}
	}
}
