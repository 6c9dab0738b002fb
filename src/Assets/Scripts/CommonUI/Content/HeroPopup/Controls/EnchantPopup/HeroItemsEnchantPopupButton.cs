/*
 * Drives one enchant option, diamonds or gold, inside the enchant popup. Configure stores the
 * server offer: chance, cost, cooldown flags, price per minute and remaining cooldown. Refresh
 * then switches between ready and timeout looks based on GetCooldown, the largest of the slot
 * timer, the optional global cooldown and the server cooldown. A timer coroutine ticks every frame
 * and calls Refresh when the mode flips. A tap runs ProcessCoroutine, which either offers a paid
 * cooldown reset or reserves an exchange operation on the server, records it on the player and
 * saves, then reopens the parent popup or refreshes.
 */
using System;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class HeroItemsEnchantPopupButton : MonoBehaviour
{
    public PPSpriteButton button;
    public PPTextMesh chanceLabel;
    public BravelandOnline.CostGroup costGroup;
    public PPOpacityController costOpacityController;
    public BravelandOnline.TimerGroup timerGroup;
    public PPOpacityController timerOpacityController;

    public PPTextMesh disabledLabel;

    /// <summary>
    /// Refresh does nothing until Configure has run, so an unconfigured button keeps whatever state
    /// it was last given.
    /// </summary>
    bool _isConfigured;
    BravelandOnline.Core.PlayerItemData _item;
    /// <summary>
    /// Holds the running timer; null means none is running, which stops SetReady and SetTimeout
    /// from starting a second copy.
    /// </summary>
    IEnumerator _timerCoroutine;
    HeroItemsEnchantPopup _parent;

    /// <summary>
    /// Records which look is shown, so the timer can detect when the cooldown state no longer
    /// matches it.
    /// </summary>
    bool _timeoutMode;
    bool _considerGlobalTime;
    int _pricePerMinute;
    /// <summary>
    /// Seconds left as sent by the server, counted down locally by the timer coroutine.
    /// </summary>
    float _currentServerCooldown;

    public string slot { get; private set; }
    public float chance { get; private set; }
    public BravelandOnline.Core.GameCost cost { get; private set; }

    public void Configure(HeroItemsEnchantPopup parent, string name, BravelandOnline.Core.PlayerItemData item, JObject data, BravelandOnline.Core.GameCost cost)
    {
        chance = data.Float("chance");
        this.cost = cost;

        _item = item;
        slot = name;
        _parent = parent;
        _isConfigured = true;
        _considerGlobalTime = data.Bool("considerGlobalTime");
        _pricePerMinute = data.Int("pricePerMinute");
        _currentServerCooldown = data.Float("currentCooldown");
        Refresh();
    }

    public void Refresh()
    {
        if (!_isConfigured) return;

        if (GetCooldown() > 0f)
        {
            SetTimeout();
        }
        else
        {
            SetReady();
        }
    }

    void SetReady()
    {
        _timeoutMode = false;
        // The chance is shown in orange below 1 and in the positive color at 1 or above.
        chanceLabel.text = string.Format("{0} <color=#{1}>{2}</color>", 
            Localization.GetMessage("HeroItemsEnchantPopupButton.Chance1"), 
            (chance < 1f ? CommonUI.current.orangeColor : CommonUI.current.positiveColor).ToHex(), 
            Utilities.ChanceToString(chance));

        button.IsEnabled = true;
        costGroup.Set(cost);
        if (_timerCoroutine == null)
        {
            StartCoroutine(_timerCoroutine = TimerCoroutine());
        }

        costOpacityController.opacity = 1f;
        timerOpacityController.opacity = 0f;
        chanceLabel.opacity = 1f;
        disabledLabel.opacity = 0f;
    }

    void SetTimeout()
    {
        _timeoutMode = true;
        // During a cooldown the button stays tappable only when a per-minute diamond price exists,
        // so the player can pay to skip the wait.
        var enabled = _pricePerMinute > 0;
        button.IsEnabled = enabled;
        // The placeholders are reordered so the color wraps the whole text; gray marks a cooldown
        // that cannot be skipped.
        chanceLabel.text = string.Format("<color=#{1}>{0} {2}</color>", 
            Localization.GetMessage("HeroItemsEnchantPopupButton.Chance1"), 
            (enabled ? (chance < 1f ? CommonUI.current.orangeColor : CommonUI.current.positiveColor).ToHex() : Color.gray.ToHex()), 
            Utilities.ChanceToString(chance));

        if (_timerCoroutine == null)
        {
            StartCoroutine(_timerCoroutine = TimerCoroutine());
        }

        costOpacityController.opacity = 0f;
        timerOpacityController.opacity = 1f;
        disabledLabel.opacity = 0f;
    }

    /// <summary>
    /// Used when the offer is missing or invalid; stopping the timer keeps it from later calling
    /// Refresh and re-enabling the button.
    /// </summary>
    public void SetDisabled()
    {
        chanceLabel.text = string.Empty;
        button.IsEnabled = false;
        if (_timerCoroutine != null)
        {
            StopCoroutine(_timerCoroutine);
            _timerCoroutine = null;
        }

        costOpacityController.opacity = 0f;
        timerOpacityController.opacity = 0f;
        disabledLabel.opacity = 1f;
    }

    /// <summary>
    /// Takes the maximum of the three sources; for example, a slot timer of 30, a considered global
    /// cooldown of 120 and a server cooldown of 0 give 120 seconds.
    /// </summary>
    float GetCooldown()
    {
        var value = 0f;

        BravelandOnline.Core.PlayerItemEnchantData enchant;
        if (_item.GetEnchant(slot, out enchant))
        {
            value = Mathf.Max(value, enchant.timeLeft);
        }

        float globalCooldown;
        long cooldownTimestamp;
        if (_considerGlobalTime && Player.current.GetItemsEnchantCooldown(out globalCooldown, out cooldownTimestamp))
        {
            value = Mathf.Max(value, globalCooldown);
        }

        if (_currentServerCooldown > 0f)
        {
            value = Mathf.Max(value, _currentServerCooldown);
        }

        return value;
    }

    IEnumerator TimerCoroutine()
    {
        while (true)
        {
            if (_currentServerCooldown > 0f)
            {
                // Unscaled time keeps the countdown at real-time speed regardless of
                // Time.timeScale.
                _currentServerCooldown -= Time.unscaledDeltaTime;
                if (_currentServerCooldown <= 0f) 
                {
                    _currentServerCooldown = 0f;
                }
            }

            var cooldown = GetCooldown();
            // The loop ends when the cooldown state no longer matches the shown mode, such as a
            // timeout reaching zero or a cooldown appearing while ready. Clearing _timerCoroutine
            // before Refresh lets the new mode start a fresh timer.
            if (_timeoutMode != cooldown > 0f) break;
            if (_timeoutMode)
            {
                // Rounded up, so 0.2 seconds left displays as 1.
                timerGroup.Set(Mathf.CeilToInt(cooldown));
            }
            yield return null;
        }
        _timerCoroutine = null;
        Refresh();
    }

    /// <summary>
    /// Runs on tap: during a cooldown it offers a diamond reset if a price exists, otherwise it
    /// goes straight to the enchant request.
    /// </summary>
    public IEnumerator ProcessCoroutine()
    {
        var cooldown = GetCooldown();
        if (cooldown > 0f)
        {
            if (_pricePerMinute <= 0)
            {
                AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.Unavailable"));
                yield break;
            }

            var seconds = Mathf.CeilToInt(cooldown);
            // Partial minutes are charged in full: 61.3 seconds becomes 62, then (62 + 59) / 60 =
            // 2 minutes, and at 5 per minute the cost is 10.
            var minutes = Mathf.Max(1, (seconds + 59) / 60);
            var cost = minutes * _pricePerMinute;
            // PPText.Decline picks the diamond word form that fits the number.
            var popup = PromptPopup.Create(string.Format(Localization.GetMessage("HeroItemsEnchantPopupButton.SpeedUp"), cost, PPText.Decline(cost, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))), 1f, 1f);

            yield return popup.WaitForResult();

            if (popup.result == PromptPopupResult.Yes)
            {
                yield return StartCoroutine(ResetCoroutine(cost, seconds));
            }
            yield break;
        }

        yield return StartCoroutine(EnchantCoroutine());
    }

    IEnumerator EnchantCoroutine()
    {
        // A local funds check runs before anything is sent; the not-enough prompt can restart the
        // whole process.
        if (!Player.current.Check(this.cost))
        {
            this.cost.ShowNotEnough("Enchant", () => StartCoroutine(ProcessCoroutine()));
            yield break;
        }

        var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"));
        // The operation carries a timestamp, the item class, current level, this slot and the
        // offered cost.
        var operation = new BravelandOnline.Core.EnchantItemOperation(BravelandOnline.Core.ExchangeOperation.GetTimestamp(), _item.item.className, _item.level, slot, this.cost);
        using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
        {
            while (r.status == RemoteRequestStatus.Working)
            {
                yield return null;
            }

            if (r.status != RemoteRequestStatus.Success)
            {
                // The server can refuse with a cooldown code plus remaining time and price; those
                // server values, not the local ones, price the reset offer.
                if (r.error.code == "cooldown")
                {
                    var cooldown = r.error.extra.Float("cooldown");
                    var price = r.error.extra.Int("pricePerMinute");
                    if (cooldown > 0f && price > 0)
                    {
                        var seconds = Mathf.CeilToInt(cooldown);
                        var minutes = Mathf.Max(1, (seconds + 59) / 60);
                        var cost = minutes * price;
                        var popup = PromptPopup.Create(string.Format(Localization.GetMessage("HeroItemsEnchantPopupButton.WillAvailableSpeed"), Utilities.MakeTime(seconds), cost, PPText.Decline(cost, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))), 1f, 1f);

                        yield return popup.WaitForResult();
                        loader.Close();

                        if (popup.result == PromptPopupResult.Yes)
                        {
                            yield return StartCoroutine(ResetCoroutine(cost, seconds));
                        }                        
                        yield break;
                    }
                }

                // All other failures, and cooldown refusals without a payable price, end here.
                ShowOperationError(r.error.code, r.error.extra);

                loader.Close();
                yield break;
            }

            var receivedOperationJson = r.result.Object("exchangeOperation");
            if (receivedOperationJson != null)
            {
                // When the server returns its own operation, it replaces the local one, so the
                // cost check and saved record use the server's values.
                operation = new BravelandOnline.Core.EnchantItemOperation(receivedOperationJson);
            }

            // Funds are checked again because the server's operation may carry a different cost.
            if (!Player.current.Check(operation.cost))
            {
                this.cost.ShowNotEnough("Enchant", () => StartCoroutine(ProcessCoroutine()));
                loader.Close();
                yield break;
            }

            // The operation is added to the player before saving. The handler subscribes to the
            // save manager's status events to report the outcome.
            Player.current.AddExchangeOperation(operation);
            var handler = new SaveResultHandler(operation);
            SaveManager.current.OnStatusChanged += handler.StatusChangedHandler;
            var save = BravelandOnline.Core.SaveManager.current.Save(Player.current);
            while (!save.IsCompleted)
                yield return null;

            // One extra frame passes after the save finishes before the loader closes.
            yield return null;
            loader.Close();

            // Uses Unity's object test on _parent: a live parent is reopened to show the new
            // level, and otherwise this button just refreshes.
            if (_parent)
            {
                _parent.Reopen();
            }
            else
            {
                Refresh();
            }
        }
    }

    /// <summary>
    /// Pays diamonds to clear the slot cooldown; the rounded seconds and the price travel with the
    /// operation, and the reservation, save and reopen steps follow the same pattern as
    /// EnchantCoroutine.
    /// </summary>
    IEnumerator ResetCoroutine(int cost, int seconds)
    {
        if (Player.current.diamonds < cost)
        {
            DiamondShopPopup.ShowNotEnough();
            yield break;
        }

        var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"));
        var operation = new BravelandOnline.Core.EnchantItemCooldownOperation(BravelandOnline.Core.ExchangeOperation.GetTimestamp(), _item.item.className, _item.level, slot, seconds, cost);
        using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
        {
            while (r.status == RemoteRequestStatus.Working)
            {
                yield return null;
            }

            if (r.status != RemoteRequestStatus.Success)
            {
                ShowOperationError(r.error.code, r.error.extra);
                loader.Close();
                yield break;
            }

            var receivedOperationJson = r.result.Object("exchangeOperation");
            if (receivedOperationJson != null)
            {
                operation = new BravelandOnline.Core.EnchantItemCooldownOperation(receivedOperationJson);
            }
            
            Player.current.AddExchangeOperation(operation);
            var handler = new SaveResultHandler(operation);
            SaveManager.current.OnStatusChanged += handler.StatusChangedHandler;
            var save = BravelandOnline.Core.SaveManager.current.Save(Player.current);
            while (!save.IsCompleted)
                yield return null;

            yield return null;
            loader.Close();

            if (_parent)
            {
                _parent.Reopen();
            }
            else
            {
                Refresh();
            }
        }
    }

    /// <summary>
    /// Static so the nested save handler can use it. A cooldown error shows the remaining time
    /// rounded up, offline codes get the network message, and anything else gets a generic error.
    /// </summary>
    static void ShowOperationError(string code, JObject extra)
    {
        if (code == "cooldown")
        {
            var cooldown = extra.Float("cooldown");
            AlertPopup.Create(string.Format(Localization.GetMessage("HeroItemsEnchantPopupButton.WillAvailable"), Utilities.MakeTime(Mathf.CeilToInt(cooldown))));
        }
        else if (RemoteError.CheckOffline(code))
        {
            AlertPopup.Create(Localization.GetMessage("RecoverEmailPasswordPopup.NetworkNotReachable"));
        }
        else
        {
            AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
        }
    }

    /// <summary>
    /// Reports save results for one operation: failures reuse ShowOperationError, and success stays
    /// null until a success result stores the server's "success" flag.
    /// </summary>
    class SaveResultHandler: BravelandOnline.Core.ExchangeOperationSaveHandler
    {
        public bool? success;

        public SaveResultHandler(BravelandOnline.Core.ExchangeOperation op):
            base(op)
        {

        }

        protected override void OnRequestFailure(BravelandOnline.Core.RemoteRequestSecure request)
        {
            // A request failure without an error object shows nothing.
            if (request.error != null) 
            {
                ShowOperationError(request.error.code, request.error.extra);
            }
        }

        protected override void OnOperationFailure(BravelandOnline.Core.RemoteRequestSecure request, string code, JObject extra)
        {
            ShowOperationError(code, extra);
        }

        protected override void OnOperationSuccess(BravelandOnline.Core.RemoteRequestSecure request, JObject obj)
        {
            success = obj.Bool("success");
        }
    }
}
