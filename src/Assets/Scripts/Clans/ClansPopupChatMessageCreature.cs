/*
 * A chat entry for a clan creature request. Configure shows who asked, which creature, progress
 * and time left, and wires the button. For the requester, the button takes the collected amount
 * through a ClanCreatureReceiveOperation. For other members, it donates one creature through a
 * ClanCreatureSendOperation. Each press runs a coroutine on the parent Popup that reserves the
 * operation remotely, adds the resulting operation to the player, subscribes a one-shot
 * SaveResultHandler to SaveManager status changes, and saves the player. The handler picks its own
 * operation out of the save result to show success or a mapped error, and OnComplete runs once the
 * save task ends.
 */
using RalteNex;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using Localization = RalteNex.Localization;
using BravelandOnline.Core;

public class ClansPopupChatMessageCreature : ClansPopupChatMessageBase
{
    /// <summary>
    /// Rich-text colour prefixes, each closed by "&lt;/color&gt;" where used.
    /// </summary>
    private static string _authorColor = "<color=#4f4f4f>";
    private static string _creatureNameColor = "<color=#0F7F12>";
    private static string _creatureCountColor = "<color=#FC6621>";

    public Text descriptionText;
    public Button giveButton;
    public GameObject inactiveButton;
    public GameObject additionalText;
    public GameObject normalText;
    public Text giveButtonText;
    public Text amountGive;
    public Text inactiveButtonText;
    public PPMaskableSprite[] creatureItemIcon;
    public Action OnComplete;
    /// <summary>
    /// Captured by Configure for the button handlers, which run later with no arguments.
    /// </summary>
    private CreatureMetadata _creature;
    private string _takeOpFailErrorString;
    private string _GiveMaxDonatedErrorString;
    private long _id;
    private int _amount;
    private bool _maxDonated;
    public void Configure(long id, string author, string creature, int creatureCount, int totalCreatureCount, DateTime timeStampUtc, 
        DateTime expireTime, DateTime now, bool self, bool maxDonated, int type)
    {
        // Base state is stored even when the creature is unknown and the view is then hidden.
        Configure(id, timeStampUtc,  type, self);

        _takeOpFailErrorString = RalteNex.Localization.GetMessage("ClansPopupChatMessageCreature.CantGet");
        _GiveMaxDonatedErrorString = RalteNex.Localization.GetMessage("ClansPopupChatMessageCreature.MaxLimit");
        author = Utilities.ScaleStringWidth(author, 9);

        var creatureMetadata = CreatureMetadata.Find(creature);
        // An unknown creature name hides the whole message and returns before any field, text or
        // listener is set.
        if (creatureMetadata == null)
        {
            gameObject.SetActive(false);
            return;
        }

        _maxDonated = maxDonated;
        // maxDonated only dims the button text to half alpha. The button stays clickable, and
        // OnGivePressed shows the limit alert instead of sending.
        if (_maxDonated)
        {
            var colorOff = giveButtonText.color;
            colorOff.a = 0.5f;
            giveButtonText.color = colorOff;
        }
        else
        {
            var colorOff = giveButtonText.color;
            colorOff.a = 1.0f;
            giveButtonText.color = colorOff;
        }

        _creature = creatureMetadata;
        _id = id;
        _amount = creatureCount;
        // HeAsk receives the author wrapped in grey as one argument. The self version below passes
        // the opening and closing colour tags as two separate arguments instead.
        var textDescriptionMessage = string.Format(Localization.GetMessage("ClansPopupChatMessageResources.HeAsk"), _authorColor + Escape(author) + "</color> ");
        if (self)
        {
            textDescriptionMessage = string.Format(Localization.GetMessage("ClansPopupChatMessageResources.YouAsk"), _authorColor, "</color>");
        }

        // A blank title falls back to the class name. The same fallback is used in the success
        // alerts.
        var creatureTitle = creatureMetadata.title.IfWhiteSpace(creatureMetadata.className);
        descriptionText.text = textDescriptionMessage + _creatureNameColor + creatureTitle + "</color>\n";

        // Only icons whose sprite bundle matches the creature's get its sprite; the others are
        // hidden. Hidden icons are not reactivated here.
        for (var i = 0; i < creatureItemIcon.Length; i++)
        {
            if (creatureItemIcon[i].spriteBundle == creatureMetadata.iconSpriteBundle)
            {
                creatureItemIcon[i].SetSprite(creatureMetadata.iconSprite);
            }
            else
            {
                creatureItemIcon[i].gameObject.SetActive(false);
            }
        }

        // Clears earlier listeners so reconfiguring a reused view doesn't stack handlers.
        giveButton.onClick.RemoveAllListeners();

        if (self)
        {
            giveButtonText.text = RalteNex.Localization.GetMessage("RewardItemConversionPopup.OKContentText0");
            giveButton.onClick.AddListener(OnTakePressed);
            additionalText.gameObject.SetActive(false);
            // With the additional text hidden, the main text is moved to y = -11; x and z are
            // kept.
            normalText.transform.localPosition = new Vector3(normalText.transform.localPosition.x, -11f, normalText.transform.localPosition.z);
            // The take button appears only when at least one creature has been collected.
            giveButton.gameObject.SetActive(creatureCount >= 1);
            
            // A filled request shows the count alone in green. A partial one shows the count in
            // orange over the total, for example "3/5". The time left is expireTime minus now, in
            // whole seconds.
            if (creatureCount >= totalCreatureCount) {
                descriptionText.text += string.Format(
                        Localization.GetMessage("ClansPopupChatMessageResources.Collected3"),
                        _creatureNameColor + creatureCount.ToString() + "</color>",
                        Utilities.MakeTime((int)(expireTime - now).TotalSeconds)
                    );
            }
            else {
                descriptionText.text += string.Format(
                        Localization.GetMessage("ClansPopupChatMessageResources.Collected3"),
                        _creatureCountColor + creatureCount.ToString() + "</color>/" + totalCreatureCount.ToString(),
                        Utilities.MakeTime((int)(expireTime - now).TotalSeconds)
                    );
            }
        }
        else
        {
            inactiveButtonText.text = giveButtonText.text = Localization.GetMessage("ClansPopupChatMessageResources.Give");

            // Shows how many of this creature the player owns, or 0 when the player has none.
            var creatureAvailableData = BravelandOnline.Core.Player.current.GetAvaliableUnit(creatureMetadata.name);
            var amountAvailableData = creatureAvailableData != null ? creatureAvailableData.amount : 0;
            amountGive.text = Localization.GetMessage("ClansPopupChatMessageResources.OneOf") + " " + amountAvailableData.ToString();
            
            giveButton.onClick.AddListener(OnGivePressed);
            additionalText.gameObject.SetActive(true);
            
            // For donors, a completed request shows only the remaining time, with no count.
            if (creatureCount >= totalCreatureCount) {
                descriptionText.text += string.Format(
                        Localization.GetMessage("ClansPopupChatMessageResources.Complete2"),
                        _creatureCountColor + Utilities.MakeTime((int)(expireTime - now).TotalSeconds) + "</color>"
                    );
            }
            else {
                descriptionText.text += string.Format(
                        Localization.GetMessage("ClansPopupChatMessageResources.Collected3"),
                        _creatureCountColor + creatureCount.ToString() + "</color>/" + totalCreatureCount.ToString(),
                        Utilities.MakeTime((int)(expireTime - now).TotalSeconds)
                    );
            }
        }

        ReconvertFont();
    }

