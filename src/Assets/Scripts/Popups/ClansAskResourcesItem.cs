/*
 * Base list entry for asking the clan for a resource; the creature entries extend it. Configure
 * stores the request id, resource data, required rating and source message id. It then draws the
 * icon and the player's current stock, and picks a tap handler by comparing the player's rating
 * with the required one. A tap starts SendResourcesRequest, which polls the remote call each frame
 * and reports through OnComplete or OnFailed, both set by the owning popup.
 */
using PPTech;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using RalteNex;

/// <summary>
/// Объект в списке ресурсов
/// </summary>
public class ClansAskResourcesItem : MonoBehaviour
{
    [SerializeField]
    protected PPSprite _icon;

    [SerializeField]
    protected PPTextMesh _text;

    [SerializeField]
    protected PPTextMesh _amount;

    [SerializeField]
    protected GameObject _rating;

    [SerializeField]
    protected PPTextMesh _ratingText;

    [SerializeField]
    protected PPButtonBase _button;

    /// <summary>
    /// Set by the owning popup and null-checked before each call.
    /// </summary>
    public System.Action OnComplete;
    public System.Action<RemoteError> OnFailed;

    protected string _id;
    private BravelandOnline.Core.Tables.ItemResourceInfo _resourceInfo;
    protected int _itemRating;
    /// <summary>
    /// Passed unchanged to the server request call.
    /// </summary>
    protected long _fromMessageId;

    /// <summary>
    /// Конфигурация ресурса
    /// </summary>
    /// <param name="amount">Сколько ресурсов</param>
    /// <param name="id">id запроса</param>
    /// <param name="resourceInfo">Информация о ресурсе</param>
    /// <param name="rating">Рейтинг, необходимый для запроса</param>
    public void Configure(string id, BravelandOnline.Core.Tables.ItemResourceInfo resourceInfo, int amount, int rating, long fromMessageId)
    {
        _id = id;
        _resourceInfo = resourceInfo;
        _itemRating = rating;
        _fromMessageId = fromMessageId;

        _icon.startSprite = _resourceInfo.Icon;
        // Enlarges the table scale by 1.2 on both axes; for example, an iconScale of 0.5 becomes
        // 0.6.
        _icon.startScale = new Vector2(_resourceInfo.iconScale * 1.2f, _resourceInfo.iconScale * 1.2f);
        _text.text = Localization.GetMessage("ClansAskResourcesItem.Ask") + amount.ToString();
        // Shows the player's own stock, looked up with the request id.
        _amount.text = Player.current.GetItemResource(id).ToString();
        // A rating equal to the requirement is enough; only a lower rating blocks the request.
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
        StartCoroutine(SendResourcesRequest());
    }

    IEnumerator SendResourcesRequest()
    {
        LoadingPopup loader = LoadingPopup.Create(Localization.GetMessage("ClansAskResourcesItem.AskResource"), 0.1f);
        using (RemoteRequestSecure r = Remote.current.ClanSendResourceRequest(_id, _fromMessageId))
        {
            // Yields one frame at a time until the request leaves the Working state.
            while (r.status == RemoteRequestStatus.Working)
                yield return null;

            if (r.status == RemoteRequestStatus.Success)
            {
                // завершение
                AlertPopup.Create(Localization.GetMessage("ClansAskResourcesItem.YouAsk") + Localization.GetMessage("ItemResources." + _resourceInfo.Id + ".Title"));
                if (OnComplete != null)
                    OnComplete();
            }
            else
            {
                var error = r.error;
                if (OnFailed != null)
                    OnFailed(error);
            }
        }
        // Closed after the callbacks have run, for either outcome.
        loader.Close();
    }

}
