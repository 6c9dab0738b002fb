/*
 * Shows the creature-request entry in the clan resource list. It sets the text and rating gate
 * like ClansAskResourcesItem.Configure, but has no icon or resource data. A tap opens the separate
 * creature-request popup instead of sending a request itself. OnCreatureRequest fires before that
 * popup spawns, and the resource popup uses it to close itself.
 */
using BravelandOnline.Core;
using PPTech;
using System;
using UnityEngine;
using RalteNex;

/// <summary>
/// Информация и попап для получения существа от клана
/// </summary>
public class ClansAskResourcesCreature : ClansAskResourcesItem
{
    public BravelandOnline.ClansAskCreaturesPopup askCreaturesPopupPrototype;

    public Action OnCreatureRequest;

    /// <summary>
    /// Конфигурация ресурса
    /// </summary>
    /// <param name="amount">Сколько ресурсов</param>
    /// <param name="rating">Рейтинг, необходимый для запроса</param>
    /// <param name="fromMessageId"></param>
    public void ConfigureCreature(int amount, int rating, long fromMessageId)
    {
        _itemRating = rating;
        _fromMessageId = fromMessageId;
        _text.text = Localization.GetMessage("ClansAskResourcesItem.Ask") + amount.ToString();
        // Below the required rating, the count text is hidden, the needed rating is shown, and a
        // tap only shows a warning.
        if (Player.current.cache.rating < _itemRating)
        {
            _text.gameObject.SetActive(false);

            _rating.SetActive(true);
            _ratingText.text = _itemRating.ToString();
            _button.Tap = ButtonPressedNoRating;
        }
        else
        {
            _text.gameObject.SetActive(true);

            _rating.SetActive(false);
            _button.Tap = ButtonPressed;
        }
    }

    void ButtonPressedNoRating(PPButtonBase obj)
    {
        AlertPopup.Create(Localization.GetMessage("ClansAskResourcesItem.LowRating"));
    }

    void ButtonPressed(PPButtonBase obj)
    {
        if (OnCreatureRequest != null)
            OnCreatureRequest();

        var p = (BravelandOnline.ClansAskCreaturesPopup)Popup.Spawn(askCreaturesPopupPrototype);
        // The new popup takes over OnComplete, so the original caller's completion callback is run
        // from the creature popup.
        p.OnComplete = OnComplete;
    }
}
