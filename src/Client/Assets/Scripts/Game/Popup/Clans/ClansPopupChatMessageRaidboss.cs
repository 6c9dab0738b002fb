/*
 * Renders one clan-chat entry for a raid boss battle from a JSON message and the boss config, in
 * one of three layouts: battle started, battle over, or an open invitation with a duel button.
 * Configure stores the duel id, army, author level, story flag, complexity and minimum connection
 * level in fields. OnDuelPressed, the button's only listener, reads those fields later to apply a
 * level gate. It then spawns a RaidbossBattleStartPopup whose onStart opens PvpMatchingPopup with
 * a DuelsMatching for this duel. Story battles add a confirmation prompt before the start popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using LitJson;

using BravelandOnline;
using BravelandOnline.Core;

using RalteNex;

/// <summary>
/// клановый эдикт на бой с надоедой-босом
/// </summary>
public class ClansPopupChatMessageRaidboss : ClansPopupChatMessageBase
{
    public Text descriptionText;
	public Button duelButton;
    public Text duelButtonText;
    public Text authorText;
    public Text levelText;
    public Text bodyText;
    public RaidbossBattleStartPopup raidbossBattleStartPopupPrototype;
    /// <summary>
    /// Handed on to each RaidbossBattleStartPopup that OnDuelPressed spawns; this class never
    /// invokes it.
    /// </summary>
    public Action OnComplete;
    public GameObject duelPanel;
    public PPMaskableSprite icon;
    public PPMaskableSprite afterBattleIcon;
    
    static string s_authorColor = "<color=#4f4f4f>";
    
    /// <summary>
    /// Captured by Configure and read only by OnDuelPressed, so a press before Configure sees the
    /// default values.
    /// </summary>
    long _clanDuelId;
    bool _canConnect;
    string[] _army;
    int _authorLevel;
    bool _isStoryBattle;
    /// <summary>
    /// Stays 0 for any complexity other than Easy, Mid or Hard, so such invitations have no level
    /// requirement.
    /// </summary>
    int _connectionMinLevel;
    BossComplexity _complexity;

	public void Configure(long id, string author, int authorLevel, string enemy, bool isWin, bool isSelf, bool isOver, DateTime timeStampUtc, bool canConnect, string[] army, JValue m, int type, JObject bossConfig)        
	{
        // A null message returns before anything is set, so the entry keeps whatever text and
        // listeners it already had.
        if(m == null)
        {
            return;
        }
        Configure(id, timeStampUtc, type, self);

        _authorLevel = authorLevel;
        _clanDuelId = id;
        _canConnect = canConnect;
        _army = army;

        duelButtonText.text = RalteNex.Localization.GetMessage("NodeEventCooldownPopup.ContentAvailable0");

        // Cleared so a reused entry does not collect handlers; exactly one listener is added at
        // the end on every path past the null check.
        duelButton.onClick.RemoveAllListeners();

        bool battleStart = m.Bool("battleStart");
        _isStoryBattle = m.Bool("isStoryBattle");
        _complexity = (BossComplexity)m.Int("complexity");
        _connectionMinLevel = 0;

        // Picks the config section by complexity, e.g. Mid reads
        // bossConfig["mid"]["connectionMinLevel"].
        if(_complexity == BossComplexity.Easy)
        {
            _connectionMinLevel = bossConfig.Object("easy").Int("connectionMinLevel");
        }
        else if(_complexity == BossComplexity.Mid)
        {
            _connectionMinLevel = bossConfig.Object("mid").Int("connectionMinLevel");
        }
        else if(_complexity == BossComplexity.Hard)
        {
            _connectionMinLevel = bossConfig.Object("hard").Int("connectionMinLevel");
        }

        // Only the text is dimmed to half alpha; the button still gets its listener, and
        // OnDuelPressed does the real level checks.
        if(!_canConnect && !_isStoryBattle)
        {
            var c = duelButtonText.color;
            c.a = 0.5f;
            duelButtonText.color = c;
        }
        else {
            var c = duelButtonText.color;
            c.a = 1.0f;
            duelButtonText.color = c;
        }


        // battleStart is checked first, so a message flagged both started and over shows the "go
        // fight" text.
        if(battleStart)
        {
            duelPanel.SetActive(false);
            string starterName = m.String("startingPlayer");
            string additionalName = m.String("connectingPlayer");
            string raidbossMessage = RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.GoFight");
            bodyText.text = string.Format(raidbossMessage, Utilities.ScaleStringWidth(starterName, 10), Utilities.ScaleStringWidth(additionalName, 10));

            LayoutElement e = GetComponent<LayoutElement>();
            e.minHeight = 32.0f;
        }
        else if(isOver)
        {
            duelPanel.SetActive(false);
            bool won = m.Bool("battleWin", false);
            string starterName = m.String("startingPlayer");
            string additionalName = m.String("connectingPlayer");
            string resultMessage = won ? RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.WinFight") : RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.LoseFight");
                
            // A missing battleComplexity defaults to 1, and any value outside the four cases keeps
            // the "raid_easy" sprite.
            BossComplexity battleComplexity = (BossComplexity)m.Int("battleComplexity", 1);
            string spriteName = "raid_easy";

            switch(battleComplexity)
            {
                case BossComplexity.Unknown:
                    spriteName = "raid_story";
                    break;
                case BossComplexity.Easy:
                    spriteName = "raid_easy";
                    break;
                case BossComplexity.Mid:
                    spriteName = "raid_normal";
                    break;
                case BossComplexity.Hard:
                    spriteName = "raid_hard";
                    break;
            }

            bodyText.text = string.Format(resultMessage, Utilities.ScaleStringWidth(starterName, 10), Utilities.ScaleStringWidth(additionalName, 10));
            afterBattleIcon.SetSprite(spriteName);

            LayoutElement e = GetComponent<LayoutElement>();
            e.minHeight = 32.0f;
        }
		else
		{
            
            duelPanel.SetActive(true);
            // Story battles use a fixed icon whatever their complexity.
            icon.SetSprite(_isStoryBattle ? "spell_inspire" : ResolveIcon(_complexity));

            // For the author's own invitation, only authorText is set; levelText and
            // descriptionText keep their previous contents.
            if(isSelf)
			{
                authorText.text = _isStoryBattle ? RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.YouInviteHelp") : RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.YouInvite");
            }
			else
			{
                authorText.text = s_authorColor + author + "</color>";
                levelText.text = authorLevel.ToString();
                descriptionText.text = _isStoryBattle ? RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.InviteToBossHelp") : RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.InviteToBoss");
            }
		}

        duelButton.onClick.AddListener(()=> { OnDuelPressed(); });
        ReconvertFont();

	}

    private void OnDuelPressed()
    {
        // Story gate: the player's level plus the restriction must reach the author's level, e.g.
        // author 20 and restriction 5 lets level 15 in, while level 14 is told it needs 15.
        if(_isStoryBattle && !(Player.current.level + Player.current.cache.vars.storyBattleLevelRestriction >= _authorLevel))
        {
            AlertPopup.Create(string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.NeedLevelUp"), _authorLevel - Player.current.cache.vars.storyBattleLevelRestriction));
            return;
        }
        // Non-story gate; the complexity label is looked up by the enum name, e.g.
        // "ClansPopupChatMessageRaidboss.Hard".
        if(!_isStoryBattle && !(Player.current.level >= _connectionMinLevel))
        {
            AlertPopup.Create(string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.Complexity"), RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss." + _complexity.ToString()), _connectionMinLevel));
            return;
        }

        if(_isStoryBattle)
        {
            // Story battles go through a yes/no prompt first; any answer other than Yes does
            // nothing.
            PromptPopup p = PromptPopup.Create(RalteNex.Localization.GetMessage("ClansPopupChatMessageRaidboss.FreeConnection"));
            p.onResult = (drp)=>
            {
                if(drp.result == PromptPopupResult.Yes)
                {
                    var duelStartPopup = RaidbossBattleStartPopup.Spawn(_army, _isStoryBattle);
                    duelStartPopup.OnComplete = OnComplete;
                    duelStartPopup.onStart = ()=>
                    {
                        var m = new DuelsMatching(_clanDuelId, duelStartPopup.army, new JObject(), true);
                        PvpMatchingPopup.Create(m);
                    };
                }
            };
        }
        else
        {
            // Non-story battles pass the complexity to both the start popup and the matching
            // request.
            var duelStartPopup = RaidbossBattleStartPopup.Spawn(_army, _isStoryBattle);
            duelStartPopup.complexity = _complexity;
            duelStartPopup.OnComplete = OnComplete;

            duelStartPopup.onStart = ()=>
            {
                var m = new DuelsMatching(_clanDuelId, duelStartPopup.army, _complexity);
                PvpMatchingPopup.Create(m);
            };
        }
    }

    /// <summary>
    /// Maps complexity to an icon name, falling back to "skull" for values without a case such as
    /// Unknown.
    /// </summary>
    private string ResolveIcon(BossComplexity complexity)
    {
        string result = "skull";
        switch(complexity)
        {
            case BossComplexity.Easy:
            result = "boss1";
            break;
            case BossComplexity.Mid:
            result = "boss2";
            break;
            case BossComplexity.Hard:
            result = "boss3";
            break;
        }
        return result;
    }
}
