/*
 * Popup listing the clan requests the player can make, built from a server response. OnConfigure
 * starts LoadResourcesItems, which fetches the available items, places each in one of four row
 * containers through PopulateWithItems, and shows the clan donation value. CheckLoading reports
 * true until that load succeeds. Resource entries report back to RequestCompleted and
 * RequestFailed, which show the outcome and close the popup. The creature entry instead closes
 * this popup and hands OnComplete to the creature popup it opens. Subclasses override
 * PopulateWithItems and both handlers but reuse the fields set up here.
 */
using PPTech;
using UnityEngine;
using LitJson;
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using System;
using RalteNex;

/// <summary>
/// Окно клановых запросов
/// </summary>
namespace BravelandOnline
{

    public class ClansAskResourcesPopup : Popup
    {
        [SerializeField]
        protected PPButtonBase _closeButton;

        [SerializeField]
        protected GameObject _resourceItemPrototype;

        [SerializeField]
        protected GameObject _creatureItemPrototype;

        [SerializeField]
        protected GameObject _horizontalContainer;

        [SerializeField]
        protected Transform _content;

        [SerializeField]
        protected PPTextMesh _donation;

        /// <summary>
        /// One horizontal container per row, created on first use; here the indexes run from 0 to
        /// 3.
        /// </summary>
        protected GameObject[] _verticalContainers;

        public Action OnComplete;
        public Action OnCreatureRequest;

        public long fromMessageId;

        protected long donation;
        /// <summary>
        /// The resId marking the entry that opens the creature popup instead of requesting a
        /// resource.
        /// </summary>
        private const string CREATURE_REQUEST = "creature_request";

        protected bool _isLoadingItems;

        protected override void OnConfigure()
        {
            _closeButton.Tap = CloseHandler;
            _isLoadingItems = true;
            // Four slots match the row cap of 3 checked in PopulateWithItems.
            _verticalContainers = new GameObject[4];
            StartCoroutine(LoadResourcesItems());
        }

        protected override bool CheckLoading()
        {
            return _isLoadingItems;
        }

        IEnumerator LoadResourcesItems()
        {
            LoadingPopup loader = LoadingPopup.Create(Localization.GetMessage("ClansAskResourcesPopup.LoadResources"), 0.1f);
            using (RemoteRequestSecure r = Remote.current.GetAvaiableRequestItems())
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                if (r.status == RemoteRequestStatus.Success)
                {
                    // завершение
                    JObject result = r.result;

                    // Items are placed before the loading flag clears, so CheckLoading stays true
                    // until the rows exist.
                    PopulateWithItems(result);

                    _isLoadingItems = false;
                    donation = result.Int("donation", 0);
                    _donation.text = donation.ToString();
                    loader.Close();
                }
                else
                {
                    var error = r.error;
                    // On failure the loading flag stays set, and RequestFailed closes the popup.
                    loader.Close();
                    RequestFailed(error);
                }
            }
           
        }

        protected virtual void PopulateWithItems(JObject input)
        {
            var items = input.Array("items");
            if (items != null && items.Count > 0)
            {
                // Walks the array backwards, so within a row the later server entries are
                // instantiated first.
                for (var i = items.Count - 1; i >= 0; i--)
                {
                    var item = items[i];
                    string id = item.String("id") ?? string.Empty;
                    string resourceId = item.String("resId") ?? string.Empty;
                    // A missing amount or rating falls back to -1.
                    int amount = item.Int("amount", -1);
                    int rating = item.Int("rating", -1);

                    // A missing row defaults to 0, and any row above 3 is skipped.
                    int row = item.Int("row", 0);
                    if (row > 3) continue;
                    if (_verticalContainers[row] == null)
                    {
                        _verticalContainers[row] = Instantiate(_horizontalContainer, _content);
                        _verticalContainers[row].SetActive(true);
                    }

                    int index = Tables.FindItemResourceIndex(resourceId);
                    // The creature entry is built only when the id is absent from the resource
                    // table. An id found in the table always becomes a resource entry, and an
                    // unknown id other than creature_request is skipped.
                    if (index < 0 && resourceId == CREATURE_REQUEST)
                    {
                        var creatureItem = Instantiate(_creatureItemPrototype, _verticalContainers[row].transform);
                        creatureItem.SetActive(true);
                        var creature = creatureItem.GetComponent<ClansAskResourcesCreature>();
                        creature.ConfigureCreature(amount, rating, fromMessageId);
                        // Tapping the creature entry closes this popup before the creature popup
                        // spawns, and OnComplete passes to that popup rather than to
                        // RequestCompleted.
                        creature.OnCreatureRequest = () => { Close(); };
                        creature.OnComplete = OnComplete;
                    }
                    else if (index >= 0)
                    {

                        var obj = Instantiate(_resourceItemPrototype, _verticalContainers[row].transform);
                        obj.SetActive(true);
                        var info = Tables.ItemResources[index];
                        ClansAskResourcesItem comp = obj.GetComponent<ClansAskResourcesItem>();
                        comp.Configure(id, info, amount, rating, fromMessageId);

                        comp.OnComplete = RequestCompleted;
                        comp.OnFailed = RequestFailed;
                    }
                }

            }
        }

        protected virtual void RequestCompleted()
        {
            if (OnComplete != null)
                OnComplete();
            Close();
        }

        protected virtual void RequestFailed(RemoteError error)
        {
            var defaultError = Localization.GetMessage("ClansAskResourcesPopup.AskError");
            var tryLater = Localization.GetMessage("ClansAskResourcesPopup.TryLater");
            var ask = Localization.GetMessage("ClansAskResourcesPopup.AskAfter");
            // A too_often error carries server times in error.extra, and the wait is their
            // difference. For example, an available time 90 seconds after the current time gives
            // MakeTime(90), which is inserted into the AskAfter text.
            if (error.code.Equals("too_often"))
            {
                DateTime currentTime = error.extra.DateTimeUtc("currentTime", DateTime.MinValue);
                DateTime availableTime = error.extra.DateTimeUtc("availableTime", DateTime.MinValue);
                // If either time is missing, a plain try-later text is shown instead.
                if (currentTime == DateTime.MinValue || availableTime == DateTime.MinValue)
                {
                   AlertPopup.Create(tryLater);
                }
                else
                {
                    var after = Utilities.MakeTime((int)(availableTime - currentTime).TotalSeconds);
                    AlertPopup.Create(string.Format(ask,after));
                }
            }
            else
            {
                AlertPopup.Create(defaultError);
            }
            // Every outcome closes the popup, including a failed initial load.
            Close();
        }

        protected override void OnClose()
        {
            base.OnClose();
        }
    }

}
