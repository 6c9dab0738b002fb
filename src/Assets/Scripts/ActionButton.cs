/*
 * Drives one battle action button from its CreatureAction. It sets the frame, icon, charge
 * counter, cooldown hourglass, cooldown crop and silence particle, and decides whether the button
 * is enabled. Refresh reads the action and the battle scene's user player. It may start one of
 * three coroutines and hands that coroutine back through yi so the caller can wait for it. The
 * coroutines animate cooldown progress, the end of a cooldown or an accent particle, and take no
 * time when the speed button is selected. Refresh clears action.shouldNotify, so each notified
 * change animates only once.
 */
using BravelandOnline.Core;
using LitJson;
using PPTech;
using System.Collections;
using UnityEngine;
using RalteNex;

public class ActionButton : PPSpriteButton
{
	/// <summary>
	/// Durations in seconds for the cooldown crop animations; both coroutines use zero instead
	/// while the speed button is selected.
	/// </summary>
	private const float CooldownContinueAnimationTime = 0.23f;
	private const float CooldownEndAnimationTime = 0.1f;

	public PPSprite icon;
	public PPSprite frame;
	public PPOpacityController innerContent;
	public PPSprite panel;
	public PPTextMesh counterText;
	public PPSprite hourglass;
	public Transform hourglassTransform;
	public PPCroppedSprite cooldown;
	public ParticleReference accent;
	public ParticleReference silence;

	[PPSpriteProperty("@frame")]
	public string frameSelectedSprite;

	[PPSpriteProperty("@frame")]
	public string frameLockedSprite;

	[PPSpriteProperty]
	public string disabledSprite;

	/// <summary>
	/// Written only by Refresh: true when the action belongs to the user player, is available or
	/// has an availability description, and the button is not disabled.
	/// </summary>
	private bool _available;


	public CreatureAction action { get; set; }

	public bool isSelected { get; set; }

	public bool isDisabled { get; set; }

	public bool fireSelect
	{
		get
		{
			return fireAction && _available && !isSelected;
		}
	}

	/// <summary>
	/// Unlike fireSelect, this does not require _available, so a selected button can still be
	/// unselected after it stops being available.
	/// </summary>
	public bool fireUnselect
	{
		get
		{
			return fireAction && isSelected;
		}
	}


	/// <summary>
	/// yi is set to the started coroutine when a cooldown or accent animation runs, and stays null
	/// otherwise.
	/// </summary>
	public void Refresh(out YieldInstruction yi)
    {
        yi = null;
        // With no action, the button is blanked: the content is hidden, the icon is cleared and
        // the button is disabled.
        if (action == null)
		{
			frame.Play(frame.startSprite);
			innerContent.opacity = 1.0f;
			panel.opacity = 0.0f;
			counterText.opacity = 0.0f;
			this.cooldown.opacity = 0.0f;
			hourglass.opacity = 0.0f;
			icon.ChangeBundle(null);
			_available = false;
			IsEnabled = false;
			DisabledState = disabledSprite;
			// Replays the visual so a button held down while disabled switches to the new disabled
			// sprite at once.
			if (state == PPButtonState.DownDisabled)
			{
				visual.Play(DisabledState);
			}

			if(silence)
			{
				silence.Stop();
			}

			return;
		}

		// For another player's action, hasPlayer is false: the icon is cleared, charges become -1,
		// cooldown becomes 0 and the disabled sprite is used.
		bool hasPlayer = action.player == SingletonBehaviour<BattleScene>.current.userPlayer;

		_available = hasPlayer && (action.IsAvailable() || action.HasAvailabilityDescription()) && !isDisabled;
		IsEnabled = _available;

		if(silence)
		{
			if(hasPlayer && !action.isLocked && !isDisabled && action.owner.GetEffectiveAttributes().custom.Bool("silence"))
			{
				silence.Play();
			}
			else
			{
				silence.Stop();
			}
		}

		if (action.isLocked && hasPlayer)
		{
			frame.Play(frameLockedSprite);
			innerContent.opacity = 0.0f;
		}
		else
		{
			frame.Play(isSelected && _available ? frameSelectedSprite : frame.startSprite);
			innerContent.opacity = 1.0f;
			string iconName = hasPlayer ? action.iconSprite : null;
			CreatureSprite csprite;
			// Uses the action's own bundle for the user player, otherwise the owner's sprite
			// bundle if its creature is a CreatureSprite. Because iconName is null for other
			// players, their icon is always cleared.
			PPSpriteBundle bundle = (hasPlayer && (action.iconSpriteBundle != null)) ? action.iconSpriteBundle : ((csprite = action.owner.creature as CreatureSprite) ? csprite.sprite.spriteBundle : null);
			if (!string.IsNullOrEmpty(iconName) && bundle != null)
			{
				icon.ChangeBundle(bundle);
				icon.Play(iconName);
			}
			else
			{
				icon.ChangeBundle(null);
			}
		}

		// -1 means there is no charge count. A count of zero is always shown; a positive count is
		// shown only while available, so 3 charges on an unavailable action stay hidden.
		int charges = hasPlayer ? action.GetChargesLeft() : -1;
		if (charges == 0 || charges > 0 && _available )
		{
			counterText.opacity = 1.0f;
			counterText.text = charges.ToString();
			panel.opacity = 1.0f;
		}
		else
		{
			counterText.opacity = 0.0f;
			panel.opacity = 0.0f;
		}

		// Worked example of the crop: with a height of 40 and a cooldown of 0.25, crop.top is
		// floor(40 * 0.75) = 30.
		float cooldown = hasPlayer ? action.GetCooldown() : 0.0f;
		// With zero charges the overlay stays hidden and the counter shows 0 instead.
		if (charges != 0 && cooldown > 0.0f)
		{
			panel.opacity = 1.0f;
			hourglass.opacity = 1.0f;
			this.cooldown.opacity = 1.0f;
			if (hasPlayer && action.shouldNotify && action.cooldownDelta > 0.0f)
			{
				yi = StartCoroutine(CooldownContinueCoroutine(cooldown));
			}
			else
			{
				this.cooldown.crop.top = Mathf.FloorToInt(this.cooldown.height * (1.0f - cooldown));
				this.cooldown.UpdateCrop();
			}
		}
		else if (hasPlayer && action.shouldNotify && action.cooldownDelta > 0.0f)
		{
			yi = StartCoroutine(CooldownEndCoroutine(charges));
		}
		else
		{
			hourglass.opacity = 0.0f;
			this.cooldown.opacity = 0.0f;
			if (hasPlayer && action.shouldNotify)
			{
				yi = StartCoroutine(AccentCoroutine(charges));
			}
		}

		action.shouldNotify = false;

		// The user's buttons keep their normal sprite as the disabled state; other players'
		// buttons use disabledSprite.
		DisabledState = hasPlayer ? visual.startSprite : disabledSprite;
		if (state == PPButtonState.DownDisabled)
		{
			visual.Play(DisabledState);
		}
	}

