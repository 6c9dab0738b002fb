/*
 * Shows the pre-battle screen for a raid boss fight: it asks the server for the battle, fills
 * seven enemy slots and limits the total level of the player's first three units. OnConfigure
 * starts LoadBattleConfiguration. On success that runs BattlePreConfigure, then the base
 * OnConfigure, then PreparePopup, in that order. On a cant_create or cant_connect error it goes
 * through TryCooldown, which offers to pay diamonds, and then ResetCooldown, which reserves and
 * saves an exchange operation before configuring the same way or opening a BossSelectionPopup.
 * When connected is set, as Spawn does, the enemy names come from the army given to Spawn rather
 * than from the server reply.
 */
using System;
using System.Collections;

using RalteNex;

using UnityEngine;

using LitJson;

using BravelandOnline.Core;

namespace BravelandOnline
{
    public class RaidbossBattleStartPopup : DuelStartPopup
    {
        /// <summary>
        /// Number of enemy slots. The server army must have exactly this many entries, both name
        /// arrays are this size, and the slot loops need at least this many children under
        /// enemyUnitContainer.
        /// </summary>
        private const int N_ENEMY_UNITS = 7;
        /// <summary>
        /// How many leading slots of the current page CheckArmyStars adds up.
        /// </summary>
        private const int N_FIRST_UNITS = 3;

        /// <summary>
        /// Highest allowed total level of those leading units; a sum equal to it still passes.
        /// </summary>
        private const int STARS_LIMIT = 9;

        /// <summary>
        /// Юниты противника.
        /// </summary>
        public BattleStartUnit enemyUnitPrototype;

        public BossSelectionPopup bossSelectionPopupPrototype;
        /// <summary>
        /// Юниты противника.
        /// </summary>
        private string[] _enemyUnitName;

        public PPTextMesh goldFactor;
        public Transform attackTextTransform;
        public Transform enemyUnitContainer;
        public Action OnComplete;

        /// <summary>
        /// Unit names for the enemy slots: a copy of the array given to Spawn when connected,
        /// otherwise rebuilt in BattlePreConfigure from the server's army.
        /// </summary>
        [NonSerialized]
        public string[] army;
        /// <summary>
        /// Set by Spawn and cleared by OnPreConfigure. It is sent to GetRaidbossBattle and makes
        /// BattlePreConfigure take names from army instead of from the reply.
        /// </summary>
        [NonSerialized]
        public bool connected;
        /// <summary>
        /// Has an effect only together with connected: then PreparePopup lays out army through
        /// PreparePopupStory and empties the gold text.
        /// </summary>
        [NonSerialized]
        public bool isStoryBattle;
        /// <summary>
        /// Passed unchanged to GetRaidbossBattle; this class never assigns it.
        /// </summary>
        [NonSerialized]
        public BossComplexity complexity;
        /// <summary>
        /// When non-null, a successful cooldown reset ends by opening a BossSelectionPopup with
        /// this config instead of configuring the battle.
        /// </summary>
        [NonSerialized]
        public JObject selectionConfig;

        /// <summary>
        /// Becomes true once the battle has been configured; CheckLoading returns its inverse.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Reward multiplier from the server, 1 when the key is missing; PreparePopup shows it as a
        /// percent.
        /// </summary>
        private float _goldFactor;

        protected override void Awake()
        {
            base.Awake();
            backgroundSprite = null;
        }

        protected override bool CheckLoading()
        {
            return !_isLoading;
        }

        /// <summary>
        /// Clears all three flags, so a popup not made through Spawn loads a non-connected,
        /// non-story battle.
        /// </summary>
        protected override void OnPreConfigure()
        {
            connected = false;
            isStoryBattle = false;
            _isLoading = false;
        }

        /// <summary>
        /// base.OnConfigure is not called here. It runs only after BattlePreConfigure has filled
        /// the enemy names, either in LoadBattleConfiguration or in ResetCooldown.
        /// </summary>
        protected override void OnConfigure()
        {
            StartCoroutine(LoadBattleConfiguration());
        }

