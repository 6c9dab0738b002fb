/*
 * Shows up to six clans the player can join and lets them filter the list by name and language or
 * move on to clan creation, the top list or one clan's details. OnConfigure starts the first fetch
 * with no filter, and CheckLoading reports loading until that fetch succeeds. Later searches run
 * GetClansCoroutine with the text held in searchButton.Tag. Both fetch paths go through ReadJson
 * into _clans and then Fill, which writes the rows. The shared _locking flag blocks other taps
 * while a search or a spawned clan popup is open.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;
using UnityEngine.UI;

public class ClansPopupClans : Popup
{
	/// <summary>
	/// One parsed row of the server's clan list, filled by ReadJson and read only by Fill.
	/// </summary>
	private class Clans
	{
		public int id;
		public string name;
		public int stars;
		public int size;
		public int minRating;
		public ClanEntryType type;

	}

	/// <summary>
	/// Width limit handed to Utilities.ScaleTextWidth for each clan name in Fill.
	/// </summary>
	private const int MaxSizeWidthNameClan = 375;
	/// <summary>
	/// Caps both the count asked of the server and the rows ReadJson keeps, so Fill indexes at most
	/// six row widgets.
	/// </summary>
	private const int MaxCountClans = 6;
	[System.NonSerialized] public ClansConfiguration config;
	public PPSpriteButton closeButton;
	public PPSpriteButton searchButton;
	public PPSpriteButton createButton;
	public PPSpriteButton topButton;
    public PPTextMesh rating;
    public PPTextMesh size;
    public PPTextMesh clansName;
    public PPTextMesh minRating;

    public PPSprite[] iconType;
	public PPSpriteButton[] joinButton;
	public PPSpriteButton[] infoButtons;
	public InputField filterInput;
    public Text filterInputPlaceholder;

    public ClansPopupCreate clansPopupCreatePrototype;
	public PPSpriteButton filterLanguage;

	private List<Clans> _clans;
	/// <summary>
	/// Set while a search, a join or an info popup is in progress; taps that check it do nothing
	/// until it is cleared.
	/// </summary>
	private bool _locking;
	private bool _isLoaded;
	private bool _filterLanguage = true;
	/// <summary>
	/// Holds the running search so a new search or OnDestroy can stop it; GetClansCoroutine sets it
	/// back to null when it finishes.
	/// </summary>
	private IEnumerator _getClansCoroutine;

    public void OnValueChangeInputField(string text)
    {
        // The button's Tag is the store for the typed filter, and OnTapSearchButton passes it on
        // as the search text.
        searchButton.Tag = text;
    }

	protected override void OnPreConfigure()
	{
		_clans = new List<Clans>(MaxCountClans);
        _locking = false;
		_isLoaded = false;

		// With a placeholder the prompt shows as a hint; without one the prompt is written into
		// the field itself.
		if (filterInputPlaceholder)
		{
			filterInputPlaceholder.text = Localization.GetMessage("ClansPopupClans.InputFilterText");
		}
		else
		{
			filterInput.text = Localization.GetMessage("ClansPopupClans.InputFilterText");
		}
        
    }

	protected override bool CheckLoading()
	{
        return !_isLoaded;
	}

	protected override void OnConfigure()
	{
        // The first fetch is not kept in _getClansCoroutine, so OnDestroy does not stop it.
        StartCoroutine(ClansPopupCoroutine());
		searchButton.Tag = string.Empty;

        closeButton.Tap = CloseHandler;
		searchButton.Tap = OnTapSearchButton;

		createButton.Tap = (b) =>
		{
			if (_locking) return;
			Spawn(clansPopupCreatePrototype);
			Close();
		};

		topButton.Tap = (b) =>
		{
			if (_locking) return;
			Spawn(b.ObjectReference.GetComponent<ClansPopupTop>());
			Close();
		};

        // Full opacity marks the language filter as on. Each tap flips it and reruns the search
        // with the current filter text.
        filterLanguage.GetComponent<PPSprite>().opacity = _filterLanguage ? 1f : 0f;
		filterLanguage.Tap = (b) =>
		{
			var sprite = b.GetComponent<PPSprite>();
			_filterLanguage = !_filterLanguage;
			sprite.opacity = _filterLanguage ? 1f : 0f;
			OnTapSearchButton(searchButton);
		};
	}

    protected override void OnDestroy()
	{
		base.OnDestroy();
		if (_getClansCoroutine != null)
		{
			StopCoroutine(_getClansCoroutine);
		}
	}

    /// <summary>
    /// Resets every row, then fills one row per parsed clan, so rows past _clans.Count stay hidden
    /// and disabled. The four columns are built as newline-joined strings, so two clans give "A\nB"
    /// with no trailing newline.
    /// </summary>
    private void Fill()
    {
        for (int i = 0; i < iconType.Length; i++)
		{
			iconType[i].opacity = 0;
		}

		for (var i = 0; i < joinButton.Length; i++)
		{
			joinButton[i].IsEnabled = false;
		}

		for (var i = 0; i < infoButtons.Length; i++)
		{
			infoButtons[i].IsEnabled = false;
		}

        StringBuilder stringName = new StringBuilder();
        StringBuilder stringRating = new StringBuilder();
        StringBuilder stringSize = new StringBuilder();
        StringBuilder stringMinRate = new StringBuilder();

		for (var i = 0; i < _clans.Count; i++)
		{
            // clansName serves as scratch space here: each name is set and scaled so the appended
            // text is its fitted form, and the joined list replaces it after the loop.
            clansName.text = _clans[i].name;
            Utilities.ScaleTextWidth(clansName, MaxSizeWidthNameClan);
            stringName.Append(clansName.text);
            stringRating.Append(_clans[i].stars.ToString());
            stringSize.Append(
                string.Format("{0}/{1}", _clans[i].size, Player.current.cache.clans.maxSize));

            // A minimum rating of 0 means no requirement and shows the localized "No".
            if (_clans[i].minRating.Equals(0))
                stringMinRate.Append(Localization.GetMessage("Common.No"));
            else stringMinRate.Append(_clans[i].minRating.ToString());

            if (i < _clans.Count - 1)
            {
                stringName.Append("\n");
                stringRating.Append("\n");
                stringSize.Append("\n");
                stringMinRate.Append("\n");
            }

            iconType[i].opacity = 1f;
			iconType[i].Play(_clans[i].type.ToString());

			joinButton[i].IsEnabled = true;
			joinButton[i].Tag = _clans[i].name;
            joinButton[i].Index = _clans[i].id;
			joinButton[i].Tap = OnTapJoinClan;
                  
			infoButtons[i].IsEnabled = true;
			infoButtons[i].Index = _clans[i].id;
			infoButtons[i].Tap = (b) =>
			{
				if (_locking) return;
				_locking = true;

				// The spawned clan popup gets the clan id from the button's Index.
				var p = (ClansPopupClan)Spawn(Resources.Load<ClansPopupClan>("Prefabs/ClansPopupClan"));
				p.clanId = b.Index;
				// Records the player's clan before the popup opens. If the id differs when it
				// closes, the player joined or left a clan and this list is closed.
				int myIdClan = Player.current.cache.clans.id;
				p.onClose = (p1) =>
				{
					if (Player.current.cache.clans.id != myIdClan)
					{
						Close();
					}
					_locking = false;
				};
			};
		}

        clansName.text = stringName.ToString();
        rating.text = stringRating.ToString();
        size.text = stringSize.ToString();
        minRating.text = stringMinRate.ToString();
    }

    private void OnTapSearchButton(PPButtonBase b)
	{
		if (_locking) return;
		_locking = true;

        // Stops an earlier search still in flight so two responses cannot both refill the rows.
        if (_getClansCoroutine != null)
        {
            StopCoroutine(_getClansCoroutine);
        }

        StartCoroutine(_getClansCoroutine = GetClansCoroutine(b.Tag));
	}

	private void OnTapJoinClan(PPButtonBase b)
	{
		if (_locking) return;
		_locking = true;
		int myIdClan = Player.current.cache.clans.id;
		var p = (ClansPopupClan)Spawn(Resources.Load<ClansPopupClan>("Prefabs/ClansPopupClan"));
		p.clanId = b.Index;
		p.onClose = (p1) =>
		{
			if (Player.current.cache.clans.id != myIdClan)
			{
				Close();
			}
			_locking = false;
		};
	}
	private IEnumerator GetClansCoroutine(string filter)
	{
		_locking = true;
		var loading = LoadingPopup.Create(Localization.GetMessage("ClansPopupClans.Receiving"));
		// The request is disposed at the end of the using block. Between its start and that point,
		// the coroutine yields once per frame while the request is Working.
		using (var r = Remote.current.ListClans(MaxCountClans, filter, Player.current.cache.rating, _filterLanguage))
		{
			while (r.status == RemoteRequestStatus.Working)
				yield return null;
			loading.Close();
			while (loading) yield return null;

			if (r.status == RemoteRequestStatus.Error)
			{
				AlertPopup.Create(Localization.GetMessage("ClansPopupClans.ErrorTryLater"));
			}
			else
			{
				ReadJson(r.result);
                Fill();
            }
        }
		// Also reached after an error, so the lock clears whichever way the request ends.
		_locking = false;
		_getClansCoroutine = null;
	}

	private IEnumerator ClansPopupCoroutine()
	{
		_isLoaded = false;
		var loadingPopup = LoadingPopup.Create(Localization.GetMessage("ClansPopupClans.ClansReceiving"));
		using (var r = Remote.current.ListClans(MaxCountClans, null, Player.current.cache.rating, _filterLanguage))
		{
			while (r.status == RemoteRequestStatus.Working)
				yield return null;

			loadingPopup.Close();
			while (loadingPopup) yield return null;

			// On failure the list popup closes first, then one alert matching the server error
			// code is shown.
			if (r.status == 0)
			{
				ReadJson(r.result);
				Fill();
				_isLoaded = true;
			}
			else
			{
				Close();
				if (r.error.code == "maintenance")
				{
					AlertPopup.Create(Localization.GetMessage("ClansPopupClan.Maintenance"));
				}
				else if (r.error.code == "invalid_version")
				{
					CommonUI.current.MakeInvalidVersionPopup(Localization.GetMessage("ClansPopupClan.UpdateForAccess"));
				}
				else if (r.error.code == "maintenance_warning")
				{
					// With a usable accessTime in the error's extra data, that number is formatted
					// into the message. With no extra data, or -1, a generic maintenance alert is
					// shown instead.
					if (r.error.extra == null || r.error.extra.Int("accessTime", -1) == -1)
					{
						AlertPopup.Create(Localization.GetMessage("Duels2Popup.Maintenance"));
					}
					else
					{
						AlertPopup.Create(string.Format(
							Localization.GetMessage("Duels2Popup.UpdateInProgress"),
							r.error.extra.Int("accessTime")));

					}
				}
				else
				{
					AlertPopup.Create(
						Localization.GetMessage("ClansPopupClan.ClansUnavailable"));
				}
				yield break;
			}
		}
	}

	/// <summary>
	/// Clears the previous rows first, so a response without a "clans" array leaves the list empty
	/// and Fill hides every row.
	/// </summary>
	private void ReadJson(JObject obj)
	{
		_clans.Clear();
		JArray aRequest = obj.Array("clans");
		if (aRequest != null)
		{
        for (int j = 0; j < Mathf.Min(aRequest.Count, MaxCountClans); j++)
			{
				JObject jObj = aRequest[j].Object();
				Clans clan = new Clans();

				clan.id = jObj.Int("id");
				clan.name = jObj.String("name");
				clan.stars = jObj.Int("stars");
				clan.size = jObj.Int("size");
				clan.minRating = jObj.Int("minRating");
				// The numeric type is cast straight to ClanEntryType, and Fill plays the enum's
				// name as the icon animation.
				clan.type = (ClanEntryType)jObj.Int("type");

				_clans.Add(clan);
			}
		}
    }
}
