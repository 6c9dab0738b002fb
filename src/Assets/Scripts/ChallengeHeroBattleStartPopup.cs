/*
 * Shows the start popup for a challenge-hero battle: the hero's idle animation and effects, its
 * gold percentage, the enemy panel and the icons of possible loot. Unlike BattleStartPopup, it has
 * no player panel and no army checks, so start calls onBeforeStartBattle and hands battleConfig
 * straight to BattleConfiguration.StartBattle.
 */
using System;
using UnityEngine;
using FTRuntime;

using RalteNex;
using RalteNex.CommonControls;
using RalteNex.Utils;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class ChallengeHeroBattleStartPopup : Popup
	{
		public PPButtonBase closeButton;
		public PPButtonBase startButton;
		public BattleStartPanel panel5Prototype;
		public BattleStartPanel panel7Prototype;
		public Transform playerPanel;
		public Transform enemyPanel;
		public SwfClip iconHero;
		public ChallengeHeroData challengeHeroData { get; set; }
		public PPTextMesh coeffGoldText;
		public BattleStartUnit enemyUnitPrototype;
		public ArmySelectPopup armySelectPopupPrototype;
		public GameObject lootPanel;
		public PPTextMesh lootLabel;
		public PPSprite lootDesign;

		public PPSpriteBundle lootIconsBundle;
		public Transform lootIcons;
		public float lootIconsSpacing;

		[NonSerialized]
		public BattleConfiguration battleConfig;

		public Action onBeforeStartBattle;
		public Action onCancel;

		BattleStartPanel _enemyPanel;

		public PPSprite effectsSpriteLeft;
		public PPSprite effectsSpriteRight;

		protected override void OnConfigure()
		{
			Skin skin = Skin.Find("battle", challengeHeroData.skinId);
			// If no battle skin is found, the clip is set to null.
			iconHero.clip = skin ? skin.idleAnimation : null;
			effectsSpriteLeft.Play(challengeHeroData.effects);
			effectsSpriteRight.Play(challengeHeroData.effects);
			// The coefficient is shown as a rounded percentage, so 1.25 displays as 125.
			coeffGoldText.text = string.Format(Localization.GetMessage("ChallengeHeroBattleStartPopup.GoldPercent"), Mathf.RoundToInt(challengeHeroData.coeffGold * 100.0f));

			{
				BattleStartPanel prototype = panel5Prototype;
				BattleSlotConfiguration config;

				// As in BattleStartPopup, a filled enemy slot 5 or 6 selects panel7Prototype.
				if (battleConfig.GetEnemySlot(5, out config) || battleConfig.GetEnemySlot(6, out config))
				{
					prototype = panel7Prototype;
				}

				_enemyPanel = GameObject.Instantiate<BattleStartPanel>(prototype);
				Transform t = _enemyPanel.transform;
				t.parent = enemyPanel;
				t.localScale = Vector3.one;
				t.localPosition = Vector3.zero;
				_enemyPanel.opacityController.opacityController = opacityController;
				_enemyPanel.Configure(enemyUnitPrototype, false, true);
				_enemyPanel.Set(battleConfig.GetEnemySlot);
			}

			System.Collections.Generic.List<string> drops = new System.Collections.Generic.List<string>();
			battleConfig.GetPossibleItemResources(drops);

			if(drops.Count > 0)
			{
				lootDesign.opacity = 0;
				lootLabel.opacity = 1;
				Vector3 pos = Vector3.zero;
				// Icons are laid out right to left in list order using the same cursor walk as
				// BattleStartPopup: the right edge goes at the cursor, then the cursor moves past
				// the left edge and one spacing further.
				for(int i = drops.Count - 1; i >= 0; --i)
				{
					int itemIndex = Tables.FindItemResourceIndex(drops[i]);
					GameObject o = new GameObject(drops[i]);
					o.layer = gameObject.layer;
					Transform t = o.transform;
					t.parent = lootIcons;
					t.localScale = Vector3.one;
					PPSprite lootIcon = o.AddComponent<PPSprite>();
					lootIcon.spriteBundle = lootIconsBundle;
					lootIcon.startSprite = Tables.ItemResources[itemIndex].Icon;
					lootIcon.opacityController = this.opacityController;
					// Shrinks the icon's transform rather than the sprite's own scale as
					// BattleStartPopup does.
					lootIcon.transform.localScale *= 0.9f;
					Rect spriteArea = lootIcon.GetSpriteArea();
					pos.x -= spriteArea.xMax;
					pos.x = Mathf.Round(pos.x);
					t.localPosition = pos;
					pos.x += spriteArea.xMin;
					pos.x -= lootIconsSpacing;
				}
			}
			else
			{
				lootLabel.opacity = 0;
				lootDesign.opacity = 1;
			}

			// Closing needs no army check here, unlike BattleStartPopup.
			closeButton.Tap = (PPButtonBase b) =>
			{
				if(onCancel != null)
				{
					onCancel();
				}

				Close();
			};

			startButton.Tap = (PPButtonBase b) =>
			{
				StartBattle();
			};
        }

        void StartBattle()
		{
			if( onBeforeStartBattle != null )
			{
				onBeforeStartBattle();
			}

			BattleConfiguration.StartBattle( battleConfig );
		}

		protected override void OnDestroy()
		{
			onBeforeStartBattle = null;
			base.OnDestroy();
		}
	}
}
