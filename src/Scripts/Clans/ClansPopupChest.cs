/*
 * Shows a clan's previous-event participants as a paged table of names, stars, chest levels and
 * last contribution times, ten rows per page, and lets the current player claim their chest.
 * OnConfigure copies the clan's participants into a working list, sorts it, assigns each entry a
 * chest level and renders the first page; it relies on the lists created in OnPreConfigure. The
 * paging buttons move through that working list. Claiming runs the event's ConsumeChest coroutine,
 * then calls onRefresh and closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using RalteNex;
using RalteNex.Tools;
using BravelandOnline.Core;

public class ClansPopupChest : Popup
{
    /// <summary>
    /// Page size shared by GetPage, IsLastPage and the row numbering in ConfigurePage.
    /// </summary>
    private const int MaxCountParticipantsOnPage = 10;
    private int _numPage;
    private string _extraText;
    private string _regularText;
    private bool _extraRewardAvailable;
    /// <summary>
    /// Holds only the rows of the page being shown, rebuilt by GetPage on every page change.
    /// </summary>
    private List<ClansPopupClan.Participant> _participants;
    /// <summary>
    /// Full sorted participant list that every page is sliced from.
    /// </summary>
    private List<ClansPopupClan.Participant> _tmpParticipants;

    public PPSpriteButton nextButton;
    public PPSpriteButton prevButton;
    public PPSpriteButton applyButton;
    public PPSpriteButton closeButton;

    public PPTextMesh rewardText;
    public PPTextMesh collectedText;
    public PPTextMesh unavailableText;

    public PPTextMesh nameParticipants;
    public PPTextMesh numberChestLabel;
    public PPTextMesh starsParticipants;
    public PPTextMesh chestLevels;
    public PPTextMesh lastContributions;

    public PPSprite[] iconStars;

    /// <summary>
    /// Base chest level. Participants with stars get it, and when extra rewards apply the top rows
    /// get one or two more.
    /// </summary>
    [NonSerialized] public int numChest;
    [NonSerialized] public ClansPopupClan.Clan clan;
    [NonSerialized] public Action onRefresh;

    protected override void OnPreConfigure()
    {
        _extraText = Localization.GetMessage("ClansPopupChest.BestPlayers");
        _regularText = Localization.GetMessage("ClansPopupChest.Desc");
        _numPage = 0;
        _participants = new List<ClansPopupClan.Participant>(MaxCountParticipantsOnPage);
        _tmpParticipants = new List<ClansPopupClan.Participant>();
    }

    protected override void OnConfigure()
    {
        Initialize();

        closeButton.Tap = CloseHandler;
        // The guard keeps _numPage between the first and last page. After each move the rows are
        // rebuilt and the buttons are re-enabled or disabled.
        nextButton.Tap = b =>
                         {
                             if (IsLastPage(_numPage))
                             {
                                 return;
                             }

                             _numPage++;
                             ConfigurePage();
                             ConfigureButton();
                         };
        prevButton.Tap = b =>
                         {
                             if (IsFirstPage(_numPage))
                             {
                                 return;
                             }

                             _numPage--;
                             ConfigurePage();
                             ConfigureButton();
                         };
    }

    private void OnTapApplyButton(PPButtonBase b)
    {
        StartCoroutine(DoApplyTap());
    }

    /// <summary>
    /// Waits for ConsumeChest to finish before notifying the owner and closing.
    /// </summary>
    private IEnumerator DoApplyTap()
    {
        ValueRef<bool> result = new ValueRef<bool>();
        yield return StartCoroutine(clan.previousClanEvent.ConsumeChest(result));

        if (onRefresh != null)
        {
            onRefresh();
        }

        Close();
    }

    private void Initialize()
    {
        // Without a clan nothing is filled and the apply button gets no handler.
        if (clan == null)
        {
            return;
        }

        for (int i = 0; i < iconStars.Length; i++)
        {
            clan.previousClanEvent.SetIconEvent(iconStars[i]);
        }

        // Sorting a copy leaves the order of clan.participant untouched.
        for (int i = 0; i < clan.participant.Count; i++)
        {
            _tmpParticipants.Add(clan.participant[i]);
        }

        InitializeParticipants();
        ConfigurePage();
        ConfigureButton();

        applyButton.Tap = OnTapApplyButton;
    }

    private void InitializeParticipants()
    {
        // Sorted by stars, most first; see CompareMembers for how ties are ordered.
        _tmpParticipants.Sort(CompareMembers);

        int rewardPlayerCount = 0;
        for (int i = 0; i < _tmpParticipants.Count; i++)
        {
            int stars = _tmpParticipants[i].prevEventStarsValue;
            // With numChest 3, a participant with stars shows "3" and one without shows "-".
            _tmpParticipants[i].chestLevel = stars == 0 ? "-" : numChest.ToString();

            if (stars > 0)
            {
                rewardPlayerCount++;
            }
        }

        // Extra rewards need at least topPlayersCount participants with stars. With numChest 3 and
        // rewardedPlayersCount 3, the first three sorted rows read "5", "4", "4".
        if (rewardPlayerCount >= clan.topPlayersCount)
        {
            _extraRewardAvailable = true;
            rewardText.text = string.Format("{0}\n{1}", _extraText, _regularText);
            _tmpParticipants[0].chestLevel = (numChest + 2).ToString();
            for (int i = 1; i < clan.rewardedPlayersCount; i++)
            {
                _tmpParticipants[i].chestLevel = (numChest + 1).ToString();
            }
        }
        else
        {
            _extraRewardAvailable = false;
            rewardText.text = string.Format("{0}", _regularText);
        }

        // Only the first entry matching the current user is handled. With stars, their chest level
        // is shown and claiming is enabled. Without, the label shows "0", claiming is disabled,
        // the chest is marked collected for this event id, the player is saved and onRefresh
        // fires.
        for (int i = 0; i < _tmpParticipants.Count; i++)
        {
            if (_tmpParticipants[i].id == Player.current.userId)
            {
                int stars = _tmpParticipants[i].prevEventStarsValue;
                if (stars > 0)
                {
                    numberChestLabel.text = _tmpParticipants[i].chestLevel;
                    collectedText.gameObject.SetActive(true);
                    unavailableText.gameObject.SetActive(false);
                    applyButton.IsEnabled = true;
                }
                else
                {
                    numberChestLabel.text = "0";
                    collectedText.gameObject.SetActive(false);
                    unavailableText.gameObject.SetActive(true);
                    applyButton.IsEnabled = false;
                    Player.current.chestClan.CollectChest(clan.previousClanEvent.id);
                    Player.current.Save(false);

                    if (onRefresh != null)
                    {
                        onRefresh();
                    }
                }
                break;
            }
        }
    }

    private void ConfigurePage()
    {
        // Fills _participants with this page's slice before the rows are built.
        GetPage(_numPage);

        // Hides every star icon; only rendered rows switch theirs back on. The loop below indexes
        // iconStars by row, so there must be at least as many icons as rows on a page.
        for (int i = 0; i < iconStars.Length; i++)
        {
            iconStars[i].opacity = 0f;
        }

        StringBuilder nameBuilder = new StringBuilder();
        StringBuilder starsPartBuilder = new StringBuilder();
        StringBuilder chestBuilder = new StringBuilder();
        StringBuilder contributionBuilder = new StringBuilder();

        for (int i = 0; i < _participants.Count; i++)
        {
            // Numbering continues across pages: on page 1, row index 2 is shown as 13.
            string nameStr = (i + 1 + _numPage * MaxCountParticipantsOnPage) + ". " + Utilities.ScaleStringWidth(_participants[i].name, 30);
            string numChestStr = _participants[i].chestLevel;

            // The current user's row is green even with zero stars; other zero-star rows are gray.
            if (_participants[i].id == Player.current.userId)
            {
                nameStr = string.Format("<color=#1b8200ff>{0}</color>", nameStr);
            }
            else if (_participants[i].prevEventStarsValue == 0)
            {
                nameStr = string.Format("<color=#666666ff>{0}</color>", nameStr);
            }

            // Chest colors apply only on the first page when extra rewards are active: orange for
            // the top row, blue for the other rewarded rows.
            if (_extraRewardAvailable && _numPage == 0 && i == 0)
            {
                numChestStr = string.Format("<color=#d45500ff>{0}</color>", numChestStr);
            }
            else if (_extraRewardAvailable && _numPage == 0 && i < clan.rewardedPlayersCount)
            {
                numChestStr = string.Format("<color=#2c5aa0ff>{0}</color>", numChestStr);
            }

            nameBuilder.Append(nameStr);
            chestBuilder.Append(numChestStr);
            starsPartBuilder.Append(_participants[i].prevEventStarsValue);
            contributionBuilder.Append(_participants[i].lastContribution > 0 ? Utilities.MakeTime(_participants[i].lastContribution) : "-");

            // Rows are joined with newlines and have no trailing break, so the four text columns
            // line up row by row.
            if (i < _participants.Count - 1)
            {
                nameBuilder.Append("\n");
                chestBuilder.Append("\n");
                starsPartBuilder.Append("\n");
                contributionBuilder.Append("\n");
            }

            iconStars[i].opacity = 1.0f;
        }

        nameParticipants.text = nameBuilder.ToString();
        chestLevels.text = chestBuilder.ToString();
        starsParticipants.text = starsPartBuilder.ToString();
        lastContributions.text = contributionBuilder.ToString();
    }

    private void ConfigureButton()
    {
        prevButton.IsEnabled = !IsFirstPage(_numPage);
        nextButton.IsEnabled = !IsLastPage(_numPage);
    }

    private bool IsFirstPage(int num)
    {
        return num == 0;
    }

    private bool IsLastPage(int num)
    {
        // True when this page reaches the end of the list. With 25 participants page 2 is last (30
        // >= 25), and with 20 participants page 1 is last (20 >= 20). An empty list makes page 0
        // last.
        return (num + 1) * MaxCountParticipantsOnPage >= _tmpParticipants.Count;
    }

    private void GetPage(int num)
    {
        _participants.Clear();
        // Takes the half-open range from num*10 up to the list end or (num+1)*10, whichever is
        // smaller.
        var toValue = Mathf.Min(_tmpParticipants.Count, (num + 1) * MaxCountParticipantsOnPage);
        var fromValue = num * MaxCountParticipantsOnPage;
        for (int i = fromValue; i < toValue; i++)
        {
            _participants.Add(_tmpParticipants[i]);
        }
    }

    /// <summary>
    /// A negative result puts a before b. If both have zero stars, they are ordered by name. If
    /// their stars are equal, the smaller lastContribution comes first. Otherwise the one with more
    /// stars comes first, so a zero-star member always sorts after one with stars.
    /// </summary>
    private int CompareMembers(ClansPopupClan.Participant a, ClansPopupClan.Participant b)
    {
        int prevStarsA = a.prevEventStarsValue;
        int prevStarsB = b.prevEventStarsValue;
        if (prevStarsA == 0 && prevStarsB == 0)
        {
            return a.name.CompareTo(b.name);
        }

        if (prevStarsA == prevStarsB)
        {
            return a.lastContribution.CompareTo(b.lastContribution);
        }

        return prevStarsB.CompareTo(prevStarsA);
    }
}
