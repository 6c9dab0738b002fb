/*
 * Builds the pre-battle screen for a treasure challenge. OnConfigure creates a player army panel
 * and a challenge enemy panel, fills in the gold bonus, trophy and possible loot icons, and wires
 * the close, start and help buttons. The player panel reads its slots through
 * battleConfig.GetPlayerSlot for the preset in Player.current.currentPreset. The arrow buttons
 * move that preset, and OnUnitsPickedChanged reads the slots again. battleConfig and challengeData
 * must be set before OnConfigure runs. The listener added at the end of OnConfigure is removed in
 * OnDestroy, so the player object keeps no reference to a destroyed popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class ChallengeTreasureBattleStartPopup : Popup
	{
		
        /// <summary>
        /// Sprite name played on trophySprite during OnConfigure.
        /// </summary>
        public string NameTrophySprite { get; set; }
        /// <summary>
        /// Passed with challengeData to the enemy panel's Configure and Set.
        /// </summary>
        public int countWinBattle { get; set; }

        public PPButtonBase closeButton = null;

        public PPButtonBase startButton = null;

        public PPButtonBase helpButton = null;

        public BattleStartPanel panel5Prototype = null;

        public BattleStartPanel panel7Prototype = null;

		public ChallengeTreasureBattleStartPanel challengePanel5Prototype = null;

        public Transform playerPanel = null;

        public Transform enemyPanel = null;

        public BattleStartUnit playerUnitPrototype = null;

        public BattleStartUnit enemyUnitPrototype = null;

        public PPTextMesh refillText = null;

        public PPTextMesh coeffGoldText;

        /// <summary>
        /// Not serialized, so it has to be assigned in code before OnConfigure uses it.
        /// </summary>
        [NonSerialized]
        public ChallengeTreasureBattleConfiguration battleConfig = null;

        /// <summary>
        /// Invoked by StartBattle just before the configuration is handed to
        /// BattleConfiguration.StartBattle, and cleared in OnDestroy.
        /// </summary>
        public Action onBeforeStartBattle = null;

        public ChallengeTreasureData challengeData { get;set; }

        public Shop2Popup shopPopupPrototype = null;

        /// <summary>
        /// Called by the close button only when the current preset has at least one unit.
        /// </summary>
        public Action onCancel = null;

        public ArmySelectPopup armySelectPopupPrototype = null;

        public PPSprite trophySprite;

        public GameObject lootPanel;

        public PPTextMesh lootLabel;

        public PPSprite lootDesign;

        public PPSpriteBundle lootIconsBundle;

        public Transform lootIcons;

        /// <summary>
        /// Gap in local units subtracted between neighbouring loot icons as they are laid out
        /// towards the left.
        /// </summary>
        public float lootIconsSpacing;

        public Action OnHelp;
        
		#region Unit panel.

        private BattleStartPanel _playerPanel = null;

        private ChallengeTreasureBattleStartPanel _enemyPanel = null;

		#endregion

		protected override void OnConfigure()
		{
			// Below level 3 the refill hint is replaced with the enter-battle message; from level
			// 3 on, the prefab's text stays.
			if (Player.current.level < 3)
				refillText.text = RalteNex.Localization.GetMessage("BattleStartPopup.EnterBattle");

            #region Player unit slots.

            _playerPanel = Instantiate(panel5Prototype) as BattleStartPanel;
            Transform panelTransform = _playerPanel.transform;
            panelTransform.parent = playerPanel;
            panelTransform.localScale = Vector3.one;
            // The player panel sits slightly left of its anchor, while the enemy panel below is
            // placed at zero.
            panelTransform.localPosition = new Vector3(-5, 0, 0);

            _playerPanel.selected = OnPlayerUnitTap;
            // Chains the panel's opacity controller to the popup's controller.
            _playerPanel.opacityController.opacityController = opacityController;

            // Slot taps are enabled only from level 3, which matches the level check in
            // OnPlayerUnitTap.
            _playerPanel.Configure(playerUnitPrototype, Player.current.level >= 3, false);
            _playerPanel.Set(battleConfig.GetPlayerSlot);

            // Presets are indexed 0 to 8, so the left arrow is disabled on the first preset and
            // the right arrow on the last.
            _playerPanel.leftButton.IsEnabled = (Player.current.currentPreset > 0);
            _playerPanel.rightButton.IsEnabled = (Player.current.currentPreset < 8);

            // Player golden bonus.
	        coeffGoldText.text = string.Format(RalteNex.Localization.GetMessage("ChallengeHeroBattleStartPopup.GoldPercent"), Mathf.RoundToInt(challengeData.coeffGold * 100.0f));

            if (_playerPanel.leftButton != null)
            {
                _playerPanel.leftButton.Tap = delegate(PPButtonBase b)
                {
                    // At preset 0 the label stays at 1 and the preset does not change. Otherwise
                    // the preset is decremented first and shown one-based, so preset 3 becomes 2
                    // and the label reads 3.
                    _playerPanel.presetPage.text = ((Player.current.currentPreset == 0) ? 1 : --Player.current.currentPreset + 1).ToString();
                    _playerPanel.leftButton.IsEnabled = (Player.current.currentPreset > 0);
                    _playerPanel.rightButton.IsEnabled = (Player.current.currentPreset < 8);
                    _playerPanel.Set(battleConfig.GetPlayerSlot);
                };
            }

            if (_playerPanel.rightButton != null)
            {
                _playerPanel.rightButton.Tap = delegate(PPButtonBase b)
                {
                    // At preset 8 the label stays at 9. Otherwise the preset is incremented and
                    // shown one-based, so preset 4 becomes 5 and the label reads 6.
                    _playerPanel.presetPage.text = ((Player.current.currentPreset == 8) ? 9 : ++Player.current.currentPreset + 1).ToString();
                    _playerPanel.leftButton.IsEnabled = (Player.current.currentPreset > 0);
                    _playerPanel.rightButton.IsEnabled = (Player.current.currentPreset < 8);
                    _playerPanel.Set(battleConfig.GetPlayerSlot);
                };
            }

			_enemyPanel = Instantiate(challengePanel5Prototype) as ChallengeTreasureBattleStartPanel;
            panelTransform = _enemyPanel.transform;
            panelTransform.parent = enemyPanel;
            panelTransform.localScale = Vector3.one;
            panelTransform.localPosition = Vector3.zero;
            _enemyPanel.opacityController.opacityController = opacityController;

			// The enemy side is driven by the challenge data and the win count, not by
			// battleConfig's enemy slots.
			_enemyPanel.Configure(challengeData, countWinBattle);
			_enemyPanel.Set(challengeData, countWinBattle);

			trophySprite.Play(NameTrophySprite);

            List<string> unres = new List<string>();
            // Fills unres with the names of item resources this battle can drop. An empty list
            // shows the design art instead of the loot label.
            battleConfig.GetPossibleItemResources(unres);

            if (unres.Count > 0)
            {
                lootLabel.opacity = 1;
                lootDesign.opacity = 0;

                Vector3 resPos = Vector3.zero;
                // Walks the list backwards while the cursor moves left, so the icons keep list
                // order from left to right and the last one ends at the anchor.
                for (int i = unres.Count - 1; i >= 0; --i)
                {
                    int resIndex = Tables.FindItemResourceIndex(unres[i]);

                    GameObject resObj = new GameObject(unres[i]);
                    resObj.layer = gameObject.layer;

                    Transform resTr = resObj.transform;
                    resTr.parent = lootIcons;
                    resTr.localScale = Vector3.one;

                    PPSprite sp = resObj.AddComponent<PPSprite>();
                    sp.spriteBundle = lootIconsBundle;
                    sp.startSprite = Tables.ItemResources[resIndex].Icon;
                    sp.transform.localScale *= 0.9f;
                    sp.opacityController = opacityController;

                    // Each icon's right edge is placed on the cursor, then the cursor moves to the
                    // icon's left edge and on by the spacing. With xMin -20, xMax 20 and spacing
                    // 4, the first icon goes at -20, the cursor ends at -44, and the next icon
                    // sits at -64.
                    Rect area = sp.GetSpriteArea();
                    resPos.x -= area.xMax;
                    resPos.x = Mathf.Round(resPos.x);
                    resTr.localPosition = resPos;
                    resPos.x += area.xMin;

                    resPos.x -= lootIconsSpacing;
                }
            }
            else
            {
                lootLabel.opacity = 0;
                lootDesign.opacity = 1;
            }

			#endregion

            #region Buttons.

            closeButton.Tap = delegate(PPButtonBase b)
            {
                // An empty preset blocks closing as well as starting, so the popup cannot be left
                // with no units picked.
                if (_playerPanel && _playerPanel.totalUnitsCount == 0)
                {
                    AlertPopup.Create(RalteNex.Localization.GetMessage("ArmySelectPopup.EmptyPreset"));
                    return;
                }

                if (onCancel != null)
                {
                    onCancel();
                }

                Close();
            };

            startButton.Tap = delegate(PPButtonBase b)
            {
                if (_playerPanel && _playerPanel.totalUnitsCount == 0)
                {
                    AlertPopup.Create(RalteNex.Localization.GetMessage("ArmySelectPopup.EmptyPreset"));
                    return;
                }

                // If the picked army is over the star limit, an alert is shown and the battle does
                // not start; the army selection popup opens once the alert is dismissed.
                if (!BattleStartPopup.CheckUnitsPickedAtStars())
                {
                    AlertPopup instance = AlertPopup.Create(RalteNex.Localization.GetMessage("BattleStartPopup.ArmyLimitStars"));
                    instance.onClose = delegate(AlertPopup p)
                    {
                        Spawn(armySelectPopupPrototype);
                    };
                    return;
                }

                StartBattle();
            };

            helpButton.Tap = delegate(PPButtonBase b)
            {
                if (OnHelp != null)
                {
                    OnHelp();
                }
            };

            #endregion

            // Keeps the player panel in step with any change to the picked units while the popup
            // is open.
            Player.current.onUnitsPickedChanged.AddListener(OnUnitsPickedChanged);
		}

		private void StartBattle()
		{
			if (onBeforeStartBattle != null)
				onBeforeStartBattle();

			BattleConfiguration.StartBattle(battleConfig);
		}

        protected override void OnDestroy()
        {
            onBeforeStartBattle = null;
            Player.current.onUnitsPickedChanged.RemoveListener(OnUnitsPickedChanged);
            
            base.OnDestroy();
        }

        /// <summary>
        /// Reads the slots again and resets the page label to the one-based current preset.
        /// </summary>
        private void OnUnitsPickedChanged(Player player)
        {
            _playerPanel.Set(battleConfig.GetPlayerSlot);
            _playerPanel.presetPage.text = (Player.current.currentPreset + 1).ToString();
        }
        
        /// <summary>
        /// Below level 3 a unit tap does nothing. From level 3 it opens the shop, and a level-up in
        /// the shop closes this popup through OnLevelUp.
        /// </summary>
        private void OnPlayerUnitTap(BattleStartPanel panel, BattleStartUnit unit)
        {
            if (Player.current.level >= 3)
            {
                Shop2Popup shop = Spawn(shopPopupPrototype) as Shop2Popup;
                shop.onLevelUp = OnLevelUp;
            }
        }

        private void OnLevelUp()
        {
            Close();
        }
	}
}
