/*
 * Shows a clan's policy, with its entry type, minimum rating and language, and lets a member with
 * the EditClan permission change and save it. Working copies hold the edits while the fields given
 * by the opener keep the saved values. needSave compares the two to mark the save label with "*"
 * and to allow saving. Each arrow tap changes one working value, then ConfigureButtons and
 * UpdatePopup refresh the display. SaveCoroutine sends the edit and, on success, copies the values
 * back and passes them to the parent ClansPopupClan.
 */
using LitJson;
using UnityEngine;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;

public class ClansPopupInfo : Popup
{
    /// <summary>
    /// Days of leader absence the label counts down from: 12 days absent shows 12 and 30 - 12 = 18
    /// remaining.
    /// </summary>
    private const int MaxCountAbsenseDaysLeader = 30;

	public PPSpriteButton closeButton;
	public PPSpriteButton saveButton;
	public PPSpriteButton EntryLeftButton;
	public PPSpriteButton EntryRightButton;
	public PPSpriteButton RatingLeftButton;
	public PPSpriteButton RatingRightButton;
	public PPSpriteButton LanguageLeftButton;
	public PPSpriteButton LanguageRightButton;
	public PPSprite iconEntry;
	public PPTextMesh entryTypeText;
	public PPTextMesh minRatingText;
	public PPTextMesh clanLanguage;
	public PPTextMesh saveText;
	public PPTextMesh leaderText;
	public PPSpriteButtonDisabledOpacity[] disabledOpacityButton;

	/// <summary>
	/// These fields are read in OnConfigure, so the opener must assign them before configuration
	/// runs.
	/// </summary>
	[System.NonSerialized] public ClansPopupClan clanPopup;
	[System.NonSerialized] public ClanRole currentRole;
	[System.NonSerialized] public ClanEntryType entryType;
	[System.NonSerialized] public int minRating;
	[System.NonSerialized] public ClanPermissions laws;
	[System.NonSerialized] public int id;
    [System.NonSerialized] public int leaderAbsenceInDays;
    [System.NonSerialized] public bool isObserving;
	[System.NonSerialized] public string clanLanguageOrigin;
	/// <summary>
	/// Working copies of the policy, compared with minRating and entryType by needSave.
	/// </summary>
	private int _changedMinRating;
	private ClanEntryType _changedEntryType;
	private bool _locking;
	private bool editClan;
	/// <summary>
	/// The leader label's authored text, saved before it is overwritten and used later as the
	/// format string.
	/// </summary>
	private string _templateLeaderLabel;

	/// <summary>
	/// Index into _availableLanguages. Slot 0 is the "--" entry for any language, and each locale
	/// sits one slot after its position in the configuration.
	/// </summary>
	private int _languageCodeIndex;
	private LocalizationInfo[] _availableLanguages;

    private IEnumerator _saveCoroutine;

	protected override void OnPreConfigure()
	{
		base.OnPreConfigure();
		// Captured in OnPreConfigure because OnConfigure replaces leaderText.text with the
		// formatted result.
		_templateLeaderLabel = leaderText.text;
	}

