/*
 * Lays out the battle screen's buttons and the enemy hero panel for duels. Configure stores the
 * scene and decides whether the screen is wide, which is a UI camera aspect of 1.8 or more. On a
 * wide screen it moves four buttons into a column under the middle-right anchor. It then attaches
 * the help tap handler. ConfigureDuelUI can arrive before Configure; in that case the enemy side
 * is held in _enemyLocation and applied once Configure runs, so the duel layout always sees the
 * final _isWide value. Help taps toggle a HelpState coroutine kept in _externalCoroutine, and
 * ResetExtra clears it.
 */
using System.Collections;
using BravelandOnline.Core;
using PPTech.Gui;
using UnityEngine;
using UnityEngine.Serialization;

namespace BravelandOnline {
	public class BattleSceneUI : MonoBehaviour {
		public PPOpacityController duelController;
		public PPButtonBase heroEnemyButton;
		public PPSprite heroEnemy;
		public PPSprite duelOnlineStatus;
		public PPTextMesh duelEnemyName;
		public PPTextMesh duelEnemyRating;
		public PPTextMesh survivalCounterText;
		public PPSprite leftBorder;
		public PPSprite duelEnemyBarName;
		public PPSprite duelEnemyBarRating;
		public PPSprite duelEnemyIconRating;
		public PPAnchor topLeftButtons;
		public PPAnchor topRightButtons;
		public PPAnchor middleRightButtons;
		public PPSprite duelEnemyIconMana;
		public PPSprite duelEnemyBarMana;
		public PPTextMesh duelEnemyTextMana;
		public ActionButton[] specialButton;
		public Transform doubleFrameTransform;
		public PPButtonBase waitButton;
		public PPButtonBase defenseButton;
		public SpellsButton rageButton;
		public HelpButton helpButton;
		public HelpButton eyeButton;
		public HelpButton speedButton;
		[FormerlySerializedAs("autoBattleButton")]
		public HelpButton aiBattleButton;
		public PPButtonBase exitButton;
		public PPButtonBase settingsButton;
		public PPButtonBase[] helpIconButtons;

		public Transform clip1;
		public Transform clip2;
		public Transform clip3;
		public PPSprite clipHide;

		/// <summary>
		/// The running help coroutine. While it is non-null, a help tap stops help instead of
		/// starting it. ResetExtra sets it back to null.
		/// </summary>
		public IEnumerator _externalCoroutine { get; private set; }

		/// <summary>
		/// Enemy side recorded when ConfigureDuelUI is called before Configure. Configure applies
		/// it and then resets it to null.
		/// </summary>
		private PlayerLocation? _enemyLocation;
		private bool _configured;
		private bool _isWide;
		private BattleScene _battleScene;

		public void Configure(BattleScene scene)
		{
			_battleScene = scene;
			_configured = true;
			// A 2.0 aspect screen counts as wide; a 16:9 screen, about 1.78, does not.
			_isWide = scene.uiCamera.aspect >= 1.8f;
			if (_isWide) {
				ConfigureWide(scene);
			}
			// The left-side duel layout positions itself from helpButton or speedButton depending
			// on _isWide, so a deferred request can only be applied after the flag is set.
			if (_enemyLocation != null) {
				ConfigureDuelUIInternal(_enemyLocation.Value);
				_enemyLocation = null;
			}
            
			// From here on, help taps go to ProcessHelpTap, which needs _battleScene to be set.
			helpButton.Tap = ProcessHelpTap;
		}

		private void ProcessHelpTap(PPButtonBase b)
		{
			// A stored coroutine means help is on, so stop it. Otherwise start HelpState.Enable
			// and keep the enumerator so the next tap can stop it.
			if (_externalCoroutine != null)
				StopHelpLogic();
			else
				StartCoroutine(_externalCoroutine = HelpState.Enable(_battleScene));
		}