	private IEnumerator CooldownContinueCoroutine(float cooldownValue)
	{
		var animationTime = SingletonBehaviour<BattleScene>.current.ui.speedButton.isSelected ? 0.0f : CooldownContinueAnimationTime;
		var time = 0.0f;
		var startRotation = Quaternion.AngleAxis(-180.0f, Vector3.forward);
		var endRotation = Quaternion.identity;
		// The animation starts where the previous value was, cooldownValue + cooldownDelta. With
		// height 40, value 0.5 and delta 0.25, the crop moves from 10 to 20.
		var startCrop = Mathf.FloorToInt(cooldown.height * (1.0f - cooldownValue - action.cooldownDelta));
		var endCrop = Mathf.FloorToInt(cooldown.height * (1.0f - cooldownValue));
		// With zero animation time the loop is skipped and the final values are set directly.
		while (time < animationTime)
		{
			float t = time / animationTime;
			hourglassTransform.rotation = Quaternion.Slerp(startRotation, endRotation, t);
			cooldown.crop.top = PPUtilities.LerpInt(startCrop, endCrop, t);
			cooldown.UpdateCrop();
			yield return null;
			time += Time.deltaTime;
		}

		hourglassTransform.rotation = endRotation;
		cooldown.crop.top = endCrop;
		cooldown.UpdateCrop();
	}

	private IEnumerator CooldownEndCoroutine(int charges)
	{
		var animationTime = SingletonBehaviour<BattleScene>.current.ui.speedButton.isSelected ? 0.0f : CooldownEndAnimationTime;
		cooldown.opacity = 1.0f;
		// The crop grows from height * (1 - delta) to the full height, wiping the overlay away.
		var startCrop = Mathf.FloorToInt(cooldown.height * (1.0f - action.cooldownDelta));
		var endCrop = Mathf.FloorToInt(cooldown.height);
		var time = 0.0f;
		while (time < animationTime)
		{
			float t = time / animationTime;
			hourglass.opacity = Mathf.Lerp(1.0f, 0.0f, t);
			// A real count (0 or more) fades the counter in; -1 fades the whole panel out.
			if (charges >= 0)
			{
				counterText.opacity = Mathf.Lerp(0.0f, 1.0f, t);
			}
			else
			{
				panel.opacity = Mathf.Lerp(1.0f, 0.0f, t);
			}
			cooldown.crop.top = PPUtilities.LerpInt(startCrop, endCrop, t);
			cooldown.UpdateCrop();
			yield return null;
			time += Time.deltaTime;
		}

		hourglass.opacity = 0.0f;
		if (charges >= 0)
		{
			counterText.opacity = 1.0f;
		}
		else
		{
			panel.opacity = 0.0f;
		}
		cooldown.opacity = 0.0f;

		// When charges are not zero, the accent plays at a raised time scale and 60 FPS. Speed
		// mode uses 2, or 3.4 in an AI battle. Otherwise the player's remote speed factor is used.
		// Scale and FPS are reset only when speed mode is off.
		if (charges != 0)
		{
			if (SingletonBehaviour<BattleScene>.current.ui.speedButton.isSelected)
			{
				float aiFactor = SingletonBehaviour<BattleScene>.current.aiBattleActivated ? 1.7f : 1.0f;
				Time.timeScale = 2.0f * aiFactor;
			}
			else
			{
				Time.timeScale = GlobalSingleton<Player>.current.cache.vars.remoteSpeedModeFactor;
			}
			PlatformConfiguration.current.SetFps(PlatformConfigurationFps.FPS_60);
			yield return null;
			accent.Play();
			while (accent.IsAlive())
			{
				yield return null;
			}
			accent.Stop();
			if (!SingletonBehaviour<BattleScene>.current.ui.speedButton.isSelected)
			{
				Time.timeScale = 1.0f;
				PlatformConfiguration.current.SetFps(PlatformConfigurationFps.DEFAULT);
			}
		}
	}

	private IEnumerator AccentCoroutine(int charges)
	{
		// The accent plays for a positive count or -1, but not for exhausted charges.
		if (charges != 0)
		{
			accent.Play();
			while (accent.IsAlive())
			{
				yield return null;
			}
			accent.Stop();
		}
	}
}