    private void OnTakePressed()
    {
        // Takes the amount captured at Configure time, not a freshly read count.
        var operation = new ClanCreatureReceiveOperation(_id, _creature, _amount);
        GetComponentInParent<Popup>().StartCoroutine(CreatureTakeCoroutine(operation));
    }

    private void OnGivePressed()
    {
        if (_maxDonated)
        {
            // Reuses the same alert the server's "max_donated" code produces, without contacting
            // the server.
            AlertPopup.Create(_GiveMaxDonatedErrorString);
            return;
        }
        
        var dateEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Ticks since the Unix epoch, in 100-nanosecond units; one second after the epoch is
        // 10,000,000. The value is passed as the first argument of the send operation.
        var timeEpochNow = (System.DateTime.UtcNow - dateEpoch).Ticks;

        // A donation always sends exactly one creature.
        var operation = new ClanCreatureSendOperation(timeEpochNow, _id, _creature, 1, 0);
        GetComponentInParent<Popup>().StartCoroutine(CreatureGiveCoroutine(operation));
    }

    private IEnumerator CreatureTakeCoroutine(ExchangeOperation operation)
    {
        var loader = BravelandOnline.LoadingPopup.Create(Localization.GetMessage("ClansPopupChatMessageCreature.TakingCreature"), 0f, 1f);
        
        // The request is disposed when the using block ends. It is polled once per frame while it
        // is still Working.
        using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
        {
            while (r.status == RemoteRequestStatus.Working)
            {
                yield return null;
            }

            if (r.status == RemoteRequestStatus.Success)
            {
                var result = r.result;

                // Prefers the operation the server returns. Without one, the locally built
                // operation is reused through a cast.
                var receivedOperationJson = r.result.Object("exchangeOperation");
                ClanCreatureReceiveOperation receivedOperation;
                if (receivedOperationJson != null) {
                    receivedOperation = new ClanCreatureReceiveOperation(receivedOperationJson);
                } else {
                    receivedOperation = operation as ClanCreatureReceiveOperation;
                }

                // The operation is added to the player before saving, so the save carries it.
                Player.current.AddExchangeOperation(receivedOperation);

                // Success alert. Each donor adds a line "\nx{amount} {name}". Names longer than 30
                // characters are cut to 27 plus "...". textDonators starts as null, and appending
                // to it concatenates as if it were empty.
                Action<JObject> successMessage = operationJson =>
                {
                    var textDonators = null as string;
                    var countDonators = -1;
                    if (operationJson != null)
                    {
                        var extraJson = operationJson.Object("extra");
                        if (extraJson != null)
                        {
                            var donatorsJson = extraJson.Array("donaters");
                            if (donatorsJson != null && donatorsJson.Count > 0)
                            {
                                countDonators = donatorsJson.Count;
                                foreach (JObject donator in donatorsJson)
                                {
                                    var name = donator.String("name");
                                    if (name.Length > 30) {
                                        name = name.Remove(27) + "...";
                                    }
                                    var amount = donator.Int("donated");
                                    textDonators += "\nx" + amount + " " + name;
                                }
                            }
                        }
                    }

                    // The base "got" text is wrapped by PPText.WrapRich with 35 as its width
                    // argument.
                    var textMessage = PPText.WrapRich(string.Format(Localization.GetMessage("ClansPopupChatMessageResources.Got"), _creature.title.IfWhiteSpace(_creature.className)), 35);
                    if (string.IsNullOrEmpty(textDonators) == false && countDonators != -1)
                    {
                        textMessage += ":";
                        textMessage += textDonators;
                        // Beyond six donors the alert grows. Its y scale becomes 1 + (n - 6) ×
                        // 0.14 and its button moves down (n - 6) × 17. For example, 8 donors give
                        // a scale of 1.28 and a shift of 34.
                        if (countDonators > 6)
                        {
                            var alertPopup = AlertPopup.Create(textMessage);
                            var spriteComponent = alertPopup.GetComponent<PPSprite>();
                            spriteComponent.startScale = new Vector3(spriteComponent.startScale.x, 1f + ((countDonators - 6) * 0.14f));
                            var textComponent = alertPopup.GetComponentInChildren<PPSpriteButton>();
                            textComponent.gameObject.transform.Translate(new Vector3(0, -((countDonators - 6) * 17), 0));
                        }
                        else
                        {
                            AlertPopup.Create(textMessage);
                        }
                    }
                    else
                    {
                        AlertPopup.Create(textMessage);
                    }
                };

                Action genericFailMessage = () =>
                {
                    ShowGenericError();
                };

                Action<string, JObject> opFailMessage = (code, extra) =>
                {
                    ShowOperationError(code, extra);
                };

                // The handler is subscribed before Save so it sees the save's status changes. It
                // removes itself once the status leaves Working.
                GlobalSingleton<SaveManager>.current.OnStatusChanged += new SaveResultHandler(receivedOperation, successMessage, genericFailMessage, opFailMessage).OnSaveResult;
                var save = GlobalSingleton<SaveManager>.current.Save(Player.current, false);
                // Waits for the save task, whatever its outcome, before firing OnComplete and
                // closing the loader.
                while (!save.IsCompleted)
                {
                    yield return null;
                }

                if(OnComplete != null) OnComplete();

                loader.Close();
            }
            else
            {
                var error = r.error;
                loader.Close();
                
                // A failed take reservation shows one fixed message whatever the error code,
                // unlike the give path, which maps codes.
                AlertPopup.Create(_takeOpFailErrorString);
            }
        }
    }

