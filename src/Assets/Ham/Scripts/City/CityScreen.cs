/*
 * Runs the city hub screen. Start plays city music, shows or hides buildings by player level,
 * waits for the player to load, frees unused textures and assets, then subscribes the indicator
 * and icon handlers to player events and calls each once so they show the current state. It then
 * loops, showing pending tutorials and level-up popups one at a time, before wiring the building
 * taps. DoDestroy removes every listener Start adds. LockControls and UnlockControls share a
 * nesting counter, and each tap handler returns early while controls are locked.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

namespace BravelandOnline {
public class CityScreen : MetagameScreen {
    /// <summary>
    /// Returns null when the active screen is not a CityScreen, because of the as cast.
    /// </summary>
    public new static CityScreen current {
        get { return GameScreen.current as CityScreen; }
    }

    /// <summary>
    /// When true, the next DoAwake skips the login attempt even if the player is offline. DoAwake
    /// always resets it, so it affects only one awake.
    /// </summary>
    public static bool isStartGame = false;

    public const string sceneName = "main";

    /// <summary>
    /// Each invite button needs a CityMan component. Taps are ignored while controls are locked or
    /// while that CityMan is inactive.
    /// </summary>
    public PPSpriteButton[] invites;

    public PPButtonBase armyButton;
    public PPButtonBase tavernButton;
    public PPButtonBase tavernStoneButton;
    public PPButtonBase adventuresButton;
    public PPButtonBase heroButton;
    public PPButtonBase duelsButton;
    public PPButtonBase spellsButton;
    public PPButtonBase spellsStoneButton;
    public PPButtonBase clansButton;
    public PPButtonBase clansStoneButton;
    public PPButtonBase tasksButton;
    public PPButtonBase tasksStoneButton;

    /// <summary>
    /// Each building has a pair of controllers: the building and its stone placeholder.
    /// ConfigureBuildings always sets them to opposite opacities.
    /// </summary>
    public PPOpacityController spellOpacity;
    public PPOpacityController spellStoneOpacity;
    public PPOpacityController tavernOpacity;
    public PPOpacityController tavernStoneOpacity;

    public PPOpacityController tasksOpacity;
    public PPOpacityController
        tasksStoneOpacity;

    public PPOpacityController clansOpacity;
    public PPOpacityController clansStoneOpacity;

    /// <summary>
    /// Prototypes passed to Popup.Spawn or cast from its result; the screen never shows them
    /// directly.
    /// </summary>
    public StartSquadPopup startSquadPrototype;
    public ArmySelectPopup armyScreenPrototype;
    public Shop2Popup shopPopupPrototype;
    public HeroTavernPopup tavernPopupPrototype;
    public CraftPopup craftPopupPrototype;
    public CraftItemsPopup craftItemsPopupPrototype;
    public Duels2Popup duelsPopupPrototype;
    public SpellsLibraryPopup spellsLibraryPopupPrototype;
    public TaskPopup taskPopupPrototype;
    public ClansPopupClans clansPopupClansPrototype;
    public ClansPopupClan clansPopupClanPrototype;
    public ClansPopupChat clansPopupChatPrototype;

    /// <summary>
    /// Start may replace this with a copy when the assigned bars are inactive in the hierarchy.
    /// </summary>
    public TopBars topBars;
    public PPSprite arenaIcon;
    public PPSprite taskIcon;
    public GameObject taskEffect;
    public GameObject chestDuelEffect;
    public PPSprite armyIndicator;
    public PPSprite taskIndicator;
    public PPSprite spellIndicator;
    public PPSprite duelIndicator;
    public PPSprite clanIndicator;

    /// <summary>
    /// Non-null only while WaitForLevelUpCoroutine runs; it keeps a second copy from starting.
    /// </summary>
    IEnumerator _waitLevelUpCoroutine;

    /// <summary>
    /// Nesting depth of LockControls calls. The top bars are re-enabled only when every lock has
    /// been matched by an unlock.
    /// </summary>
    int _controlsLockCounter = 0;

    /// <summary>
    /// Does nothing if the coroutine is already running or ShouldLevelUp reports 0. The field is
    /// set in the same expression that starts the coroutine, so a call made during startup already
    /// sees it.
    /// </summary>
    public void WaitForLevelUp() {
        if(_waitLevelUpCoroutine != null)
            return; //it's already running
        if(Player.current.ShouldLevelUp() == 0)
            return;
        StartCoroutine(_waitLevelUpCoroutine = WaitForLevelUpCoroutine());
    }

    protected override void DoAwake() {
        base.DoAwake();
        if(!Player.current.isOnline && !isStartGame)
            LoaderScreen.TryLogin();
        isStartGame = false;
    }

    /// <summary>
    /// The Player and the ClansPopupChat event outlive this screen, so the listeners are removed
    /// here to stop them calling into a destroyed screen.
    /// </summary>
    protected override void DoDestroy() {
        PPTextureManager.current.IncrementBatch();
        Player.current.chestDuels.onAvailableChest.RemoveListener(ChangeDuelsChest);
        Player.current.chestDuels.onChangeStateChest.RemoveListener(ChangeStateChest);
        Player.current.tasks.onChangeTasks.RemoveListener(ChangeTasks);
        Player.current.chestFree.onUpdateChest.RemoveListener(UpdateArmyIndicator);
        Player.current.scrollFree.onUpdateScroll.RemoveListener(UpdateSpellIndicator);
        ClansPopupChat.s_onReadMessages.RemoveListener(UpdateClanIndicator);
        Player.current.onRemoteStatusChanged.RemoveListener(UpdateClanIndicator);
        base.DoDestroy();
    }

    protected override IEnumerator Start() {
        yield return base.Start();

        // The integer Random.Range excludes its upper bound, so the index is always 0 to Length-1.
        GlobalSingleton<PPSoundManager>.current.PlayMusic(Tables.CityMusic[UnityEngine.Random.Range(0, Tables.CityMusic.Length)], true);

        // Reads Player.current.level before the load wait below.
        ConfigureBuildings();

        Loader loader = Loader.FinishLoading();

        while(!Player.current.isLoaded)
            yield return null;

        //make copy if it's removed or used in other scene
        if(!topBars.gameObject.activeInHierarchy) {
            TopBars copy = UnityEngine.Object.Instantiate(topBars);
            copy.name = topBars.name;
            topBars = copy;
        }

        // Waits one frame after the possible top-bar copy, before the unload pass.
        yield return null;

        PPTextureManager.current.UnloadUnusedTextures();
        Resources.UnloadUnusedAssets();
        GC.Collect();
        // The indicators are not set up until texture loading has finished.
        while(PPTextureManager.current.isLoading)
            yield return null;

        // Each handler is subscribed and then called once, so its indicator is correct before any
        // event fires.
        Player.current.chestFree.onUpdateChest.AddListener(UpdateArmyIndicator);
        UpdateArmyIndicator();

        // spell indicator
        Player.current.scrollFree.onUpdateScroll.AddListener(UpdateSpellIndicator);
        UpdateSpellIndicator();

        Player.current.chestDuels.onChangeStateChest.AddListener(ChangeStateChest);
        ChangeStateChest();

        ClansPopupChat.s_onReadMessages.AddListener(UpdateClanIndicator);
        Player.current.onRemoteStatusChanged.AddListener(UpdateClanIndicator);
        UpdateClanIndicator(Player.current);

        // The loader hides only after all indicators have their first values.
        loader.Hide();

        // Each pass waits until no popup is open. It then runs at most one tutorial, or shows one
        // level-up popup and waits for it to close, and starts over. The loop exits only when
        // neither is pending. A tutorial whose method has run but does not return a coroutine does
        // not count here.
        while(true) {
            while(PopupBase.popupsCount > 0)
                yield return null;
            var tutorial = CheckTutorial();
            if(tutorial != null) {
                yield return tutorial;
                continue;
            }

            var levelUp = Player.current.ShouldLevelUp();
            if(levelUp > 0) {
                var popup = CommonUI.current.MakeLevelUpPopup();
                // A Unity object tests false once destroyed, so this waits until the level-up
                // popup closes.
                while(popup) {
                    yield return null;
                }
                continue;
            }

            break;
        }

        // The duel chest and tasks handlers are hooked only after the tutorial and level-up loop
        // has finished.
        Player.current.chestDuels.onAvailableChest.AddListener(ChangeDuelsChest);
        ChangeDuelsChest();

        Player.current.tasks.onChangeTasks.AddListener(ChangeTasks);
        ChangeTasks(Player.current);

        for(var i = 0; i < invites.Length; i++) {
            invites[i].Tap = (b) => {
                if(controlsLocked || !(b.GetComponent<CityMan>().isActive)) return;
                var cityMan = b.GetComponent<CityMan>();
                var provider = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);
                provider.InviteFriends(cityMan);
            };
        }

        // The "one left us" alert is shown only if no popup is open. The flag is then cleared, so
        // it appears once.
        if(Player.current.leftArmy && PopupBase.popupsCount == 0) {
            AlertPopup.Create(Localization.GetMessage("CityScreen.OneLeaveUs"));
            Player.current.leftArmy = false;
        }

        armyButton.Tap = OnArmyTap;
        tavernButton.Tap = OnTavernTap;
        adventuresButton.Tap = OnAdventuresTap;

        // Crafting opens at level 4; below that the tap only shows a message naming the level.
        heroButton.Tap = b => {
            if(controlsLocked)
                return;
            if(Player.current.level < 4) {
                AlertPopup.Create(string.Format(Localization.GetMessage("CityScreen.CraftOpen"), (4).ToString()));
                return;
            }
            Popup.Spawn(craftItemsPopupPrototype);
        };

        duelsButton.Tap = OnDuelsTap;

        // The spell library opens at level 5, the same threshold ConfigureBuildings uses for the
        // spells building.
        spellsButton.Tap = (b) => {
            if(controlsLocked)
                return;
            if(Player.current.level < 5) {
                AlertPopup.Create(string.Format(Localization.GetMessage("CityScreen.SpellSchool"), (5).ToString()));
                return;
            }
            Popup.Spawn(spellsLibraryPopupPrototype);
        };

        // Every stone placeholder shares one handler that only shows a message.
        spellsStoneButton.Tap = OnStoneTap;
        tavernStoneButton.Tap = OnStoneTap;

        tasksStoneButton.Tap = OnStoneTap;

        clansStoneButton.Tap = OnStoneTap;
        clansButton.Tap = OnClansTap;

        tasksButton.Tap = OnTasksTap;

        Player.current.CheckParcels(true);
        // The alert appears once for each max-level value. For example, with max 30 and
        // reachedMaxLevel 0, reaching level 30 shows the alert and stores 30, and later starts
        // skip it. If the max is raised to 35, reaching 35 alerts again.
        if(PlayerExtensions.GetMaxLevel(Player.current) != Player.current.reachedMaxLevel && Player.current.level == PlayerExtensions.GetMaxLevel(Player.current)) {
            Player.current.reachedMaxLevel = Player.current.level;
            AlertPopup.Create(Localization.GetMessage("CityScreen.MaxLevelReached"));
        }

        Player.current.Save(false);
    }

    /// <summary>
    /// Runs only on a frame where isIdleEffective is true and _prevIdleEffective is false.
    /// </summary>
    protected override void Update() {
        if(isIdleEffective && !_prevIdleEffective) {
            var on = isTasksCompleted();
            taskEffect.SetActive(on);
            // The task indicator also requires level 7, the tasks building threshold.
            taskIndicator.opacity = on && Player.current.level >= 7 ? 1f : 0f;
        }
        base.Update();
    }

    /// <summary>
    /// Only the first nested lock disables the top bars.
    /// </summary>
    protected override void LockControls() {
        if(_controlsLockCounter == 0) {
            topBars.SetControlsEnabled(false);
            controlsLocked = true;
        }
        ++_controlsLockCounter;
    }

    /// <summary>
    /// Only the unlock that brings the counter back to 0 re-enables the top bars.
    /// </summary>
    protected override void UnlockControls() {
        --_controlsLockCounter;
        if(_controlsLockCounter == 0) {
            topBars.SetControlsEnabled(true);
            controlsLocked = false;
        }
    }

    /// <summary>
    /// Shown when free chests exist and the army shop is open (level 3 and up).
    /// </summary>
    void UpdateArmyIndicator() {
        armyIndicator.opacity = Player.current.chestFree.count > 0 && Player.current.level >= 3 ? 1f : 0f;
    }

    /// <summary>
    /// Shown when free scrolls exist and the spell library is open (level 5 and up).
    /// </summary>
    void UpdateSpellIndicator() {
        spellIndicator.opacity = Player.current.scrollFree.count > 0 && Player.current.level >= 5 ? 1f : 0f;
    }

    /// <summary>
    /// Shown only when all of these hold: the level is at least 7, the player is a full clan member
    /// (id above 0 and not a candidate), and there are unread messages with lastIdMessages above 0.
    /// For example, maxIdMessages 12 and lastIdMessages 10 show it; lastIdMessages 0 hides it.
    /// </summary>
    void UpdateClanIndicator(Player player) {
        clanIndicator.opacity = player.level >= 7 
            && player.cache.clans.role != ClanRole.Candidate && player.cache.clans.id > 0 
            && player.cache.clans.maxIdMessages > player.cache.clans.lastIdMessages 
            && player.cache.clans.lastIdMessages > 0 ? 1f : 0f;
    }

    /// <summary>
    /// With no units picked, players at level 3 and up get an alert that opens the army screen when
    /// closed. Lower levels get no response. Otherwise the adventure level loads.
    /// </summary>
    void OnAdventuresTap(PPButtonBase b) {
        if(controlsLocked)
            return;

        if(Player.current.GetPickedUnitCount() == 0) {
            if(Player.current.level >= 3)
                AlertPopup.Create(Localization.GetMessage("CityScreen.FormSquadBefore")).onClose = (popup) => Popup.Spawn(armyScreenPrototype);
            return;
        }
        Loader.LoadLevel("adventure");
    }

    void OnArmyTap(PPButtonBase b) {
        if(controlsLocked)
            return;

        if(Player.current.level < 3) {
            AlertPopup.Create(string.Format(Localization.GetMessage("CityScreen.UnitRefill"), (3).ToString()));
            return;
        }
        Popup.Spawn(shopPopupPrototype);
    }

    void OnTavernTap(PPButtonBase b) {
        if(controlsLocked)
            return;

        if(Player.current.level < 5) {
            AlertPopup.Create(string.Format(Localization.GetMessage("CityScreen.HeroTavern"), (5).ToString()));
            return;
        }
        Popup.Spawn(tavernPopupPrototype);
    }

    /// <summary>
    /// Repeats the tutorial and level-up loop from Start for level-ups that come after startup. It
    /// clears the guard field at the end, so WaitForLevelUp can start it again.
    /// </summary>
    IEnumerator WaitForLevelUpCoroutine() {
        while(true) {
            while(PopupBase.popupsCount > 0)
                yield return null;
            var tutorial = CheckTutorial();
            if(tutorial != null) {
                yield return tutorial;
                continue;
            }

            var levelUp = Player.current.ShouldLevelUp();
            if(levelUp > 0) {
                var popup = CommonUI.current.MakeLevelUpPopup();
                while(popup) {
                    yield return null;
                }
                continue;
            }

            break;
        }

        _waitLevelUpCoroutine = null;
    }

    void OnDuelsTap(PPButtonBase b) {
        if(controlsLocked)
            return;
        if(Player.current.level < 6) {
            AlertPopup.Create(string.Format(Localization.GetMessage("CityScreen.Duels"), (6).ToString()));
            return;
        }
        Popup.Spawn(duelsPopupPrototype);
    }

    /// <summary>
    /// Chooses the popup by clan state. Clan id 0 opens the clan list, a candidate gets the clan
    /// popup, and a full member gets the chat.
    /// </summary>
    void OnClansTap(PPButtonBase b) {
        if(controlsLocked)
            return;
        if(Player.current.cache.clans.id == 0)
            Popup.Spawn(clansPopupClansPrototype);
        else if(Player.current.cache.clans.role == ClanRole.Candidate)
            Popup.Spawn(clansPopupClanPrototype);
        else
            Popup.Spawn(clansPopupChatPrototype);
    }

    void OnTasksTap(PPButtonBase b) {
        if(controlsLocked)
            return;
        Popup.Spawn(taskPopupPrototype);
    }

    void OnStoneTap(PPButtonBase b) {
        if(controlsLocked)
            return;
        AlertPopup.Create(Localization.GetMessage("CityScreen.ThroughAdventure"));
    }

    /// <summary>
    /// The arena icon is shown only with at least one duel chest and level 6 or more.
    /// </summary>
    void ChangeDuelsChest() {
        if(Player.current.chestDuels.count == 0 || Player.current.level < 6) {
            arenaIcon.gameObject.SetActive(false);
            return;
        }

        arenaIcon.gameObject.SetActive(true);
    }

    /// <summary>
    /// The effect and the indicator share one condition: a chest exists and medalsTotal has reached
    /// medalsToUnlock.
    /// </summary>
    void ChangeStateChest() {
        var costChest = Player.current.chestDuels;
        chestDuelEffect.gameObject.SetActive(costChest.count > 0 && costChest.medalsTotal >= Player.current.cache.vars.medalsToUnlock);
        duelIndicator.opacity = costChest.count > 0 && costChest.medalsTotal >= Player.current.cache.vars.medalsToUnlock ? 1f : 0f;
    }

    /// <summary>
    /// The second loop overwrites both flags whenever any of the first three slots has progress.
    /// The icon is diamond only when some completed diamond task exists, and coin otherwise. With
    /// all three slots null, both flags stay false and the icon hides. For example, slot 0 holds an
    /// incomplete coin task and slot 1 a completed diamond task: i=0 sets coin, then i=1 sets
    /// diamond and breaks, so the icon is diamond.
    /// </summary>
    void ChangeTasks(Player player) {
        var notComplitDiamond = false;
        var notComplitCoin = false;
        for(var i = 0; i < 3; i++) {
            var progress = player.tasks.GetProgress(i);
            if(progress == null) continue;

            if(progress.GetCurrency() == TasksCostCurrency.Diamonds) {
                notComplitDiamond = true;
            } else {
                notComplitCoin = true;
            }
        }

        for(var i = 0; i < 3; i++) {
            var progress = player.tasks.GetProgress(i);
            if(progress == null) continue;

            if(progress.isCompleted && progress.GetCurrency() == TasksCostCurrency.Diamonds) {
                notComplitDiamond = true;
                notComplitCoin = false;

                break;
            } else {
                notComplitDiamond = false;
                notComplitCoin = true;
            }
        }

        // Opacity is reset to 0 so AppearTaskIcon fades the icon in.
        taskIcon.opacity = 0f;
        if(!notComplitCoin && !notComplitDiamond) {
            taskIcon.gameObject.SetActive(false);
        } else {
            taskIcon.gameObject.SetActive(true);
        }

        if(notComplitDiamond) {
            taskIcon.Play("diamond");
        } else {
            taskIcon.Play("coin");
        }

        StartCoroutine(AppearTaskIcon());
    }

    /// <summary>
    /// Waits for textures to load, then adds 0.05 opacity per frame. From 0, the icon takes about
    /// 20 frames to become fully visible.
    /// </summary>
    IEnumerator AppearTaskIcon() {
        while(PPTextureManager.current.isLoading)
            yield return null;
        float opacity = taskIcon.opacity;
        while(opacity < 1f) {
            yield return null;
            opacity += 0.05f;
            taskIcon.opacity = opacity;
        }
    }

    /// <summary>
    /// True if any of the first three task slots is completed; empty slots are skipped.
    /// </summary>
    bool isTasksCompleted() {
        var tasks = Player.current.tasks;
        for(var i = 0; i < 3; i++) {
            var progress = tasks.GetProgress(i);
            if(progress == null) continue;

            if(progress.isCompleted) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Spells and tavern open at level 5; tasks and clans open at level 7. For example, at level 6
    /// the spells and tavern buildings are shown and clickable, while tasks and clans show their
    /// stones, and only the stone buttons respond.
    /// </summary>
    void ConfigureBuildings() {
        var level = Player.current.level;
        spellOpacity.opacity = level >= 5 ? 1f : 0f;
        spellStoneOpacity.opacity = level >= 5 ? 0f : 1f;
        spellsButton.IsEnabled = level >= 5;
        spellsStoneButton.IsEnabled = !(level >= 5);

        tavernOpacity.opacity = level >= 5 ? 1f : 0f;
        tavernStoneOpacity.opacity = level >= 5 ? 0f : 1f;
        tavernButton.IsEnabled = level >= 5;
        tavernStoneButton.IsEnabled = !(level >= 5);

        tasksOpacity.opacity = level >= 7 ? 1f : 0f;
        tasksStoneOpacity.opacity = level >= 7 ? 0f : 1f;
        tasksButton.IsEnabled = level >= 7;
        tasksStoneButton.IsEnabled = !(level >= 7);

        clansOpacity.opacity = level >= 7 ? 1f : 0f;
        clansStoneOpacity.opacity = level >= 7 ? 0f : 1f;
        clansButton.IsEnabled = level >= 7;
        clansStoneButton.IsEnabled = !(level >= 7);
    }

    /// <summary>
    /// Returns the first pending step in fixed priority order, or null when none is pending. Each
    /// step sets its own flag, so the caller's loop moves on to the next step. The faction checks
    /// index Tables.Factions at 4, 2, 6 and 5, paired with Rogues, Academy, Orcs and Undead.
    /// </summary>
    IEnumerator CheckTutorial() {
        var p = Player.current;
        if(p.variables.Bool("tutorial1") && !p.variables.Bool("tutorial2"))
            return TutorialStartSquadCoroutine("tutorial2");
        if(p.level >= 3 && !p.variables.Bool("tutorial3"))
            return TutorialBoostersCoroutine("tutorial3");
        if(p.level >= 4 && !p.variables.Bool("tutorial4"))
            return TutorialCraftCoroutine("tutorial4");
        if(p.level >= 5 && !p.variables.Bool("tutorial5"))
            return TutorialSpellsCoroutine("tutorial5");
        if(p.level >= 7 && !p.variables.Bool("initializeTask"))
            return InitializeTask("initializeTask");

        if(p.level >= Tables.Factions[4].MinLevel && !p.variables.Bool("tutorial6"))
            return TutorialFactionCoroutine("tutorial6", CreatureFaction.Rogues);
        if(p.level >= Tables.Factions[2].MinLevel && !p.variables.Bool("tutorial_academy"))
            return TutorialFactionCoroutine("tutorial_academy", CreatureFaction.Academy);
        if(p.level >= Tables.Factions[6].MinLevel && !p.variables.Bool("tutorial_orcs"))
            return TutorialFactionCoroutine("tutorial_orcs", CreatureFaction.Orcs);
        if(p.level >= Tables.Factions[5].MinLevel && !p.variables.Bool("tutorial_undead"))
            return TutorialFactionCoroutine("tutorial_undead", CreatureFaction.Undead);
        if(p.variables.Bool("endStory"))
            return TutorialEndStory();

        return null;
    }

    // After the new game's first battle: the hero's faction, then the intro comics that show it.
    IEnumerator TutorialStartSquadCoroutine(string tutorialId) {
        // The flag is saved only after a faction is picked. The coroutine ends when the popup is
        // destroyed, and the comics level loads from the listener.
        var popup = (StartSquadPopup)Popup.Spawn(startSquadPrototype);
        popup.onFactionSelect.AddListener(faction => {
            var p = Player.current;
            p.AddFaction(faction, true);
            p.ChangeFaction(faction);
            p.variables[tutorialId] = true;
            p.Save(false);
            Loader.LoadLevel("comics_start");
        });
        while(popup)
            yield return null;
    }

    /// <summary>
    /// Has no yield, so it is not an iterator. The flag and task setup happen as soon as
    /// CheckTutorial calls it, and the null it returns makes the loop go straight to the level-up
    /// check on that pass.
    /// </summary>
    IEnumerator InitializeTask(string tutorial) {
        Player.current.variables[tutorial] = true;
        Player.current.tasks.InitializeTasks();
        return null;
    }

    IEnumerator TutorialBoostersCoroutine(string tutorialId) {
        // The flag is saved before the popup opens, so this tutorial runs only once even if it is
        // interrupted.
        Player.current.variables[tutorialId] = true;
        Player.current.Save(false);

        var popup = Popup.Spawn(shopPopupPrototype);
        while(!popup.isAppeared)
            yield return null;
        AlertPopup.Create(Localization.GetMessage("CityScreen.OpenChest"));
    }

    IEnumerator TutorialCraftCoroutine(string tutorialId) {
        Player.current.variables[tutorialId] = true;
        Player.current.Save(false);
        var subPopup = (CraftItemsPopup)Popup.Spawn(craftItemsPopupPrototype);
        // The craft popup is set to weapon recipes right after spawning.
        subPopup.type = CraftingRecipeType.Weapon;
        while(!subPopup.isAppeared)
            yield return null;
        AlertPopup.Create(Localization.GetMessage("CityScreen.EquipAllow"));
    }

    IEnumerator TutorialFactionCoroutine(string tutorialId, CreatureFaction faction) {
        var p = Player.current;
        p.variables[tutorialId] = true;
        p.Save(false);

        var playerFactionData = p.GetFaction(faction);
        // The new-hero reward is shown only if the faction is missing or not bought. Either way
        // the flag is set, and the coroutine ends at once while the loop waits for the popup to
        // close.
        if(playerFactionData == null || !playerFactionData.isBought)
            RewardPopup.Create(
                string.Format(
                    Localization.GetMessage("CityScreen.NewHeroAvailable"),
                    Tables.Factions[(int)faction].GetHeroName().ToLowerInvariant()),
                    Tables.Factions[(int)faction].GetHeroSpriteBundle(),
                    Tables.Factions[(int)faction].HeroSprite);

        yield break;
    }

    IEnumerator TutorialEndStory() {
        // The flag is cleared up front. It is saved only by the Save(true) at the end, which the
        // early exit for an empty royalGift skips.
        Player.current.variables["endStory"] = false;

        var item = (ItemRing)Item.Find("Ring");
        if(item != null) {
            var data = Player.current.GetItem(item);
            var pop = RewardPopup.Create(string.Format(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.6"), item.title(2)) + " x2", item.iconBundle, item.GetIconSprite(2));
            pop.SetImageText("x2");
            pop.OffsetImageToCenter();
            pop.SetHint(x => CommonUI.current.MakeItemAccessoryInfoPopup(null, item, 2));
            while(pop) { yield return null; }

            // Equipping is offered only if the player meets the ring's minLevel. Yes equips the
            // data taken before the reward popup.
            if(Player.current.level >= item.minLevel) {
                var prompt = PromptPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.7"), 1, 1);
                prompt.onResult = pp => {
                    if(pp.result == PromptPopupResult.Yes) {
                        Player.current.SetEquippedItem(item.slot, data);
                    }
                };
                while(prompt) { yield return null; }
            }
        }

        // A missing royalGift variable becomes an empty string, which ends the coroutine.
        var royalGiftName = Player.current.variables.String("royalGift") ?? string.Empty;
        if(string.IsNullOrEmpty(royalGiftName)) yield break;

        // Gifts whose name contains "amulet" are shown at level 4 and not offered for equipping.
        // Other gifts get an equip prompt, and Yes also opens the hero popup.
        if(royalGiftName.ToLower().Contains("amulet")) {
            var royalAmulet = (ItemAmulet)Item.Find(royalGiftName);
            var itemLevel = 4;
            var pp = RewardPopup.Create(string.Format(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.6"), royalAmulet.GetTitle(null, itemLevel)), royalAmulet.iconBundle, royalAmulet.GetIconSprite(null, itemLevel));
            pp.SetHint(p => CommonUI.current.MakeItemAccessoryInfoPopup(null, royalAmulet, itemLevel));
            pp.OffsetImageToCenter();
            while(pp) { yield return null; }
        } else {
            var royalGift = Item.Find(royalGiftName);
            var royalGiftData = Player.current.GetItem(royalGift);
            var pp = RewardPopup.Create(string.Format(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.6"), royalGift.GetTitle(null, -1)), royalGift.iconBundle, royalGift.GetIconSprite(null, -1));
            pp.SetHint(p => CommonUI.current.MakeItemInfoPopup(null, royalGift, 0, true));
            pp.OffsetImageToCenter();
            while(pp) { yield return null; }

            if(Player.current.level >= royalGift.minLevel) {
                var prompt = PromptPopup.Create(Localization.GetMessage("AdventureWorldMapScript.ChatC1M12MercenaryBossOutro.7"), 1, 1);
                prompt.onResult = p => {
                    if(p.result == PromptPopupResult.Yes) {
                        Player.current.SetEquippedItem(royalGift.slot, royalGiftData);
                        HeroPopup.Spawn();
                    }
                };
                while(prompt) { yield return null; }
            }
        }
        Player.current.Save(true);
        yield break;
    }

    /// <summary>
    /// Opens the army screen and waits until it has appeared. It then alerts and saves the flag, so
    /// this flag is set after the popup rather than before.
    /// </summary>
    IEnumerator TutorialNextUnitCoroutine(string tutorialId) {
        var popup = Popup.Spawn(armyScreenPrototype);
        while(!popup.isAppeared)
            yield return null;
        AlertPopup.Create(Localization.GetMessage("CityScreen.NewSquadAvailable"));
        Player.current.variables[tutorialId] = true;
        Player.current.Save(false);
    }

    IEnumerator TutorialNewHeroCoroutine(string tutorialId) {
        var tavernPopup = Popup.Spawn(tavernPopupPrototype);
        while(!tavernPopup.isAppeared)
            yield return null;
        AlertPopup.Create(Localization.GetMessage("CityScreen.NewHeroesToEmploy"));
        Player.current.variables[tutorialId] = true;
        Player.current.Save(false);
    }

    /// <summary>
    /// Unlike the boosters and craft tutorials, the flag is saved only after the spell library has
    /// appeared.
    /// </summary>
    IEnumerator TutorialSpellsCoroutine(string tutorialId) {
        var spellsPopup = Popup.Spawn(spellsLibraryPopupPrototype);
        while(!spellsPopup.isAppeared)
            yield return null;
        AlertPopup.Create(Localization.GetMessage("CityScreen.BattleMagicAvailable"));
        Player.current.variables[tutorialId] = true;
        Player.current.Save(false);
    }
}
}