        public static RaidbossBattleStartPopup Spawn(string[] army, bool isStoryBattle)
        {
            // The cast requires the prefab's Popup component to be this class.
            var popup = (RaidbossBattleStartPopup) Popup.Spawn(Resources.Load<Popup>("Prefabs/RaidbossBattleStartPopup"));

            // Copies into a new array, so later changes to the caller's array do not reach the
            // popup.
            popup.army = new string[army.Length];
            for (int i = 0; i < army.Length; ++i)
                popup.army[i] = army[i];
            popup.connected = true;
            popup.isStoryBattle = isStoryBattle;

            return popup;
        }

        private IEnumerator LoadBattleConfiguration()
        {
            var loader = LoadingPopup.Create(String.Format("{0}...", Localization.GetMessage("RaidbossBattleStartPopup.Loading")), 0.1f, 1f);

            // The using block disposes the request on normal completion and on yield break alike.
            using (var r = Remote.current.GetRaidbossBattle(connected, isStoryBattle, complexity))
            {
                // Polls once per frame until the request leaves the Working state.
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                loader.Close();

                if (r.status == RemoteRequestStatus.Success)
                {
                    var result = r.result;
                    // Enemy names are read from the army array inside the reply's data object.
                    var data = result["data"].Array("army");
                    _goldFactor = result.Float("goldFactor", 1f);

                    // A missing army, or one without exactly seven entries, aborts with an alert
                    // unless the reply sets ignoreArmy; in that case setup continues with whatever
                    // data holds.
                    if (data == null || data.Count != N_ENEMY_UNITS)
                        if (!result.Bool("ignoreArmy"))
                        {
                            Close();
                            AlertPopup.Create(Localization.GetMessage("RaidbossBattleStartPopup.CantStartBattle"));
                            yield break;
                        }

                    // Order matters: names first, then base configuration, then the enemy slots,
                    // then the flag CheckLoading watches.
                    BattlePreConfigure(data);
                    base.OnConfigure();
                    PreparePopup();
                    _isLoading = true;
                }
                else
                {
                    var error = r.error;
                    // Both times default to DateTime.MinValue when absent, and the check below
                    // treats that as an unusable reply.
                    var currentTime = error.extra.DateTimeUtc("currentTime", DateTime.MinValue);
                    var availableTime = error.extra.DateTimeUtc("availableTime", DateTime.MinValue);
                    // Remaining cooldown; for example, an availableTime 25 minutes after
                    // currentTime gives 1500 seconds.
                    var seconds = (float) (availableTime - currentTime).TotalSeconds;
                    var timeRemains = Utilities.MakeTime((int) seconds);

                    if (currentTime == DateTime.MinValue || availableTime == DateTime.MinValue)
                    {
                        AlertPopup.Create(Localization.GetMessage("RaidbossBattleStartPopup.CantStartBattle"));
                        Close();
                    }
                    else

                        if (error.code.Equals("cant_create"))
                            yield return StartCoroutine(TryCooldown(error.extra["data"].Array("army"),
                                                                    error.extra.Float("goldFactor", 1f),
                                                                    timeRemains, seconds, true));
                        else
                            if (error.code.Equals("cant_connect"))
                                yield return StartCoroutine(TryCooldown(error.extra["data"].Array("army"),
                                                                        error.extra.Float("goldFactor", 1f),
                                                                        timeRemains, seconds, false));
                    else
                    {
                        AlertPopup.Create(Localization.GetMessage("RaidbossBattleStartPopup.CantStartBattle"));
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Validates the army from the error and shows the price of skipping the cooldown. If the
        /// player agrees and can pay, it hands off to ResetCooldown; every other outcome closes the
        /// popup.
        /// </summary>
        private IEnumerator TryCooldown(JArray armyJson, float goldFactor, string timeRemains, float seconds, bool isCreate)
        {
            if (armyJson == null || armyJson.Count != N_ENEMY_UNITS)
            {
                Close();
                AlertPopup.Create(Localization.GetMessage("RaidbossBattleStartPopup.CantStartBattle"));
                yield break;
            }

            _goldFactor = goldFactor;

            // Uses the restart text for cant_create and the reconnect text for cant_connect, each
            // filled with the formatted remaining time.
            var template = String.Format((isCreate) ? Localization.GetMessage("RaidbossBattleStartPopup.Restart") : Localization.GetMessage("RaidbossBattleStartPopup.Reconnect"), timeRemains);
            // Rounds up, so a partial block still costs a full diamond. For example, 1500 seconds
            // is 25 minutes; at 10 minutes per diamond that is 2.5, charged as 3.
            int cost = Mathf.CeilToInt(seconds / 60f / Player.current.cache.vars.raidbossCooldownMinutesPerDiamond);
            string msg = template + "\n" + String.Format(Localization.GetMessage("HeroItemsEnchantPopupButton.SpeedUp"),
                                                          cost, PPText.Decline(cost, Localization.GetMessage("Common.Diamond"),
                                                                                       Localization.GetMessage("Common.DiamondGenitive"),
                                                                                       Localization.GetMessage("Common.DiamondGenitivePlural"))
                                                                             );

            var prompt = PromptPopup.Create(-1f, msg);

            yield return prompt.WaitForResult();

            if (prompt.result == PromptPopupResult.Yes)
            {
                // Only checks the balance; the cost itself is passed on to the exchange operation
                // in ResetCooldown.
                if (!Player.current.Check(new GameCost(GameCurrency.Diamonds, cost)))
                {
                    DiamondShopPopup.ShowNotEnough();
                    Close();
                }
                else
                    yield return StartCoroutine(ResetCooldown(armyJson, (int) seconds, cost, isCreate));
            }
            else
                Close();
        }

        /// <summary>
        /// Records whether saving the exchange operation succeeded. Only OnOperationSuccess sets
        /// success, so any other outcome leaves it false.
        /// </summary>
        private class SaveResultHandler : ExchangeOperationSaveHandler
        {
            public bool success;

            public SaveResultHandler(ExchangeOperation op) : base(op)
            {
                success = false;
            }

            protected override void OnOperationSuccess(RemoteRequestSecure request, JObject obj)
            {
                success = true;
            }
        }

        /// <summary>
        /// Reserves a RaidbossCooldownOperation on the server, adds it to the player and saves. It
        /// then either opens boss selection or configures the battle from armyJson.
        /// </summary>
        public IEnumerator ResetCooldown(JArray armyJson, int cooldown, int cost, bool isCreate)
        {
            var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"), 0f, 1f);
            var operation = new RaidbossCooldownOperation(ExchangeOperation.GetTimestamp(), cooldown, cost, isCreate);

            using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                // On a failed reservation only the loader closes; this popup stays open and
                // nothing is added to the player.
                if (r.status != RemoteRequestStatus.Success)
                {
                    if (r.error.CheckOffline())
                        AlertPopup.Create(Localization.GetMessage("UnitRefill.NoConnection"));
                    else
                        AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
                    loader.Close();
                    yield break;
                }

                var receivedOperationJson = r.result.Object("exchangeOperation");
                // When the server returns its own operation, that copy replaces the locally built
                // one before it is added and saved.
                if (receivedOperationJson != null)
                    operation = new RaidbossCooldownOperation(receivedOperationJson);
            }

            Player.current.AddExchangeOperation(operation);

            SaveResultHandler handler = new SaveResultHandler(operation);
            // The handler is subscribed before Save starts, so it sees the status changes of this
            // save.
            SaveManager.current.OnStatusChanged += handler.StatusChangedHandler;

            var save = SaveManager.current.Save(Player.current, false);
            while (!save.IsCompleted)
                yield return null;

            loader.Close();

            // Success with a selectionConfig calls OnComplete, opens BossSelectionPopup with the
            // same callback and closes this popup. Success without one configures the battle as
            // LoadBattleConfiguration does, and a failed save closes the popup.
            if (handler.success && selectionConfig != null)
            {
                if (OnComplete != null)
                    OnComplete();

                var selectionScreen = (BossSelectionPopup) Popup.Spawn(bossSelectionPopupPrototype);
                selectionScreen.OnComplete = OnComplete;
                selectionScreen.Refresh(selectionConfig);

                Close();
            }
            else
                if (handler.success)
                {
                    BattlePreConfigure(armyJson);
                    base.OnConfigure();
                    PreparePopup();
                    _isLoading = true;

                    if (OnComplete != null)
                        OnComplete();
                }
                else
                    Close();
        }

        private void PreparePopup()
        {
            if (isStoryBattle && connected)
                PreparePopupStory();
            else
            {
                // For example, a gold factor of 1.25 shows as 125.
                goldFactor.text = String.Format(Localization.GetMessage("ChallengeHeroBattleStartPopup.GoldPercent"),
                                                Mathf.RoundToInt(_goldFactor * 100f));
                transform.localPosition = new Vector3(transform.localPosition.x, 0f, transform.localPosition.z);

                for (int i = 0; i < N_ENEMY_UNITS; i++)
                {
                    // Enemy i goes under container child i and keeps the prefab's own z.
                    var unit = Instantiate(enemyUnitPrototype, enemyUnitContainer.GetChild(i));
                    unit.transform.localPosition = new Vector3(0, 0, unit.transform.localPosition.z);
                    // Links each unit's opacity to this popup's controller.
                    unit.opacityController.opacityController = opacityController;
                    unit.Set(CreatureMetadata.Find(_enemyUnitName[i]), 1, false);
                }
            }
        }

        private void PreparePopupStory()
        {
            goldFactor.text = String.Empty;
            attackTextTransform.localPosition = new Vector3(attackTextTransform.localPosition.x, 0f, attackTextTransform.localPosition.z);
            transform.localPosition = new Vector3(transform.localPosition.x, 0f, transform.localPosition.z);

            // All seven slots are first created empty, so any slot the army does not fill stays
            // blank.
            var units = new BattleStartUnit[N_ENEMY_UNITS];
            for (int j = 0; j < units.Length; j++)
            {
                units[j] = Instantiate(enemyUnitPrototype, enemyUnitContainer.GetChild(j));
                units[j].transform.localPosition = new Vector3(0, 0, units[j].transform.localPosition.z);
                units[j].opacityController.opacityController = opacityController;
                units[j].Set(null, 1, false);
            }
            
            for (int i = 0; i < army.Length; i++)
            {
                // Tables.UnitPlacement is indexed by army size minus one, then by unit index, and
                // gives the slot for that unit; a three-unit army reads row 2. The army must be
                // non-empty.
                var placement = Tables.UnitPlacement[army.Length - 1][i];
                units[placement].Set(CreatureMetadata.Find(army[i]), 1, false);
            }
        }

        /// <summary>
        /// When connected, fills the seven-slot _enemyUnitName from army and ignores armyJson.
        /// Otherwise it rebuilds both army and _enemyUnitName from armyJson. Slots past the
        /// supplied names stay null, and more than seven names would not fit.
        /// </summary>
        private void BattlePreConfigure(JArray armyJson)
        {
            if (connected)
            {
                _enemyUnitName = new string[N_ENEMY_UNITS];
                for (int i = 0; i < army.Length; i++)
                    _enemyUnitName[i] = army[i];
            }
            else
            {
                _enemyUnitName = new string[N_ENEMY_UNITS];
                army = new string[N_ENEMY_UNITS];
                for (int i = 0; i < armyJson.Count; ++i)
                {
                    _enemyUnitName[i] = armyJson[i].ToString();
                    army[i] = armyJson[i].ToString();
                }
            }
        }

        /// <summary>
        /// Sums the creature levels of the first three slots on the current page, counting empty
        /// slots as 0. Levels 3, 3 and 3 pass at 9, while 4, 3 and 3 fail at 10.
        /// </summary>
        protected override bool CheckArmyStars()
        {
            int sum = 0;
            for (int i = 0; i < N_FIRST_UNITS; ++i)
            {
                var unit = _units[_currentPage][i];
                if (unit != null && unit.creature != null)
                    sum += unit.creature.level;
            }
            return sum <= STARS_LIMIT;
        }
    }
}
