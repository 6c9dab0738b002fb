/*
 * Shows the matchmaking screen while a DuelsMatching search runs and then starts the battle it
 * finds. OnConfigure picks the player's skin, preloads the enemy silhouette animations and starts
 * the connection. Update counts up the visible timer and calls Complete once the search finishes.
 * Complete either closes, falls back to an offline duel, or builds a configuration and sets
 * _ready. AnimationCoroutine cycles random silhouettes until _ready, then plays the reveal and
 * starts the battle if onConsumeDuel allows it. OnDestroy disposes the matching and any
 * configuration that was never handed to a battle.
 */
using BravelandOnline.Core;
using FTRuntime;
using System;
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;
#pragma warning disable 618

namespace BravelandOnline
{
	public class PvpMatchingPopup : Popup
	{
		[SerializeField] private PPSprite _enemy;
		[SerializeField] private SwfClipController _playerClip;
		[SerializeField] private SwfClipController _enemyClip;
		[SerializeField] private ParticleSystem _appearEffect;
		[SerializeField] private PPSprite _swords;
		[SerializeField] private PPSpriteButton _button;
		[SerializeField] private TimerGroup _timer;
		[SerializeField] [PPSoundAlias] private string _matchSound;
		[SerializeField] [PPSpriteProperty("@enemy")] private string[] _units;
		private bool _ready;
		private bool _completed;
		private PPSound _sound;
		private Skin _playerSkin;
		private Skin _enemySkin;
		private float _time;
		private PvpBattleConfiguration _config;

		private DuelsMatching _matching;
		/// <summary>
		/// Called with the duel cooldown, or null for offline duels, just before a battle starts;
		/// returning false stops the start and shows the CantStart alert. Left null, every start is
		/// allowed.
		/// </summary>
		public Func<float?, bool> onConsumeDuel;

		public static PvpMatchingPopup Create(DuelsMatching matching)
		{
			var result =
				(PvpMatchingPopup)
				Spawn(Resources.Load<PvpMatchingPopup>("Prefabs/PvpMatchingPopup"));
			result._matching = matching;
			return result;
		}

		protected override void Awake()
		{
			base.Awake();
			backgroundSprite = null;

		}

		protected override void OnConfigure()
		{
			base.OnConfigure();

			// Keeps the screen awake during matching; OnDestroy restores the system setting.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			_sound = PPSoundManager.current.RequestSound(_matchSound);

			// Skin lookup order: the player's chosen skin, then the default skin of the current
			// faction, then the default Knights skin; SetSkin uses the same order for the
			// opponent.
			if (!string.IsNullOrEmpty(Player.current.skinId))
			{
				_playerSkin = Skin.Find("battle", Player.current.skinId);
			}

			if (!_playerSkin)
			{
				var currentFaction = Player.current.currentFaction;
				if (currentFaction != null)
				{
					var defaultSkins = SkinMetadata.FindCreatureFaction(currentFaction.faction);
					if (defaultSkins != null)
					{
						for (var i = 0; i < defaultSkins.Count; ++i)
						{
							if (defaultSkins[i] && defaultSkins[i].isDefault)
							{
								_playerSkin = Skin.Find("battle", defaultSkins[i].className);
								break;
							}
						}
					}
				}
			}

			if (!_playerSkin)
			{
				var defaultSkins = SkinMetadata.FindCreatureFaction(CreatureFaction.Knights);
				if (defaultSkins != null)
				{
					for (var i = 0; i < defaultSkins.Count; ++i)
					{
						if (defaultSkins[i] && defaultSkins[i].isDefault)
						{
							_playerSkin = Skin.Find("battle", defaultSkins[i].className);
							break;
						}
					}
				}
			}

			if (_playerSkin)
			{
				_playerClip.clip.clip = _playerSkin.idleAnimation;
			}

			for (var i = 0; i < _units.Length; ++i)
			{
				_enemy.spriteBundle.PreloadAnimation(_units[i]);
			}

			_matching.Connect();
			_button.Tap = OnCancelTap;
		}

		private void OnCancelTap(PPButtonBase obj)
		{
			_matching.Cancel();
			_button.keepPressed = true;
		}

		protected override void OnAppear()
		{
			StartCoroutine(AnimationCoroutine());
		}

		protected void Update()
		{
			_timer.Set((int) (_time += Time.unscaledDeltaTime));
			// _completed makes Complete run only once, although IsCompleted stays true.
			if (_matching.IsCompleted && !_completed)
			{
				_completed = true;
				Complete();
			}
		}