		public void StopHelpLogic()
		{
			// Expects _externalCoroutine to be set. It halts the coroutine, then lets HelpState
			// undo its changes to the scene.
			StopCoroutine(_externalCoroutine);
			HelpState.Disable(_battleScene);
		}

		public void ResetExtra()
		{
			_externalCoroutine = null;
		}

		public void ConfigureDuelUI(PlayerLocation location)
		{
			// Before Configure, the scene and the wide flag are unknown, so the request is stored
			// instead. A second early call replaces the first one.
			if (_configured) {
				ConfigureDuelUIInternal(location);
			} else {
				_enemyLocation = location;
			}
		}

		/// <summary>
		/// Reparents the eye, exit, speed and AI buttons under middleRightButtons, keeping local
		/// coordinates. It stacks them 78 units apart at y = 117, 39, -39 and -117.
		/// </summary>
		private void ConfigureWide(BattleScene scene)
		{
			var target = middleRightButtons.transform;
            
			var t = eyeButton.transform;
			t.SetParent(target, false);
			t.localPosition = new Vector3(0f, 117f, -1f);
            
			t = exitButton.transform;
			t.SetParent(target, false);
			t.localPosition = new Vector3(0f, 39f, -1f);
            
			t = speedButton.transform;
			t.SetParent(target, false);
			t.localPosition = new Vector3(0f, -39f, -1f);

			t = aiBattleButton.transform;
			t.SetParent(target, false);
			t.localPosition = new Vector3(0f, -117f, -1f);

			// The three clip transforms are rotated 90 degrees about Z to match the vertical
			// column, and clipHide is made fully transparent.
			var rot = Quaternion.Euler(0f, 0f, 90f);
			clip1.localPosition = new Vector3(0f, -40f, .9f);
			clip1.localRotation = rot;
                
			clip2.localPosition = new Vector3(0f, 40f, .9f);
			clip2.localRotation = rot;
                
			clip3.localPosition = new Vector3(0f, 40f, .9f);
			clip3.localRotation = rot;
                
			clipHide.opacity = 0f;

			// Only the duel panel's x is replaced; its y and z are kept.
			t = duelController.transform;
			var p = t.localPosition;
			p.x = 76f;
			t.localPosition = p;
		}

