/*
 * Shows a clan-chat request for an item resource and lets players act on it: the requester
 * collects what was gathered, and others donate one unit at a time. Configure resolves the
 * resource in Tables, builds the text and picks OnTakePressed or OnGivePressed as the button
 * handler. Each handler builds an exchange operation and runs a coroutine on the parent Popup. The
 * coroutine reserves the operation with Remote, records it on Player, subscribes a
 * SaveResultHandler to SaveManager.OnStatusChanged, saves the player and waits. The handler finds
 * this operation in the save response, fires the matching success or failure callback and then
 * unsubscribes. ShowOperationError turns server error codes into localized alerts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;

using RalteNex;

public class ClansPopupChatMessageResources : ClansPopupChatMessageBase
{
    public Text descriptionText;
    public Button giveButton;
    public GameObject inactiveButton;
    public GameObject additionalText;
    public GameObject normalText;
    public Text giveButtonText;
    public Text amountGive;
    public Text amountRemain;
    public Text inactiveButtonText;

    /// <summary>
    /// Both icons are given the same resource sprite in Configure.
    /// </summary>
    public PPMaskableSprite resourceItemIcon;
    public PPMaskableSprite resourceItemIconButton;
    
    /// <summary>
    /// Invoked once the save finishes in either coroutine, whatever the save's outcome, but not
    /// when the reservation itself fails.
    /// </summary>
    public Action OnComplete;

    static string _authorColor = "<color=#4f4f4f>";
    static string _resNameColor = "<color=#0F7F12>";
    static string _resCountColor = "<color=#FC6621>";

    /// <summary>
    /// Set in Configure only after the resource is found; both coroutines and OnGivePressed rely on
    /// it.
    /// </summary>
    BravelandOnline.Core.Tables.ItemResourceInfo _resource;

    /// <summary>
    /// Localized once per Configure and reused by the press handlers and error paths.
    /// </summary>
    string _giveOpFailErrorString;
    string _takeOpFailErrorString;
    string _GiveMaxDonatedErrorString;

    /// <summary>
    /// Request id that both take and give operations target; _amount is the gathered count, which a
    /// take collects in full.
    /// </summary>
    long _id;
    int _amount;
    /// <summary>
    /// Dims the give button text in Configure and makes OnGivePressed alert instead of sending.
    /// </summary>
    bool _maxDonated;

    public void Configure(long id, string author, string resource, int resCount, int totalResCount, DateTime timeStampUtc, DateTime expireTime, DateTime now, bool self, bool maxDonated, int type)        
	{
        Configure(id, timeStampUtc, type, self);

        _giveOpFailErrorString = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.CantGive");
        _takeOpFailErrorString = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.CantCollect");
        _GiveMaxDonatedErrorString = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.SendMax");
        // The author name is cut to width 9 before being escaped into the ask sentence.
        author = Utilities.ScaleStringWidth(author, 9);
        int resourceIndex = BravelandOnline.Core.Tables.FindItemResourceIndex(resource);
        // An unknown resource hides the whole entry and returns before the button is set up.
        if (resourceIndex<0)
        {
            gameObject.SetActive(false);
            return;
        }


        _maxDonated = maxDonated;

        if(_maxDonated)
        {
            var c = giveButtonText.color;
            c.a = 0.5f;
            giveButtonText.color = c;
        }
        else
        {
            var c = giveButtonText.color;
            c.a = 1.0f;
            giveButtonText.color = c;
        }

        BravelandOnline.Core.Tables.ItemResourceInfo resourceInfo = BravelandOnline.Core.Tables.ItemResources[resourceIndex];
        _resource = resourceInfo;
        _id = id;
        _amount = resCount;

        string askSentence = string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.HeAsk"), _authorColor + ClansPopupChatMessageBase.Escape(author) + "</color> ");
        if (self)
        {
            // The self text takes the color opening and closing tags as separate arguments instead
            // of a colored name.
            askSentence = string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.YouAsk"), _authorColor, "</color>");
        }
        string resourceName = RalteNex.Localization.GetMessage("ItemResources." + resourceInfo.Id + ".Title");
        // The trailing newline puts the count-and-time line added below on its own line.
        descriptionText.text = askSentence + _resNameColor +resourceName + "</color>\n";

        resourceItemIcon.SetSprite(resourceInfo.Icon);
        resourceItemIconButton.SetSprite(resourceInfo.Icon);
        giveButton.onClick.RemoveAllListeners();

        // The requester's own entry: the button collects, the extra text is hidden and the main
        // text moves to y = -11; the button hides while nothing has been gathered.
        if (self)
        {
            giveButtonText.text = RalteNex.Localization.GetMessage("RewardItemConversionPopup.OKContentText0");
            giveButton.onClick.AddListener(OnTakePressed);
            additionalText.gameObject.SetActive(false);
            normalText.transform.localPosition = new Vector3(normalText.transform.localPosition.x, -11, normalText.transform.localPosition.z);
            giveButton.gameObject.SetActive(resCount < 1 ? false : true);            
            // A full request shows just the count in the name color; otherwise it shows
            // count/total, e.g. 3 of 5 gives "3/5". Remaining time is the whole seconds from now
            // to expireTime.
            if (resCount>= totalResCount)
            {
                descriptionText.text += string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.Collected3"), _resNameColor + resCount.ToString() + "</color>", Utilities.MakeTime((int)(expireTime - now).TotalSeconds));
            }
            else
            {
                descriptionText.text += string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.Collected3"), _resCountColor + resCount.ToString() + "</color>" + "/" + totalResCount.ToString(), Utilities.MakeTime((int)(expireTime - now).TotalSeconds));
            }
        }
        else
        {
            giveButtonText.text = inactiveButtonText.text = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.Give");
            amountGive.text = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.OneOf");
            // The player's own stock of this resource; OnItemResourcesChanged refreshes it while a
            // donation is in flight.
            amountRemain.text = Player.current.GetItemResource(resourceIndex).ToString();
            giveButton.onClick.AddListener(OnGivePressed);
            additionalText.gameObject.SetActive(true);
            // Another player's entry for a full request shows only the remaining time.
            if (resCount >= totalResCount)
            {
                descriptionText.text += string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.Complete2"), _resCountColor + Utilities.MakeTime((int)(expireTime - now).TotalSeconds) + "</color>");
            }
            else
            {                
                descriptionText.text += string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.Collected3"), _resCountColor + resCount.ToString() + "</color>" + "/" + totalResCount.ToString(), Utilities.MakeTime((int)(expireTime - now).TotalSeconds));
            }
        }

        ReconvertFont();

    }

    void OnTakePressed()
    {
        ItemResource gotResource = new ItemResource(_resource.Id, _amount);
        ResourceReceiveOperation operation = new ResourceReceiveOperation(_id, gotResource);
        // The coroutine belongs to the enclosing Popup, so it follows that component's lifetime
        // rather than this entry's.
        GetComponentInParent<Popup>().StartCoroutine(ResourceTakeCoroutine(operation));
    }

    void OnGivePressed()
    {
        // Blocked locally without contacting the server.
        if(_maxDonated)
        {
            AlertPopup.Create(_GiveMaxDonatedErrorString);
            return;
        }

        ItemResource gaveResource = new ItemResource(_resource.Id, 1);
        
        // Nonce is the count of 100-nanosecond ticks since the Unix epoch in UTC, e.g. one second
        // after the epoch gives 10,000,000.
        DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        long nonce = (DateTime.UtcNow - UnixEpoch).Ticks;
        
        ResourceSendOperation operation = new ResourceSendOperation(nonce, _id, gaveResource, 0);
        GetComponentInParent<Popup>().StartCoroutine(ResourceGiveCoroutine(operation));
    }

    /// <summary>
    /// Reserves the collect operation, records it, saves the player and reports the donors, with a
    /// loading popup shown throughout.
    /// </summary>
    private IEnumerator ResourceTakeCoroutine(ExchangeOperation operation)
	{
        LoadingPopup loader = LoadingPopup.Create(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.TakeAway"), 0.0f, 1.0f);

        // The using block disposes the request when the coroutine leaves it, including after
        // waiting on the save.
        using(RemoteRequestSecure request = Remote.current.ReserveExchangeOperation(operation.ToJson()))
		{
			// Polls once per frame until the request leaves the Working state.
			while(request.status == RemoteRequestStatus.Working)
			{
				yield return null;
			}

			if(request.status == RemoteRequestStatus.Success)
			{
                JObject r = request.result;

                // Prefers the server's copy of the operation and falls back to the local one when
                // the response lacks it.
                JObject receivedOperationJson = r.Object("exchangeOperation");
                ResourceReceiveOperation receivedOperation;
                if (receivedOperationJson != null)
                {
                    receivedOperation = new ResourceReceiveOperation(receivedOperationJson);
                }
                else
                {
                    receivedOperation = operation as ResourceReceiveOperation;
                }

                // Added before saving so the save carries it and SaveResultHandler can find it
                // with FindExchangeOperationByJson.
                Player.current.AddExchangeOperation(receivedOperation);

                // Builds the alert from the operation's "extra.donaters" list; gotCount stays -1
                // when there is no non-empty list.
                Action<JObject> successMessage = (operationJson) =>
                {
                    string donatersMessage = null;
                    int gotCount = -1;
                    if (operationJson != null)
                    {
                        JObject extraJson = operationJson.Object("extra");
                        if (extraJson != null)
                        {
                            JArray donaters = extraJson.Array("donaters");
                            if (donaters != null && donaters.Count > 0)
                            {
                                gotCount = donaters.Count;
                                foreach (JObject donator in donaters)
                                {
                                    string name = donator.String("name");

                                    // Names longer than 30 characters are cut to 27 and given
                                    // "...", so a 35-character name becomes 30 characters.
                                    if (name.Length > 30)
                                    {
                                        name = name.Remove(27) + "...";
                                    }

                                    int donated = donator.Int("donated");

                                    // donatersMessage starts null, which string concatenation
                                    // treats as empty, so the first entry reads "\nx2 Name" for 2
                                    // donated.
                                    donatersMessage += "\nx" + donated + " " + name;
                                }
                            }
                        }
                    }

                    string resourceId = receivedOperation.GetResourceItem().id;
                    string localizedResourceTitle = RalteNex.Localization.GetMessage("ItemResources." + resourceId + ".Title");
                    // The headline is wrapped at 35 before the donor lines are appended.
                    string alertMessage = PPText.WrapRich(string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.Got"), localizedResourceTitle), 35);
                    if (!string.IsNullOrEmpty(donatersMessage) && gotCount != -1)
                    {
                        alertMessage += ":";
                        alertMessage += donatersMessage;
                        // Beyond 6 donors the alert is stretched and its button moved down, e.g. 8
                        // donors gives a y scale of 1.28 and a shift of 34 units.
                        if (gotCount > 6)
                        {
                            AlertPopup p = AlertPopup.Create(alertMessage);
                            PPSprite spp = p.GetComponent<PPSprite>();
                            spp.startScale.y =1.0f+ (gotCount-6) * 0.14f;
                            PPSpriteButton ppb = p.GetComponentInChildren<PPSpriteButton>();
                           ppb.gameObject.transform.Translate(new Vector3(0, -((gotCount - 6)*17.0f), 0));
                        }
                        else
                        {
                            AlertPopup.Create(alertMessage);
                        }
                    }
                    else
                    {
                        AlertPopup.Create(alertMessage);
                    }            
                };

                Action genericFailMessage = () => { ShowGenericError(); };

                Action<string, JObject> opFailMessage = (code, extra) => { ShowOperationError(code, extra); };

                SaveResultHandler saveResultHandler = new SaveResultHandler(receivedOperation, successMessage, genericFailMessage, opFailMessage);
                // Subscribed before Save so the first status change is caught; the handler removes
                // itself once the save stops working.
                SaveManager.current.OnStatusChanged += saveResultHandler.OnSaveResult;

                ISaveManagerSaveResult save = SaveManager.current.Save(Player.current);
				
				// OnComplete and closing the loader wait for the save to finish, whether it
				// succeeded or not.
				while(!save.IsCompleted)
				{
					yield return null;
				}

                if (OnComplete != null) OnComplete();

                loader.Close();
            }
			else
			{
                // A failed reservation shows the generic collect error without looking at the
                // error code, unlike the give path.
                loader.Close();
                string message = _takeOpFailErrorString;
                AlertPopup.Create(message);
            }
		}
	}

    IEnumerator ResourceGiveCoroutine(ExchangeOperation operation)
    {
        // With none in stock, the buy popup opens and the coroutine ends before adding the
        // listener or sending anything.
        if (Player.current.GetItemResource(_resource.Id) < 1)
        {
            ItemResourcesBuyPopup.Spawn(BravelandOnline.Core.Tables.FindItemResourceIndex(_resource.Id));
            yield break;
        }

        // Keeps amountRemain current while the donation is processed; removed after the using
        // block ends.
        Player.current.onItemResourcesChanged.AddListener(OnItemResourcesChanged);

        LoadingPopup loader = LoadingPopup.Create(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.Sending"), 0.0f, 1.0f);

        using (RemoteRequestSecure request = Remote.current.ReserveExchangeOperation(operation.ToJson()))
        {
            while (request.status == RemoteRequestStatus.Working)
            {
                yield return null;
            }

            if (request.status == RemoteRequestStatus.Success)
            {
                JObject result = request.result;
                JObject receivedOperationJson = result.Object("exchangeOperation");
                ResourceSendOperation receivedOperation;

                if (receivedOperationJson != null)
                {
                    receivedOperation = new ResourceSendOperation(receivedOperationJson);
                }
                else
                {
                    receivedOperation = operation as ResourceSendOperation;
                }

                Player.current.AddExchangeOperation(receivedOperation);

                Action<JObject> successMessage = (operationJson) =>
                {

                    // The gold reward is read from the received operation, which is the server's
                    // copy when the response includes one.
                    string alertMessage = string.Format(RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.RewardForResource"), RalteNex.Localization.GetMessage("ItemResources." + _resource.Id + ".Title"), receivedOperation._goldReward);
                    AlertPopup.Create(alertMessage);
                };

                Action genericFailMessage = ShowGenericError;
                Action<string, JObject> opFailMessage = (code, extra) => { ShowOperationError(code, extra); };
                SaveResultHandler saveResultHandler = new SaveResultHandler(receivedOperation, successMessage, genericFailMessage, opFailMessage);
                SaveManager.current.OnStatusChanged += saveResultHandler.OnSaveResult;
                ISaveManagerSaveResult save = SaveManager.current.Save(Player.current);

                while (!save.IsCompleted)
                {
                    yield return null;
                }

                if (OnComplete != null)
                {
                    OnComplete();
                }

                loader.Close();
            }
            else
            {
                // A failed reservation is routed through ShowOperationError, so server codes such
                // as "max_donated" get their own alerts.
                RemoteError error = request.error;
                loader.Close();
                ShowOperationError(error.code, error.extra);

            }
        }

        Player.current.onItemResourcesChanged.RemoveListener(OnItemResourcesChanged);

    }

    /// <summary>
    /// Maps a server error code to an alert; unknown codes fall back to the cached give error.
    /// </summary>
    void ShowOperationError(string code, JObject extra)
    {
        if (code.Equals("request_completed"))
        {
            string message = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.Complete");
            AlertPopup.Create(message);

        }
        else if (code.Equals("limit_reached"))
        {                        
            // Missing times default to DateTime.MinValue, which ShowTimeLimitAlert treats as
            // unknown and answers with a general message.
            DateTime currentTime = extra.DateTimeUtc("currentTime", DateTime.MinValue);
            DateTime availableTime = extra.DateTimeUtc("availableTime", DateTime.MinValue);
            string concreteMessage = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.SendAfter");
            ShowTimeLimitAlert(currentTime, availableTime, concreteMessage);
        }
        else if (code.Equals("max_donated"))
        {
            string message = _GiveMaxDonatedErrorString;
            AlertPopup.Create(message);
        }
        else if (code.Equals("too_often"))
        {
            DateTime currentTime = extra.DateTimeUtc("currentTime", DateTime.MinValue);
            DateTime availableTime = extra.DateTimeUtc("availableTime", DateTime.MinValue);
            string concreteMessage = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.AskAfter");
            ShowTimeLimitAlert(currentTime, availableTime, concreteMessage);
        }
        else 
        {
            string message = _giveOpFailErrorString;
            AlertPopup.Create(message);
        }
    }

    /// <summary>
    /// Shows the remaining wait, e.g. current 10:00:00 and available 10:05:00 passes 300 seconds to
    /// MakeTime; a missing time gives the general "try later" text.
    /// </summary>
    void ShowTimeLimitAlert(DateTime currentTime, DateTime availableTime, string concreteMessage)
    {
        string generalMessage = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.TryLater");
        if (currentTime == DateTime.MinValue || availableTime == DateTime.MinValue)
        {
            AlertPopup.Create(generalMessage);
        }
        else
        {
            string remainingTime = Utilities.MakeTime((int)(availableTime - currentTime).TotalSeconds);
            string message = string.Format(concreteMessage, remainingTime);
            AlertPopup.Create(message);
        }
    }

    void ShowGenericError()
    {
        string message = RalteNex.Localization.GetMessage("ClansPopupChatMessageResources.CantComplete");
        AlertPopup.Create(message);
    }

    /// <summary>
    /// Bridges one save to one operation's callbacks; several handlers may be subscribed at once,
    /// and each reacts only to its own operation.
    /// </summary>
    private class SaveResultHandler
    {
        ExchangeOperation _exchangeOperation;
        Action<JObject> _successCallback;
        Action _genericFailCallback;
        Action<string, JObject> _operationFailCallback;

        public SaveResultHandler(ExchangeOperation operation, Action<JObject> successCallback, Action genericFailCallback, Action<string, JObject> operationFailCallback)
        {
            _exchangeOperation = operation;
            _successCallback = successCallback;
            _genericFailCallback = genericFailCallback;
            _operationFailCallback = operationFailCallback;
        }

        public void OnSaveResult(RemoteRequestSecure request)
        {
            // Interim statuses are ignored and the handler stays subscribed.
            if (request.status == RemoteRequestStatus.Working)
            {
                return;
            }
            if (request.status == RemoteRequestStatus.Success)
            {
                JObject result = request.result;
                // Each listed operation is resolved through the Player's records and compared with
                // this handler's operation; the success callback runs only on a match.
                JArray successedOperationJsons = result.Array("exchangeOperations");
                if (successedOperationJsons != null)
                {
                    foreach (var anyJson in successedOperationJsons)
                    {
                        JObject operationJson = anyJson as JObject;
                        if (operationJson == null)
                        {
                            // Entries that are not JSON objects are logged and skipped.
                            Debug.LogError("expected object but received " + (anyJson != null ? anyJson.ToJson() : "null"));
                            continue;
                        }

                        ExchangeOperation operation = Player.current.FindExchangeOperationByJson(operationJson);
                        if (operation != null && operation.Equals(_exchangeOperation))
                        {
                            _successCallback?.Invoke(operationJson);
                        }
                    }
                }
            }
            else if (request.status == RemoteRequestStatus.Error)
            {
                // Only "exchange_failed" carries per-operation codes; any other error fires the
                // generic callback. If this operation is not among the failed ones, no callback
                // runs.
                if (request.error.code == "exchange_failed")
                {
                    JObject extra = request.error.extra;
                    JArray failedOperationJsons = extra.Array("failedOperations");

                    if (failedOperationJsons != null && failedOperationJsons.Count > 0 && _operationFailCallback != null)
                    {
                        foreach (var anyJson in failedOperationJsons)
                        {
                            ExchangeOperation op = Player.current.FindExchangeOperationByJson(anyJson as JObject);
                            if (op != null && op.Equals(_exchangeOperation))
                            {
                                string code = anyJson.String("code");
                                JObject operationExtra = anyJson.Object("extra");
                                _operationFailCallback?.Invoke(code, operationExtra);
                            }
                        }
                    }
                }
                else
                {
                    _genericFailCallback?.Invoke();
                }
            }

            // Unsubscribes after any finished status, so each handler reacts to exactly one
            // completed save.
            SaveManager.current.OnStatusChanged -= OnSaveResult;
        }
    }

    /// <summary>
    /// Shows the stock of whichever resource changed, looked up by that resource's id.
    /// </summary>
    private void OnItemResourcesChanged(Player player, ItemResource itemResource)
    {
        int resourceIndex = BravelandOnline.Core.Tables.FindItemResourceIndex(itemResource.id);
        amountRemain.text = Player.current.GetItemResource(resourceIndex).ToString();
    }
}
