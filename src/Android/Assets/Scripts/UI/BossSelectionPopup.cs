/*
 * Popup for choosing a raid boss difficulty. Refresh fills the three tiers from a server-style
 * config object. Tapping a tier spawns the battle start popup for that difficulty. Its start
 * callback marks the player as raid host and opens duel matching with the chosen complexity.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using Object = UnityEngine.Object;
using LitJson;

public class BossSelectionPopup : Popup {
    /// <summary>
    /// Fallback host level and gold multiplier per tier, used when the tier config omits
    /// hostMinLevel or goldFactor.
    /// </summary>
    private const int EASY_MIN_LEVEL = 5;
    private const int MID_MIN_LEVEL = 25;
    private const int HARD_MIN_LEVEL = 35;
    private const float EASY_MIN_GOLD_FACTOR = 1.5f;
    private const float MID_MIN_GOLD_FACTOR = 2f;
    private const float HARD_MIN_GOLD_FACTOR = 2.5f;

    public PPSpriteButton exitButton;

    public PPSpriteButton easyButton;
    public PPSpriteButton midButton;
    public PPSpriteButton hardButton;

    public PPTextMesh easyTitle;
    public PPTextMesh midTitle;
    public PPTextMesh hardTitle;

    public PPTextMesh easyBonus;
    public PPTextMesh midBonus;
    public PPTextMesh hardBonus;

    public PPTextMesh bossWinStreak;

    public RaidbossBattleStartPopup raidbossBattleStartPopupPrototype;

    public Action OnComplete;

    protected override void OnConfigure() {
        exitButton.Tap = CloseHandler;
        easyButton.Tap = OnEasyTap;
        midButton.Tap = OnMidTap;
        hardButton.Tap = OnHardTap;
    }

    void OnEasyTap(PPButtonBase b) {
        SpawnBattlePopup(BossComplexity.Easy);
    }

    void OnMidTap(PPButtonBase b) {
        SpawnBattlePopup(BossComplexity.Mid);
    }

    void OnHardTap(PPButtonBase b) {
        SpawnBattlePopup(BossComplexity.Hard);
    }

	void SpawnBattlePopup(BossComplexity complexity) {
		var raidbossBattle = Spawn(raidbossBattleStartPopupPrototype) as RaidbossBattleStartPopup;
		raidbossBattle.complexity = complexity;
		raidbossBattle.OnComplete = OnComplete;
		raidbossBattle.onStart = () => {
			Player.current.isRaidbossHost = true;
			PvpMatchingPopup.Create(new DuelsMatching (0, raidbossBattle.army, complexity));
		};
	}

	public void Refresh(LitJson.JObject config) {
		// Integer division, so a bossWinStreak of 27 shows a rage of 2.
		bossWinStreak.text = string.Format (Localization.GetMessage ("BossSelectionPopup.Rage"), config.Int ("bossWinStreak") / 10);
		ResolveComplexity(easyButton, easyTitle, easyBonus, config.Object("easy"), EASY_MIN_LEVEL, EASY_MIN_GOLD_FACTOR);
		ResolveComplexity(midButton, midTitle, midBonus, config.Object("mid"), MID_MIN_LEVEL, MID_MIN_GOLD_FACTOR);
		ResolveComplexity(hardButton, hardTitle, hardBonus, config.Object("hard"), HARD_MIN_LEVEL, HARD_MIN_GOLD_FACTOR);
	}

	/// <summary>
	/// A missing tier config disables the button and grays it out, showing the default gold
	/// percent. A hostMinLevel above the player's level disables it too and shows the required
	/// level. Otherwise only the bonus text is set. For example, a goldFactor of 2 gives 200.
	/// </summary>
	void ResolveComplexity(PPSpriteButton b, PPTextMesh title, PPTextMesh bonus, LitJson.JObject o, int minLevel, float minGoldFactor) {
		Color32 disabled = new Color32(128, 128, 128, 255);
		if (o == null) {
			b.ShouldReceiveInput = false;
			title.color = disabled;
			bonus.color = disabled;
			bonus.text = string.Format(Localization.GetMessage("DungeonLimitedBattleStartPopup.GoldPercent")
				, Convert.ToInt32(minGoldFactor * 100));
			return;
		}
		if (o.Int ("hostMinLevel", minLevel) > Player.current.level) {
			b.ShouldReceiveInput = false;
			title.color = disabled;
			bonus.color = disabled;
			bonus.text = string.Format (Localization.GetMessage ("BossSelectionPopup.LvlFrom"), o.Int ("hostMinLevel", minLevel));
			return;
		}
		bonus.text = string.Format(Localization.GetMessage("DungeonLimitedBattleStartPopup.GoldPercent")
			, Convert.ToInt32(o.Float("goldFactor", minGoldFactor) * 100));
	}
}