		private void ConfigureDuelUIInternal(PlayerLocation location)
		{
			// The player's settings decide whether the enemy rune (mana) and rating widgets
			// appear. Nothing below re-enables a hidden widget; it only moves them.
			var vars = Player.current.cache.vars;
			var tBar = duelEnemyBarRating.transform;
			var tRating = duelEnemyRating.transform;
			var tRatingIcon = duelEnemyIconRating.transform;
			var tManaBar = duelEnemyBarMana.transform;
			var tManaIcon = duelEnemyIconMana.transform;
			var tManaText = duelEnemyTextMana.transform;
			
			tManaBar.gameObject.SetActive(vars.showEnemyRunes);
			tManaIcon.gameObject.SetActive(vars.showEnemyRunes);
			tManaText.gameObject.SetActive(vars.showEnemyRunes);

			if (!vars.showEnemyRating) {
				tRatingIcon.gameObject.SetActive(false);
				tBar.gameObject.SetActive(false);
				tRating.gameObject.SetActive(false);
			}

			// Left-side enemy: the duel panel moves under the top-left anchor at x 0 and the
			// portrait is mirrored. The name, mana and rating widgets are then laid out rightward,
			// offset from the enemy button's x.
			if (location == PlayerLocation.Left) {
				//Top Left
				duelController.transform.SetParent(topLeftButtons.transform);
				duelController.transform.localPosition = new Vector3(0, duelController.transform.localPosition.y,
					duelController.transform.localPosition.z);

				var tEnemyButton = heroEnemyButton.transform;
				var tEnemyIcon = heroEnemy.transform;
				var tEnemyBar = duelEnemyBarName.transform;
				var tEnemyName = duelEnemyName.transform;

				// The enemy button sits 85 units right of helpButton on wide screens, or of
				// speedButton otherwise. For example, a reference x of 40 puts the button at 125,
				// the name bar at 270 and the name at 175.
				tEnemyButton.localPosition = new Vector3(
					(_isWide ? helpButton : speedButton).transform.localPosition.x + 85,
					tEnemyButton.localPosition.y, tEnemyButton.localPosition.z);
				// Negating the x start scale flips the enemy portrait horizontally.
				heroEnemy.startScale = new Vector2(-heroEnemy.startScale.x, heroEnemy.startScale.y);
				heroEnemyButton.GetComponent<TouchLayerArea>().RefreshLayer();

				duelOnlineStatus.startOffset.x = 53;
				tEnemyBar.localPosition = new Vector3(tEnemyButton.localPosition.x + 145, tEnemyBar.localPosition.y,
					tEnemyBar.localPosition.z);
				tEnemyName.localPosition = new Vector3(tEnemyButton.localPosition.x + 50, tEnemyName.localPosition.y,
					tEnemyName.localPosition.z);

				// With runes shown, the mana icon, bar and text sit at button x +62, +83 and +105.
				// The rating icon, text and bar then sit at +138, +158 and +180, with the bar
				// narrowed to 0.8. Without runes, the rating group takes the mana slot at +65, +83
				// and +115.
				if (vars.showEnemyRunes) {
					tManaIcon.localPosition = new Vector3(tEnemyButton.localPosition.x + 62, tManaIcon.localPosition.y,
						tManaIcon.localPosition.z);
					tManaBar.localPosition = new Vector3(tManaIcon.localPosition.x + 21, tManaBar.localPosition.y,
						tManaBar.localPosition.z);
					tManaText.localPosition = new Vector3(tManaIcon.localPosition.x + 43, tManaText.localPosition.y,
						tManaText.localPosition.z);

					tRatingIcon.localPosition = new Vector3(tEnemyButton.localPosition.x + 138,
						tRatingIcon.localPosition.y, tRatingIcon.localPosition.z);
					tBar.localScale = new Vector3(.8f, tBar.localScale.y, tBar.localScale.z);
					tBar.localPosition = new Vector3(tRatingIcon.localPosition.x + 42, tBar.localPosition.y,
						tBar.localPosition.z);
					tRating.localPosition = new Vector3(tRatingIcon.localPosition.x + 20, tRating.localPosition.y,
						tRating.localPosition.z);
				} else {
					tRatingIcon.localPosition = new Vector3(tEnemyButton.localPosition.x + 65,
						tRatingIcon.localPosition.y, tRatingIcon.localPosition.z);
					tBar.localPosition = new Vector3(tRatingIcon.localPosition.x + 50, tBar.localPosition.y,
						tBar.localPosition.z);
					tRating.localPosition = new Vector3(tRatingIcon.localPosition.x + 18, tRating.localPosition.y,
						tRating.localPosition.z);
				}

				// Middle-left anchoring makes the name and rating text start at their positions
				// and extend rightward.
				tEnemyName.GetComponent<TextMesh>().anchor = TextAnchor.MiddleLeft;
				tRating.GetComponent<TextMesh>().anchor = TextAnchor.MiddleLeft;
			} else {
				// Right-side enemy: the prefab layout stays as it is. Only when runes are shown
				// does the rating group move left by a relative amount (bar 63, icon 60, text 69),
				// with the bar narrowed to 0.8.
				if (vars.showEnemyRunes) {
					tBar.localScale = new Vector3(.8f, tBar.localScale.y, tBar.localScale.z);
					tBar.localPosition = new Vector3(tBar.localPosition.x - 63,
						tBar.localPosition.y, tBar.localPosition.z);
					tRatingIcon.localPosition = new Vector3(tRatingIcon.localPosition.x - 60, tRatingIcon.localPosition.y,
						tRatingIcon.localPosition.z);
					tRating.localPosition = new Vector3(tRating.localPosition.x - 69, tRating.localPosition.y,
						tRating.localPosition.z);
				}
			}
		}
	}
}
