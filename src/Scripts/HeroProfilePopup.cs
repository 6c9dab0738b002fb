/*
 * Shows another player's hero in the hero popup layout. It uses a DuelsEnemy that is either passed
 * in or fetched by player id before configuration. Every data reader is overridden to read that
 * enemy. A missing enemy gives level 1, 0 XP, bot display and no blessing. Slot taps show item
 * hints instead of opening the items popup, premium taps do nothing, and the blessing countdown
 * runs down the enemy's stored time locally.
 */
using FTRuntime;
using BravelandOnline.Core;
using UnityEngine;
using System.Collections;
using RalteNex;

public class HeroProfilePopup : HeroPopup {

    public PPButtonBase armyButton;

    [System.NonSerialized]
    public int playerId;

    [System.NonSerialized]
    public DuelsEnemy player;

    [System.NonSerialized]
    public System.Action<HeroProfilePopup> onClose;
    
    public static new HeroProfilePopup Create(DuelsEnemy player)
    {
        var popup = (HeroProfilePopup) Popup.Spawn(Resources.Load<HeroProfilePopup>("Prefabs/HeroProfilePopup"));
        popup.player = player;
        return popup;
    }

    /// <summary>
    /// A null player makes HeroPopupCoroutine fetch the profile for playerId.
    /// </summary>
    public static new HeroProfilePopup Create(int playerId)
    {
        var popup = (HeroProfilePopup) Popup.Spawn(Resources.Load<HeroProfilePopup>("Prefabs/HeroProfilePopup"));
        popup.player = null;
        popup.playerId = playerId;
        return popup;
    }

    protected override int xpPlayer
    {
        get { return player != null ? player.xp : 0; }
    }

    protected override int levelPlayer
    {
        get { return player != null ? player.level : 1; }
    }

    /// <summary>
    /// A blessing exists exactly while time remains, so TimeCoroutine's zero check also turns the
    /// panel to the no-blessing state.
    /// </summary>
    protected override bool hasBlessing
    {
        get { return endTimeBlessing > 0f; }
    }

    protected override float endTimeBlessing
    {
        // Bots never show a blessing.
        get { return player != null && !player.isBot ? player.endTimeBlessing : 0f; }
    }

    public override bool isBot
    {
        get { return player != null ? player.isBot : true; }
    }

    protected override void OnConfigure()
    {
        // Opens the army profile popup from the button's referenced prefab with the same enemy,
        // then closes this popup.
        armyButton.Tap = (button => {
          ArmyProfilePopup popup = (ArmyProfilePopup) Popup.Spawn(button.ObjectReference.GetComponent<Popup>());
            popup.player = player;
            Close();
        });

        // Set before base.OnConfigure, which starts the configuration coroutine.
        base.OnConfigure();
    }

    protected override void OnClose() {
        // The callback runs before the base tooltip and timer cleanup.
        if (onClose != null) {
            onClose(this);
        }
        base.OnClose();
    }

    protected override void SetHeroName()
    {
        heroNameLabel.text = player != null ? player.name : string.Empty;

    }

    protected override void SetClanName()
    {
        clanNameLabel.text = player != null ? player.clanName: string.Empty;
    }

    /// <summary>
    /// Same placement rules as the base, but reads the enemy's skin and has no scale change for orc
    /// skins.
    /// </summary>
    protected override void SetHeroIcon()
    {
        if (player != null && player.faction != CreatureFaction.Demons) {
            Skin battleSkin;
            if (battleSkin = Skin.Find("battle", player.skinId)) {
                if (battleSkin.className == "ElvesCommon" || battleSkin.className == "ElvesArmored") {
                    hero.transform.localPosition = new Vector3(Mathf.Abs(hero.transform.localPosition.x),
                                                               hero.transform.localPosition.y,
                                                               hero.transform.localPosition.z);
                }
                if (skinOffsetX.ContainsKey(battleSkin.className)) {
                    hero.transform.localPosition = new Vector3(skinOffsetX[battleSkin.className],
                                                               hero.transform.localPosition.y,
                                                               hero.transform.localPosition.z);
                }
                if (skinOffsetY.ContainsKey(battleSkin.className)) {
                    hero.transform.localPosition = new Vector3(hero.transform.localPosition.x,
                                                               skinOffsetY[battleSkin.className],
                                                               hero.transform.localPosition.z);
                }
                hero.clip.clip = battleSkin.idleAnimation;
                hero.Play(true);
            }
        }
    }

