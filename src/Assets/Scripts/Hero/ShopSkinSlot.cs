/*
 * Shows one skin in the shop grid with its animation, its bonus text and either a price or an
 * owned or current label, and applies or buys the skin when tapped. Configure must run first: it
 * loads the battle skin, shows the first effect's description and calls RefreshState, which the
 * popup calls again after any change. Buying goes through a confirmation prompt and a spend, with
 * a second spend offered from the not-enough flow. Applying a skin of another faction also
 * switches the faction and reloads the active scene. Once configured, non-Common skins play their
 * cast-spell clip at random intervals.
 */
using System;
using BravelandOnline;
using BravelandOnline.Core;
using FTRuntime;
using RalteNex;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShopSkinSlot : MonoBehaviour
{
    public SwfClip clip;
    public PPButtonBase applyButton;
    public PPSprite costIcon;
    public PPTextMesh costLabel;

    public PPOpacityController opacityController;
    public PPOpacityController costOpacity;
    public PPOpacityController effectOpacity;

    public PPTextMesh effectDescription;

    public PPTextMesh availableLabel;
    public PPTextMesh currentLabel;

    public Transform scaler;

    private SkinMetadata _skinMeta;
    private Skin _skin;
    private ShopSkinPopup _popup;
    private string _skinEffectDescritpion;

    private bool _changeFaction;

    private bool _isConfigured;

    /// <summary>
    /// _timer counts fixed-update time toward _interval, the wait before the next cast-spell clip.
    /// </summary>
    private float _timer;
    private float _interval;

    private SwfClipController _clipController;

    private void Awake()
    {
        _isConfigured = false;
    }

    /// <summary>
    /// Resets the button and all labels, then shows one state. If the skin is owned and selected in
    /// the player's current faction, it shows current and disables the button. If it is owned
    /// otherwise, it shows available. If it is not owned, it shows the price with a diamond or coin
    /// icon.
    /// </summary>
    public void RefreshState()
    {
        applyButton.Tap = OnApplyButtonTap;
        applyButton.IsEnabled = true;
        costOpacity.opacity = 0f;
        availableLabel.opacity = 0f;
        currentLabel.opacity = 0f;

        // A skin of another faction is never shown as current, because applying it also changes
        // faction.
        _changeFaction = GlobalSingleton<Player>.current.currentFaction.faction != _skinMeta.faction;

        if (_skinMeta != null)
        {
            if (GlobalSingleton<Player>.current.HasSkin(_skinMeta))
            {
                if (!_changeFaction && ((IPlayerProvider)GlobalSingleton<Player>.current).skinId == _skinMeta.className)
                {
                    currentLabel.opacity = 1f;
                    applyButton.IsEnabled = false;
                }
                else
                {
                    availableLabel.opacity = 1f;
                }
            }
            else
            {
                costOpacity.opacity = 1f;
                costIcon.Play(_skinMeta.cost.currency == GameCurrency.Diamonds ? "diamond" : "coin");
                costLabel.text = _skinMeta.cost.value.ToString();
            }
        }
    }

    public void Configure(SkinMetadata skin, ShopSkinPopup popup)
    {
        _timer = 0f;
        // The first cast-spell clip comes after 1 to 2 seconds; later ones come after 3 to 6.
        _interval = UnityEngine.Random.Range(1f, 2f);

        _clipController = clip.GetComponent<SwfClipController>();

        _skinMeta = skin;

        // Only the first effect is described; with no effects, the effect area is dimmed to half
        // opacity.
        if (_skinMeta.effects != null && _skinMeta.effects.Length > 0)
        {
            effectOpacity.opacity = 1f;
            _skinEffectDescritpion = _skinMeta.effects[0].GetDescription();
            effectDescription.text = _skinEffectDescritpion;
        }
        else
        {
            effectOpacity.opacity = 0.5f;
            effectDescription.text = string.Empty;
        }

        _skin = Skin.Find("battle", skin.className);
        _popup = popup;
        clip.clip = _skin.idleAnimation;

        // These two skins get their own display scale.
        if (skin.className == "DemonsCommon")
        {
            scaler.localScale = new Vector3(1.1f, 1.1f, scaler.localScale.z);
        }

        if (skin.className == "DemonsWhite")
        {
            scaler.localScale = new Vector3(0.85f, 0.85f, scaler.localScale.z);
        }

        RefreshState();

        _isConfigured = true;
    }

    /// <summary>
    /// Tapping the skin already in use does nothing. An owned skin is applied at once; an unowned
    /// one asks for confirmation, with the currency word declined for the price.
    /// </summary>
    private void OnApplyButtonTap(PPButtonBase b)
    {
        if (_skinMeta == null)
            return;
            
        if (GlobalSingleton<Player>.current.HasSkin(_skinMeta))
        {
            if (((IPlayerProvider)GlobalSingleton<Player>.current).skinId == _skinMeta.className)
            {
                return;
            }

            // The faction changes before the skin is set, and the active scene is reloaded only
            // after Save is called.
            if (_changeFaction)
            {
                GlobalSingleton<Player>.current.ChangeFaction(_skinMeta.faction);
            }
            GlobalSingleton<Player>.current.ChangeCurrentSkin(_skinMeta);
            GlobalSingleton<Player>.current.Save(false);

            if (_changeFaction)
            {
                Loader.LoadLevel(SceneManager.GetActiveScene().name);
            }

            if (_popup)
            {
                _popup.Refresh();
            }
        }
        else
        {
            int cost = _skinMeta.cost.value;

            PromptPopup.Create(
                string.Format(Localization.GetMessage("ShopSkinSlot.BuySkin"),
                    cost,
                    _skinMeta.cost.currency == GameCurrency.Diamonds
                        ? PPText.Decline(cost, Localization.GetMessage("NodeEventCooldownPopup.Diamond"), Localization.GetMessage("NodeEventCooldownPopup.DiamondGenitive"), Localization.GetMessage("NodeEventCooldownPopup.DiamondGenitivePlural"))
                        : PPText.Decline(cost, Localization.GetMessage("Common.Gold"), Localization.GetMessage("Common.GoldPlural"), Localization.GetMessage("Common.GoldGenitivePlural"))), 1f, 1f).onResult = p =>
                {
                    if (p.result == PromptPopupResult.Yes)
                    {
                        // When the spend fails, ShowNotEnough gets a callback that tries the spend
                        // once more and applies the skin only if that succeeds.
                        if (!GlobalSingleton<Player>.current.Spend(_skinMeta.cost, "Skin", _skinMeta.className))
                        {
                            _skinMeta.cost.ShowNotEnough(_skinMeta.className, () =>
                            {
                                if (GlobalSingleton<Player>.current.Spend(_skinMeta.cost, "Skin", _skinMeta.className))
                                {
                                    ApplySkin();
                                }
                            });
                        }
                        else
                        {
                            ApplySkin();
                        }
                    }
                };
        }
    }

    /// <summary>
    /// Adds the skin and logs the purchase, then follows the same faction, save and reload steps as
    /// applying an owned skin.
    /// </summary>
    private void ApplySkin()
    {
        GlobalSingleton<Player>.current.AddSkin(_skinMeta);
        _skinMeta.LogAction(GlobalSingleton<Player>.current);
        if (_changeFaction)
        {
            GlobalSingleton<Player>.current.ChangeFaction(_skinMeta.faction);
        }
        GlobalSingleton<Player>.current.ChangeCurrentSkin(_skinMeta);
        GlobalSingleton<Player>.current.Save(false);

        if (_changeFaction)
        {
            Loader.LoadLevel(SceneManager.GetActiveScene().name);
        }

        if (_popup)
        {
            _popup.Refresh();
        }
    }

    #region Rare Animation

    /// <summary>
    /// Common skins, and slots without a clip controller, never play the rare clip. The timer runs
    /// on fixed time; once it reaches the interval, it resets, picks a new 3 to 6 second wait and
    /// plays the cast-spell clip once.
    /// </summary>
    void FixedUpdate()
    {
        if (_isConfigured)
        {
            if (_skinMeta.className.Contains("Common") || _clipController == null)
                return;

            if (_timer < _interval)
            {
                _timer += Time.fixedDeltaTime;
                return;
            }

            _timer = 0;
            _interval = UnityEngine.Random.Range(3f, 6f);

            _clipController.loopMode = SwfClipController.LoopModes.Once;
            _clipController.clip.clip = _skin.castSpellAnimation;
            _clipController.Play(true);
        }
    }

    #endregion
}
