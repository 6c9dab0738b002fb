/*
 * Shows the hero screen: level, XP bar, attribute rows, equipment slots, the hero's idle animation
 * and the premium blessing state. OnConfigure builds one slot per container and starts
 * HeroPopupCoroutine, which runs ConfigurePopup to fill everything in. OnOpen activates the slots
 * and starts the tooltip loop, and OnClose stops that loop, the blessing countdown and any open
 * tooltip. Player data is read through virtual properties and methods, so a subclass can show
 * another player's hero with the same layout. Tapping a slot opens an items popup; this popup is
 * hidden at zero opacity until that one finishes, then refreshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FTRuntime;
using RalteNex;
using BravelandOnline.Core;
using UnityEngine;

public class HeroPopup : Popup {
    public Transform attributesContainer;
    public TextMesh level;
    public TextMesh xp;
    public PPCroppedSprite xpFill;
    public HeroPopupSlot slotPrototype;
    public Transform[] slotContainers;
    public HeroItemsPopup itemsPopupPrototype;
    public Tooltip tooltipPrototype;
    public SwfClipController hero;

    public PPTextMesh timePremium;
    public PPTextMesh getPremium;

	public PPTextMesh heroNameLabel;
	public PPTextMesh clanNameLabel;

    public PPSpriteButton iconPremiumEnable;
    public PPSpriteButton iconPremiumDisable;
    public BlessingPopup premiumPopup;

    public PPButtonBase okButton;

    protected List<HeroPopupAttributeBase> _attrs;
    protected List<HeroPopupSlot> _slots;


    /// <summary>
    /// These read the current player; HeroProfilePopup overrides them to read the profile being
    /// viewed.
    /// </summary>
    protected virtual int xpPlayer { get { return Player.current.xp; } }
    protected virtual int levelPlayer { get { return Player.current.level; } }
    protected virtual bool hasBlessing { get { return Player.current.blessing.hasBlessing; } }
    protected virtual float endTimeBlessing { get { return Player.current.blessing.time; } }

    /// <summary>
    /// When true, level, XP and attribute values show question marks and equipped items are drawn
    /// as empty slots.
    /// </summary>
    public virtual bool isBot { get { return false; } }

    /// <summary>
    /// When true, close and slot taps are ignored.
    /// </summary>
    protected bool _locked;
    protected Tooltip _tooltip;
    /// <summary>
    /// False from OnPreConfigure until ConfigurePopup has run, so CheckLoading returns true only
    /// during that window.
    /// </summary>
    protected bool _loading;

    /// <summary>
    /// Local x given to the hero animation for each battle skin class. In SetHeroIcon it replaces
    /// any x set earlier, including the elf adjustment.
    /// </summary>
    public static readonly Dictionary<string, float> skinOffsetX = new Dictionary<string, float> {
        { "KnightsCommon", 10 },
        { "KnightsArmored", 10 },
        { "KnightsAdept", 13 },
        { "NorthernCommon", 6 },
        { "NorthernStudent", 8 },
        { "RoguesGentleman", 3 },
        { "RoguesArabic", -2 },
        { "AcademyChinese", 9 },
        { "AcademyPyromancer", -2 },
        { "UndeadCommon", 17 },
        { "OrcsCommon", -15 },
        { "OrcsPeaceful", -15 },
        { "OrcsDark", -15 },
        { "DwarfCommon", -15 },
        { "DwarfWorker", -15 },
        { "DwarfKing", -13 },
        { "DemonsCommon", 10 },
        { "DemonsWhite", 10 },
        { "DemonsDiablo", -5 }
    };

    /// <summary>
    /// Local y for the hero animation, applied after the x offset for the listed skin classes.
    /// </summary>
    public static readonly Dictionary<string, float> skinOffsetY = new Dictionary<string, float> {
        { "DwarfCommon", 0 },
        { "DwarfWorker", 0 },
        { "DwarfKing", 5 },
        { "DemonsWhite", 0 },
        { "DemonsDiablo", 0 }
    };

    /// <summary>
    /// Handle of the running blessing countdown, kept so RefreshPremium and OnClose can stop it;
    /// null when none runs.
    /// </summary>
    private IEnumerator _timeCoroutine;

	public static HeroPopup Spawn () {
		return (HeroPopup)Popup.Spawn (Resources.Load<HeroPopup> ("Prefabs/HeroPopup"));
	}

    /// <summary>
    /// Spawns an items popup for the slot and hands it to WaitForItems, which hides this popup
    /// while the other is shown and refreshes it afterwards.
    /// </summary>
    public HeroItemsPopup OpenItemSlot(PlayerItemSlot slot)
    {
        Vector3 position = this.transform.position;
        position.z -= 5f;
        HeroItemsPopup result = (HeroItemsPopup) Popup.Spawn(this.itemsPopupPrototype);
        result.slot = slot;
        result.gameObject.SetActive(true);
        base.StartCoroutine(this.WaitForItems(result));
        return result;
    }

    /// <summary>
    /// The base popup enables every slot button, whether or not the slot has an item.
    /// </summary>
    public virtual void SetButtonSlot(PPButtonBase b, PlayerItemSlot slot)
    {
        b.IsEnabled = true;
    }

    protected override bool CheckLoading() {
        return !_loading;
    }

    protected override void OnPreConfigure() {
        _loading = false;
        base.OnPreConfigure();
    }

    /// <summary>
    /// Container i gets Tables.ItemSlots[i], so ItemSlots needs at least as many entries as there
    /// are containers.
    /// </summary>
    protected override void OnConfigure() {
        _slots = new List<HeroPopupSlot>(slotContainers.Length);
        for (var i = 0; i < slotContainers.Length; ++i) {
            var container = slotContainers[i];
            var slot = (HeroPopupSlot)Instantiate(slotPrototype, container.position,
                                                  Quaternion.identity);
            slot.transform.parent = container;
            slot.Configure(Tables.ItemSlots[i], opacityController, this);
            slot.GetComponent<PPButtonBase>().Tap = OnSlotTap;
            slot.gameObject.SetActive(true);
            _slots.Add(slot);
        }

        // The remaining setup runs as a coroutine so a subclass can first wait on a request before
        // ConfigurePopup reads player data.
        StartCoroutine(HeroPopupCoroutine());
    }

    protected void ConfigurePopup(){
        var player = Player.current;

        _attrs = new List<HeroPopupAttributeBase>();
        // Rows are the active HeroPopupAttributeBase components under attributesContainer, in
        // hierarchy order; each is given this popup and the provider before Refresh fills it.
        attributesContainer.GetComponentsInChildren(_attrs);
        for (var i = 0; i < _attrs.Count; ++i) {
            _attrs[i].Configure(this, GetPlayerProvider());
        }

        level.text = isBot ? "?" : levelPlayer.ToString();

		SetHeroName();
		SetClanName();

        // Levels[level].XP is shown as the target, so that entry marks where the current level
        // ends.
        xp.text = isBot ? "???" : string.Format("{0}/{1}", BravelandOnline.PlayerXPBar.ChangeTextXp(xpPlayer.ToString()), BravelandOnline.PlayerXPBar.ChangeTextXp(Tables.Levels[levelPlayer].XP.ToString()));

        SetHeroIcon();

        // XP span of the current level. Example: Levels[2].XP = 200, Levels[3].XP = 300, level 3,
        // xp 250 gives xpDelta 100 and xpCurrent 50. This needs level >= 1 so that level - 1 is a
        // valid index.
        var xpDelta = Tables.Levels[levelPlayer].XP - Tables.Levels[levelPlayer - 1].XP;

        var xpCurrent = isBot ? 0 : Mathf.Max(0, Mathf.Min(xpDelta, xpPlayer
                                                                - Tables.Levels[levelPlayer - 1].XP));

        var rect = xpFill.GetSpriteArea();
        // Crops the unfilled share from the right; with the numbers above, half the width is cut.
        // A bot has xpCurrent 0, so the whole bar is cropped.
        xpFill.crop.right = Mathf.FloorToInt(rect.width * (xpDelta - xpCurrent) / xpDelta);
        xpFill.UpdateCrop();

        Refresh();

        RefreshPremium();


        iconPremiumDisable.Tap = OnPremiumTap;
        iconPremiumEnable.Tap = OnPremiumTap;
    }

    /// <summary>
    /// Configures the popup and then sets _loading. An override can yield before calling this.
    /// </summary>
    protected virtual IEnumerator HeroPopupCoroutine()
    {
        ConfigurePopup();

        _loading = true;
        yield break;
    }

    protected virtual void SetHeroName()
    {
		heroNameLabel.text = Localization.GetMessage ("HeroPopup.YourHero");

    }

    protected virtual void SetClanName()
    {
	}

    protected virtual void SetHeroIcon()
    {
		var player = Player.current;

        // Demons heroes get no idle animation or position change here.
        if (player.currentFaction != null && player.currentFaction.faction != CreatureFaction.Demons) {
            Skin battleSkin;
			if ((battleSkin = Skin.Find ("battle", player.currentFaction.currentSkinId)) != null)
            {
				// Forces the elf skins' x to be positive.
				if (battleSkin.className == "ElvesCommon" || battleSkin.className == "ElvesArmored") {
					hero.transform.localPosition = new Vector3(Mathf.Abs(hero.transform.localPosition.x), hero.transform.localPosition.y, hero.transform.localPosition.z);
				}
				// Any class name containing "Orcs" is drawn at scale 1.55.
				if (battleSkin.className.Contains("Orcs"))
                {
                    hero.transform.localScale = new Vector3(1.55f, 1.55f, hero.transform.localScale.z);
                }
				if (skinOffsetX.ContainsKey(battleSkin.className))
                {
					hero.transform.localPosition = new Vector3(skinOffsetX[battleSkin.className], hero.transform.localPosition.y, hero.transform.localPosition.z);
                }
				if (skinOffsetY.ContainsKey(battleSkin.className))
                {
					hero.transform.localPosition = new Vector3(hero.transform.localPosition.x, skinOffsetY[battleSkin.className], hero.transform.localPosition.z);
                }
				hero.clip.clip = battleSkin.idleAnimation;
                hero.Play(true);
            }
        }
    }

    protected virtual IPlayerProvider GetPlayerProvider()
    {
        return Player.current;
    }
    
    public virtual IPlayerItemData GetEquippedItem(PlayerItemSlot slot)
    {
        return Player.current.GetEquippedItem(slot);
    }
    
    public virtual void SetSlotImageStars(IPlayerItemData itemData, PPSprite starIcon, PPTextMesh levelLabel)
    {
        starIcon.Play(null);
        levelLabel.text = string.Empty;
    }

    /// <summary>
    /// Activating the slots before StartLogic lets them show their new-item marker.
    /// </summary>
    protected override void OnOpen() {
        okButton.Tap = OnCloseTap;

        foreach (var slot in _slots) {
            slot.Activate();
        }
        
        StartLogic();
    }

    protected virtual void StartLogic()
    {
        // Started by name because OnClose stops it by name, and Unity's string StopCoroutine only
        // stops coroutines started with a string.
        StartCoroutine("CheckTooltips");
    }

    protected override void OnClose() {
        okButton.Tap = null;
        StopCoroutine("CheckTooltips");
        
        if (_timeCoroutine != null)
        {
            StopCoroutine(_timeCoroutine);
            _timeCoroutine = null;
        }

        if (_tooltip) {
            _tooltip.Close();
            _tooltip = null;
        }
    }

    private void OnCloseTap(PPButtonBase button) {
        if (_locked) {
            return;
        }
        
        Close();
    }

    protected virtual void OnSlotTap(PPButtonBase button) {
        if (_locked) {
            return;
        }
        
        var slotComponent = button.GetComponent<HeroPopupSlot>();
        OpenItemSlot(slotComponent.slot);
    }

    /// <summary>
    /// Runs every frame while the popup is open. Any touch that begins closes the shown tooltip.
    /// Then the first attribute whose hint button has fired and that returns a tooltip text gets a
    /// new tooltip.
    /// </summary>
    protected IEnumerator CheckTooltips() {
        for (;;) {
            if (_tooltip) {
                var touches = touchLayer.Touches;
                for (var i = 0; i < touches.Count; ++i) {
                    if (touches[i].State == PPTouchState.Begin) {
                        _tooltip.Close();
                        _tooltip = null;
                        break;
                    }
                }
            }

            for (var i = 0; i < _attrs.Count; ++i) {
                if (_attrs[i].hintButton && _attrs[i].hintButton.fireAction) {
                    var tooltip = _attrs[i].GetTooltip();
                    if (tooltip == null) continue;

                    if (_tooltip)
                    {
                        _tooltip.Close();
                    }

                    // The tooltip is placed 20 units above the attribute's icon and 3 units nearer
                    // on z, so it draws in front.
                    var position = _attrs[i].icon.transform.position;
                    position.z -= 3f;
                    position.y += 20f;
                    _tooltip = (Tooltip)Instantiate(tooltipPrototype, position, Quaternion.identity);
                    _tooltip.text = tooltip;
                    _tooltip.gameObject.SetActive(true);
                    break;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// The do-while waits at least one frame before it checks isVisible.
    /// </summary>
    protected IEnumerator WaitForItems(HeroItemsPopup popup) {
        //Wait until the items popup appears
        do {
            yield return null;
        } while (!popup.isVisible);

        opacityController.opacity = 0;

        //Wait until the items popup disappears
        while (popup && !popup.isFinished) {
            yield return null;
        }

        // The items popup may have changed the equipment, so the slots and attributes are redrawn
        // before this popup becomes visible again.
        Refresh();
        opacityController.opacity = 1;
    }

    protected virtual void Refresh() {
        foreach (var attr in _attrs) {
            attr.Refresh();
        }
        foreach (var slot in _slots) {
            slot.Refresh();
        }
    }

    protected virtual void OnPremiumTap(PPButtonBase button) {
        Close();
        Popup.Spawn(premiumPopup);
    }

    protected virtual void UpdateBlessingTime(float delta)
    {
    }

    /// <summary>
    /// Chooses one of three states. Below level 4 every premium element is hidden. With a blessing,
    /// the enabled icon and the timer show and the countdown starts. Without one, the disabled icon
    /// and the get label show and any countdown stops.
    /// </summary>
    private void RefreshPremium()
    {

        if (levelPlayer < 4)//закрытый слот в начале игры
        {
            iconPremiumDisable.gameObject.SetActive(false);
            iconPremiumEnable.gameObject.SetActive(false);
            timePremium.gameObject.SetActive(false);
            getPremium.gameObject.SetActive(false);
            return;
        }

        if (hasBlessing) {
            iconPremiumDisable.gameObject.SetActive(false);
            iconPremiumEnable.gameObject.SetActive(true);
            timePremium.gameObject.SetActive(true);
            getPremium.gameObject.SetActive(false);

            // The handle is stored so OnClose or a later RefreshPremium can stop this coroutine.
            StartCoroutine(_timeCoroutine = TimeCoroutine());
        }
        else {
            iconPremiumDisable.gameObject.SetActive(true);
            iconPremiumEnable.gameObject.SetActive(false);
            timePremium.gameObject.SetActive(false);
            getPremium.gameObject.SetActive(true);

            if (_timeCoroutine != null)
            {
                StopCoroutine(_timeCoroutine);
                _timeCoroutine = null;
            }
        }
    }

    /// <summary>
    /// Each frame shows the remaining blessing time. Once it reaches zero or less, it switches the
    /// panel to the no-blessing state and ends.
    /// </summary>
    private IEnumerator TimeCoroutine() {
        while (true) {
			var seconds = endTimeBlessing;
            if (seconds <= 0f)
            {
                // Cleared before RefreshPremium so that call does not try to stop this coroutine
                // from inside itself.
                _timeCoroutine = null;
                RefreshPremium();
                yield break;
            }

            // Rounded to whole seconds; for example, 59.6 shows as 60.
            var secondsCount = Mathf.RoundToInt((float)seconds);

            timePremium.text = Utilities.MakeTimeOneComponent(secondsCount);

            yield return null;

            // Runs after the frame yield and gets that frame's duration. The base version does
            // nothing, and the remaining time comes from the player's blessing.
            UpdateBlessingTime(Time.deltaTime);
        }
    }
}