    private IEnumerator CreatureGiveCoroutine(ExchangeOperation operation)
    {
        var loader = BravelandOnline.LoadingPopup.Create(Localization.GetMessage("ClansPopupChatMessageCreature.SendingCreature"), 0f, 1f);
        
        using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
        {
            while (r.status == RemoteRequestStatus.Working)
            {
                yield return null;
            }

            if (r.status == RemoteRequestStatus.Success)
            {
                ClanCreatureSendOperation receivedOperation;
                var receivedOperationJson = r.result.Object("exchangeOperation");
                if (receivedOperationJson != null) {
                    receivedOperation = new ClanCreatureSendOperation(receivedOperationJson);
                } else {
                    receivedOperation = operation as ClanCreatureSendOperation;
                }
                Player.current.AddExchangeOperation(receivedOperation);

                Action<JObject> successMessage = operationJson =>
                {
                    // The gold reward shown comes from the operation kept after reservation, which
                    // is the server's copy when one was returned.
                    AlertPopup.Create(string.Format(Localization.GetMessage("ClansPopupChatMessageCreature.YourSendAndGet"), _creature.title.IfWhiteSpace(_creature.className), receivedOperation._goldReward.ToString()));
                };

                Action genericFailMessage = () =>
                {
                    ShowGenericError();
                };

                Action<string, JObject> opFailMessage = (code, extra) =>
                {
                    ShowOperationError(code, extra);
                };

                GlobalSingleton<SaveManager>.current.OnStatusChanged += new SaveResultHandler(receivedOperation, successMessage, genericFailMessage, opFailMessage).OnSaveResult;
                var save = GlobalSingleton<SaveManager>.current.Save(Player.current, false);
                while (!save.IsCompleted)
                {
                    yield return null;
                }

                if(OnComplete != null) OnComplete();

                loader.Close();
            }
            else
            {
                var error = r.error;
                loader.Close();
                // A failed give reservation maps the server error code through ShowOperationError.
                ShowOperationError(error.code, error.extra);
            }
        }
    }