	protected override void OnConfigure()
	{
		_changedMinRating = minRating;
		_changedEntryType = entryType;
        editClan = (laws & ClanPermissions.EditClan) !=0;
        saveButton.IsEnabled = editClan;
		EntryLeftButton.IsEnabled = editClan;
		EntryRightButton.IsEnabled = editClan;
		RatingLeftButton.IsEnabled = editClan;
		RatingRightButton.IsEnabled = editClan;
		LanguageLeftButton.IsEnabled = editClan;
		LanguageRightButton.IsEnabled = editClan;

		var configuration = (LocalizationConfiguration)Resources.Load("Configuration/PPLocalizationConfiguration",
			typeof (LocalizationConfiguration));

		// One extra slot for the "--" entry, so three configured locales give four choices.
		_availableLanguages = new LocalizationInfo[configuration.locales.Length + 1];

		_availableLanguages[0] = new LocalizationInfo()
		{
			language = SystemLanguage.Unknown,
			code = "--",
			title = Localization.GetMessage("ClansPopupInfo.Whatever")
		};

		for (int i = 0; i < configuration.locales.Length; i++)
		{
			_availableLanguages[i + 1] = configuration.locales[i];
		}

		// If no entry matches clanLanguageOrigin, the index keeps its earlier value, which starts
		// at 0, the "--" entry.
		for (int i = 0; i < _availableLanguages.Length; i++)
		{
			if (_availableLanguages[i].code == clanLanguageOrigin)
			{
				_languageCodeIndex = i;
				break;
			}
		}

		leaderText.opacity = 0f;
		if (editClan)
		{
			for (int i = 0; i < disabledOpacityButton.Length; i++)
			{
				disabledOpacityButton[i].disabledOpacity = 0.5f;
			}
		}
		// The countdown is hidden when the leader has not been away or when the popup is opened
		// for observing.
		if (leaderAbsenceInDays > 0 && !isObserving)
		{
			leaderText.opacity = 1f;
			// Four values fill the template: days absent, then days left out of 30. Each day count
			// is followed by the form of "day" Decline picks from the singular, genitive and
			// plural messages.
			leaderText.text = string.Format(_templateLeaderLabel, leaderAbsenceInDays,
				leaderAbsenceInDays.Decline(Localization.GetMessage("Common.Day"),
					Localization.GetMessage("Common.DayGenitive"), Localization.GetMessage("Common.DayPlural")),
				MaxCountAbsenseDaysLeader - leaderAbsenceInDays,
				(MaxCountAbsenseDaysLeader - leaderAbsenceInDays).Decline(Localization.GetMessage("Common.Day"),
					Localization.GetMessage("Common.DayGenitive"), Localization.GetMessage("Common.DayPlural")));
		}
		iconEntry.Play(entryType.ToString());
		UpdatePopup();
		ConfigureButtons();

		entryTypeText.text = Localization.GetMessage("Common." + entryType);
		closeButton.Tap = CloseHandler;
		saveButton.Tap = OnTapSaveButton;

		RatingLeftButton.Tap = (b) =>
		{
			// The rating moves in steps of 100 between 0 and 3200. ConfigureButtons disables each
			// arrow at its end of the range.
			if (_changedMinRating > 0)
			{
				_changedMinRating -= 100;
				ConfigureButtons();
				UpdatePopup();
			}
		};

		RatingRightButton.Tap = (b) =>
		{
			if (_changedMinRating < 3200)
			{
				_changedMinRating += 100;
				ConfigureButtons();
				UpdatePopup();
			}
		};

		EntryLeftButton.Tap = (b) =>
		{
			// The entry type moves one enum value at a time, bounded by Open on the left and
			// Premoderated on the right.
			if (_changedEntryType != ClanEntryType.Open)
			{
				_changedEntryType -= 1;
				ConfigureButtons();
				UpdatePopup();
			}
		};

		EntryRightButton.Tap = (b) =>
		{
			if (_changedEntryType != ClanEntryType.Premoderated)
			{
				_changedEntryType += 1;
				ConfigureButtons();
				UpdatePopup();
			}
		};

		LanguageLeftButton.Tap = (b) =>
		{
			// The clamp keeps the index inside the array even if a tap arrives at either end.
			_languageCodeIndex = Mathf.Max(0, _languageCodeIndex - 1);
			ConfigureButtons();
			UpdatePopup();
		};

		LanguageRightButton.Tap = (b) =>
		{
			_languageCodeIndex = Mathf.Min(_availableLanguages.Length - 1, _languageCodeIndex + 1);
			ConfigureButtons();
			UpdatePopup();
		};
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (_saveCoroutine != null)
		{
			StopCoroutine(_saveCoroutine);
		}
	}