		private void Complete()
		{
			_button.IsEnabled = false;
			if (_matching.State == DuelsMatchingState.Canceled)
			{
				Close();
			}
			else if (_matching.IsSuccess)
			{
				_config = _matching.BuildConfiguration();
				if (_config != null)
				{
					// For raid-boss matches the revealed figure is the ally rather than an enemy.
					if (_config is RaidbossBattleConfiguration)
					{
						var ctl = ((RaidbossBattleConfiguration) _config).ally;
						SetSkin(ctl, ref _enemySkin);
					}
					else
					{
						SetSkin(_config.enemy, ref _enemySkin);
					}
					// AnimationCoroutine leaves its silhouette loop once this is set.
					_ready = true;
				}
				else if (_matching.OfflineEnemy != null)
				{
					// Unlike an online match, an offline duel starts immediately without the
					// reveal animation, and no cooldown is passed.
					if (onConsumeDuel == null || onConsumeDuel(null))
					{
						BattleConfiguration.StartBattle(new DuelBattleConfiguration(_matching.OfflineEnemy));
					}
					else
					{
						Close();
						AlertPopup.Create(Localization.GetMessage("PvpMatchingPopup.CantStart"));
					}
				}
				else
				{
					Close();
					AlertPopup.Create(_matching._isRaidbossDuel
						? Localization.GetMessage("PvpMatchingPopup.AllyNotFound")
						: Localization.GetMessage("PvpMatchingPopup.EnemyNotFound"));
				}
			}
			else
			{
				if (_matching.OfflineEnemy != null)
				{
					if (onConsumeDuel == null || onConsumeDuel(null))
					{
						BattleConfiguration.StartBattle(new DuelBattleConfiguration(_matching.OfflineEnemy));
					}
					else
					{
						Close();
						AlertPopup.Create(Localization.GetMessage("PvpMatchingPopup.CantStart"));
					}
				}
				else
				{
					Close();
					AlertPopup.Create(_matching._isRaidbossDuel
						? Localization.GetMessage("PvpMatchingPopup.AllyNotFound")
						: Localization.GetMessage("PvpMatchingPopup.EnemyNotFound"));
				}
			}
		}

		protected override void OnDestroy()
		{
			if (_matching != null)
			{
				_matching.Dispose();
			}

			// A configuration still held here never reached StartBattle; AnimationCoroutine clears
			// the field after handing it over, so a started battle's configuration is not
			// disposed.
			if (_config != null)
			{
				_config.Dispose();
				_config = null;
			}

			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			PPSoundManager.current.ReleaseSound(_sound);
			_sound = null;
			
			Player.current.isRaidbossHost = false;

			base.OnDestroy();
		}

		protected override IEnumerator AppearCoroutine()
		{
			// Starts at Epsilon rather than 0, then waits until WaitFps returns false before the
			// 0.2-second fade-in.
			var startOpacity = Mathf.Epsilon;
			yield return null;
			BeginAppear();
			opacityController.opacity = startOpacity;
			var tr = transform;
			GC.Collect();
			var c = 0;
			do
			{
				yield return null;
			} while (Utilities.WaitFps(ref c));

			SetZ(tr);
			AddFade(tr);
			
			// Starting at one frame's delta makes the first visible frame already slightly faded
			// in.
			for (var time = Time.deltaTime; time < 0.2f; time += Time.deltaTime)
			{
				var t = time / 0.2f;
				opacityController.opacity = Mathf.Lerp(startOpacity, 1, t);
				yield return null;
			}

			EndAppear();
		}

		protected override IEnumerator DisappearCoroutine()
		{
			RemoveFade(transform);
			BeginDisappear();
			var startOpacity = opacityController.opacity;
			// The fade length scales with the current opacity, so a popup at 0.5 opacity fades out
			// in 0.1 seconds.
			var appearTime = 0.2f * startOpacity;
			for (var time = 0f; time < appearTime; time += Time.deltaTime)
			{
				var t = time / appearTime;
				opacityController.opacity = Mathf.Lerp(startOpacity, 0, t);
				yield return null;
			}

			EndDisappear();
		}
		