    private void ShowOperationError(string code, JObject extra)
    {
        // Maps server codes to alerts. "limit_reached" and "too_often" read currentTime and
        // availableTime from extra, defaulting to DateTime.MinValue. Unknown codes get a general
        // operation error.
        if (code.Equals("request_completed"))
        {
            AlertPopup.Create(Localization.GetMessage("ClansPopupChatMessageCreature.TakingFinish"));
        }
        else if (code.Equals("limit_reached"))
        {
            var currentTime = extra.DateTimeUtc("currentTime", DateTime.MinValue);
            var availableTime = extra.DateTimeUtc("availableTime", DateTime.MinValue);
            var concreteMessage = Localization.GetMessage("ClansPopupChatMessageCreature.SendTimeout");
            ShowTimeLimitAlert(currentTime, availableTime, concreteMessage);
        }
        else if (code.Equals("max_donated"))
        {
            AlertPopup.Create(_GiveMaxDonatedErrorString);
        }
        else if (code.Equals("too_often"))
        {
            var currentTime = extra.DateTimeUtc("currentTime", DateTime.MinValue);
            var availableTime = extra.DateTimeUtc("availableTime", DateTime.MinValue);
            var concreteMessage = Localization.GetMessage("ClansPopupChatMessageCreature.AskTimeout");
            ShowTimeLimitAlert(currentTime, availableTime, concreteMessage);
        }
        else
        {
            AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
        }
    }