	private void OnTapSaveButton(PPButtonBase b)
	{
		// Saving is refused when nothing differs from the saved values. Answering No to the prompt
		// clears the lock again.
		if (_locking || !needSave()) return;
		_locking = true;
		PromptPopup.Create(Localization.GetMessage("ClansPopupInfo.ChangeClanPolicy")).onResult =
			p =>
			{
				if (p.result == PromptPopupResult.Yes)
				{
					_locking = true;
					StartCoroutine(_saveCoroutine = SaveCoroutine(id, _changedEntryType, _changedMinRating,
						_languageCodeIndex));
				}
				else _locking = false;
			};
	}

	/// <summary>
	/// Each arrow is enabled only when it can still move its value and the player holds EditClan
	/// permission.
	/// </summary>
	private void ConfigureButtons()
	{
		RatingLeftButton.IsEnabled = _changedMinRating != 0 && editClan;
		RatingRightButton.IsEnabled = _changedMinRating != 3200 && editClan;
		EntryLeftButton.IsEnabled = _changedEntryType != ClanEntryType.Open && editClan;
		EntryRightButton.IsEnabled = _changedEntryType != ClanEntryType.Premoderated && editClan;
		LanguageLeftButton.IsEnabled = _languageCodeIndex > 0 && editClan;
		LanguageRightButton.IsEnabled = _languageCodeIndex < _availableLanguages.Length - 1 && editClan;
	}

	private void UpdatePopup()
	{
		minRatingText.text = _changedMinRating > 0 ? _changedMinRating.ToString() : Localization.GetMessage("Common.No");
		entryTypeText.text = Localization.GetMessage("Common." + _changedEntryType);
		clanLanguage.text = _availableLanguages[_languageCodeIndex].title;
		iconEntry.Play(_changedEntryType.ToString());
		// A trailing "*" on the save label marks unsaved edits.
		if (needSave())
		{
			saveText.text = Localization.GetMessage("ClansPopupInfo.SaveButton0") + "*";
		}
		else
		{
			saveText.text = Localization.GetMessage("ClansPopupInfo.SaveButton0");
		}
	}

	private bool needSave()
	{
		if (minRating != _changedMinRating || _changedEntryType != entryType
			|| clanLanguageOrigin != _availableLanguages[_languageCodeIndex].code)
		{
			return true;
		}
		return false;
	}

	private IEnumerator SaveCoroutine(int id, ClanEntryType type, int rating, int languageCode)
	{
		_locking = true;
		var loading = LoadingPopup.Create(Localization.GetMessage("ClansPopupInfo.Saving"));
		// The language sent is the one currently selected in _availableLanguages.
		using (var r = Remote.current.EditClan(id, null, (int)type, rating, _availableLanguages[_languageCodeIndex].code))
		{
			while (r.status == RemoteRequestStatus.Working)
				yield return null;
			loading.Close();
			while (loading) yield return null;

			if (r.status == 0)
			{
				AlertPopup.Create(Localization.GetMessage("ClansPopupInfo.PolicySaved"));
				// Copying the sent values into the saved fields makes needSave false again, so
				// UpdatePopup drops the "*".
				minRating = rating;
				entryType = type;
				clanLanguageOrigin = _availableLanguages[_languageCodeIndex].code;
				if (clanPopup)
				{
					clanPopup.UpdatePolitics(minRating, entryType, _availableLanguages[_languageCodeIndex].code);
				}
				UpdatePopup();
			}
			else if (r.error.code == "invalid_input")
			{
				AlertPopup.Create(Localization.GetMessage("AuthenticateEmailPopup.WrongData"));
			}
			else if (r.error.code == "not_allowed")
			{
				// The popup closes and the coroutine exits, skipping the cleanup below.
				Close();
				AlertPopup.Create(Localization.GetMessage("ClansPopupInfo.NotAllowed"));
				yield break;
			}
			else if (r.error.code == "not_found")
			{
				Close();
				AlertPopup.Create(Localization.GetMessage("ClansPopupInfo.JoinToChangePolicy"));
				yield break;
			}
			else
			{
				AlertPopup.Create(Localization.GetMessage("ClansPopupClan.EditorUnavailable"));
			}
		}
		_locking = false;
		_saveCoroutine = null;
	}
}
