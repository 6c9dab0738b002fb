/*
 * Lets the player name and create a new clan for 10000 gold. OnTapCreateButton checks the name and
 * asks for confirmation. If gold is short it routes through the gold shop; otherwise
 * CreateClanCoroutine sends the request. On success the coroutine spends the gold, logs the
 * action, saves the player and closes, and the clan popup opens once the success alert is closed.
 * Each server error code maps to its own alert, and not_registered offers registration in the
 * lobby.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;
using UnityEngine.UI;

public class ClansPopupCreate : Popup
{
	public PPSpriteButton closeButton;
	public PPSpriteButton createButton;
	public InputField nameClan;
	public PPTextMesh cost;
	/// <summary>
	/// Set by OnInputFieldChange. Until the player edits the field, its text is still the prefilled
	/// prompt and creation is refused.
	/// </summary>
	private bool _changedInputField;
	private bool _locking;
	private IEnumerator _createClanCoroutine;

	protected override void OnConfigure()
	{
		closeButton.Tap = CloseHandler;
		createButton.Tap = OnTapCreateButton;
		cost.text = 10000.ToString();
		nameClan.text = Localization.GetMessage("ClansPopupClans.InputFilterText");
		_locking = false;
		_changedInputField = false;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (_createClanCoroutine != null)
		{
			StopCoroutine(_createClanCoroutine);
		}
	}

	private void OnTapCreateButton(PPButtonBase b)
	{
		if (_locking) return;
		var name = nameClan.text;
		// Rejects a blank name, and also the prefilled prompt text when the player never typed.
		if (name.IsNullOrWhiteSpace() || !_changedInputField)
		{
			AlertPopup.Create(Localization.GetMessage("ClansPopupCreate.EnterClanName"));
			_locking = false;
			return;
		}

		// Trimming happens before the checks, so "  Wolves  " is validated and sent as "Wolves".
		name = name.Trim();
		// Only spaces and word characters pass the pattern, and the trimmed length must fall
		// within the GameConfig minimum and maximum, both inclusive.
		if (!Regex.IsMatch(name, @"^[ \w]*$") || name.Length < GameConfig.minClanNameLength 
			|| name.Length > GameConfig.maxClanNameLength)
		{
			AlertPopup.Create(string.Format(Localization.GetMessage("ClansPopupCreate.NameValidation"),
				GameConfig.minClanNameLength, GameConfig.maxClanNameLength));
			_locking = false;
			return;
		}
        PromptPopup.Create(
                string.Format(Localization.GetMessage("ClansPopupCreate.ReallyCreateClan"), nameClan.text)).onResult =
            p =>
            {
                if (p.result == PromptPopupResult.Yes)
                {
                    // With 7500 gold, the shop is told 2500 is missing; its callback starts
                    // creation with the same trimmed name.
                    if (Player.current.gold < 10000)
                    {
                        CurrencyShopPopup.ShowNotEnoughGold(
                            10000 - Player.current.gold, "clan create", () =>
                            {
                                _locking = true;
                                StartCoroutine(_createClanCoroutine = CreateClanCoroutine(name));
                            });
                        _locking = false;
                    }
                    else
                    {
                        _locking = true;
                        StartCoroutine(_createClanCoroutine = CreateClanCoroutine(name));
                    }
                }
            };
    }

	/// <summary>
	/// The 10000 spent and logged here matches the cost shown in OnConfigure and the gold check in
	/// OnTapCreateButton.
	/// </summary>
	private IEnumerator CreateClanCoroutine(string name)
	{
		var loading = LoadingPopup.Create(Localization.GetMessage("ClansPopupCreate.ClanCreating"));
		using (var r = Remote.current.CreateClan(name))
		{
			while (r.status == RemoteRequestStatus.Working)
				yield return null;
			loading.Close();
			while (loading) yield return null;

			if (r.status == 0)
			{
                // The clan popup opens only after the player closes the success alert.
                AlertPopup.Create(Localization.GetMessage("ClansPopupCreate.NewClanCreated")).onClose = p =>
                {
                    Spawn(Resources.Load<ClansPopupClan>("Prefabs/ClansPopupClan"));
                };

				Player.current.chestClan.CreateClan();

				Player.current.SpendGold(10000);

                Player.current.LogAction("createClan",
					new JObject(2).Add("name", name).Add("gold", -10000)
						.Add("clanId", Player.current.cache.clans.id));
				Player.current.Save();
				Close();
				// Cleared here because yield break skips the cleanup at the end of the method.
				_createClanCoroutine = null;
				yield break;
			}
			else if (r.error.code == "invalid_name")
			{
				AlertPopup.Create(Localization.GetMessage("ClansPopupCreate.RequirementsNoSatisfy"));
			}
			else if (r.error.code == "name_exists")
			{
				AlertPopup.Create(Localization.GetMessage("ClansPopupCreate.AlreadyExist"));
			}
			else if (r.error.code == "already_in_clan")
			{
				AlertPopup.Create(Localization.GetMessage("ClansPopupClan.YetInClan"));
			}
			else if (r.error.code == "is_banned")
			{
				AlertPopup.Create(Localization.GetMessage("ClansPopupCreate.BannedUser"));
			}
			else if (r.error.code == "not_registered")
			{
				PromptPopup.Create(Localization.GetMessage("ClansPopupCreate.RegToCreate")).onResult =
					p =>
					{
						if (p.result == PromptPopupResult.Yes)
						{
							// Sets a static flag on LobbyScreen before loading the lobby scene,
							// for that screen to read.
							LobbyScreen.sOfferRegistration = true;
							Loader.LoadLevel("lobby");
						}
					};
			}
			else
			{
				AlertPopup.Create(Localization.GetMessage("ClansPopupCreate.TemporaryUnavailable"));
			}
		}
		_locking = false;
		_createClanCoroutine = null;
	}

	public void OnInputFieldChange(string text)
	{
		_changedInputField = true;
	}
}
