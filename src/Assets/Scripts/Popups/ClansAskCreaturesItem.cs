/*
 * Shows one creature slot in the clan creature-request grid and sends the request to the server
 * when tapped. Configure fills the slot from a creature and the cost the popup computed for it,
 * and disables the slot once the player already holds the creature's maximum. A tap checks that
 * cost against the clan points passed in, then starts SendCreatureRequest. That coroutine
 * recomputes the cost from _crConfig, which the owning popup assigns after Configure, waits on the
 * remote call, and reports through the OnComplete or OnFailed callbacks inherited from
 * ClansAskResourcesItem.
 */
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using PPTech;
using RalteNex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

/// <summary>
/// Объект в списке существ
/// </summary>
public class ClansAskCreaturesItem : ClansAskResourcesItem
{
    [SerializeField]
    public PPAutoHorizontalLayout horizontalLayout;

    [SerializeField]
    public GameObject maxLabel;

    [SerializeField]
    public PPSprite iconIron;

    [SerializeField]
    public PPSprite iconWood;

    private int _cost;
    private int _currentPoints;
    CreatureMetadata _creature;
    /// <summary>
    /// Cost rules per rareness, shared by reference with the owning popup; when null or empty, the
    /// cost passed to Configure is sent unchanged.
    /// </summary>
    [System.NonSerialized]
    public List<CreatureConfig> _crConfig;

    /// <summary>
    /// Конфигурация существа
    /// </summary>
    /// <param name="input">Информация о существе и стоимость его запроса</param>
    /// <param name="currentPoints">Текущее количество ресурсов</param>
    /// <param name="fromMessageId"></param>
    public void Configure(KeyValuePair<CreatureMetadata, int> input, int currentPoints, long fromMessageId)
    {
        // input.Value is the cost the popup computed; the slot shows it, and ButtonPressed
        // compares it with the points.
        _cost = input.Value;
        _creature = input.Key;
        _id = _creature.name;
        _currentPoints = currentPoints;
        _icon.ChangeBundle(_creature.iconSpriteBundle, _creature.iconSprite);
        _fromMessageId = fromMessageId;

        _button.Tap = ButtonPressed;
        var creature = Player.current.GetAvaliableUnit(_creature.name);
        // A creature the player does not own counts as zero, so the slot stays active unless
        // GetMaxCreatures returns zero or less.
        int amount = (creature != null) ? creature.amount : 0;
        if (amount >= _creature.GetMaxCreatures())
        {
            maxLabel.SetActive(true);
            _button.ShouldReceiveInput = false;
            _ratingText.text = string.Empty;
            iconWood.opacity = iconIron.opacity = 0;
        }
        else
        {
            maxLabel.SetActive(false);
            _button.ShouldReceiveInput = true;
            _ratingText.text = _cost.ToString();
            iconWood.opacity = iconIron.opacity = 1;
        }
        // Runs after the label and icons change, so the layout is recomputed for the new content.
        horizontalLayout.Layout();
    }

    private void ButtonPressed(PPButtonBase obj)
    {
        // Compares the displayed cost, not the value recomputed in SendCreatureRequest.
        if (_cost > _currentPoints)
        {
            // попап о недостаче очков
            AlertPopup.Create(Localization.GetMessage("ClansAskCreaturesItem.PointsLack"));
        }
        else
        {
            StartCoroutine(SendCreatureRequest());
        }
    }

    IEnumerator SendCreatureRequest()
    {
        LoadingPopup loader = LoadingPopup.Create(Localization.GetMessage("ClansAskCreaturesItem.AskingCreature"));
        int cost = _cost;
        if (_crConfig != null && _crConfig.Count > 0)
        {
            for (int i = 0; i < _crConfig.Count; i++)
            {
                // When several configs share the creature's rareness, the last match wins.
                // Example: a current cost of 250 with factor 0.3 gives ceil(75) = 75, which a
                // minimalPoints of 100 raises to 100.
                if (_creature.rareness == _crConfig[i].rareness)
                {
                    cost = Mathf.Max(_crConfig[i].minimalPoints, Mathf.CeilToInt(_creature.GetCurrentCost() * _crConfig[i].requestFactor));
                }
            }
        }
        using (RemoteRequestSecure r = Remote.current.ClanSendCreatureRequest(_id, cost, _fromMessageId))
        {
            while (r.status == RemoteRequestStatus.Working)
                yield return null;

            if (r.status == RemoteRequestStatus.Success)
            {
                // завершение
                AlertPopup.Create(Localization.GetMessage("ClansAskCreaturesItem.AskedCreature") + ":\n" +_creature.title.IfWhiteSpace(_creature.className));
                // The logged remaining points subtract the sent cost from the value given to
                // Configure, which is not refreshed here.
                Player.current.LogAction("askCreature", new JObject()
                {
                    {"id", _id},
                    {"cost", cost},
                    {"currentPoints", _currentPoints - cost}
                });
                Player.current.Save(false);
                if (OnComplete != null)
                    OnComplete();
            }
            else
            {
                var error = r.error;
                if (OnFailed != null)
                {
                    OnFailed(error);
                }
            }
        }
        // Runs after either outcome, once the request object has been disposed.
        loader.Close();
    }


}
