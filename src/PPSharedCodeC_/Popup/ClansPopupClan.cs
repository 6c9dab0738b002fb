/*
 * Shows one clan in a popup: it fetches the clan from the server, parses the JSON into a Clan with
 * sorted Participant entries and three chest events, then fills the header, a paged five-row
 * member table and the join, leave, edit-description, settings and profile buttons. OnConfigure
 * starts ClanPopupCoroutine, which calls ReadJson and then Initialize. Initialize drives
 * RefreshChest, ConfigurePage and ConfigureButton. Later changes made in child popups come back
 * through UpdateParticipants, UpdatePolitics and KickParticipants. The _locking flag is shared
 * state: the handlers that check it ignore taps while a prompt, edit or request is pending, and
 * the stored coroutine fields let OnDestroy stop that pending work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class ClansPopupClan : Popup
{
    /// <summary>
    /// Width limit passed to Utilities.ScaleTextWidth when the clan name is shown in Initialize.
    /// </summary>
    private const int MaxSizeWidthTextBox = 350;
    /// <summary>
    /// Page size for the member table. GetPage, isLastPage and the rank numbers all use it, and row
    /// i of a page is tied to iconStars[i], iconOnline[i], playerInfoButtons[i] and
    /// settingsButton[i + 1].
    /// </summary>
    private const int MaxCountParticipantsOnPage = 5;
    /// <summary>
    /// Threshold for Participant.timeLapse: a participant whose value is at or above it shows "--"
    /// in the online-status column instead of a time.
    /// </summary>
    private const int MAX_TIME_LAPSE = 8553600;
    /// <summary>
    /// Alpha applied to the placeholder description text shown when the clan info is empty.
    /// </summary>
    private const float ClanInfoOpacity = 0.5f;

    /// <summary>
    /// One row of the clan list, built by ReadJson from an element of the "participants" array. It
    /// can be a full member or a candidate, depending on role.
    /// </summary>
    public class Participant
    {
        public int id;
        public string name;
        public int rating;
        public int stars;
        public int resources;
        public int eventValue;
        public int prevEventStarsValue;
        public int prevEventGoldValue;
        public int timeLapse;
        public bool isOnline;
        public ClanRole role;
        public int lastContribution;
        public string chestLevel;
    }

    /// <summary>
    /// Clan to display. A value of 0 is replaced in OnConfigure by the player's own cached clan id.
    /// Any id other than the player's own makes the popup open in observing mode.
    /// </summary>
    [NonSerialized]
    public int clanId;
    /// <summary>
    /// Passed through unchanged to ClansPopupChest when the apply button opens it.
    /// </summary>
    [NonSerialized]
    public int numChest;
    /// <summary>
    /// Invoked from OnClose after the base close logic, with this popup as the argument.
    /// </summary>
    [NonSerialized]
    public System.Action<ClansPopupClan> onClose;
    /// <summary>
    /// Snapshot of one clan as returned by the server. ReadJson replaces it wholesale, and its
    /// participant list is kept ordered by CompareMembers.
    /// </summary>
    public class Clan
    {
        public List<Participant> participant;

        public int id;
        public string name;
        public int rating;
        public int stars;
        public int prevStars;
        public int prevEventValue;
        public int eventValue;
        public int countUnreadMessages;
        public int topPlayersCount;
        public int rewardedPlayersCount;
        public string language;
        public DateTime timeNow;

        public DateTime timeEndChestUtc;
        public DateTime prevTimeEndChestUtc;
        public int minRating;
        public ClanEntryType entry;
        public ClanPermissions permissions;
        public string infoClan;

        public ChestClanEventBase currentClanEvent;
        public ChestClanEventBase previousClanEvent;
        public ChestClanEventBase upcomingClanEvent;
    }

    /// <summary>
    /// Chooses which event drives the chest UI. It is the current event once the player's chest is
    /// collected and the previous event otherwise. RefreshChest and Initialize use it for
    /// ConfigurePopup and AvailableApplyButton, while other handlers read _clan.currentClanEvent
    /// directly.
    /// </summary>
    BravelandOnline.Core.ChestClanEventBase currentClanEvent
    {
        get
        {
            return BravelandOnline.Core.Player.current.chestClan.isCollected ? _clan.currentClanEvent : _clan.previousClanEvent;
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
        if (onClose != null)
        {
            onClose(this);
        }
    }

    /// <summary>
    /// Resets per-open state before configuration. The description input starts disabled, so it can
    /// only be edited after the settings button at index 0 enables it.
    /// </summary>
    protected override void OnPreConfigure()
    {
        _participants = new List<Participant>(MaxCountParticipantsOnPage);
        _isLoaded = false;
        _numPage = 0;
        _locking = false;
        infoClan.enabled = false;
        _clanInfoText = Localization.GetMessage("ClansPopupClan.ClanDescription");
    }

    /// <summary>
    /// Reports the popup as loading until ClanPopupCoroutine reaches its end. Its error paths close
    /// the popup instead of setting _isLoaded.
    /// </summary>
    protected override bool CheckLoading()
    {
        return !_isLoaded;
    }

    /// <summary>
    /// Stops only the coroutines whose enumerators were kept in fields. Each of those clears its
    /// own field when it finishes normally.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (_timerCoroutine != null)
        {
            StopCoroutine(_timerCoroutine);
        }
        if (_leaveClanCoroutine != null)
        {
            StopCoroutine(_leaveClanCoroutine);
        }
        if (_saveInfoClanCoroutine != null)
        {
            StopCoroutine(_saveInfoClanCoroutine);
        }
        if (_joinClanCoroutine != null)
        {
            StopCoroutine(_joinClanCoroutine);
        }
    }

    protected override void OnConfigure()
    {
        // Zero is the "own clan" request, so the cached clan id is substituted before the
        // observing check below.
        if (clanId == 0)
        {
            clanId = BravelandOnline.Core.Player.current.cache.clans.id;
        }

        // The second argument is true when viewing a foreign clan. For example, with a cached clan
        // id of 12, clanId 40 observes, while clanId 0 becomes 12 and loads the player's own clan.
        StartCoroutine(ClanPopupCoroutine(clanId, (int)BravelandOnline.Core.Player.current.cache.clans.id != clanId));

        closeButton.Tap = CloseHandler;

        // Paging is refused while locked or at the end. For example, with 12 participants the
        // pages are 0 to 2, and isLastPage(2) holds because 3 * 5 = 15 >= 12.
        nextButton.Tap = delegate (PPButtonBase b)
        {
            if (_locking || isLastPage(_numPage))
            {
                return;
            }

            _numPage++;
            ConfigurePage();
            ConfigureButton();
        };
        prevButton.Tap = delegate (PPButtonBase b)
        {
            if (_locking || isFirstPage(_numPage))
            {
                return;
            }

            _numPage--;
            ConfigurePage();
            ConfigureButton();
        };

        // Opens the clan-info popup with the current policy values, or defaults when no clan has
        // loaded. Laws are sent as None while observing, so that popup receives no permissions for
        // a foreign clan.
        infoButton.Tap = delegate (PPButtonBase b)
        {
            if (_locking)
            {
                return;
            }

            ClansPopupInfo clansPopupInfo = Popup.Spawn(clansPopupInfoPrototype) as ClansPopupInfo;
            clansPopupInfo.currentRole = _currentRole;
            clansPopupInfo.minRating = _clan != null ? _clan.minRating : 0;
            clansPopupInfo.entryType = _clan != null ? _clan.entry : ClanEntryType.Open;
            clansPopupInfo.clanLanguageOrigin = _clan != null ? _clan.language : "--";
            clansPopupInfo.laws = _clan != null && !_isObserving ? _clan.permissions : ClanPermissions.None;
            clansPopupInfo.id = _clan != null ? _clan.id : 0;
            clansPopupInfo.clanPopup = this;
            clansPopupInfo.leaderAbsenceInDays = _leaderAbsenceInDays;
            clansPopupInfo.isObserving = _isObserving;
        };

    }

    /// <summary>
    /// Ends a description edit that the settings button at index 0 started with _locking set.
    /// Unchanged text just unlocks. Changed text asks for confirmation: Yes saves through
    /// SaveInfoClanCoroutine, and No restores the previous text, font and color and unlocks.
    /// </summary>
    public void OnEndEditInfoClan(string text)
    {
        infoClan.enabled = false;

        if (_prevInfoClan != text)
        {
            PromptPopup promptPopup = PromptPopup.Create(Localization.GetMessage("ClansPopupClan.ChangeClanInfo"), 1.0f, 1.0f);
            promptPopup.onResult = delegate (PromptPopup p)
            {
                if (p.result == PromptPopupResult.Yes)
                {
                    // _locking stays set here; SaveInfoClanCoroutine clears it when the request
                    // completes without closing the popup.
                    StartCoroutine(_saveInfoClanCoroutine = SaveInfoClanCoroutine(_clan.id, text));
                }
                else
                {
                    infoClan.text = _prevInfoClan;
                    ReconvertInfoFont();
                    infoClan.textComponent.color = _prevColorInfoClan;
                    _locking = false;
                }
            };
        }
        else
        {
            _locking = false;
        }
    }

    /// <summary>
    /// Applies a role change made elsewhere. The member count moves only when the change crosses
    /// the Candidate boundary: promoting a candidate adds 1, and demoting a member to Candidate
    /// subtracts 1. The "!this" check skips the work when the Unity object has already been
    /// destroyed.
    /// </summary>
    public void UpdateParticipants(int id, int currentRole)
    {
        if (!this || _clan == null || _clan.participant == null)
            return;
        for (int i = 0; i < _clan.participant.Count; i++)
        {
            if (_clan.participant[i].id == id)
            {
                if (_clan.participant[i].role == ClanRole.Candidate && (ClanRole)currentRole != ClanRole.Candidate)
                    _countMembers++;
                if (_clan.participant[i].role != ClanRole.Candidate && (ClanRole)currentRole == ClanRole.Candidate)
                    _countMembers--;

                _clan.participant[i].role = (ClanRole)currentRole;
                break;
            }
        }

        // The list is re-sorted because a role change can move a participant between the member
        // block and the candidate block.
        _clan.participant.Sort(CompareMembers);
        ConfigurePage();
    }

    /// <summary>
    /// Only stores the new policy values. The join label and other widgets set in Initialize are
    /// not redrawn here; the info popup reads these values the next time it opens.
    /// </summary>
    public void UpdatePolitics(int minRating, ClanEntryType entryType, string language)
    {
        if (!this || _clan == null)
            return;

        _clan.minRating = minRating;
        _clan.entry = entryType;
        _clan.language = language;
    }

    /// <summary>
    /// Removes a participant by id, decrementing the member count only when the removed entry was
    /// not a candidate. The page number is kept, and the buttons and the current page are then
    /// rebuilt from the shorter list.
    /// </summary>
    public void KickParticipants(int id)
    {
        if (!this || _clan == null)
            return;

        for (int i = 0; i < _clan.participant.Count; i++)
        {
            if (_clan.participant[i].id == id)
            {
                if (_clan.participant[i].role != ClanRole.Candidate)
                    _countMembers--;
                _clan.participant.RemoveAt(i);
                break;
            }
        }

        ConfigureButton();
        ConfigurePage();
    }

    /// <summary>
    /// Sends the edited description and waits for the request. The loading popup is closed and
    /// awaited before any alert appears. On success the text becomes the new baseline for later
    /// cancels. On failure the previous text and color are restored, and the error code selects the
    /// message.
    /// </summary>
    IEnumerator SaveInfoClanCoroutine(int id, string text)
    {
        LoadingPopup loading = LoadingPopup.Create(Localization.GetMessage("ClansPopupClan.Saving"), 0.5f);
        using (var r = Remote.current.EditClan(id, info: text))
        {
            while (r.status == RemoteRequestStatus.Working)
                yield return null;

            loading.Close();
            while (loading)
                yield return null;

            if (r.status == RemoteRequestStatus.Success)
            {
                AlertPopup.Create(Localization.GetMessage("ClansPopupClan.ClanInfoChanged"));
                Color color = infoClan.textComponent.color;
                // A description saved as empty is displayed as the faded placeholder, and that
                // placeholder is stored as the baseline.
                if (string.IsNullOrEmpty(text))
                {
                    text = _clanInfoText;
                    color.a = ClanInfoOpacity;
                }
                infoClan.textComponent.color = color;
                infoClan.text = text;
                ReconvertInfoFont();
                _prevInfoClan = text;
                _prevColorInfoClan = color;
            }
            else
            {
                infoClan.text = _prevInfoClan;
                ReconvertInfoFont();
                infoClan.textComponent.color = _prevColorInfoClan;
                if (r.error.code == "invalid_input")
                {
                    AlertPopup.Create(Localization.GetMessage("AuthenticateEmailPopup.WrongData"));
                }
                else if (r.error.code == "not_allowed")
                {
                    // The popup closes here, so the trailing reset of _locking and the coroutine
                    // field is skipped on this path and the not_found path.
                    Close();
                    AlertPopup.Create(Localization.GetMessage("ClansPopupClan.NotAllowed"));
                    yield break;
                }
                else if (r.error.code == "not_found")
                {
                    Close();
                    AlertPopup.Create(Localization.GetMessage("ClansPopupClan.JoinClanToEdit"));
                    yield break;
                }
                else
                {
                    AlertPopup.Create(Localization.GetMessage("ClansPopupClan.EditorUnavailable"));
                }
            }
        }
        _saveInfoClanCoroutine = null;
        _locking = false;
    }

    private void OnTapApplyButton(PPButtonBase b)
    {
        StartCoroutine(DoApplyTap());
    }
    
    /// <summary>
    /// Apply tap flow. It is ignored while locked or when the player's role is Candidate, and
    /// beginners only get an alert. When the chest is already collected, the tap is routed to the
    /// event's help handler. Otherwise it opens ClansPopupChest, which calls RefreshChest back
    /// through onRefresh.
    /// </summary>
    private IEnumerator DoApplyTap()
    {
        if (_locking ||  _currentRole == ClanRole.Candidate)
        {
            yield break;
        }
        if (BravelandOnline.Core.Player.current.chestClan.isBeginner)
        {
            AlertPopup.Create(string.Format(Localization.GetMessage("ClansPopupClan.JoinBefore"), Mathf.RoundToInt(72f)));
            yield break;
        }
        if(BravelandOnline.Core.Player.current.chestClan.isCollected)
        {
            _clan.currentClanEvent.HelpButtonTap(_clan);
            yield break;
        }

        ClansPopupChest clansPopupChest = Popup.Spawn(clansPopupChestPrototype) as ClansPopupChest;
        clansPopupChest.clan = _clan;
        clansPopupChest.numChest = numChest;
        clansPopupChest.onRefresh = RefreshChest;
    }

    /// <summary>
    /// Recomputes chest-related visibility from the player's chestClan flags. The apply button
    /// needs three things: not observing, a role whose numeric value is not 0, and a nonzero cached
    /// clan id. The time text shows only when the chest is collected and the player is not a
    /// beginner.
    /// </summary>
    private void RefreshChest()
    {
        BravelandOnline.Core.Player player = BravelandOnline.Core.Player.current;
        collectedText.opacity = !player.chestClan.isCollected && !player.chestClan.isBeginner ? 1.0f : 0.0f;
        applyButton.IsEnabled = !_isObserving && (int)_currentRole != 0 && (int)BravelandOnline.Core.Player.current.cache.clans.id != 0;
        opacityStarsClan.opacity = !player.chestClan.isBeginner ? 1 : 0;
        lockedText.opacity = player.chestClan.isBeginner ? 1 : 0;

        timeText.opacity = !player.chestClan.isCollected || player.chestClan.isBeginner ? 0 : 1;
        currentClanEvent.ConfigurePopup(this);
        helpButton.IsEnabled = player.chestClan.isCollected || player.chestClan.isBeginner;

        // This only hides the apply object. Showing it again happens in Initialize.
        if (_isObserving || !currentClanEvent.AvailableApplyButton)
        {
            apply.SetActive(false);
        }  
    }

    /// <summary>
    /// Fills the popup from _clan, and the order matters. UpdateChest runs first, so the chestClan
    /// flags reflect this clan's events before RefreshChest reads them. _countMembers is computed
    /// before ConfigurePage prints the clan size. The placeholder is applied before _prevInfoClan
    /// is captured, so a cancelled edit restores exactly what was on screen.
    /// </summary>
    private void Initialize()
    {
        if (_clan == null)
            return;

        if (!_isObserving)
        {
            // Only the player's own clan updates the player's chest state; observing another clan
            // leaves it untouched.
            BravelandOnline.Core.Player.current.chestClan.UpdateChest(_clan.currentClanEvent, _clan.previousClanEvent);

        }

        _currentRole = getCurrentRole();

        clanName.text = _clan.name;
        Utilities.ScaleTextWidth(clanName, MaxSizeWidthTextBox);
        clanRating.text = _clan.rating.ToString();
        _countMembers = GetCountMembersToClan();

        infoClan.text = _clan.infoClan;
        ReconvertInfoFont();

        for (int i = 0; i < iconStars.Length; i++)
        {
            _clan.currentClanEvent.SetIconEvent(iconStars[i]);
        }

        RefreshChest();

        ConfigurePage();
        ConfigureButton();

        // The faded placeholder appears only for an empty description and only when the player has
        // EditClan permission. Other viewers see the empty text.
        if (string.IsNullOrEmpty(infoClan.text) && ((_clan.permissions & ClanPermissions.EditClan) != 0))
        {
            infoClan.text = _clanInfoText;
            ReconvertInfoFont();
            Color c = infoClan.textComponent.color;
            c.a = ClanInfoOpacity;
            infoClan.textComponent.color = c;
        }

        // Baseline text and color used to restore the field when an edit is declined or its save
        // fails.
        _prevInfoClan = infoClan.text;
        _prevColorInfoClan = infoClan.textComponent.color;

        // When there are unread messages, the count is appended in the positive UI color. For
        // example, 3 unread gives the label followed by "(<color=#…>3</color>)". With 0 unread,
        // only the plain label is shown.
        chatButtonLabel.text = _clan.countUnreadMessages > 0 ? 
            string.Format(Localization.GetMessage("ClansPopupTop.UpperButtons3ChatButton0") + "(<color=#{0}>{1}</color>)", CommonUI.current.positiveColor.ToHex(), _clan.countUnreadMessages) : 
            Localization.GetMessage("ClansPopupTop.UpperButtons3ChatButton0");
        observingLabel.text = _isObserving ? Localization.GetMessage("ClansPopupClan.Observing12") : string.Empty;
        // The join button appears only while observing and only when the player has no clan, which
        // is a cached clan id of 0.
        join.SetActive(_isObserving && BravelandOnline.Core.Player.current.cache.clans.id == 0);
        apply.SetActive(!_isObserving && currentClanEvent.AvailableApplyButton);
        join.GetComponent<PPButtonBase>().Tap = _isObserving ? JoinClan : (System.Action<PPButtonBase>)null;
        join.GetComponent<PPButtonBase>().IsEnabled = _isObserving;
        joinButtonLabel.text = _clan.entry == ClanEntryType.Open ? 
            Localization.GetMessage("ClansPopupClan.LowerButtonsJoinButtonContentText0") : Localization.GetMessage("ClansPopupClan.AskToJoin");

        applyButton.Tap = !_isObserving ? OnTapApplyButton : (System.Action<PPButtonBase>)null;
        // Index 0 of settingsButton is the description-edit button. Indices 1 and up belong to
        // table rows and are handled in ConfigurePage, which leaves index 0 alone.
        settingsButton[0].IsEnabled = !_isObserving && ((_clan.permissions & ClanPermissions.EditClan) != 0);
        
        // Starts a description edit. It takes the lock, restores full alpha in case the
        // placeholder was faded, then enables and focuses the input. OnEndEditInfoClan finishes
        // the edit and releases the lock.
        settingsButton[0].Tap = delegate (PPButtonBase b)
        {
            if(_locking)
            {
                return;
            }

            _locking = true;
            Color textColor = infoClan.textComponent.color;
            textColor.a = 1.0f;
            infoClan.textComponent.color = textColor;
            infoClan.enabled = true;
            infoClan.ActivateInputField();
        };
        // The help tap does not check _locking.
        helpButton.Tap = delegate (PPButtonBase b)
        {
            _clan.currentClanEvent.HelpButtonTap(_clan);
        };

    }

    /// <summary>
    /// Confirms joining a clan being observed. The lock is taken before the prompt; declining
    /// releases it, and Yes hands the lock over to JoinClanCoroutine.
    /// </summary>
    private void JoinClan(PPButtonBase obj)
    {
        if (!_isObserving || _locking)
            return;

        _locking = true;

        PromptPopup promptPopup = PromptPopup.Create(string.Format(Localization.GetMessage("ClansPopupClan.ReallyJoin"), _clan.name), 1.0f, 1.0f);
        promptPopup.onResult = delegate (PromptPopup p)
        {
            if (p.result == PromptPopupResult.Yes)
            {
                StartCoroutine(_joinClanCoroutine = JoinClanCoroutine(_clan.name, _clan.id));
            }
            else
            {
                _locking = false;
            }
        };
    }

    /// <summary>
    /// Rebuilds the visible page. GetPage fills _participants, every row icon and row button is
    /// first hidden or disabled, and then one multi-line string per column is built with rows
    /// separated by "\n". Only rows that exist re-enable their icons and buttons, so a short last
    /// page leaves the rest blank.
    /// </summary>
    private void ConfigurePage()
    {
        GetPage(_numPage);

        for (int i = 0; i < iconStars.Length; i++)
        {
            iconStars[i].opacity = 0f;
        }
        for (int i = 0; i < iconResources.Length; i++)
        {
            iconResources[i].opacity = 0f;
        }
        // The loop starts at 1 so the description-edit button at index 0 keeps its state.
        for (int i = 1; i < settingsButton.Length; i++)
        {
            settingsButton[i].IsEnabled = false;
        }
        for (int i = 0; i < playerInfoButtons.Length; i++)
        {
            playerInfoButtons[i].IsEnabled = false;
        }

        StringBuilder nameStr = new StringBuilder();
        StringBuilder ratingStr = new StringBuilder();
        StringBuilder resourcesStr = new StringBuilder();
        StringBuilder startStr = new StringBuilder();
        StringBuilder roleStr = new StringBuilder();
        StringBuilder onlineStatusStr = new StringBuilder();

        for (int i = 0; i < iconOnline.Length; i++)
        {
            iconOnline[i].opacity = 0;
            iconOnlineFrame[i].opacity = 0;
        }

        // Recomputed from the ids rather than taken from _isObserving. The two can differ when the
        // own-clan request returned not_found and the coroutine fell back to observing.
        bool isObserving = (int)BravelandOnline.Core.Player.current.cache.clans.id != clanId;

        for (int i = 0; i < _participants.Count; i++)
        {
            if (_participants[i].id == BravelandOnline.Core.Player.current.userId)
            {
                nameStr.Append("<color=#1b8200ff>");
            }
            // Rank is the global position. For example, on page 1, row i = 2 prints 2 + 1 + 1 * 5
            // = 8, giving "8. name". The player's own row is wrapped in a color tag.
            nameStr.Append((i + 1 + _numPage * MaxCountParticipantsOnPage).ToString() + ". " + Utilities.ScaleStringWidth(_participants[i].name, 17));
            if (_participants[i].id == BravelandOnline.Core.Player.current.userId)
            {
                nameStr.Append("</color>");
            }

            ratingStr.Append(_participants[i].rating.ToString());
            resourcesStr.Append(_participants[i].resources.ToString());
            // Online column: "--" when observing or when timeLapse is at or above MAX_TIME_LAPSE.
            // It is empty for online players and for the player's own row. Otherwise it shows the
            // one-component time from Utilities.MakeTimeOneComponent.
            onlineStatusStr.Append(isObserving || _participants[i].timeLapse >= MAX_TIME_LAPSE ? "--" : 
                _participants[i].isOnline || _participants[i].id == BravelandOnline.Core.Player.current.userId ? 
                string.Empty : Utilities.MakeTimeOneComponent(_participants[i].timeLapse));
            startStr.Append(_clan.currentClanEvent.GetParticipantsValue(_participants[i]));
            // Role color is looked up by the role's numeric value in Tables.ClansColorRole.
            roleStr.Append("<color=#" + BravelandOnline.Core.Tables.ClansColorRole[(int)_participants[i].role].ToHex() + ">");
            roleStr.Append(GetLocalizationRole(_participants[i].role.ToString()));
            roleStr.Append("</color>");

            // No newline follows the last row, so every column string has the same number of
            // lines.
            if (i < _participants.Count - 1)
            {
                nameStr.Append("\n");
                ratingStr.Append("\n");
                resourcesStr.Append("\n");
                startStr.Append("\n");
                roleStr.Append("\n");
                onlineStatusStr.Append("\n");
            }

            // Row values are copied into locals declared inside the loop body, so each delegate
            // below captures its own row and not the shared loop index.
            string playerName = _participants[i].name;
            ClanRole playerRole = _participants[i].role;
            ClanPermissions law = _clan.permissions;
            int id = _participants[i].id;

            if (!isObserving)
            {
                iconOnline[i].opacity = _participants[i].isOnline || _participants[i].id == BravelandOnline.Core.Player.current.userId ? 1 : 0;
                iconOnlineFrame[i].opacity = iconOnline[i].opacity;
            }
            iconStars[i].opacity = 1;
            iconResources[i].opacity = 1;

            // A settings button is active only for the player's own row, which becomes the leave
            // action, or for rows whose role the player's permissions can promote, demote or kick,
            // which open the settings popup. Both cases require not observing.
            if (!_isObserving && (_participants[i].id == BravelandOnline.Core.Player.current.userId || hasPower(_participants[i].role)))
            {
                settingsButton[i + 1].IsEnabled = true;

                if (_participants[i].id == BravelandOnline.Core.Player.current.userId)
                {
                    settingsButton[i + 1].Tap = OnTapLeaveClan;
                    // The player's id is stored on the button so that OnTapLeaveClan can pass it
                    // to LeaveClanCoroutine through b.Index.
                    settingsButton[i + 1].Index = _participants[i].id;
                }
                else
                {
                    settingsButton[i + 1].Tap = delegate (PPButtonBase b)
                    {
                        ClansPopupSetting clansPopupSetting = Popup.Spawn(clansPopupSettingPrototype) as ClansPopupSetting;
                        clansPopupSetting.changedPlayerName = playerName;
                        clansPopupSetting.changedPlayerRole = playerRole;
                        clansPopupSetting.playerCurrentRole = _currentRole;
                        clansPopupSetting.law = law;
                        clansPopupSetting.changedPlayerId = id;
                        clansPopupSetting.popupClan = this;
                    };
                }
            }
            else
            {
                settingsButton[i + 1].IsEnabled = false;
            }

            // Profile buttons are enabled only for positive ids other than the player's own.
            if (_participants[i].id > 0 && _participants[i].id != BravelandOnline.Core.Player.current.userId)
            {
                int playerId = _participants[i].id;
                playerInfoButtons[i].IsEnabled = true;
                playerInfoButtons[i].Tap = delegate (PPButtonBase b)
                {
                    if(_locking)
                    {
                        return;
                    }
                    _locking = true;
                    HeroProfilePopup heroProfilePopup = (Popup.Spawn(heroProfilePopupPrototype) as HeroProfilePopup);
                    heroProfilePopup.playerId = playerId;
                    // The lock taken on tap is released only when the profile popup closes.
                    heroProfilePopup.onClose = delegate (HeroProfilePopup p)
                    {
                        _locking = false;
                    };
                };
            }
        }

        nameParticipants.text = nameStr.ToString();
        ratingParticipants.text = ratingStr.ToString();
        resourcesParticipants.text = resourcesStr.ToString();
        starsParticipants.text = startStr.ToString();
        roleParticipants.text = roleStr.ToString();
        onlineStatusParticipants.text = onlineStatusStr.ToString();
        // Shown as members (candidates excluded) over the cached maximum, for example "18/30".
        clanSize.text = string.Format("{0}/{1}", _countMembers.ToString(), BravelandOnline.Core.Player.current.cache.clans.maxSize);
    }
    private string GetLocalizationRole(string role)
    {
        return Localization.GetMessage("Common." + role);
    }

    /// <summary>
    /// Enables the paging arrows from the current page. For example, with 5 participants both
    /// arrows are disabled, because page 0 is both first and last.
    /// </summary>
    private void ConfigureButton()
    {
        if (isFirstPage(_numPage))
            prevButton.IsEnabled = false;
        else
            prevButton.IsEnabled = true;

        if (isLastPage(_numPage))
            nextButton.IsEnabled = false;
        else
            nextButton.IsEnabled = true;
    }

    private bool isFirstPage(int num)
    {
        if (num == 0)
            return true;
        return false;
    }

    /// <summary>
    /// Last page when the end index reaches the list size. For example, with 10 participants on
    /// page 1, 2 * 5 = 10 &gt;= 10. An empty list makes page 0 the last page.
    /// </summary>
    private bool isLastPage(int num)
    {
        if ((num + 1) * MaxCountParticipantsOnPage >= _clan.participant.Count)
            return true;
        return false;
    }

    /// <summary>
    /// Copies the slice from num * 5 up to min(count, (num + 1) * 5) into _participants. For
    /// example, 12 participants on page 2 give indices 10 and 11, so two rows.
    /// </summary>
    private void GetPage(int num)
    {
        _participants.Clear();
        int to = Mathf.Min(_clan.participant.Count, (num + 1) * MaxCountParticipantsOnPage);
        int from = num * MaxCountParticipantsOnPage;
        for (int i = from; i < to; i++)
        {
            _participants.Add(_clan.participant[i]);
        }
    }

    /// <summary>
    /// Finds the player's role by userId in the clan list. When the player is absent, or the clan
    /// is not loaded, the result is Candidate, which makes DoApplyTap ignore taps.
    /// </summary>
    private ClanRole getCurrentRole()
    {
        if (_clan == null)
        {
            return ClanRole.Candidate;
        }
        for (int i = 0; i < _clan.participant.Count; i++)
        {
            if (_clan.participant[i].id == BravelandOnline.Core.Player.current.userId)
            {
                return _clan.participant[i].role;
            }
        }
        return ClanRole.Candidate;
    }

    /// <summary>
    /// True when the clan's permission bits include any promote, demote or kick right for the
    /// target role. The ClansConfiguration tables are indexed by the role's numeric value.
    /// </summary>
    private bool hasPower(ClanRole r)
    {
        if ((_clan.permissions & ClansConfiguration.PermissionPromote[(int)r]) != 0
                    || (_clan.permissions & ClansConfiguration.PermissionDemote[(int)r]) != 0
                    || (_clan.permissions & ClansConfiguration.PermissionKick[(int)r]) != 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Confirms leaving the clan. The lock is taken first; declining releases it, and Yes passes
    /// the id stored on the tapped button to LeaveClanCoroutine.
    /// </summary>
    private void OnTapLeaveClan(PPButtonBase b)
    {
        if(_locking)
        {
            return;
        }
        _locking = true;
        PromptPopup promptPopup = PromptPopup.Create(string.Format(Localization.GetMessage("ClansPopupClan.ReallyLeave"), _clan.name), 1.0f, 1.0f);
        promptPopup.onResult = delegate (PromptPopup p)
        {
            if (p.result == PromptPopupResult.Yes)
            {
                StartCoroutine(_leaveClanCoroutine = LeaveClanCoroutine(b.Index));
            }
            else
            {
                _locking = false;
            }
        };
    }

    /// <summary>
    /// Counts participants whose role is not Candidate. It returns 0 when nothing has been loaded.
    /// </summary>
    private int GetCountMembersToClan()
    {
        if (_clan == null || _clan.participant == null)
            return 0;

        int count = 0;
        for (var i = 0; i < _clan.participant.Count; i++)
        {
            if (_clan.participant[i].role != ClanRole.Candidate)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Switches each Text under the description input to the configured fallback font when its
    /// current font lacks a character. The check runs on a copy of the text with Unicode "Other"
    /// category characters removed, so those characters never trigger a switch and the displayed
    /// text is not changed. Nothing happens when the configuration asset cannot be loaded.
    /// </summary>
    public void ReconvertInfoFont()
    {
        PPDefaultFontConfiguration configuration = Resources.Load("Configuration/PPDefaultFontConfiguration", typeof(PPDefaultFontConfiguration)) as PPDefaultFontConfiguration;
        if (configuration == null)
        {
            return;
        }
        Text[] titles = infoClan.GetComponentsInChildren<Text>();
        foreach(var text in titles)
        {
            string str = text.text;
            str = Regex.Replace(str, @"\p{C}+", string.Empty);
            for (int i = 0; i<str.Length; i++)
            {
                if (!text.font.HasCharacter(str[i]))
                {
                    var tempFont = (Font)Resources.Load("Fonts/" + configuration.fontName);
                    if (tempFont != null)
                    {
                        text.font = tempFont;
                        text.lineSpacing = configuration.lineSpacing;
                        text.fontSize = configuration.fontSize;
                        text.fontStyle = configuration.fontStyle;
                    }
                    else
                    {
                        Debug.LogError("Reconvert Font Error");
                    }
                    // One missing character is enough to switch, so the scan of this Text stops
                    // there.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Loads the clan in up to two phases. For the player's own clan it requests GetClan(0,
    /// lastIdMessages). A not_found result falls through to the observe phase with the same id and
    /// the same loading popup, and any other error closes the popup with a matching alert. The
    /// observe phase requests GetClan(id). The upper navigation buttons appear only for the
    /// player's own clan.
    /// </summary>
    IEnumerator ClanPopupCoroutine(int id, bool observe)
    {
        _isLoaded = false;

        var loading = LoadingPopup.Create(Localization.GetMessage("ClansPopupClan.GettingClan"), 0.5f);
        if(!observe)
        {
            long count = BravelandOnline.Core.Player.current.cache.clans.lastIdMessages;

            using (var r = Remote.current.GetClan(0, count))
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                if (r.status == RemoteRequestStatus.Error)
                {
                    if (r.error.code == "not_found")
                    {
                        // The loading popup is left open so the observe phase below reuses it.
                        observe = true;
                    }
                    else
                    {
                        loading.Close();
                        while (loading)
                            yield return null;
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
                            // An accessTime of -1 is the fallback for a missing key. In that case
                            // the plain maintenance message is shown; otherwise the time is
                            // formatted into the message.
                            if(r.error.extra == null || r.error.extra.Int("accessTime", -1) == -1)
                            {
                                AlertPopup.Create(Localization.GetMessage("Duels2Popup.Maintenance"));
                            }
                            else
                            {
                                AlertPopup.Create(string.Format(Localization.GetMessage("Duels2Popup.UpdateInProgress"), r.error.extra.Int("accessTime")));
                            }
                        }
                        else
                        {
                            AlertPopup.Create(Localization.GetMessage("ClansPopupClan.ClansUnavailable"));
                        }
                        yield break;
                    }
                }
                else
                {
                    loading.Close();
                    while (loading)
                        yield return null;
                    _isObserving = false;
                    ReadJson(r.result);
                    Initialize();
                    // The countdown runs only for the player's own clan.
                    StartCoroutine(_timerCoroutine = TimerCoroutine());
                }
            }
        }
        if (observe)
        {
            using (var r = Remote.current.GetClan(id))
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                // The loading popup is closed only if it is still alive.
                if (loading)
                {
                    loading.Close();
                    while (loading)
                        yield return null;
                }
                if (r.status == RemoteRequestStatus.Error)
                {
                    Close();
                    if (r.error.code == "not_found")
                    {
                        AlertPopup.Create(Localization.GetMessage("ClansPopupClan.NotAMember"));
                    }
                    else if (r.error.code == "maintenance")
                    {
                        AlertPopup.Create(Localization.GetMessage("ClansPopupClan.Maintenance"));
                    }
                    else if (r.error.code == "invalid_version")
                    {
                        CommonUI.current.MakeInvalidVersionPopup(Localization.GetMessage("ClansPopupClan.UpdateForAccess"));
                    }
                    else if (r.error.code == "maintenance_warning")
                    {
                        if (r.error.extra == null || r.error.extra.Int("accessTime", -1) == -1)
                        {
                            AlertPopup.Create(Localization.GetMessage("Duels2Popup.Maintenance"));
                        }
                        else
                        {
                            AlertPopup.Create(string.Format(Localization.GetMessage("Duels2Popup.UpdateInProgress"), r.error.extra.Int("accessTime")));
                        }
                    }
                    else
                    {
                        AlertPopup.Create(Localization.GetMessage("ClansPopupClan.ClansUnavailable"));
                    }
                    yield break;
                }
                _isObserving = true;
                ReadJson(r.result);
                Initialize();
            }
        }
        if (!_isObserving)
        {
            // upperButtons3 is used when the clan grants the Gameplay permission, and
            // upperButtons2 otherwise.
            var upperButton = (_clan != null && (_clan.permissions & ClanPermissions.Gameplay) != 0) ? upperButtons3 : upperButtons2;
            upperButton.SetActive(true);
            PPButtonBase[] allButtons = upperButton.GetComponentsInChildren<PPButtonBase>();
            for (int i = 0; i < allButtons.Length; i++)
            {
                // Each upper button closes this popup and spawns the popup its ObjectReference
                // points to. When that popup is a ClansPopupTop, it receives the unread message
                // count.
                allButtons[i].Tap = delegate (PPButtonBase b)
                {
                    if (_locking)
                    {
                        return;
                    }
                    Close();
                    var top = Popup.Spawn(b.ObjectReference.GetComponent<Popup>()) as ClansPopupTop;
                    if (top)
                    {
                        top.countUnreadMessages = _clan.countUnreadMessages;
                    }
                };
            }
        }

        _isLoaded = true;
    }

    /// <summary>
    /// Counts down to the current event's activeTo, measured from the server's timeNow at fetch
    /// time. For example, activeTo 10:05:00 and timeNow 10:00:00 give 300 seconds, reduced by
    /// Time.deltaTime each frame. At zero the popup closes and a fresh one is spawned from
    /// Resources to reload.
    /// </summary>
    IEnumerator TimerCoroutine()
    {
        float seconds = _clan.currentClanEvent.chestType == ChestClanType.None ? -1 : (float)(_clan.currentClanEvent.activeTo - _clan.timeNow).TotalSeconds;
        // No event (type None) or an already-passed end hides the time. The apply button is then
        // enabled only for an uncollected chest whose previous event exists.
        if (seconds < 0f)
        {
            timeText.opacity = 0f;
            applyButton.IsEnabled = !BravelandOnline.Core.Player.current.chestClan.isCollected &&
                !(_clan.previousClanEvent.chestType == ChestClanType.None);
            _timerCoroutine = null;
            yield break;
        }

        while (true)
        {
            // Clamping makes the final frame show zero instead of a negative time.
            seconds = Mathf.Max(0f, seconds);

            timeText.text = Utilities.MakeTime(Mathf.RoundToInt(seconds));

            if (seconds <= 0)
            {
                Close();
                Popup.Spawn(Resources.Load<ClansPopupClan>("Prefabs/ClansPopupClan"));
                _timerCoroutine = null;
                yield break;
            }

            seconds -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Leaves the clan by sending a "kick" member action for the player's own id. On success the
    /// popup closes, and dismissing the alert opens the clans list. Failures map error codes to
    /// alerts and then release the lock.
    /// </summary>
    IEnumerator LeaveClanCoroutine(int id)
    {
        LoadingPopup loading = LoadingPopup.Create(Localization.GetMessage("ClansPopupClan.LeavingClan"), 0.5f);
        using (var r = Remote.current.MemberClan("kick", id))
        {
            while (r.status == RemoteRequestStatus.Working)
                yield return null;

            loading.Close();
            while (loading)
                yield return null;

            if (r.status == RemoteRequestStatus.Success)
            {
                AlertPopup.Create(string.Format(Localization.GetMessage("ClansPopupClan.ClanLeft"), clanName.text)).onClose = delegate (AlertPopup p)
                {
                    Popup.Spawn(clansPopupClansPrototype);
                };
                Close();
                yield break;
            }

            if (r.error.code == "unknown_action")
            {
                AlertPopup.Create(Localization.GetMessage("ClansPopupClan.UnknownOperation"));
            }
            else if (r.error.code == "not_found")
            {
                AlertPopup.Create(Localization.GetMessage("ClansPopupClan.CantExecuteOperation"));
            }
            else if (r.error.code == "not_allowed" || r.error.code == "bad_state")
            {
                AlertPopup.Create(Localization.GetMessage("ClansPopupClan.NotAllowed2"));
            }
            else
            {
                AlertPopup.Create(Localization.GetMessage("ClansPopupClan.ExecutionError"));
            }
        }
        _locking = false;
        _leaveClanCoroutine = null;
    }

    /// <summary>
    /// Joins the observed clan. Some errors close the popup and exit: already_in_clan, and
    /// not_registered, which offers to load the lobby with registration preselected. Other errors
    /// show an alert and release the lock. On success the player's chest state is updated, and
    /// dismissing the alert opens a fresh ClansPopupClan.
    /// </summary>
    IEnumerator JoinClanCoroutine(string clanName, int id)
    {
        LoadingPopup loading = LoadingPopup.Create(Localization.GetMessage("ClansPopupClan.JoiningClan"), 0.5f);
        using (var r = Remote.current.JoinClan(id))
        {
            while (r.status == RemoteRequestStatus.Working)
                yield return null;

            loading.Close();
            while (loading)
                yield return null;

            if (r.status == RemoteRequestStatus.Error)
            {
                if (r.error.code == "already_in_clan")
                {
                    Close();
                    AlertPopup.Create(Localization.GetMessage("ClansPopupClan.YetInClan"));
                    yield break;
                }

                if (r.error.code == "not_found")
                {
                    AlertPopup.Create(Localization.GetMessage("ClansPopupClan.ClanNotExist"));
                }
                else if (r.error.code == "rating")
                {
                    AlertPopup.Create(Localization.GetMessage("ClansPopupClan.LowRating"));
                }
                else if (r.error.code == "max_players")
                {
                    AlertPopup.Create(Localization.GetMessage("ClansPopupClan.FullClan"));
                }
                else if (r.error.code == "is_banned")
                {
                    AlertPopup.Create(Localization.GetMessage("ClansPopupClan.BannedUser"));
                }
                else if (r.error.code == "not_registered")
                {
                    Close();
                    PromptPopup.Create(Localization.GetMessage("ClansPopupClan.RegisterForJoin"), 1.0f, 1.0f).onResult = delegate (PromptPopup p)
                    {
                        if (p.result == PromptPopupResult.Yes)
                        {
                            LobbyScreen.sOfferRegistration = true;
                            Loader.LoadLevel("lobby");
                        }
                    };
                    yield break;
                }
                else
                {
                    AlertPopup.Create(Localization.GetMessage("ClansPopupClan.JoinClanConnectionError"));
                }
            }
            else
            {
                Close();
                JObject lastEvent = r.result.Object("currentEvent");
                // Missing event fields fall back to id -1 and an activeTo of DateTime.MaxValue.
                BravelandOnline.Core.Player.current.chestClan.JoinClan(lastEvent.Int("id", -1), lastEvent.DateTimeUtc("activeTo", DateTime.MaxValue),
                    r.result.DateTimeUtc("timeCurrent"), r.result.Bool("isFirstClan"));
                AlertPopup.Create(string.Format(Localization.GetMessage("ClansPopupClan.JoiningClan2"), clanName)).onClose = delegate (AlertPopup p)
                {
                    Popup.Spawn(Resources.Load<ClansPopupClan>("Prefabs/ClansPopupClan"));
                };
                yield break;
            }
        }
        _locking = false;
        _joinClanCoroutine = null;
    }

    /// <summary>
    /// Builds a new Clan from the server JSON, replacing any previous one, and sorts participants
    /// with CompareMembers. Each of the three events is created by the factory from its "type"
    /// string. When its ReadJson fails and the created event's type is not None, it is replaced by
    /// a default event made from an empty type and read again. The current event is created with
    /// false and the other two with true.
    /// </summary>
    private void ReadJson(JObject obj)
    {
        _clan = new Clan();

        _clan.id = obj.Int("id");
        _clan.name = obj.String("name");
        _clan.infoClan = obj.String("info");
        _clan.timeEndChestUtc = obj.DateTimeUtc("timeEndChest");
        _clan.timeNow = obj.DateTimeUtc("timeNow");

        _clan.prevTimeEndChestUtc = obj.DateTimeUtc("prevTimeEndChest");
        _clan.prevStars = obj.Int("prevStars");
        _clan.countUnreadMessages = obj.Int("countUnreadMessages");
        _clan.minRating = obj.Int("minRating");
        _clan.entry = (ClanEntryType)obj.Int("entry");
        _clan.rating = obj.Int("rating");
        _clan.stars = obj.Int("stars");
        _clan.topPlayersCount = obj.Int("topPlayersCount");
        _clan.rewardedPlayersCount = obj.Int("rewardedPlayersCount");
        _clan.prevEventValue = obj.Int("prevEventValue");
        _clan.eventValue = obj.Int("eventValue");
        _clan.language = obj.String("language");

        _leaderAbsenceInDays = obj.Int("leaderAbsenceInDays");
        
        var participantsObj = obj.Array("participants");
        // A missing or empty "participants" array still yields an empty list, so later loops can
        // use Count without a null check.
        if (participantsObj != null && participantsObj.Count > 0)
        {
            _clan.participant = new List<Participant>(participantsObj.Count);
            for (int i = 0; i < participantsObj.Count; i++)
            {
                var member = participantsObj[i];

                _clan.participant.Add(new Participant
                {
                    id = member.Int("id"),
                    name = member.String("name"),
                    rating = member.Int("rating"),
                    stars = member.Int("stars"),
                    resources = member.Int("resources"),
                    eventValue = member.Int("eventValue"),
                    role = (ClanRole)member.Int("role"),
                    prevEventGoldValue = member.Int("prevEventGoldValue"),
                    prevEventStarsValue = member.Int("prevEventStarsValue"),
                    isOnline = member.Bool("isOnline"),
                    timeLapse = member.Int("timeLapse"),
                    lastContribution = member.Int("lastContribution"),
                });
            }
        }
        else
        {
            _clan.participant = new List<Participant>();
        }
        _clan.participant.Sort(CompareMembers);

        _clan.permissions = (ClanPermissions)obj.Int("permissions");

        var currentEventObj = obj.Object("currentEvent");
        _clan.currentClanEvent = ChestClanEventBase.Create(currentEventObj != null ? currentEventObj.String("type") : string.Empty, _clan, false);
        if (!_clan.currentClanEvent.ReadJson(currentEventObj) && _clan.currentClanEvent.chestType != ChestClanType.None)
        {
            _clan.currentClanEvent = ChestClanEventBase.Create(string.Empty, _clan, false);
            _clan.currentClanEvent.ReadJson(currentEventObj);
        }

        var previousEventObj = obj.Object("previousEvent");
        _clan.previousClanEvent = ChestClanEventBase.Create(previousEventObj != null ? previousEventObj.String("type") : string.Empty, _clan, true);
        if (!_clan.previousClanEvent.ReadJson(previousEventObj) && _clan.previousClanEvent.chestType != ChestClanType.None)
        {
            _clan.previousClanEvent = ChestClanEventBase.Create(string.Empty, _clan, true);
            _clan.previousClanEvent.ReadJson(previousEventObj);
        }

        var upcomingEventObj = obj.Object("upcomingEvent");
        _clan.upcomingClanEvent = ChestClanEventBase.Create(upcomingEventObj != null ? upcomingEventObj.String("type") : string.Empty, _clan, true);
        if (!_clan.upcomingClanEvent.ReadJson(upcomingEventObj) && _clan.upcomingClanEvent.chestType != ChestClanType.None)
        {
            _clan.upcomingClanEvent = ChestClanEventBase.Create(string.Empty, _clan, true);
            _clan.upcomingClanEvent.ReadJson(upcomingEventObj);
        }
    }

    /// <summary>
    /// Orders members before candidates, and each group by rating from high to low. For example,
    /// member 900, candidate 1500 and member 1200 sort as member 1200, member 900, candidate 1500.
    /// Equal ratings keep no guaranteed order under List.Sort.
    /// </summary>
    private int CompareMembers(Participant a, Participant b)
    {
        if (a.role == ClanRole.Candidate && b.role == ClanRole.Candidate)
        {
            return b.rating.CompareTo(a.rating);
        }
        else if (a.role == ClanRole.Candidate)
        {
            return 1;
        }
        else if (b.role == ClanRole.Candidate)
        {
            return -1;
        }
        return b.rating.CompareTo(a.rating);
    }
#pragma warning disable 0649
    public UnityEngine.GameObject upperButtons2;
    public UnityEngine.GameObject upperButtons3;
    public UnityEngine.GameObject join;
    public UnityEngine.GameObject apply;

    public PPSpriteButton closeButton;
    public PPSpriteButton nextButton;
    public PPSpriteButton prevButton;
    public PPSpriteButton infoButton;
    public PPSpriteButton applyButton;
    public PPSpriteButton helpButton;

    public PPOpacityController opacityStarsClan;

    // The fields for the Full Clan Display
    public PPTextMesh clanName;
    public PPTextMesh clanRating;
    public PPTextMesh clanSize;

    public PPTextMesh nameParticipants;
    public PPTextMesh ratingParticipants;
    public PPTextMesh starsParticipants;
    public PPTextMesh roleParticipants;
    public PPTextMesh resourcesParticipants;
    public PPTextMesh onlineStatusParticipants;

    public PPTextMesh allStars;
    public PPTextMesh timeText;
    public PPTextMesh collectedText;
    public PPTextMesh lockedText;

    public PPTextMesh numberChestLabel;
    public PPTextMesh chatButtonLabel;
    public PPTextMesh joinButtonLabel;
    public PPTextMesh observingLabel;
    /// <summary>
    /// Description input. It stays disabled except during an edit started by settingsButton[0].
    /// </summary>
    public InputField infoClan;

    public ClansPopupClans clansPopupClansPrototype;
    public ClansPopupInfo clansPopupInfoPrototype;
    public ClansPopupSetting clansPopupSettingPrototype;
    public ClansPopupChest clansPopupChestPrototype;
    public BravelandOnline.Shop2ChestResultPopup chestResultPopupPrototype;
    public HeroProfilePopup heroProfilePopupPrototype;

    public PPSprite iconChest;
    public PPSprite iconTypeChest;

    // Various settings and status icons used in this page
    public PPSprite[] iconStars;
    /// <summary>
    /// Per-row online indicators. ConfigurePage indexes iconOnlineFrame with iconOnline's length,
    /// so the two arrays must be the same size.
    /// </summary>
    public PPSprite[] iconOnline;
    public PPSprite[] iconOnlineFrame;
    public PPOpacityController[] iconResources;
    /// <summary>
    /// Index 0 is the description-edit button. Indices 1 to MaxCountParticipantsOnPage are the
    /// per-row settings buttons, so the array needs at least six entries.
    /// </summary>
    public PPSpriteButton[] settingsButton;
    public PPSpriteButton[] playerInfoButtons;

    /// <summary>
    /// True when the loaded clan is shown read-only. It can be set by the not_found fallback even
    /// when clanId is the player's own.
    /// </summary>
    private bool _isObserving;
    private int _numPage;
    private int _countMembers;
    /// <summary>
    /// The current page's slice of _clan.participant, refilled by GetPage.
    /// </summary>
    List<Participant> _participants;
    ClanRole _currentRole;
    private string _prevInfoClan;
    private Color _prevColorInfoClan;
    private int _leaderAbsenceInDays;
    private string _clanInfoText;
    private bool _isLoaded;
    private Clan _clan;
    private IEnumerator _timerCoroutine;
    /// <summary>
    /// Shared busy flag. It is set by edits, prompts, profile views and requests, and cleared when
    /// each of them ends.
    /// </summary>
    private bool _locking;
    private IEnumerator _leaveClanCoroutine;
    private IEnumerator _saveInfoClanCoroutine;
    private IEnumerator _joinClanCoroutine;
#pragma warning restore 0649
}
