/*
 * Shows the player's duels rating ranked among their friends who use the app, with tab buttons
 * that switch to duels, the top list or the online arena. OnPreConfigure lays out three or four
 * tabs depending on arena availability. OnConfigure wires the taps and starts a coroutine that
 * fetches friends, adds the player's own entry, sorts by rating and builds three parallel text
 * columns. Each text row uses the same slot index in helpButtons and playerInfoButtons, and those
 * buttons open clan or hero popups. Finally the list fades in over the waiting sprite.
 */
namespace BravelandOnline
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using BravelandOnline.Core;
	using RalteNex;
	using UnityEngine;

	public class DuelsFriendsPopup : Popup
	{
		#region Constants

		private const int MaxSizeWidthTextBox = 240;
		private const int MaxCountFriends = 50;
		/// <summary>
		/// Row slots in the list. With more entries, both layouts fill exactly 11 slots: 10 rows
		/// plus "...", or 3 rows, "...", 6 rows and "...".
		/// </summary>
		private const int CountOnePage = 11;

		#endregion
		#region Inspector variables

		public PPSpriteButton duelsButton;
		public PPSpriteButton closeButtton;
		public PPSpriteButton topButton;
		public PPOpacityController opacity;
		public PPSprite waiting;
		public PPTextMesh friends;
		public PPTextMesh rating;
		public PPTextMesh clanName;
		public PPTextMesh ratingValue;
		public HeroProfilePopup heroProfilePopupPrototype;
		public OnlineArenaPopup onlineArenaPopupPrototype;
		public PPButtonBase[] helpButtons;
		public PPButtonBase[] playerInfoButtons;
		/// <summary>
		/// A caller may set this before configuration. Otherwise it is read from the player cache.
		/// </summary>
		public int? myRating;
		public Transform top3;
		public Transform top4;
		public PPSprite friendsButtonSprite;
		public PPButtonBase onlineArenaButton;


		#endregion

		#region Variables

		private List<MyFriends> _friends;
		/// <summary>
		/// Shared gate that lets only one clan or hero popup open from the list at a time. It is
		/// cleared when that popup closes.
		/// </summary>
		private bool _locking;


		#endregion


		#region Popup implementation

		protected override void OnPreConfigure()
		{
			base.OnPreConfigure();
			this._friends = new List<MyFriends>();
			this._locking = false;

			// Four-tab layout: the buttons are moved to x -288, -119, 49 and 218, 169 apart, and
			// narrowed to fit.
			if (Player.current.arenaAvailable)
			{
				this.top3.gameObject.SetActive(false);
				this.top4.gameObject.SetActive(true);

				this.duelsButton.transform.localPosition = new Vector3(-288, this.duelsButton.transform.localPosition.y, this.duelsButton.transform.localPosition.z);
				this.topButton.transform.localPosition = new Vector3(-119, this.topButton.transform.localPosition.y, this.topButton.transform.localPosition.z);
				this.friendsButtonSprite.transform.localPosition = new Vector3(49, this.friendsButtonSprite.transform.localPosition.y, this.friendsButtonSprite.transform.localPosition.z);
				this.onlineArenaButton.transform.localPosition = new Vector3(218, this.onlineArenaButton.transform.localPosition.y, this.onlineArenaButton.transform.localPosition.z);

				this.friendsButtonSprite.scale = new Vector2(0.72f, 1.1f);
				this.topButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
				this.duelsButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
				this.onlineArenaButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
			}
			else
			{
				this.onlineArenaButton.transform.gameObject.SetActive(false);
				this.top4.gameObject.SetActive(false);
			}
		}

		protected override void OnConfigure()
		{
			if (!this.myRating.HasValue)
			{
				this.myRating = Player.current.cache.rating;
			}

			this.ratingValue.text = myRating.ToString();
			this.StartCoroutine(ConfigureCoroutine());

			this.duelsButton.Tap = OnDuelsButton;

			this.closeButtton.Tap = (b) =>
			{
				this.Close();
			};

			this.topButton.Tap = (b) =>
			{
				int rating = (int)this.myRating;
				this.Close();

				// The popup prefab to spawn comes from the tapped button's ObjectReference.
				DuelsTopPopup popup = (DuelsTopPopup)Popup.Spawn(b.ObjectReference.GetComponent<Popup>());
				popup.rating = rating;
			};

			this.onlineArenaButton.Tap = (b) =>
			{
				// The arena needs level 14. Below it an alert is shown with 14 filled into the
				// message.
				if (Player.current.level >= 14)
				{
					this.Close();
					Popup.Spawn(this.onlineArenaPopupPrototype);
				}
				else
				{
					AlertPopup.Create(string.Format(RalteNex.Localization.GetMessage("DuelsFriendsPopup.ArenaWillOpens"), 14));
				}
			};
		}

		private void OnDuelsButton(PPButtonBase b)
		{
			this.Close();
			Popup.Spawn(b.ObjectReference.GetComponent<Popup>());
		}

		private IEnumerator ConfigureCoroutine()
		{
			// Every slot starts disabled, and ConfigureSlots enables only rows that have data. The
			// loop indexes playerInfoButtons by helpButtons.Length, so that array must be at least
			// as long.
			for (int i = 0; i < this.helpButtons.Length; i++)
			{
				this.helpButtons[i].IsEnabled = false;
				this.playerInfoButtons[i].IsEnabled = false;
			}

			RegisterProvider provider = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);

			// The provider fills _friends while this coroutine polls it once per frame.
			RegisterProviderOperation result = provider.GetAppUsersFriends(this._friends, this);

			while (!result.IsCompleted)
			{
				yield return null;
			}

			if (!result.IsSuccessful)
			{
				// On failure the list is cleared, and closing the alert switches to the duels
				// popup.
				AlertPopup.Create(RalteNex.Localization.GetMessage("DuelsFriendsPopup.CantGetFriends")).onClose =
					(popup) =>
					{
						OnDuelsButton(this.duelsButton);
					};

				this._friends.Clear();

				yield break;
				
			}


			// The player's own entry is added after the fetch, so it is ranked among the friends.
			this._friends.Add(new MyFriends
			{
				rating = this.myRating.Value,
				clanName = Player.current.cache.clans.name,
				clanId = Player.current.cache.clans.id,
				name = Player.current.cache.name,
				isSelf = true
			});

			// Sorts by descending rating. List.Sort is unstable, so equal ratings may appear in
			// any order.
			this._friends.Sort((a, b) => b.rating.CompareTo(a.rating));

			int index = -1;

			for (int i = 0; i < this._friends.Count; i++)
			{
				if (this._friends[i].isSelf)
				{
					index = i;
				}
			}

			StringBuilder name = new StringBuilder();
			StringBuilder clanName = new StringBuilder();
			StringBuilder rating = new StringBuilder();
			int count = 0;

			// Example: with 15 entries and the player at index 12, rows 0-2, then "...", then rows
			// 7-12 (12+6-11=7 up to 13 exclusive), then "...". With the player at index 4, rows
			// 0-9 and then "...".
			if (this._friends.Count <= CountOnePage)
			{
				this.ConfigureSlots(0, this._friends.Count, ref count, rating, name, clanName);
			}
			else if (index < 10)
			{
				this.ConfigureSlots(0, 10, ref count, rating, name, clanName);
				this.AddPoints(ref count, rating, name, clanName);
			}
			else
			{
				this.ConfigureSlots(0, 3, ref count, rating, name, clanName);
				this.AddPoints(ref count, rating, name, clanName);
				this.ConfigureSlots(index + 6 - CountOnePage, index + 1, ref count, rating, name, clanName);
				this.AddPoints(ref count, rating, name, clanName);
			}

			this.rating.text = rating.ToString();
			this.friends.text = name.ToString();
			this.clanName.text = clanName.ToString();

			float time = 0f;

			//Animation
			time = 0f;

			// Fades the list in over 0.5 seconds while the waiting sprite fades out inversely.
			while (time < 0.5f)
			{
				this.opacity.opacity = time / 0.5f;

				this.waiting.opacity = 1 - this.opacity.opacity;

				yield return null;

				time += Time.deltaTime;
			}

			// The loop exits with opacity just below 1, so it is set to 1 exactly.
			this.opacity.opacity = 1f;

			Destroy(this.waiting.gameObject);
		}

		/// <summary>
		/// Appends rows l to r-1 to the three builders, numbering each row i+1. The ref count is
		/// the slot index, advanced once per row so that buttons line up with text lines across
		/// calls.
		/// </summary>
		private void ConfigureSlots(int l, int r, ref int count, StringBuilder rating, StringBuilder name, StringBuilder clanName)
		{
			for (int i = l; i < r; i++)
			{
				if (this._friends[i].isSelf)
				{
					// The player's own row is wrapped in colour tags using the player field
					// colour. The tags are closed after the clan column is appended.
					rating.Append("<color=#" + CommonUI.current.playerFieldColor.ToHex() + ">");
					name.Append("<color=#" + CommonUI.current.playerFieldColor.ToHex() + ">");
					clanName.Append("<color=#" + CommonUI.current.playerFieldColor.ToHex() + ">");
				}

				rating.Append(this._friends[i].rating.ToString() + "\n");
				name.Append((i + 1).ToString() + ". " + this._friends[i].name.ScaleStringWidth(20) + "\n");

				// The clanName mesh is used as scratch to shrink the clan name to 240 width. Its
				// resulting text is appended, and the mesh is overwritten with the full column
				// afterwards.
				this.clanName.text = string.IsNullOrEmpty(this._friends[i].clanName) ? string.Empty : this._friends[i].clanName;
				this.clanName.ScaleTextWidth(DuelsFriendsPopup.MaxSizeWidthTextBox);

				if (this._friends[i].clanId != 0)
				{
					this.helpButtons[count].IsEnabled = true;
					// Copied to a local so the tap handler keeps this row's clan id.
					int clanId = this._friends[i].clanId;
					this.helpButtons[count].Tap = (b) =>
					{
						if (this._locking)
						{
							return;
						}

						this._locking = true;

						ClansPopupClan popup = (ClansPopupClan)Popup.Spawn(UnityEngine.Resources.Load<ClansPopupClan>("Prefabs/ClansPopupClan"));
						popup.clanId = clanId;
						int myIdClan = Player.current.cache.clans.id;
						// If the player's clan changed while the clan popup was open, this popup
						// closes as well.
						popup.onClose = (p) =>
						{
							if (myIdClan != Player.current.cache.clans.id)
							{
								this.Close();
							}

							this._locking = false;
						};
					};
				}
				else
				{
					this.clanName.text = "-";
					this.helpButtons[count].IsEnabled = false;
				}

				clanName.Append(this.clanName.text + "\n");

				if (this._friends[i].isSelf)
				{
					rating.Append("</color>");
					name.Append("</color>");
					clanName.Append("</color>");
				}

				// Player info is enabled only for positive ids other than the player's own row.
				// Otherwise the slot stays disabled.
				if (this._friends[i].id > 0)
				{
					if (!this._friends[i].isSelf)
					{
						this.playerInfoButtons[count].IsEnabled = true;
						int playerId = this._friends[i].id;
						this.playerInfoButtons[count].Tap = (b) =>
						{
							if (this._locking)
							{
								return;
							}

							this._locking = true;

							HeroProfilePopup popup = (HeroProfilePopup)Popup.Spawn(this.heroProfilePopupPrototype);
							popup.playerId = playerId;
							popup.onClose = (p) =>
							{
								this._locking = false;
							};
						};
					}
				}

				count++;
			}
		}

		/// <summary>
		/// Adds an ellipsis row that takes a slot, with both of its buttons disabled.
		/// </summary>
		private void AddPoints(ref int count, StringBuilder rating, StringBuilder name, StringBuilder clanName)
		{
			rating.Append("\n");
			name.Append("...\n");
			clanName.Append("\n");
			this.helpButtons[count].IsEnabled = false;
			this.playerInfoButtons[count].IsEnabled = false;
			count++;
		}


		#endregion
	}
}
