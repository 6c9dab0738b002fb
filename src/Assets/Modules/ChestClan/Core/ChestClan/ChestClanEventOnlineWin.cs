/*
 * Clan chest event for online wins that maps the win counter given at construction onto the tiers
 * of a threshold table. ReadJson loads the icon and the chest arrays, and every tier lookup after
 * that goes through GetNumChest. The tier drives the availability check, the remote chest request
 * in ConsumeChest and the popup labels. Participant rows show each member's eventValue, or "0"
 * when there is no participant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using RalteNex;

namespace BravelandOnline.Core
{
	public class ChestClanEventOnlineWin : ChestClanEventBase
	{
		public string icon { get; private set; }

		/// <summary>
		/// Ключик иконки ивента
		/// </summary>
		public const string EventIcon = "banner_win";

		private int[,] _weightSlot;

		private int[][] _numSlot;

		/// <summary>
		/// Кол-во юнитов
		/// </summary>
		private int[][] _amountUnit;

		/// <summary>
		/// Таблица сундуков
		/// </summary>
		private int[] _chestTable;

		private int _value;

		public ChestClanEventOnlineWin(int value, int prevGoldValue)
		{
			this._value = value;
		}

		public override ChestClanType chestType
		{
			get { return ChestClanType.OnlineWin; }
		}

		public override int maxChestTableValue
		{
			get { return this._chestTable != null && this._chestTable.Length > 0 ? this._chestTable[this._chestTable.Length - 1] : 0; }
		}

		public override bool availableChest
		{
			// The counter must reach at least the first threshold (tier not -1), and the base
			// class condition must also hold.
			get { return this.GetNumChest(this._value) >= 0 && base.availableChest; }
		}

		public override bool AvailableApplyButton
		{
			get { return true; }
		}

		public override bool ReadJson(JObject obj)
		{
			if (!base.ReadJson(obj))
			{
				return false;
			}

			var data = obj.Object("data");
			if (data == null)
			{
				return false;
			}

			// icon is assigned before ReadChest, so it stays set even when the chest data fails to
			// parse and false is returned.
			this.icon = data.String("icon");
			if (!ChestClanEventBase.ReadChest(data, ref this._weightSlot, ref this._numSlot, ref this._amountUnit, ref this._chestTable))
			{
				return false;
			}

			return true;
		}

		public override IEnumerator ConsumeChest(ValueRef<bool> flag)
		{
			// When the clan chest is already collected, the coroutine ends without starting a
			// remote request and leaves flag untouched.
			if (Player.current.chestClan.isCollected)
			{
				yield break;
			}
			var numChest = this.GetNumChest(this._value);
			yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult(flag, numChest, this.chestType, this.id));
		}

		public override string GetParticipantsValue(ClansPopupClan.Participant participant)
		{
			return participant != null ? participant.eventValue.ToString() : "0";
		}

		public override void ConfigurePopup(ClansPopupClan popup)
		{
			popup.iconChest.Play(this.icon);

			this.SetIconEvent(popup.iconTypeChest);
			var numChest = this.GetNumChest(this._value);
			// Below the first threshold the tier is -1: the label still reads "1", while
			// popup.numChest gets 0.
			popup.numberChestLabel.text = numChest == -1 ? "1" : (numChest + 1).ToString();
			popup.numChest = numChest + 1;
			popup.allStars.text = string.Format("{0}/{1}", this._value, numChest >= this._chestTable.Length - 1 ? this._chestTable[this._chestTable.Length - 1] : this._chestTable[numChest + 1]);
		}

		public override void SetIconEvent(PPSprite sprite)
		{
			sprite.Play(EventIcon);
		}

		public override void HelpButtonTap(ClansPopupClan.Clan clan)
		{
			var alert = AlertPopup.Create(RalteNex.Localization.GetMessage("ChestClanEventOnlineWin.WinOnline") + "\n" + base.GetHelpText(clan));
			alert.UpdateScale(new Vector2(1.1f, 1.1f));
			alert.UpdateOffsetOkButton(new Vector3(0, -20, 0));
			alert.wrapLength = 40;
		}

		private int GetNumChest(int value)
		{
			// Returns the index just before the first threshold above value: with [5, 20], value
			// 20 falls through to 1 and value 4 gives -1.
			for (var i = 0; i < this._chestTable.Length; i++)
			{
				if (this._chestTable[i] > value)
				{
					return i - 1;
				}
			}

			return this._chestTable.Length - 1;
		}
	}
}