    private void ShowTimeLimitAlert(DateTime currentTime, DateTime availableTime, string concreteMessage)
    {
        var simpleMessage = Localization.GetMessage("ClansPopupChatMessageResources.TryLater");
        
        // If either time is missing, a plain "try later" message is shown. Otherwise the wait is
        // availableTime minus currentTime; for example, 10:05 minus 10:00 is 300 seconds,
        // formatted with MakeTime.
        if (currentTime == DateTime.MinValue || availableTime == DateTime.MinValue)
        {
            AlertPopup.Create(simpleMessage);
        }
        else
        {
            var getInterval = Utilities.MakeTime((int)(availableTime - currentTime).TotalSeconds);
            AlertPopup.Create(string.Format(concreteMessage, getInterval));
        }
    }

    private void ShowGenericError()
    {
        AlertPopup.Create(Localization.GetMessage("ClansPopupChatMessageResources.CantComplete"));
    }

    /// <summary>
    /// Binds one exchange operation to its success and failure callbacks for a single save. A new
    /// instance is created per press.
    /// </summary>
    private class SaveResultHandler
    {
        private ExchangeOperation _exchangeOperation;
        private Action<JObject> _successCallback;
        private Action _genericFailCallback;
        private Action<string, JObject> _operationFailCallback;

        public SaveResultHandler(ExchangeOperation operation, Action<JObject> successCallback, Action genericFailCallback, Action<string, JObject> operationFailCallback)
        {
            _exchangeOperation = operation;
            _successCallback = successCallback;
            _genericFailCallback = genericFailCallback;
            _operationFailCallback = operationFailCallback;
        }

        public void OnSaveResult(RemoteRequestSecure request)
        {
            // Working updates are ignored, and the handler stays subscribed until a final status
            // arrives.
            if (request.status == RemoteRequestStatus.Working)
            {
                return;
            }

            if (request.status == RemoteRequestStatus.Success)
            {
                var result = request.result;
                // On success, each returned operation is resolved through the player, and the
                // success callback runs for every one that equals this handler's operation. If
                // none match, nothing is shown. Entries that are not objects are logged and
                // skipped.
                var exchangeOperationsJson = result.Array("exchangeOperations");
                if (exchangeOperationsJson != null)
                {
                    foreach (JValue operationValue in exchangeOperationsJson)
                    {
                        var operationJson = operationValue as JObject;
                        if (operationJson == null)
                        {
                            Debug.LogError("expected object but received " + (operationValue != null ? operationValue.ToJson() : "null"));
                            continue;
                        }

                        var operation = Player.current.FindExchangeOperationByJson(operationJson);
                        if (operation != null && operation.Equals(_exchangeOperation))
                        {
                            if (_successCallback != null)
                            {
                                _successCallback(operationJson);
                            }
                        }
                    }
                }
            }
            else if (request.status == RemoteRequestStatus.Error)
            {
                // On "exchange_failed", the failed operations are searched for this handler's
                // operation, and its own code and extra are passed on. Any other error code
                // triggers the generic failure callback.
                if (request.error.code == "exchange_failed")
                {
                    var extra = request.error.extra;
                    var failedOperationsArr = extra.Array("failedOperations");
                    if (failedOperationsArr != null && failedOperationsArr.Count > 0 && _operationFailCallback != null)
                    {
                        foreach (JObject opJson in failedOperationsArr)
                        {
                            var operation = Player.current.FindExchangeOperationByJson(opJson);
                            if (operation != null && operation.Equals(_exchangeOperation))
                            {
                                var code = opJson.String("code");
                                var failedExtra = opJson.Object("extra");
                                if (_operationFailCallback != null)
                                {
                                    _operationFailCallback(code, failedExtra);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (_genericFailCallback != null)
                    {
                        _genericFailCallback();
                    }
                }
            }

            // Unsubscribes after any non-Working status, whether success, error or another state,
            // so each handler reacts to at most one finished save.
            GlobalSingleton<SaveManager>.current.OnStatusChanged -= OnSaveResult;
        }
    }

    private void OnDestroy()
    {
        
    }
}