    /// <summary>
    /// Returns the first item in the enemy's list whose item slot matches, or null.
    /// </summary>
    public override IPlayerItemData GetEquippedItem(PlayerItemSlot slot)
    {
        if (player == null || player.items == null) {
            return null;
        }
        for (var i = 0; i < player.items.Length; ++i) {
            if (player.items[i].item.slot == slot) {
                return player.items[i];
            }
        }
        return null;
    }

    protected override IEnumerator HeroPopupCoroutine()
    {
        // With the enemy already known, configuration runs at once.
        if (player != null) {
            yield return base.HeroPopupCoroutine();
            yield break;
        }
        // Shows a loading popup and polls the profile request each frame until it leaves the
        // Working state; the using block disposes the request at the end.
        var loading = BravelandOnline.LoadingPopup.Create(Localization.GetMessage("HeroProfilePopup.Getting"), 0.5f);
        using (RemoteRequestSecure request = Remote.current.GetProfile(playerId)) {
            while (request.status == RemoteRequestStatus.Working) {
                yield return null;
            }
            loading.Close();
            // Waits until the loading popup is destroyed, so an alert is not shown while it is
            // still closing.
            while (loading) {
                yield return null;
            }
            if (request.status == RemoteRequestStatus.Success) {
                player = DuelsEnemy.Read(request.result, true);
                // Demons is replaced with Knights.
                if (player.faction == CreatureFaction.Demons) {
                    player.faction = CreatureFaction.Knights;
                }
            }
            else 
            {
                // Each error code gets its own localized alert, with a general one for any other
                // code, and the popup is closed.
                if (request.error.code == "invalid_input") {
                    AlertPopup.Create(Localization.GetMessage("AuthenticateEmailPopup.WrongData"));
                }
                else if (request.error.code == "is_banned") {
                    AlertPopup.Create(Localization.GetMessage("HeroProfilePopup.BannedUser"));
                }
                else if (request.error.code == "not_found") {
                    AlertPopup.Create(Localization.GetMessage("HeroProfilePopup.UserNotExist"));
                }
                else {
                    AlertPopup.Create(Localization.GetMessage("HeroProfilePopup.ProfileNotAvailable"));
                }
                Close();
            }
        }
        
        // Still reached after a failed request. The enemy is then null, so configuration falls
        // back to level 1 and bot display.
        yield return base.HeroPopupCoroutine();
    }

    protected override void OnSlotTap(PPButtonBase button) {
        if (_locked) {
            return;
        }
        var slotComponent = button.GetComponent<HeroPopupSlot>();
        IPlayerItemData item = GetEquippedItem(slotComponent.slot);
        if (item != null) {
            item.item.ShowHint(item);
        }
    }

    protected override void OnPremiumTap(PPButtonBase button)
    {

    }

    protected override IPlayerProvider GetPlayerProvider()
    {
        return player;
    }

    /// <summary>
    /// Counts down a local copy of the enemy's time, clamped at zero; 1.0 minus a 0.016 frame
    /// leaves 0.984.
    /// </summary>
    protected override void UpdateBlessingTime(float delta)
    {
        if (player != null) {
            player.endTimeBlessing = Mathf.Max(0f, player.endTimeBlessing - delta);
        }
    }

    /// <summary>
    /// Slots without an equipped item are disabled.
    /// </summary>
    public override void SetButtonSlot(PPButtonBase b, PlayerItemSlot slot)
    {
        IPlayerItemData item = GetEquippedItem(slot);
        b.IsEnabled = item != null;
    }
    
    /// <summary>
    /// Level 0 shows no star. Levels 1 to 5 play the star sprite with a level suffix, so 3 plays
    /// startSprite + "_3". Above 5, the plain star plays with the number in the label, so 7 shows
    /// "7".
    /// </summary>
    public override void SetSlotImageStars(IPlayerItemData itemData, PPSprite starIcon, PPTextMesh levelLabel)
    {
        if (itemData == null) {
            starIcon.Play(null);
            levelLabel.text = string.Empty; 
            return;
        }
        int level = itemData.level;
        levelLabel.text = string.Empty;
        if (level == 0) {
            starIcon.Play(null);
        }
        else if (level <= 5) {
            starIcon.Play(starIcon.startSprite + "_" + level.ToString());		
        }
        else {
            starIcon.Play(starIcon.startSprite);
            levelLabel.text = level.ToString();
        }
    }
}
