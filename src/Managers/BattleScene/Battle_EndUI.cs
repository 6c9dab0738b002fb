/*
 * Shows the post-battle result popup. OnPreConfigure builds casualty slots for both sides, and
 * OnConfigure fills the texts, XP bar crop, loot icons and rating from BattleResult and
 * Player.current. OnAppear then runs AnimateCoroutine, which reveals the reward, rating, gold,
 * loot, healing and XP in sequence. AnimateCoroutine relies on _startXPCrop, _endXPCrop, _rankOld,
 * _rankNew and _userSlots computed during configuration. A tap anywhere sets _globalTap, which
 * cuts the timed steps short. The popup closes through OnButtonOKTap, either from the OK button or
 * after TimeToClose seconds, and the OK callback runs first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using RalteNex;
using BravelandOnline;
using BravelandOnline.Core;

public class BattleEndPopup : Popup
{
	public PPSprite hero;
	public PPButtonBase okButton;
	public PPButton globalTap;
	public TextMesh titleText;
	public PPTextMesh levelText;
	public PPTextMesh newLevelText;
	public PPTextMesh xpText;
	public PPCroppedSprite xpFill;
	public TextMesh goldText;
	public GameObject slots5;
	public Transform leftSlots5;
	public Transform rightSlots5;
	public GameObject slots7;
	public Transform leftSlots7;
	public Transform rightSlots7;
	public BattleEndPopupSlot slotPrototype;
	public PPTextMesh recoveryText;
	public PPOpacityController recoveryOpacity;
	public PPTextMesh rewardText;
	public PPOpacityController rewardOpacity;
	public PPTextMesh prestigeText;
	public GameObject prestige;

	[PPSoundAlias]
	public string victorySound;
	public GameObject healParticleReference;

	public PPSpriteBundle lootIconsBundle;
	public Transform lootIcons;
	public float lootIconsSpacing;
	public float lootScale;

	public PPTextMesh ratingText;
	public PPTextMesh ratingIncrement;
	public PPAutoHorizontalLayout ratingLayout;
	public List<PPSprite> ratingMedals;

	[NonSerialized]
	public Action OK;
	[NonSerialized]
	public bool noHealing;

	//Pvp
	[NonSerialized]
	public bool isPvpBattle;

	/// <summary>
	/// _xpDiff is the XP span of the current level; the two crops are widths trimmed from the right
	/// of xpFill before and after this battle's XP.
	/// </summary>
	int _xpDiff, _startXPCrop, _endXPCrop;
	PPSound _victorySound;
	List<BattleEndPopupSlot> _userSlots;
	PPSprite[] _lootIcons;
	private int _rankOld;
	private int _rankNew;
	/// <summary>
	/// Set by a tap anywhere; the timed loops in AnimateCoroutine check it and jump to their end
	/// values. It is reset in OnPreConfigure.
	/// </summary>
	private bool _globalTap = false;

	/// <summary>
	/// Seconds after configuration before WaitForClose closes the popup as if OK were tapped.
	/// </summary>
	private const float TimeToClose = 60f;

	protected override void OnPreConfigure()
	{
		var scene = BattleScene.current;

		// Only the user's slots get the heal particle and are kept for the healing animation; the
		// CPU list serves placement only.
		_userSlots = ConfigureSlots(scene.userPlayer, healParticleReference);

		var cpu = ConfigureSlots(scene.cpuPlayer, null);
		// The side with more creature types picks the layout: up to 5 uses the 5-slot anchors,
		// otherwise the 7-slot ones. For example, 3 user types and 6 CPU types give max 6 and
		// slots7.
		int max = Mathf.Max(_userSlots.Count, cpu.Count);

		(max <= 5 ? slots5 : slots7).SetActive(true);
		PlaceSlots(_userSlots, max <= 5 ? leftSlots5 : leftSlots7);
		PlaceSlots(cpu, max <= 5 ? rightSlots5 : rightSlots7);

		// Clearing drops only the references; placed CPU slot objects stay parented in the layout.
		cpu.Clear();

		_victorySound = PPSoundManager.current.RequestSound(victorySound);

		var player = Player.current;
		
		// The hero sprite is swapped only for a known faction; otherwise the prefab's sprite
		// remains.
		if (player.currentFaction != null && player.currentFaction.faction != CreatureFaction.Unknown)
		{
			hero.ChangeBundle(player.currentFaction.GetSpriteBundle("BattleEndPopup"));
			hero.Play("hero");
		}
		_globalTap = false;
	}

	protected override void OnConfigure()
	{
		var player = Player.current;

		if (player.onlineArenaBattle)
		{
			// A missing prestige delta is shown as ???.
			prestigeText.text = (BattleResult.prestigeDelta == null) ? "???" : BattleResult.prestigeDelta.Value.ToString();
		}
		else
		{
			prestige.SetActive(false);
		}

		titleText.text = Localization.GetMessage(BattleResult.win ? "BattleEnd.Victory" : "BattleEnd.Defeat");

		if (goldText)
		{
			goldText.text = "0";
		}

		levelText.text = string.Format(Localization.GetMessage("BattleEnd.Level"), player.level);
		xpText.text = string.Format(Localization.GetMessage("BattleEnd.XP"), BattleResult.xp);

		var rect = xpFill.GetSpriteArea();

		// Indexes Levels[level] and Levels[level - 1], so the player's level must be at least 1.
		// Example: thresholds 1000 and 1500 give _xpDiff 500. Player xp 1300 with 200 from this
		// battle gives progress 100 before and 300 after. With a bar width of 200, the crops are
		// floor(200*400/500)=160 and floor(200*200/500)=80.
		_xpDiff = Tables.Levels[player.level].XP - Tables.Levels[player.level - 1].XP;
		// Clamping keeps the start at 0 when this battle's XP crossed into the current level, and
		// caps it at the full span.
		_startXPCrop = Mathf.Clamp(player.xp - BattleResult.xp - Tables.Levels[player.level - 1].XP, 0, _xpDiff);
		// Turns progress into width hidden from the right: full progress crops 0, and no progress
		// crops the whole width.
		_startXPCrop = Mathf.FloorToInt(rect.width * (_xpDiff - _startXPCrop) / _xpDiff);
		_endXPCrop = Mathf.Clamp(player.xp - Tables.Levels[player.level - 1].XP, 0, _xpDiff);
		_endXPCrop = Mathf.FloorToInt(rect.width * (_xpDiff - _endXPCrop) / _xpDiff);

		// The bar starts at the pre-battle amount; AnimateCoroutine later shrinks the crop toward
		// _endXPCrop.
		xpFill.crop.right = _startXPCrop;
		xpFill.UpdateCrop();

		if (recoveryText)
		{
			// The recovery cost is shown negated. Both counters start invisible and are faded in
			// by AnimateCoroutine.
			recoveryText.text = (-BattleResult.goldMinus).ToString();
			recoveryOpacity.opacity = 0f;
		}

		if (rewardText)
		{
			rewardText.textMesh.text = BattleResult.goldPlus.ToString();
			rewardOpacity.opacity = 0f;
		}

		var itemResources = BattleResult.itemResources;

		if (itemResources != null && itemResources.Count > 0 && lootIcons)
		{
			// With more than four items the row is shifted to x = 105, keeping y and z.
			if (itemResources.Count > 4)
				lootIcons.localPosition = new Vector3(105f, lootIcons.localPosition.y, lootIcons.localPosition.z);

			lootIconsBundle.Preload();
			// The array is sized to all items, so entries skipped below stay null; the animation
			// loop skips them.
			_lootIcons = new PPSprite[itemResources.Count];

			var pos = Vector3.zero;

			for (var i = 0; i < itemResources.Count; i++)
			{
				var spriteName = itemResources[i].id;
				var index = Tables.FindItemResourceIndex(spriteName);
				
				if (index < 0) continue;

				var icon = new GameObject(spriteName);
				icon.layer = gameObject.layer;

				var ic_tr = icon.transform;

				ic_tr.parent = lootIcons;
				ic_tr.localScale = Vector3.one;

				var sprite = icon.AddComponent<PPSprite>();

				sprite.spriteBundle = lootIconsBundle;
				sprite.startSprite = Tables.ItemResources[index].Icon;
				sprite.startScale = new Vector2(lootScale, lootScale);
				// Icons follow the popup's opacity controller and start transparent for the
				// fade-in.
				sprite.opacityController = opacityController;
				sprite.opacity = 0f;

				// Each icon's left edge (xMin) is placed at the running cursor, rounded, and the
				// cursor then moves past its right edge plus spacing. Example: an area from -20 to
				// 20 with spacing 5 puts the first icon at x=20 and leaves the cursor at 45.
				rect = sprite.GetSpriteArea();
				pos.x -= rect.xMin;
				pos.x = Mathf.Round(pos.x);
				ic_tr.localPosition = pos;
				pos.x += rect.xMax;
				pos.x += lootIconsSpacing;

				_lootIcons[i] = sprite;
			}
		}

		if (ratingText)
		{
			// A missing delta counts as zero, so the counter does not move.
			int ratingDelta = BattleResult.ratingDelta ?? 0;

			_rankNew = Player.current.cache.rating;
			// The old rating is rebuilt from the cached current rating and never drops below zero.
			// For example, current 10 with delta +25 gives old 0, so the count runs from 0 to 10.
			_rankOld = Mathf.Max(0, _rankNew - ratingDelta);

			ratingDelta = _rankNew - _rankOld;
			
			ratingText.text = _rankOld.ToString();

			string increment;
			
			// The label uses the reported delta. Missing shows a grey ???, only gains above zero
			// get the positive colour, (+0) stays uncoloured, and losses get the negative colour.
			if (BattleResult.ratingDelta == null)
			{
				increment = "<color=#626262ff>(???)</color>";
			}
			else if (BattleResult.ratingDelta >= 0)
			{
				increment = "(+" + BattleResult.ratingDelta + ")";

				if (BattleResult.ratingDelta > 0)
				{
					increment = "<color=#" + CommonUI.current.positiveColor.ToHex() + ">" + increment + "</color>";
				}
			}
			else
			{
				increment = "(" + BattleResult.ratingDelta.ToString() + ")";
				increment = "<color=#" + CommonUI.current.negativeColor.ToHex() + ">" + increment + "</color>";
			}

			ratingIncrement.text = increment;

			var victories = Player.current.medalsReported;

			// Outside PvP, with no reported medals, every medal sprite is hidden.
			if (victories <= 0 && !isPvpBattle)
			{
				for (var i = 0; i < ratingMedals.Count; i++)
				{
					ratingMedals[i].opacity = 0f;
				}
			}
			else
			{
				// The first five sprites show filled or empty by medal count, so the list needs at
				// least five entries. Sprites from index max on are visible only in PvP.
				var max = Player.current.cache.vars.maxAmountMedals + 1;
				ratingMedals[0].Play((victories >= 1) ? "medal" : "medal_empty");
				ratingMedals[1].Play((victories >= 2) ? "medal" : "medal_empty");
				ratingMedals[2].Play((victories >= 3) ? "medal" : "medal_empty");
				ratingMedals[3].Play((victories >= 4) ? "medal" : "medal_empty");
				ratingMedals[4].Play((victories >= 5) ? "medal" : "medal_empty");

				for(int i = max; i < ratingMedals.Count; ++i)
				{
					ratingMedals[i].opacity = isPvpBattle ? 1 : 0;
				}

				// Outside PvP, each sprite below max takes the position of the next one, shifting
				// the visible row by one slot.
				if (!isPvpBattle)
				{
					for (var i = 0; i < max; ++i)
					{
						ratingMedals[i].transform.position = ratingMedals[i + 1].transform.position;
					}
				}
			}
		}

		// The auto-close timer starts at configuration, independently of the animation.
		StartCoroutine(WaitForClose());
	}

	/// <summary>
	/// Closes through the same path as the OK button, so OK is invoked. WaitForSeconds uses scaled
	/// time, unlike the animations, which use unscaled delta.
	/// </summary>
	private IEnumerator WaitForClose()
	{
		yield return new WaitForSeconds(BattleEndPopup.TimeToClose);
		OnButtonOKTap(null);
	}



	protected override void OnOpen()
	{
		okButton.Tap = OnButtonOKTap;
		globalTap.Tap = OnGlobalTap;
		// Music stops so the victory sound plays on its own.
		PPSoundManager.current.StopMusic();
		PPSoundManager.current.PlaySound(_victorySound);
	}

	protected override void OnAppear()
	{
		// AnimateCoroutine is virtual; a null result skips the animation.
		var enumerator = AnimateCoroutine();
		if (enumerator != null)
		{
			StartCoroutine(enumerator);
		}
	}

	protected override void OnClose()
	{
		okButton.Tap = null;
		// Clearing OK keeps the callback from firing again if OnButtonOKTap runs a second time,
		// for example from WaitForClose.
		OK = null;
	}

	protected override void OnDestroy()
	{
		// finally makes base cleanup run even if releasing the sound throws.
		try
		{
			PPSoundManager.current.ReleaseSound(_victorySound);
		}
		finally
		{
			base.OnDestroy();
		}
	}

	/// <summary>
	/// Parents slot i under the i-th child of location and activates it. Slots beyond the available
	/// anchors are destroyed, so with 7 anchors an 8th creature type is not shown.
	/// </summary>
	void PlaceSlots(List<BattleEndPopupSlot> slots, Transform location)
	{
		int locationSlots = location.childCount;

		for (int i = 0; i < slots.Count; i++)
		{
			if (i >= locationSlots)
			{
				Destroy(slots[i].gameObject);
			}
			else
			{
				slots[i].transform.AttachTo(location.GetChild(i));
				slots[i].gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Builds one slot per creature class that lost units on the given side. Dead stacks count
	/// their whole starting size; living ones count start minus current. Summoned stacks and stacks
	/// without losses are skipped. Stacks of the same class are merged, so stacks losing 3 and 4
	/// give one slot showing 7. Matching uses startPlayer, so stacks are credited to their starting
	/// side.
	/// </summary>
	List<BattleEndPopupSlot> ConfigureSlots(BattlePlayerBase player, GameObject particle)
	{
		var slots = new List<BattleEndPopupSlot>(player.totalArmy.Count);

		foreach (var stack in BattleScene.current.totalCreatures)
		{
			if (stack.startPlayer != player) continue;

			int count = stack.isDead ? stack.startCount : Mathf.Max(0, stack.startCount - stack.count);

			if (count == 0 || stack.isSummoned) continue;

			int i = slots.FindIndex((x) => x.creature.className == stack.creature.metadata.className);

			if (i < 0)
			{
				var slot = Instantiate(slotPrototype);
				slot.particlePrototype = particle;
				slot.creature = stack.creature.metadata;
				slot.count = count;
				// Slots fade with the popup.
				slot.opacityController.opacityController = opacityController;
				slots.Add(slot);
			}
			else
			{
				slots[i].count += count;
			}
		}

		return slots;
	}

	/// <summary>
	/// Runs the reveal steps one after another: reward pop-in, rating count, gold count-up, loot
	/// icons, then (unless noHealing) recovery cost and slot healing, then the XP bar and level-up.
	/// Timed loops use unscaled time and stop once _globalTap is set, after which each step snaps
	/// to its final values. The XP bar loop does not check the flag and keeps its own rate.
	/// </summary>
	protected virtual IEnumerator AnimateCoroutine()
	{
		// Carries the displayed gold from the reward count-up into the healing step, so the second
		// count continues where the first stopped.
		int coins = 0;

		if (rewardText)
		{
			yield return new WaitForSeconds(0.5f);

			float time = 0f, t;
			var tr = rewardOpacity.transform;

			// The reward label scales from 2.5 to 1 while fading in over 0.5 s.
			while (time < 0.5f && !_globalTap)
			{
				t = time / 0.5f;
				var scale = Mathf.Lerp(2.5f, 1f, t);
				rewardOpacity.opacity = Mathf.Lerp(0f, 1f, t);
				tr.localScale = new Vector3(scale, scale, 1f);

				yield return null;
				time += Time.unscaledDeltaTime;
			}

			tr.localScale = Vector3.one;
			rewardOpacity.opacity = 1f;
		}

		if (ratingText)
		{
			// Takes 1/20 s per rating point, capped at 3 s, so a 30-point change takes 1.5 s. With
			// no change the loop is skipped and the final value is set directly.
			float totalTime = Mathf.Min(3f, Mathf.Abs(_rankOld - _rankNew) / 20f);

			float time = 0f, t;

			int rating = _rankOld;

			while (time < totalTime && !_globalTap)
			{
				t = time / totalTime;
				var newRating = PPUtilities.LerpInt(_rankOld, _rankNew, t);
				// Text and layout update only when the interpolated value changes.
				if (newRating != rating)
				{
					rating = newRating;
					ratingText.text = rating.ToString();
					ratingLayout.Layout();
				}

				yield return null;
				time += Time.unscaledDeltaTime;
			}

			if (rating != _rankNew)
			{
				rating = _rankNew;
				ratingText.text = rating.ToString();
				ratingLayout.Layout();
			}
		}

		if (goldText)
		{
			// Counts at 1 s per 500 gold up to 3 s, so 750 gold take 1.5 s.
			float totalTime = Mathf.Min(3f, BattleResult.goldPlus / 500f);

			float time = 0, t;

			int startCoins = coins;
			while (time < totalTime && !_globalTap)
			{
				t = time / totalTime;
				int newCoins = PPUtilities.LerpInt(startCoins, BattleResult.goldPlus, t);
				if (newCoins != coins)
				{
					coins = newCoins;
					goldText.text = coins.ToString();
				}

				yield return null;
				time += Time.unscaledDeltaTime;
			}

			if (coins != BattleResult.goldPlus)
			{
				coins = BattleResult.goldPlus;
				goldText.text = coins.ToString();
			}
		}

		// Icons appear one at a time, each shrinking from double size while fading in over 0.5 s.
		if (_lootIcons != null)
		{
			var startScale = new Vector3(2f, 2f, 1f);
			var endScale = Vector3.one;

			for (int i = 0; i < _lootIcons.Length; i++)
			{
				var icon = _lootIcons[i];

				if (!icon) continue;

				float time = 0, t;

				var tr = icon.transform;

				while (time < 0.5f && !_globalTap)
				{
					t = time / 0.5f;
					tr.localScale = Vector3.Lerp(startScale, endScale, t);
					icon.opacity = t;

					yield return null;
					time += Time.unscaledDeltaTime;
				}

				tr.localScale = endScale;
				icon.opacity = 1f;
			}
		}

		if (!noHealing)
		{
			float time, t;

			if (recoveryText)
			{
				time = 0;
				var tr = recoveryOpacity.transform;

				while (time < 0.5f && !_globalTap)
				{
					t = time / 0.5f;
					var scale = Mathf.Lerp(2.5f, 1f, t);
					recoveryOpacity.opacity = Mathf.Lerp(0f, 1f, t);
					tr.localScale = new Vector3(scale, scale, 1f);

					yield return null;
					time += Time.unscaledDeltaTime;
				}

				tr.localScale = Vector3.one;
				recoveryOpacity.opacity = 1f;
			}

			// Each user slot's healPosition becomes its cumulative leadership share. Slots worth
			// 10, 30 and 60 leadership get 0.1, 0.4 and 1.0, and a slot heals once the animation
			// fraction reaches its share.
			int totalLeadership = 0;

			for (int i = 0; i < _userSlots.Count; i++)
			{
				totalLeadership += _userSlots[i].creature.leadership * _userSlots[i].count;
				_userSlots[i].healPosition = totalLeadership;
			}

			for (int i = 0; i < _userSlots.Count; i++)
			{
				_userSlots[i].healPosition /= totalLeadership;
			}

			// Duration scales with the recovery cost: 1 s per 500 gold, up to 3 s.
			float totalTime = Mathf.Min(3f, BattleResult.goldMinus / 500f);

			time = 0;

			int startCoins = coins;

			int coins2 = 0;

			int startCheckSlot = 0;

			while (time < totalTime && !_globalTap)
			{
				t = time / totalTime;

				if (goldText)
				{
					// Gold moves from the displayed reward toward BattleResult.gold.
					var newCoins = PPUtilities.LerpInt(startCoins, BattleResult.gold, t);
					if (newCoins != coins)
					{
						coins = newCoins;
						goldText.text = coins.ToString();
					}
				}

				// Slots heal in list order as t passes their share; a long frame can heal several
				// at once.
				while (startCheckSlot < _userSlots.Count && _userSlots[startCheckSlot].healPosition <= t)
				{
					_userSlots[startCheckSlot].Heal();
					startCheckSlot++;
				}

				yield return null;
				time += Time.unscaledDeltaTime;
			}

			if (goldText && coins != BattleResult.gold)
			{
				goldText.text = BattleResult.gold.ToString();
			}

			if (recoveryText && coins2 != BattleResult.goldMinus)
			{
				recoveryText.text = (-BattleResult.goldMinus).ToString();
			}
			
			// Slots not yet reached, after a tap or with zero duration, are healed here, so every
			// user slot ends up healed.
			while (startCheckSlot < _userSlots.Count)
			{
				_userSlots[startCheckSlot].Heal();
				startCheckSlot++;
			}

			_userSlots.Clear();
		}

		// The crop shrinks by 100 units per second of unscaled time down to _endXPCrop, so 160 to
		// 80 takes 0.8 s.
		var crop = _startXPCrop;
		var cropDelta = 0f;

		while (crop > _endXPCrop)
		{
			yield return null;

			cropDelta += Time.unscaledDeltaTime * 100.0f;

			crop = Mathf.Max(_endXPCrop, _startXPCrop - Mathf.FloorToInt(cropDelta));

			if (xpFill.crop.right != crop)
			{
				xpFill.crop.right = crop;
				xpFill.UpdateCrop();
			}
		}

		var player = Player.current;
		// levels is added to the current level for the new label. When it is positive, the new
		// label crossfades over the old one, scaling from 2.5 while its colour blends toward the
		// old label's colour in HSB space.
		var levels = player.ShouldLevelUp();

		if (levels > 0)
		{
			newLevelText.text = string.Format(Localization.GetMessage("BattleEnd.Level"), (player.level + levels));

			float time = 0, t;
			var tr = newLevelText.transform;

			var sc = HSBColor.FromColor(newLevelText.color);
			var ec = HSBColor.FromColor(levelText.color);

			while (time < 0.5f && !_globalTap)
			{
				yield return null;
				time += Time.unscaledDeltaTime;
				t = time / 0.5f;
				var scale = Mathf.Lerp(2.5f, 1f, t);

				tr.localScale = new Vector3(scale, scale, 1f);
				newLevelText.opacity = t;
				newLevelText.color = HSBColor.Lerp(sc, ec, t).ToColor();
				levelText.opacity = 1f - t;
			}

			tr.localScale = Vector3.one;
			newLevelText.opacity = 1f;
			newLevelText.color = levelText.color;
			levelText.opacity = 0f;
		}

		xpText.opacity = 1f;
	}

	/// <summary>
	/// Shared close path for the OK button and the timer.
	/// </summary>
	void OnButtonOKTap(PPButtonBase button)
	{
		if (OK != null)
		{
			OK();
		}

		Close();
	}

	/// <summary>
	/// Only raises the flag; closing still needs OK or the timer.
	/// </summary>
	private void OnGlobalTap(PPButtonBase button)
	{
		_globalTap = true;
	}
}