		private IEnumerator AnimationCoroutine()
		{
			// Waits for textures and sounds to finish loading so the animation timing is not eaten
			// by loading frames.
			while (PPTextureManager.current.isLoading || PPSoundManager.current.isLoading)
			{
				yield return null;
			}

			// Each cycle waits 0.1 s, fades a silhouette in over 0.2 s, holds 0.45 s and fades out
			// over 0.75 s; _ready is only checked between cycles.
			var ui = UnityEngine.Random.Range(0, _units.Length);
			while (!_ready)
			{
				_enemy.Play(_units[ui]);
				if (opacityController.opacity == 1)
				{
					_appearEffect.Emit(20);
				}

				for (var time = 0f; time < 0.1f; time += Time.deltaTime)
				{
					yield return null;
				}

				for (var time = 0f; time < 0.2f; time += Time.deltaTime)
				{
					var t = time / 0.2f;
					_enemy.opacity = Mathf.Lerp(0, 1, t);
					yield return null;
				}

				for (var time = 0f; time < 0.45f; time += Time.deltaTime)
				{
					yield return null;
				}

				for (var time = 0f; time < 0.75f; time += Time.deltaTime)
				{
					var t = time / 0.75f;
					_enemy.opacity = Mathf.Lerp(1, 0, t);
					yield return null;
				}

				_enemy.opacity = 0;
				// Picks a different unit from the last one when there are at least two: with 4
				// units and ui = 2, Range returns 0–2, and 2 becomes 3, so 2 is skipped.
				var newUi = UnityEngine.Random.Range(0, _units.Length - 1);
				if (newUi >= ui)
				{
					newUi++;
				}

				ui = newUi;
			}

			var enemyOpacity = _enemyClip.GetComponent<SwfClipOpacity>();
			enemyOpacity.opacity = 0;
			if (_enemySkin)
			{
				_enemyClip.clip.clip = _enemySkin.idleAnimation;
			}

			if (opacityController.opacity == 1)
			{
				_appearEffect.Emit(20);
			}

			for (var time = 0f; time < 0.1f; time += Time.deltaTime)
			{
				yield return null;
			}

			for (var time = 0f; time < 0.2f; time += Time.deltaTime)
			{
				var t = time / 0.2f;
				enemyOpacity.opacity = Mathf.Lerp(0, 1, t);
				yield return null;
			}

			enemyOpacity.opacity = 1;

			for (var time = 0f; time < 0.45f; time += Time.deltaTime)
			{
				yield return null;
			}

			PPSoundManager.current.PlaySound(_sound);
			if (_playerSkin)
			{
				_playerClip.loopMode = SwfClipController.LoopModes.Once;
				_playerClip.clip.clip = _playerSkin.castSpellAnimation;
			}

			if (_enemySkin)
			{
				_enemyClip.loopMode = SwfClipController.LoopModes.Once;
				_enemyClip.clip.clip = _enemySkin.castSpellAnimation;
			}

			for (var time = 0f; time < 0.5f; time += Time.deltaTime)
			{
				var t = time / 0.5f;
				_swords.opacity = Mathf.Lerp(0, 1, t);
				_swords.scale = Vector2.Lerp(3 * Vector2.one, Vector2.one, t);
				yield return null;
			}

			for (var time = 0f; time < 1f; time += Time.deltaTime)
			{
				yield return null;
			}

			// On success the configuration passes to the battle, and clearing the field keeps
			// OnDestroy from disposing it; a missing configuration or a refusal closes the popup
			// with the CantStart alert.
			if (_config != null)
			{
				if (onConsumeDuel == null || onConsumeDuel(_config.cooldown))
				{
					BattleConfiguration.StartBattle(_config);
					_config = null;
					yield break;
				}
			}

			Close();
			AlertPopup.Create(Localization.GetMessage("PvpMatchingPopup.CantStart"));
		}

		/// <summary>
		/// The chosen skin, or null if no fallback matches, is written to playerSkin.
		/// </summary>
		private void SetSkin(IPlayerProvider player, ref Skin playerSkin)
		{
			Skin s = null;
			if (!string.IsNullOrEmpty(player.skinId))
			{
				s = Skin.Find("battle", player.skinId);
			}

			if (!s)
			{
				var defaultSkins = SkinMetadata.FindCreatureFaction(player.faction);
				if (defaultSkins != null)
				{
					for (var i = 0; i < defaultSkins.Count; ++i)
					{
						if (defaultSkins[i] && defaultSkins[i].isDefault)
						{
							s = Skin.Find("battle", defaultSkins[i].className);
							break;
						}
					}
				}
			}

			if (!s)
			{
				var defaultSkins = SkinMetadata.FindCreatureFaction(CreatureFaction.Knights);
				if (defaultSkins != null)
				{
					for (var i = 0; i < defaultSkins.Count; ++i)
					{
						if (defaultSkins[i] && defaultSkins[i].isDefault)
						{
							s = Skin.Find("battle", defaultSkins[i].className);
							break;
						}
					}
				}
			}

			playerSkin = s;
		}
	}
}
