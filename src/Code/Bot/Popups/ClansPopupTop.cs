/*
 * Shows a paged clan leaderboard whose rows come from a server ladder request, cached in static
 * fields so that every instance of the popup shares them. OnPreConfigure fixes the page size, and
 * OnConfigure wires the buttons and starts ConfigureCoroutine. That coroutine calls Request and
 * polls _isCompleted, which Request sets at once on a cache hit or OnRequest sets when the server
 * answers. It then picks the event icon, renders the current page, enables paging and fades the
 * popup in. ConfigurePage fills four text columns joined by newlines, colours the player's own
 * clan and binds each row's detail button. ClearCache resets the shared cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BravelandOnline.Core;
using RalteNex;
using LitJson;
using UnityEngine;

public class ClansPopupTop : Popup
{
    /// <summary>
    /// Количество сообщений, не прочитанных в клан чате
    /// </summary>
    [NonSerialized]
    public int countUnreadMessages;

    /// <summary>
    /// Width limit passed to Utilities.ScaleTextWidth for each numbered clan name line.
    /// </summary>
    private const int MaxSizeWidthNameClan = 405;
    /// <summary>
    /// Used in OnRequest when the server sends a maxCount of zero or less.
    /// </summary>
    private const int MaxCountTopPlayersDefault = 500;
    /// <summary>
    /// Через сколько базу клановой лестницы считаем устаревшей
    /// </summary>
    private const double TimeLastRequestExpires = 900;
    /// <summary>
    /// Кеш для хранения последнего запроса
    /// </summary>
    private static bool s_isGlobal;
    /// <summary>
    /// Null means no ladder has been cached. Request compares the seconds since this time against
    /// TimeLastRequestExpires, which is 900 s (15 minutes).
    /// </summary>
    private static DateTime? s_timeLastRequestUtc;
    /// <summary>
    /// Row limit from the last server answer, replaced by MaxCountTopPlayersDefault when it is not
    /// positive.
    /// </summary>
    private static int s_maxCount;
    /// <summary>
    /// Locale string from the last successful answer. OnConfigure reads it into _playerLanguage,
    /// and null becomes an empty string.
    /// </summary>
    private static string s_locale;
    /// <summary>
    /// Event type that decides the icon and the value shown in the stars column. It falls back to
    /// None when the server value cannot be parsed.
    /// </summary>
    private static ChestClanType s_eventType;
    /// <summary>
    /// Кеш клановой лестницы
    /// </summary>
    private static List<ClansInfo> s_topClans = new List<ClansInfo>();

    /// <summary>
    /// One ladder row, filled from a JSON entry in OnRequest. Its members value comes from the
    /// entry's "size" field and its language from "locale".
    /// </summary>
    internal struct ClansInfo
    {
        public int id;
        public string name;
        public int stars;
        public int eventValue;
        public int members;
        public int rating;
        public string language;
    }

    public PPSpriteButton closeButton;

    public PPSpriteButton clanButton;
    /// <summary>
    /// На следующую страницу
    /// </summary>
    public PPSpriteButton nextButton;
    /// <summary>
    /// На предыдущую страницу
    /// </summary>
    public PPSpriteButton prevButton;
    /// <summary>
    /// Кнопка настройки локали
    /// </summary>
    public PPSpriteButton localLanguageButton;
    public  PPSprite localLanguageSprite;

    public PPSprite iconWaiting;

    public PPTextMesh ClanNameLeft;
    public PPTextMesh ClanRatingRight;
    public PPTextMesh membersLabel;
    public PPTextMesh starsLabel;
    public PPTextMesh chatButtonLabel;

    public GameObject upperButtons2;
    public GameObject upperButtons3;

    public ClansPopupClans clansPopupClansPrototype;

    public PPSprite[] iconMembers;
    public PPSprite[] iconStars;
    public PPSprite[] iconRating;
    public PPButtonBase[] helpButton;

    public PPOpacityController controller;
    /// <summary>
    /// The value 10 is only an initial value, because OnPreConfigure recomputes it from the slot
    /// arrays before any page is drawn.
    /// </summary>
    private int CountOnePage = 10;
    /// <summary>
    /// Текущая страница
    /// </summary>
    private int _numPage;
    /// <summary>
    /// Kept so that OnDestroy can stop a coroutine that is still running. It is set back to null
    /// when the coroutine finishes normally.
    /// </summary>
    private IEnumerator _configureCoroutine;
    /// <summary>
    /// Set to false by Request and to true once cached or server data is ready. ConfigureCoroutine
    /// waits on it.
    /// </summary>
    private bool _isCompleted;
    /// <summary>
    /// Read only after _isCompleted is set, and false leads to the error alert.
    /// </summary>
    private bool _isSuccessful;
    /// <summary>
    /// Empty when no locale is known. The region prompt uses this to choose its wording.
    /// </summary>
    private string _playerLanguage;
    private const string Local = "local";
    private const string AnyLanguage = "world";
    /// <summary>
    /// Поддержка лагов
    /// </summary>
    private bool _locking = false;

    /// <summary>
    /// Drops the shared ladder and clears the timestamp, so the next Request always asks the
    /// server.
    /// </summary>
    public static void ClearCache()
    {
        s_topClans.Clear();
        s_isGlobal = false;
        s_timeLastRequestUtc = null;
        s_maxCount = 0;
        s_locale = null;
        s_eventType = ChestClanType.None;
    }

    protected override void OnPreConfigure()
    {
        base.OnPreConfigure();

        _locking = false;

        // The page size is the smallest of the four slot arrays, so the index i % CountOnePage
        // stays valid for all of them. For example, lengths 10, 10, 8 and 10 give 8 rows per page.
        CountOnePage = Mathf.Min(iconMembers.Length, iconStars.Length);
        CountOnePage = Mathf.Min(iconRating.Length, CountOnePage);
        CountOnePage = Mathf.Min(helpButton.Length, CountOnePage);
    }

    protected override void OnConfigure()
    {
        _playerLanguage = (String.IsNullOrEmpty(ClansPopupTop.s_locale))?string.Empty:ClansPopupTop.s_locale;
        // Sets the sprite from the player's setting before data arrives. LanguageIcon later sets
        // it from s_isGlobal, as returned by the server or the cache.
        localLanguageSprite.startSprite = GlobalSingleton<Player>.current.isGlobalTop?AnyLanguage:Local;

        closeButton.Tap = CloseHandler;
        // Paging buttons change _numPage only inside the range, then refresh the button states and
        // redraw from the cached list without a new request.
        nextButton.Tap = b =>
        {
            if (isLastPage(_numPage))
            {
                return;
            }
            _numPage++;
            ConfigureButton();
            ConfigurePage();
        };
        prevButton.Tap = b =>
        {
            if (isFirstPage(_numPage))
            {
                return;
            }
            _numPage--;
            ConfigureButton();
            ConfigurePage();
        };
        // Asks for confirmation and, on Yes, flips the player's global setting and reruns
        // ConfigureCoroutine. Request reuses the cache only while s_isGlobal equals the new
        // setting. On a cache hit _numPage stays unchanged, while a server answer resets it to 0.
        localLanguageButton.Tap = b =>
        {
            PromptPopup p;
            p = PromptPopup.Create(String.Format(Localization.GetMessage("ClansPopupTop.Region1"), 
                                                (GlobalSingleton<Player>.current.isGlobalTop && _playerLanguage != string.Empty)?Localization.GetMessage("ClansPopupTop.Region2"):
                                                                                                         Localization.GetMessage("ClansPopupTop.GlobalTop")));

            p.onResult = r =>
            {
                if (r.result != PromptPopupResult.Yes)
                {
                    return;
                }
                GlobalSingleton<Player>.current.isGlobalTop = !GlobalSingleton<Player>.current.isGlobalTop;

                StartCoroutine(_configureCoroutine = this.ConfigureCoroutine());
			};
        };        
        chatButtonLabel.text = chatButtonLabel.text = 
            countUnreadMessages>0?string.Format( Localization.GetMessage("ClansPopupTop.UpperButtons3ChatButton0") , BravelandOnline.CommonUI.current.positiveColor.ToHex() , countUnreadMessages):Localization.GetMessage("ClansPopupTop.UpperButtons3ChatButton0");

        var clansCache = GlobalSingleton<Player>.current.cache.clans;
        // With no clan (id 0), the clan button is pointed at the clan-list popup prototype.
        if (clansCache.id == 0)
        {
            clanButton.ObjectReference = clansPopupClansPrototype.gameObject;
        }
        var clanPermissions = clansCache.id == 0 ? ClanPermissions.None : clansCache.permissions;
        // Members with the Gameplay permission get the three-button bar, and everyone else gets
        // the two-button bar.
        var upperButtons = (clanPermissions & ClanPermissions.Gameplay) != 0 ? upperButtons3 : upperButtons2;
        upperButtons.SetActive(true);

        var buttons = upperButtons.GetComponentsInChildren<PPButtonBase>();
        for (int i = 0; i < buttons.Length; ++i)
        {
            // Each upper button closes this popup and spawns the Popup found on the object that
            // its ObjectReference holds.
            buttons[i].Tap = delegate(PPButtonBase b)
            {
                Close();
                Spawn(b.ObjectReference.GetComponent<Popup>());
            };
        }

        _numPage = 0;
        // The handle is stored so that OnDestroy can stop the coroutine.
        StartCoroutine(_configureCoroutine = ConfigureCoroutine());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Stops a ConfigureCoroutine that is still waiting or fading, so it does not touch
        // components after destruction.
        if (_configureCoroutine != null)
        {
            StopCoroutine(_configureCoroutine);
        }
    }

    /// <summary>
    /// Derives every button state name from one base name, for example "world" gives "world_tap",
    /// "world_hover" and "world_disabled".
    /// </summary>
    private void LanguageIcon(bool global)
    {
        var startSprite = global? AnyLanguage:Local;
        localLanguageSprite.startSprite = startSprite;
        localLanguageSprite.Play(startSprite);

        localLanguageButton.NormalState = startSprite;
        localLanguageButton.PressedState = startSprite + "_tap";
        localLanguageButton.HoverState = startSprite + "_hover";
        localLanguageButton.DisabledState = startSprite + "_disabled";
    }

    private IEnumerator ConfigureCoroutine()
    {
        // On a cache hit Request has already set _isCompleted, so the loop below exits without
        // waiting a frame.
        Request();

        while (!_isCompleted)
        {
            yield return null;
        }

        if (!_isSuccessful)
        {
            var alert = AlertPopup.Create(Localization.GetMessage("ClansPopupTop.CantGetClanList"));
            alert.onClose = delegate(AlertPopup p)
            {
            };
            yield break;
        }
        // Every stars icon gets the same animation for the current event type, and unknown types
        // fall back to "star".
        for (int i = 0; i < iconStars.Length; ++i)
        {
            switch(s_eventType)
            {
                case ChestClanType.Stars:
                    iconStars[i].Play("star");
                break;
                case ChestClanType.OnlineWin:
                    iconStars[i].Play("banner_win");
                break;
                case ChestClanType.StarsOnlineWin:
                    iconStars[i].Play("banner_win_star");
                break;
                case ChestClanType.StarsOnlineKills:
                    iconStars[i].Play("banner_kill_star");
                break;
                case ChestClanType.OnlineKills:
                    iconStars[i].Play("medal_kills");
                break;
                default:
                    iconStars[i].Play("star");
                break;
            }
        }
        // Drawn before the fade starts, so the rows become visible as the opacity rises.
        ConfigurePage();
        ConfigureButton();        
        yield return null;

        // A linear fade over 0.5 s. At time 0.25 the content opacity is 0.5 and the waiting icon
        // is also at 0.5.
        var time = 0.0f;
        var appearTime = 0.5f;
        while (time < appearTime)
        {
            controller.opacity = Mathf.Lerp(0f, 1f, time / appearTime);
            if (iconWaiting)
            {
                iconWaiting.opacity = 1f - controller.opacity;
            }

            time += Time.deltaTime;
            yield return null;
        }
        // The loop can end just below 1 because of frame steps, so full opacity is set here.
        controller.opacity = 1.0f;
        // The waiting icon is destroyed after the first fade, so a later rerun finds it null and
        // skips it.
        if (iconWaiting)
        {
            iconWaiting.opacity = 0f;
            Destroy(iconWaiting.gameObject);
        }

        _configureCoroutine = null;
    }

    private void ConfigurePage()
    {
        // Hides every slot first, so that slots past the last row of a short final page stay
        // hidden.
        for (int i = 0; i < CountOnePage; ++i)
        {
            iconMembers[i].opacity = 0f;
            iconRating[i].opacity = 0f;
            iconStars[i].opacity = 0f;
            helpButton[i].IsEnabled = false;
        }

        StringBuilder strBldClansName = new StringBuilder();
        StringBuilder strBldClansRating = new StringBuilder();
        StringBuilder strBldClansMembers = new StringBuilder();
        StringBuilder strBldClansStars = new StringBuilder();
		// With 10 rows per page, page 2 starts at index 20. With 25 clans, countItem is min(30,
		// 25) = 25, which draws ranks 21 to 25.
		int startIndex = _numPage * CountOnePage;
		int countItem = Mathf.Min(startIndex + CountOnePage, s_topClans.Count);

        for (int i = startIndex; i < countItem; ++i)
        {
            // Each numbered name goes through ClanNameLeft so it can be scaled to the width limit,
            // and is then read back. The label is overwritten with the full column at the end.
            string numAndName = (i+1).ToString()+". "+ s_topClans[i].name;
            ClanNameLeft.text = numAndName;
            Utilities.ScaleTextWidth(ClanNameLeft, MaxSizeWidthNameClan);

            // Свой клан выделяется цветом
            if (s_topClans[i].id == GlobalSingleton<Player>.current.cache.clans.id)
            {
                strBldClansName.Append("<color=#1b8200ff>");
                strBldClansRating.Append("<color=#1b8200ff>");
                strBldClansMembers.Append("<color=#1b8200ff>");
                strBldClansStars.Append("<color=#1b8200ff>");
            }

            strBldClansName.Append(ClanNameLeft.text);
            strBldClansRating.Append(s_topClans[i].rating);
            strBldClansMembers.Append(s_topClans[i].members);
            // Shows stars for star-based events and for the enum's default value, and eventValue
            // for the other event types.
            strBldClansStars.Append((s_eventType == ChestClanType.Stars || s_eventType == default(ChestClanType) || s_eventType == ChestClanType.StarsOnlineWin || s_eventType == ChestClanType.StarsOnlineKills) ? s_topClans[i].stars : s_topClans[i].eventValue);
			// Row position within the page, which selects the slot whose icons and button belong
			// to this row.
			int numItemOnPage = i % CountOnePage;
            iconMembers[numItemOnPage].opacity = 1f;
            iconStars[numItemOnPage].opacity = 1f;
            iconRating[numItemOnPage].opacity = 1f;
            helpButton[numItemOnPage].IsEnabled = true;

            // Copied to a local, so each row's handler keeps its own clan id rather than a later
            // loop value.
            var clanId = s_topClans[i].id;
            helpButton[numItemOnPage].Tap = b =>
            {
                //Поддержка lags
                if (_locking)
                    return;
                // Blocks repeated taps from opening several detail popups until the opened one
                // closes.
                _locking = true;

                var clansPopupClan = (ClansPopupClan)Spawn(Resources.Load<ClansPopupClan>("Prefabs/ClansPopupClan"));
                clansPopupClan.clanId = clanId;
                // If the player's clan changed while the detail popup was open, the leaderboard
                // closes.
                int myIdClan = GlobalSingleton<Player>.current.cache.clans.id;
                clansPopupClan.onClose = delegate(ClansPopupClan p)
                {
                    if (myIdClan != GlobalSingleton<Player>.current.cache.clans.id)
                    {
                        Close();
                    }

                    //Поддержка lags
                    _locking = false;
                };
            };

            // Конец выделения цветом
            if (s_topClans[i].id == GlobalSingleton<Player>.current.cache.clans.id)
            {
                strBldClansName.Append("</color>");
                strBldClansRating.Append("</color>");
                strBldClansMembers.Append("</color>");
                strBldClansStars.Append("</color>");
            }

            // Rows are separated by newlines with no trailing one, so each column's lines stay
            // aligned with the slots.
            if (i != countItem - 1)
            {
                strBldClansName.Append("\n");
                strBldClansRating.Append("\n");
                strBldClansMembers.Append("\n");
                strBldClansStars.Append("\n");
            }
        }
        ClanNameLeft.text = strBldClansName.ToString();
        ClanRatingRight.text = strBldClansRating.ToString();
        membersLabel.text = strBldClansMembers.ToString();
        starsLabel.text = strBldClansStars.ToString();
    }

    /// <summary>
    /// Настраивает доступность кнопки для перехода между страниц
    /// </summary>
    private void ConfigureButton()
    {
        // Page 0 disables the previous button, and the last page disables the next button.
        prevButton.IsEnabled = !isFirstPage(_numPage);
        nextButton.IsEnabled = !isLastPage(_numPage);
    }

    /// <summary>
    /// Первая ли страница
    /// </summary>
    /// <param name="num">Номер страницы</param>
    /// <returns></returns>
    private bool isFirstPage(int num)
    {
        if (num == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Последняя ли страница
    /// </summary>
    /// <param name="num">Номер страницы</param>
    /// <returns></returns>
    private bool isLastPage(int num)
    {
        // This is true when the next page would start past the list end. For 25 clans, page 1
        // checks 20 >= 25 (false) and page 2 checks 30 >= 25 (true). An empty list makes page 0
        // the last page.
        if (((num + 1) * CountOnePage) >= s_topClans.Count)
        {
            return true;
        }
        return false;
    }

    private void Request()
    {
        _isCompleted = false;
        _isSuccessful = false;
        // The cache is reused only while it is less than 900 s old and its global flag matches the
        // player's setting. Otherwise the ladder is requested from the server, and OnRequest
        // handles the answer.
        if (s_timeLastRequestUtc != null && (DateTime.UtcNow - s_timeLastRequestUtc.Value).TotalSeconds < TimeLastRequestExpires && s_isGlobal == GlobalSingleton<Player>.current.isGlobalTop)
        {
            _isCompleted = true;
            _isSuccessful = true;

            LanguageIcon(s_isGlobal);
            return;
		}
        //  запрос на сервер
        GlobalSingleton<Remote>.current.GetClansLadder(GlobalSingleton<Player>.current.isGlobalTop).OnCompleted(OnRequest);
    }
    // Если в кеше кланов не себя то подставляем себя в кеш 
    private void AddYourselfClantoTop()
    {
        for (int i = 0; i < s_topClans.Count; ++i)
        {
            if (s_topClans[i].id == GlobalSingleton<Player>.current.cache.clans.id)
            {
                s_topClans.RemoveAt(i);
                break;
            }
        }

        if (s_topClans.Count == 0)
        {
            s_topClans.Add(
                new ClansInfo
                {
                    id = GlobalSingleton<Player>.current.cache.clans.id,
                    name = GlobalSingleton<Player>.current.cache.clans.name,
                    rating = GlobalSingleton<Player>.current.cache.clans.rating
                });
            return;
        }
        int count = s_topClans.Count;
        for (int i = 0; i < count; ++i)
        {
            if (s_topClans[i].rating < GlobalSingleton<Player>.current.cache.clans.rating ||
                (s_topClans[i].rating == GlobalSingleton<Player>.current.cache.clans.rating &&
                s_topClans[i].name.CompareTo(GlobalSingleton<Player>.current.cache.clans.name) > 0))
            {
                s_topClans.Insert(
                    i,
                    new ClansInfo
                    {
                        id = GlobalSingleton<Player>.current.cache.clans.id,
                        name = GlobalSingleton<Player>.current.cache.clans.name,
                        rating = GlobalSingleton<Player>.current.cache.clans.rating
                    });
                break;
            }
        }

        count = s_topClans.Count;
        while (count > s_maxCount)
        {
            s_topClans.RemoveAt(count - 1);
            --count;
        }
    }

    private void OnRequest(RemoteRequest request)
    {
        // A destroyed Unity object compares as false. A late answer then returns before it changes
        // the static cache or the flags.
        if (!this)
        {
            return;
        }

        // On failure the previous cache stays in place, and the coroutine shows an error.
        if (request.status != RemoteRequestStatus.Success)
        {
            _isSuccessful = false;
            _isCompleted = true;
            return;
        }
        _numPage = 0;

        s_isGlobal = request.result.Bool("isCluster");

        s_maxCount = request.result.Int("maxCount");
        if (s_maxCount <= 0)
        {
            s_maxCount = MaxCountTopPlayersDefault;
        }

        try
        {
            // Enum.Parse throws on a missing or unknown name. The catch maps such values to None.
            s_eventType = (ChestClanType)ChestClanType.Parse(typeof(ChestClanType),request.result.String("eventType"));
        }
        catch
        {
            s_eventType = ChestClanType.None;
        }
        
        JArray clans = request.result.Array("ladder");
        // With no ladder array the request counts as failed. The flag, limit and event type are
        // already replaced, but the list and timestamp are kept.
        if (clans == null)
        {
            _isCompleted = true;
            _isSuccessful = false;
            return;
        }
        else
        {
            s_locale = request.result.String("locale");
            _playerLanguage = ClansPopupTop.s_locale;
        }

        // The cached list is replaced as a whole, in the order the server sent it.
        s_topClans.Clear();
        for (int i = 0; i < clans.Count; ++i)
        {
            var clan = clans[i];

            s_topClans.Add(
                new ClansInfo
                {
                    id = clan.Int("id"),
                    name = clan.String("name"),
                    rating = clan.Int("rating"),
                    members = clan.Int("size"),
                    stars = clan.Int("stars"),
                    eventValue = clan.Int("eventValue"),
                    language = clan.String("locale")
                });
        }
        
        LanguageIcon(s_isGlobal);

        // Stamped only after a full parse, which starts the 900-second reuse window in Request.
        s_timeLastRequestUtc = DateTime.UtcNow;
        _isCompleted = true;
        _isSuccessful = true;
    }
}
