/*
 * Popup for asking the clan for a creature, reusing the resource popup's layout and handlers.
 * OnConfigure starts LoadCreatures, which fetches the clan's request settings and runs three steps
 * in order. PostConfigure reads the clan points, ConfigureCreatures builds the per-rareness cost
 * rules and the sorted list of creatures with their costs, and PopulateWithItems creates a fixed
 * grid of slots and fills it. The grid shows one page of ROWS times COLS creatures; the arrow
 * buttons change the page, and RefreshItems reconfigures every slot for it. Each slot reports back
 * to RequestCompleted or RequestFailed, which show an alert and close the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using PPTech;
using RalteNex;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    /// <summary>
    /// Окно клановых запросов существ
    /// </summary>
    public class ClansAskCreaturesPopup : ClansAskResourcesPopup
    {
        /// <summary>
        /// 3 rows of 5 give 15 slots per page.
        /// </summary>
        private const int ROWS = 3;
        private const int COLS = 5;

        public PPSpriteButton leftButton;
        public PPSpriteButton rightButton;

        /// <summary>
        /// Every requestable creature with its cost, in display order; each page is a slice of this
        /// list.
        /// </summary>
        List<KeyValuePair<CreatureMetadata, int>> _unitsAvailable;
        List<CreatureConfig> _crConfig;
        List<GameObject> _items;
        private int _currentPoints;
        private int _currentPage;


        protected override void OnConfigure()
        {
            _currentPage = 0;
            leftButton.Tap = LeftButtonTap;
            rightButton.Tap = RightButtonTap;
            _unitsAvailable = new List<KeyValuePair<CreatureMetadata, int>>();
            _crConfig = new List<CreatureConfig>();
            _items = new List<GameObject>();
            _closeButton.Tap = CloseHandler;
            _isLoadingItems = true;
            // PopulateWithItems fills only indexes 0 to ROWS-1.
            _verticalContainers = new GameObject[ROWS + 1];
            StartCoroutine(LoadCreatures());
        }

        /// <summary>
        /// Ignores the response and builds ROWS*COLS slots from _resourceItemPrototype, which
        /// RefreshItems expects to carry ClansAskCreaturesItem and AutoOpacityController. Slot i
        /// goes to row i / COLS, so slots 0 to 4 land in row 0 and slots 10 to 14 in row 2.
        /// </summary>
        protected override void PopulateWithItems(JObject input)
        {
            for (var i = 0; i < ROWS*COLS; i++)
            {
                var row = i/COLS;
                if (_verticalContainers[row] == null)
                {
                    _verticalContainers[row] = Instantiate(_horizontalContainer, _content);
                    _verticalContainers[row].SetActive(true);
                }

                var obj = Instantiate(_resourceItemPrototype, _verticalContainers[row].transform);
                obj.SetActive(true);
                _items.Add(obj);
            }
            RefreshItems();
        }

        protected override void RequestCompleted()
        {
            if (OnComplete != null)
                OnComplete();
            Close();
        }

        /// <summary>
        /// Adds a disabled code with its own alert and uses creature-specific texts; too_often is
        /// handled as in the base popup.
        /// </summary>
        protected override void RequestFailed(RemoteError error)
        {
            var defaultError = Localization.GetMessage("ClansAskCreaturesPopup.AskingCreatureError");
            var tryLater = Localization.GetMessage("ClansAskResourcesPopup.TryLater");
            var ask = Localization.GetMessage("ClansAskCreaturesPopup.AskingCreatureTime");
            if (error.code.Equals("disabled"))
            {
                AlertPopup.Create(Localization.GetMessage("ClansAskCreaturesPopup.ServiceUnavailable"));
            }
            else if (error.code.Equals("too_often"))
            {
                DateTime currentTime = error.extra.DateTimeUtc("currentTime", DateTime.MinValue);
                DateTime availableTime = error.extra.DateTimeUtc("availableTime", DateTime.MinValue);
                if (currentTime == DateTime.MinValue || availableTime == DateTime.MinValue)
                {
                    AlertPopup.Create(tryLater);
                }
                else
                {
                    var after = Utilities.MakeTime((int) (availableTime - currentTime).TotalSeconds);
                    AlertPopup.Create(string.Format(ask, after));
                }
            }
            else
            {
                AlertPopup.Create(defaultError);
            }
            Close();
        }


        IEnumerator LoadCreatures()
        {
            var loader = LoadingPopup.Create(Localization.GetMessage("ClansAskCreaturesPopup.LoadingCreature"), 0.1f);
            using (var r = Remote.current.GetAskCreaturesConfiguration())
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                if (r.status == RemoteRequestStatus.Success)
                {
                    // завершение
                    JObject result = r.result;
                    // The order matters: the points must be set before PopulateWithItems
                    // configures slots with them, and the creature list must exist before
                    // RefreshItems reads it.
                    PostConfigure(result["extra"]);
                    ConfigureCreatures(result.Array("data"));
                    PopulateWithItems(result);
                    _isLoadingItems = false;

                    loader.Close();
                }
                else
                {
                    var error = r.error;

                    loader.Close();
                    // Failure closes the popup through RequestFailed, with the loading flag still
                    // set.
                    RequestFailed(error);
                }
            }
        }

        private void ConfigureCreatures(JArray data)
        {
            // конфиг стоимостей существ
            for (int i = 0; i < data.Count; i++)
            {
                _crConfig.Add(new CreatureConfig()
                {
                    rareness = (CreatureRareness) Enum.Parse(typeof (CreatureRareness), data[i].String("rareness")),
                    requestFactor = data[i].Float("requestFactor", 1f),
                    minimalPoints = data[i].Int("minimalPoints", 100)
                });
            }
            //кандидаты на запрос
            List<CreatureMetadata> candidates = new List<CreatureMetadata>();
            // Only units that have metadata and are unlocked for the player become candidates.
            for (int i = 0; i < Player.current.unitsAvailable.Count; i++)
            {
                CreatureMetadata found = CreatureMetadata.Find(Player.current.unitsAvailable[i].name);
                if (found != null && found.CheckUnlockedForPlayer())
                {
                    candidates.Add(found);
                }
            }
            //формируем список запрашиваемых существ!(которые можно запросить)
            if (candidates != null && candidates.Count > 0)
            {
                Dictionary<CreatureFaction, int> factionsDict = new Dictionary<CreatureFaction, int>();
                for (int i = 0; i < Tables.Factions.Length; i++)
                {
                    // Maps each faction to its table index for sorting; a repeated faction id
                    // would make Add throw.
                    factionsDict.Add(Tables.Factions[i].Id,Tables.Factions[i].index);
                }
                // Sorts by faction index, then by factionOrder within a faction; a faction missing
                // from Tables.Factions throws in the lookup.
                candidates.Sort((a, b) => (a.faction == b.faction) ? a.factionOrder - b.factionOrder : factionsDict[a.faction] - factionsDict[b.faction]);
                for (int i = 0; i < candidates.Count; i++)
                {
                    // Each config matching the creature's rareness adds one entry, so a creature
                    // with no matching rareness is left out. Example: a cost of 1000 with factor
                    // 0.25 gives 250, which is above a minimum of 100 and is kept.
                    for (int j = 0; j < _crConfig.Count; j++)
                    {
                        CreatureMetadata creature = candidates[i];
                        if (creature.rareness == _crConfig[j].rareness)
                        {
                            int cost = Mathf.Max(_crConfig[j].minimalPoints, Mathf.CeilToInt(creature.GetCurrentCost() * _crConfig[j].requestFactor));
                            _unitsAvailable.Add(new KeyValuePair<CreatureMetadata, int>(creature, cost));

                        }
                    }
                }
            }
        }

        void RefreshItems()
        {
            leftButton.IsEnabled = _currentPage > 0;
            // The right button is enabled below the last page index. Example: 32 creatures give
            // ceil(32/15) = 3 pages, so it works on pages 0 and 1; with no creatures, ceil(0) - 1
            // = -1 disables it.
            rightButton.IsEnabled = _currentPage < Mathf.CeilToInt(_unitsAvailable.Count / (float) (ROWS*COLS)) - 1;
            // First list index for this page; for example, page 2 starts at 30.
            var i = _currentPage*ROWS*COLS;
            for (var j = 0; j < _items.Count; j++)
            {
                var item = _items[j].GetComponent<ClansAskCreaturesItem>();
                if (i >= _unitsAvailable.Count)
                {
                    // Slots past the end of the list are faded to zero opacity and are not
                    // reconfigured.
                    _items[j].GetComponent<AutoOpacityController>().opacity = 0;
                    continue;
                }
                _items[j].GetComponent<AutoOpacityController>().opacity = 1;
                item.Configure(_unitsAvailable[i++], _currentPoints, fromMessageId);
                // Set after Configure, since Configure does not read it; SendCreatureRequest uses
                // it to recompute the cost.
                item._crConfig = _crConfig;
                item.OnComplete = RequestCompleted;
                item.OnFailed = RequestFailed;
            }
        }

        private void RightButtonTap(PPButtonBase button)
        {
            _currentPage++;
            // Reconfigures all slots and both button states for the new page.
            RefreshItems();
        }

        private void LeftButtonTap(PPButtonBase button)
        {
            _currentPage--;
            RefreshItems();
        }

        void PostConfigure(JValue extra)
        {
            // With no extra object the points stay at 0, so every slot with a positive cost shows
            // the points-lack alert.
            if (extra == null) return;

            _currentPoints = extra.Int("donation", 0);
            _donation.text = _currentPoints.ToString();
        }
    }
}
